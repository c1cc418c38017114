using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>The class local against the SQL Server stand-in: the program's tables, master, backup and restore.</summary>
    public class SqlTests
    {
        public SqlTests() { Stack.Sql(); }

        static string NewDb(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

        [Fact]
        public void Program_tables_take_rows_and_give_them_back()
        {
            local l = new local();
            string name = NewDb("w");
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,remote_tmp,work_memo,create_user)values('" + name + "','a[***]','文件同步','127.0.0.1','/r','m','admin')");
            Assert.Equal("a[***]", l.GetFieldValue("select backup_dbs from sql_backup_sync_t where workname=@p0", "backup_dbs", name));
            Assert.NotEqual("", l.GetFieldValue("select create_time from sql_backup_sync_t where workname=@p0", "create_time", name));
            Assert.Equal("", l.GetFieldValue("select work_memo from sql_backup_sync_t where workname=@p0", "work_memo", "it's not there"));
            Assert.Equal("admin", l.GetFieldValue("select username from user_table where username=@p0 and psw=@p1", "username", "admin", "admin"));
            Assert.Single(l.GetFieldValueList("select bj_content from sys_table", "bj_content"));
        }

        [Fact]
        public void Backup_and_restore_bring_back_the_rows_of_the_backup()
        {
            local l = new local();
            string db = NewDb("d"), copy = NewDb("c");
            string bak = Path.Combine(Stack.Data, db + ".bak");
            l.ENQCC("create database " + db);
            l.ENQCC("create table [" + db + "].dbo.t(id int identity(1,1), v varchar(20))");
            l.ENQCC("insert into [" + db + "].dbo.t(v) values('first')");
            Assert.Contains(db, l.GetMasterFieldValueList("SELECT name FROM sysdatabases ORDER BY name", "name").ToArray());
            string mdf = l.GetMasterFieldValue("SELECT name FROM [" + db + "].dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name");
            string ldf = l.GetMasterFieldValue("SELECT name FROM [" + db + "].dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name");
            Assert.Equal(db, mdf);
            Assert.Equal(db + "_log", ldf);

            l.ENQCC("backup database [" + db + "] to disk='" + bak + "'");
            l.ENQCC("update [" + db + "].dbo.t set v='changed'");
            l.ENQCC("RESTORE DATABASE [" + copy + "] FROM DISK='" + bak + "' WITH MOVE '" + mdf + "' TO '" + Stack.Data + "\\" + copy + ".mdf', MOVE '" + ldf + "' TO '" + Stack.Data + "\\" + copy + "_log.ldf', NORECOVERY, REPLACE");
            Assert.True(File.Exists(Path.Combine(Stack.Data, copy + ".mdf")));
            SqlException refused = Assert.Throws<SqlException>(() => l.GetMasterFieldValue("select top 1 v from [" + copy + "].dbo.t", "v"));
            Assert.Contains("restore", refused.Message);
            l.ENQCC("RESTORE DATABASE [" + copy + "] WITH RECOVERY");
            Assert.Equal("first", l.GetMasterFieldValue("select top 1 v from [" + copy + "].dbo.t order by id", "v"));
            Assert.Equal("changed", l.GetMasterFieldValue("select top 1 v from [" + db + "].dbo.t order by id", "v"));
        }

        [Fact]
        public void Unknown_statement_is_refused()
        {
            Assert.Throws<SqlException>(() => new local().ENQ("frobnicate the tables"));
        }

        [Fact]
        public void Parameters_carry_quotes_and_dates_as_values()
        {
            local l = new local();
            string text = "o'clock [***] -- ;";
            l.ENQ("insert into log_table(log_type,log_text,m_date) values(@p0,@p1,@p2)", "t", text, new DateTime(2026, 1, 5, 3, 4, 5));
            Assert.Equal(text, l.GetFieldValue("select log_text from log_table where log_text=@p0", "log_text", text));
            Assert.Equal(text, l.GetFieldValue("select log_text from log_table where m_date>='2026-1-5 3:04:00' and m_date<'2026-1-5 3:05:00'", "log_text"));
        }
    }
}

namespace tests
{
    /// <summary>The standby's database commands, sent by the main program's Tran_Client.</summary>
    public class StandbyDatabaseTests
    {
        public StandbyDatabaseTests() { Stack.Sql(); }

        static string port { get { return Wire.Port.ToString(); } }

        static string Dir()
        {
            string d = Path.Combine(Path.GetTempPath(), "sdb_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void Mirror_is_restored_restoring_and_brought_online_with_the_senders_rows()
        {
            local l = new local();
            string src = "s" + Guid.NewGuid().ToString("N").Substring(0, 8), mirror = "m" + src;
            string here = Dir(), there = Dir();
            l.ENQCC("create database " + src);
            l.ENQCC("create table [" + src + "].dbo.t(id int identity(1,1), v varchar(20))");
            l.ENQCC("insert into [" + src + "].dbo.t(v) values('one')");
            l.ENQCC("backup database [" + src + "] to disk='" + here + "\\" + src + ".qm'");
            Tran_Client c = new Tran_Client();
            string names = src + "[]" + src + "_log";
            Assert.True(c.Send_dbs_file(here + "\\" + src + ".qm", there + "\\" + mirror + ".qm", "127.0.0.1", port, names + "[get_full_mssql_database]"));
            Assert.Throws<SqlException>(() => l.GetMasterFieldValue("select v from [" + mirror + "].dbo.t", "v"));

            l.ENQCC("insert into [" + src + "].dbo.t(v) values('two')");
            l.ENQCC("backup database [" + src + "] to disk='" + here + "\\" + src + "z.qm' with init,differential,stats=10,noformat");
            Assert.True(c.Send_dbs_file(here + "\\" + src + "z.qm", there + "\\" + mirror + "z.qm", "127.0.0.1", port, names + "[get_cre_mssql_database]"));
            Assert.Throws<SqlException>(() => l.GetMasterFieldValue("select v from [" + mirror + "].dbo.t", "v"));

            Assert.Equal("ok", c.Send_Test("127.0.0.1", port, names + "[restore_sync_db]" + there + "\\" + mirror + "z.qm"));
            Assert.Equal(new object[] { "one", "two" }, l.GetMasterFieldValueList("select v from [" + mirror + "].dbo.t order by id", "v").ToArray());
            Assert.Contains(mirror, Wire.List("[get_mssql_database]"));
            Assert.DoesNotContain("master", Wire.List("[get_mssql_database]"));
        }

        [Fact]
        public void Backup_sets_are_only_kept()
        {
            string here = Dir(), there = Dir();
            File.WriteAllText(Path.Combine(here, "a.qm"), "full");
            File.WriteAllText(Path.Combine(here, "alog1"), "log");
            Tran_Client c = new Tran_Client();
            Assert.True(c.Send_dbs_file(Path.Combine(here, "a.qm"), there + "\\a.qm", "127.0.0.1", port, "[get_full_mssql_backup_db]"));
            Assert.True(c.Send_dbs_file(Path.Combine(here, "alog1"), there + "\\alog1", "127.0.0.1", port, "[get_cre_mssql_backup_db]"));
            Assert.Equal("full", File.ReadAllText(Path.Combine(there, "a.qm")));
            Assert.Equal("log", File.ReadAllText(Path.Combine(there, "alog1")));
        }

        [Fact]
        public void Db_sync_restore_sends_the_standbys_databases_back()
        {
            local l = new local();
            string db = "r" + Guid.NewGuid().ToString("N").Substring(0, 8);
            l.ENQCC("create database " + db);
            threadt.tasklisten.tmp_path = Dir();
            using (System.Net.Sockets.TcpClient c = Wire.Open("[Db_sync_restore][_dbs]" + db + "[*][local_path]C:\\back"))
            {
                string head = Wire.Read(c);
                Assert.Equal("C:\\back" + db + ".bk[mdf]" + db + "[ldf]" + db + "_log", head);
                Wire.Back(c);
                long size = long.Parse(Wire.Read(c));
                Assert.True(size > 0);
                Wire.Back(c);
                byte[] b = new byte[size];
                int n = 0;
                while (n < size) n += c.GetStream().Read(b, n, (int)size - n);
                Wire.Back(c);
                Assert.Equal("[*end*]", Wire.Read(c));
            }
        }
    }
}
