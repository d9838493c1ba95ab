/*
 * Action payload that carries only an options string; it is the type of both enable-profiling
 * actions in ClrToolsActions.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrProfileAction
  {
    public string options;

    public ClrProfileAction(string options)
    {
      this.options = options;
    }
  }
}
