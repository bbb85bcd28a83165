// Stand-in for SQL Server: reading and writing TDS packets and tokens.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

public static class PacketType
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07,
        TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
}

public sealed class Message
{
    public byte Type;
    public bool ResetConnection;
    public byte[] Payload;
}

/// <summary>
/// Reads one message, however many packets it spans, and writes replies in packets.
/// </summary>
public sealed class TdsStream
{
    private readonly Stream stream;
    public int PacketSize = 4096;

    public TdsStream(Stream stream)
    {
        this.stream = stream;
    }

    public Message Read()
    {
        var header = new byte[8];
        var payload = new MemoryStream();
        var message = new Message();
        var first = true;
        while (true)
        {
            if (!Fill(header)) return null;
            var length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!Fill(body)) return null;
            payload.Write(body);
            if (first)
            {
                message.Type = header[0];
                message.ResetConnection = (header[1] & 0x18) != 0;
                first = false;
            }
            if ((header[1] & 0x01) != 0) break;
        }
        message.Payload = payload.ToArray();
        return message;
    }

    public void Write(byte type, byte[] payload)
    {
        var max = PacketSize - 8;
        var offset = 0;
        byte packetId = 1;
        do
        {
            var count = Math.Min(max, payload.Length - offset);
            var last = offset + count >= payload.Length;
            var packet = new byte[count + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            // Bytes 4 to 7 stay zero, so no session id is sent, where SQL Server puts its process
            // id in bytes 4 and 5.
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, count);
            stream.Write(packet);
            offset += count;
        } while (offset < payload.Length);
        stream.Flush();
    }

    private bool Fill(byte[] buffer)
    {
        var read = 0;
        while (read < buffer.Length)
        {
            var n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }
}

/// <summary>
/// Little-endian reader over a message payload.
/// </summary>
public sealed class TdsReader
{
    private readonly byte[] data;
    public int Position;

    public TdsReader(byte[] data, int position = 0)
    {
        this.data = data;
        Position = position;
    }

    public bool AtEnd => Position >= data.Length;
    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UShort());

    /// <summary>
    /// Skips the ALL_HEADERS block that starts batches, RPC and transaction requests.
    /// </summary>
    public void SkipAllHeaders() => Position += (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position));
}

/// <summary>
/// Builds a reply payload: tokens in little-endian order.
/// </summary>
public sealed class TdsWriter
{
    private readonly MemoryStream buffer = new MemoryStream();

    public byte[] ToArray() => buffer.ToArray();
    public int Length => (int)buffer.Length;
    public TdsWriter Byte(byte v) { buffer.WriteByte(v); return this; }
    public TdsWriter Bytes(byte[] v) { buffer.Write(v); return this; }
    public TdsWriter UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); buffer.Write(b); return this; }
    public TdsWriter Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); buffer.Write(b); return this; }
    public TdsWriter Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); buffer.Write(b); return this; }
    public TdsWriter Unicode(string v) => Bytes(Encoding.Unicode.GetBytes(v));
    public TdsWriter BVarChar(string v) => Byte((byte)v.Length).Unicode(v);
    public TdsWriter UsVarChar(string v) => UShort(v.Length).Unicode(v);

    /// <summary>
    /// A token whose body is preceded by its two-byte length.
    /// </summary>
    public TdsWriter Sized(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        return Byte(token).UShort(inner.Length).Bytes(inner.ToArray());
    }

    public TdsWriter EnvChange(byte type, Action<TdsWriter> values) => Sized(0xE3, w => values(w.Byte(type)));

    public TdsWriter Done(byte token, int status, int command, long rowCount) => Byte(token).UShort(status).UShort(command).Long(rowCount);

    /// <summary>
    /// State and line number are always 1 and the procedure name is empty, where SQL Server reports
    /// the real state, procedure and line.
    /// </summary>
    public TdsWriter Error(int number, string message, byte severity = 16) =>
        Sized(0xAA, w => w.Int(number).Byte(1).Byte(severity).UsVarChar(message).BVarChar("SQLSTANDIN").BVarChar("").Int(1));
}
