// A profiled program that drives the profiler agent through the API. The agent's part is played
// by the stand-in in stubs/ProfilerAgent, started here as the real agent would start inside the
// profiled process.
using System;
using System.Collections.Generic;
using System.IO;
using TordaZa.Profiler.Agent;
using TordaZa.Profiler.Api;

// await using stops the agent when the statements end. It is started first because self() below
// finds it through the address that start publishes.
await using var agent = ProfilerAgent.start(Path.Combine(Path.GetTempPath(), "ynp-example-snapshots"));

var controller = Controller.newBuilder().self().build();
Console.WriteLine($"Agent at {controller.GetHost()}:{controller.GetPort()}");

var status = controller.GetStatus();
Console.WriteLine($"Status: pid {status.pid}, app {status.appName}, agent {status.agentVersion}");

// Sampling is stopped right away, so the run shows only the status flags changing.
controller.StartSampling(new CpuProfilingSettings());
Console.WriteLine($"CPU sampling started: sampling={controller.GetStatus().sampling}");
controller.StopCpuProfiling();
Console.WriteLine($"CPU profiling stopped: cpuProfiling={controller.GetStatus().cpuProfiling}");

controller.StartAllocationProfiling(new AllocationProfilingSettings { interval = 10 });
var objects = new List<string>();
for (var i = 0; i < 200_000; i++)
{
    objects.Add(i.ToString());
}
// The allocation count can lag behind the loop above, so the program pauses before reading it.
System.Threading.Thread.Sleep(1000);
var created = controller.GetTotalCreatedObjects();
Console.WriteLine($"Allocation profiling: {created.count} objects, {created.size} bytes created");
controller.StopAllocationProfiling();

Console.WriteLine($"Performance snapshot: {controller.CapturePerformanceSnapshot()}");

controller.SetTriggers("CPUUsage high", false);
// With append true, the second trigger goes on a new line after the first; the newlines are
// replaced only so the list prints on one console line.
controller.SetTriggers("Periodic snapshot", true);
Console.WriteLine($"Triggers: {controller.GetTriggers().Replace("\n", " | ")}");

controller.SetProbeActivityModes(new Dictionary<string, ProbeActivityMode> { ["Database"] = ProbeActivityMode.ON });
foreach (var pair in controller.GetProbeActivityModes())
{
    Console.WriteLine($"Probe {pair.Key}: {pair.Value}");
}
