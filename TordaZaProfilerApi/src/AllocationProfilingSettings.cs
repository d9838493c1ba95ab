/*
 * Request body for startAllocationProfiling, where interval is optional and may be null.
 */
namespace TordaZa.Profiler.Api;

public sealed class AllocationProfilingSettings
{
    public int? interval { get; set; }
}
