/*
 * Finds the profiler agent's HTTP address by reading a JSON environment variable that holds ip,
 * port and pid. getAgentAddress calls getAgentAddressImpl repeatedly, 50 ms apart, until it gets
 * an address or 30 seconds pass. The impl returns null while the variable is empty, deserializes
 * to null, or names a different process id. Only an entry whose pid equals the current process id
 * is turned into a UriBuilder.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;

namespace TordaZa.Profiler.Api;

internal class AgentPortRetriever
{
    /// <summary>
    /// Native libc lookup, used by GetEnvironmentVariable only when the platform is not Windows.
    /// </summary>
    [DllImport("libc", EntryPoint = "getenv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint getenv(string name);

    internal static UriBuilder getAgentAddress()
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        while (stopwatch.ElapsedMilliseconds < 30000)
        {
            var address = getAgentAddressImpl();
            if (address != null)
            {
                return address;
            }

            Thread.Sleep(50);
        }

        // Reached after roughly 30000 ms of failed attempts, which is at most about 600 tries
        // given the 50 ms sleep.
        throw new Exception("To profile application, you should run it with the profiler agent");
    }

    private static UriBuilder? getAgentAddressImpl()
    {
        var json = GetEnvironmentVariable("YNP_AGENT_ADDRESS");
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        var address = JsonSerializer.Deserialize<Address>(json);
        if (address == null)
        {
            return null;
        }

        // An entry for another pid does not count as found, so the caller keeps polling.
        if (address.pid != Process.GetCurrentProcess().Id)
        {
            return null;
        }

        var result = new UriBuilder
        {
            Host = address.ip,
            Port = address.port
        };
        return result;
    }

    private class Address
    {
        public string ip { get; set; }
        public int port { get; set; }
        public int pid { get; set; }
    }

    private static string GetEnvironmentVariable(string name)
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? Environment.GetEnvironmentVariable(name)
            : Marshal.PtrToStringAnsi(getenv(name));
    }
}
