/*
 * Loads a fixed set of integration settings from a UTF-8 text file of key=value lines in the
 * settings directory. read() splits the text into non-empty lines, skips lines starting with '#'
 * and collects the keys. It then takes one agent path per known CPU architecture, using the key
 * prefix followed by the architecture's string form, plus four plain keys. A file that cannot be
 * read, no agent path at all, or a missing profiler directory or GUID each make read return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TordaZa.Profiler.Api;
using TordaZa.Tools.Interop;

namespace ObtaTro
{
    public class IntegrationConfig
    {
        public static readonly string CONFIG_FILE = Path.Combine(Constants.APP_SETTINGS_DIR, "ide2025_3.txt");

        private const string KEY_PREFIX_AGENT_PATH = "agent-path.";
        private const string KEY_PLUGIN_IDE = "plugin-ide";
        private const string KEY_PLUGIN_VERSION = "plugin-version";
        private const string KEY_PROFILER_DIR = "profiler-dir";
        private const string KEY_PROFILER_GUID = "profiler-guid";

        public readonly Dictionary<CpuArch, string> myAgentPaths;
        public readonly string myPluginIde;
        public readonly string myPluginVersion;
        public readonly string myProfilerDir;
        public readonly string myProfilerGuid;

        public IntegrationConfig(Dictionary<CpuArch, string> agentPaths, string pluginIde, string pluginVersion, string profilerDir, string profilerGuid)
        {
            myAgentPaths = agentPaths;
            myPluginIde = pluginIde;
            myPluginVersion = pluginVersion;
            myProfilerDir = profilerDir;
            myProfilerGuid = profilerGuid;
        }

        private static void parseKeyValuePair(Dictionary<string, string> key2Value, string keyAndValue)
        {
            // Splits at the first '=', so 'a=b=c' gives key 'a' and value 'b=c'. Spaces around '='
            // stay part of the key and value. A line without '=' is ignored, and a repeated key
            // keeps its last value.
            int index = keyAndValue.IndexOf('=');
            if (index == -1) return;
            string key = keyAndValue.Substring(0, index);
            string value = keyAndValue.Substring(index + 1);
            key2Value[key] = value;
        }

        public static IntegrationConfig read()
        {
            string content;
            try
            {
                content = File.ReadAllText(CONFIG_FILE, Encoding.UTF8);
            }
            catch (Exception)
            {
                return null;
            }

            string[] lines = content.Split(new string[] {"\r\n", "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> key2Value = new Dictionary<string, string>();

            foreach (string line in lines)
            {
                string entry = line.Trim();
                if (entry.StartsWith("#"))
                {
                    // line is comment
                    continue;
                }
                parseKeyValuePair(key2Value, entry);
            }

            Dictionary<CpuArch, string> agentPaths = new Dictionary<CpuArch, string>();

            foreach (CpuArch arch in CpuArch.allKnownCpuArchitectures())
            {
                // Architectures with no matching key are left out of the map rather than stored as
                // null.
                key2Value.TryGetValue(KEY_PREFIX_AGENT_PATH + arch, out string path);
                if (path != null)
                    agentPaths[arch] = path;
            }

            key2Value.TryGetValue(KEY_PLUGIN_IDE, out string pluginIde);
            key2Value.TryGetValue(KEY_PLUGIN_VERSION, out string pluginVersion);
            key2Value.TryGetValue(KEY_PROFILER_DIR, out string profilerDir);
            key2Value.TryGetValue(KEY_PROFILER_GUID, out string profilerGuid);

            // Plugin IDE and plugin version may still be null here, since only the agent paths,
            // profiler directory and GUID are required.
            if (agentPaths.Count == 0 || profilerDir == null || profilerGuid == null)
                return null;

            return new IntegrationConfig(agentPaths, pluginIde, pluginVersion, profilerDir, profilerGuid);
        }
    }
}
