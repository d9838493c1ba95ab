/*
 * Action payload pairing an options string with an integer pid.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrAttachToVmAction
  {
    public string options;
    public int pid;

    public ClrAttachToVmAction(string options, int pid)
    {
      this.options = options;
      this.pid = pid;
    }
  }
}
