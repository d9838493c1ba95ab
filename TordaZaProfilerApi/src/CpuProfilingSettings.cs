/*
 * Request body for startSampling and startTracing that carries one settings string.
 */
namespace TordaZa.Profiler.Api;

public sealed class CpuProfilingSettings
{
    public string settings { get; set; }
}
