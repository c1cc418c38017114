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
        static bool server;
        public static string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

        public static void Sql()
        {
            lock (gate)
            {
                if (server) return;
                threadt.tasklisten.set_culture();
                string data = Path.Combine(Path.GetTempPath(), "mssql_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(data);
                Run(Exe(), "--data " + data + " --db sytemex --script " + Path.Combine(Repo, "sytemex", "sytemex.sql")).WaitForExit();
                int port = NewSqlServer(data);
                server = true;
                local.conn_str = "Data Source=127.0.0.1," + port + ";Initial Catalog=sytemex;User ID=sa;Password=sa;Pooling=false";
                local.master_conn_str = "Data Source=127.0.0.1," + port + ";Initial Catalog=master;User ID=sa;Password=sa;Pooling=false";
                WaitFor(() => new local().GetFieldValue("select count(*) as n from sys_table", "n") != "", 10);
            }
        }

        /// <summary>Starts a SQL Server stand-in on a free port with a fresh data folder; its port.</summary>
        public static int NewSqlServer(string data)
        {
            Directory.CreateDirectory(data);
            int port = FreePort();
            Run(Exe(), "--port " + port + " --data " + data + " --parent " + Process.GetCurrentProcess().Id);
            return port;
        }

        static string Exe()
        {
            string exe = Path.Combine(Repo, "stubs", "mssql", "bin", "Debug", "mssql.exe");
            if (!File.Exists(exe)) throw new FileNotFoundException("the SQL Server stand-in is not built", exe);
            return exe;
        }

        public static bool WaitFor(Func<bool> done, int seconds)
        {
            for (int i = 0; i < seconds * 10; i++) { try { if (done()) return true; } catch (Exception) { } System.Threading.Thread.Sleep(100); }
            return done();
        }

        /// <summary>Waits for done while the test thread handles the forms' messages (the workers' status updates).</summary>
        public static bool Pump(Func<bool> done, int seconds)
        {
            return WaitFor(() => { System.Windows.Forms.Application.DoEvents(); return done(); }, seconds);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A standby of its own, as the README starts one, on ip (127.0.0.x) with its own SQL Server
        /// stand-in (so that a mirror does not land on the sender's databases); its connection string.
        /// </summary>
        public static string Standby(string ip, out int port)
        {
            lock (gate)
            {
                string dir = Path.Combine(Path.GetTempPath(), "standby2_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                foreach (string f in Directory.GetFiles(Path.Combine(Repo, "threadt", "bin", "Debug")))
                    File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
                int sql = NewSqlServer(Path.Combine(dir, "sql"));
                string standby_sql = "Data Source=127.0.0.1," + sql + ";Initial Catalog=master;User ID=sa;Password=sa;Pooling=false";
                port = FreePort();
                File.WriteAllText(Path.Combine(dir, "threadt.exe.config"), "<?xml version=\"1.0\"?><configuration><appSettings>"
                    + "<add key=\"listen_ip\" value=\"" + ip + "\"/><add key=\"port\" value=\"" + port + "\"/><add key=\"tmp_path\" value=\"" + Path.Combine(dir, "tmp") + "\"/>"
                    + "</appSettings><connectionStrings><add name=\"local\" connectionString=\"" + standby_sql + "\"/><add name=\"master\" connectionString=\"" + standby_sql + "\"/></connectionStrings></configuration>");
                // Bounded in time, as it has no way to see the tests end.
                ProcessStartInfo start = new ProcessStartInfo("timeout", "600 mono " + Path.Combine(dir, "threadt.exe")) { UseShellExecute = false, WorkingDirectory = dir };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process.Start(start);
                int standby_port = port;
                WaitFor(() => new Tran_Client().Send_Test(ip, standby_port.ToString(), "[Send_test]") == "ok", 10);
                return standby_sql;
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
