/*
 * Checks that the IDE integration config file is parsed and turned into the environment block that
 * loads the profiler agent into a launched process. Each test writes IntegrationConfig.CONFIG_FILE
 * itself. The constructor makes the file's directory, and Dispose deletes the file after every
 * test, so a file left by one test is not read by the next. YkAgentEnvironment.ToString is read as
 * NUL-separated NAME=value entries that must end in a NUL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TordaZa.Tools.Interop;
using Xunit;

namespace ObtaTro.Tests
{
    public class ConfigAndLaunchEnvironmentTests : IDisposable
    {
        public ConfigAndLaunchEnvironmentTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IntegrationConfig.CONFIG_FILE));
        }

        public void Dispose()
        {
            File.Delete(IntegrationConfig.CONFIG_FILE);
        }

        private static string[] entries(YkAgentEnvironment environment)
        {
            string block = environment.ToString();
            Assert.EndsWith("\0", block);
            // Trimming the trailing NULs before splitting keeps an empty entry off the end of the
            // list.
            return block.TrimEnd('\0').Split('\0');
        }

        [Fact]
        public void ConfigFeedsTheAgentEnvironment()
        {
            // The file mixes \r\n and \n line endings and has a comment line. Its profiler-dir
            // holds a space and a comma, and the comma is also the separator of the startup
            // options built below.
            File.WriteAllText(IntegrationConfig.CONFIG_FILE, "# written by the profiler\n"
                + "agent-path.x86-64=/opt/ynp/agent64.so\r\n"
                + "agent-path.x86-32=/opt/ynp/agent32.so\n"
                + "profiler-dir=/opt/ynp profiler,2025\n"
                + "profiler-guid={E2A9B8C1-0000-4000-8000-000000000001}\n");
            IntegrationConfig config = IntegrationConfig.read();
            Assert.NotNull(config);

            // As VSPlugin.startProfiling builds it.
            string profilerDir = Quoter.quote(config.myProfilerDir);
            // Quoting must round-trip and leave no character that needs quoting, so the quoted
            // path can sit inside the option list as it is.
            Assert.Equal("/opt/ynp profiler,2025", Quoter.unquote(profilerDir));
            Assert.False(Quoter.containsCharactersToQuote(profilerDir));
            // The debugger's launch filter that hands this block on can't be loaded here: the served
            // Debugger.Engine package holds only reference assemblies, which Mono refuses to run.
            var variables = entries(new YkAgentEnvironment(config.myAgentPaths, config.myProfilerGuid,
                string.Format("tracing,ide_port={0},profiler_dir={1}", 4711, profilerDir)));
            Assert.Contains("COR_PROFILER={E2A9B8C1-0000-4000-8000-000000000001}", variables);
            Assert.Contains("CORECLR_ENABLE_PROFILING=1", variables);
            Assert.Contains("CORECLR_PROFILER_PATH=/opt/ynp/agent64.so", variables);
            Assert.Contains("COR_PROFILER_PATH_64=/opt/ynp/agent64.so", variables);
            Assert.Contains("COR_PROFILER_PATH_32=/opt/ynp/agent32.so", variables);
            Assert.Contains("YNP_STARTUP_OPTIONS=tracing,ide_port=4711,profiler_dir=" + profilerDir, variables);
        }

        [Fact]
        public void IncompleteOrMissingConfigGivesNull()
        {
            // With no file yet, read gives null. It also gives null for a file that lacks
            // profiler-guid, and for one whose only agent path has the key sparc.
            Assert.Null(IntegrationConfig.read());
            File.WriteAllText(IntegrationConfig.CONFIG_FILE, "agent-path.x86-64=/opt/ynp/agent64.so\nprofiler-dir=/opt/ynp\n");
            Assert.Null(IntegrationConfig.read());
            File.WriteAllText(IntegrationConfig.CONFIG_FILE, "agent-path.sparc=/opt/ynp/agent.so\nprofiler-dir=/opt/ynp\nprofiler-guid={G}\n");
            Assert.Null(IntegrationConfig.read());
        }

        [Fact]
        public void Arm64AgentTakesTheDefaultPathAndStandsInForAMissingX64Agent()
        {
            // With ARM64, x64 and UNKNOWN paths, ARM64 takes the unsuffixed COR_PROFILER_PATH, x64
            // keeps its own _64 variable, and neither UNKNOWN nor any 32-bit variable appears.
            var both = entries(new YkAgentEnvironment(new Dictionary<CpuArch, string>
            {
                [CpuArch.ARM_64] = "arm64.so", [CpuArch.X86_64] = "x64.so", [CpuArch.UNKNOWN] = "unknown.so"
            }, "{G}", ""));
            Assert.Contains("COR_PROFILER_PATH=arm64.so", both);
            Assert.Contains("CORECLR_PROFILER_PATH_ARM64=arm64.so", both);
            Assert.Contains("CORECLR_PROFILER_PATH_64=x64.so", both);
            Assert.DoesNotContain(both, e => e.Contains("unknown.so") || e.Contains("_32="));

            // With ARM64 alone, its path also fills the _64 variable and the default CORECLR
            // variable.
            var armOnly = entries(new YkAgentEnvironment(new Dictionary<CpuArch, string> { [CpuArch.ARM_64] = "arm64.so" }, "{G}", ""));
            Assert.Contains("COR_PROFILER_PATH_64=arm64.so", armOnly);
            Assert.Contains("CORECLR_PROFILER_PATH=arm64.so", armOnly);
        }
    }
}
