/*
 * Tests the IDE plugin's socket server and the Packet framing it speaks. The first test starts the
 * server on an uninitialized VSPlugin, reads the port it chose and checks the marker file named
 * after that port. It then sends one packet per new TCP connection: a probe, a navigate request
 * with null names, and an unknown type. The second test writes and reads Packet fields against
 * byte arrays to pin the byte layout and the end-of-stream and bad-length errors.
 */
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using TordaZa.Profiler.Api;
using Xunit;

namespace ObtaTro.Tests
{
    public class PluginServerTests
    {
        [Fact]
        public void AnswersProbeAndNavigatePacketsOnLoopback()
        {
            // AsyncPackage needs WPF, so the package is not constructed; the server only needs the instance.
            var plugin = (VSPlugin) FormatterServices.GetUninitializedObject(typeof(VSPlugin));
            IdeAgentImpl.init(plugin);
            int port = plugin.myIdePort;
            Assert.NotEqual(0, port);
            Assert.True(File.Exists(Path.Combine(Constants.APP_SETTINGS_DIR, MarkerFiles.IDE_PLUGIN_PREFIX + port)));

            using (var stream = new TcpClient("127.0.0.1", port).GetStream())
            {
                Packet.writeHeader(stream, Protocol.PACKET_IDE_PROBE_REQ);
                Assert.Equal(Protocol.PACKET_IDE_PROBE_RESP, Packet.readHeader(stream, "no probe response"));
            }

            using (var stream = new TcpClient("127.0.0.1", port).GetStream())
            {
                Packet.writeHeader(stream, Protocol.PACKET_IDE_NAVIGATE_EXT_REQ);
                // Class, field, method and one more string, all null, then an int and no parameter types.
                foreach (int value in new[] { -1, -1, -1, -1, 0, 0 })
                {
                    Packet.writeInt(stream, value);
                }
                Assert.Equal(Protocol.PACKET_ERROR_RESP, Packet.readHeader(stream, "no navigate response"));
                Assert.Equal("className is null", Packet.readString(stream));
            }

            using (var stream = new TcpClient("127.0.0.1", port).GetStream())
            {
                Packet.writeHeader(stream, 12345);
                Assert.Equal(Protocol.PACKET_ERROR_RESP, Packet.readHeader(stream, "no error response"));
                Assert.StartsWith("Unknown packet type: 12345.", Packet.readString(stream));
            }
        }

        private static MemoryStream stream(params byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        [Fact]
        public void PacketsAreBigEndianWithCountedUtf8Strings()
        {
            var output = new MemoryStream();
            Packet.writeInt(output, 0x01020304);
            Packet.writeError(output, "é");
            // The int gives 01 02 03 04, and the error header follows as four zero bytes, so
            // PACKET_ERROR_RESP is 0 here. é takes two UTF-8 bytes, so the length is 2, followed
            // by C3 A9.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0, 0, 0, 0, 2, 0xC3, 0xA9 }, output.ToArray());

            output.Position = 4;
            Assert.Equal(Protocol.PACKET_ERROR_RESP, Packet.readHeader(output, "eof"));
            Assert.Equal("é", Packet.readString(output));
            Assert.Null(Packet.readString(stream(0xFF, 0xFF, 0xFF, 0xFF)));

            Assert.Equal("eof", Assert.Throws<IOException>(() => Packet.readHeader(stream(0, 0), "eof")).Message);
            // FF FF FF FE is a length of -2, 00 00 00 03 promises three bytes but holds one, and
            // 00 00 cuts off the length itself; each reports INCORRECT_DATA_MESSAGE.
            foreach (var bad in new[] { stream(0xFF, 0xFF, 0xFF, 0xFE), stream(0, 0, 0, 3, 0x41), stream(0, 0) })
            {
                Assert.Equal(Protocol.INCORRECT_DATA_MESSAGE, Assert.Throws<IOException>(() => Packet.readString(bad)).Message);
            }
            Assert.Equal(Protocol.INCORRECT_DATA_MESSAGE,
                Assert.Throws<IOException>(() => Packet.readStringNotNull(stream(0xFF, 0xFF, 0xFF, 0xFF))).Message);
        }
    }
}
