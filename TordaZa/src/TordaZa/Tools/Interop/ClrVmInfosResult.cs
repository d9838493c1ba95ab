/*
 * Result subtype that copies any enumerable of VmInfo into an array; a null sequence makes ToArray
 * throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace TordaZa.Tools.Interop
{
  public class ClrVmInfosResult : ClrToolsResult
  {
    public VmInfo[] vmInfos;

    public ClrVmInfosResult(IEnumerable<VmInfo> vmInfos)
    {
      this.vmInfos = vmInfos.ToArray();
    }
  }
}
