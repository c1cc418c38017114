// Stand-in for SQL Server, used because SQL Server can't be had on this machine.
// This file: the TDS protocol (MS-TDS 7.4) as spoken by Mono's System.Data.SqlClient, without
// encryption: PRELOGIN, LOGIN7, SQL batches, RPC sp_executesql, and the reply tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MssqlStub
{
    /// <summary>Builds a token stream (little-endian, as TDS wants).</summary>
    public class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public void U8(int v) { ms.WriteByte((byte)v); }
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void U64(ulong v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        public void BVarChar(string s) { if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() { return ms.ToArray(); }
        public int Length { get { return (int)ms.Length; } }
        /// <summary>Token with a USHORT length before its body.</summary>
        public void Token(int type, TokenWriter body) { U8(type); U16(body.Length); Bytes(body.ToArray()); }
    }

    public class TdsConnection
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        readonly TcpClient client; readonly NetworkStream ns; readonly Engine E; readonly Session S;
        int packetSize = 4096; byte packetId; uint tdsVersion = 0x74000004;

        public TdsConnection(TcpClient c, Engine e, int spid)
        {
            client = c; ns = c.GetStream(); E = e; S = new Session { Spid = spid };
        }

        public void Run()
        {
            try
            {
                byte type;
                while (true)
                {
                    byte[] msg = ReadMessage(out type);
                    if (msg == null) break;
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(msg)) return; break;
                        case 0x01: Batch(msg); break;
                        case 0x03: Rpc(msg); break;
                        case 0x06: Done(0xFD, DoneAttn, 0, 0); break;
                        default:
                            // Any request other than prelogin, login, SQL batch, RPC or attention
                            // gets a 50000 error reply and the connection stays open. SQL Server
                            // also serves transaction manager requests and bulk load.
                            Reply(null, new SqlError(50000, "TDS request type " + type + " (transactions, bulk load, ...) is not supported by the SQL Server stand-in."), false);
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("mssql stand-in: connection " + S.Spid + ": " + e); }
            finally { client.Close(); }
        }

        // ---- packets ----

        byte[] ReadMessage(out byte type)
        {
            var body = new MemoryStream(); var h = new byte[8]; type = 0;
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                type = h[0];
                int len = (h[2] << 8) | h[3];
                var data = new byte[Math.Max(0, len - 8)];
                if (!ReadFull(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
                if ((h[1] & 0x01) != 0)
                {
                    if ((h[1] & 0x02) != 0) { body.SetLength(0); continue; }   // "ignore this message"
                    return body.ToArray();
                }
            }
        }

        bool ReadFull(byte[] b, int n)
        {
            for (int got = 0; got < n;)
            {
                int r = ns.Read(b, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        void Send(byte[] payload, byte type = 0x04)
        {
            int chunk = packetSize - 8, off = 0;
            var buf = new MemoryStream();
            do
            {
                int n = Math.Min(chunk, payload.Length - off);
                bool last = off + n >= payload.Length;
                buf.WriteByte(type); buf.WriteByte((byte)(last ? 1 : 0));
                buf.WriteByte((byte)((n + 8) >> 8)); buf.WriteByte((byte)(n + 8));
                buf.WriteByte((byte)(S.Spid >> 8)); buf.WriteByte((byte)S.Spid);
                buf.WriteByte(++packetId); buf.WriteByte(0);
                buf.Write(payload, off, n);
                off += n;
            } while (off < payload.Length);
            var all = buf.ToArray();
            ns.Write(all, 0, all.Length);
        }

        // ---- PRELOGIN / LOGIN7 ----

        void PreLogin()
        {   // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID (empty), MARS = off
            // ENCRYPTION is always answered as not supported, so the session never switches to
            // TLS. SQL Server can negotiate encryption in this exchange.
            byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var w = new TokenWriter(); int off = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(data[i].Length >> 8); w.U8(data[i].Length);
                off += data[i].Length;
            }
            w.U8(0xFF);
            foreach (var d in data) w.Bytes(d);
            Send(w.ToArray());
        }

        static int U16(byte[] b, int p) { return b[p] | (b[p + 1] << 8); }
        static string LoginString(byte[] m, int at) { return Encoding.Unicode.GetString(m, U16(m, at), U16(m, at + 2) * 2); }

        bool Login(byte[] m)
        {
            uint clientVersion = BitConverter.ToUInt32(m, 4);
            int requested = BitConverter.ToInt32(m, 8);
            string user = LoginString(m, 40), db = LoginString(m, 68);
            if (clientVersion < tdsVersion && clientVersion >= 0x72000000) tdsVersion = clientVersion;
            if (db == "") db = "master";
            DbInfo d = E.Lookup(db);
            var w = new TokenWriter();
            if (d == null || d.Restoring)
            {
                if (d != null) Error(w, 0xAA, Engine.Restoring(d.Name));
                Error(w, 0xAA, new SqlError(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 11));
                Error(w, 0xAA, new SqlError(18456, "Login failed for user '" + user + "'.", 14));
                DoneTo(w, 0xFD, DoneError, 0, 0);
                Send(w.ToArray());
                return false;
            }
            S.Db = d.Name;
            EnvChange(w, 1, d.Name, "master");
            Info(w, 5701, "Changed database context to '" + d.Name + "'.");
            var c = new TokenWriter(); c.U8(7); c.U8(5); c.Bytes(Collation); c.U8(0); w.Token(0xE3, c);
            EnvChange(w, 2, "us_english", "");
            var ack = new TokenWriter();
            ack.U8(1); ack.U8((int)(tdsVersion >> 24)); ack.U8((int)(tdsVersion >> 16)); ack.U8((int)(tdsVersion >> 8)); ack.U8((int)tdsVersion);
            ack.BVarChar("Microsoft SQL Server"); ack.U8(15); ack.U8(0); ack.U8(0x07); ack.U8(0xD0);
            w.Token(0xAD, ack);
            int size = requested <= 0 ? 4096 : Math.Max(512, Math.Min(32767, requested));
            EnvChange(w, 4, size.ToString(CultureInfo.InvariantCulture), "4096");
            DoneTo(w, 0xFD, 0, 0, 0);
            Send(w.ToArray());
            packetSize = size;
            return true;
        }

        // ---- requests ----

        static int SkipAllHeaders(byte[] m)
        {   // TDS 7.2+: ALL_HEADERS starts with its total length
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        void Batch(byte[] m)
        {
            int p = SkipAllHeaders(m);
            string sql = Encoding.Unicode.GetString(m, p, m.Length - p);
            SqlError err;
            var rs = E.Run(S, sql, null, out err);
            Reply(rs, err, false);
        }

        void Rpc(byte[] m)
        {
            int p = SkipAllHeaders(m);
            var w = new TokenWriter();
            while (p < m.Length)
            {
                string proc; int nameLen = U16(m, p); p += 2;
                if (nameLen == 0xFFFF) { int id = U16(m, p); p += 2; proc = id == 10 ? "sp_executesql" : "#" + id; }
                else { proc = Encoding.Unicode.GetString(m, p, nameLen * 2); p += nameLen * 2; }
                p += 2;   // option flags
                var values = new List<KeyValuePair<string, object>>();
                SqlError err = null;
                try
                {
                    while (p < m.Length && m[p] != 0x80 && m[p] != 0xFF && m[p] != 0xFE)
                    {
                        int n = m[p++]; string name = Encoding.Unicode.GetString(m, p, n * 2); p += n * 2;
                        p++;   // status flags
                        values.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref p)));
                    }
                }
                catch (SqlError e) { err = e; p = m.Length; }
                if (p < m.Length) p++;   // batch separator
                List<Result> rs = null;
                if (err == null)
                {
                    string sql; var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    {
                        sql = values.Count > 0 ? Convert.ToString(values[0].Value) : "";
                        for (int i = 2; i < values.Count; i++) prms[values[i].Key] = values[i].Value;
                    }
                    else sql = "EXEC [" + proc.Replace("]", "]]") + "]";
                    string db = S.Db;   // a USE inside sp_executesql lasts only for that call
                    rs = E.Run(S, sql, prms, out err);
                    S.Db = db;
                    foreach (var r in rs) r.NewDb = null;
                }
                WriteResults(w, rs, err, true, p >= m.Length);
            }
            Send(w.ToArray());
        }

        static Encoding ForCollation(byte[] m, int p)
        {
            try { return Encoding.GetEncoding(new CultureInfo(m[p] | m[p + 1] << 8 | (m[p + 2] & 0x0F) << 16).TextInfo.ANSICodePage); }
            catch (Exception) { return Encoding.GetEncoding(1252); }
        }

        static byte[] Plp(byte[] m, ref int p)
        {
            ulong total = BitConverter.ToUInt64(m, p); p += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int n = BitConverter.ToInt32(m, p); p += 4;
                if (n == 0) return ms.ToArray();
                ms.Write(m, p, n); p += n;
            }
        }

        /// <summary>One RPC parameter value: TYPE_INFO followed by the data.</summary>
        static object ReadValue(byte[] m, ref int p)
        {
            byte t = m[p++]; int len;
            switch (t)
            {
                // SqlClient sends nullable ("N") types only, so the fixed-length ones are not handled
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    p++; len = m[p++];
                    if (len == 0) return null;
                    p += len;
                    switch (t)
                    {
                        case 0x26: return len == 1 ? m[p - 1] : len == 2 ? BitConverter.ToInt16(m, p - 2) : len == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
                        case 0x68: return m[p - 1] != 0;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(m, p - 4) : BitConverter.ToDouble(m, p - 8);
                        case 0x6E: return Money(m, p - len, len);
                        case 0x6F: return DateTimeValue(m, p - len, len);
                        default: var g = new byte[16]; Array.Copy(m, p - 16, g, 0, 16); return new Guid(g);
                    }
                case 0x6A: case 0x6C:
                    {
                        p += 2; int scale = m[p++]; len = m[p++];
                        if (len == 0) return null;
                        bool neg = m[p] == 0; var mag = new int[4];
                        for (int i = 0; i < len - 1; i++) mag[i / 4] |= m[p + 1 + i] << (8 * (i % 4));
                        p += len;
                        // Decimal parameters whose magnitude needs more than 96 bits fail with
                        // error 8115. SQL Server accepts the full 128-bit numeric range up to 38
                        // digits.
                        if (mag[3] != 0) throw new SqlError(8115, "Arithmetic overflow error converting numeric to data type numeric.");
                        return new decimal(mag[0], mag[1], mag[2], neg, (byte)scale);
                    }
                case 0x28:
                    len = m[p++]; if (len == 0) return null;
                    p += 3; return new DateTime(1, 1, 1).AddDays(m[p - 3] | m[p - 2] << 8 | m[p - 1] << 16);
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = m[p++]; len = m[p++];
                        if (len == 0) return null;
                        int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; long units = 0;
                        for (int i = 0; i < tl; i++) units |= (long)m[p + i] << (8 * i);
                        var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                        if (t == 0x29) { p += len; return time; }
                        var date = new DateTime(1, 1, 1).AddDays(m[p + tl] | m[p + tl + 1] << 8 | m[p + tl + 2] << 16) + time;
                        // A datetimeoffset value is shifted to the machine's local time and its
                        // offset is dropped. SQL Server keeps the offset as part of the value.
                        if (t == 0x2B) date = date.AddMinutes(BitConverter.ToInt16(m, p + tl + 3)).ToLocalTime();
                        p += len; return date;
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = U16(m, p); p += 2;
                        bool chars = t != 0xA5 && t != 0xAD, unicode = t == 0xE7 || t == 0xEF;
                        Encoding enc = unicode ? Encoding.Unicode : chars ? ForCollation(m, p) : null;
                        if (chars) p += 5;
                        byte[] b;
                        if (max == 0xFFFF) b = Plp(m, ref p);
                        else
                        {
                            len = U16(m, p); p += 2;
                            if (len == 0xFFFF) return null;
                            b = new byte[len]; Array.Copy(m, p, b, 0, len); p += len;
                        }
                        return b == null ? null : enc == null ? (object)b : enc.GetString(b);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        p += 4; Encoding enc = t == 0x63 ? Encoding.Unicode : t == 0x23 ? ForCollation(m, p) : null;
                        if (t != 0x22) p += 5;
                        len = BitConverter.ToInt32(m, p); p += 4;
                        if (len == -1) return null;
                        p += len;
                        return enc == null ? (object)SubArray(m, p - len, len) : enc.GetString(m, p - len, len);
                    }
                default:
                    // Parameter types outside the list above, such as xml, sql_variant or
                    // table-valued parameters, are rejected with error 8016. SQL Server accepts
                    // them.
                    throw new SqlError(8016, "The SQL Server stand-in does not support parameters of TDS type 0x" + t.ToString("X2") + ".");
            }
        }

        static byte[] SubArray(byte[] m, int p, int n) { var b = new byte[n]; Array.Copy(m, p, b, 0, n); return b; }

        static decimal Money(byte[] m, int p, int len)
        {
            long v = len == 4 ? BitConverter.ToInt32(m, p) : ((long)BitConverter.ToInt32(m, p) << 32) | BitConverter.ToUInt32(m, p + 4);
            return v / 10000m;
        }

        static DateTime DateTimeValue(byte[] m, int p, int len)
        {
            var d0 = new DateTime(1900, 1, 1);
            if (len == 4) return d0.AddDays(BitConverter.ToUInt16(m, p)).AddMinutes(BitConverter.ToUInt16(m, p + 2));
            return d0.AddDays(BitConverter.ToInt32(m, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, p + 4) * 10 / 3.0));
        }

        // ---- replies ----

        void Reply(List<Result> rs, SqlError err, bool rpc)
        {
            var w = new TokenWriter();
            WriteResults(w, rs, err, rpc, true);
            Send(w.ToArray());
        }

        void WriteResults(TokenWriter w, List<Result> rs, SqlError err, bool rpc, bool final)
        {
            rs = rs ?? new List<Result>();
            int done = rpc ? 0xFF : 0xFD;
            for (int k = 0; k < rs.Count; k++)
            {
                Result r = rs[k];
                if (r.NewDb != null) { EnvChange(w, 1, r.NewDb, r.OldDb); Info(w, 5701, "Changed database context to '" + r.NewDb + "'."); }
                foreach (string s in r.Infos) Info(w, 0, s);
                if (r.Cols != null) Rowset(w, r);
                bool last = k == rs.Count - 1 && err == null && !rpc && final;
                int status = (last ? 0 : DoneMore) | (r.Count >= 0 && (r.Cols != null || r.CurCmd != 0) ? DoneCount : 0);
                DoneTo(w, done, status, r.CurCmd, r.Count < 0 ? 0 : r.Count);
            }
            for (var e = err; e != null; e = e.Then) Error(w, 0xAA, e);
            if (rpc)
            {
                if (err == null) { w.U8(0x79); w.I32(0); }
                DoneTo(w, 0xFE, (final ? 0 : DoneMore) | (err != null ? DoneError : 0), 0, 0);
            }
            else if (err != null) DoneTo(w, 0xFD, (final ? 0 : DoneMore) | DoneError, 0, 0);
            else if (rs.Count == 0) DoneTo(w, 0xFD, final ? 0 : DoneMore, 0, 0);
        }

        void Done(int token, int status, int cmd, long count)
        {
            var w = new TokenWriter(); DoneTo(w, token, status, cmd, count); Send(w.ToArray());
        }

        static void DoneTo(TokenWriter w, int token, int status, int cmd, long count)
        {
            w.U8(token); w.U16(status); w.U16(cmd); w.U64((ulong)count);
        }

        static void EnvChange(TokenWriter w, int type, string now, string old)
        {
            var b = new TokenWriter(); b.U8(type); b.BVarChar(now); b.BVarChar(old ?? ""); w.Token(0xE3, b);
        }

        static void Info(TokenWriter w, int number, string msg) { Error(w, 0xAB, new SqlError(number, msg, 0)); }

        static void Error(TokenWriter w, int token, SqlError e)
        {
            var b = new TokenWriter();
            b.I32(e.Number); b.U8(1); b.U8(e.Class); b.UsVarChar(e.Message); b.BVarChar("MSSQLSTUB"); b.BVarChar(""); b.I32(1);
            w.Token(token, b);
        }

        static void Rowset(TokenWriter w, Result r)
        {
            var wide = new bool[r.Cols.Count];
            w.U8(0x81); w.U16(r.Cols.Count);
            for (int i = 0; i < r.Cols.Count; i++)
            {
                Column c = r.Cols[i];
                // Every column is described with user type 0 and the nullable flag set. SQL Server
                // reports each column's real nullability and flags.
                w.I32(0); w.U16(0x0001);
                switch (c.Type)
                {
                    case CT.Int: w.U8(0x26); w.U8(4); break;
                    case CT.BigInt: w.U8(0x26); w.U8(8); break;
                    case CT.Bit: w.U8(0x68); w.U8(1); break;
                    case CT.Float: w.U8(0x6D); w.U8(8); break;
                    case CT.DateTime: w.U8(0x6F); w.U8(8); break;
                    case CT.NVarChar:
                        foreach (var row in r.Rows) if (row[i] != null && ((string)row[i]).Length > 4000) wide[i] = true;
                        // Column metadata comes from the rows being sent. One value longer than
                        // 4000 characters turns the whole column into nvarchar(max), and otherwise
                        // it is nvarchar(4000). SQL Server describes the column's declared type
                        // and length.
                        w.U8(0xE7); w.U16(wide[i] ? 0xFFFF : 8000); w.Bytes(Collation); break;
                    case CT.Binary:
                        foreach (var row in r.Rows) if (row[i] != null && ((byte[])row[i]).Length > 8000) wide[i] = true;
                        // Binary columns follow the same rule: varbinary(max) if any value exceeds
                        // 8000 bytes, otherwise varbinary(8000), whatever the declared type.
                        w.U8(0xA5); w.U16(wide[i] ? 0xFFFF : 8000); break;
                }
                w.BVarChar(c.Name ?? "");
            }
            foreach (var row in r.Rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < r.Cols.Count; i++)
                {
                    object v = row[i];
                    switch (r.Cols[i].Type)
                    {
                        case CT.Int: if (v == null) w.U8(0); else { w.U8(4); w.I32((int)v); } break;
                        case CT.BigInt: if (v == null) w.U8(0); else { w.U8(8); w.U64((ulong)(long)v); } break;
                        case CT.Bit: if (v == null) w.U8(0); else { w.U8(1); w.U8((bool)v ? 1 : 0); } break;
                        case CT.Float: if (v == null) w.U8(0); else { w.U8(8); w.Bytes(BitConverter.GetBytes((double)v)); } break;
                        case CT.DateTime:
                            if (v == null) { w.U8(0); break; }
                            var dt = (DateTime)v; int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                            long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                            if (ticks >= 25920000) { days++; ticks = 0; }
                            w.U8(8); w.I32(days); w.I32((int)ticks); break;
                        default:
                            byte[] b = v == null ? null : v is string ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                            if (wide[i])
                            {
                                if (b == null) { w.U64(ulong.MaxValue); break; }
                                w.U64((ulong)b.Length);
                                if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
                                w.I32(0);
                            }
                            else if (b == null) w.U16(0xFFFF);
                            else { w.U16(b.Length); w.Bytes(b); }
                            break;
                    }
                }
            }
        }
    }
}
