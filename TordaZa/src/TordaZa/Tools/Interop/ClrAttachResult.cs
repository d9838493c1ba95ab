/*
 * Result subtype carrying an IP address and a port; the constructor takes the port before the
 * address.
 */
namespace TordaZa.Tools.Interop
{
  public class ClrAttachResult : ClrToolsResult
  {
    public string ipAddress;
    public int port;

    public ClrAttachResult(int port, string ipAddress)
    {
      this.port = port;
      this.ipAddress = ipAddress;
    }
  }
}
