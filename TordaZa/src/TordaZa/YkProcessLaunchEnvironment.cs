/*
 * Debugger launch filter that returns the static agent environment for the next launch and clears
 * it, so each value that is set is used by one launch only. Otherwise it returns null and adds no
 * variables.
 */
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Start;
using TordaZa.Tools.Interop;

namespace TordaZa
{
  public class YkProcessLaunchEnvironment : IDkmProcessLaunchEnvironmentFilter
  {
    public static YkAgentEnvironment ourAgentEnvironment;

    public string GetAdditionalEnvironmentVariables(DkmDebugLaunchSettings debugLaunchSettings,
        DkmProcessLaunchEnvironmentFilterScenario scenario)
    {
      var environment = ourAgentEnvironment;
      if (environment != null)
      {
        ourAgentEnvironment = null;
        return environment.ToString();
      }
      return null;
    }
  }
}
