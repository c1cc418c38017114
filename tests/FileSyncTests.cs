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
        /// <summary>
        /// Runs before every test, since xUnit makes a new instance for each one.
        /// </summary>
        public FileSyncTests() { Stack.Sql(); }


        /// <summary>The in-process standby as 127.0.0.1 in ServerT.</summary>
        public static void Standby()
        {
            local l = new local();
            // Returns early when the row already carries this run's standby port, so repeated
            // calls leave the table unchanged.
            if (l.GetFieldValue("select port from ServerT where serverip='127.0.0.1'", "port") == Wire.Port.ToString()) return;
            l.ENQ("delete from ServerT where serverip='127.0.0.1'");
            // The id is a random number from 100000 to 899999, because Next's upper bound is
            // exclusive.
            l.ENQ("insert into ServerT(id,serverip,port,role) values(@p0,'127.0.0.1',@p1,'备机')", new Random().Next(100000, 900000), Wire.Port.ToString());
        }

        /// <summary>A task row, its standby in ServerT and its queue file, as the wizard leaves them.</summary>
        public static string NewTask(string type, string backup_dbs, string remote)
        {
            // Names are t plus eight hex digits, e.g. t3f9a0c12, which keeps them distinct per
            // call and usable inside the bracketed table names built from them.
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            local l = new local();
            Standby();
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,remote_tmp,work_memo,create_user) values(@p0,@p1,@p2,'127.0.0.1',@p3,'m','admin')", name, backup_dbs, type, remote);
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "sy_f_tmp"));
            // The template from the test's base directory is copied over any earlier file of that
            // name, since overwrite is true.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sy_f_tmp", "tempf.mdb"), Path.Combine(Application.StartupPath, "sy_f_tmp", "tempf_" + name + ".mdb"), true);
            return name;
        }

        /// <summary>
        /// Runs a task on a worker with its list open; whether the list showed the status and a
        /// start time for the task before stop ended it, each change made on the list's thread.
        /// </summary>
        public static bool Shows(sytemex.Work_List_Form list, string name, ThreadStart work, string status, Action stop)
        {
            // Show creates the grid on this thread, which then serves as the list's UI thread for
            // the check below.
            list.Show();
            DataGridView dg = (DataGridView)list.Controls["dataGridView1"];
            Thread ui = Thread.CurrentThread;
            bool elsewhere = false;
            // Any cell change raised on another thread sets elsewhere, which makes Shows return
            // false.
            dg.CellValueChanged += delegate { if (Thread.CurrentThread != ui) elsewhere = true; };
            Thread t = new Thread(work) { IsBackground = true };
            t.Start();
            // Looks for a row with the task's name in column 1, the status text in column 4 and a
            // column 5 value other than 无 or empty; Pump keeps this thread's messages flowing
            // while it waits, so updates sent to the list can be applied.
            bool seen = Stack.Pump(() => dg.Rows.Cast<DataGridViewRow>().Any(r => name.Equals(r.Cells[1].Value) && status.Equals(r.Cells[4].Value) && !new[] { "无", "" }.Contains(r.Cells[5].Value)), 30);
            // stop runs whether or not the row was seen, so the worker is asked to end in both
            // cases.
            stop();
            Stack.Pump(() => !t.IsAlive, 30);
            list.Close();
            // All three must hold: the row was seen, no change came from another thread, and the
            // worker ended within the second wait.
            return seen && !elsewhere && !t.IsAlive;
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
            // Both sources mirror into the same remote root, so a/sub/one.txt becomes
            // remote/sub/one.txt and b/two.txt becomes remote/two.txt.
            string name = NewTask("文件同步", a + "[***]" + b + "[***]", remote);
            sytemex.Work_File_Sync_Class w = new sytemex.Work_File_Sync_Class(name, a + "[***]" + b + "[***]");
            Thread t = new Thread(w.sync_work) { IsBackground = true };
            t.Start();
            try
            {
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "sub", "one.txt")) && File.Exists(Path.Combine(remote, "two.txt")), 20));
                File.WriteAllText(Path.Combine(a, "new.txt"), "n");
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "new.txt")), 20));
                // A name containing an apostrophe must sync like any other.
                File.WriteAllText(Path.Combine(a, "it's.txt"), "q");
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "it's.txt")), 20));
                File.AppendAllText(Path.Combine(b, "two.txt"), "+");
                // An append must reach the remote as the whole new content, 2+.
                Assert.True(Stack.WaitFor(() => File.ReadAllText(Path.Combine(remote, "two.txt")) == "2+", 20));
                File.Move(Path.Combine(a, "new.txt"), Path.Combine(a, "renamed.txt"));
                // A rename counts as done only when the new name is present and the old one is
                // gone.
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "renamed.txt")) && !File.Exists(Path.Combine(remote, "new.txt")), 20));
                File.Delete(Path.Combine(a, "sub", "one.txt"));
                Directory.CreateDirectory(Path.Combine(b, "made"));
                // A delete in one source and a new folder in the other are checked in a single
                // wait.
                Assert.True(Stack.WaitFor(() => !File.Exists(Path.Combine(remote, "sub", "one.txt")) && Directory.Exists(Path.Combine(remote, "made")), 20));
            }
            finally
            {
                sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
            }
            Assert.True(t.Join(20000));
        }

        /// <summary>Opens the local tree down to path, as a user clicks through it; path's node, not yet expanded.</summary>
        internal static TreeNode Open(TreeView tv, Local_TreeViewInFoLoad load, string path)
        {
            // The tree starts from the two levels the app shows, the host node and its local disk
            // node; path parts are matched against child text with slashes trimmed, e.g.
            // /tmp/editab12 walks tmp and then editab12.
            TreeNode node = tv.Nodes.Add("127.0.0.1").Nodes.Add("本地磁盘 (/)");
            foreach (string part in path.Trim('/').Split('/'))
            {
                // Each node is expanded before its children are searched, because tv_BeforeExpand
                // is what loads them; First throws when a part is missing.
                load.tv_BeforeExpand(node, tv);
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text.Trim('/') == part);
            }
            return node;
        }

        [Fact]
        public void Edited_task_ticks_its_own_folders_and_not_those_above()
        {
            string top = Dir("edit"), src = Path.Combine(top, "src1");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(Path.Combine(top, "src2"));
            // Sets up an edit of an existing task whose only source is src.
            DbHelper.edit_work_source_path = src + "[***]";
            TreeView tv = new TreeView();
            Local_TreeViewInFoLoad load = new Local_TreeViewInFoLoad();
            TreeNode node = Open(tv, load, top);
            // Expanding top loads src1 and src2, with their check state taken from the edited
            // task.
            load.tv_BeforeExpand(node, tv);
            System.Collections.ArrayList ticked = new System.Collections.ArrayList();
            // checked_paths is private and static, so it is called by reflection; it walks the
            // node collection and adds each ticked path to the list.
            typeof(sytemex.File_Sync_Work_Source_Form).GetMethod("checked_paths", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { tv.Nodes, ticked });
            // Only src1 is ticked: neither top, which lies above it, nor its sibling src2.
            Assert.Equal(new object[] { src }, ticked.ToArray());
        }

        [Fact]
        public void A_running_task_shows_its_status_in_the_list()
        {
            string a = Dir("srcS");
            string name = NewTask("文件同步", a + "[***]", Dir("dstS"));
            // Sync tasks show the status text 文件任务运行中..., which differs from the backup list's.
            Assert.True(Shows(new sytemex.File_Sync_Work_Form(), name, new sytemex.Work_File_Sync_Class(name, a + "[***]").sync_work, "文件任务运行中...",
                () => sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]"));
        }

        [Fact]
        public void Events_from_several_watcher_threads_are_all_queued()
        {
            string a = Dir("srcT");
            string name = NewTask("文件同步", a + "[***]", Dir("dstT"));
            sytemex.Work_File_Sync_Class w = new sytemex.Work_File_Sync_Class(name, a + "[***]");
            Type type = typeof(sytemex.Work_File_Sync_Class);
            MethodInfo deleted = type.GetMethod("fileWatcher1_Deleted", BindingFlags.NonPublic | BindingFlags.Instance);
            // Four threads each call the delete handler 20000 times with distinct names such as
            // 2_153.txt, giving 4 × 20000 = 80000 entries.
            Thread[] watchers = Enumerable.Range(0, 4).Select(n => new Thread(() =>
            {
                for (int i = 0; i < 20000; i++) deleted.Invoke(w, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Deleted, a, n + "_" + i + ".txt") });
            })).ToArray();
            foreach (Thread t in watchers) t.Start();
            foreach (Thread t in watchers) t.Join();
            // All 80000 must be in reli, so no entry is lost when handlers run at once; nothing
            // drains reli here because the timer is not started.
            Assert.Equal(80000, Screens.Field<System.Collections.ArrayList>(w, "reli").Count);
        }

        [Fact]
        public void Second_change_of_a_queued_file_is_dropped_but_not_its_delete_or_rename()
        {
            string a = Dir("srcQ");
            File.WriteAllText(Path.Combine(a, "f.txt"), "x");
            string name = NewTask("文件同步", a + "[***]", Dir("dstQ"));
            sytemex.Work_File_Sync_Class w = new sytemex.Work_File_Sync_Class(name, a + "[***]");
            Type type = typeof(sytemex.Work_File_Sync_Class);
            MethodInfo changed = type.GetMethod("fileWatcher1_Changed", BindingFlags.NonPublic | BindingFlags.Instance);
            FileSystemEventArgs e = new FileSystemEventArgs(WatcherChangeTypes.Changed, a, "f.txt");
            // The same event object twice and then an equal new one should leave a single row for
            // f.txt.
            changed.Invoke(w, new object[] { null, e });
            changed.Invoke(w, new object[] { null, e });
            changed.Invoke(w, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, a, "f.txt") });
            // A path with the digit 4 in it: its delete and its rename are kept.
            File.WriteAllText(Path.Combine(a, "f4.txt"), "x");
            changed.Invoke(w, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, a, "f4.txt") });
            type.GetMethod("fileWatcher1_Deleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Deleted, a, "f4.txt") });
            type.GetMethod("fileWatcher1_Renamed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, new RenamedEventArgs(WatcherChangeTypes.Renamed, a, "g4.txt", "f.txt") });
            // timer is private, so it runs by reflection on its own thread; it moves queued
            // entries from reli into the queue database and returns once the task is stopped.
            Thread timer = new Thread(() => type.GetMethod("timer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, null)) { IsBackground = true };
            timer.Start();
            System.Collections.ArrayList reli = Screens.Field<System.Collections.ArrayList>(w, "reli");
            // reli is empty once the timer has taken every entry.
            Assert.True(Stack.WaitFor(() => reli.Count == 0, 20));
            sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
            Assert.True(timer.Join(5000));
            // Opens the task's own queue file, the one NewTask copied.
            File_Backup_Data_Class q = new File_Backup_Data_Class("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + Path.Combine(Application.StartupPath, "sy_f_tmp", "tempf_" + name + ".mdb"));
            // Worked: the three changes of f.txt give one row with flag 4, f4.txt's change another
            // 4, its delete 2 and the rename 3, in that id order.
            Assert.Equal(new object[] { "4", "4", "2", "3" }, q.GetFieldValueList("select flag from filetable order by id", "flag").ToArray());
        }
    }
}
