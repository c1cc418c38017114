/*
 * Sends database commands with Tran_Client to the standby listening on Wire.Port, and checks
 * results through local's connection. One test sends a full backup and then a differential backup.
 * It checks that the mirror stays unreadable until restore_sync_db, and then that it holds both
 * rows. Another test sends backup files that the standby only stores. The third asks the standby
 * for a database back and reads the header, the size and the bytes.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>The standby's database commands, sent by the main program's Tran_Client.</summary>
    public class StandbyDatabaseTests
    {
        public StandbyDatabaseTests() { Stack.Sql(); }

        /// <summary>
        /// Tran_Client takes the port as text.
        /// </summary>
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
            // The backup is written as a .qm file in the test's own folder, named after the
            // database.
            l.ENQCC("backup database [" + src + "] to disk='" + here + "\\" + src + ".qm'");
            Tran_Client c = new Tran_Client();
            // names joins the database name and its log name with []; each command is appended
            // after it.
            string names = src + "[]" + src + "_log";
            Assert.True(c.Send_dbs_file(here + "\\" + src + ".qm", there + "\\" + mirror + ".qm", "127.0.0.1", port, names + "[get_full_mssql_database]"));
            // After the full backup alone, the mirror is not yet readable, so a query on it throws
            // SqlException.
            Assert.Throws<SqlException>(() => l.GetMasterFieldValue("select v from [" + mirror + "].dbo.t", "v"));

            l.ENQCC("insert into [" + src + "].dbo.t(v) values('two')");
            l.ENQCC("backup database [" + src + "] to disk='" + here + "\\" + src + "z.qm' with init,differential,stats=10,noformat");
            Assert.True(c.Send_dbs_file(here + "\\" + src + "z.qm", there + "\\" + mirror + "z.qm", "127.0.0.1", port, names + "[get_cre_mssql_database]"));
            Assert.Throws<SqlException>(() => l.GetMasterFieldValue("select v from [" + mirror + "].dbo.t", "v"));

            // restore_sync_db, given the differential file, brings the mirror online; "ok" is its
            // reply.
            Assert.Equal("ok", c.Send_Test("127.0.0.1", port, names + "[restore_sync_db]" + there + "\\" + mirror + "z.qm"));
            // Both rows are read in id order: one from the full backup and two from the
            // differential.
            Assert.Equal(new object[] { "one", "two" }, l.GetMasterFieldValueList("select v from [" + mirror + "].dbo.t order by id", "v").ToArray());
            Assert.Contains(mirror, Wire.List("[get_mssql_database]"));
            // The database list names the mirror but leaves out master.
            Assert.DoesNotContain("master", Wire.List("[get_mssql_database]"));
        }

        [Fact]
        public void Backup_sets_are_only_kept()
        {
            string here = Dir(), there = Dir();
            File.WriteAllText(Path.Combine(here, "a.qm"), "full");
            File.WriteAllText(Path.Combine(here, "alog1"), "log");
            Tran_Client c = new Tran_Client();
            // These two commands only store the files as sent, with no restore; the reads below
            // compare the text.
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
            // tmp_path is where the standby writes the backup it sends back.
            threadt.tasklisten.tmp_path = Dir();
            using (System.Net.Sockets.TcpClient c = Wire.Open("[Db_sync_restore][_dbs]" + db + "[*][local_path]C:\\back"))
            {
                string head = Wire.Read(c);
                // The header is the local path joined with the name plus ".bk", then [mdf] with
                // the name and [ldf] with the name plus "_log".
                Assert.Equal("C:\\back" + db + ".bk[mdf]" + db + "[ldf]" + db + "_log", head);
                Wire.Back(c);
                long size = long.Parse(Wire.Read(c));
                Assert.True(size > 0);
                Wire.Back(c);
                // Read may return fewer bytes than asked, so the loop repeats until size bytes
                // have been read.
                byte[] b = new byte[size];
                int n = 0;
                while (n < size) n += c.GetStream().Read(b, n, (int)size - n);
                Wire.Back(c);
                // After the data is acknowledged, the standby closes with [*end*].
                Assert.Equal("[*end*]", Wire.Read(c));
            }
        }
    }
}
