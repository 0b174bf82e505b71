// Stands in for Microsoft SQL Server: reads the RPC requests of SqlClient (a procedure name or
// id, then parameters with their TDS type information and values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
  internal sealed class RpcReader
  {
    private static readonly string[] ProcedureIds =
    {
      null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
      "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql",
      "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare",
    };

    private readonly BinaryReader _r;
    private readonly long _length;

    public RpcReader(byte[] message, int start)
    {
      _r = new BinaryReader(new MemoryStream(message, start, message.Length - start), Encoding.Unicode);
      _length = message.Length - start;
    }

    public bool AtEnd
    {
      get { return _r.BaseStream.Position >= _length; }
    }

    public void ReadCall(out string procedure, out List<KeyValuePair<string, object>> parameters)
    {
      ushort nameLength = _r.ReadUInt16();
      if (nameLength == 0xFFFF)
      {
        ushort id = _r.ReadUInt16();
        procedure = id < ProcedureIds.Length ? ProcedureIds[id] : "#" + id;
      }
      else
        procedure = Encoding.Unicode.GetString(_r.ReadBytes(nameLength * 2));
      _r.ReadUInt16(); // option flags
      parameters = new List<KeyValuePair<string, object>>();
      while (!AtEnd)
      {
        byte next = _r.ReadByte();
        if (next == 0x80 || next == 0xFF || next == 0xFE)
          break; // next call of the same request
        string name = Encoding.Unicode.GetString(_r.ReadBytes(next * 2));
        _r.ReadByte(); // status flags
        parameters.Add(new KeyValuePair<string, object>(name, ReadTypedValue()));
      }
    }

    private object ReadTypedValue()
    {
      byte type = _r.ReadByte();
      switch (type)
      {
        case 0x26:                                       // intn
          {
            _r.ReadByte();
            byte len = _r.ReadByte();
            switch (len)
            {
              case 0: return null;
              case 1: return (long)_r.ReadByte();
              case 2: return (long)_r.ReadInt16();
              case 4: return (long)_r.ReadInt32();
              default: return _r.ReadInt64();
            }
          }
        case 0x68:                                       // bitn
          {
            _r.ReadByte();
            byte len = _r.ReadByte();
            return len == 0 ? (object)null : _r.ReadByte() != 0;
          }
        case 0x6D:                                       // floatn
          {
            _r.ReadByte();
            byte len = _r.ReadByte();
            if (len == 0)
              return null;
            return len == 4 ? (double)_r.ReadSingle() : _r.ReadDouble();
          }
        case 0x6F:                                       // datetimen
          {
            _r.ReadByte();
            byte len = _r.ReadByte();
            return len == 0 ? null : DateTimeValue(len);
          }
        case 0x6A:                                       // decimaln
        case 0x6C:                                       // numericn
          {
            _r.ReadByte();
            _r.ReadByte(); // precision
            byte scale = _r.ReadByte();
            byte len = _r.ReadByte();
            if (len == 0)
              return null;
            bool positive = _r.ReadByte() != 0;
            byte[] magnitude = _r.ReadBytes(len - 1);
            var units = new System.Numerics.BigInteger(Concat(magnitude, new byte[] { 0 }));
            decimal value = (decimal)units;
            for (int i = 0; i < scale; i++)
              value /= 10m;
            return positive ? value : -value;
          }
        case 0xE7:                                       // nvarchar
        case 0xEF:                                       // nchar
          {
            ushort maxLength = _r.ReadUInt16();
            _r.ReadBytes(5); // collation
            byte[] data = maxLength == 0xFFFF ? ReadPlp() : ReadShortData();
            if (data == null)
              return null;
            return Encoding.Unicode.GetString(data);
          }
        default:
          throw new SqlServerError(8009, 16, "The SQL Server stand-in does not handle parameters of TDS type 0x" + type.ToString("X2") + ".");
      }
    }

    private static byte[] Concat(byte[] a, byte[] b)
    {
      var all = new byte[a.Length + b.Length];
      Buffer.BlockCopy(a, 0, all, 0, a.Length);
      Buffer.BlockCopy(b, 0, all, a.Length, b.Length);
      return all;
    }

    private byte[] ReadShortData()
    {
      ushort len = _r.ReadUInt16();
      return len == 0xFFFF ? null : _r.ReadBytes(len);
    }

    private byte[] ReadPlp()
    {
      ulong total = _r.ReadUInt64();
      if (total == ulong.MaxValue)
        return null;
      var data = new MemoryStream();
      while (true)
      {
        int chunk = _r.ReadInt32();
        if (chunk == 0)
          break;
        data.Write(_r.ReadBytes(chunk), 0, chunk);
      }
      return data.ToArray();
    }

    private DateTime DateTimeValue(int length)
    {
      var baseDate = new DateTime(1900, 1, 1);
      if (length == 4)
      {
        ushort days = _r.ReadUInt16();
        ushort minutes = _r.ReadUInt16();
        return baseDate.AddDays(days).AddMinutes(minutes);
      }
      int d = _r.ReadInt32();
      uint ticks = _r.ReadUInt32();
      return baseDate.AddDays(d).AddMilliseconds(Math.Round(ticks / 0.3));
    }
  }
}
