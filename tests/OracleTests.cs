/*
 * Drives Oracle backup tasks through the same static fields and save_work call that the wizard
 * pages use. It then runs Oracle_Work__Class.sync_work on a background thread and watches the
 * remote folder, the task's backtable rows and the list form. WizardPages writes ten files whose
 * text is their own name, lists them in check_db_list, and puts the repo's stubs folder first on
 * PATH; NewTask then saves the task. Each worker is stopped by appending the task name and marker
 * to Oracle_Work__Class.work_brak_str, and the thread is then joined.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>An Oracle task saved as its wizard saves it, run by Oracle_Work__Class with the RMAN stand-in.</summary>
    public class OracleTests
    {
        public OracleTests() { Stack.Sql(); }


        [Fact]
        public void Pieces_control_and_redo_files_and_the_time_span_reach_the_standby()
        {
            string top = WizardPages("127.0.0.1");
            string files = Path.Combine(top, "oradata"), local_dir = Path.Combine(top, "local"), remote = Path.Combine(top, "remote");
            string name = "o" + Guid.NewGuid().ToString("N").Substring(0, 8);
            FileSyncTests.Standby();
            sytemex.Oracle_Work_Form list = new sytemex.Oracle_Work_Form();
            // Reading Handle creates the form's window without showing it, so the form can take
            // the refresh that DoEvents runs below.
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            sytemex.Oracle_Work_Remote_Form.save_work(name, local_dir, remote, "30秒", "m", false);
            DbHelper.load_all_work_list();
            Application.DoEvents();
            // The new task is expected as the first row; column 1 holds the task name.
            Assert.Equal(name, ((DataGridView)list.Controls["dataGridView1"]).Rows[0].Cells[1].Value);
            list.Dispose();
            // save_work writes a.bat under redo_<name> in the startup folder, and the script opens
            // with a shebang line.
            Assert.StartsWith("#!", File.ReadAllText(Path.Combine(Application.StartupPath, "redo_" + name, "a.bat")));

            Thread t = new Thread(new sytemex.Oracle_Work__Class(name).sync_work) { IsBackground = true };
            t.Start();
            // The slot is built with today's short date in the test thread's culture, so the
            // worker must name its folder the same way.
            string slot = Path.Combine(remote, DateTime.Today.ToShortDateString(), "a");
            try
            {
                // The test waits up to 40 s for the last redo file and the o_end marker. Because
                // each source file holds its own name, the equality checks below show that the
                // files were copied unchanged.
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(slot, "redo03.log")) && File.Exists(Path.Combine(remote, "o_end")), 40));
                Assert.Equal("control01.ctl", File.ReadAllText(Path.Combine(slot, "control01.ctl")));
                Assert.Equal("a", File.ReadAllText(Path.Combine(remote, DateTime.Today.ToShortDateString(), "flag")));
                Assert.Equal("init.ora", File.ReadAllText(Path.Combine(files, "init.ora")));
                local l = new local();
                // The worker records a full piece with flag 1 and an incremental piece with flag 2
                // in the task's backtable.
                Assert.Contains("redofull", l.GetFieldValue("select backname from [backtable_" + name + "] where flag=1", "backname"));
                Assert.Contains("redoincr", l.GetFieldValue("select backname from [backtable_" + name + "] where flag=2", "backname"));
                Assert.NotEqual("", File.ReadAllText(Path.Combine(remote, "o_start")));
            }
            finally { sytemex.Oracle_Work__Class.work_brak_str += name + "[***]"; }
            // The stop flag is set in finally, so the thread can end even when an assertion fails;
            // the join waits up to 75 s.
            Assert.True(t.Join(75000));
        }

        /// <summary>Oracle files, chosen on the wizard's pages with the standby at ip, and the RMAN stand-in on the PATH; the task's folder.</summary>
        static string WizardPages(string ip)
        {
            string top = Path.Combine(Path.GetTempPath(), "ora" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string files = Path.Combine(top, "oradata");
            Directory.CreateDirectory(files);
            // check_db_list is static and shared by tests, so it is emptied before refilling.
            sytemex.Oracle_Work_Source_Form.check_db_list.Clear();
            foreach (string f in new[] { "init.ora", "pwd.ora", "spfile.ora", "sncf.ora", "control01.ctl", "control02.ctl", "control03.ctl", "redo01.log", "redo02.log", "redo03.log" })
            {
                // Each file's text is its own name, so a copy can be checked by its content.
                File.WriteAllText(Path.Combine(files, f), f);
                sytemex.Oracle_Work_Source_Form.check_db_list.Add(Path.Combine(files, f));
            }
            sytemex.Oracle_Work_Source_Form.db_name = "orcl";
            sytemex.Oracle_Work_Source_Form.db_psw = "secret";
            sytemex.Oracle_Work_Remote_Form.backup_type = "Oracle备份";
            sytemex.Oracle_Work_Remote_Form.remote_ip = ip;
            // PATH is colon-separated here; putting stubs first means its commands are found
            // before any others of the same name.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stack.Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            return top;
        }

        /// <summary>An Oracle task with its Oracle files as the wizard saves it, its standby at ip; its name.</summary>
        static string NewTask(string ip, out string local_dir)
        {
            string top = WizardPages(ip);
            local_dir = Path.Combine(top, "local");
            string name = "o" + Guid.NewGuid().ToString("N").Substring(0, 8);
            sytemex.Oracle_Work_Remote_Form.save_work(name, local_dir, Path.Combine(top, "remote"), "30秒", "m", false);
            return name;
        }

        [Fact]
        public void Task_stopped_from_the_list_while_the_standby_is_unreachable_ends_without_backing_up()
        {
            local l = new local();
            l.ENQ("delete from ServerT where serverip='127.0.0.9'");
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.9',@p1,'备机')", new Random().Next(100000, 900000), Stack.FreePort().ToString());
            string local_dir;
            string name = NewTask("127.0.0.9", out local_dir);
            sytemex.Oracle_Work_Form list = new sytemex.Oracle_Work_Form();
            list.Show();
            DataGridView grid = (DataGridView)list.Controls["dataGridView1"];
            Thread ui = Thread.CurrentThread;
            bool other_thread = false;
            grid.CellValueChanged += delegate { if (Thread.CurrentThread != ui) other_thread = true; };
            try
            {
                // This is a function, so each check reads the grid as it stands at that moment.
                Func<DataGridViewRow> row = () => grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells[1].Value == name);
                Assert.True(Stack.Pump(() => row() != null, 10));
                // Column 0 is set to "true" to mark this row before the start link is clicked; the
                // same is done before the close link.
                row().Cells[0].Value = "true";
                // The Answerer presses OK on any message box the handler opens, so the click does
                // not block.
                using (new Screens.Answerer()) Screens.Click(list, "link_start_LinkClicked");
                // The job's status reaches the list, written on the list's own thread.
                Assert.True(Stack.Pump(() => (string)row().Cells[4].Value == "网络中断...", 20));
                Assert.False(other_thread);
                row().Cells[0].Value = "true";
                using (new Screens.Answerer()) Screens.Click(list, "link_close_LinkClicked");
                Assert.True(Stack.Pump(() => (string)row().Cells[4].Value == "任务停止.", 10));
                // No full backup is taken after the stop, and the folder is no longer watched.
                File.WriteAllText(Path.Combine(local_dir, "redoincr_after_stop"), "x");
                Assert.False(Stack.Pump(() => Directory.GetFiles(local_dir, "redofull*").Length > 0
                    || l.GetFieldValue("select count(*) as n from [backtable_" + name + "]", "n") != "0", 5));
            }
            finally
            {
                sytemex.Oracle_Work__Class.work_brak_str += name + "[***]";
                list.Dispose();
            }
        }

        [Fact]
        public void A_backup_script_that_writes_much_output_runs_to_its_end()
        {
            FileSyncTests.Standby();
            string local_dir;
            string name = NewTask("127.0.0.1", out local_dir);
            string a = Path.Combine(Application.StartupPath, "redo_" + name, "a.bat");
            // The added lines print 100000 lines each to stdout and stderr. The worker must still
            // let the script finish, which shows as a redofull row within 30 s.
            File.WriteAllText(a, File.ReadAllText(a).Replace("#!/bin/sh\n", "#!/bin/sh\nseq 1 100000\nseq 1 100000 >&2\n"));
            Thread t = new Thread(new sytemex.Oracle_Work__Class(name).sync_work) { IsBackground = true };
            t.Start();
            try
            {
                local l = new local();
                Assert.True(Stack.WaitFor(() => l.GetFieldValue("select backname from [backtable_" + name + "] where flag=1", "backname").Contains("redofull"), 30));
            }
            finally { sytemex.Oracle_Work__Class.work_brak_str += name + "[***]"; }
            Assert.True(t.Join(75000));
        }

        [Fact]
        public void The_list_can_be_shrunk_well_below_its_designed_width()
        {
            sytemex.Oracle_Work_Form list = new sytemex.Oracle_Work_Form();
            list.Show();
            try
            {
                list.Width = 200;
                // At 200 pixels, far below the design width, every column must still keep at least
                // its MinimumWidth.
                Assert.All(((DataGridView)list.Controls["dataGridView1"]).Columns.Cast<DataGridViewColumn>(), c => Assert.True(c.Width >= c.MinimumWidth));
            }
            finally { list.Dispose(); }
        }
    }
}
