// Stands in for Microsoft SQL Server: the console program that starts the TDS server.
using System;
using System.Threading;

namespace SqlServerStandIn
{
  public static class Program
  {
    /// <summary>Usage: SqlServerStandIn.exe --port 14330 --data folder</summary>
    public static int Main(string[] args)
    {
      int port = 14330;
      string data = ".";
      for (int i = 0; i + 1 < args.Length; i += 2)
      {
        switch (args[i])
        {
          case "--port":
            port = int.Parse(args[i + 1]);
            break;
          case "--data":
            data = args[i + 1];
            break;
          default:
            Console.Error.WriteLine("Usage: SqlServerStandIn.exe --port <port> --data <folder>");
            return 2;
        }
      }
      var server = new TdsServer();
      server.Start(port, data);
      Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0}, databases in {1}", server.Port, server.DataFolder);
      var stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      stop.WaitOne();
      server.Stop();
      return 0;
    }
  }
}
