/*
 * Runs an operating-system backup task against the shared database. The test inserts a task row,
 * opens the task list form, and runs Work_OS_Backup_Class.sync_work on a background thread. It
 * then pumps the form's messages while polling for a dated folder and the row's status text. It
 * checks that every grid change arrives on the form's own thread and that a log row is written. It
 * also checks that appending the task name and its marker to Work_File_Sync_Class.work_brak_str
 * lets the worker end. A second test checks that Clear_Dir prunes dated folders by last-write
 * time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>An operating-system backup task run by Work_OS_Backup_Class on a machine without a C: drive.</summary>
    public class OSBackupTests
    {
        /// <summary>
        /// Stack.Sql starts the shared database only once and points local at it, so every test can
        /// insert rows.
        /// </summary>
        public OSBackupTests() { Stack.Sql(); }

        /// <summary>Under the program's date format and under one with slashes, shown in its task list.</summary>
        [Theory]
        [InlineData("")]
        [InlineData("en-US")]
        public void Run_meets_the_missing_system_drive_logs_it_shows_it_and_stops_on_its_flag(string culture)
        {
            // A random suffix gives each run its own task row and folder.
            string name = "os" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dest = Path.Combine(Path.GetTempPath(), name) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dest);
            local l = new local();
            // The task's source is C:\[***]; on a machine with no C: drive, the backup has nothing
            // to copy.
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,remote_tmp,backup_time,xx1,work_type) values(@p0,'C:\\[***]',@p1,'1天','永久保留','操作系统备份')", name, dest);
            sytemex.OS_Backup_Work_Form form = new sytemex.OS_Backup_Work_Form();
            try
            {
                form.Show();
                DataGridView grid = (DataGridView)form.Controls["dataGridView1"];
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[1].Value.ToString() == name);
                int ui = Thread.CurrentThread.ManagedThreadId, elsewhere = 0;
                // Every change to the grid must come on the thread of the form that owns it.
                grid.CellValueChanged += delegate { if (Thread.CurrentThread.ManagedThreadId != ui) elsewhere++; };
                sytemex.Work_OS_Backup_Class w = new sytemex.Work_OS_Backup_Class(name, "C:\\[***]");
                // An empty culture leaves the thread with the culture Stack.Sql set; en-US gives
                // dates with slashes.
                Thread t = new Thread(() => { if (culture != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(culture); w.sync_work(); }) { IsBackground = true };
                t.Start();
                string[] dated = new string[0];
                // Each round pumps messages so the worker's grid updates can run. The loop stops
                // after 100 rounds of 100 ms, about 10 s, or sooner once a 系统 folder exists and
                // column 4 starts with 本次.
                for (int i = 0; i < 100 && (dated.Length == 0 || !row.Cells[4].Value.ToString().StartsWith("本次")); i++) { Application.DoEvents(); Thread.Sleep(100); dated = Directory.GetDirectories(dest, "系统*"); }
                Assert.Single(dated);
                Assert.Empty(Directory.GetFileSystemEntries(dated[0]));
                Assert.Equal("本次备份完成,准备下次备份中...", row.Cells[4].Value);
                Assert.NotEqual("无", row.Cells[5].Value);
                Assert.Equal(0, elsewhere);
                Assert.NotEqual("", l.GetFieldValue("select log_text from log_table where log_type='操作系统备份' and log_text like @p0", "log_text", "%sys%"));
                // The worker reads this flag to stop. The join below keeps pumping messages,
                // because the worker may still post to the form.
                sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
                for (int i = 0; i < 100 && !t.Join(100); i++) Application.DoEvents();
                Assert.False(t.IsAlive);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void Pruning_keeps_the_newest_days_whatever_their_text()
        {
            string p = Path.Combine(Path.GetTempPath(), "prune" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (int day in new[] { 8, 9, 10 })
            {
                // The names differ only by day. As text, 系统10 sorts before 系统8 and 系统9, so keeping
                // 系统10 shows that Clear_Dir goes by last-write time.
                Directory.CreateDirectory(Path.Combine(p, "系统" + day));
                Directory.SetLastWriteTime(Path.Combine(p, "系统" + day), new DateTime(2026, 12, day, 12, 0, 0));
            }
            new sytemex.Work_OS_Backup_Class("none", "C:\\[***]").Clear_Dir(p, "1");
            Assert.Equal(new[] { "系统10" }, Directory.GetDirectories(p).Select(Path.GetFileName).ToArray());
        }
    }
}
