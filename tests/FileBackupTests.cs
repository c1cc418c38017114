/*
 * Exercises the file backup worker end to end. Each test builds a task row, a source folder, a
 * remote folder and a per-task record table, then runs Work_File_Backup_Class.sync_work on a
 * background thread and polls the remote folder for the expected copies. A worker is stopped by
 * appending its name plus the [***] separator to the static work_brak_str, which the tests do in a
 * finally block before joining the worker with a 20-second limit. The tests cover a first full
 * copy made beside a second task, the status shown in the task list, release of a restore target
 * when the peer hangs up, and dated copies that merge back when retention drops to zero days.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A file backup task run by Work_File_Backup_Class against the standby.</summary>
    public class FileBackupTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Stack.Sql runs before each one.
        /// </summary>
        public FileBackupTests() { Stack.Sql(); }

        /// <summary>A backup task of its own folder data, with its record table.</summary>
        static string NewTask(string top, string period, out string src, out string remote)
        {
            // src is top/data and remote is the sibling top_remote, so the folder name data is
            // what appears under remote; e.g. top /tmp/bka1a2b3c4d gives /tmp/bka1a2b3c4d/data and
            // /tmp/bka1a2b3c4d_remote.
            src = Path.Combine(top, "data");
            remote = top + "_remote";
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(remote);
            // The source list puts the [***] separator after each path, the same form later passed
            // to the worker's constructor.
            string name = FileSyncTests.NewTask("文件备份", src + "[***]", remote);
            local l = new local();
            // period goes in as a parameter while xx3 and xx4 are fixed at '1' and 永久保留 for every
            // task made here.
            l.ENQ("update sql_backup_sync_t set xx3='1', backup_time=@p1, xx4='永久保留' where workname=@p0", name, period);
            // The worker records sent files in this table, and the dated-folder test reads
            // fileinfo back from it, so it must exist before sync_work starts; its name embeds the
            // task name.
            l.ENQ("create table [filetable_" + name + "](id int identity(1,1) primary key, fileinfo nvarchar(1000), sourefileinfo nvarchar(1000), oldfile nvarchar(1000), FileorDir int, m_date datetime default getdate(), f_enable nvarchar(10) default '')");
            return name;
        }

        static string Top(string tag)
        {
            // Eight hex characters of a new GUID keep repeated runs from sharing folders; this
            // only builds the path, and NewTask creates it.
            return Path.Combine(Path.GetTempPath(), tag + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        [Fact]
        public void A_first_full_copy_stays_whole_while_another_task_backs_up_by_date()
        {
            string a_src, a_remote, b_src, b_remote;
            string a = NewTask(Top("bka"), "2秒", out a_src, out a_remote);
            File.WriteAllText(Path.Combine(a_src, "a.txt"), "a");
            string b = NewTask(Top("bkb"), "1天", out b_src, out b_remote);
            // 600 files make B's first full copy long enough for A's 2秒 period to pass and A to
            // make a dated pass in the meantime.
            for (int i = 0; i < 600; i++) File.WriteAllText(Path.Combine(b_src, "f" + i + ".txt"), "b");
            Thread ta = new Thread(new sytemex.Work_File_Backup_Class(a, a_src + "[***]").sync_work) { IsBackground = true };
            Thread tb = new Thread(new sytemex.Work_File_Backup_Class(b, b_src + "[***]").sync_work) { IsBackground = true };
            // B starts first so its full copy is already under way when A begins.
            tb.Start();
            ta.Start();
            try
            {
                // B's first full copy outlasts A's first period, after which A makes a dated pass.
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(b_remote, "backupdir.log")), 90));
                // B's remote must hold all 600 files in data, and the next line checks that data
                // is its only folder, so none of A's dated output lands in B's remote.
                Assert.Equal(600, Directory.GetFiles(Path.Combine(b_remote, "data")).Length);
                Assert.Equal(new[] { "data" }, Directory.GetDirectories(b_remote).Select(Path.GetFileName));
            }
            finally { sytemex.Work_File_Backup_Class.work_brak_str += a + "[***]" + b + "[***]"; }
            // Each worker must notice the stop and return within 20 seconds.
            Assert.True(ta.Join(20000));
            Assert.True(tb.Join(20000));
        }

        [Fact]
        public void A_running_task_shows_its_status_in_the_list()
        {
            string src, remote;
            string name = NewTask(Top("bks"), "2秒", out src, out remote);
            // Shows expects the status text 任务正常运行中... in the list, and the lambda is the stop it
            // calls once it has looked.
            Assert.True(FileSyncTests.Shows(new sytemex.File_Backup_Work_Form(), name, new sytemex.Work_File_Backup_Class(name, src + "[***]").sync_work, "任务正常运行中...",
                () => sytemex.Work_File_Backup_Class.work_brak_str += name + "[***]"));
        }

        [Fact]
        public void A_restore_cut_off_releases_its_file()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the restorefile call.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Thread peer = new Thread(() =>
            {
                // The standby acknowledges the request, then drops the connection.
                TcpClient c = server.AcceptTcpClient();
                Wire.Read(c);
                Wire.Back(c);
                c.Close();
            }) { IsBackground = true };
            peer.Start();
            string file = Top("rs") + ".sytemex";
            new File_Backup_Restore_Class().restorefile("[file_backup][file_backup_restore]/x/t.sytemex", file, "127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port.ToString());
            server.Stop();
            // FileShare.None makes this open throw if restorefile still holds any handle to the
            // file, so the test fails unless the cut-off released it.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void Changed_files_land_in_a_dated_folder_and_expired_ones_merge_back()
        {
            string top = Path.Combine(Path.GetTempPath(), "bk" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string src = Path.Combine(top, "data"), remote = top + "_remote";
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(remote);
            File.WriteAllText(Path.Combine(src, "x.txt"), "x1");
            File.WriteAllText(Path.Combine(src, "y.txt"), "y1");
            File.WriteAllText(Path.Combine(src, "z.txt"), "z1");
            // Same setup as NewTask with a 2秒 period, written out inline so x, y and z already
            // exist before the task row and queue file are made.
            string name = FileSyncTests.NewTask("文件备份", src + "[***]", remote);
            local l = new local();
            l.ENQ("update sql_backup_sync_t set xx3='1', backup_time='2秒', xx4='永久保留' where workname=@p0", name);
            l.ENQ("create table [filetable_" + name + "](id int identity(1,1) primary key, fileinfo nvarchar(1000), sourefileinfo nvarchar(1000), oldfile nvarchar(1000), FileorDir int, m_date datetime default getdate(), f_enable nvarchar(10) default '')");
            Thread t = new Thread(new sytemex.Work_File_Backup_Class(name, src + "[***]").sync_work) { IsBackground = true };
            t.Start();
            try
            {
                // z.txt is the last of the three files written; its arrival in remote/data marks
                // the first full copy.
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "data", "z.txt")), 20));
                Thread.Sleep(1000);
                File.WriteAllText(Path.Combine(src, "x.txt"), "x2");
                File.Delete(Path.Combine(src, "y.txt"));
                // A dated copy is a folder beside data in remote whose name starts with data2; the
                // lambda rescans on each call because the folder appears only later.
                Func<string> dated = () => Directory.GetDirectories(remote).FirstOrDefault(d => Path.GetFileName(d).StartsWith("data2"));
                // The wait requires delback_tmp.log as well, so the asserts below run only once
                // the dated pass has written it.
                Assert.True(Stack.WaitFor(() => dated() != null && File.Exists(Path.Combine(dated(), "delback_tmp.log")), 30));
                // Worked: after x.txt becomes x2, z.txt is left alone and y.txt is deleted, the
                // dated folder holds data/x.txt with x2 and no z.txt, and y.txt appears only as a
                // name in delback_tmp.log.
                Assert.Equal("x2", File.ReadAllText(Path.Combine(dated(), "data", "x.txt")));
                Assert.False(File.Exists(Path.Combine(dated(), "data", "z.txt")));
                Assert.Contains("y.txt", File.ReadAllText(Path.Combine(dated(), "delback_tmp.log")));
                // Paths in the record table start from the source folder's own name, as
                // /data/x.txt.
                Assert.Contains("/data/x.txt", l.GetFieldValueList("select fileinfo from [filetable_" + name + "]", "fileinfo").ToArray());

                // A later period compares with the newest copy, so x.txt is not sent again.
                string folder = dated();
                File.WriteAllText(Path.Combine(src, "w.txt"), "w");
                // Any remote folder other than the first dated one that holds data/w.txt counts as
                // the later pass.
                Func<string> later = () => Directory.GetDirectories(remote).FirstOrDefault(d => d != folder && File.Exists(Path.Combine(d, "data", "w.txt")));
                Assert.True(Stack.WaitFor(() => later() != null, 30));
                Assert.False(File.Exists(Path.Combine(later(), "data", "x.txt")));

                // Kept no days: a pass of the restarted task clears the dated folders into the base copy.
                sytemex.Work_File_Backup_Class.work_brak_str += name + "[***]";
                // The worker is stopped and joined before xx4 changes, so the new setting is read
                // by the fresh worker started below.
                Assert.True(t.Join(20000));
                l.ENQ("update sql_backup_sync_t set xx4='保留0天' where workname=@p0", name);
                t = new Thread(new sytemex.Work_File_Backup_Class(name, src + "[***]").sync_work) { IsBackground = true };
                t.Start();
                // The merge is done once the first dated folder is gone; the base copy then holds
                // x2 and no y.txt, so both the change and the delete reached it.
                Assert.True(Stack.WaitFor(() => !Directory.Exists(folder), 30));
                Assert.Equal("x2", File.ReadAllText(Path.Combine(remote, "data", "x.txt")));
                Assert.False(File.Exists(Path.Combine(remote, "data", "y.txt")));
            }
            finally { sytemex.Work_File_Backup_Class.work_brak_str += name + "[***]"; }
            // t now refers to the restarted worker.
            Assert.True(t.Join(20000));
        }
    }
}
