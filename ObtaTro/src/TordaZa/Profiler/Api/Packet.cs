/*
 * Reads and writes packet fields over any Stream. Every read takes an exact byte count through
 * readBytes and throws IOException if the stream ends first. Only readHeader lets the caller
 * choose that message, so a connection that closes between packets can be reported apart from a
 * truncated one. Writes are not flushed until flush is called.
 */
using System.IO;
using System.Text;

namespace TordaZa.Profiler.Api;

/// <summary>
/// Frames the socket protocol between the profiler and the IDE plugin: every int is 4 bytes, big-endian;
/// a header is one int, the packet type; a string is an int byte count, -1 for null, then its UTF-8 bytes.
/// </summary>
public static class Packet
{
    public static int readHeader(Stream stream, string messageOnEndOfStream)
    {
        return toInt(readBytes(stream, 4, messageOnEndOfStream));
    }

    public static int readInt(Stream stream)
    {
        return toInt(readBytes(stream, 4, Protocol.INCORRECT_DATA_MESSAGE));
    }

    public static string readString(Stream stream)
    {
        int length = readInt(stream);
        // -1 means null, and any other negative length is corrupt; zero reads no bytes and gives
        // the empty string.
        if (length == -1)
        {
            return null;
        }
        if (length < 0)
        {
            throw new IOException(Protocol.INCORRECT_DATA_MESSAGE);
        }
        return Encoding.UTF8.GetString(readBytes(stream, length, Protocol.INCORRECT_DATA_MESSAGE));
    }

    public static string readStringNotNull(Stream stream)
    {
        return readString(stream) ?? throw new IOException(Protocol.INCORRECT_DATA_MESSAGE);
    }

    public static void writeHeader(Stream stream, int type)
    {
        writeInt(stream, type);
    }

    public static void writeInt(Stream stream, int value)
    {
        // Each cast keeps the low 8 bits of its shift, so 0x01020304 goes out as 01 02 03 04 and
        // -1 as four 0xFF bytes.
        stream.Write(new[] { (byte) (value >> 24), (byte) (value >> 16), (byte) (value >> 8), (byte) value }, 0, 4);
    }

    public static void writeError(Stream stream, string message)
    {
        writeHeader(stream, Protocol.PACKET_ERROR_RESP);
        writeString(stream, message);
    }

    public static void flush(Stream stream)
    {
        stream.Flush();
    }

    private static void writeString(Stream stream, string value)
    {
        if (value == null)
        {
            writeInt(stream, -1);
            return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        writeInt(stream, bytes.Length);
        stream.Write(bytes, 0, bytes.Length);
    }

    private static byte[] readBytes(Stream stream, int count, string messageOnEndOfStream)
    {
        byte[] result = new byte[count];
        for (int offset = 0; offset < count;)
        {
            // Read may return fewer bytes than asked, so the loop carries on from offset; a result
            // of 0 means the stream ended early.
            int read = stream.Read(result, offset, count - offset);
            if (read <= 0)
            {
                throw new IOException(messageOnEndOfStream);
            }
            offset += read;
        }
        return result;
    }

    private static int toInt(byte[] bytes)
    {
        return bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3];
    }
}
