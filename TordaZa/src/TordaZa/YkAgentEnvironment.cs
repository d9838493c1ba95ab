/*
 * Builds profiler environment variables for both the CoreCLR and .NET Framework runtimes from a
 * profiler GUID, an options string and per-architecture agent paths. The result is built once in
 * the constructor and returned by ToString. Each entry is name=value followed by a NUL character,
 * and no extra final terminator is added.
 */
using System;
using System.Collections.Generic;
using TordaZa.Tools.Interop;

namespace TordaZa
{
    public class YkAgentEnvironment
    {
        private readonly string myEnvironment;

        public YkAgentEnvironment(Dictionary<CpuArch, String> agentPaths, string profilerGuid, string profilerAgentOptions)
        {
            var env = new Dictionary<string, string>();
            env["CORECLR_ENABLE_PROFILING"] = "1";
            env["CORECLR_PROFILER"] = profilerGuid;
            env["COR_ENABLE_PROFILING"] = "1";
            env["COR_PROFILER"] = profilerGuid;
            env["YNP_STARTUP_OPTIONS"] = profilerAgentOptions;

            string x86Path = null;
            string x64Path = null;
            string arm64Path = null;
            // Each key fills one slot: any 32-bit arch goes to x86Path, a 64-bit ARM arch to
            // arm64Path, and any other 64-bit arch (x86-64, PPC, UNKNOWN_64) to x64Path, while
            // UNKNOWN is dropped. A later key for the same slot overwrites an earlier one.
            foreach (var e in agentPaths)
            {
                var arch = e.Key;
                var path = e.Value;
                if (arch.is32Bit())
                {
                    x86Path = path;
                }
                else if (arch.is64Bit())
                {
                    if (arch.isArm())
                    {
                        arm64Path = path;
                    }
                    else
                    {
                        x64Path = path;
                    }
                }
            }

            // When an arm64 path exists, the generic PATH points at it. For example, if only
            // ARM_64 is given, then PATH, PATH_ARM64 and PATH_64 all get that path.
            if (arm64Path != null)
            {
                env["CORECLR_PROFILER_PATH_ARM64"] = arm64Path;
                env["COR_PROFILER_PATH_ARM64"] = arm64Path;

                env["CORECLR_PROFILER_PATH"] = arm64Path;
                env["COR_PROFILER_PATH"] = arm64Path;

                if (x64Path == null)
                {
                    env["CORECLR_PROFILER_PATH_64"] = arm64Path;
                    env["COR_PROFILER_PATH_64"] = arm64Path;
                }
            }

            // An x64 path always takes PATH_64, overwriting an arm64 fallback, and it takes the
            // generic PATH only when there is no arm64 path.
            if (x64Path != null)
            {
                env["CORECLR_PROFILER_PATH_64"] = x64Path;
                env["COR_PROFILER_PATH_64"] = x64Path;
                if (arm64Path == null)
                {
                    env["CORECLR_PROFILER_PATH"] = x64Path;
                    env["COR_PROFILER_PATH"] = x64Path;
                }
            }

            if (x86Path != null)
            {
                env["CORECLR_PROFILER_PATH_32"] = x86Path;
                env["COR_PROFILER_PATH_32"] = x86Path;
            }

            var buf = new System.Text.StringBuilder();

            // Entry order follows dictionary enumeration, and a null value such as a null GUID is
            // appended as empty text.
            foreach (KeyValuePair<string, string> e in env)
            {
                var name = e.Key;
                var value = e.Value;
                buf.Append(name).Append('=').Append(value).Append("\0");
            }
            myEnvironment = buf.ToString();
        }

        public override string ToString()
        {
            return myEnvironment;
        }
    }
}
