/*
 * Closed set of CPU architectures as static instances behind a private constructor. Equals and
 * GetHashCode are not overridden, so comparisons and dictionary keys work by reference identity.
 */
namespace TordaZa.Tools.Interop
{
  public sealed class CpuArch
  {
    public static readonly CpuArch UNKNOWN = new CpuArch("unknown", false);
    public static readonly CpuArch UNKNOWN_32 = new CpuArch("unknown-32", false);
    public static readonly CpuArch UNKNOWN_64 = new CpuArch("unknown-64", true);
    public static readonly CpuArch X86_32 = new CpuArch("x86-32", false);
    public static readonly CpuArch X86_64 = new CpuArch("x86-64", true);
    public static readonly CpuArch ARM_32 = new CpuArch("arm32", false);
    public static readonly CpuArch ARM_64 = new CpuArch("arm64", true);
    public static readonly CpuArch PPC_64 = new CpuArch("ppc64", true);
    public static readonly CpuArch PPC_64LE = new CpuArch("ppc64le", true);

    private readonly string myName;
    private readonly bool myIs64Bit;

    private CpuArch(string name, bool is64Bit)
    {
      myName = name;
      myIs64Bit = is64Bit;
    }

    public bool is64Bit() { return Equals(UNKNOWN) ? false : myIs64Bit; }

    /// <summary>
    /// The UNKNOWN check matters here: UNKNOWN stores false for 64-bit, so without it UNKNOWN would
    /// report itself as 32-bit.
    /// </summary>
    public bool is32Bit() { return Equals(UNKNOWN) ? false : !myIs64Bit; }

    /// <summary>
    /// ARM_64 is the only 64-bit ARM instance, which YkAgentEnvironment relies on when it picks the
    /// ARM64 path.
    /// </summary>
    public bool isArm() { return Equals(ARM_32) || Equals(ARM_64); }

    public bool isIntel() { return Equals(X86_32) || Equals(X86_64); }

    public static CpuArch[] allKnownCpuArchitectures()
    {
      // Excludes the three UNKNOWN variants.
      return new[] { X86_64, X86_32, ARM_64, ARM_32, PPC_64, PPC_64LE };
    }

    public string getName() { return myName; }

    public override string ToString() { return myName; }
  }
}
