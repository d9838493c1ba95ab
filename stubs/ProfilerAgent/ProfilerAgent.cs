// A stand-in for the profiler agent. The real agent is a native CLR profiler inside the profiled
// process and can't be had here; this one serves the agent's HTTPS actions
// (https://127.0.0.1:PORT/ynp/api/v2/<action>, POST with a JSON body) from the process that
// starts it, keeps the state that the calls change, and publishes YNP_AGENT_ADDRESS the way the
// agent does. It profiles nothing but the allocations of its own process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace TordaZa.Profiler.Agent;

public sealed class ProfilerAgent : IAsyncDisposable
{
    private const string API_PATH = "/ynp/api/v2/";

    private readonly WebApplication myApp;
    private readonly string mySnapshotDir;
    private readonly object myLock = new();
    private readonly HashSet<string> myRunning = new();
    private readonly Dictionary<string, string> myProbeModes = new();
    private readonly AllocationCounter myAllocations = new();
    private string myTriggers = "";
    private int mySnapshotCount;

    public int Port { get; }

    private ProfilerAgent(WebApplication app, string snapshotDir)
    {
        myApp = app;
        mySnapshotDir = snapshotDir;
        app.Run(handle);
        app.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(app.Urls.First()).Port;
    }

    /// <summary>
    /// Listens on 127.0.0.1 on a port the OS picks, with a self-signed certificate made now, and
    /// publishes the address in YNP_AGENT_ADDRESS. Snapshots are written to snapshotDir.
    /// </summary>
    public static ProfilerAgent start(string snapshotDir)
    {
        Directory.CreateDirectory(snapshotDir);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = createCertificate();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)));
        var agent = new ProfilerAgent(builder.Build(), snapshotDir);
        publishAddress(JsonSerializer.Serialize(new { ip = "127.0.0.1", port = agent.Port, pid = Environment.ProcessId }));
        return agent;
    }

    public async ValueTask DisposeAsync()
    {
        myAllocations.Dispose();
        await myApp.DisposeAsync();
    }

    private static X509Certificate2 createCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
    }

    [DllImport("libc", EntryPoint = "setenv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// The library reads the variable with libc's getenv off Windows, which doesn't see
    /// Environment.SetEnvironmentVariable there.
    /// </summary>
    private static void publishAddress(string json)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Environment.SetEnvironmentVariable("YNP_AGENT_ADDRESS", json);
        }
        else
        {
            setenv("YNP_AGENT_ADDRESS", json, 1);
        }
    }

    private async Task handle(HttpContext context)
    {
        var path = context.Request.Path.Value ?? "";
        var index = path.LastIndexOf(API_PATH, StringComparison.Ordinal);
        try
        {
            if (index < 0)
            {
                throw new AgentError(StatusCodes.Status404NotFound, "Not an agent API path: " + path);
            }

            JsonObject? body;
            try
            {
                body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
            }
            catch (JsonException e)
            {
                throw new AgentError(StatusCodes.Status400BadRequest, "Cannot read request body: " + e.Message);
            }

            object result;
            lock (myLock)
            {
                result = perform(path.Substring(index + API_PATH.Length),
                    body ?? throw new AgentError(StatusCodes.Status400BadRequest, "Request body must be a JSON object"));
            }
            await context.Response.WriteAsJsonAsync(result);
        }
        catch (AgentError e)
        {
            context.Response.StatusCode = e.Status;
            await context.Response.WriteAsync(e.Message);
        }
    }

    private object perform(string action, JsonObject body)
    {
        switch (action)
        {
            case "getStatus":
                return status();
            case "startSampling":
                myRunning.Remove("tracing");
                myRunning.Add("sampling");
                break;
            case "startTracing":
                myRunning.Remove("sampling");
                myRunning.Add("tracing");
                break;
            case "stopCpuProfiling":
                myRunning.Remove("sampling");
                myRunning.Remove("tracing");
                break;
            case "startAllocationProfiling":
                myRunning.Add("allocationProfiling");
                myAllocations.start();
                break;
            case "stopAllocationProfiling":
                myRunning.Remove("allocationProfiling");
                myAllocations.stop();
                break;
            case "resetAllocationProfiling":
                myAllocations.reset();
                break;
            case "getTotalCreatedObjects":
                return new { count = myAllocations.count, size = myAllocations.size };
            case "startExceptionProfiling":
            case "startTelemetry":
            case "startThreadProfiling":
                myRunning.Add(modeName(action, "start"));
                break;
            case "stopExceptionProfiling":
            case "stopTelemetry":
            case "stopThreadProfiling":
                myRunning.Remove(modeName(action, "stop"));
                break;
            case "resetCpuProfiling":
            case "resetExceptionProfiling":
            case "resetTelemetry":
            case "resetThreadProfiling":
                // The stand-in collects no CPU, exception, thread or telemetry data to discard.
                break;
            case "forceGc":
                GC.Collect();
                GC.WaitForPendingFinalizers();
                break;
            case "capturePerformanceSnapshot":
                return new { path = writeSnapshot("performance", status()) };
            case "captureMemorySnapshot":
                var memory = GC.GetGCMemoryInfo();
                return new { path = writeSnapshot("memory", new { memory.HeapSizeBytes, memory.TotalCommittedBytes, totalMemory = GC.GetTotalMemory(false) }) };
            case "getTriggers":
                return new { triggers = myTriggers };
            case "setTriggers":
                var triggers = required(body, "triggers").GetValue<string>();
                var append = body["append"]?.GetValue<bool>() ?? false;
                myTriggers = !append || myTriggers.Length == 0 ? triggers
                    : myTriggers.EndsWith('\n') ? myTriggers + triggers : myTriggers + "\n" + triggers;
                break;
            case "clearEventTables":
                // The stand-in runs no probes, so its event tables are always empty.
                required(body, "tables").AsArray();
                break;
            case "getProbeActivityModes":
                return myProbeModes;
            case "setProbeActivityModes":
                foreach (var pair in body)
                {
                    var mode = pair.Value?.GetValue<string>();
                    if (mode is not ("on" or "off" or "auto"))
                    {
                        throw new AgentError(StatusCodes.Status400BadRequest, "Unknown probe activity mode for " + pair.Key + ": " + mode);
                    }
                }
                foreach (var pair in body)
                {
                    myProbeModes[pair.Key] = pair.Value!.GetValue<string>();
                }
                break;
            default:
                throw new AgentError(StatusCodes.Status404NotFound, "Unknown action: " + action);
        }
        return new { };
    }

    private static string modeName(string action, string verb)
    {
        // "startExceptionProfiling" gives the status flag "exceptionProfiling".
        return char.ToLowerInvariant(action[verb.Length]) + action.Substring(verb.Length + 1);
    }

    private static JsonNode required(JsonObject body, string name)
    {
        return body[name] ?? throw new AgentError(StatusCodes.Status400BadRequest, "Missing parameter: " + name);
    }

    private object status()
    {
        return new
        {
            agentVersion = "stand-in",
            allocationProfiling = myRunning.Contains("allocationProfiling"),
            cpuProfiling = myRunning.Contains("sampling") || myRunning.Contains("tracing"),
            exceptionProfiling = myRunning.Contains("exceptionProfiling"),
            pid = Environment.ProcessId,
            sampling = myRunning.Contains("sampling"),
            appName = Process.GetCurrentProcess().ProcessName,
            telemetry = myRunning.Contains("telemetry"),
            threadProfiling = myRunning.Contains("threadProfiling"),
            tracing = myRunning.Contains("tracing")
        };
    }

    private string writeSnapshot(string kind, object content)
    {
        var path = Path.Combine(mySnapshotDir, $"{kind}-{Environment.ProcessId}-{++mySnapshotCount}.json");
        try
        {
            File.WriteAllText(path, JsonSerializer.Serialize(content));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw new AgentError(StatusCodes.Status500InternalServerError, "Cannot write snapshot: " + e.Message);
        }
        return path;
    }

    private sealed class AgentError(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    /// <summary>
    /// Counts this process's allocations while started, from the runtime's allocation ticks: each
    /// tick reports the bytes allocated since the last one and the size of one object among them,
    /// which gives the number of objects that the bytes stand for.
    /// </summary>
    private sealed class AllocationCounter : EventListener
    {
        private volatile bool myStarted;
        internal long count;
        internal long size;

        internal void start()
        {
            reset();
            myStarted = true;
        }

        internal void stop()
        {
            myStarted = false;
        }

        internal void reset()
        {
            Interlocked.Exchange(ref count, 0);
            Interlocked.Exchange(ref size, 0);
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "Microsoft-Windows-DotNETRuntime")
            {
                // The GC keyword at verbose level carries the allocation ticks.
                EnableEvents(source, EventLevel.Verbose, (EventKeywords) 0x1);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (!myStarted || e.EventName == null || !e.EventName.StartsWith("GCAllocationTick") || e.PayloadNames == null)
            {
                return;
            }
            var amount = Convert.ToInt64(e.Payload![e.PayloadNames.IndexOf("AllocationAmount64")]);
            var objectSize = Convert.ToInt64(e.Payload[e.PayloadNames.IndexOf("ObjectSize")]);
            Interlocked.Add(ref size, amount);
            Interlocked.Add(ref count, objectSize > 0 ? amount / objectSize : 1);
        }
    }
}
