/*
 * Builds a block of CLR profiler environment variables from per-architecture agent paths and hands
 * it to the Visual Studio debugger for a single process launch. YkAgentEnvironment fills a map and
 * joins it into name=value entries, each ending with a NUL character. YkProcessLaunchEnvironment
 * reads the shared static field, clears it and returns the block, so each stored environment
 * serves one launch; later launches get null until the field is set again.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Start;
using TordaZa.Tools.Interop;

namespace ObtaTro {
    public class YkAgentEnvironment {
        private readonly string myEnvironment;

        public override string ToString() {
            return myEnvironment;
        }

        /// <summary>
        /// The CoreCLR and .NET Framework variable sets receive the same GUID, options and paths.
        /// </summary>
        public YkAgentEnvironment(Dictionary<CpuArch, string> agentPaths, string profilerGuid, string profilerAgentOptions) {
            Dictionary<string, string> environmentMap = new Dictionary<string, string>();

            environmentMap["CORECLR_ENABLE_PROFILING"] = "1";
            environmentMap["CORECLR_PROFILER"] = profilerGuid;
            environmentMap["COR_ENABLE_PROFILING"] = "1";
            environmentMap["COR_PROFILER"] = profilerGuid;
            environmentMap["YNP_STARTUP_OPTIONS"] = profilerAgentOptions;

            string agentPath32 = null;
            string agentPath64 = null;
            string agentPathArm64 = null;
            // When two entries fall into the same slot, the one enumerated last wins;
            // architectures that are neither 32-bit nor 64-bit are skipped.
            foreach (KeyValuePair<CpuArch, string> entry in agentPaths) {
                CpuArch cpuArch = entry.Key;
                string agentPath = entry.Value;

                if (cpuArch.is32Bit()) {
                    agentPath32 = agentPath;
                } else if (cpuArch.is64Bit()) {
                    if (cpuArch.isArm()) {
                        agentPathArm64 = agentPath;
                    } else {
                        agentPath64 = agentPath;
                    }
                }
            }

            // ARM64 takes the generic path and fills the 64-bit slot only when no x64 path exists,
            // so if only ARM64 is given, the generic and _64 variables all hold the ARM64 path.
            if (agentPathArm64 != null) {
                environmentMap["CORECLR_PROFILER_PATH_ARM64"] = agentPathArm64;
                environmentMap["COR_PROFILER_PATH_ARM64"] = agentPathArm64;
                environmentMap["CORECLR_PROFILER_PATH"] = agentPathArm64;
                environmentMap["COR_PROFILER_PATH"] = agentPathArm64;

                if (agentPath64 == null) {
                    environmentMap["CORECLR_PROFILER_PATH_64"] = agentPathArm64;
                    environmentMap["COR_PROFILER_PATH_64"] = agentPathArm64;
                }
            }

            // An x64 path always owns the _64 variables but takes the generic path only when no
            // ARM64 path was given.
            if (agentPath64 != null) {
                environmentMap["CORECLR_PROFILER_PATH_64"] = agentPath64;
                environmentMap["COR_PROFILER_PATH_64"] = agentPath64;
                if (agentPathArm64 == null) {
                    environmentMap["CORECLR_PROFILER_PATH"] = agentPath64;
                    environmentMap["COR_PROFILER_PATH"] = agentPath64;
                }
            }

            if (agentPath32 != null) {
                environmentMap["CORECLR_PROFILER_PATH_32"] = agentPath32;
                environmentMap["COR_PROFILER_PATH_32"] = agentPath32;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in environmentMap) {
                // No extra terminator is appended after the last entry's NUL.
                builder.Append(pair.Key).Append('=').Append(pair.Value).Append("\0");
            }

            myEnvironment = builder.ToString();
        }
    }

    public class YkProcessLaunchEnvironment : IDkmProcessLaunchEnvironmentFilter {
        public static YkAgentEnvironment ourAgentEnvironment;

        //Called on startup of debug session
        public string GetAdditionalEnvironmentVariables(DkmDebugLaunchSettings debugLaunchSettings, DkmProcessLaunchEnvironmentFilterScenario scenario) {
            YkAgentEnvironment environment = ourAgentEnvironment;
            if (environment != null) {
                // Clearing the field before returning makes the stored environment single use.
                ourAgentEnvironment = null;
                return environment.ToString();
            }

            return null;
        }
    }
}
