// Stand-in for SQL Server, used because SQL Server can't be had on this machine.
// This file: databases (one SQLite file each under the data folder, listed in master's catalog),
// statement execution, and BACKUP / RESTORE as whole-database copies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace MssqlStub
{
    /// <summary>
    /// Keeps a catalog of databases in a master SQLite file, with each database held in its own
    /// SQLite file, and runs T-SQL batches against them. Engine.Run tokenizes and parses a batch
    /// and hands each statement to a Batch. The Batch opens master and the session's current
    /// database only when needed, attaches other databases when a statement names them, and
    /// collects the Results. SELECT, INSERT, UPDATE and DELETE are translated to SQLite SQL, and
    /// SELECT rows are retyped to SQL Server column types. Database DDL, procedures, BACKUP and
    /// RESTORE are handled here directly. Backup media are files of consecutive sets, each made of
    /// a marker string, a key=value header and the raw bytes of the database file.
    /// </summary>
    public class Session { public int Spid; public string Db = "master"; public bool NoCount; }

    public enum CT { Int, BigInt, Bit, Float, DateTime, NVarChar, Binary }
    public class Column { public string Name; public CT Type; }

    /// <summary>The outcome of one statement: a rowset, a row count, a database change, messages.</summary>
    public class Result
    {
        public List<Column> Cols; public List<object[]> Rows;
        public long Count = -1; public ushort CurCmd;
        public string NewDb, OldDb;
        public List<string> Infos = new List<string>();
    }

    public class DbInfo
    {
        public string Name, File, State, Recovery, Mdf, Ldf; public long Id;
        public bool Restoring { get { return State == "RESTORING"; } }
    }

    public class BackupSet
    {
        public string Type, Database, Recovery, Family, Base; public DateTime Taken; public int Position;
        public List<string[]> Files = new List<string[]>();   // fileid, logical name, physical name
        public byte[] Data;
    }

    public class Engine
    {
        public static readonly object Gate = new object();
        const string Magic = "MSSQL-STUB-BACKUP-SET";
        static readonly string[] SystemDbs = { "master", "tempdb", "model", "msdb" };
        public readonly string Dir;
        public string MasterFile { get { return Path.Combine(Dir, "master.sqlite"); } }

        public Engine(string dir, bool freshTempdb)
        {
            Dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(Dir);
            Functions.Register();
            lock (Gate)
                using (var m = Open(MasterFile))
                {
                    Exec(m, "CREATE TABLE IF NOT EXISTS stub_databases(name nvarchar(128) COLLATE TSQL PRIMARY KEY, dbid int, state nvarchar(20), " +
                            "file ntext, recovery nvarchar(20), mdf ntext COLLATE TSQL, ldf ntext COLLATE TSQL, crdate datetime);" +
                            "CREATE VIEW IF NOT EXISTS sysdatabases AS SELECT name, dbid, crdate, 100 AS cmptlevel, mdf AS filename, " +
                            "CASE WHEN state = 'RESTORING' THEN 32 ELSE 0 END AS status FROM stub_databases;" +
                            "CREATE VIEW IF NOT EXISTS sys_databases AS SELECT name, dbid AS database_id, crdate AS create_date, " +
                            "state AS state_desc, recovery AS recovery_model_desc FROM stub_databases;");
                    string[][] sys = { new[] { "master", "master", "mastlog" }, new[] { "tempdb", "tempdev", "templog" },
                                       new[] { "model", "modeldev", "modellog" }, new[] { "msdb", "MSDBData", "MSDBLog" } };
                    for (int i = 0; i < sys.Length; i++)
                    {
                        string file = Path.Combine(Dir, sys[i][0] + ".sqlite");
                        if (sys[i][0] == "tempdb" && freshTempdb) DeleteDbFile(file);
                        string mdf = Path.Combine(Dir, sys[i][1] + ".mdf"), ldf = Path.Combine(Dir, sys[i][2] + ".ldf");
                        if (sys[i][0] == "master") InitDbFile(m, sys[i][1], mdf, sys[i][2], ldf);
                        else if (!File.Exists(file)) using (var c = Open(file)) InitDbFile(c, sys[i][1], mdf, sys[i][2], ldf);
                        if (Find(m, sys[i][0]) == null)
                            SaveDb(m, new DbInfo { Name = sys[i][0], Id = i + 1, File = file, State = "ONLINE", Recovery = i == 1 ? "SIMPLE" : "FULL", Mdf = mdf, Ldf = ldf });
                    }
                }
        }

        public static SqliteConnection Open(string file)
        {
            var c = new SqliteConnection("Data Source=" + file + ";Version=3");
            c.Open();
            Exec(c, "PRAGMA busy_timeout = 10000; PRAGMA foreign_keys = ON;");
            return c;
        }

        public static void Exec(SqliteConnection c, string sql, params object[] args)
        {
            using (var cmd = Cmd(c, sql, args)) cmd.ExecuteNonQuery();
        }

        public static object Scalar(SqliteConnection c, string sql, params object[] args)
        {
            using (var cmd = Cmd(c, sql, args)) { object o = cmd.ExecuteScalar(); return o is DBNull ? null : o; }
        }

        static SqliteCommand Cmd(SqliteConnection c, string sql, object[] args)
        {
            var cmd = c.CreateCommand(); cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqliteParameter("@a" + i, args[i] ?? DBNull.Value));
            return cmd;
        }

        /// <summary>Tables every database carries: sysfiles (logical/physical file names) and stub_info.</summary>
        public static void InitDbFile(SqliteConnection c, string mdfName, string mdf, string ldfName, string ldf)
        {
            Exec(c, "CREATE TABLE IF NOT EXISTS sysfiles(fileid int, groupid int, size int, maxsize int, growth int, status int, perf int, " +
                    "name nvarchar(128) COLLATE TSQL, filename nvarchar(260) COLLATE TSQL);" +
                    "CREATE TABLE IF NOT EXISTS stub_info(key nvarchar(50) PRIMARY KEY, value ntext);" +
                    "CREATE TABLE IF NOT EXISTS stub_procs(name nvarchar(128) COLLATE TSQL PRIMARY KEY, body ntext);" +
                    "CREATE VIEW IF NOT EXISTS sysobjects AS SELECT name COLLATE TSQL AS name, rowid AS id, " +
                    "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'K' END AS xtype, 'dbo' AS uid, " +
                    "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'K' END AS type FROM sqlite_master " +
                    "WHERE type IN ('table', 'view') UNION ALL SELECT name, -rowid, 'P', 'dbo', 'P' FROM stub_procs;");
            if (Scalar(c, "SELECT count(*) FROM sysfiles").ToString() != "0") return;
            Exec(c, "INSERT INTO sysfiles VALUES (1, 1, 1024, -1, 128, 2, 0, @a0, @a1), (2, 0, 512, -1, 10, 66, 0, @a2, @a3)", mdfName, mdf, ldfName, ldf);
            Exec(c, "INSERT OR REPLACE INTO stub_info VALUES ('family', @a0)", Guid.NewGuid().ToString());
        }

        public DbInfo Lookup(string name) { lock (Gate) using (var m = Open(MasterFile)) return Find(m, name); }

        public DbInfo Find(SqliteConnection m, string name)
        {
            using (var cmd = Cmd(m, "SELECT name, dbid, state, file, recovery, mdf, ldf FROM stub_databases WHERE name = @a0", new object[] { name }))
            using (var r = cmd.ExecuteReader())
                return !r.Read() ? null : new DbInfo { Name = r.GetString(0), Id = r.GetInt64(1), State = r.GetString(2), File = r.GetString(3),
                                                       Recovery = r.GetString(4), Mdf = r.GetString(5), Ldf = r.GetString(6) };
        }

        public List<DbInfo> All(SqliteConnection m)
        {
            var names = new List<string>();
            using (var cmd = Cmd(m, "SELECT name FROM stub_databases", new object[0]))
            using (var r = cmd.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
            return names.Select(n => Find(m, n)).ToList();
        }

        public static void SaveDb(SqliteConnection m, DbInfo d)
        {
            Exec(m, "INSERT OR REPLACE INTO stub_databases VALUES (@a0, @a1, @a2, @a3, @a4, @a5, @a6, " +
                    "coalesce((SELECT crdate FROM stub_databases WHERE name = @a0), " + Translator.Now + "))",
                 d.Name, d.Id, d.State, d.File, d.Recovery, d.Mdf, d.Ldf);
        }

        public static void DeleteDbFile(string file)
        {
            foreach (string f in new[] { file, file + "-journal", file + "-wal", file + "-shm" }) if (File.Exists(f)) File.Delete(f);
        }

        public static bool IsSystem(string name) { return SystemDbs.Contains(name, StringComparer.OrdinalIgnoreCase); }

        /// <summary>Windows paths from the programs: backslashes become '/', a drive letter is dropped.</summary>
        public static string DiskPath(string p)
        {
            p = p.Replace('\\', '/');
            return Regex.IsMatch(p, "^[A-Za-z]:/") ? p.Substring(2) : p;
        }

        public string NewDbFile(string name)
        {
            string safe = Regex.Replace(name, @"[^\w\-. ]", "_"), f = Path.Combine(Dir, safe + ".sqlite");
            for (int i = 2; File.Exists(f); i++) f = Path.Combine(Dir, safe + "_" + i + ".sqlite");
            return f;
        }

        public static SqlError Restoring(string db) { return new SqlError(927, "Database '" + db + "' cannot be opened. It is in the middle of a restore.", 14); }
        public static SqlError NoDb(string db) { return new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly."); }

        /// <summary>Runs one batch. Results of the statements that ran come back even when a later one fails.</summary>
        public List<Result> Run(Session s, string sql, Dictionary<string, object> prms, out SqlError error)
        {
            error = null;
            var b = new Batch(this, s, prms ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            // Every batch of every session runs under the one static Gate lock, so batches never
            // overlap, unlike SQL Server, which runs sessions concurrently and locks rows and
            // pages.
            lock (Gate)
            {
                try { foreach (var st in new Parser(Lexer.Tokenize(sql)).ParseAll()) b.Exec(st); }
                catch (SqlError e) { error = e; }
                catch (SqliteException e) { error = Map(e); }
                catch (Exception e) { error = new SqlError(50000, "SQL Server stand-in internal error: " + e.Message); }
                finally { b.Dispose(); }
            }
            return b.Out;
        }

        /// <summary>SQLite's error messages in SQL Server's words where there is a usual equivalent.</summary>
        static SqlError Map(SqliteException e)
        {
            string m = e.Message.Trim(); int nl = m.LastIndexOf('\n'); if (nl >= 0) m = m.Substring(nl + 1).Trim();
            Match x;
            if ((x = Regex.Match(m, "no such table: (?:\\w+\\.)?(.+)")).Success) return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, "no such column: (.+)")).Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(m, "(?:table|index|view) \"?([^\" ]+)\"? already exists")).Success) return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
            if ((x = Regex.Match(m, "(?:UNIQUE|PRIMARY KEY) constraint failed: (\\w+)")).Success) return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + x.Groups[1].Value + "'. (" + m + ")", 14);
            if ((x = Regex.Match(m, "NOT NULL constraint failed: (\\w+)\\.(\\w+)")).Success) return new SqlError(515, "Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + x.Groups[1].Value + "'; column does not allow nulls. INSERT fails.");
            if (m.Contains("tsql_truncation")) return new SqlError(8152, "String or binary data would be truncated.");
            if (m.Contains("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint. (" + m + ")");
            if ((x = Regex.Match(m, "no such function: (\\w+)")).Success) return new SqlError(195, "'" + x.Groups[1].Value + "' is not a recognized built-in function name.", 15);
            if ((x = Regex.Match(m, "near \"(.*)\": syntax error")).Success) return new SqlError(102, "Incorrect syntax near '" + x.Groups[1].Value + "'.", 15);
            return new SqlError(50000, m);
        }

        public static BackupSet Header(string text)
        {
            var s = new BackupSet();
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('='); if (eq < 0) continue;
                string k = line.Substring(0, eq), v = line.Substring(eq + 1);
                switch (k)
                {
                    case "type": s.Type = v; break; case "database": s.Database = v; break; case "recovery": s.Recovery = v; break;
                    case "family": s.Family = v; break; case "base": s.Base = v; break;
                    case "taken": s.Taken = DateTime.ParseExact(v, Dates.Format, CultureInfo.InvariantCulture); break;
                    case "file": s.Files.Add(v.Split('|')); break;
                }
            }
            return s;
        }

        public static List<BackupSet> ReadMedia(string device)
        {
            string p = DiskPath(device);
            if (!File.Exists(p)) throw new SqlError(3201, "Cannot open backup device '" + device + "'. Operating system error 2(The system cannot find the file specified.).");
            var sets = new List<BackupSet>();
            try
            {
                using (var r = new BinaryReader(new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        if (r.ReadString() != Magic) throw new InvalidDataException();
                        BackupSet s = Header(r.ReadString()); long n = r.ReadInt64();
                        s.Data = r.ReadBytes((int)n);
                        if (s.Data.Length != n) throw new InvalidDataException();
                        s.Position = sets.Count + 1; sets.Add(s);
                    }
            }
            catch (Exception e) when (!(e is SqlError))
            {
                throw new SqlError(3241, "The media family on device '" + device + "' is incorrectly formed. SQL Server cannot process this media family.");
            }
            return sets;
        }

        public static void WriteMedia(string device, bool init, BackupSet s)
        {
            string p = DiskPath(device), dir = Path.GetDirectoryName(Path.GetFullPath(p));
            if (!Directory.Exists(dir)) throw new SqlError(3201, "Cannot open backup device '" + device + "'. Operating system error 3(The system cannot find the path specified.).");
            if (!init && File.Exists(p) && new FileInfo(p).Length > 0) ReadMedia(device);   // appending needs a readable media set
            var h = new StringBuilder();
            h.Append("type=" + s.Type + "\ndatabase=" + s.Database + "\nrecovery=" + s.Recovery + "\nfamily=" + s.Family + "\nbase=" + s.Base + "\ntaken=" + Dates.Normalize(s.Taken) + "\n");
            foreach (var f in s.Files) h.Append("file=" + string.Join("|", f) + "\n");
            using (var w = new BinaryWriter(new FileStream(p, init ? FileMode.Create : FileMode.Append, FileAccess.Write), Encoding.UTF8))
            { w.Write(Magic); w.Write(h.ToString()); w.Write((long)s.Data.Length); w.Write(s.Data); }
        }
    }

    /// <summary>One batch of one session: opens the SQLite files it needs and runs statement after statement.</summary>
    public class Batch : IDisposable
    {
        readonly Engine E; readonly Session S; readonly Dictionary<string, object> P;
        public readonly List<Result> Out = new List<Result>();
        SqliteConnection master, cur; string curName;
        readonly List<string> attached = new List<string>();

        public Batch(Engine e, Session s, Dictionary<string, object> prms)
        {
            E = e; S = s; P = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in prms) P[kv.Key] = ForSqlite(kv.Value);
        }

        static object ForSqlite(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return Dates.Normalize((DateTime)v);
            if (v is DateTimeOffset) return Dates.Normalize(((DateTimeOffset)v).DateTime);
            if (v is string) return Dates.NormalizeIfDate((string)v);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is decimal || v is float) return Convert.ToDouble(v);
            if (v is Guid || v is TimeSpan) return v.ToString();
            return v;
        }

        SqliteConnection Master { get { return master ?? (master = Engine.Open(E.MasterFile)); } }

        SqliteConnection Cur()
        {
            if (cur != null && curName == S.Db) return cur;
            CloseCur();
            DbInfo d = E.Find(Master, S.Db);
            if (d == null) throw Engine.NoDb(S.Db);
            if (d.Restoring) throw Engine.Restoring(d.Name);
            cur = d.Name.Equals("master", StringComparison.OrdinalIgnoreCase) ? Master : Engine.Open(d.File);
            curName = S.Db;
            return cur;
        }

        void CloseCur() { if (cur != null && cur != master) cur.Dispose(); cur = null; }

        public void Dispose()
        {
            Detach(); CloseCur();
            if (master != null) master.Dispose();
        }

        string Alias(string db)
        {
            if (db.Equals(S.Db, StringComparison.OrdinalIgnoreCase)) return null;
            DbInfo d = E.Find(Master, db);
            if (d == null) throw Engine.NoDb(db);
            if (d.Restoring) throw Engine.Restoring(d.Name);
            string alias = "db_" + d.Id;
            if (!attached.Contains(alias)) { Engine.Exec(Cur(), "ATTACH DATABASE @a0 AS " + alias, d.File); attached.Add(alias); }
            return alias;
        }

        void Detach()
        {
            foreach (string a in attached) try { Engine.Exec(cur, "DETACH DATABASE " + a); } catch (SqliteException) { }
            attached.Clear();
        }

        Translator Tr()
        {
            return new Translator { CurrentDb = S.Db, DbAlias = Alias, IsStringParam = n => P.ContainsKey(n) && P[n] is string };
        }

        static string Up(List<Tok> t, int i) { return i < t.Count && t[i].K == TK.Word ? t[i].V.ToUpperInvariant() : ""; }
        static string Name(List<Tok> t, int i)
        {
            if (i >= t.Count || !t[i].IsName) throw new SqlError(102, "Incorrect syntax near '" + (i < t.Count ? t[i].V : (i > 0 ? t[i - 1].V : "")) + "'.", 15);
            return t[i].V;
        }
        static SqlError Unsupported(List<Tok> t)
        {
            return new SqlError(102, "Incorrect syntax near '" + t[0].V + "'. (The SQL Server stand-in does not support: " +
                                     string.Join(" ", t.Take(6).Select(x => x.V)) + (t.Count > 6 ? " ..." : "") + ")", 15);
        }

        public void Exec(Stmt st)
        {
            if (st is Block) { foreach (var s in ((Block)st).Body) Exec(s); return; }
            var ifs = st as IfStmt;
            if (ifs != null)
            {
                var t = new List<Tok> { new Tok(TK.Word, "SELECT"), new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
                t.AddRange(ifs.Cond);
                t.AddRange(Lexer.Tokenize("THEN 1 ELSE 0 END"));
                var r = Query(t, "SELECT");
                bool yes = r.Rows.Count > 0 && Convert.ToInt64(r.Rows[0][0]) == 1;
                if (yes) Exec(ifs.Then); else if (ifs.Else != null) Exec(ifs.Else);
                return;
            }
            var toks = ((Simple)st).T;
            try { Simple(toks); }
            finally { Detach(); }
        }

        void Simple(List<Tok> t)
        {
            string w = Up(t, 0), w1 = Up(t, 1);
            switch (w)
            {
                case "USE":
                    {
                        DbInfo d = E.Find(Master, Name(t, 1));
                        if (d == null) throw Engine.NoDb(t[1].V);
                        if (d.Restoring) throw Engine.Restoring(d.Name);
                        Out.Add(new Result { NewDb = d.Name, OldDb = S.Db }); S.Db = d.Name;
                        return;
                    }
                case "SET":
                    // Only SET NOCOUNT changes anything here; every other SET option is accepted
                    // and ignored, while SQL Server applies it to the session, and SET of a
                    // variable is rejected rather than assigned.
                    if (t.Count < 2 || t[1].K == TK.Var) throw Unsupported(t);
                    if (w1 == "NOCOUNT") S.NoCount = Up(t, 2) == "ON";
                    Out.Add(new Result());
                    return;
                case "PRINT":
                    // The message is the statement's tokens joined by spaces, not the evaluated
                    // expression SQL Server prints, so an expression such as a concatenation is
                    // not computed.
                    Out.Add(new Result { Infos = { string.Join(" ", t.Skip(1).Select(x => x.V)) } });
                    return;
                case "EXEC": case "EXECUTE": ExecProc(t); return;
                case "BACKUP": Backup(t); return;
                case "RESTORE": Restore(t); return;
                case "SELECT": Out.Add(Query(t, w)); return;
                case "INSERT": case "UPDATE": case "DELETE":
                    if (w == "INSERT" && w1 != "INTO") t.Insert(1, new Tok(TK.Word, "INTO"));
                    if (w == "DELETE" && w1 != "FROM") t.Insert(1, new Tok(TK.Word, "FROM"));
                    Out.Add(Query(t, w)); return;
                case "CREATE":
                    if (w1 == "DATABASE") { CreateDb(t); return; }
                    if (w1 == "PROC" || w1 == "PROCEDURE") { CreateProc(t); return; }
                    if (w1 == "TABLE")
                    {
                        Cur(); long? seed; string table;
                        string sql = Tr().CreateTable(t, out table, out seed);
                        NonQuery(sql);
                        if (seed != null && seed != 1)
                            NonQuery("INSERT INTO " + (table.Contains(".") ? table.Substring(0, table.LastIndexOf('.') + 1) : "") + "sqlite_sequence(name, seq) VALUES (" +
                                     Translator.Lit(table.Substring(table.LastIndexOf('.') + 1).Trim('"')) + ", " + (seed - 1) + ")");
                        return;
                    }
                    if (w1 == "INDEX" || w1 == "UNIQUE" || w1 == "NONCLUSTERED" || w1 == "CLUSTERED" || w1 == "VIEW")
                    {
                        var keep = new List<Tok>();
                        for (int i = 0; i < t.Count; i++)
                        {
                            if (w1 != "VIEW" && (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED"))) continue;
                            if (w1 != "VIEW" && t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].IsOp("(")) break;
                            if (w1 != "VIEW" && t[i].Is("ON") && i + 1 < t.Count && t[i + 1].V.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) break;
                            keep.Add(t[i]);
                        }
                        Cur(); NonQuery(Tr().Translate(keep));
                        return;
                    }
                    break;
                case "DROP":
                    if (w1 == "DATABASE") { DropDb(t); return; }
                    if (w1 == "TABLE" || w1 == "VIEW") { Cur(); NonQuery(Tr().Translate(t)); return; }
                    break;
                case "ALTER":
                    if (w1 == "DATABASE") { AlterDb(t); return; }
                    break;
            }
            throw Unsupported(t);
        }

        static readonly bool Trace = Environment.GetEnvironmentVariable("MSSQL_STUB_TRACE") == "1";

        void NonQuery(string sql)
        {
            if (Trace) Console.Error.WriteLine("sqlite> " + sql);
            using (var cmd = cur.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
            Out.Add(new Result());
        }

        /// <summary>SELECT / INSERT / UPDATE / DELETE: translated, run on the current database.</summary>
        Result Query(List<Tok> t, string verb)
        {
            var c = Cur();
            string sql = Tr().Translate(t);
            if (Trace) Console.Error.WriteLine("sqlite> " + sql);
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var v in t.Where(x => x.K == TK.Var && !x.V.StartsWith("@@")).Select(x => x.V).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    object val;
                    if (!P.TryGetValue(v, out val)) throw new SqlError(137, "Must declare the scalar variable \"" + v + "\".", 15);
                    cmd.Parameters.Add(new SqliteParameter(v, val));
                }
                if (verb != "SELECT")
                {
                    int n = cmd.ExecuteNonQuery();
                    return new Result { Count = S.NoCount ? -1 : n, CurCmd = (ushort)(verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : 0xC5) };
                }
                using (var r = cmd.ExecuteReader())
                {
                    int n = r.FieldCount; var rows = new List<object[]>();
                    var names = new string[n]; var decl = new string[n];
                    for (int i = 0; i < n; i++) { names[i] = r.GetName(i); decl[i] = (r.GetDataTypeName(i) ?? "").ToLowerInvariant(); }
                    while (r.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                        {
                            if (r.IsDBNull(i)) continue;
                            try { row[i] = r.GetValue(i); }
                            catch (Exception) { try { row[i] = r.GetString(i); } catch (Exception) { } }
                        }
                        rows.Add(row);
                    }
                    return Typed(names, decl, rows);
                }
            }
        }

        /// <summary>Chooses a SQL Server type per column (declared type first, then the values) and
        /// converts the values to it. Expressions over datetime columns (max(m_date)) come back as text
        /// in the stored date format and are recognised by it.</summary>
        static Result Typed(string[] names, string[] decl, List<object[]> rows)
        {
            // Column types are inferred from the declared SQLite type and the values actually
            // returned, unlike SQL Server, which reports each column's declared type. A decimal or
            // money column can therefore come back as int or float depending on its values, and
            // varchar, char, decimal and uniqueidentifier are never reported.
            var res = new Result { Cols = new List<Column>(), Rows = rows, CurCmd = 0xC1, Count = rows.Count };
            for (int i = 0; i < names.Length; i++)
            {
                var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
                string d = decl[i]; CT ct;
                Func<object, bool> integral = v => v is long || v is int || v is short || v is byte || v is bool;
                if (vals.Count == 0)
                    ct = d.Contains("bigint") ? CT.BigInt : d.Contains("int") ? CT.Int : d == "bit" ? CT.Bit : Regex.IsMatch(d, "float|real|dec|num|money") ? CT.Float
                       : d.Contains("date") ? CT.DateTime : d.Contains("blob") ? CT.Binary : CT.NVarChar;
                else if (vals.All(v => v is DateTime)) ct = CT.DateTime;
                else if (vals.All(v => v is bool) && d == "bit") ct = CT.Bit;
                else if (vals.All(integral))
                    ct = d.Contains("bigint") || vals.Any(v => Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue) ? CT.BigInt : CT.Int;
                else if (vals.All(v => integral(v) || v is double || v is decimal || v is float)) ct = CT.Float;
                else if (vals.All(v => v is byte[])) ct = CT.Binary;
                else if (vals.All(v => v is string) && (d.Contains("date") ? vals.All(v => Dates.AsDateOrNull(v) != null)
                                                                           : d == "" && vals.All(v => Dates.Iso.IsMatch((string)v)))) ct = CT.DateTime;
                else ct = CT.NVarChar;
                res.Cols.Add(new Column { Name = names[i], Type = ct });
                foreach (var r in rows)
                {
                    object v = r[i]; if (v == null) continue;
                    switch (ct)
                    {
                        case CT.DateTime: r[i] = Dates.AsDateOrNull(v); break;
                        case CT.Int: r[i] = Convert.ToInt32(v); break;
                        case CT.BigInt: r[i] = Convert.ToInt64(v); break;
                        case CT.Bit: r[i] = Convert.ToBoolean(v); break;
                        case CT.Float: r[i] = Convert.ToDouble(v); break;
                        case CT.NVarChar:
                            r[i] = v is DateTime ? Dates.Normalize((DateTime)v) : v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture)
                                 : v is bool ? ((bool)v ? "1" : "0") : v is byte[] ? BitConverter.ToString((byte[])v).Replace("-", "") : Convert.ToString(v, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            return res;
        }

        // ---- procedures: only their names are kept; running one does nothing ----


        void CreateProc(List<Tok> t)
        {
            string n = t.Count > 4 && t[3].IsOp(".") ? Name(t, 4) : Name(t, 2);
            Cur();   // stub_procs is made with every database
            if (Convert.ToInt64(Engine.Scalar(cur, "SELECT count(*) FROM stub_procs WHERE name = @a0", n)) > 0)
                throw new SqlError(2714, "There is already an object named '" + n + "' in the database.");
            // Only the name and the statement text are stored; the body is never checked or run,
            // whereas SQL Server compiles the procedure and EXEC executes it.
            Engine.Exec(cur, "INSERT INTO stub_procs VALUES (@a0, @a1)", n, string.Join(" ", t.Select(x => x.V)));
            Out.Add(new Result());
        }

        void ExecProc(List<Tok> t)
        {
            string n = Name(t, 1);
            for (int i = 2; i + 1 < t.Count && t[i].IsOp("."); i++) if (t[i + 1].IsName) n = t[++i].V;
            // This succeeds without doing anything, whereas SQL Server deletes the database's
            // backup and restore history from msdb.
            if (n.Equals("sp_delete_database_backuphistory", StringComparison.OrdinalIgnoreCase)) { Out.Add(new Result()); return; }
            Cur();   // stub_procs is made with every database
            bool found = Convert.ToInt64(Engine.Scalar(cur, "SELECT count(*) FROM stub_procs WHERE name = @a0", n)) > 0;
            if (!found && n.StartsWith("sp_", StringComparison.OrdinalIgnoreCase))
                found = Convert.ToInt64(Engine.Scalar(Master, "SELECT count(*) FROM stub_procs WHERE name = @a0", n)) > 0;
            if (!found) throw new SqlError(2812, "Could not find stored procedure '" + n + "'.");
            // A procedure that is found returns one empty result with no rowsets or row counts,
            // because its body is not executed.
            Out.Add(new Result());
        }

        // ---- databases ----

        void CreateDb(List<Tok> t)
        {
            string name = Name(t, 2);
            if (E.Find(Master, name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            string mdfName = name, ldfName = name + "_log";
            string mdf = Path.Combine(E.Dir, name + ".mdf"), ldf = Path.Combine(E.Dir, name + "_log.ldf");
            bool log = false;
            for (int i = 3; i < t.Count; i++)
            {
                if (t[i].Is("LOG")) log = true;
                if ((t[i].Is("NAME") || t[i].Is("FILENAME")) && i + 2 < t.Count && t[i + 1].IsOp("="))
                {
                    string v = t[i + 2].V;
                    if (t[i].Is("NAME")) { if (log) ldfName = v; else mdfName = v; }
                    else { if (log) ldf = v; else mdf = v; }
                }
            }
            // The data lives in a new SQLite file under the data folder. The mdf and ldf paths
            // from NAME and FILENAME are only recorded in sysfiles and the catalog, and no files
            // are created at them, while SQL Server creates those files. SIZE and FILEGROWTH are
            // skipped.
            string file = E.NewDbFile(name);
            using (var c = Engine.Open(file)) Engine.InitDbFile(c, mdfName, mdf, ldfName, ldf);
            long id = Convert.ToInt64(Engine.Scalar(Master, "SELECT max(dbid) FROM stub_databases")) + 1;
            Engine.SaveDb(Master, new DbInfo { Name = name, Id = Math.Max(id, 5), File = file, State = "ONLINE", Recovery = "FULL", Mdf = mdf, Ldf = ldf });
            Out.Add(new Result());
        }

        void DropDb(List<Tok> t)
        {
            int i = 2;
            if (Up(t, 2) == "IF" && Up(t, 3) == "EXISTS") i = 4;
            for (; i < t.Count; i += 2)
            {
                string name = Name(t, i);
                DbInfo d = E.Find(Master, name);
                if (d == null)
                {
                    if (Up(t, 2) == "IF") continue;
                    throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", 11);
                }
                if (Engine.IsSystem(d.Name)) throw new SqlError(3708, "Cannot drop the database '" + d.Name + "' because it is a system database.");
                // Only the calling session's current database counts as in use; SQL Server also
                // refuses while any other connection is using the database.
                if (d.Name.Equals(S.Db, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, "Cannot drop database \"" + d.Name + "\" because it is currently in use.");
                Engine.DeleteDbFile(d.File);
                Engine.Exec(Master, "DELETE FROM stub_databases WHERE name = @a0", d.Name);
                if (i + 1 < t.Count && !t[i + 1].IsOp(",")) throw Unsupported(t);
            }
            Out.Add(new Result());
        }

        void AlterDb(List<Tok> t)
        {
            string name = Name(t, 2);
            DbInfo d = E.Find(Master, name);
            if (d == null || d.Restoring)
                throw new SqlError(5011, "User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.", 14);
            string w3 = Up(t, 3), w4 = Up(t, 4), w5 = Up(t, 5);
            if (w3 == "SET" && w4 == "RECOVERY" && (w5 == "FULL" || w5 == "SIMPLE" || w5 == "BULK_LOGGED"))
            {
                d.Recovery = w5; Engine.SaveDb(Master, d);
            }
            else if (!(w3 == "SET" && (w4 == "SINGLE_USER" || w4 == "MULTI_USER" || w4 == "RESTRICTED_USER"))) throw Unsupported(t);
            Out.Add(new Result());
        }

        // ---- BACKUP / RESTORE ----

        /// <summary>WITH options: name -> value tokens (MOVE may repeat and is collected apart).</summary>
        static Dictionary<string, List<Tok>> Options(List<Tok> t, int from, List<string[]> moves)
        {
            var r = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
            for (int i = from; i < t.Count;)
            {
                int j = i; while (j < t.Count && !t[j].IsOp(",")) j++;
                var opt = t.GetRange(i, j - i);
                if (opt.Count == 0 || opt[0].K != TK.Word) throw Unsupported(t);
                if (opt[0].Is("MOVE"))
                {
                    if (opt.Count != 4 || opt[1].K != TK.Str || !opt[2].Is("TO") || opt[3].K != TK.Str) throw Unsupported(opt);
                    moves.Add(new[] { opt[1].V, opt[3].V });
                }
                else r[opt[0].V] = opt.Skip(opt.Count > 1 && opt[1].IsOp("=") ? 2 : 1).ToList();
                i = j + 1;
            }
            return r;
        }

        static void Known(Dictionary<string, List<Tok>> o, string list)
        {
            var ok = list.Split(' ');
            foreach (var k in o.Keys)
                if (!ok.Contains(k.ToUpperInvariant())) throw new SqlError(102, "Incorrect syntax near '" + k + "'. (option not supported by the SQL Server stand-in)", 15);
        }

        static string Disk(List<Tok> t, ref int i)
        {   // TO|FROM DISK = 'path'
            if (!(t.Count > i + 3 && t[i + 1].Is("DISK") && t[i + 2].IsOp("=") && t[i + 3].K == TK.Str)) throw Unsupported(t);
            i += 4;
            if (i < t.Count && t[i].IsOp(",")) throw new SqlError(102, "Backups striped over several devices are not supported by the SQL Server stand-in.", 15);
            return t[i - 1].V;
        }

        static string Info(SqliteConnection c, string key) { var o = Engine.Scalar(c, "SELECT value FROM stub_info WHERE key = @a0", key); return o == null ? "" : o.ToString(); }

        List<string[]> Files(SqliteConnection c)
        {
            var r = new List<string[]>();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT fileid, name, filename FROM sysfiles ORDER BY fileid";
                using (var rd = cmd.ExecuteReader()) while (rd.Read()) r.Add(new[] { rd.GetValue(0).ToString(), rd.GetString(1), rd.GetString(2) });
            }
            return r;
        }

        void Backup(List<Tok> t)
        {
            string kind = Up(t, 1);
            if (kind != "DATABASE" && kind != "LOG") throw Unsupported(t);
            string what = "BACKUP " + kind;
            try
            {
                string name = Name(t, 2); int i = 3;
                if (i >= t.Count || !t[i].Is("TO")) throw Unsupported(t);
                string device = Disk(t, ref i);
                var o = new Dictionary<string, List<Tok>>();
                if (i < t.Count) { if (!t[i].Is("WITH")) throw Unsupported(t); o = Options(t, i + 1, new List<string[]>()); }
                // Apart from INIT, FORMAT, DIFFERENTIAL, COPY_ONLY and NORECOVERY, these options
                // are accepted with no effect: no compression, checksum, media name or expiry is
                // written, and STATS gives no progress messages.
                Known(o, "INIT NOINIT FORMAT NOFORMAT SKIP NOSKIP DIFFERENTIAL COPY_ONLY STATS NAME DESCRIPTION REWIND NOREWIND UNLOAD NOUNLOAD " +
                         "COMPRESSION NO_COMPRESSION CHECKSUM NO_CHECKSUM CONTINUE_AFTER_ERROR STOP_ON_ERROR NORECOVERY NO_TRUNCATE BUFFERCOUNT " +
                         "MAXTRANSFERSIZE BLOCKSIZE MEDIANAME MEDIADESCRIPTION RETAINDAYS EXPIREDATE");
                bool diff = o.ContainsKey("DIFFERENTIAL");
                if (diff) what += " WITH DIFFERENTIAL";
                DbInfo d = E.Find(Master, name);
                if (d == null) throw Engine.NoDb(name);
                if (d.Name.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) throw new SqlError(3147, "Backup and restore operations are not allowed on database tempdb.");
                if (d.Restoring) throw Engine.Restoring(d.Name);
                if (kind == "LOG" && d.Recovery == "SIMPLE")
                    throw new SqlError(4208, "The statement BACKUP LOG is not allowed while the recovery model is SIMPLE. Use BACKUP DATABASE or change the recovery model using ALTER DATABASE.");
                var set = new BackupSet { Type = kind == "LOG" ? "log" : diff ? "diff" : "full", Database = d.Name, Recovery = d.Recovery, Taken = DateTime.Now };
                using (var c = d.Name.Equals("master", StringComparison.OrdinalIgnoreCase) ? null : Engine.Open(d.File))
                {
                    var db = c ?? Master;
                    set.Base = Info(db, "diff_base"); set.Family = Info(db, "family");
                    if (set.Base == "" && kind == "LOG") throw new SqlError(4214, "BACKUP LOG cannot be performed because there is no current database backup.");
                    if (set.Base == "" && diff)
                        throw new SqlError(3035, "Cannot perform a differential backup for database \"" + d.Name + "\", because a current database backup does not exist. Perform a full database backup by reissuing BACKUP DATABASE, omitting the WITH DIFFERENTIAL option.");
                    if (set.Type == "full" && !o.ContainsKey("COPY_ONLY"))
                    {
                        set.Base = Guid.NewGuid().ToString();
                        Engine.Exec(db, "INSERT OR REPLACE INTO stub_info VALUES ('diff_base', @a0)", set.Base);
                    }
                    set.Files = Files(db);
                    Engine.Exec(db, "BEGIN; SELECT count(*) FROM sqlite_master;");   // a read lock keeps the copy consistent
                    try
                    {
                        // Full, differential and log backups alike copy the whole database file.
                        // In SQL Server, a differential holds only changed extents and a log
                        // backup holds log records; here every set restores the complete state at
                        // the time of the backup.
                        using (var fs = new FileStream(d.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        { set.Data = new byte[fs.Length]; int n = 0; while (n < set.Data.Length) n += fs.Read(set.Data, n, set.Data.Length - n); }
                    }
                    finally { Engine.Exec(db, "COMMIT"); }
                }
                bool init = o.ContainsKey("INIT") || o.ContainsKey("FORMAT");
                Engine.WriteMedia(device, init, set);
                int pos = init ? 1 : Engine.ReadMedia(device).Count;
                if (kind == "LOG" && o.ContainsKey("NORECOVERY")) { d.State = "RESTORING"; Engine.SaveDb(Master, d); }
                var res = new Result();
                long pages = set.Data.Length / 8192 + 1;
                foreach (var f in set.Files.Where(f => (kind == "LOG") == (f[0] != "1")))
                    res.Infos.Add("Processed " + pages + " pages for database '" + d.Name + "', file '" + f[1] + "' on file " + pos + ".");
                // Page counts are the file size divided by 8192, plus one, and the time is fixed
                // at 0.010 seconds instead of being measured. For example, a 40960-byte file
                // reports 6 pages and 6 * 8 / 1024 / 0.01 = 4.688 MB/sec.
                res.Infos.Add(what + " successfully processed " + pages + " pages in 0.010 seconds (" + (pages * 8 / 1024.0 / 0.01).ToString("0.000", CultureInfo.InvariantCulture) + " MB/sec).");
                Out.Add(res);
            }
            catch (SqlError e) { throw Abnormal(e, what); }
        }

        static SqlError Abnormal(SqlError e, string what)
        {
            var last = e; while (last.Then != null) last = last.Then;
            last.Then = new SqlError(3013, what + " is terminating abnormally.");
            return e;
        }

        void Restore(List<Tok> t)
        {
            string kind = Up(t, 1);
            if (kind != "DATABASE" && kind != "LOG") throw Unsupported(t);
            string what = "RESTORE " + kind;
            try
            {
                string name = Name(t, 2); int i = 3; string device = null;
                if (i < t.Count && t[i].Is("FROM")) device = Disk(t, ref i);
                var moves = new List<string[]>(); var o = new Dictionary<string, List<Tok>>();
                if (i < t.Count) { if (!t[i].Is("WITH")) throw Unsupported(t); o = Options(t, i + 1, moves); }
                Known(o, "REPLACE RECOVERY NORECOVERY FILE STOPAT STATS NOUNLOAD UNLOAD REWIND NOREWIND CHECKSUM NO_CHECKSUM " +
                         "CONTINUE_AFTER_ERROR STOP_ON_ERROR KEEP_REPLICATION RESTRICTED_USER BUFFERCOUNT MAXTRANSFERSIZE");
                bool norecovery = o.ContainsKey("NORECOVERY");
                DbInfo d = E.Find(Master, name);
                if (d != null && Engine.IsSystem(d.Name))
                    throw new SqlError(3108, "The SQL Server stand-in does not restore the system database '" + d.Name + "'.");
                if (device == null)
                {   // RESTORE DATABASE x WITH RECOVERY: bring a restoring database online
                    if (d == null) throw Engine.NoDb(name);
                    if (!d.Restoring && !norecovery) throw new SqlError(3148, "The database is already fully recovered.");
                    if (!norecovery) { d.State = "ONLINE"; Engine.SaveDb(Master, d); }
                    Out.Add(new Result { Infos = { what + " successfully processed 0 pages in 0.001 seconds (0.000 MB/sec)." } });
                    return;
                }
                var sets = Engine.ReadMedia(device);
                int fileNo = o.ContainsKey("FILE") ? int.Parse(o["FILE"][0].V) : 1;
                if (fileNo < 1 || fileNo > sets.Count) throw new SqlError(4038, "Cannot find file ID " + fileNo + " on device '" + device + "'.");
                var set = sets[fileNo - 1];
                if ((kind == "LOG") != (set.Type == "log"))
                    throw new SqlError(3135, "The backup set in file '" + device + "' was created by " + (set.Type == "log" ? "BACKUP LOG" : "BACKUP DATABASE") + " and cannot be used for this restore operation.");
                // STOPAT is only checked to be a date. The whole set is applied anyway, so there
                // is no point-in-time stop as in SQL Server.
                if (o.ContainsKey("STOPAT") && (o["STOPAT"].Count == 0 || Dates.AsDateOrNull(o["STOPAT"][0].V) == null))
                    throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                List<string[]> files;
                if (set.Type == "full")
                {
                    if (d != null && !d.Restoring && !o.ContainsKey("REPLACE") && !d.Name.Equals(set.Database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(3154, "The backup set holds a backup of a database other than the existing '" + d.Name + "' database.");
                    foreach (var mv in moves)
                        if (!set.Files.Any(f => f[1].Equals(mv[0], StringComparison.OrdinalIgnoreCase)))
                            throw new SqlError(3234, "Logical file '" + mv[0] + "' is not part of database '" + name + "'. Use RESTORE FILELISTONLY to list the logical file names.");
                    files = set.Files.Select(f => new[] { f[0], f[1], moves.Where(mv => mv[0].Equals(f[1], StringComparison.OrdinalIgnoreCase)).Select(mv => mv[1]).LastOrDefault() ?? f[2] }).ToList();
                    foreach (var other in E.All(Master).Where(x => d == null || x.Name != d.Name))
                        foreach (var f in files)
                            if (new[] { other.Mdf, other.Ldf }.Any(p => Engine.DiskPath(p).Equals(Engine.DiskPath(f[2]), StringComparison.OrdinalIgnoreCase)))
                                throw new SqlError(1834, "The file '" + f[2] + "' cannot be overwritten.  It is being used by database '" + other.Name + "'.")
                                { Then = new SqlError(3156, "File '" + f[1] + "' cannot be restored to '" + f[2] + "'. Use WITH MOVE to identify a valid location for the file.") };
                }
                else
                {
                    if (d == null || !d.Restoring)
                        throw new SqlError(3117, "The log or differential backup cannot be restored because no files are ready to rollforward.");
                    using (var c = Engine.Open(d.File))
                    {
                        if (set.Type == "diff" && Info(c, "diff_base") != set.Base)
                            throw new SqlError(3136, "This differential backup cannot be restored because the database has not been restored to the correct earlier state.");
                        if (set.Type == "log" && Info(c, "family") != set.Family)
                            throw new SqlError(4305, "The log in this backup set was taken from a different database and cannot be applied to database '" + d.Name + "'.");
                        files = Files(c);
                    }
                }
                if (d == null)
                {
                    long id = Convert.ToInt64(Engine.Scalar(Master, "SELECT max(dbid) FROM stub_databases")) + 1;
                    d = new DbInfo { Name = name, Id = Math.Max(id, 5), File = E.NewDbFile(name) };
                }
                if (cur != null && curName.Equals(d.Name, StringComparison.OrdinalIgnoreCase)) CloseCur();
                string tmp = d.File + ".restore-tmp";
                File.WriteAllBytes(tmp, set.Data);
                using (var c = Engine.Open(tmp))
                    foreach (var f in files) Engine.Exec(c, "UPDATE sysfiles SET filename = @a0 WHERE name = @a1", f[2], f[1]);
                // A log or differential restore also replaces the file with the set's complete
                // copy rather than rolling changes forward onto the existing data.
                Engine.DeleteDbFile(d.File);
                File.Move(tmp, d.File);
                d.State = norecovery ? "RESTORING" : "ONLINE"; d.Recovery = set.Recovery;
                d.Mdf = files.Where(f => f[0] == "1").Select(f => f[2]).FirstOrDefault() ?? ""; d.Ldf = files.Where(f => f[0] != "1").Select(f => f[2]).FirstOrDefault() ?? "";
                Engine.SaveDb(Master, d);
                // As SQL Server does, the restored database's data and log files appear at their
                // paths (the data itself stays in the stand-in's data folder).
                if (set.Type == "full")
                    foreach (var f in files)
                        try
                        {
                            string p = Engine.DiskPath(f[2]);
                            if (Directory.Exists(Path.GetDirectoryName(p)) && !File.Exists(p)) File.WriteAllText(p, "file " + f[1] + " of database " + d.Name + "\n");
                        }
                        catch (Exception) { }
                var res = new Result(); long pages = set.Data.Length / 8192 + 1;
                foreach (var f in files) res.Infos.Add("Processed " + pages + " pages for database '" + d.Name + "', file '" + f[1] + "' on file " + fileNo + ".");
                res.Infos.Add(what + " successfully processed " + pages + " pages in 0.010 seconds (" + (pages * 8 / 1024.0 / 0.01).ToString("0.000", CultureInfo.InvariantCulture) + " MB/sec).");
                Out.Add(res);
            }
            catch (SqlError e) { throw Abnormal(e, what); }
        }

    }
}
