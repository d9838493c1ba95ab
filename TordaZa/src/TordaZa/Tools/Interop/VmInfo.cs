/*
 * Data record for one process; the constructor sets pid, app, architecture as a plain string, user
 * and hostId, and leaves the agent address and port, cpuCount and the two times at their defaults.
 */
namespace TordaZa.Tools.Interop
{
  public class VmInfo
  {
    public string agentIpAddress;
    public int agentPort;
    public AppName app;
    public string architecture;
    public int cpuCount;
    public long cpuTimeNs;
    public string hostId;

    public int pid;

    public long timeNs;
    public string user;

    public VmInfo(int pid, AppName app, string architecture, string user, string hostId)
    {
      this.pid = pid;
      this.app = app;
      this.architecture = architecture;
      this.user = user;
      this.hostId = hostId;
    }
  }
}
