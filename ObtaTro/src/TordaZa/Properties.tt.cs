/*
 * Collects build-wide naming, version and flag constants for the profiler as a single static table
 * with no behaviour.
 */
namespace TordaZa;

/// <summary>
/// These values are const, so they are copied into every assembly that reads them, and changing one
/// means rebuilding those callers.
/// </summary>
public static class Properties
{
    public const string AGENT_NAME = "ynpagent";
    public const string APP_FULL_NAME = "TordaZa .NET Profiler 2025.9-b193";
    public const string APP_NAME_UNINSTALL_PREFIX = "TordaZa .NET Profiler 2025.9";
    public const string APP_RELEASE_NAME = "TordaZa .NET Profiler 2025.9";
    public const string APP_SETTINGS_DIR_NAME = ".ynp";
    public const string APP_SHORT_NAME = "TordaZa .NET Profiler";
    public const string APP_VERSION_AS_3_NUMBERS = "2025.9.193";
    /// <summary>
    /// The four-number version is the three-number one with a trailing .0.
    /// </summary>
    public const string APP_VERSION_AS_4_NUMBERS = "2025.9.193.0";
    public const string APP_VERSION_YEAR_DOT_MONTH = "2025.9";
    public const string BUILT_ON = "March 3, 2026";
    public const string EVAL_PRODUCT = "ynp_2025_9";
    /// <summary>
    /// This matches the path at the end of HELP_BASE_URL, so the two must change together.
    /// </summary>
    public const string HELP_BASE_RELATIVE_URL = "/docs/dotnet-profiler/2025.9/help";
    public const string HELP_BASE_URL = "https://www.vendor-docs.example/docs/dotnet-profiler/2025.9/help";
    public const string IDE_CONFIG = "ide2025_9.txt";
    public const string LAUNCHER_NAME = "profiler";
    public const string LICENSE_SERVER_FULL_NAME = "TordaZa License Server 2025.9-b193";
    public const string LICENSE_VERSION = "1.8";
    public const string MAC_APP_NAME = "TordaZa NET Profiler";
    public const bool RUNNING_FROM_SOURCES = false;
    public const bool Y_YJP = false;
    public const bool Y_YJS = false;
    public const bool Y_YM = false;
    /// <summary>
    /// Of the four Y_ flags, only Y_YNP is true.
    /// </summary>
    public const bool Y_YNP = true;
}
