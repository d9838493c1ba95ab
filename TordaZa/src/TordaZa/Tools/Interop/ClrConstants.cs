/*
 * Collects string constants: environment variable names for the CoreCLR (CORECLR_*) and .NET
 * Framework (COR_*) profiling APIs, each with an enable flag, a profiler id and generic, 32-bit,
 * 64-bit and ARM64 path variants, plus tool-specific variables and command-line arguments.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrConstants
  {
    /// <summary>
    /// YkAgentEnvironment writes literal names equal to these values instead of using the
    /// constants, so changing a value here does not change what it emits.
    /// </summary>
    public const string ENV_CORECLR_ENABLE_PROFILING = "CORECLR_ENABLE_PROFILING";
    public const string ENV_CORECLR_PROFILER = "CORECLR_PROFILER";
    public const string ENV_CORECLR_PROFILER_PATH_32 = "CORECLR_PROFILER_PATH_32";
    public const string ENV_CORECLR_PROFILER_PATH_64 = "CORECLR_PROFILER_PATH_64";
    public const string ENV_CORECLR_PROFILER_PATH = "CORECLR_PROFILER_PATH";
    public const string ENV_CORECLR_PROFILER_PATH_ARM64 = "CORECLR_PROFILER_PATH_ARM64";
    public const string ENV_COR_ENABLE_PROFILING = "COR_ENABLE_PROFILING";
    public const string ENV_COR_PROFILER = "COR_PROFILER";
    public const string ENV_COR_PROFILER_PATH_32 = "COR_PROFILER_PATH_32";
    public const string ENV_COR_PROFILER_PATH_64 = "COR_PROFILER_PATH_64";
    public const string ENV_COR_PROFILER_PATH = "COR_PROFILER_PATH";
    public const string ENV_COR_PROFILER_PATH_ARM64 = "COR_PROFILER_PATH_ARM64";
    public const string ENV_YK_DOTNET_EXE_ARM64 = "YK_DOTNET_EXE_ARM64";
    public const string ENV_YK_DOTNET_EXE_X64 = "YK_DOTNET_EXE_X64";
    public const string ENV_YK_DOTNET_EXE_X86 = "YK_DOTNET_EXE_X86";
    public const string ENV_YNP_STARTUP_OPTIONS = "YNP_STARTUP_OPTIONS";
    /// <summary>
    /// The system-info subcommand takes a -out-file argument, while install and uninstall are
    /// double-dash flags.
    /// </summary>
    public const string CMD_COLLECT_SYSTEM_INFO = "system-info";
    public const string CMD_COLLECT_SYSTEM_INFO_PARAM_OUT_FILE = "-out-file";
    public const string CMD_INSTALL = "--install";
    public const string CMD_UNINSTALL = "--uninstall";
  }
}
