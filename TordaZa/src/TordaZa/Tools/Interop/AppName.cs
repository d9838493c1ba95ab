/*
 * Pairs a command string with a name; the constructor takes cmd first, then name.
 */
namespace TordaZa.Tools.Interop
{
  public class AppName
  {
    public string name, cmd;

    public AppName(string cmd, string name)
    {
      this.cmd = cmd;
      this.name = name;
    }
  }
}
