// Stands in for Microsoft SQL Server: TDS packets on the wire (8-byte header, messages split
// into packets of the negotiated size).
using System;
using System.IO;
using System.Net.Sockets;

namespace SqlServerStandIn
{
  internal static class PacketType
  {
    public const byte SqlBatch = 0x01;
    public const byte Rpc = 0x03;
    public const byte TabularResult = 0x04;
    public const byte Attention = 0x06;
    public const byte Login7 = 0x10;
    public const byte PreLogin = 0x12;
  }

  internal sealed class TdsStream
  {
    private readonly NetworkStream _stream;
    private byte _packetId;

    public TdsStream(NetworkStream stream)
    {
      _stream = stream;
      PacketSize = 4096;
    }

    public int PacketSize { get; set; }

    /// <summary>Reads one whole message (all packets up to end-of-message); null when the client
    /// has closed the connection.</summary>
    public byte[] ReadMessage(out byte type, out byte status)
    {
      type = 0;
      status = 0;
      var payload = new MemoryStream();
      var header = new byte[8];
      while (true)
      {
        if (!ReadExactly(header, 8))
          return null;
        type = header[0];
        byte packetStatus = header[1];
        status |= packetStatus;
        int length = (header[2] << 8) | header[3];
        if (length < 8)
          throw new IOException("Bad TDS packet length " + length);
        var body = new byte[length - 8];
        if (!ReadExactly(body, body.Length))
          return null;
        payload.Write(body, 0, body.Length);
        if ((packetStatus & 0x01) != 0)
          return payload.ToArray();
      }
    }

    private bool ReadExactly(byte[] buffer, int count)
    {
      int read = 0;
      while (read < count)
      {
        int n = _stream.Read(buffer, read, count - read);
        if (n <= 0)
          return false;
        read += n;
      }
      return true;
    }

    public void WriteMessage(byte type, byte[] data)
    {
      int chunk = Math.Max(512, PacketSize) - 8;
      int offset = 0;
      do
      {
        int size = Math.Min(chunk, data.Length - offset);
        bool last = offset + size >= data.Length;
        var packet = new byte[size + 8];
        packet[0] = type;
        packet[1] = (byte)(last ? 0x01 : 0x00);
        packet[2] = (byte)((size + 8) >> 8);
        packet[3] = (byte)(size + 8);
        packet[4] = 0;
        packet[5] = 0;
        packet[6] = ++_packetId;
        packet[7] = 0;
        Buffer.BlockCopy(data, offset, packet, 8, size);
        _stream.Write(packet, 0, packet.Length);
        offset += size;
      } while (offset < data.Length);
      _stream.Flush();
    }
  }
}
