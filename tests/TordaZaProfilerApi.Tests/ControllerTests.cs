/*
 * Runs the Controller client against an agent that AgentFixture starts once in this process for
 * the whole class. After the last test, the fixture stops the agent and deletes its snapshot
 * directory. Most tests build a Controller through self(), which finds the agent from
 * YNP_AGENT_ADDRESS. The mode tests stop every mode they start, so the shared agent is left idle
 * for the next test. Agent failures reach the caller as an AggregateException that wraps the
 * underlying error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Threading;
using TordaZa.Profiler.Agent;
using TordaZa.Profiler.Api;
using Xunit;

namespace TordaZa.Profiler.Api.Tests;

public sealed class AgentFixture : IDisposable
{
    /// <summary>
    /// A new GUID per fixture keeps this directory apart from other runs, so the recursive delete
    /// in Dispose removes only this run's snapshots.
    /// </summary>
    public readonly string SnapshotDir = Path.Combine(Path.GetTempPath(), "ynp-test-snapshots-" + Guid.NewGuid());
    public readonly ProfilerAgent Agent;

    public AgentFixture()
    {
        Agent = ProfilerAgent.start(SnapshotDir);
    }

    public void Dispose()
    {
        // Dispose is synchronous, so it blocks on the agent's async disposal, and the agent is
        // stopped before its snapshot folder is deleted.
        Agent.DisposeAsync().AsTask().Wait();
        Directory.Delete(SnapshotDir, true);
    }
}

/// <summary>
/// Drives the stand-in agent through Controller; the tests of this class share one agent and run
/// one after another.
/// </summary>
public class ControllerTests : IClassFixture<AgentFixture>
{
    private readonly AgentFixture myFixture;
    private readonly Controller myController;

    public ControllerTests(AgentFixture fixture)
    {
        myFixture = fixture;
        myController = Controller.newBuilder().self().build();
    }

    [Fact]
    public void SelfFindsTheAgentOfThisProcess()
    {
        Assert.Equal("127.0.0.1", myController.GetHost());
        Assert.Equal(myFixture.Agent.Port, myController.GetPort());
        Assert.Equal(Environment.ProcessId, myController.GetStatus().pid);
    }

    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void SelfIgnoresTheAddressOfAnotherProcess()
    {
        // own is the published address JSON up to the pid value. The test first points it at this
        // agent under another pid, then restores this pid so later tests can still use self().
        var own = $"{{\"ip\":\"127.0.0.1\",\"port\":{myFixture.Agent.Port},\"pid\":";
        setenv("YNP_AGENT_ADDRESS", own + (Environment.ProcessId + 1) + "}", 1);
        try
        {
            // The library waits 30 seconds for an address of this process before it gives up.
            Assert.Contains("profiler agent", Assert.ThrowsAny<Exception>(() => Controller.newBuilder().self().build()).Message);
        }
        finally
        {
            setenv("YNP_AGENT_ADDRESS", own + Environment.ProcessId + "}", 1);
        }
    }

    [Fact]
    public void ConnectsByHostPortAndReverseProxyPath()
    {
        var controller = Controller.newBuilder().host("127.0.0.1").port(myFixture.Agent.Port)
            .reverseProxyPath("proxy/agent").timeout(TimeSpan.FromSeconds(10)).build();
        Assert.Equal(Environment.ProcessId, controller.GetStatus().pid);
    }

    [Fact]
    public void RefusesSelfSignedCertificateWhenChecked()
    {
        var controller = Controller.newBuilder().self().trustAllSslCertificates(false).build();
        // With certificate checks on, the agent's self-signed certificate fails the TLS handshake.
        // The AuthenticationException sits two levels down, inside the AggregateException and the
        // exception that it wraps.
        var e = Assert.Throws<AggregateException>(() => controller.GetStatus());
        Assert.IsType<AuthenticationException>(e.InnerException!.InnerException);
    }

    [Fact]
    public void CpuProfilingSwitchesBetweenSamplingAndTracing()
    {
        myController.StartSampling(new CpuProfilingSettings { settings = "sampling_period_ms=10" });
        var status = myController.GetStatus();
        Assert.True(status.sampling && status.cpuProfiling && !status.tracing);

        // Starting tracing while sampling is on replaces sampling, and cpuProfiling stays true for
        // either one.
        myController.StartTracing(new CpuProfilingSettings());
        status = myController.GetStatus();
        Assert.True(status.tracing && status.cpuProfiling && !status.sampling);

        myController.ResetCpuProfiling();
        myController.StopCpuProfiling();
        status = myController.GetStatus();
        Assert.False(status.cpuProfiling || status.sampling || status.tracing);
    }

    [Fact]
    public void AllocationProfilingCountsCreatedObjects()
    {
        myController.StartAllocationProfiling(new AllocationProfilingSettings { interval = 10 });
        Assert.True(myController.GetStatus().allocationProfiling);

        var kept = new List<object>();
        var created = myController.GetTotalCreatedObjects();
        // The count can lag behind the allocations. Each try therefore adds 100,000 objects and
        // waits 100 ms, for up to 50 tries, until the count reaches 100,000.
        for (var attempt = 0; attempt < 50 && created.count < 100_000; attempt++)
        {
            for (var i = 0; i < 100_000; i++)
            {
                kept.Add(new object());
            }
            Thread.Sleep(100);
            created = myController.GetTotalCreatedObjects();
        }
        Assert.True(created.count >= 100_000, "count " + created.count);
        // Each object takes at least a pointer's size. For example, 100,000 objects on a 64-bit
        // process need at least 800,000 bytes.
        Assert.True(created.size >= created.count * IntPtr.Size, "size " + created.size);

        myController.ResetAllocationProfiling();
        // After a reset the count only has to drop, not reach zero, because allocations are still
        // counted while profiling stays on.
        Assert.True(myController.GetTotalCreatedObjects().count < created.count);
        myController.StopAllocationProfiling();
        Assert.False(myController.GetStatus().allocationProfiling);
        GC.KeepAlive(kept);
    }

    [Fact]
    public void ExceptionThreadAndTelemetryModesStartAndStop()
    {
        myController.StartExceptionProfiling();
        myController.StartThreadProfiling();
        myController.StartTelemetry();
        var status = myController.GetStatus();
        Assert.True(status.exceptionProfiling && status.threadProfiling && status.telemetry);

        myController.ResetExceptionProfiling();
        myController.ResetThreadProfiling();
        myController.ResetTelemetry();
        myController.StopExceptionProfiling();
        myController.StopThreadProfiling();
        myController.StopTelemetry();
        status = myController.GetStatus();
        Assert.False(status.exceptionProfiling || status.threadProfiling || status.telemetry);
    }

    [Fact]
    public void ForceGcAndSnapshotsReturnWrittenFiles()
    {
        myController.ForceGc();
        var performance = myController.CapturePerformanceSnapshot();
        var memory = myController.CaptureMemorySnapshot();
        Assert.NotEqual(performance, memory);
        Assert.True(File.Exists(performance) && File.Exists(memory));
        Assert.StartsWith(myFixture.SnapshotDir, memory);
    }

    [Fact]
    public void TriggersAreReplacedOrAppendedAndProbeModesKept()
    {
        myController.SetTriggers("first", false);
        myController.SetTriggers("second", true);
        // The appended trigger joins the first on a new line; a later call with append false
        // replaces both.
        Assert.Equal("first\nsecond", myController.GetTriggers());
        myController.SetTriggers("third", false);
        Assert.Equal("third", myController.GetTriggers());
        myController.ClearEventTables("Database", "Files");

        myController.SetProbeActivityModes(new Dictionary<string, ProbeActivityMode>
        {
            ["Database"] = ProbeActivityMode.ON, ["Files"] = ProbeActivityMode.OFF, ["Sockets"] = ProbeActivityMode.AUTO
        });
        var modes = myController.GetProbeActivityModes();
        Assert.Equal(ProbeActivityMode.ON, modes["Database"]);
        Assert.Equal(ProbeActivityMode.OFF, modes["Files"]);
        Assert.Equal(ProbeActivityMode.AUTO, modes["Sockets"]);
    }

    [Fact]
    public void AgentErrorBecomesExceptionWithStatusAndBody()
    {
        // A null table list sends no tables parameter, so the agent answers 400. The controller's
        // message is then the status name, a colon and the response body.
        var e = Assert.Throws<AggregateException>(() => myController.ClearEventTables(null!));
        Assert.Equal("BadRequest: Missing parameter: tables", e.InnerException!.Message);
    }
}
