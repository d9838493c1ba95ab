using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace TordaZa.Profiler.Api;

public sealed class Controller
{
    /// <summary>
    /// Has no properties, so System.Text.Json serializes it as {} for actions without parameters.
    /// </summary>
    private class Void
    {
    }

    public sealed class Builder
    {
        private string? myHost;
        private int myPort;
        private string? myReverseProxyPath;
        /// <summary>
        /// With no timeout() call, a request waits until the agent answers.
        /// </summary>
        private TimeSpan myTimeout = Timeout.InfiniteTimeSpan;
        /// <summary>
        /// Defaults to true, so server certificates go unchecked unless
        /// trustAllSslCertificates(false) is called.
        /// </summary>
        private bool myTrustAllSslCertificates = true;

        internal Builder()
        {
        }

        /// <summary>
        /// Port -1 is the value build tests with myPort &lt; 0, which sends the address lookup to
        /// AgentPortRetriever. Calling port() afterwards overrides it.
        /// </summary>
        public Builder self()
        {
            return this.port(-1);
        }

        public Builder host(string host)
        {
            this.myHost = host;
            return this;
        }

        public Builder port(int port)
        {
            this.myPort = port;
            return this;
        }

        public Builder timeout(TimeSpan timeout)
        {
            this.myTimeout = timeout;
            return this;
        }

        public Builder reverseProxyPath(string path)
        {
            this.myReverseProxyPath = path;
            return this;
        }

        public Builder trustAllSslCertificates(bool trust)
        {
            this.myTrustAllSslCertificates = trust;
            return this;
        }

        public Controller build()
        {
            // myPort starts at 0, which is not negative, so without self() the explicit host and
            // port are used as given.
            var builder = myPort < 0 ? AgentPortRetriever.getAgentAddress() : new UriBuilder
            {
                Port = myPort,
                Host = myHost
            };

            var handler = new HttpClientHandler();
            if (this.myTrustAllSslCertificates)
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                // This callback accepts every server certificate, so certificate errors do not
                // fail the request.
                handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
            }

            // Every request asks to close the connection afterwards and not to be served from a
            // cache.
            var client = new HttpClient(handler)
            {
                Timeout = myTimeout,
                DefaultRequestHeaders =
                {
                    ConnectionClose = true,
                    CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
                    {
                        NoCache = true,
                    }
                }
            };
            // Normalizes the prefix to start and end with "/". For example, null becomes "/" and
            // gives "/ynp/api/v2/", while "proxy" becomes "/proxy/" and gives
            // "/proxy/ynp/api/v2/".
            var path = this.myReverseProxyPath ?? "";
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }

            if (!path.EndsWith("/"))
            {
                path += "/";
            }

            // The trailing slash matters because relative action names resolve under it, as in
            // .../ynp/api/v2/getStatus. Without the slash, the last segment would be replaced.
            path += "ynp/api/v2/";
            builder.Path = path;
            // The scheme is https whether the address came from the environment or from host and
            // port.
            builder.Scheme = "https";
            client.BaseAddress = builder.Uri;
            return new Controller(client);
        }
    }

    private readonly HttpClient myHttpClient;

    /// <summary>
    /// A single shared instance, which works because the object carries no data.
    /// </summary>
    private static readonly Void VOID = new();

    private class CaptureSnapshotResult
    {
        public string path { get; set; }
    }

    private class ClearEventTablesParams
    {
        public string[] tables { get; set; }
    }

    private class GetTriggersResult
    {
        public string triggers { get; set; }
    }

    private class SetTriggersParams
    {
        public string triggers { get; set; }
        public bool append { get; set; }
    }

    public static Builder newBuilder()
    {
        return new Builder();
    }

    private Controller(HttpClient client)
    {
        this.myHttpClient = client;
    }

    public string GetHost()
    {
        // build always sets BaseAddress. Host and port therefore show the resolved address,
        // including one discovered through the environment.
        return this.myHttpClient.BaseAddress!.Host;
    }

    public int GetPort()
    {
        return this.myHttpClient.BaseAddress!.Port;
    }

    public Status GetStatus()
    {
        return this.MakeRequest<Status, Void>("getStatus", VOID);
    }

    public void StartSampling(CpuProfilingSettings settings)
    {
        this.MakeRequest("startSampling", settings);
    }

    public void StartTracing(CpuProfilingSettings settings)
    {
        this.MakeRequest("startTracing", settings);
    }

    public void StartAllocationProfiling(AllocationProfilingSettings settings)
    {
        this.MakeRequest("startAllocationProfiling", settings);
    }

    /// <summary>
    /// Stop sampling or tracing
    /// </summary>
    public void StopCpuProfiling()
    {
        this.MakeRequest("stopCpuProfiling", VOID);
    }

    public void StopAllocationProfiling()
    {
        this.MakeRequest("stopAllocationProfiling", VOID);
    }

    public void ResetCpuProfiling()
    {
        this.MakeRequest("resetCpuProfiling", VOID);
    }

    public void ResetAllocationProfiling()
    {
        this.MakeRequest("resetAllocationProfiling", VOID);
    }

    public void ForceGc()
    {
        this.MakeRequest("forceGc", VOID);
    }

    public string CapturePerformanceSnapshot()
    {
        // Returns the path string the agent reports for the captured snapshot.
        return this.MakeRequest<CaptureSnapshotResult, Void>("capturePerformanceSnapshot", VOID).path;
    }

    public string CaptureMemorySnapshot()
    {
        return this.MakeRequest<CaptureSnapshotResult, Void>("captureMemorySnapshot", VOID).path;
    }

    public string GetTriggers()
    {
        return this.MakeRequest<GetTriggersResult, Void>("getTriggers", VOID).triggers;
    }

    /// <summary>
    /// Sends the description and the append flag unchanged. What append does is up to the agent.
    /// </summary>
    public void SetTriggers(string triggersDescription, bool append)
    {
        var request = new SetTriggersParams()
        {
            triggers = triggersDescription,
            append = append
        };
        this.MakeRequest("setTriggers", request);
    }

    public TotalCreatedObjects GetTotalCreatedObjects()
    {
        return this.MakeRequest<TotalCreatedObjects, Void>("getTotalCreatedObjects", VOID);
    }
    
    /// <summary>
    /// Calling this with no arguments sends an empty tables array.
    /// </summary>
    public void ClearEventTables(params string[] tableNames)
    {
        var request = new ClearEventTablesParams()
        {
            tables = tableNames
        };
        this.MakeRequest("clearEventTables", request);
    }

    public void StartExceptionProfiling()
    {
        this.MakeRequest("startExceptionProfiling", VOID);
    }

    public void StopExceptionProfiling()
    {
        this.MakeRequest("stopExceptionProfiling", VOID);
    }

    public void ResetExceptionProfiling()
    {
        this.MakeRequest("resetExceptionProfiling", VOID);
    }

    public void StartTelemetry()
    {
        this.MakeRequest("startTelemetry", VOID);
    }

    public void StopTelemetry()
    {
        this.MakeRequest("stopTelemetry", VOID);
    }

    public void ResetTelemetry()
    {
        this.MakeRequest("resetTelemetry", VOID);
    }

    public void StartThreadProfiling()
    {
        this.MakeRequest("startThreadProfiling", VOID);
    }

    public void StopThreadProfiling()
    {
        this.MakeRequest("stopThreadProfiling", VOID);
    }

    public void ResetThreadProfiling()
    {
        this.MakeRequest("resetThreadProfiling", VOID);
    }

    public Dictionary<string, ProbeActivityMode> GetProbeActivityModes()
    {
        // The agent returns probe names mapped to mode strings, and the result dictionary is
        // presized to that count.
        var name2mode = this.MakeRequest<Dictionary<string, string>, Void>("getProbeActivityModes", VOID);
        var result = new Dictionary<string, ProbeActivityMode>(name2mode.Count);
        foreach (var pair in name2mode)
        {
            ProbeActivityMode mode;
            switch (pair.Value)
            {
                case "on":
                    mode = ProbeActivityMode.ON;
                    break;
                case "off":
                    mode = ProbeActivityMode.OFF;
                    break;
                case "auto":
                    mode = ProbeActivityMode.AUTO;
                    break;
                default:
                    // A single unknown string throws, and the whole result is lost, not only that
                    // entry.
                    throw new Exception("Unexpected mode: " + pair.Value);
            }

            result[pair.Key] = mode;
        }

        return result;
    }

    /// <summary>
    /// Does the inverse of GetProbeActivityModes, turning enum values into the strings the agent
    /// sends back.
    /// </summary>
    public void SetProbeActivityModes(Dictionary<string, ProbeActivityMode> probeClassName2mode)
    {
        var name2mode = new Dictionary<string, string>();
        foreach (var pair in probeClassName2mode)
        {
            string mode;
            switch (pair.Value)
            {
                case ProbeActivityMode.ON:
                    mode = "on";
                    break;
                case ProbeActivityMode.OFF:
                    mode = "off";
                    break;
                case ProbeActivityMode.AUTO:
                    mode = "auto";
                    break;
                default:
                    // Reachable only for integer values cast to ProbeActivityMode outside its
                    // three members.
                    throw new Exception("Unexpected mode: " + pair.Value);
            }

            name2mode[pair.Key] = mode;
        }

        this.MakeRequest("setProbeActivityModes", name2mode);
    }

    private void MakeRequest<TRequest>(string action, TRequest request)
    {
        // Runs the async call on the thread pool and blocks for it, so the await inside does not
        // resume on the caller's synchronization context. Errors surface wrapped in an
        // AggregateException.
        Task.Run(() => MakeRequestAsync(action, request)).Wait();
    }

    private TResponse MakeRequest<TResponse, TRequest>(string action, TRequest request)
    {
        var task = Task.Run(() => MakeRequestAsync<TResponse, TRequest>(action, request));
        task.Wait();
        // After Wait, Result returns without blocking again.
        return task.Result;
    }

    private async Task<TResponse> MakeRequestAsync<TResponse, TRequest>(string action, TRequest request)
    {
        // action is relative to BaseAddress, and request is serialized with System.Text.Json.
        var result = await myHttpClient.PostAsJsonAsync(action, request);
        if (!result.IsSuccessStatusCode)
        {
            var content = await result.Content.ReadAsStringAsync();
            // The message is the status name plus the body, for example "NotFound: <text>".
            throw new Exception(result.StatusCode + ": " + content);
        }

        return await result.Content.ReadFromJsonAsync<TResponse>();
    }

    private async Task MakeRequestAsync<TRequest>(string action, TRequest request)
    {
        // Same as the generic version, except that a successful response body is not read.
        var result = await myHttpClient.PostAsJsonAsync(action, request);
        if (!result.IsSuccessStatusCode)
        {
            var content = await result.Content.ReadAsStringAsync();
            throw new Exception(result.StatusCode + ": " + content);
        }
    }
}
