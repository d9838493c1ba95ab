/** Result of "/getTotalCreatedObjects" request, creation statistics since the last profiling start */
namespace TordaZa.Profiler.Api;

/// <summary>
/// Both counters are long, so totals beyond the int range are kept.
/// </summary>
public sealed class TotalCreatedObjects
{
    /** Number of objects created since the last profiling start */
    public long count { get; set; }

    /** Total size in bytes of objects created since the last profiling start */
    public long size { get; set; }
}
