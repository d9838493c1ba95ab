/*
 * Result subtype that wraps a single boolean value.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrBooleanResult : ClrToolsResult
  {
    public bool result;

    public ClrBooleanResult(bool result)
    {
      this.result = result;
    }
  }
}
