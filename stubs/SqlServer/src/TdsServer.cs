// Stands in for Microsoft SQL Server: listens on 127.0.0.1 and speaks enough TDS 7.4 for
// System.Data.SqlClient, running the statements on one SQLite file per database.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
  /// <summary>
  /// The SQL Server stand-in: Start(port, dataFolder) listens on 127.0.0.1 (port 0 picks a free
  /// port, see Port); each database is a SQLite file in the data folder named after it.
  /// </summary>
  public sealed class TdsServer : IDisposable
  {
    private TcpListener _listener;
    private Thread _acceptThread;
    private readonly List<TdsSession> _sessions = new List<TdsSession>();

    public string DataFolder { get; private set; }

    public int Port { get; private set; }

    public void Start(int port, string dataFolder)
    {
      if (_listener != null)
        throw new InvalidOperationException("The server is already started.");
      DataFolder = System.IO.Path.GetFullPath(dataFolder);
      _listener = new TcpListener(IPAddress.Loopback, port);
      _listener.Start();
      Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
      _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" };
      _acceptThread.Start();
    }

    private void AcceptLoop()
    {
      while (true)
      {
        TcpClient client;
        try
        {
          client = _listener.AcceptTcpClient();
        }
        catch (Exception)
        {
          return; // listener stopped
        }
        var session = new TdsSession(client, new Catalog(DataFolder));
        lock (_sessions)
          _sessions.Add(session);
        var thread = new Thread(() =>
        {
          try
          {
            session.Run();
          }
          finally
          {
            lock (_sessions)
              _sessions.Remove(session);
          }
        }) { IsBackground = true, Name = "TDS session" };
        thread.Start();
      }
    }

    public void Stop()
    {
      if (_listener == null)
        return;
      _listener.Stop();
      _listener = null;
      _acceptThread.Join(5000);
      TdsSession[] open;
      lock (_sessions)
        open = _sessions.ToArray();
      foreach (var session in open)
        session.Close();
    }

    public void Dispose()
    {
      Stop();
    }
  }
}
