// Stands in for Microsoft SQL Server: one client connection: PRELOGIN (no encryption), LOGIN7
// with SQL authentication, SQL batches and RPC sp_executesql, attention.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
  internal sealed class TdsSession
  {
    private const string ServerName = "SQLSTANDIN";
    private const ushort CmdSelect = 0xC1;

    private readonly TcpClient _client;
    private readonly Catalog _catalog;
    private TdsStream _stream;
    private Executor _executor;

    public TdsSession(TcpClient client, Catalog catalog)
    {
      _client = client;
      _catalog = catalog;
    }

    public void Close()
    {
      try
      {
        _client.Close();
      }
      catch (Exception)
      {
      }
    }

    public void Run()
    {
      try
      {
        _client.NoDelay = true;
        _stream = new TdsStream(_client.GetStream());
        while (true)
        {
          byte type, status;
          byte[] message = _stream.ReadMessage(out type, out status);
          if (message == null)
            break;
          if ((status & 0x18) != 0 && _executor != null)
            _executor.Reset(); // reset connection (pooled connection reused)
          switch (type)
          {
            case PacketType.PreLogin:
              PreLogin(message);
              break;
            case PacketType.Login7:
              if (!Login(message))
                return;
              break;
            case PacketType.SqlBatch:
            case PacketType.Rpc:
              try
              {
                if (type == PacketType.SqlBatch)
                  Batch(message);
                else
                  Rpc(message);
              }
              catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException))
              {
                var failed = new TokenWriter();
                failed.Error(50000, 1, 16, e.Message, ServerName);
                failed.Done(TokenWriter.TokenDone, TokenWriter.DoneError, 0, 0);
                _stream.WriteMessage(PacketType.TabularResult, failed.ToArray());
              }
              break;
            case PacketType.Attention:
              var attention = new TokenWriter();
              attention.Done(TokenWriter.TokenDone, TokenWriter.DoneAttention, 0, 0);
              _stream.WriteMessage(PacketType.TabularResult, attention.ToArray());
              break;
            default:
              var unknown = new TokenWriter();
              unknown.Error(40000, 1, 16, "The SQL Server stand-in does not handle TDS messages of type 0x" + type.ToString("X2") + ".", ServerName);
              unknown.Done(TokenWriter.TokenDone, TokenWriter.DoneError, 0, 0);
              _stream.WriteMessage(PacketType.TabularResult, unknown.ToArray());
              break;
          }
        }
      }
      catch (IOException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      catch (SocketException)
      {
      }
      catch (Exception)
      {
        // a malformed request ends this session only, never the process
      }
      finally
      {
        if (_executor != null)
          _executor.Dispose();
        Close();
      }
    }

    private void PreLogin(byte[] request)
    {
      // Options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS.
      var options = new List<KeyValuePair<byte, byte[]>>
      {
        new KeyValuePair<byte, byte[]>(0x00, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }),
        new KeyValuePair<byte, byte[]>(0x01, new byte[] { 0x02 }),
        new KeyValuePair<byte, byte[]>(0x02, new byte[] { 0x00 }),
        new KeyValuePair<byte, byte[]>(0x03, new byte[0]),
        new KeyValuePair<byte, byte[]>(0x04, new byte[] { 0x00 }),
      };
      var data = new MemoryStream();
      int offset = options.Count * 5 + 1;
      foreach (var option in options)
      {
        data.WriteByte(option.Key);
        data.WriteByte((byte)(offset >> 8));
        data.WriteByte((byte)offset);
        data.WriteByte((byte)(option.Value.Length >> 8));
        data.WriteByte((byte)option.Value.Length);
        offset += option.Value.Length;
      }
      data.WriteByte(0xFF);
      foreach (var option in options)
        data.Write(option.Value, 0, option.Value.Length);
      _stream.WriteMessage(PacketType.TabularResult, data.ToArray());
    }

    private static string LoginString(byte[] login, int field)
    {
      int offset = BitConverter.ToUInt16(login, field);
      int length = BitConverter.ToUInt16(login, field + 2);
      if (length == 0 || offset + length * 2 > login.Length)
        return "";
      return Encoding.Unicode.GetString(login, offset, length * 2);
    }

    private bool Login(byte[] login)
    {
      int packetSize = BitConverter.ToInt32(login, 8);
      string user = LoginString(login, 40);
      string database = LoginString(login, 68);
      if (database.Length == 0)
        database = "master";
      var w = new TokenWriter();
      if (!_catalog.Exists(database))
      {
        w.Error(4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", ServerName);
        w.Error(18456, 1, 14, "Login failed for user '" + user + "'.", ServerName);
        w.Done(TokenWriter.TokenDone, TokenWriter.DoneError, 0, 0);
        _stream.WriteMessage(PacketType.TabularResult, w.ToArray());
        return false;
      }
      database = _catalog.Canonical(database);
      _executor = new Executor(_catalog, database);
      if (packetSize < 512 || packetSize > 32767)
        packetSize = 4096;
      w.EnvChange(1, database, "master");
      w.EnvChange(7, TokenWriter.Collation, new byte[0]);
      w.EnvChange(2, "us_english", "");
      w.LoginAck("Microsoft SQL Server", 12, 0, 2000);
      w.EnvChange(4, packetSize.ToString(), _stream.PacketSize.ToString());
      w.Done(TokenWriter.TokenDone, TokenWriter.DoneFinal, 0, 0);
      _stream.WriteMessage(PacketType.TabularResult, w.ToArray());
      _stream.PacketSize = packetSize;
      return true;
    }

    /// <summary>Skips ALL_HEADERS (TDS 7.2 and later) at the start of a batch or RPC.</summary>
    private static int SkipAllHeaders(byte[] message)
    {
      if (message.Length < 4)
        return 0;
      int total = BitConverter.ToInt32(message, 0);
      return total >= 4 && total <= message.Length ? total : 0;
    }

    private void Batch(byte[] message)
    {
      int start = SkipAllHeaders(message);
      string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
      var w = new TokenWriter();
      Run(w, sql, new Dictionary<string, object>(), false);
      _stream.WriteMessage(PacketType.TabularResult, w.ToArray());
    }

    private void Rpc(byte[] message)
    {
      var w = new TokenWriter();
      var reader = new RpcReader(message, SkipAllHeaders(message));
      while (!reader.AtEnd)
      {
        string procedure;
        List<KeyValuePair<string, object>> parameters;
        try
        {
          reader.ReadCall(out procedure, out parameters);
        }
        catch (SqlServerError e)
        {
          w.Error(e.Number, 1, e.Severity, e.Message, ServerName);
          w.Done(TokenWriter.TokenDoneProc, TokenWriter.DoneError, 0, 0);
          break;
        }
        if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
        {
          w.Error(2812, 62, 16, "Could not find stored procedure '" + procedure + "'.", ServerName);
          w.Done(TokenWriter.TokenDoneProc, TokenWriter.DoneError, 0, 0);
          continue;
        }
        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 2; i < parameters.Count; i++)
          values[parameters[i].Key] = parameters[i].Value;
        Run(w, Convert.ToString(parameters[0].Value), values, true);
      }
      _stream.WriteMessage(PacketType.TabularResult, w.ToArray());
    }

    /// <summary>Runs the statements of a batch or of sp_executesql and writes their answers;
    /// an error ends the batch.</summary>
    private void Run(TokenWriter w, string sql, Dictionary<string, object> parameters, bool inProc)
    {
      byte doneToken = inProc ? TokenWriter.TokenDoneInProc : TokenWriter.TokenDone;
      SqlServerError error = null;
      var results = _executor.Execute(sql, parameters, out error);
      for (int i = 0; i < results.Count; i++)
      {
        StatementResult result = results[i];
        bool more = inProc || error != null || i < results.Count - 1;
        ushort status = more ? TokenWriter.DoneMore : TokenWriter.DoneFinal;
        if (result.Columns != null)
        {
          w.ColMetadata(result.Columns);
          foreach (object[] row in result.Rows)
            w.Row(result.Columns, row);
          w.Done(doneToken, (ushort)(status | TokenWriter.DoneCount), CmdSelect, result.Rows.Count);
        }
        else if (result.RecordsAffected >= 0)
          w.Done(doneToken, (ushort)(status | TokenWriter.DoneCount), 0, result.RecordsAffected);
        else
          w.Done(doneToken, status, 0, 0);
      }
      if (error != null)
      {
        w.Error(error.Number, 1, error.Severity, error.Message, ServerName);
        w.Done(doneToken, (ushort)(TokenWriter.DoneError | (inProc ? TokenWriter.DoneMore : 0)), 0, 0);
      }
      else if (results.Count == 0)
        w.Done(doneToken, inProc ? TokenWriter.DoneMore : TokenWriter.DoneFinal, 0, 0);
      if (inProc)
      {
        w.ReturnStatus(error == null ? 0 : 1);
        w.Done(TokenWriter.TokenDoneProc, error == null ? TokenWriter.DoneFinal : TokenWriter.DoneError, 0, 0);
      }
    }
  }
}
