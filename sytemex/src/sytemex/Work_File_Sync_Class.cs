/*
 * Keeps a remote copy of one task's local folders up to date. The constructor reads the remote
 * address, port, target folder and watched roots from the local database and opens a per-task
 * Access file that serves as an event queue. sync_work clears the task's stop marker, empties
 * filetable, starts one FileSystemWatcher per root, sends every existing file and directory once,
 * then starts the timer thread. Watcher callbacks queue insert statements in reli, timer writes
 * them into filetable, and the sync_work loop sends each row in id order and deletes it. Both
 * loops end when "<workname>[***]" appears in the shared work_brak_str, and status changes reach
 * the task grid through thread_sync_change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Management;

namespace sytemex
{
    public class Work_File_Sync_Class
    {
        /// <summary>
        /// Reads the task's remote settings from the program's local database in the constructor.
        /// </summary>
        local work_local = new local();

        /// <summary>
        /// Per-task Access database whose filetable holds pending change events; timer writes to it
        /// and sync_work reads and deletes from it.
        /// </summary>
        File_Backup_Data_Class file_data;

        Tran_Client tran_client = new Tran_Client();
        /// <summary>
        /// Sends every file, directory, delete and rename message to the remote side; each call
        /// takes the local path, the remote name, the address, the port and an operation tag.
        /// </summary>
        File_Sync_Client_Class file_s_client = new File_Sync_Client_Class();

        /// <summary>
        /// Task name, used in the SQL lookups, the Access file name, the stop marker and the grid
        /// row match in change.
        /// </summary>
        private string _workname; 
        /// <summary>
        /// Status text that change copies into the grid; it is set just before each
        /// thread_sync_change call.
        /// </summary>
        private string msg = "";
        private string start_time = "";

        /// <summary>
        /// Shared by every task instance; a task is told to stop when its own
        /// "&lt;workname&gt;[***]" is appended, and both loops of that task poll for it.
        /// </summary>
        public static string work_brak_str = "";//单元作业中断字符串
        /// <summary>Held around every read-modify-write of work_brak_str.</summary>
        public static readonly object work_brak_lock = new object();

        /// <summary>
        /// Root folders being synced; DirSearch strips them to build remote names, and each one
        /// gets its own watcher.
        /// </summary>
        private ArrayList files_list=new ArrayList();                       //当前要处理的目录

        /// <summary>
        /// Watchers created by File_Watcher(true); kept so that File_Watcher(false) can disable and
        /// dispose all of them.
        /// </summary>
        private List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        public Work_File_Sync_Class(string workname, string _files_str)
        {
            try
            {
                // Any exception in these steps is only logged, so fields set after the failing
                // step keep their defaults and sync_work then runs with them.
                _workname = workname; //创建一个任务名
                // Doubling single quotes keeps a name such as O'Neil inside the SQL literal.
                string sql_workname = (workname ?? "").Replace("'", "''");
                // Three lookups: the task row gives the remote IP, the server row for that IP
                // gives the port, and the task row gives the remote target folder.
                remoteip = work_local.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_workname + "'", "remoteip");
                remoteport = work_local.GetFieldValue("select port from ServerT where  serverip='" + remoteip + "'", "port");
                remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_workname + "'", "remote_tmp");

                DbHelper c = new DbHelper();
                // get_dbs turns the passed string into the list of roots.
                files_list = c.get_dbs(_files_str);

                // Each task gets its own file, sy_f_tmp\tempf_<workname>.mdb under the startup
                // folder, opened through the Jet OLE DB provider.
                file_data = new File_Backup_Data_Class("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + Application.StartupPath + "\\sy_f_tmp\\tempf_" + _workname + ".mdb");

            }
            catch (Exception er)
            {
                DbHelper.write_log( er.Message.ToString());
            }
        }

        public void sync_work()
        {

            try
            {
                // Removes a stop marker left by an earlier run; without this, both loops would
                // exit at once on restart.
                lock (work_brak_lock) work_brak_str = work_brak_str.Replace(_workname + "[***]", "");
                // Events left from an earlier run are dropped, because the full send in bwork
                // covers the current state.
                file_data.ExecuteCommand("delete from filetable");
                // Watchers start before the full send, so changes made while bwork runs are queued
                // instead of lost.
                File_Watcher(true, files_list);
                msg = "文件正在同步中...";
                thread_sync_change();
                // bwork runs on this thread, so the event loop below starts only after every
                // existing entry has been sent.
                bwork();
                // timer is the only code that moves queued events from reli into filetable.
                Thread timer_thread = new Thread(new ThreadStart(timer));
                timer_thread.Start();
                if (_workname != null)
                {
                    start_time = DateTime.Now.ToString();
                    //循环取队列里的任务处理
                    while (true)
                    {
                        if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                        {                                  //如果有中断任务提示
                            msg = "任务停止.";
                            thread_sync_change();
                            File_Watcher(false, files_list);
                            break;
                        }
                        msg = "文件任务运行中...";
                        thread_sync_change();
                        // At most 50 rows per pass, oldest id first, so events are replayed in the
                        // order they arrived.
                        ArrayList id_list = file_data.GetFieldValueList("SELECT top 50 id  FROM filetable order by id ", "id");

                        for (int i = 0; i < id_list.Count; i++)
                        {
                            msg = "文件正在同步中...";
                            thread_sync_change();
                            //原文件名
                            string oldfile = file_data.GetFieldValue("select oldfile from filetable where id=" + id_list[i].ToString().Trim(), "oldfile");
                            //获取文件信息
                            string fileinfo = file_data.GetFieldValue("select fileinfo from filetable where id=" + id_list[i].ToString().Trim(), "fileinfo");
                            //=1目录；=2文件
                            string FileorDir = file_data.GetFieldValue("select FileorDir from filetable where id=" + id_list[i].ToString().Trim(), "FileorDir");
                            //=1新建；=2删除；=3改名；=4修改
                            string flag = file_data.GetFieldValue("select flag from filetable where id=" + id_list[i].ToString().Trim(), "flag");
                            //=0未操作；=1已操作
                            string operflag = file_data.GetFieldValue("select operflag from filetable where id=" + id_list[i].ToString().Trim(), "operflag");
                            // Only rows whose operflag reads 0 are acted on.
                            if (operflag.Trim() == "0")
                            {
                                //文件被占用时跳过
                                if (FileorDir.Trim() == "2")
                                {
                                    // A file that cannot be opened for reading is taken as in use;
                                    // continue leaves its row in the table, so it is retried on a
                                    // later pass.
                                    try
                                    {
                                        if (File.Exists(fileinfo.Trim()))
                                        {
                                            FileStream stream = new FileStream(fileinfo.Trim(), FileMode.Open, FileAccess.Read);
                                            long leng = stream.Length;
                                            stream.Close();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        continue;
                                    }
                                }

                                //操作
                                if (flag.Trim() == "1" || flag.Trim() == "4")
                                {//新建文件或修改文件
                                    // A create or change is sent as the file's content with the
                                    // noset tag; the row is deleted even when the file no longer
                                    // exists.
                                    if (FileorDir.Trim() == "2")
                                    {
                                        //发送到远程服务器
                                        if (File.Exists(fileinfo.Trim()))
                                        {
                                            file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                                        }
                                        file_data.ExecuteCommand("delete from filetable where id=" + id_list[i].ToString().Trim());
                                    }
                                }

                                // Deletes are sent without checking the local path, since it is
                                // already gone; the Deleted handler records every deletion with
                                // FileorDir 2, directories included.
                                if (flag.Trim() == "2" && FileorDir.Trim() == "2")
                                {//删除文件
                                    //发送到远程服务器

                                    file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]del," + file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath));

                                    file_data.ExecuteCommand("delete from filetable where id=" + id_list[i].ToString().Trim());
                                }
                                // A file rename sends a ren message with the old and new remote
                                // names, then sends the file again with noset.
                                if (flag.Trim() == "3" && FileorDir.Trim() == "2")
                                {//重命名原文件
                                    if (File.Exists(fileinfo.Trim()))
                                    {
                                        file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]ren," + file_s_client.replace_str_lt(oldfile.Trim(), files_list, remotepath) + "," + file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath));
                                    }

                                    if (File.Exists(fileinfo.Trim()))
                                    {
                                        file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                                    }



                                    file_data.ExecuteCommand("delete from filetable where id=" + id_list[i].ToString().Trim());
                                }

                                //同步目录
                                if (flag.Trim() == "1" && FileorDir.Trim() == "1")
                                {//新建目录
                                    //发送到远程服务器
                                    file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]cir," + file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath));
                                    file_data.ExecuteCommand("delete from filetable where id=" + id_list[i].ToString().Trim());
                                }

                                // A directory rename sends rir with the old and new remote names.
                                if (flag.Trim() == "3" && FileorDir.Trim() == "1")
                                {//重命名目录
                                    //发送到远程服务器
                                    file_s_client.send_file_info(fileinfo.Trim(), file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]rir," + file_s_client.replace_str_lt(oldfile.Trim(), files_list, remotepath) + "," + file_s_client.replace_str_lt(fileinfo.Trim(), files_list, remotepath));
                                    file_data.ExecuteCommand("delete from filetable where id=" + id_list[i].ToString().Trim());
                                }
                            }
                            // One row per second at most; 50 rows take about 50 seconds plus the
                            // 2-second pause between passes.
                            Thread.Sleep(1000);
                        }
                        Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception er)
            {
                // The watchers are released and the stop marker ends the timer thread.
                File_Watcher(false, files_list);
                // Appending the marker lets the timer thread see the same stop signal as a user
                // stop.
                lock (work_brak_lock) work_brak_str += _workname + "[***]";
                DbHelper.write_log(er.Message.ToString());
            }
        }
         
        /// <summary>
        /// Runs change on the thread of the task list that owns the grid.
        /// </summary>
        private void thread_sync_change()
        {
            // change reads msg and start_time when it runs, so it shows whatever values they hold
            // at that moment.
            MethodInvoker d = new MethodInvoker(change);
            DbHelper.on_form_thread("File_Sync_Work_Form", d);
        }
        //直接操作GUI
        private void change()
        {
            try
            {
                // Application.OpenForms returns null when the form is closed; the resulting
                // exception is swallowed by the empty catch, so a closed form just skips the
                // update.
                DataGridView dataGridView1 = (DataGridView)Application.OpenForms["File_Sync_Work_Form"].Controls["dataGridView1"];
                if (dataGridView1 != null)
                {
                    for (int i = 0; i < dataGridView1.RowCount; i++)
                    {
                        // Rows are matched on column 1 without regard to case; column 4 gets the
                        // status and column 5 the start time.
                        if (dataGridView1.Rows[i].Cells[1].Value.ToString().Trim().ToLower() == _workname.Trim().ToLower())
                        {
                            dataGridView1.Rows[i].Cells[4].Value = msg;
                            dataGridView1.Rows[i].Cells[5].Value = start_time;
                        }
                    }
                }

            }
            catch
            {

            }
        }
        /// <summary>
        /// Progress counters for the initial send: totalFile is the counted total, restoresum its
        /// copy used as divisor, step the number of entries sent so far.
        /// </summary>
        long totalFile;
        double restoresum = 0;
        double step = 0;
        string remoteip = "";
        string remoteport = "";
        string remotepath = "";
        /// <summary>
        /// Makes two passes over the roots: the first counts every file and directory so jsbf can
        /// show a percentage, the second sends them.
        /// </summary>
        private void bwork()
        {
            restoresum = 0;
            step = 0;
            totalFile = 0;
            for (int i = 0; i < files_list.Count; i++)
            {
                DirectoryInfo root = new DirectoryInfo(files_list[i].ToString());
                GetFile_Count(root);
            }
            restoresum = totalFile;
            for (int i = 0; i < files_list.Count; i++)
            {
                DirSearch(files_list[i].ToString(), files_list[i].ToString());
            }
        }
        /// <summary>
        /// Adds the files and subdirectories of each level, then recurses; a folder that cannot be
        /// listed stops the count for its subtree and is otherwise ignored.
        /// </summary>
        void GetFile_Count(DirectoryInfo dirInfo)
        {
            if (dirInfo == null || !dirInfo.Exists)
            {
                return;
            }
            try
            {
                totalFile = totalFile + dirInfo.GetFiles().Length;
                totalFile = totalFile + dirInfo.GetDirectories().Length;
                foreach (DirectoryInfo d in dirInfo.GetDirectories())
                {
                    GetFile_Count(d);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// p is the folder being walked and path the root it belongs to; the remote name is
        /// remotepath plus p's entry with the root removed. Example: root C:\data, file
        /// C:\data\a\b.txt and remotepath D:\bak give D:\bak\a\b.txt.
        /// </summary>
        private void DirSearch(string p, string path)
        {
            try
            {
                foreach (string f in Directory.GetFiles(p, "*.*"))
                {
                    step++;
                    jsbf();
                    string remfile = remotepath + f.Replace(path, "").Trim();
                    file_s_client.send_file_info(f.Trim(), remfile, remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                }
                // Each subdirectory is sent with cir before recursing into it, so the remote
                // folder exists before its files are sent.
                foreach (string d in Directory.GetDirectories(p))
                {
                    step++;
                    jsbf();
                    string remfile = remotepath + d.Replace(path, "");
                    file_s_client.send_file_info(d.Trim(), remfile.Trim(), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]cir," + remfile.Trim());
                    DirSearch(d, path);
                }
            }
            catch
            {
            }
        }
        //文件监控
        private void File_Watcher(bool true_false, ArrayList _files_list)
        {
            // With false, every watcher is disabled and disposed and the list is emptied.
            if (!true_false)
            {
                foreach (FileSystemWatcher w in watchers)
                {
                    w.EnableRaisingEvents = false;
                    w.Dispose();
                }
                watchers.Clear();
                return;
            }
            for (int i = 0; i < _files_list.Count; i++)
            {

                System.IO.FileSystemWatcher fileWatcher = new System.IO.FileSystemWatcher();
                // Setting Path to a folder that does not exist throws, and that exception ends
                // sync_work through its catch.
                fileWatcher.Path = _files_list[i].ToString().Trim();
                fileWatcher.IncludeSubdirectories = true;
                // 监听所有结尾为 *.* 的文件   
                fileWatcher.Filter = "*.*";
                fileWatcher.Created += new FileSystemEventHandler(fileWatcher1_Created);
                fileWatcher.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted);
                fileWatcher.Changed += new FileSystemEventHandler(fileWatcher1_Changed);
                fileWatcher.Renamed += new RenamedEventHandler(fileWatcher1_Renamed);

                fileWatcher.EnableRaisingEvents = true_false;
                watchers.Add(fileWatcher);
            }
        }
        /// <summary>
        /// Filled by the watcher callbacks and drained by timer on another thread; each access
        /// holds its lock.
        /// </summary>
        ArrayList reli = new ArrayList();
        /// <summary>
        /// FileSystemWatcher raises these callbacks on pool threads, so each one only queues SQL
        /// text under the reli lock and leaves database work to timer.
        /// </summary>
        void fileWatcher1_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            if (Directory.Exists(e.FullPath.ToString().Trim()))
            {
                // Events become SQL text here. FileorDir 1 is a directory and 2 a file; flag 1
                // create, 2 delete, 3 rename, 4 change, matching the codes read back in sync_work.
                // Single quotes in the path are doubled so it stays inside the SQL literal.
                lock (reli) reli.Add("insert into filetable(fileinfo,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',1,1)");
            }
            else
            {
                lock (reli) reli.Add("insert into filetable(fileinfo,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',2,1)");
            }
        }
        void fileWatcher1_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (reli) reli.Add("insert into filetable(fileinfo,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',2,2)");
        }
        void fileWatcher1_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // Only events on a path that is still a file are queued, so change events on
            // directories are dropped.
            if (File.Exists(e.FullPath.ToString().Trim()))
            {
                lock (reli) reli.Add("insert into filetable(fileinfo,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',2,4)");
            }
        }
        /// <summary>
        /// Renames store both the new and old full paths; whether the new path is a directory is
        /// checked at event time.
        /// </summary>
        void fileWatcher1_Renamed(object sender, RenamedEventArgs e)
        {
            if (Directory.Exists(e.FullPath.ToString().Trim()))
            {
                lock (reli) reli.Add("insert into filetable(fileinfo,oldfile,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "','" + e.OldFullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',1,3)");
            }
            else
            {
                lock (reli) reli.Add("insert into filetable(fileinfo,oldfile,FileorDir,flag)values('" + e.FullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "','" + e.OldFullPath.ToString().Trim().Replace("'", "''").Replace("\"", "") + "',2,3)");
            }
        }
        /// <summary>
        /// Runs until the task's stop marker appears. Each second it takes at most one queued
        /// statement and executes it, or drops it, while holding the reli lock, so the callbacks
        /// wait during the database call.
        /// </summary>
        void timer()
        {
            while (true)
            {
                if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                {
                    return;
                }
                lock (reli) if (reli.Count > 0)
                {
                    try
                    {
                        string sql = reli[0].ToString().Trim();
                        // A queued string is a file change-event insert when it ends with the codes
                        // 2,4. Such an insert is dropped when the newest row for the same path is
                        // already a pending file create or change, so a burst of Changed events
                        // for one file becomes one row.
                        if (sql.EndsWith("',2,4)"))
                        {
                            // Takes the text between the first and last single quote, which is the
                            // path as the handler wrote it into the insert, quotes doubled.
                            // Example: values('C:\a\b.txt',2,4) gives C:\a\b.txt.
                            string _fileinfo = sql.Substring(sql.IndexOf("'") + 1, sql.LastIndexOf("'") - sql.IndexOf("'") - 1);
                            // Finds the newest row for the path and returns its id only when that
                            // row is a file with flag 1 or 4. Example: newest rows for X are id 7
                            // flag 1, so the change insert is dropped; if the newest is a rename,
                            // flag 3, it is inserted.
                            string frid = file_data.GetFieldValue("select id  from filetable where fileinfo='" + _fileinfo + "' and FileorDir=2 and (flag=4 or flag=1 ) and id=(select top 1 id from filetable where fileinfo='" + _fileinfo + "' order by id desc)", "id").Trim();
                            // The extracted path still has its quotes doubled, so it matches the
                            // stored value when placed back in the literal.
                            if (frid.Trim() == "")
                            {
                                file_data.ExecuteCommand(reli[0].ToString());
                                reli.RemoveAt(0);
                            }
                            else
                            {
                                reli.RemoveAt(0);
                            }
                        }
                        else
                        {
                            file_data.ExecuteCommand(reli[0].ToString());
                            reli.RemoveAt(0);
                        }
                    }
                    catch
                    {
                        // A failed statement is removed anyway, so one bad entry cannot block the
                        // queue.
                        reli.RemoveAt(0);
                    }
                }
                Thread.Sleep(1000);
            }
        }
        private void jsbf()
        {
            // With nothing counted, restoresum is 0 and no percentage is shown.
            if (restoresum != 0)
            {
                // Example: 50 of 200 counted entries sent gives 25%.
                double percent = step / restoresum * 100;
                // step can go past the count when entries appear between the count and the send;
                // values of 101 and above are not shown.
                if (percent < 101)
                {
                    msg = "正在同步中..." + percent.ToString("0") + "%";
                    thread_sync_change();
                }
            }
        }
    }
}
