/*
 * Runs one named file-backup task that copies local source folders to a standby machine and keeps
 * them backed up. It loads the task's settings from a local database by task name, sends
 * everything once, then repeats either after a fixed wait or at a daily clock time. Passes after
 * the first send only files that are missing remotely or whose MD5 differs, into a per-root folder
 * stamped with the current time. FileSystemWatchers append the remote paths of deleted local files
 * to delback.log, and each pass splits that log per root into delback_tmp.log and sends it. Status
 * text goes to a grid row on the form's thread, and the loop ends when "<task>[***]" appears in
 * the shared work_brak_str.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Collections;
using System.Management;
using System.Security.Cryptography;


namespace sytemex
{
    public class Work_File_Backup_Class
    {
        local work_local = new local();
        /// <summary>
        /// Stop requests shared by all tasks: a task leaves its loop once "&lt;task name&gt;[***]"
        /// appears here, and sync_work removes that marker on start so an earlier request does not
        /// end a new run.
        /// </summary>
        public static string work_brak_str = "";
        /// <summary>
        /// Held around each change of work_brak_str, which several threads append to.
        /// </summary>
        public static readonly object work_brak_lock = new object();
        /// <summary>
        /// The mode of this job. "1" means a full copy into remotepath and "2" means changed files
        /// go into a dated folder.
        /// </summary>
        public string sync_source_flag = "1";
        /// <summary>
        /// Status text that change writes into the task's grid row; it is set just before each
        /// thread_sync_change call.
        /// </summary>
        string msg = "";
        string start_time = "";
        /// <summary>
        /// "1" waits backup_time between passes, "2" waits for the clock to reach
        /// start_time_backup; with any other value passes repeat with only the 2 second pause.
        /// </summary>
        string backup_time_flag = "";
        string backup_time = "";
        string start_time_backup = "";
        /// <summary>
        /// Number of days the standby keeps data, or the keep-forever text, which turns off the
        /// clean-up command.
        /// </summary>
        string clear_time = "";
        string work_start_time = "";
        /// <summary>
        /// Source root folders. Each is walked with its parent as the base, so remote paths keep
        /// the root's own folder name.
        /// </summary>
        private ArrayList files_list = new ArrayList();
        private Tran_Client tran_client = new Tran_Client();
        private File_Sync_Client_Class  file_s_client = new File_Sync_Client_Class();

        private string _workname;
        private string remoteip = "";
        private string remoteport = "";
        private string remotepath = "";
        File_Backup_Data_Class file_data;
        /// <summary>
        /// Set when anything is sent while walking the current root; zlbwork then records that
        /// pass's destination in backupdir.log.
        /// </summary>
        bool check_write_bo = false;
        ArrayList reli = new ArrayList();
        /// <summary>
        /// Filled by File_Watcher(true), one per root; disposed and emptied by File_Watcher(false).
        /// </summary>
        private ArrayList watchers = new ArrayList();

        DbHelper files_function = new DbHelper();

        /// <summary>
        /// Every setting is read by task name, with single quotes doubled inside the SQL literals.
        /// A failure is only logged, leaving later fields at their defaults.
        /// </summary>
        public Work_File_Backup_Class(String workname, string _files_str)
        {
            try
            {
                _workname = workname;
                remoteip  = work_local.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "remoteip");
                remoteport = work_local.GetFieldValue("select port from ServerT where  serverip='" + remoteip.Replace("'", "''") + "'", "port");
                remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "remote_tmp");
                files_list = files_function.get_dbs(_files_str);

                backup_time_flag = work_local.GetFieldValue("select xx3 from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "xx3");
                backup_time = work_local.GetFieldValue("select backup_time from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "backup_time");
                start_time_backup = work_local.GetFieldValue("select xx2 from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "xx2");
                clear_time = work_local.GetFieldValue("select xx4 from sql_backup_sync_t where workname='" + workname.Replace("'", "''") + "'", "xx4");
                backup_time = files_function.time_result(backup_time);
                if (clear_time == "永久保留")
                {
                    clear_time = "永久保留";
                }
                else
                {
                    // Example: "保留30天" becomes "30", which is later sent as the day count in the
                    // clean-up command.
                    clear_time = clear_time.Replace("保留", "").Replace("天", "");
                }
            }
            catch (Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
                DbHelper.add_log("文件备份", ex.Message.ToString());
            }
        }

        public void sync_work()
        {
            try
            {
                // Clears a stop request left from an earlier run before the loop starts checking
                // for one.
                lock (work_brak_lock) Work_File_Backup_Class.work_brak_str = Work_File_Backup_Class.work_brak_str.Replace(_workname + "[***]", "");
                work_start_time = System.DateTime.Now.ToString();
                msg = "文件备份任务启动中...";
                // thread_sync_change runs change on the thread of the task list that owns the grid.
                thread_sync_change();
                // The logs under StartupPath\<task> are cleared so a run starts with no pending
                // deletes and no known remote folders; remote_exist_filepath then only probes
                // folders written during this run.
                if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback.log"))
                {
                    File.Delete(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback.log");
                }
                if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log"))
                {
                    File.Delete(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log");
                }
                try
                {
                    File.Delete(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log");
                }
                catch
                { }
                msg = "开启文件变化监控器...";
                thread_sync_change();
                // Watching starts before the first pass, so files deleted during it are logged
                // too.
                File_Watcher(true, files_list);
                msg = "文件正在同步中...";
                thread_sync_change();
                // Mode "1": the first pass sends every file and folder straight under remotepath.
                sync_source_flag = "1";
               
                zlbwork();
                if (_workname != null)
                {
                    start_time = System.DateTime.Now.ToString();
                    int start_flag = 0;
                    // Each turn waits according to backup_time_flag, optionally asks the standby
                    // to clean up, then runs a mode "2" pass.
                    while (true)
                    {
                        if (Work_File_Backup_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                        {
                            msg = "任务停止.";
                            thread_sync_change();
                            File_Watcher(false, files_list);
                            break;
                        }
                        if (backup_time_flag.Trim() == "1")//备份周期
                        {
                            long wait_ms = Convert.ToInt64(backup_time);
                            // Example: backup_time 10000 gives five 2-second sleeps. A stop
                            // request breaks only this wait; the check after both wait branches
                            // then leaves the outer loop.
                            for (long i = wait_ms; i > 0; i = i - 2000)
                            {
                                if (Work_File_Backup_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                                {
                                    msg = "任务停止.";
                                    thread_sync_change();
                                    File_Watcher(false, files_list);
                                    break;
                                }
                                msg = "任务正常运行中...";
                                thread_sync_change();
                                System.Threading.Thread.Sleep(2000);
                            }
                        }

                        if (backup_time_flag.Trim() == "2")//备份
                        {
                            while (true)
                            {
                                if (Work_File_Backup_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                                {
                                    msg = "任务停止.";
                                    thread_sync_change();
                                    File_Watcher(false, files_list);
                                    break;
                                }
                                msg = "任务正常运行中...";
                                thread_sync_change();
                                // The time is compared as ShortTimeString text, so
                                // start_time_backup must use the same format. start_flag stops a
                                // second pass within the same minute: after a pass it stays 1
                                // until the text no longer matches.
                                if (System.DateTime.Now.ToShortTimeString().Trim() == start_time_backup.Trim() && start_flag == 0)
                                {
                                    start_flag = 1;
                                    break;
                                }
                                else
                                {
                                    if (System.DateTime.Now.ToShortTimeString().Trim() != start_time_backup.Trim())
                                    {
                                        start_flag = 0;
                                    }
                                    System.Threading.Thread.Sleep(2000);
                                }
                            }
                        }
                        // Catches a stop request seen inside either wait, so no pass runs after
                        // it.
                        if (Work_File_Backup_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                        {
                            File_Watcher(false, files_list);
                            break;
                        }
                        //在进行同步前发送删除文件夹的指令
                        if (clear_time!="永久保留")
                        {
                            msg = "进行备机数据清理检测...";
                            thread_sync_change();
                            // Sends remotepath and the day count in one command, split by "[***]".
                            tran_client.Send_Test(remoteip, remoteport, "[dir_clear_info]" + remotepath + "[***]" + clear_time);
                        }
                        msg = "文件正在备份中...";
                        thread_sync_change();
                        
                        // Mode "2" sends only changed or new files, into a folder named after each
                        // root plus the current time.
                        sync_source_flag = "2";//sync_source_flag = 2：开始备份，将本次修改过的文件，以日期作为文件夹传输到备机
                        zlbwork();
                        System.Threading.Thread.Sleep(2000);
                       
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception ends the task; the watchers are disposed first, so deletes are no
                // longer logged.
                File_Watcher(false, files_list);
                DbHelper.write_log(ex.Message.ToString());
                DbHelper.add_log("文件备份", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs change through DbHelper.on_form_thread for the form that owns the grid.
        /// </summary>
        private void thread_sync_change()
        {
            MethodInvoker mi = new MethodInvoker(change);
            DbHelper.on_form_thread("File_Backup_Work_Form", mi);
        }
        /// <summary>
        /// 状态改变
        /// </summary>
        private void change()
        {
            // Finds every row whose second cell equals the task name, ignoring case and spaces,
            // and sets its status and start-time cells. Any exception, such as the form not being
            // open, is ignored.
            try
            {
                DataGridView dg = (DataGridView)System.Windows.Forms.Application.OpenForms["File_Backup_Work_Form"].Controls["dataGridView1"];
                if (dg != null)
                {
                    for (int i = 0; i < dg.RowCount; i++)
                    {
                        if (dg.Rows[i].Cells[1].Value.ToString().Trim().ToLower() == _workname.Trim().ToLower())
                        {
                            dg.Rows[i].Cells[4].Value = msg;
                            dg.Rows[i].Cells[5].Value = work_start_time;
                        }
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Set by zlbwork for each root and read by zlDirSearch as the destination base in mode
        /// "2".
        /// </summary>
        string remotepath_time = "";
        private void zlbwork()//同步动作
        {
            for (int i = 0; i < files_list.Count; i++)
            {
                // Example: remotepath "D:\bak" and root "C:\data\docs" give "D:\bak\docs" directly
                // followed by the current date-time text, with colons turned into semicolons
                // because file names cannot hold them.
                remotepath_time = remotepath + files_list[i].ToString().Substring(files_list[i].ToString().LastIndexOf(Path.DirectorySeparatorChar)) + System.DateTime.Now.ToString().Replace(":", ";");
                check_write_bo = false;
                // The base passed is the root's parent, here "C:\data", so relative paths start
                // with "\docs".
                zlDirSearch(files_list[i].ToString(), files_list[i].ToString().Substring(0, files_list[i].ToString().LastIndexOf(Path.DirectorySeparatorChar)));
                if (check_write_bo)
                {
                    string remote_path_str = "";
                    if (sync_source_flag == "1")
                    {
                        remote_path_str = remotepath;
                    }
                    else
                    {
                        remote_path_str = remotepath_time;
                    }
                    // In mode "1" the entry is remotepath itself; in mode "2" it is this pass's
                    // stamped folder. The whole log is then sent to remotepath.
                    DbHelper.write_addoredit_f(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log", remote_path_str);
                    if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log"))
                    {
                        file_s_client.send_file_info(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log", remotepath + "\\backupdir.log", remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                    }
                }


                //删除文档处理
                if (File.Exists(System.Windows.Forms.Application.StartupPath +"\\"+_workname+ "\\delback.log"))
                {//如果有删除文件
                    #region
                    //循环删除文件备份内容
                    try
                    {
                        // Removes a temp log left over from an earlier root or run.
                        File.Delete(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log");
                    }
                    catch
                    { }
                    // Lines under this root's remote folder move from delback.log into
                    // delback_tmp.log. The loop reads this list, which the line removals made in
                    // the file do not change.
                    ArrayList _delbackArray = threadt.File_Del_Copy.File_Oper_Class.read_log_all(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback.log");
                    for (int j = 0; j < _delbackArray.Count; j++)
                    {
                        if (_delbackArray[j].ToString().IndexOf(remotepath + "\\" + files_list[i].ToString().Substring(  files_list[i].ToString().LastIndexOf(Path.DirectorySeparatorChar) +1)) >= 0)
                        {//如果包含此文件夹
                            DbHelper.insert_m(_delbackArray[j].ToString(), System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log");
                            threadt.File_Del_Copy.File_Oper_Class.del(_delbackArray[j].ToString(), System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback.log");
                        }
                    }

                    // The temp log exists only if at least one deleted path belonged to this root.
                    if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log"))
                    {
                        string remote_path_str = "";
                        if (sync_source_flag == "1")
                        {
                            remote_path_str = remotepath;
                        }
                        else
                        {
                            remote_path_str = remotepath_time;
                        }
                        DbHelper.write_addoredit_f(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log", remote_path_str);
                        if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log"))
                        {
                            file_s_client.send_file_info(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log", remotepath + "\\backupdir.log", remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                        }
                        // The deletion list goes into the stamped folder name even in mode "1",
                        // and the local copy is removed afterwards.
                        file_s_client.send_file_info(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log", remotepath_time + "\\delback_tmp.log", remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                        
                        try
                        {
                            File.Delete(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback_tmp.log");
                        }
                        catch
                        { }
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Walks p recursively and sends files and folders, with each remote path built from the
        /// local path minus the base path.
        /// </summary>
        private void zlDirSearch(string p, string path)
        {
            try
            {
                string file, path_file;
                string remote_filename;
                string files_md5_local = "", files_md5_remote = "";
                foreach (String f in Directory.GetFiles(p, "*.*"))
                {
                    // Example: "C:\data\docs\a.txt" with base "C:\data" gives "D:\bak\docs\a.txt"
                    // for mode "1" and the stamped folder plus "\a.txt" for mode "2".
                    file = remotepath + f.Replace(path, "").Trim();
                    path_file = remotepath_time + f.Replace(path, "").Trim();

                    if (sync_source_flag == "2")//sync_source_flag = 2：开始备份，将本次修改过的文件，以日期作为文件夹传输到备机
                    {
                        // Gets the newest remote copy's full path, or "false" when no folder
                        // listed in backupdir.log has it.
                        remote_filename = remote_exist_filepath(f.Replace(path, "").Trim(), "[File_exist_check]");
                        //查看是否需要发送
                        if (remote_filename == "false")
                        {//如果返回false，说明备机不存在此文件允许发送
                            check_write_bo = true;//发送成功
                            file_s_client.send_file_info(f.Trim(), path_file, remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                            record(path_file, 2);

                        }
                        else
                        {//如果返回文件，说明备机存在此文件
                            //检查文件md5
                            files_md5_remote = tran_client.Get_REG(remoteip.Trim(), remoteport.Trim(), "[Get_File_Md5]" + remote_filename);
                            // When the standby returns "false" instead of a hash, the file is not
                            // sent.
                            if (files_md5_remote != "false")
                            {//如果不为false，说明监控端发送了md5码，可以进行比对
                                // An unreadable local file gives an empty hash, which differs from
                                // any non-empty remote hash, so it is sent.
                                files_md5_local = Get_FileMD5(f);

                                if (files_md5_remote.Trim() != files_md5_local.Trim())
                                {//同时跟现在文件的md5码相比较，如果不相同，就进行文件发送
                                    check_write_bo = true;//发送成功
                                    file_s_client.send_file_info(f.Trim(), path_file, remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                                    record(path_file, 2);
                                }
                            }
                        }

                    }
                    else
                    {//备机发送文件
                        check_write_bo = true;//发送成功
                        file_s_client.send_file_info(f.Trim(), file, remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]noset");
                        record(file, 2);
                    }


                }
                string dir, path_d, remote_filedir;
                foreach (String d in Directory.GetDirectories(p))
                {
                    dir = remotepath + d.Replace(path, "");
                    path_d = remotepath_time + d.Replace(path, "").Trim();
                    // In mode "2" a folder is sent only when no known remote folder has it yet;
                    // mode "1" sends every folder.
                    if (sync_source_flag == "2")
                    {
                        remote_filedir = remote_exist_filepath(d.Replace(path, ""), "[Dir_exist_check]");

                        //查看是否需要发送
                        if (remote_filedir == "false")
                        {//如果返回false，说明备机不存在此路径，允许发送
                            check_write_bo = true;//发送成功
                            file_s_client.send_file_info(d.Trim(), path_d.Trim(), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]cir," + path_d.Trim());
                            record(path_d.Trim(), 1);
                        }
                    }
                    else
                    {
                        check_write_bo = true;//发送成功
                        file_s_client.send_file_info(d.Trim(), dir.Trim(), remoteip.Trim(), remoteport.Trim(), "[file_sync_oper]cir," + dir.Trim());
                        record(dir.Trim(), 1);
                    }

                    // Recursion keeps the same base, so deeper paths still keep the root folder's
                    // name.
                    zlDirSearch(d, path);
                }
            }
            catch (Exception e)
            {
                // An exception ends the rest of this folder only; the caller's loop goes on with
                // its next subfolder.
                DbHelper.add_log("文件备份", e.Message.ToString());

            }
        }


        /// <summary>
        /// 检查备机是否存在此文件,存在的话返回存在的路径，不存在返回false
        /// </summary>
        private string remote_exist_filepath(string _file, string flag)
        {
            // Stays the text "false" when backupdir.log is empty or missing, or when no probe
            // answers.
            string str = "false";

            // backupdir.log lists every remote destination written so far, oldest first. Entries are
            // probed newest first and the first hit is returned, so the newest copy answers.
            ArrayList backupdirA = DbHelper.read_all(System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\backupdir.log");//发送全路径到远程地址
            for (int i = backupdirA.Count - 1; i >= 0; i--)
            {
                string rtn = tran_client.Get_REG(remoteip.Trim(), remoteport.Trim(), flag + backupdirA[i].ToString().Trim() + _file);
                if (rtn != "false")
                {
                    str = backupdirA[i].ToString().Trim() + _file;
                    break;
                }
            }

            return str;
        }
        /// <summary>
        /// Records a copy sent to the standby in filetable_&lt;task&gt;, by its path below remotepath,
        /// for the data management screen.
        /// </summary>
        private void record(string remote_path, int file_or_dir)
        {
            try
            {
                // Example: "D:\bak\docs\a.txt" with remotepath "D:\bak" stores "\docs\a.txt".
                // FileorDir is 1 for a folder and 2 for a file; "]" in the task name is doubled
                // for the bracketed table name.
                work_local.ENQ("insert into [filetable_" + _workname.Replace("]", "]]") + "](fileinfo,FileorDir) values(@p0,@p1)", remote_path.Substring(remotepath.Length), file_or_dir);
            }
            catch (Exception e)
            {
                DbHelper.write_log(e.Message);
            }
        }

        /// <summary>
        /// 文件监控
        /// </summary>
        private void File_Watcher(Boolean true_false, ArrayList _files_list)
        {
            // false disables and disposes every watcher; true adds one new watcher per root
            // without touching any that already exist.
            if (!true_false)
            {
                foreach (System.IO.FileSystemWatcher old_fsw in watchers)
                {
                    old_fsw.EnableRaisingEvents = false;
                    old_fsw.Dispose();
                }
                watchers.Clear();
                return;
            }
            for (int i = 0; i < _files_list.Count; i++)
            {
                System.IO.FileSystemWatcher fsw = new System.IO.FileSystemWatcher();
                fsw.Path = _files_list[i].ToString().Trim();
                fsw.IncludeSubdirectories = true;
                fsw.Filter = "*.*";//过滤器
                // Only deletions are watched; changes and new files are found by the next pass.
                fsw.Deleted += new FileSystemEventHandler(fileWatcher1_Deleted); //删除事件
                fsw.EnableRaisingEvents = true_false;
                watchers.Add(fsw);
            }
        }
        /// <summary>
        /// 监控文件
        /// </summary>
        private void fileWatcher1_Deleted(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread for each deleted file or folder and appends its standby
            // path to delback.log.
            write_del_f(replacestr(e.FullPath.ToString().Trim(), files_list, remotepath), System.Windows.Forms.Application.StartupPath + "\\" + _workname + "\\delback.log");
        }
        /// <summary>
        /// Maps a local path to its standby path using the first root it contains. Example:
        /// "C:\data\docs\a.txt" with root "C:\data\docs" and remotepath "D:\bak" gives
        /// "D:\bak\docs\a.txt"; with no matching root the result is "".
        /// </summary>
        private string replacestr(string f,ArrayList al, string remotepath)
        {
            string str = "";
            for (int i = 0; i < al.Count; i++)
            {
                if (f.IndexOf(al[i].ToString()) >= 0)
                { 
                    str=f.Replace(al[i].ToString(),remotepath+"\\"+al[i].ToString().Substring(  al[i].ToString().LastIndexOf(Path.DirectorySeparatorChar) +1));
                    break; 
                }
            }

            return str;
        }
        
        /// <summary>
        /// 写删除文件的日志
        /// </summary>
        public static void write_del_f(string s, string filename)
        {
            try
            {
                StreamWriter sw = File.AppendText(filename.Trim());
                sw.WriteLine(s.Trim());
                sw.Flush();
                sw.Close();

            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the MD5 of the file's contents as 32 uppercase hex characters without dashes, or
        /// "" when the file cannot be opened or read.
        /// </summary>
        public static string Get_FileMD5(string path)
        {
            try
            {
                using (FileStream get_file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
                    byte[] hash_byte = get_md5.ComputeHash(get_file);
                    string resule = System.BitConverter.ToString(hash_byte);
                    resule = resule.Replace("-", "");
                    return resule;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}
