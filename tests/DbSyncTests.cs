/*
 * Exercises the database sync worker in two ways. One test mirrors a database to a standby's own
 * SQL Server and brings it online on stop, and the other reports the task's status in the list
 * while the standby cannot be reached. Each test creates a GUID-named database and a
 * sql_backup_sync_t row of type 数据库同步, and stops the worker through the static work_brak_str.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace tests
{
    /// <summary>A database sync task run by Work_Sync_Class against a standby with its own SQL Server.</summary>
    public class DbSyncTests
    {
        public DbSyncTests() { Stack.Sql(); }


        /// <summary>
        /// Runs one scalar query on its own connection, and a null result becomes an empty string.
        /// </summary>
        static string Ask(string conn, string sql)
        {
            using (SqlConnection c = new SqlConnection(conn))
            {
                c.Open();
                object o = new SqlCommand(sql, c).ExecuteScalar();
                return o == null ? "" : o.ToString();
            }
        }

        [Fact]
        public void Mirror_restores_on_the_standby_and_comes_online_with_new_rows_on_stop()
        {
            int port;
            // The returned string is the standby server's connection string, used with Ask below.
            string standby = Stack.Standby("127.0.0.2", out port);
            local l = new local();
            string db = "sync" + Guid.NewGuid().ToString("N").Substring(0, 6);
            l.ENQCC("create database " + db);
            l.ENQCC("create table [" + db + "].dbo.t(id int identity(1,1), v varchar(20))");
            l.ENQCC("insert into [" + db + "].dbo.t(v) values('before')");
            string here = Path.Combine(Path.GetTempPath(), db + "_local"), there = Path.Combine(Path.GetTempPath(), db + "_remote");
            Directory.CreateDirectory(here);
            Directory.CreateDirectory(there);
            string name = "w" + db;
            l.ENQ("delete from ServerT where serverip='127.0.0.2'");
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.2',@p1,'备机')", new Random().Next(100000, 900000), port.ToString());
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp) values(@p0,@p1,'数据库同步','127.0.0.2',@p2,@p3)", name, db + "[***]", here, there);

            Thread t = new Thread(new sytemex.Work_Sync_Class(name, db + "[***]").sync_work) { IsBackground = true };
            t.Start();
            try
            {
                // The <db>z.qm file on the standby marks that the first copy has arrived.
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(there, db + "z.qm")), 30));
                // While the mirror is being applied, the standby's copy of the database cannot be
                // read.
                Assert.Throws<SqlException>(() => Ask(standby, "select count(*) from [" + db + "].dbo.t"));
                l.ENQCC("insert into [" + db + "].dbo.t(v) values('after')");
                // Gives the worker time to carry the new row across before the stop.
                Thread.Sleep(5000);
            }
            finally { sytemex.Work_Sync_Class.work_brak_str += name + "[***]"; }
            Assert.True(t.Join(30000));
            // Two rows, before and after, show that the stop brought the later change online.
            Assert.Equal("2", Ask(standby, "select count(*) from [" + db + "].dbo.t"));
            Assert.Equal("after", Ask(standby, "select top 1 v from [" + db + "].dbo.t order by id desc"));
            string ip = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
            // The standby reports the database's state as "1" for this host's address.
            Assert.Equal("1", new Tran_Client().Send_TXT_Info("127.0.0.2", port.ToString(), "[get_dbs_remote_state]" + db + "[*]" + ip));
        }

        [Fact]
        public void Status_reaches_the_task_list_on_its_own_thread()
        {
            local l = new local();
            string db = "st" + Guid.NewGuid().ToString("N").Substring(0, 6), name = "w" + db;
            l.ENQCC("create database " + db);
            string here = Path.Combine(Path.GetTempPath(), db + "_local");
            Directory.CreateDirectory(here);
            // The standby does not answer, so the task keeps reporting that in its status.
            l.ENQ("delete from ServerT where serverip='127.0.0.10'");
            // A free port that nothing listens on, so the standby never answers.
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.10',@p1,'备机')", new Random().Next(100000, 900000), Stack.FreePort().ToString());
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp) values(@p0,@p1,'数据库同步','127.0.0.10',@p2,@p2)", name, db + "[***]", here);
            // Shows takes the list form, the task, its worker, the status text to wait for and the
            // action that stops the task.
            Assert.True(FileSyncTests.Shows(new sytemex.Db_Sync_Work_Form(), name, new sytemex.Work_Sync_Class(name, db + "[***]").sync_work, "数据库镜像网络中断中...",
                () => sytemex.Work_Sync_Class.work_brak_str += name + "[***]"));
        }
    }
}
