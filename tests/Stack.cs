using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace tests
{
    /// <summary>
    /// The SQL Server stand-in, started once for the tests on a free port with a fresh data
    /// folder and the main program's schema; `local` is pointed at it.
    /// </summary>
    public static class Stack
    {
        static readonly object gate = new object();
        static Process server;
        public static string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        public static string Data;

        public static void Sql()
        {
            lock (gate)
            {
                if (server != null) return;
                Data = Path.Combine(Path.GetTempPath(), "mssql_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Data);
                string exe = Path.Combine(Repo, "stubs", "mssql", "bin", "Debug", "mssql.exe");
                if (!File.Exists(exe)) throw new FileNotFoundException("the SQL Server stand-in is not built", exe);
                Run(exe, "--data " + Data + " --db sytemex --script " + Path.Combine(Repo, "001_sytemex", "sytemex.sql")).WaitForExit();
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                server = Run(exe, "--port " + port + " --data " + Data + " --parent " + Process.GetCurrentProcess().Id);
                local.conn_str = "Data Source=127.0.0.1," + port + ";Initial Catalog=sytemex;User ID=sa;Password=sa;Pooling=false";
                local.master_conn_str = "Data Source=127.0.0.1," + port + ";Initial Catalog=master;User ID=sa;Password=sa;Pooling=false";
                for (int i = 0; i < 100; i++)
                {
                    try { new local().GetFieldValue("select count(*) as n from sys_table", "n"); return; }
                    catch (Exception) { System.Threading.Thread.Sleep(100); }
                }
            }
        }

        public static Process Run(string exe, string args)
        {
            ProcessStartInfo p = new ProcessStartInfo("mono", exe + " " + args);
            p.UseShellExecute = false;
            p.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(p);
        }
    }
}
