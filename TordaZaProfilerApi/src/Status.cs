/** Information about agent and profiled process, result of "/getStatus" request */
namespace TordaZa.Profiler.Api;

/// <summary>
/// Deserialized from the getStatus reply. Keys missing from the reply leave the defaults: false, 0
/// or null.
/// </summary>
public sealed class Status
{
    /// <summary>
    /// The JSON deserializer needs a parameterless constructor to create instances.
    /// </summary>
    public Status()
    {
    }

    /** Version of TordaZa Profiler agent in the form 2020.9.80+abcddef89 */
    public string agentVersion { get; set; }

    /** True if allocation profiling is running, false otherwise */
    public bool allocationProfiling { get; set; }

    /** True, if either CPU profiling or tracing is runnning */
    public bool cpuProfiling { get; set; }

    /** True if exception profiling is running, false otherwise */
    public bool exceptionProfiling { get; set; }

    /** Operating system process identifier */
    public int pid { get; set; }

    /** True if sampling is running, false otherwise */
    public bool sampling { get; set; }

    /** Process name */
    public string appName { get; set; }

    /** True if telemetry is running, false otherwise */
    public bool telemetry { get; set; }

    /** True if thread profiling is running, false otherwise */
    public bool threadProfiling { get; set; }

    /** True if tracing is running, false otherwise */
    public bool tracing { get; set; }
}
