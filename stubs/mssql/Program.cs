// Stand-in for SQL Server, used because SQL Server can't be had on this machine.
// Usage:
//   mono mssql.exe --port N --data DIR                       serve TDS on 127.0.0.1:N, databases kept under DIR
//   mono mssql.exe --data DIR --db NAME --script FILE.sql    run a T-SQL script into NAME (creating it), like sqlcmd
//   --parent PID (with --port)                                 stop when that process has ended (tests)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MssqlStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var opt = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i].TrimStart('-').ToLowerInvariant()] = args[i + 1];
            string data;
            if (args.Length % 2 != 0 || !opt.TryGetValue("data", out data) || !(opt.ContainsKey("port") || opt.ContainsKey("script") && opt.ContainsKey("db")))
            {
                Console.Error.WriteLine("usage: mssql.exe --port N --data DIR\n       mssql.exe --data DIR --db NAME --script FILE.sql");
                return 2;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            if (opt.ContainsKey("parent")) new Thread(() => WatchParent(int.Parse(opt["parent"]))) { IsBackground = true }.Start();
            return opt.ContainsKey("script") ? Script(new Engine(data, false), opt["db"], opt["script"]) : Serve(new Engine(data, true), int.Parse(opt["port"]));
        }

        static void WatchParent(int pid)
        {
            while (Directory.Exists("/proc/" + pid)) Thread.Sleep(1000);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        static int Serve(Engine engine, int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + engine.Dir);
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var conn = new TdsConnection(client, engine, Interlocked.Increment(ref spid));
                new Thread(conn.Run) { IsBackground = true, Name = "tds-" + spid }.Start();
            }
        }

        /// <summary>sqlcmd's part: batches separated by lines holding only GO; stops at the first error.</summary>
        static int Script(Engine engine, string db, string file)
        {
            var s = new Session();
            SqlError err;
            // Unlike sqlcmd, a missing database is created before the script runs.
            if (engine.Lookup(db) == null)
            {
                engine.Run(s, "CREATE DATABASE [" + db.Replace("]", "]]") + "]", null, out err);
                if (Report(err)) return 1;
            }
            engine.Run(s, "USE [" + db.Replace("]", "]]") + "]", null, out err);
            if (Report(err)) return 1;
            string text;
            try { text = File.ReadAllText(file); }
            catch (Exception e) { Console.Error.WriteLine("Cannot read " + file + ": " + e.Message); return 1; }
            foreach (string batch in Regex.Split(text, @"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() == "") continue;
                foreach (var r in engine.Run(s, batch, null, out err)) Print(r);
                if (Report(err)) return 1;
            }
            return 0;
        }

        static void Print(Result r)
        {
            foreach (string i in r.Infos) Console.WriteLine(i);
            if (r.Cols != null)
            {
                // Columns are joined by tabs with no dashed rule beneath the names, unlike sqlcmd,
                // which pads them with spaces under a line of dashes.
                Console.WriteLine(string.Join("\t", r.Cols.Select(c => c.Name)));
                foreach (var row in r.Rows) Console.WriteLine(string.Join("\t", row.Select(v => v == null ? "NULL" : v is DateTime ? Dates.Normalize((DateTime)v) : v.ToString())));
            }
            if (r.Count >= 0 && (r.Cols != null || r.CurCmd != 0)) Console.WriteLine("(" + r.Count + " row" + (r.Count == 1 ? "" : "s") + " affected)");
        }

        static bool Report(SqlError err)
        {
            for (var e = err; e != null; e = e.Then)
                Console.Error.WriteLine("Msg " + e.Number + ", Level " + e.Class + ", State 1\n" + e.Message);
            return err != null;
        }
    }
}
