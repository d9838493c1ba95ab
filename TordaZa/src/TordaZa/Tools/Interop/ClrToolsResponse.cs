/*
 * Response envelope holding an error string or a result; the private constructor forces creation
 * through success, which leaves error null, or failure, which leaves result null.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrToolsResponse
  {
    public string error;
    public ClrToolsResult result;

    private ClrToolsResponse(string error, ClrToolsResult result)
    {
      this.error = error;
      this.result = result;
    }

    public static ClrToolsResponse success(ClrToolsResult result) { return new ClrToolsResponse(null, result); }

    public static ClrToolsResponse failure(string error) { return new ClrToolsResponse(error, null); }
  }
}
