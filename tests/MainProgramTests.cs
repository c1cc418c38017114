/*
 * Tests the main program's parts that need no running task. These include login checks against the
 * database, Tran_Client calls to the in-process standby at Wire.Port, and loading ServerT into a
 * grid and tree. They also include an FTP upload and download against a pyftpdlib server started
 * for the test, the local folder tree when one folder cannot be read, and the sync wizard refusing
 * to rename a task onto an existing one. The tests expect Linux, calling /usr/bin/python3, chmod
 * and libc's setfsuid. Each test first runs Stack.Sql and takes its task fixtures from
 * FileSyncTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>The main program's login, shared helpers and standby clients.</summary>
    public class MainProgramTests
    {
        public MainProgramTests() { Stack.Sql(); }

        /// <summary>
        /// The standby's port as a string, the form every Tran_Client call takes.
        /// </summary>
        static string port { get { return Wire.Port.ToString(); } }


        [Fact]
        public void Login_lets_the_right_password_in_and_refuses_a_wrong_one()
        {
            // check_login returns the user name on success and an empty string otherwise.
            Assert.Equal("admin", sytemex.Login_Form.check_login("admin", "admin"));
            Assert.Equal("", sytemex.Login_Form.check_login("admin", "wrong"));
            // A name carrying a quote and a comment marker is refused just like a wrong password.
            Assert.Equal("", sytemex.Login_Form.check_login("admin' --", "x"));
        }

        [Fact]
        public void Remote_folders_are_browsed_on_the_standby()
        {
            string d = Path.Combine(Path.GetTempPath(), "browse_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(d, "a", "deep"));
            Tran_Client c = new Tran_Client();
            // At least one entry in the drive list starts with /[type].
            Assert.Contains(c.Get_List("127.0.0.1", port, "[get_driver]").ToArray(), o => o.ToString().StartsWith("/[type]"));
            // Listing d returns only its direct subfolder a, tagged [exists_dir_o]; deep, inside
            // a, is not listed.
            Assert.Equal(new object[] { Path.Combine(d, "a") + "[exists_dir_o]" }, c.Get_List("127.0.0.1", port, "[get_path_dir]" + d).ToArray());
        }

        [Fact]
        public void Tran_client_calls_answer_and_say_no_when_nothing_listens()
        {
            Tran_Client c = new Tran_Client();
            string d = Path.Combine(Path.GetTempPath(), "tc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            File.WriteAllText(Path.Combine(d, "f.txt"), "abc");
            Assert.Equal("ok", c.Send_Test("127.0.0.1", port, "[Send_test]"));
            // The standby runs in this process, so it sees the file just written locally.
            Assert.Equal("true", c.Get_REG("127.0.0.1", port, "[File_exist_check]" + d + "/f.txt"));
            Assert.Equal("ok", c.Send_TXT_Info("127.0.0.1", port, "[set_dbs_remote_state]x[*]127.0.0.9"));
            // The send writes g.txt beside f.txt, and the next line reads it back.
            Assert.True(c.Send_dbs_file(Path.Combine(d, "f.txt"), d + "/g.txt", "127.0.0.1", port, "[file_sync_oper]noset"));
            Assert.Equal("abc", File.ReadAllText(Path.Combine(d, "g.txt")));

            // FreePort gives a port with nothing listening, so every call below fails to connect.
            string closed = Stack.FreePort().ToString();
            // Failures come back as the values no, no, false and false rather than as exceptions.
            Assert.Equal("no", c.Send_Test("127.0.0.1", closed, "[Send_test]"));
            Assert.Equal("no", c.Send_TXT_Info("127.0.0.1", closed, "[get_dbs_remote_state]x[*]y"));
            Assert.Equal("false", c.Get_REG("127.0.0.1", closed, "[Get_File_Md5]/x"));
            Assert.False(c.Send_dbs_file(Path.Combine(d, "f.txt"), "/x", "127.0.0.1", closed, "[oracle_backup]"));
            // A missing local file makes the send fail even when the standby is live.
            Assert.False(c.Send_dbs_file(Path.Combine(d, "missing.txt"), "/x", "127.0.0.1", port, "[oracle_backup]"));
        }

        [Fact]
        public void Servers_of_ServerT_fill_the_grid_and_tree()
        {
            local l = new local();
            // A random address in 127.0.3.x keeps this row apart from others, and deleting it
            // first means it appears only once.
            string ip = "127.0.3." + new Random().Next(1, 250);
            l.ENQ("delete from ServerT where serverip=@p0", ip);
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,@p1,@p2,@p3)", new Random().Next(1000, 100000), ip, "8001", "备机");
            // With AllowUserToAddRows off, Rows.Count counts only loaded rows, which the tree
            // comparison below relies on.
            DataGridView dg = new DataGridView { AllowUserToAddRows = false };
            dg.Columns.Add("a", "a"); dg.Columns.Add("b", "b"); dg.Columns.Add("c", "c");
            TreeView tv = new TreeView();
            // Fills the grid columns with address, port and role, and gives the tree's first root
            // one child per server.
            new DbHelper().Load_dg_tv1(dg, tv);
            bool found = false;
            foreach (DataGridViewRow r in dg.Rows)
                if (r.Cells[0].Value.ToString() == ip) { found = true; Assert.Equal("8001", r.Cells[1].Value); Assert.Equal("备机", r.Cells[2].Value); }
            Assert.True(found);
            Assert.Equal(dg.Rows.Count, tv.Nodes[0].Nodes.Count);
        }

        [Fact]
        public void Ftp_check_file_goes_up_and_comes_back()
        {
            string root = Path.Combine(Path.GetTempPath(), "ftp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "bak"));
            // The FTP port is a static on FtpUpDown and is set before both the server and the
            // client use it.
            FtpUpDown.ftp_port = Stack.FreePort().ToString();
            // -w allows writes, -d roots the server at root, and -u/-P set the only login.
            Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + FtpUpDown.ftp_port + " -w -d " + root + " -u u1 -P p1") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                string local_file = Path.Combine(Path.GetTempPath(), "check_" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(local_file, "0");
                FtpUpDown f = new FtpUpDown("127.0.0.1", "u1", "p1");
                bool up = false;
                // Retries up to 50 times, 100 ms apart, giving the server about five seconds to
                // start listening.
                for (int i = 0; i < 50 && !up; i++) { up = f.Upload(local_file, "\\bak", "127.0.0.1"); if (!up) Thread.Sleep(100); }
                Assert.True(up);
                string back = Path.Combine(Path.GetTempPath(), "ftpback_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(back);
                string status;
                // The remote path uses backslashes, and the file is saved under its own name in
                // the local folder ending in /.
                f.Download(back + "/", "\\bak\\" + Path.GetFileName(local_file), out status);
                Assert.Equal("下载成功", status);
                Assert.Equal("0", File.ReadAllText(Path.Combine(back, Path.GetFileName(local_file))));
                // With a wrong password, the status must be anything other than 下载成功.
                new FtpUpDown("127.0.0.1", "u1", "wrong").Download(back + "/", "\\bak\\x.txt", out status);
                Assert.NotEqual("下载成功", status);
            }
            finally { ftp.Kill(); }
        }

        /// <summary>
        /// setfsuid sets the user id the kernel checks for file access and returns the previous
        /// one, which is restored afterwards.
        /// </summary>
        [DllImport("libc")]
        static extern int setfsuid(int uid);

        [Fact]
        public void A_folder_that_cannot_be_read_leaves_its_neighbours_in_the_local_tree()
        {
            string top = Path.Combine(Path.GetTempPath(), "tree_" + Guid.NewGuid().ToString("N"));
            // Folders are made in the order b, a, c, d, each with a sub folder so that it has
            // children.
            foreach (string n in new[] { "b", "a", "c", "d" }) Directory.CreateDirectory(Path.Combine(top, n, "sub"));
            // b is left with no permissions at all.
            Process.Start("chmod", "000 " + Path.Combine(top, "b")).WaitForExit();
            TreeView tv = new TreeView();
            Local_TreeViewInFoLoad load = new Local_TreeViewInFoLoad();
            TreeNode node = FileSyncTests.Open(tv, load, top);
            // Read as an ordinary user, whom the folder's rights keep out (root may read it).
            int uid = setfsuid(65534);
            // Expansion runs under the lower id, and the previous id is restored even if it
            // throws.
            try { load.tv_BeforeExpand(node, tv); }
            finally { setfsuid(uid); }
            // All four names still appear, b included; sorting makes the check independent of the
            // order in which the tree adds them.
            Assert.Equal(new[] { "a", "b", "c", "d" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text.Trim('/', '\\')).OrderBy(t => t));
        }

        [Fact]
        public void Sync_wizard_refuses_to_rename_a_task_onto_another()
        {
            string src = Path.Combine(Path.GetTempPath(), "wiz_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(src);
            // Two tasks share one source; a is edited below, and b is the name it tries to take.
            string a = FileSyncTests.NewTask("文件同步", src + "[***]", "/tmp"), b = FileSyncTests.NewTask("文件同步", src + "[***]", "/tmp");
            string b_file = Path.Combine(Application.StartupPath, "sy_f_tmp", "tempf_" + b + ".mdb");
            // A marker in b's queue file shows whether finishing the wizard overwrote it.
            File.WriteAllText(b_file, "task b");
            // The wizard reads its source list and remote from these statics, set as its earlier
            // pages leave them.
            sytemex.File_Sync_Work_Source_Form.get_path_al = new System.Collections.ArrayList { src };
            sytemex.File_Sync_Create_Work_Remote_Form.remoteip = "127.0.0.1";
            sytemex.File_Sync_Create_Work_Remote_Form.remotepath = "/tmp";
            // edit_work_name puts the wizard into editing task a.
            DbHelper.edit_work_name = a;
            sytemex.File_Sync_Work_info_Form wizard = new sytemex.File_Sync_Work_info_Form();
            System.Collections.Generic.List<string> shown;
            try
            {
                Screens.Field<TextBox>(wizard, "txt_work").Text = b;
                Screens.Field<RichTextBox>(wizard, "txt_memo").Text = "m";
                // Answerer records each message box shown while it is in use.
                using (Screens.Answerer boxes = new Screens.Answerer())
                {
                    Screens.Click(wizard, "but_finishi_Click");
                    shown = boxes.Shown;
                }
            }
            finally { DbHelper.clear_edit_filework(); wizard.Dispose(); }
            local l = new local();
            // b still has exactly one row, a keeps its name, b's queue file keeps its marker, and
            // exactly one message box was shown.
            Assert.Equal("1", l.GetFieldValue("select count(*) as n from sql_backup_sync_t where workname=@p0", "n", b));
            Assert.Equal(a, l.GetFieldValue("select workname from sql_backup_sync_t where workname=@p0", "workname", a));
            Assert.Equal("task b", File.ReadAllText(b_file));
            Assert.Single(shown);
        }
    }
}
