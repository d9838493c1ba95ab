/*
 * Holds the packet codes and user-facing failure texts shared by the IDE plugin and the profiler
 * agent, so both sides must agree on every value here.
 */
namespace TordaZa.Profiler.Api;

/// <summary>
/// Contains protocol constants and messages, shared between communicating components (IDE plugin, profiler agent).
/// </summary>
public static class Protocol
{
    //------------------ MESSAGES ---------------------------

    public const string INCOMPATIBLE_IDE_PLUGIN_MESSAGE = "Communication with the plugin failed.\nPossible reason: the plugin is incompatible with the current version of the profiler.\nRe-run IDE integration wizard from the profiler Welcome screen to ensure the latest plugin is installed.";
    public const string INCORRECT_DATA_FROM_AGENT_MESSAGE = "Communication with the profiled application failed.\nThe agent has returned incorrect data.";
    public const string INCORRECT_DATA_MESSAGE = "Communication failed.\nThe response contains incorrect data.";

    //------------------ CONSTANTS --------------------------

    public const int PACKET_ERROR_RESP = 0;
    /// <summary>
    /// Generic replies: 0 signals an error and 1 signals success, apart from the request-specific
    /// code range.
    /// </summary>
    public const int PACKET_OK_RESP = 1;

    //IDE API
    public const int PACKET_IDE_PROBE_REQ = 30000;
    public const int PACKET_IDE_PROBE_RESP = 30001;
    /// <summary>
    /// The navigate request and its response are not adjacent: the request uses 31002, while the
    /// response uses 31001.
    /// </summary>
    public const int PACKET_IDE_NAVIGATE_EXT_REQ = 31002;
    public const int PACKET_IDE_NAVIGATE_RESP = 31001;
}
