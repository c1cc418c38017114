// Stand-in for SQL Server, used because SQL Server can't be had on this machine.
// This file: the T-SQL tokenizer, the batch splitter and the rewrite of T-SQL into SQLite SQL,
// plus the SQLite functions (LIKE with bracket classes, CHARINDEX, CONVERT...) it relies on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace MssqlStub
{
    /// <summary>
    /// Tokenizes a T-SQL batch, splits it into statements without needing semicolons, rewrites each
    /// statement into SQLite SQL and registers the SQLite functions that the rewrite calls. Unlike
    /// SQL Server, types are mapped loosely, dates travel as 'yyyy-MM-dd HH:mm:ss.fff' text, and a
    /// function that fails gives NULL instead of raising an error.
    /// </summary>
    public enum TK { Word, Ident, Str, Num, Var, Op, Raw }

    public class Tok
    {
        public TK K; public string V;
        public Tok(TK k, string v) { K = k; V = v; }
        public bool Is(string w) { return K == TK.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase); }
        public bool IsOp(string o) { return K == TK.Op && V == o; }
        public bool IsName { get { return K == TK.Word || K == TK.Ident; } }
        public override string ToString() { return V; }
    }

    /// <summary>A SQL Server error to hand back to the client as an ERROR token.</summary>
    public class SqlError : Exception
    {
        public int Number; public byte Class; public SqlError Then;   // Then: a further error sent after this one
        public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
    }

    public abstract class Stmt { }
    public class Simple : Stmt { public List<Tok> T; }
    public class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    public class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }

    public static class Lexer
    {
        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'') { r.Add(new Tok(TK.Str, Quoted(s, ref i, '\''))); continue; }
                if (c == '[') { r.Add(new Tok(TK.Ident, Quoted(s, ref i, ']'))); continue; }
                if (c == '"') { r.Add(new Tok(TK.Ident, Quoted(s, ref i, '"'))); continue; }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E') && !s.Substring(st, i - st).StartsWith("0x"))
                    { i++; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st)));
                    continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int st = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(new Tok(c == '@' ? TK.Var : TK.Word, w));
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||")
                { r.Add(new Tok(TK.Op, two)); i += 2; continue; }
                r.Add(new Tok(TK.Op, c.ToString())); i++;
            }
            return r;
        }

        static string Quoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder(); i++;
            while (true)
            {
                if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.", 15);
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                    i++; return sb.ToString();
                }
                sb.Append(s[i++]);
            }
        }
    }

    /// <summary>Splits a batch into statements. T-SQL needs no separators, so a statement ends
    /// where a keyword that can only start a statement appears outside parentheses.</summary>
    public class Parser
    {
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT","INSERT","UPDATE","DELETE","CREATE","DROP","ALTER","TRUNCATE","USE","EXEC","EXECUTE","BACKUP",
            "RESTORE","SET","IF","BEGIN","END","ELSE","DECLARE","PRINT","WHILE","RETURN","COMMIT","ROLLBACK","GRANT","DBCC","MERGE" };
        readonly List<Tok> t; int p;
        public Parser(List<Tok> tokens) { t = tokens; }
        Tok At(int i) { return i < t.Count ? t[i] : null; }
        bool AtWord(int i, string w) { var x = At(i); return x != null && x.Is(w); }

        public List<Stmt> ParseAll()
        {
            var r = new List<Stmt>();
            while (true) { while (p < t.Count && t[p].IsOp(";")) p++; if (p >= t.Count) break; r.Add(ParseOne()); }
            return r;
        }

        Stmt ParseOne()
        {
            while (p < t.Count && t[p].IsOp(";")) p++;
            if (p >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of the batch.", 15);
            if (t[p].Is("BEGIN") && !AtWord(p + 1, "TRAN") && !AtWord(p + 1, "TRANSACTION"))
            {
                var b = new Block(); p++;
                while (true)
                {
                    while (p < t.Count && t[p].IsOp(";")) p++;
                    if (p >= t.Count) throw new SqlError(102, "Incorrect syntax: BEGIN without END.", 15);
                    if (t[p].Is("END")) { p++; return b; }
                    b.Body.Add(ParseOne());
                }
            }
            if (t[p].Is("IF"))
            {
                var s = new IfStmt(); p++;
                int st = p; Scan(false);
                s.Cond = t.GetRange(st, p - st);
                if (s.Cond.Count == 0) throw new SqlError(102, "Incorrect syntax near 'IF'.", 15);
                s.Then = ParseOne();
                int q = p; while (q < t.Count && t[q].IsOp(";")) q++;
                if (AtWord(q, "ELSE")) { p = q + 1; s.Else = ParseOne(); }
                return s;
            }
            int start = p;
            if (t[p].Is("CREATE") && (AtWord(p + 1, "PROC") || AtWord(p + 1, "PROCEDURE") || AtWord(p + 1, "VIEW") || AtWord(p + 1, "FUNCTION") || AtWord(p + 1, "TRIGGER")))
                p = t.Count;
            else if (t[p].Is("USE")) p = Math.Min(t.Count, p + 2);
            else { p++; Scan(true); }
            return new Simple { T = t.GetRange(start, p - start) };
        }

        /// <summary>Moves p to the next statement boundary at nesting depth 0.</summary>
        void Scan(bool inStatement)
        {
            int depth = 0, cases = 0; Tok first = inStatement ? t[p - 1] : null; bool sawSelect = false;
            for (; p < t.Count; p++)
            {
                Tok x = t[p], prev = p > 0 ? t[p - 1] : null;
                if (x.IsOp("(")) { depth++; continue; }
                if (x.IsOp(")")) { depth--; continue; }
                if (depth > 0) continue;
                if (x.IsOp(";")) return;
                if (x.Is("VALUES")) sawSelect = true;   // INSERT ... VALUES (...) takes no SELECT after it
                if (x.Is("CASE")) { cases++; continue; }
                if (cases > 0 && x.Is("END")) { cases--; continue; }
                if (cases > 0 && x.Is("ELSE")) continue;
                if (x.K != TK.Word || !Starts.Contains(x.V)) continue;
                if (prev != null && prev.Is("ON") && (x.Is("DELETE") || x.Is("UPDATE"))) continue;
                if (x.Is("SELECT") && prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) continue;
                if (first != null && x.Is("SELECT") && first.Is("INSERT") && !sawSelect) { sawSelect = true; continue; }
                if (first != null && x.Is("SET") && (first.Is("UPDATE") || first.Is("ALTER"))) continue;
                return;
            }
        }
    }

    /// <summary>Rewrites one T-SQL statement (token list) into SQLite SQL.</summary>
    public class Translator
    {
        public Func<string, string> DbAlias;          // database name -> attached schema alias, or null for the current one
        public Func<string, bool> IsStringParam = n => false;
        public string CurrentDb = "";
        List<Tok> T;

        static readonly HashSet<string> StopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT","FROM","WHERE","AND","OR","NOT","AS","ON","SET","VALUES","WHEN","THEN","ELSE","END","CASE","LIKE","IN","IS",
            "BETWEEN","ORDER","GROUP","BY","HAVING","UNION","JOIN","INTO","DISTINCT","TOP","ESCAPE","EXISTS" };
        static readonly HashSet<string> StringFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "convert","cast","rtrim","ltrim","upper","lower","replace","substring","db_name","isnull" };
        static readonly Dictionary<string, string> Renames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            {"isnull","ifnull"},{"len","tsql_len"},{"substring","substr"},{"datalength","length"},{"scope_identity","last_insert_rowid"},
            {"getdate","#now"},{"current_timestamp","#now"},{"charindex","charindex"},{"object_id","#objid"},{"db_name","#dbname"} };
        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        public string Translate(List<Tok> tokens)
        {
            T = ResolveNames(tokens);
            return Tr(0, T.Count);
        }

        /// <summary>Folds multi-part names: dbo.t -> t, db.dbo.t / db..t -> alias.t, sys.x -> sys_x.</summary>
        List<Tok> ResolveNames(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsName || i + 1 >= t.Count || !t[i + 1].IsOp(".") || (i > 0 && t[i - 1].IsOp(".")))
                {
                    if (t[i].IsName && string.Equals(t[i].V, "sysdatabases", StringComparison.OrdinalIgnoreCase) && (i == 0 || !t[i - 1].IsOp(".")))
                    { r.Add(new Tok(TK.Raw, Prefix("master") + Q(t[i].V))); continue; }
                    r.Add(t[i]); continue;
                }
                var parts = new List<string> { t[i].V }; int j = i + 1;
                while (j < t.Count && t[j].IsOp("."))
                {
                    if (j + 1 < t.Count && t[j + 1].IsOp(".")) { parts.Add(""); j++; }
                    else if (j + 1 < t.Count && (t[j + 1].IsName || t[j + 1].IsOp("*"))) { parts.Add(t[j + 1].V); j += 2; }
                    else break;
                }
                i = j - 1;
                string a = parts[0];
                if (parts.Count >= 3 && (parts[1] == "" || parts[1].Equals("dbo", StringComparison.OrdinalIgnoreCase)))
                    r.Add(new Tok(TK.Raw, Prefix(a) + string.Join(".", parts.Skip(2).Select(Q))));
                else if (parts.Count >= 2 && a.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                    r.Add(new Tok(TK.Raw, string.Join(".", parts.Skip(1).Select(Q))));
                else if (parts.Count == 2 && a.Equals("sys", StringComparison.OrdinalIgnoreCase))
                    r.Add(new Tok(TK.Raw, Prefix("master") + Q("sys_" + parts[1])));
                else r.Add(new Tok(TK.Raw, string.Join(".", parts.Select(Q))));
            }
            return r;
        }

        string Prefix(string db) { string a = DbAlias(db); return a == null ? "" : Q(a) + "."; }
        public static string Q(string name) { return name == "*" ? "*" : "\"" + name.Replace("\"", "\"\"") + "\""; }
        public static string Lit(string s) { return "'" + s.Replace("'", "''") + "'"; }

        int Close(int i)   // index of the ')' matching the '(' at i
        {
            int d = 0;
            for (int j = i; j < T.Count; j++) { if (T[j].IsOp("(")) d++; else if (T[j].IsOp(")") && --d == 0) return j; }
            throw new SqlError(102, "Incorrect syntax: missing ')'.", 15);
        }

        List<int[]> Args(int open, int close)   // top-level comma separated ranges inside ( )
        {
            var r = new List<int[]>(); int d = 0, st = open + 1;
            for (int j = open + 1; j < close; j++)
            {
                if (T[j].IsOp("(")) d++; else if (T[j].IsOp(")")) d--;
                else if (d == 0 && T[j].IsOp(",")) { r.Add(new[] { st, j }); st = j + 1; }
            }
            if (close > open + 1) r.Add(new[] { st, close });
            return r;
        }

        public string Tr(int a, int b)
        {
            var sb = new StringBuilder(); var limits = new Dictionary<int, string>(); int depth = 0;
            // Table hints such as NOLOCK or INDEX are dropped along with their parentheses, so
            // they have no effect here, unlike SQL Server's locking and index choice. Whether '+'
            // concatenates is guessed from nearby string literals, string parameters and string
            // functions, not from operand types as in SQL Server, so a '+' between two string
            // columns stays numeric addition.
            for (int i = a; i < b; i++)
            {
                Tok x = T[i];
                string piece;
                if (x.Is("SELECT"))
                {
                    piece = "SELECT";
                    int k = i + 1;
                    if (k < b && (T[k].Is("DISTINCT") || T[k].Is("ALL"))) { piece += " " + T[k].V; k++; }
                    if (k < b && T[k].Is("TOP"))
                    {
                        int e;
                        if (T[k + 1].IsOp("(")) { e = Close(k + 1); limits[depth] = Tr(k + 2, e); }
                        else { e = k + 1; limits[depth] = Tr(e, e + 1); }
                        if (e + 1 < b && (T[e + 1].Is("PERCENT") || T[e + 1].Is("WITH")))
                            throw new SqlError(102, "TOP ... PERCENT / WITH TIES is not supported by the SQL Server stand-in.", 15);
                        k = e + 1;
                    }
                    i = k - 1;
                }
                else if (x.IsOp("(")) { depth++; piece = "("; }
                else if (x.IsOp(")"))
                {
                    string lim; piece = limits.TryGetValue(depth, out lim) ? " LIMIT " + lim + ")" : ")";
                    limits.Remove(depth); depth--;
                }
                else if (x.Is("WITH") && i + 2 < b && T[i + 1].IsOp("(") && T[i + 2].K == TK.Word && Regex.IsMatch(T[i + 2].V, "^(NOLOCK|READPAST|ROWLOCK|UPDLOCK|HOLDLOCK|TABLOCKX?|XLOCK|PAGLOCK|READUNCOMMITTED|READCOMMITTED|NOWAIT|INDEX)$", RegexOptions.IgnoreCase))
                { i = Close(i + 1); continue; }
                else if (x.K == TK.Word && Renames.ContainsKey(x.V) && (i + 1 < b && T[i + 1].IsOp("(") || x.Is("current_timestamp")))
                    piece = Function(x.V, ref i);
                else if (x.K == TK.Word && (x.Is("convert") || x.Is("cast")) && i + 1 < b && T[i + 1].IsOp("("))
                    piece = Convert(x.Is("cast"), ref i);
                else if (x.K == TK.Var && (x.V.Equals("@@identity", StringComparison.OrdinalIgnoreCase))) piece = "last_insert_rowid()";
                else if (x.K == TK.Var && (x.V.Equals("@@rowcount", StringComparison.OrdinalIgnoreCase))) piece = "changes()";
                else if (x.K == TK.Var && (x.V.Equals("@@version", StringComparison.OrdinalIgnoreCase))) piece = Lit("Microsoft SQL Server (stand-in over SQLite)");
                else if (x.IsOp("+") && IsConcat(i)) piece = "||";
                else piece = Emit(x);
                if (sb.Length > 0 && piece != ")" && !piece.StartsWith(" ")) sb.Append(' ');
                sb.Append(piece);
            }
            string last;
            if (limits.TryGetValue(depth, out last)) sb.Append(" LIMIT " + last);
            return sb.ToString();
        }

        public static string Emit(Tok x)
        {
            switch (x.K)
            {
                case TK.Ident: return Q(x.V);
                // Every string literal that parses as a date is rewritten to 'yyyy-MM-dd
                // HH:mm:ss.fff', even when it goes into a character column, where SQL Server would
                // keep the text exactly as written.
                case TK.Str: return Lit(Dates.NormalizeIfDate(x.V));
                case TK.Op: return x.V == "!<" ? ">=" : x.V == "!>" ? "<=" : x.V;
                default: return x.V;
            }
        }

        string Function(string name, ref int i)
        {
            string to = Renames[name];
            if (name.Equals("current_timestamp", StringComparison.OrdinalIgnoreCase) && !(i + 1 < T.Count && T[i + 1].IsOp("(")))
                return "(" + Now + ")";
            int open = i + 1, close = Close(open); var args = Args(open, close); i = close;
            if (to == "#now") return "(" + Now + ")";
            // DB_NAME ignores any argument and gives the current database, unlike SQL Server,
            // which returns the name of the database with the given id.
            if (to == "#dbname") return Lit(CurrentDb);
            // OBJECT_ID here looks only at tables and views, ignores any type argument and returns
            // the SQLite rowid from sqlite_master. Its number is therefore not a SQL Server object
            // id, and procedures are not found.
            if (to == "#objid")
            {
                string n = args.Count > 0 && T[args[0][0]].K == TK.Str ? T[args[0][0]].V : "";
                var parts = n.Split('.'); string tn = parts[parts.Length - 1].Trim('[', ']', '"');
                string pre = parts.Length >= 3 && parts[0].Trim('[', ']') != "" ? Prefix(parts[0].Trim('[', ']', '"')) : "";
                return "(SELECT rowid FROM " + pre + "sqlite_master WHERE type IN ('table','view') AND name = " + Lit(tn) + " COLLATE NOCASE)";
            }
            return to + "(" + string.Join(", ", args.Select(r => Tr(r[0], r[1]))) + ")";
        }

        /// <summary>CONVERT(type, x [, style]) and CAST(x AS type).</summary>
        string Convert(bool cast, ref int i)
        {
            int open = i + 1, close = Close(open); i = close;
            int ts, te, es, ee; string style = "-1";
            if (cast)
            {
                int asAt = -1, d = 0;
                for (int j = open + 1; j < close; j++)
                {
                    if (T[j].IsOp("(")) d++; else if (T[j].IsOp(")")) d--; else if (d == 0 && T[j].Is("AS")) asAt = j;
                }
                if (asAt < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.", 15);
                es = open + 1; ee = asAt; ts = asAt + 1; te = close;
            }
            else
            {
                var args = Args(open, close);
                if (args.Count < 2) throw new SqlError(102, "Incorrect syntax near 'CONVERT'.", 15);
                ts = args[0][0]; te = args[0][1]; es = args[1][0]; ee = args[1][1];
                if (args.Count > 2) style = Tr(args[2][0], args[2][1]);
            }
            string type = T[ts].V.ToLowerInvariant(), len = "-1";
            if (te - ts >= 3 && T[ts + 1].IsOp("(")) len = T[ts + 2].Is("max") ? "-1" : T[ts + 2].V;
            string expr = Tr(es, ee);
            if (Regex.IsMatch(type, "char|text|sysname|xml")) return "tsql_conv(" + style + ", " + (type.Contains("char") && len == "-1" && te - ts == 1 ? "30" : len) + ", " + expr + ")";
            if (Regex.IsMatch(type, "int|bit")) return "CAST(" + expr + " AS INTEGER)";
            if (Regex.IsMatch(type, "float|real|decimal|numeric|money")) return "CAST(" + expr + " AS REAL)";
            if (Regex.IsMatch(type, "date|time")) return "tsql_dt(" + expr + (type == "date" ? ", 1" : ", 0") + ")";
            return expr;
        }

        /// <summary>'+' is string concatenation when the operands around it are strings.</summary>
        bool IsConcat(int i)
        {
            for (int dir = -1; dir <= 1; dir += 2)
            {
                int d = 0;
                for (int j = i + dir; j >= 0 && j < T.Count; j += dir)
                {
                    Tok x = T[j];
                    if (x.IsOp(dir < 0 ? ")" : "(")) { d++; continue; }
                    if (x.IsOp(dir < 0 ? "(" : ")"))
                    {
                        if (d == 0) break;
                        d--;
                        if (d == 0 && dir < 0 && j > 0 && T[j - 1].K == TK.Word && StringFuncs.Contains(T[j - 1].V)) return true;
                        continue;
                    }
                    if (d > 0) continue;
                    if (x.K == TK.Str || (x.K == TK.Var && IsStringParam(x.V))) return true;
                    if (x.K == TK.Word && StringFuncs.Contains(x.V) && dir > 0) return true;
                    if (x.IsOp(",") || x.IsOp(";") || (x.K == TK.Op && "=<>!<=>=<>!=".Contains(x.V)) || (x.K == TK.Word && StopWords.Contains(x.V))) break;
                }
            }
            return false;
        }

        // ---- CREATE TABLE / ALTER TABLE ADD column definitions ----

        /// <summary>Translates "name type [IDENTITY(s,i)] [NULL|NOT NULL] [DEFAULT x] [PRIMARY KEY]...".
        /// Returns the SQLite column definition; identity reports the seed.</summary>
        public string ColumnDef(int a, int b, out long? identitySeed)
        {
            identitySeed = null;
            string name = T[a].K == TK.Raw ? T[a].V : Q(T[a].V);
            int i = a + 1;
            string type = i < b && T[i].IsName ? T[i].V.ToLowerInvariant() : "";
            string len = null;
            if (type != "") i++;
            if (i < b && T[i].IsOp("(")) { int c = Close(i); len = string.Join("", T.Skip(i + 1).Take(c - i - 1).Select(t => t.V)); i = c + 1; }
            string sqlType; bool text = false;
            // A char type with no length becomes unbounded ntext, whereas a SQL Server column
            // declared char or varchar without a length holds one character. A decimal with no
            // precision gets (18,4) here, whereas SQL Server defaults to (18,0).
            if (Regex.IsMatch(type, "^(varchar|nvarchar|char|nchar|sysname)$") && len != null && !len.Equals("max", StringComparison.OrdinalIgnoreCase))
            { sqlType = "nvarchar(" + len + ")"; text = true; }
            else if (Regex.IsMatch(type, "char|text|xml|sysname|uniqueidentifier")) { sqlType = "ntext"; text = true; len = null; }
            else if (type == "bigint") sqlType = "bigint";
            else if (Regex.IsMatch(type, "^(int|integer|smallint|tinyint)$")) sqlType = "int";
            else if (type == "bit") sqlType = "bit";
            else if (Regex.IsMatch(type, "^(float|real)$")) sqlType = "float";
            else if (Regex.IsMatch(type, "^(decimal|numeric|money|smallmoney)$")) sqlType = "decimal(" + (len ?? "18,4") + ")";
            else if (Regex.IsMatch(type, "date|time")) sqlType = "datetime";
            else if (Regex.IsMatch(type, "binary|image|timestamp|rowversion")) sqlType = "blob";
            else throw new SqlError(2715, "Column, parameter, or variable: Cannot find data type " + type + ".");
            var sb = new StringBuilder(name + " " + sqlType);
            bool pk = false, identity = false;
            for (; i < b; i++)
            {
                Tok x = T[i];
                if (x.Is("IDENTITY"))
                {
                    identity = true; identitySeed = 1;
                    if (i + 1 < b && T[i + 1].IsOp("(")) { int c = Close(i + 1); identitySeed = long.Parse(T[i + 2].V); i = c; }
                }
                else if (x.Is("CONSTRAINT")) i++;
                else if (x.Is("PRIMARY")) { pk = true; i++; }
                else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED") || x.Is("ROWGUIDCOL")) { }
                else if (x.Is("COLLATE")) i++;
                else if (x.Is("NOT") && i + 1 < b && T[i + 1].Is("NULL")) { if (!identity) sb.Append(" NOT NULL"); i++; }
                else if (x.Is("NULL")) { }
                else if (x.Is("UNIQUE")) sb.Append(" UNIQUE");
                else if (x.Is("DEFAULT"))
                {
                    int e = i + 1;
                    if (T[e].IsOp("(")) e = Close(e);
                    else if (T[e].IsOp("-") || T[e].IsOp("+")) e++;
                    else if (e + 1 < b && T[e + 1].IsOp("(")) e = Close(e + 1);
                    sb.Append(" DEFAULT (" + Tr(i + 1, e + 1) + ")"); i = e;
                }
                else if (x.Is("CHECK") || x.Is("REFERENCES"))
                {
                    int e = i + 1; if (x.Is("REFERENCES")) e++;
                    if (e < b && T[e].IsOp("(")) e = Close(e);
                    sb.Append(" " + Tr(i, e + 1)); i = e;
                }
                else throw new SqlError(102, "Incorrect syntax near '" + x.V + "'.", 15);
            }
            // An identity column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, so it is
            // always the table's key and any IDENTITY increment is ignored. In SQL Server,
            // IDENTITY neither implies a key nor fixes the step.
            if (identity) return name + " INTEGER PRIMARY KEY AUTOINCREMENT";
            if (pk) sb.Append(" PRIMARY KEY");
            if (text) sb.Append(" COLLATE TSQL");
            if (text && len != null && Regex.IsMatch(len, "^[0-9]+$")) sb.Append(" CONSTRAINT tsql_truncation CHECK (length(" + name + ") <= " + len + ")");
            return sb.ToString();
        }

        /// <summary>CREATE TABLE name ( defs ) [ON x] [TEXTIMAGE_ON x]; returns SQL and the identity seed.</summary>
        public string CreateTable(List<Tok> tokens, out string table, out long? seed)
        {
            T = ResolveNames(tokens); seed = null;
            if (T.Count < 4 || !T[3].IsOp("(")) throw new SqlError(102, "Incorrect syntax near 'TABLE'.", 15);
            table = T[2].K == TK.Raw ? T[2].V : Q(T[2].V);
            int close = Close(3); var parts = new List<string>(); string identityCol = null;
            foreach (var r in Args(3, close))
            {
                Tok f = T[r[0]];
                if (f.Is("CONSTRAINT") || f.Is("PRIMARY") || f.Is("UNIQUE") || f.Is("FOREIGN") || f.Is("CHECK"))
                {
                    var keep = new List<Tok>();
                    for (int j = r[0]; j < r[1]; j++)
                    {
                        if (T[j].Is("CLUSTERED") || T[j].Is("NONCLUSTERED") || T[j].Is("ASC") || T[j].Is("DESC")) continue;
                        if (T[j].Is("WITH") && j + 1 < r[1] && T[j + 1].IsOp("(")) { j = Close(j + 1); continue; }
                        if (T[j].Is("ON") && j + 1 < r[1] && (T[j + 1].V.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase))) { j++; continue; }
                        keep.Add(T[j]);
                    }
                    string s = string.Join(" ", keep.Select(Emit));
                    if (identityCol != null && Regex.IsMatch(s, @"PRIMARY\s+KEY\s*\(\s*""?" + Regex.Escape(identityCol) + @"""?\s*\)$", RegexOptions.IgnoreCase)) continue;
                    var sub = new Translator { DbAlias = DbAlias, CurrentDb = CurrentDb, T = keep };
                    parts.Add(sub.Tr(0, keep.Count));
                }
                else
                {
                    long? s; string def = ColumnDef(r[0], r[1], out s);
                    if (s != null) { seed = s; identityCol = T[r[0]].V; }
                    parts.Add(def);
                }
            }
            return "CREATE TABLE " + table + " (" + string.Join(", ", parts) + ")";
        }
    }

    /// <summary>Dates: every string that reads as a date is stored and compared as
    /// 'yyyy-MM-dd HH:mm:ss.fff', which sorts and compares correctly as text.</summary>
    public static class Dates
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly Regex Ymd = new Regex(@"^\s*(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?:[ T]+(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?\s*([AaPp][Mm])?)?\s*$");
        static readonly Regex Mdy = new Regex(@"^\s*(\d{1,2})/(\d{1,2})/(\d{4})(?:\s+(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.(\d{1,7}))?)?\s*([AaPp][Mm])?)?\s*$");
        public static readonly Regex Iso = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d\d$");

        public static bool TryParse(string s, out DateTime dt)
        {
            dt = default(DateTime);
            if (s == null || s.Length > 40) return false;
            Match m = Ymd.Match(s); int y, mo, d;
            if (m.Success) { y = int.Parse(m.Groups[1].Value); mo = int.Parse(m.Groups[2].Value); d = int.Parse(m.Groups[3].Value); }
            else
            {
                // A slash date such as 1/2/2020 is always read month first, whatever SQL Server's
                // language or DATEFORMAT setting would choose.
                m = Mdy.Match(s);
                if (!m.Success) return false;
                mo = int.Parse(m.Groups[1].Value); d = int.Parse(m.Groups[2].Value); y = int.Parse(m.Groups[3].Value);
            }
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0, mi = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0;
            int sec = m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0;
            double frac = m.Groups[7].Success ? double.Parse("0." + m.Groups[7].Value, CultureInfo.InvariantCulture) : 0;
            if (m.Groups[8].Success)
            {
                bool pm = char.ToUpperInvariant(m.Groups[8].Value[0]) == 'P';
                if (h > 12) return false;
                h = h % 12 + (pm ? 12 : 0);
            }
            if (y < 1753 || mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo) || h > 23 || mi > 59 || sec > 59) return false;
            dt = new DateTime(y, mo, d, h, mi, sec).AddMilliseconds(Math.Round(frac * 1000));
            return true;
        }

        public static string Normalize(DateTime dt) { return dt.ToString(Format, CultureInfo.InvariantCulture); }
        public static string NormalizeIfDate(string s) { DateTime dt; return TryParse(s, out dt) ? Normalize(dt) : s; }
        public static object AsDateOrNull(object o)
        {
            DateTime dt;
            if (o is DateTime) return o;
            return o is string && TryParse((string)o, out dt) ? (object)dt : null;
        }
    }

    // ---- SQLite functions registered for every connection ----

    [SqliteFunction(Name = "TSQL", FuncType = FunctionType.Collation)]
    public class TsqlCollation : SqliteFunction
    {   // SQL Server's default collations ignore case and trailing spaces
        public override int Compare(string x, string y)
        { return string.Compare(x.TrimEnd(' '), y.TrimEnd(' '), StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>Exceptions must not cross SQLite's native callback, so a failing call yields NULL.</summary>
    public abstract class SafeFunction : SqliteFunction
    {
        protected abstract object Call(object[] a);
        public override object Invoke(object[] args) { try { return Call(args); } catch { return DBNull.Value; } }
    }

    [SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TsqlLike : SafeFunction
    {
        static readonly ConcurrentDictionary<string, Regex> Cache = new ConcurrentDictionary<string, Regex>();
        protected override object Call(object[] a) { return Match(a[0], a[1], null); }

        /// <summary>T-SQL LIKE: % _ [abc] [a-z] [^a] and [[] for a literal '[', case-insensitive.</summary>
        public static object Match(object pattern, object value, string escape)
        {
            if (pattern is DBNull || value is DBNull || pattern == null || value == null) return DBNull.Value;
            string p = Convert.ToString(pattern, CultureInfo.InvariantCulture);
            Regex re = Cache.GetOrAdd(p + "\u0001" + escape, k =>
            {
                var sb = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    if (escape != null && escape.Length > 0 && c == escape[0] && i + 1 < p.Length) sb.Append(Regex.Escape(p[++i].ToString()));
                    else if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else if (c == '[' && p.IndexOf(']', i + 1) > i + 1)
                    {
                        int end = p.IndexOf(']', i + 1);
                        string body = p.Substring(i + 1, end - i - 1); i = end;
                        bool neg = body.StartsWith("^") && body.Length > 1; if (neg) body = body.Substring(1);
                        var cls = new StringBuilder();
                        foreach (char ch in body) cls.Append(ch == '-' ? "-" : Regex.Escape(ch.ToString()).Replace("]", @"\]"));
                        sb.Append("[" + (neg ? "^" : "") + cls + "]");
                    }
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                return new Regex(sb.Append("$").ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            });
            return re.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture)) ? 1L : 0L;
        }
    }

    [SqliteFunction(Name = "like", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class TsqlLikeEscape : SafeFunction
    { protected override object Call(object[] a) { return TsqlLike.Match(a[0], a[1], a[2] as string); } }

    [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class TsqlCharindex : SafeFunction
    {
        protected override object Call(object[] a)
        {
            if (a.Length < 2 || a.Any(x => x is DBNull)) return DBNull.Value;
            string n = Convert.ToString(a[0], CultureInfo.InvariantCulture), h = Convert.ToString(a[1], CultureInfo.InvariantCulture);
            int start = a.Length > 2 ? Math.Max(0, Convert.ToInt32(a[2]) - 1) : 0;
            if (start > h.Length) return 0L;
            return (long)(h.IndexOf(n, start, StringComparison.OrdinalIgnoreCase) + 1);
        }
    }

    [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class TsqlLen : SafeFunction
    { protected override object Call(object[] a) { return a[0] is DBNull ? (object)DBNull.Value : (long)Convert.ToString(a[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length; } }

    /// <summary>tsql_dt(x, dateOnly): CAST/CONVERT to datetime.</summary>
    [SqliteFunction(Name = "tsql_dt", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class TsqlDt : SafeFunction
    {
        protected override object Call(object[] a)
        {
            if (a[0] is DBNull) return DBNull.Value;
            object d = Dates.AsDateOrNull(a[0] is string ? a[0] : Convert.ToString(a[0], CultureInfo.InvariantCulture));
            // An unparsable value gives NULL here, whereas SQL Server's CAST or CONVERT to
            // datetime raises a conversion error.
            if (d == null) return DBNull.Value;
            DateTime dt = (DateTime)d;
            return Dates.Normalize(Convert.ToInt64(a[1]) != 0 ? dt.Date : dt);
        }
    }

    /// <summary>tsql_conv(style, length, x): CONVERT(varchar(length), x, style).</summary>
    [SqliteFunction(Name = "tsql_conv", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class TsqlConv : SafeFunction
    {
        protected override object Call(object[] a)
        {
            if (a[2] is DBNull) return DBNull.Value;
            int style = Convert.ToInt32(a[0]), len = Convert.ToInt32(a[1]);
            string s = a[2] is double ? ((double)a[2]).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(a[2], CultureInfo.InvariantCulture);
            // Without a style, a stored date converts as its 'yyyy-MM-dd HH:mm:ss.fff' text, not
            // in SQL Server's default 'Mon dd yyyy hh:miAM' form.
            object d = style >= 0 ? Dates.AsDateOrNull(s) : null;
            if (d != null)
            {
                DateTime dt = (DateTime)d; string f;
                // Any style not listed falls to one 'MMM dd yyyy h:mmtt' form, and style 1 is the
                // only two-digit-year style here, while SQL Server also has others such as 3 and
                // 4.
                switch (style)
                {
                    case 1: f = "MM/dd/yy"; break; case 101: f = "MM/dd/yyyy"; break; case 102: f = "yyyy.MM.dd"; break;
                    case 103: f = "dd/MM/yyyy"; break; case 104: f = "dd.MM.yyyy"; break; case 105: f = "dd-MM-yyyy"; break;
                    case 108: case 8: case 24: f = "HH:mm:ss"; break; case 110: f = "MM-dd-yyyy"; break; case 111: f = "yyyy/MM/dd"; break;
                    case 112: f = "yyyyMMdd"; break; case 23: f = "yyyy-MM-dd"; break; case 120: case 20: f = "yyyy-MM-dd HH:mm:ss"; break;
                    case 121: case 21: case 25: f = "yyyy-MM-dd HH:mm:ss.fff"; break; case 126: case 127: f = "yyyy-MM-ddTHH:mm:ss.fff"; break;
                    default: f = "MMM dd yyyy h:mmtt"; break;
                }
                s = dt.ToString(f, CultureInfo.InvariantCulture);
            }
            return len >= 0 && s.Length > len ? s.Substring(0, len) : s;
        }
    }

    public static class Functions
    {
        static bool done;
        public static void Register()
        {
            if (done) return; done = true;
            foreach (var t in typeof(Functions).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(SqliteFunction)) && !t.IsAbstract))
                SqliteFunction.RegisterFunction(t);
        }
    }
}
