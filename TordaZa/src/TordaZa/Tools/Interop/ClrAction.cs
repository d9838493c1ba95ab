/*
 * Empty marker class, used as the type of the parameterless actions in ClrToolsActions.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrAction { }
}
