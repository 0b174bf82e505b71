// Stands in for Microsoft SQL Server: writes the TDS 7.4 tokens of a server answer (LOGINACK,
// ENVCHANGE, COLMETADATA, ROW, DONE, ERROR, RETURNSTATUS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
  internal sealed class TokenWriter
  {
    public const ushort DoneFinal = 0x00;
    public const ushort DoneMore = 0x01;
    public const ushort DoneError = 0x02;
    public const ushort DoneCount = 0x10;
    public const ushort DoneAttention = 0x20;

    public const byte TokenDone = 0xFD;
    public const byte TokenDoneProc = 0xFE;
    public const byte TokenDoneInProc = 0xFF;

    /// <summary>Latin1_General, case- and accent-insensitive, sort order 52 (code page 1252).</summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

    private readonly MemoryStream _buffer = new MemoryStream();
    private readonly BinaryWriter _w;

    public TokenWriter()
    {
      _w = new BinaryWriter(_buffer, Encoding.Unicode);
    }

    public byte[] ToArray()
    {
      _w.Flush();
      return _buffer.ToArray();
    }

    private static byte[] Ucs2(string s)
    {
      return Encoding.Unicode.GetBytes(s ?? "");
    }

    private void BVarChar(string s)
    {
      s = s ?? "";
      _w.Write((byte)s.Length);
      _w.Write(Ucs2(s));
    }

    private void UsVarChar(string s)
    {
      s = s ?? "";
      _w.Write((ushort)s.Length);
      _w.Write(Ucs2(s));
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
      _w.Write((byte)0xE3);
      _w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
      _w.Write(type);
      BVarChar(newValue);
      BVarChar(oldValue);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
      _w.Write((byte)0xE3);
      _w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
      _w.Write(type);
      _w.Write((byte)newValue.Length);
      _w.Write(newValue);
      _w.Write((byte)oldValue.Length);
      _w.Write(oldValue);
    }

    public void LoginAck(string programName, byte major, byte minor, ushort build)
    {
      _w.Write((byte)0xAD);
      _w.Write((ushort)(1 + 4 + 1 + programName.Length * 2 + 4));
      _w.Write((byte)1); // SQL_TSQL
      _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
      BVarChar(programName);
      _w.Write(major);
      _w.Write(minor);
      _w.Write((byte)(build >> 8));
      _w.Write((byte)build);
    }

    public void Error(int number, byte state, byte severity, string message, string server)
    {
      _w.Write((byte)0xAA);
      _w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
      _w.Write(number);
      _w.Write(state);
      _w.Write(severity);
      UsVarChar(message);
      BVarChar(server);
      BVarChar("");
      _w.Write(1); // line number
    }

    public void Done(byte token, ushort status, ushort command, long rowCount)
    {
      _w.Write(token);
      _w.Write(status);
      _w.Write(command);
      _w.Write(rowCount);
    }

    public void ReturnStatus(int value)
    {
      _w.Write((byte)0x79);
      _w.Write(value);
    }

    public void ColMetadata(List<Column> columns)
    {
      _w.Write((byte)0x81);
      _w.Write((ushort)columns.Count);
      foreach (Column c in columns)
      {
        _w.Write(0);               // user type
        _w.Write((ushort)0x0001);  // nullable
        TypeInfo(c);
        BVarChar(c.Name);
      }
    }

    private void TypeInfo(Column c)
    {
      switch (c.Type)
      {
        case SqlType.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
        case SqlType.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
        case SqlType.SmallInt: _w.Write((byte)0x26); _w.Write((byte)2); break;
        case SqlType.TinyInt: _w.Write((byte)0x26); _w.Write((byte)1); break;
        case SqlType.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
        case SqlType.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
        case SqlType.Money: _w.Write((byte)0x6E); _w.Write((byte)8); break;
        case SqlType.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
        case SqlType.Decimal:
          _w.Write((byte)0x6A);
          _w.Write((byte)17);
          _w.Write(c.Precision);
          _w.Write(c.Scale);
          break;
        case SqlType.NVarChar:
          _w.Write((byte)0xE7);
          _w.Write((ushort)(c.Max ? 0xFFFF : 8000));
          _w.Write(Collation);
          break;
        case SqlType.VarBinary:
          _w.Write((byte)0xA5);
          _w.Write((ushort)(c.Max ? 0xFFFF : 8000));
          break;
        default:
          throw new NotSupportedException(c.Type.ToString());
      }
    }

    public void Row(List<Column> columns, object[] values)
    {
      _w.Write((byte)0xD1);
      for (int i = 0; i < columns.Count; i++)
        Value(columns[i], values[i]);
    }

    private void Value(Column c, object v)
    {
      bool isNull = v == null || v is DBNull;
      switch (c.Type)
      {
        case SqlType.Int:
        case SqlType.BigInt:
        case SqlType.SmallInt:
        case SqlType.TinyInt:
        case SqlType.Bit:
        case SqlType.Float:
        case SqlType.Money:
        case SqlType.DateTime:
        case SqlType.Decimal:
          if (isNull)
          {
            _w.Write((byte)0);
            return;
          }
          break;
      }
      switch (c.Type)
      {
        case SqlType.Int: _w.Write((byte)4); _w.Write((int)v); break;
        case SqlType.BigInt: _w.Write((byte)8); _w.Write((long)v); break;
        case SqlType.SmallInt: _w.Write((byte)2); _w.Write((short)v); break;
        case SqlType.TinyInt: _w.Write((byte)1); _w.Write((byte)v); break;
        case SqlType.Bit: _w.Write((byte)1); _w.Write((byte)((bool)v ? 1 : 0)); break;
        case SqlType.Float: _w.Write((byte)8); _w.Write((double)v); break;
        case SqlType.Money:
          {
            long units = (long)decimal.Round((decimal)v * 10000m);
            _w.Write((byte)8);
            _w.Write((int)(units >> 32));
            _w.Write((uint)units);
            break;
          }
        case SqlType.DateTime:
          {
            var d = (DateTime)v;
            int days = (int)(d.Date - BaseDate).TotalDays;
            long ticks = (long)Math.Round((d - d.Date).TotalMilliseconds * 0.3);
            if (ticks >= 300L * 86400)
            {
              days++;
              ticks = 0;
            }
            _w.Write((byte)8);
            _w.Write(days);
            _w.Write((uint)ticks);
            break;
          }
        case SqlType.Decimal:
          {
            decimal d = decimal.Round((decimal)v, c.Scale, MidpointRounding.AwayFromZero);
            BigInteger units = BigInteger.Abs(new BigInteger(d * Pow10(c.Scale)));
            byte[] magnitude = units.ToByteArray();
            var bytes = new byte[16];
            Buffer.BlockCopy(magnitude, 0, bytes, 0, Math.Min(16, magnitude.Length));
            _w.Write((byte)17);
            _w.Write((byte)(d < 0 ? 0 : 1));
            _w.Write(bytes);
            break;
          }
        case SqlType.NVarChar:
          Bytes(c, isNull ? null : Ucs2((string)v));
          break;
        case SqlType.VarBinary:
          Bytes(c, isNull ? null : (byte[])v);
          break;
      }
    }

    private static decimal Pow10(int n)
    {
      decimal p = 1m;
      for (int i = 0; i < n; i++)
        p *= 10m;
      return p;
    }

    private void Bytes(Column c, byte[] data)
    {
      if (!c.Max)
      {
        if (data == null)
        {
          _w.Write((ushort)0xFFFF);
          return;
        }
        _w.Write((ushort)data.Length);
        _w.Write(data);
        return;
      }
      if (data == null)
      {
        _w.Write(ulong.MaxValue);
        return;
      }
      _w.Write((ulong)data.Length);
      if (data.Length > 0)
      {
        _w.Write(data.Length);
        _w.Write(data);
      }
      _w.Write(0);
    }
  }
}
