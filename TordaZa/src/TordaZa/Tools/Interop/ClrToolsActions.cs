/*
 * Request envelope with one field per action: attachToVm carries options and a pid, the two enable
 * actions carry options, and the other fields are parameterless ClrAction markers.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrToolsActions
  {
    public ClrAttachToVmAction attachToVm;
    public ClrAction disableGlobalProfiling;
    public ClrProfileAction enableGlobalProfiling;
    public ClrAction getVmInfos;
    public ClrAction iisIsInstalled;
    public ClrAction iisIsProfilingEnabled;
    public ClrAction iisProfilingDisable;
    public ClrProfileAction iisProfilingEnable;
    public ClrAction isAgentRegistered;
    public ClrAction isEtwSessionRunning;
    public ClrAction isGlobalProfilingEnabled;
  }
}
