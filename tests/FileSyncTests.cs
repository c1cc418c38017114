using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A file sync task run by Work_File_Sync_Class against the standby, as the task list starts it.</summary>
    public class FileSyncTests
    {
        public FileSyncTests() { Stack.Sql(); }


        /// <summary>The in-process standby as 127.0.0.1 in ServerT.</summary>
        public static void Standby()
        {
            local l = new local();
            if (l.GetFieldValue("select port from ServerT where serverip='127.0.0.1'", "port") == Wire.Port.ToString()) return;
            l.ENQ("delete from ServerT where serverip='127.0.0.1'");
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.1',@p1,'备机')", new Random().Next(100000, 900000), Wire.Port.ToString());
        }

        /// <summary>A task row, its standby in ServerT and its queue file, as the wizard leaves them.</summary>
        public static string NewTask(string type, string backup_dbs, string remote)
        {
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            local l = new local();
            Standby();
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,remote_tmp,work_memo,create_user) values(@p0,@p1,@p2,'127.0.0.1',@p3,'m','admin')", name, backup_dbs, type, remote);
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "sy_f_tmp"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sy_f_tmp", "tempf.mdb"), Path.Combine(Application.StartupPath, "sy_f_tmp", "tempf_" + name + ".mdb"), true);
            return name;
        }

        static string Dir(string tag)
        {
            string d = Path.Combine(Path.GetTempPath(), tag + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void Task_mirrors_its_folders_and_each_change_then_stops()
        {
            string a = Dir("srcA"), b = Dir("srcB"), remote = Dir("dst");
            Directory.CreateDirectory(Path.Combine(a, "sub"));
            File.WriteAllText(Path.Combine(a, "sub", "one.txt"), "1");
            File.WriteAllText(Path.Combine(b, "two.txt"), "2");
            string name = NewTask("文件同步", a + "[***]" + b + "[***]", remote);
            sytemex.Work_File_Sync_Class w = new sytemex.Work_File_Sync_Class(name, a + "[***]" + b + "[***]");
            Thread t = new Thread(w.sync_work) { IsBackground = true };
            t.Start();
            try
            {
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "sub", "one.txt")) && File.Exists(Path.Combine(remote, "two.txt")), 20));
                File.WriteAllText(Path.Combine(a, "new.txt"), "n");
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "new.txt")), 20));
                File.AppendAllText(Path.Combine(b, "two.txt"), "+");
                Assert.True(Stack.WaitFor(() => File.ReadAllText(Path.Combine(remote, "two.txt")) == "2+", 20));
                File.Move(Path.Combine(a, "new.txt"), Path.Combine(a, "renamed.txt"));
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "renamed.txt")) && !File.Exists(Path.Combine(remote, "new.txt")), 20));
                File.Delete(Path.Combine(a, "sub", "one.txt"));
                Directory.CreateDirectory(Path.Combine(b, "made"));
                Assert.True(Stack.WaitFor(() => !File.Exists(Path.Combine(remote, "sub", "one.txt")) && Directory.Exists(Path.Combine(remote, "made")), 20));
            }
            finally
            {
                sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
            }
            Assert.True(t.Join(20000));
        }

        [Fact]
        public void Edited_task_ticks_its_own_folders_and_not_those_above()
        {
            string top = Dir("edit"), src = Path.Combine(top, "src1");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(Path.Combine(top, "src2"));
            DbHelper.edit_work_source_path = src + "[***]";
            TreeView tv = new TreeView();
            TreeNode node = tv.Nodes.Add("127.0.0.1").Nodes.Add("本地磁盘 (/)");
            Local_TreeViewInFoLoad load = new Local_TreeViewInFoLoad();
            foreach (string part in top.Trim('/').Split('/'))
            {
                load.tv_BeforeExpand(node, tv);
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text.Trim('/') == part);
            }
            load.tv_BeforeExpand(node, tv);
            System.Collections.ArrayList ticked = new System.Collections.ArrayList();
            typeof(sytemex.File_Sync_Work_Source_Form).GetMethod("checked_paths", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { tv.Nodes, ticked });
            Assert.Equal(new object[] { src }, ticked.ToArray());
        }

        [Fact]
        public void Second_change_of_a_queued_file_is_dropped()
        {
            string a = Dir("srcQ");
            File.WriteAllText(Path.Combine(a, "f.txt"), "x");
            string name = NewTask("文件同步", a + "[***]", Dir("dstQ"));
            sytemex.Work_File_Sync_Class w = new sytemex.Work_File_Sync_Class(name, a + "[***]");
            Type type = typeof(sytemex.Work_File_Sync_Class);
            MethodInfo changed = type.GetMethod("fileWatcher1_Changed", BindingFlags.NonPublic | BindingFlags.Instance);
            FileSystemEventArgs e = new FileSystemEventArgs(WatcherChangeTypes.Changed, a, "f.txt");
            changed.Invoke(w, new object[] { null, e });
            changed.Invoke(w, new object[] { null, e });
            changed.Invoke(w, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, a, "f.txt") });
            Thread timer = new Thread(() => type.GetMethod("timer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, null)) { IsBackground = true };
            timer.Start();
            System.Collections.ArrayList reli = (System.Collections.ArrayList)type.GetField("reli", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
            Assert.True(Stack.WaitFor(() => reli.Count == 0, 10));
            sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
            Assert.True(timer.Join(5000));
            File_Backup_Data_Class q = new File_Backup_Data_Class("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + Path.Combine(Application.StartupPath, "sy_f_tmp", "tempf_" + name + ".mdb"));
            Assert.Single(q.GetFieldValueList("select id from filetable", "id"));
        }
    }
}
