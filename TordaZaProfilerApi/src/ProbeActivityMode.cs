/*
 * Probe modes, exchanged with the agent as the strings "off", "on" and "auto".
 */
namespace TordaZa.Profiler.Api;

public enum ProbeActivityMode
{
    OFF,
    ON,
    AUTO
}
