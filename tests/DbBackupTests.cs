/*
 * Exercises the database backup worker against a local SQL Server. It covers a full-then-log
 * backup run, the removal of old full backups from the standby, the use of a sync task's copies,
 * and the keep count when database names share a prefix. Each test builds its own database and
 * task from a GUID-based name, inserts the task's row into sql_backup_sync_t and creates its
 * backtable_<name> table with the columns the worker writes. Running tasks are stopped by
 * appending "<name>[***]" to the static work_brak_str, which is done in finally blocks so a failed
 * assertion still ends the thread.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A database backup task run by Work_dbs_Backup_Class against a standby with its own SQL Server.</summary>
    public class DbBackupTests
    {
        /// <summary>
        /// Stack.Sql runs before each test, since xUnit builds a new instance for every test.
        /// </summary>
        public DbBackupTests() { Stack.Sql(); }


        [Fact]
        public void Full_backup_then_the_closing_log_backup_reach_the_standby_and_are_recorded()
        {
            int port;
            Stack.Standby("127.0.0.3", out port);
            local l = new local();
            string db = "bak" + Guid.NewGuid().ToString("N").Substring(0, 6), name = "w" + db;
            l.ENQCC("create database " + db);
            l.ENQCC("create table [" + db + "].dbo.t(id int identity(1,1), v varchar(20))");
            string here = Path.Combine(Path.GetTempPath(), db + "_local"), there = Path.Combine(Path.GetTempPath(), db + "_remote");
            Directory.CreateDirectory(here);
            // Earlier runs may have left a row for this address, so it is removed and only the new
            // port is on file.
            l.ENQ("delete from ServerT where serverip='127.0.0.3'");
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.3',@p1,'备机')", new Random().Next(100000, 900000), port.ToString());
            // backup_type 增量 with a 30秒 period makes the worker take log backups after its full
            // one. local_tmp and remote_tmp are the two folders checked below.
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time) values(@p0,@p1,'数据库备份','127.0.0.3',@p2,@p3,'增量','30秒')", name, db + "[***]", here, there);
            l.ENQ("create table [backtable_" + name + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
            // The task starts once the standby has the databases' state, as a sync task leaves it.
            string ip = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
            Assert.Equal("ok", new Tran_Client().Send_TXT_Info("127.0.0.3", port.ToString(), "[set_dbs_remote_state]" + db + "[*]" + ip));

            // The worker runs on its own thread, as start_click in a task list would run it.
            Thread t = new Thread(new sytemex.Work_dbs_Backup_Class(name, db + "[***]").sync_work) { IsBackground = true };
            t.Start();
            try
            {
                // A flag 1 row is the full backup, and its name is then used to find the file on
                // the standby.
                Assert.True(Stack.WaitFor(() => l.GetFieldValue("select backname from [backtable_" + name + "] where flag=1", "backname") != "", 30));
                string full = l.GetFieldValue("select backname from [backtable_" + name + "] where flag=1", "backname");
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(there, full)), 10));
                // f_mdf is expected to hold the database name itself.
                Assert.Equal(db, l.GetFieldValue("select f_mdf from [backtable_" + name + "] where flag=1", "f_mdf"));
                // A change made after the full backup, so the closing log backup has something to
                // cover.
                l.ENQCC("insert into [" + db + "].dbo.t(v) values('later')");
            }
            finally { sytemex.Work_dbs_Backup_Class.work_brak_str += name + "[***]"; }
            // thread_close is called on a fresh instance with the same name and database list. It
            // must take the closing log backup itself, as the flag 2 row and the file asserted
            // next show.
            new sytemex.Work_dbs_Backup_Class(name, db + "[***]").thread_close();
            string log = l.GetFieldValue("select backname from [backtable_" + name + "] where flag=2", "backname");
            Assert.StartsWith(db + "log", log);
            Assert.True(File.Exists(Path.Combine(there, log)));
            // The task sees the stop once its current wait of one period is over.
            Assert.True(t.Join(75000));
        }
    
        /// <summary>The stamp a backup taken k minutes from now is named by, as the job writes it.</summary>
        static string Stamp(int k) { return DateTime.Now.AddMinutes(k).ToString().Replace("-", "").Replace(":", "").Replace(" ", ""); }

        [Fact]
        public void Full_backups_beyond_the_keep_count_are_removed_from_the_standby()
        {
            // Uses the shared in-process standby on Wire.Port, which the transfers below are sent
            // to.
            FileSyncTests.Standby();
            local l = new local();
            string db = "keep" + Guid.NewGuid().ToString("N").Substring(0, 6), name = "w" + db;
            string here = Path.Combine(Path.GetTempPath(), db + "_local"), there = Path.Combine(Path.GetTempPath(), db + "_remote");
            Directory.CreateDirectory(here);
            // xx1='2' is the keep count: two full backups per database stay on the standby.
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time,xx1) values(@p0,@p1,'数据库备份','127.0.0.1',@p2,@p3,'全备','1小时','2')", name, db + "[***]", here, there);
            l.ENQ("create table [backtable_" + name + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
            // Stamps one minute apart give three distinct names in time order. The shape of a
            // stamp follows the current culture's DateTime.ToString.
            string[] fulls = { db + Stamp(0) + ".qm", db + Stamp(1) + ".qm", db + Stamp(2) + ".qm" };
            foreach (string f in fulls)
            {
                // Send_dbs_file sends a local file, so each one is written here first.
                File.WriteAllText(Path.Combine(here, f), f);
                Assert.True(new Tran_Client().Send_dbs_file(Path.Combine(here, f), there + "\\" + f, "127.0.0.1", Wire.Port.ToString(), "[get_full_mssql_backup_db]"));
                // Only backname and flag are recorded, and the clearing has to work from these
                // rows.
                l.ENQ("insert into [backtable_" + name + "](backname,flag) values(@p0,1)", f);
            }
            // Three fulls with a keep count of two gives 3 - 2 = 1, so only the oldest, fulls[0],
            // goes.
            new sytemex.Work_dbs_Backup_Class(name, db + "[***]").auto_clear_data();
            Assert.False(File.Exists(Path.Combine(there, fulls[0])));
            Assert.True(File.Exists(Path.Combine(there, fulls[1])));
            Assert.True(File.Exists(Path.Combine(there, fulls[2])));
        }

        [Fact]
        public void Sync_copies_taken_on_later_passes_keep_their_own_names_and_the_status_reaches_the_list()
        {
            FileSyncTests.Standby();
            local l = new local();
            string db = "cp" + Guid.NewGuid().ToString("N").Substring(0, 6), name = "w" + db;
            l.ENQCC("create database " + db);
            string here = Path.Combine(Path.GetTempPath(), db + "_local"), there = Path.Combine(Path.GetTempPath(), db + "_remote"), sync = Path.Combine(Path.GetTempPath(), db + "_sync");
            Directory.CreateDirectory(here);
            Directory.CreateDirectory(sync);
            // A sync task of the same database is running and leaves its copies in its folder.
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,local_tmp) values(@p0,@p1,'数据库同步',@p2)", "s" + db, db + "[***]", sync);
            // Both tasks list db in backup_dbs, and the sync task's local_tmp is where its copies
            // lie.
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time) values(@p0,@p1,'数据库备份','127.0.0.1',@p2,@p3,'增量','30秒')", name, db + "[***]", here, there);
            l.ENQ("create table [backtable_" + name + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
            string ip = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
            // As in the first test, the standby must know the database's state before the worker
            // starts.
            Assert.Equal("ok", new Tran_Client().Send_TXT_Info("127.0.0.1", Wire.Port.ToString(), "[set_dbs_remote_state]" + db + "[*]" + ip));
            // The sync task's first copy, named <db>.qm.
            l.ENQCC("backup database " + db + " to disk='" + Path.Combine(sync, db + ".qm") + "'");
            // run_sync_data_list is static, so db is removed again in finally and other tests do
            // not see it as synced.
            DbHelper.run_sync_data_list.Add(db);
            sytemex.Db_Backup_Work_Form list = new sytemex.Db_Backup_Work_Form();
            list.Show();
            // The grid is found by the Name set in Work_List_Form.
            DataGridView grid = (DataGridView)list.Controls["dataGridView1"];
            Thread ui = Thread.CurrentThread;
            bool other_thread = false;
            string status = "";
            // Notes whether any cell change happens off the test thread, and collects each status
            // written to column 4 of this task's row.
            grid.CellValueChanged += (s, e) =>
            {
                if (Thread.CurrentThread != ui) other_thread = true;
                if (e.ColumnIndex == 4 && (string)grid.Rows[e.RowIndex].Cells[1].Value == name) status += grid.Rows[e.RowIndex].Cells[4].Value + ";";
            };
            Thread t = new Thread(new sytemex.Work_dbs_Backup_Class(name, db + "[***]").sync_work) { IsBackground = true };
            t.Start();
            try
            {
                // Counts the rows with one flag, returned as text.
                Func<string, string> count = flag => l.GetFieldValue("select count(*) as n from [backtable_" + name + "] where flag=" + flag, "n");
                // The first pass of log backups is over before the sync task leaves its next copy.
                Assert.True(Stack.Pump(() => count("1") == "1" && count("2") != "0", 30));
                l.ENQCC("backup database " + db + " to disk='" + Path.Combine(sync, db + ".qm") + "'");
                // The second copy must be recorded as a second full row.
                Assert.True(Stack.Pump(() => count("1") == "2", 45));
                string[] copies = l.GetFieldValueList("select backname from [backtable_" + name + "] where flag=1", "backname").Cast<object>().Select(o => o.ToString()).ToArray();
                // Both copies came from the same <db>.qm file, yet each row must carry its own
                // name.
                Assert.NotEqual(copies[0], copies[1]);
                Assert.True(File.Exists(Path.Combine(there, copies[0])) && File.Exists(Path.Combine(there, copies[1])));
                Assert.Contains("数据库任务备份中...;", status);
                // The worker's status updates reach the grid only through the form's thread.
                Assert.False(other_thread);
            }
            finally
            {
                sytemex.Work_dbs_Backup_Class.work_brak_str += name + "[***]";
                // Waits for the worker to see the stop before the shared state is undone.
                Stack.Pump(() => !t.IsAlive, 45);
                DbHelper.run_sync_data_list.Remove(db);
                list.Dispose();
            }
        }

        [Fact]
        public void Clearing_a_database_leaves_the_backups_of_one_whose_name_starts_with_it()
        {
            FileSyncTests.Standby();
            local l = new local();
            // other is db's name plus "2", so a match on db's name as a prefix would also catch
            // other's files.
            string db = "pre" + Guid.NewGuid().ToString("N").Substring(0, 6), other = db + "2", name = "w" + db;
            string here = Path.Combine(Path.GetTempPath(), db + "_local"), there = Path.Combine(Path.GetTempPath(), db + "_remote");
            Directory.CreateDirectory(here);
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time,xx1) values(@p0,@p1,'数据库备份','127.0.0.1',@p2,@p3,'全备','1小时','2')", name, db + "[***]" + other + "[***]", here, there);
            l.ENQ("create table [backtable_" + name + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
            string[] fulls = new string[4];
            // fulls[0] is other's only full, and fulls[1] to fulls[3] are db's three, oldest
            // first.
            for (int k = 0; k < 4; k++) fulls[k] = (k == 0 ? other : db) + Stamp(k) + ".qm";
            foreach (string f in fulls)
            {
                File.WriteAllText(Path.Combine(here, f), f);
                Assert.True(new Tran_Client().Send_dbs_file(Path.Combine(here, f), there + "\\" + f, "127.0.0.1", Wire.Port.ToString(), "[get_full_mssql_backup_db]"));
                l.ENQ("insert into [backtable_" + name + "](backname,flag) values(@p0,1)", f);
            }
            // With a keep count of 2, db loses its oldest, fulls[1], and other keeps its single
            // full.
            new sytemex.Work_dbs_Backup_Class(name, db + "[***]" + other + "[***]").auto_clear_data();
            Assert.True(File.Exists(Path.Combine(there, fulls[0])));
            Assert.False(File.Exists(Path.Combine(there, fulls[1])));
            // fulls[2], db's middle full, is also kept and is not checked.
            Assert.True(File.Exists(Path.Combine(there, fulls[3])));
        }
    }
}
