// Stand-in for System.Data.OleDb with the Jet provider, which Mono and Linux lack: only the
// members this project calls, compiled into each program, handing on to Mono.Data.Sqlite. The
// connection string's Data Source names the file (an SQLite database standing in for the .mdb);
// Jet's "select top n" becomes SQLite's "limit n".
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection inner;

        public OleDbConnection(string connectionString)
        {
            string file = "";
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().ToLower() == "data source")
                    file = part.Substring(eq + 1).Trim();
            }
            file = file.Replace('\\', '/');
            // Jet finds the file whatever the case of its name, as Windows does; SQLite would make a
            // new, empty one.
            string dir = System.IO.Path.GetDirectoryName(file);
            if (dir != "" && System.IO.Directory.Exists(dir) && Array.IndexOf(System.IO.Directory.GetFiles(dir), file) < 0)
                foreach (string f in System.IO.Directory.GetFiles(dir))
                    if (string.Equals(f, file, StringComparison.OrdinalIgnoreCase)) file = f;
            inner = new SqliteConnection("Data Source=" + file + ";Version=3");
        }

        public void Open() { inner.Open(); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class OleDbCommand
    {
        private SqliteCommand inner;
        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbCommand(string sql, OleDbConnection conn)
        {
            inner = new SqliteCommand(Jet.ToSqlite(sql), conn.inner);
            Parameters = new OleDbParameterCollection(inner);
        }

        public int CommandTimeout { get; set; }
        public int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(inner.ExecuteReader()); }
    }

    public class OleDbParameterCollection
    {
        private SqliteCommand cmd;
        internal OleDbParameterCollection(SqliteCommand cmd) { this.cmd = cmd; }

        public void AddWithValue(string name, object value)
        {
            cmd.Parameters.Add(new SqliteParameter { Value = value });
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader inner;
        internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }

        public bool Read() { return inner.Read(); }
        public object this[string name] { get { return inner[name]; } }
    }

    public class OleDbDataAdapter
    {
    }

    internal static class Jet
    {
        /// <summary>Moves each "select top n" to a "limit n" at the end of that select.</summary>
        public static string ToSqlite(string sql)
        {
            string lower = sql.ToLower();
            int at = IndexOfTop(lower, 0);
            if (at < 0) return sql;
            int n_start = at + "top".Length;
            while (char.IsWhiteSpace(sql[n_start])) n_start++;
            int n_end = n_start;
            while (n_end < sql.Length && char.IsDigit(sql[n_end])) n_end++;
            string n = sql.Substring(n_start, n_end - n_start);
            // The select ends at the parenthesis that closes its own level, or at the end.
            int depth = 0, end = n_end;
            for (; end < sql.Length; end++)
            {
                if (sql[end] == '\'') end = sql.IndexOf('\'', end + 1);
                else if (sql[end] == '(') depth++;
                else if (sql[end] == ')' && depth-- == 0) break;
            }
            string rewritten = sql.Substring(0, at) + sql.Substring(n_end, end - n_end).TrimEnd() + " limit " + n + sql.Substring(end);
            return ToSqlite(rewritten);
        }

        private static int IndexOfTop(string lower, int from)
        {
            int i = lower.IndexOf("select", from);
            while (i >= 0)
            {
                int j = i + "select".Length;
                while (j < lower.Length && char.IsWhiteSpace(lower[j])) j++;
                if (lower.Substring(j).StartsWith("top") && j + 3 < lower.Length && char.IsWhiteSpace(lower[j + 3]))
                    return j;
                i = lower.IndexOf("select", j);
            }
            return -1;
        }
    }
}
