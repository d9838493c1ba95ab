/*
 * Empty base class for the result subtypes stored in ClrToolsResponse.result.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrToolsResult { }
}
