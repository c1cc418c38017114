using System;
using System.IO;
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
            string top = Path.Combine(Path.GetTempPath(), "ora" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string files = Path.Combine(top, "oradata"), local_dir = Path.Combine(top, "local"), remote = Path.Combine(top, "remote");
            Directory.CreateDirectory(files);
            sytemex.Oracle_Work_Source_Form.check_db_list.Clear();
            foreach (string f in new[] { "init.ora", "pwd.ora", "spfile.ora", "sncf.ora", "control01.ctl", "control02.ctl", "control03.ctl", "redo01.log", "redo02.log", "redo03.log" })
            {
                File.WriteAllText(Path.Combine(files, f), f);
                sytemex.Oracle_Work_Source_Form.check_db_list.Add(Path.Combine(files, f));
            }
            sytemex.Oracle_Work_Source_Form.db_name = "orcl";
            sytemex.Oracle_Work_Source_Form.db_psw = "secret";
            sytemex.Oracle_Work_Remote_Form.backup_type = "Oracle备份";
            sytemex.Oracle_Work_Remote_Form.remote_ip = "127.0.0.1";
            string name = "o" + Guid.NewGuid().ToString("N").Substring(0, 8);
            FileSyncTests.Standby();
            sytemex.Oracle_Work_Form list = new sytemex.Oracle_Work_Form();
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            sytemex.Oracle_Work_Remote_Form.save_work(name, local_dir, remote, "30秒", "m", false);
            DbHelper.load_all_work_list();
            Application.DoEvents();
            Assert.Equal(name, ((DataGridView)list.Controls["dataGridView1"]).Rows[0].Cells[1].Value);
            list.Dispose();
            Assert.StartsWith("#!", File.ReadAllText(Path.Combine(Application.StartupPath, "redo_" + name, "a.bat")));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stack.Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));

            Thread t = new Thread(new sytemex.Oracle_Work__Class(name).sync_work) { IsBackground = true };
            t.Start();
            string slot = Path.Combine(remote, DateTime.Today.ToShortDateString(), "a");
            try
            {
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(slot, "redo03.log")) && File.Exists(Path.Combine(remote, "o_end")), 40));
                Assert.Equal("control01.ctl", File.ReadAllText(Path.Combine(slot, "control01.ctl")));
                Assert.Equal("a", File.ReadAllText(Path.Combine(remote, DateTime.Today.ToShortDateString(), "flag")));
                Assert.Equal("init.ora", File.ReadAllText(Path.Combine(files, "init.ora")));
                local l = new local();
                Assert.Contains("redofull", l.GetFieldValue("select backname from [backtable_" + name + "] where flag=1", "backname"));
                Assert.Contains("redoincr", l.GetFieldValue("select backname from [backtable_" + name + "] where flag=2", "backname"));
                Assert.NotEqual("", File.ReadAllText(Path.Combine(remote, "o_start")));
            }
            finally { sytemex.Oracle_Work__Class.work_brak_str += name + "[***]"; }
            Assert.True(t.Join(75000));
        }
    }
}
