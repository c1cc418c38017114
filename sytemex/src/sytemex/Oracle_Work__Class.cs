/*
 * Runs one Oracle backup job. It reads the job's settings and database file paths from the local
 * database, runs batch scripts that write redo files, and sends those files to a remote server
 * through Tran_Client. sync_work is the job loop: it starts a FileSystemWatcher whose handler
 * records each new redofull or redoincr file in the job's backtable and queues its path. After
 * each script run the loop drains that queue, and incro_backup also ships the control and redo
 * files into a rotating dated folder. Status text goes into msg and reaches the owning form's grid
 * through thread_sync_change. The job stops when its name followed by "[***]" appears in the
 * static work_brak_str.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Threading;

namespace sytemex
{
    public class Oracle_Work__Class
    {

        private string _workname;
        /// <summary>
        /// The constructor, sync_work, incro_backup and the watcher handler all read and write the
        /// local database through this one instance.
        /// </summary>
        local work_local=new local();
        string msg = "";
        string start_time = "";
        string remoteip = "";
        string remoteport = "";
        string remotepath = "";
        string local_path = "";
        string sync_local_path = "";
        /// <summary>
        /// Read from the job settings by the constructor. None of the code shown here reads it
        /// afterwards.
        /// </summary>
        string backup_type = "";
        /// <summary>
        /// Wait between incremental passes, passed to Thread.Sleep as milliseconds after
        /// time_result converts it and sync_work raises small values.
        /// </summary>
        string backup_time = "";
        /// <summary>
        /// When this is "Oracle同步", each pass deletes the files already sent from the server before
        /// backing up again.
        /// </summary>
        string work_type = "";
        ArrayList dbs_list = new ArrayList();
        /// <summary>
        /// Paths of new backup files waiting to be sent. The watcher thread adds to it while the
        /// job thread reads and removes entries, hence the synchronized wrapper.
        /// </summary>
        ArrayList tran_dbsset_list = ArrayList.Synchronized(new ArrayList());
        Tran_Client tran_client = new Tran_Client();
  
        private string para_file = "";
        private string psw_file = "";
        private string spfile = "";
        private string sncf_file = "";
        private string ctl1 = "";
        private string ctl2 = "";
        private string ctl3 = "";
        private string redo1 = "";
        private string redo2 = "";
        private string redo3 = "";
        /// <summary>
        /// Stop list shared by all jobs, holding entries of the form name + "[***]". sync_work
        /// removes its own entry on start and stops once the entry reappears.
        /// </summary>
        public static string work_brak_str = "";
        /// <summary>
        /// Held around every read-modify-write of work_brak_str, so concurrent appends and
        /// removals do not overwrite each other.
        /// </summary>
        public static readonly object work_brak_lock = new object();
        /// <summary>
        /// Name of the slot folder for redo and control copies. tran_ctrl_redo moves it round a, b,
        /// c, d, so starting at "d" makes the first pass use "a".
        /// </summary>
        private string _A_B = "d";
        #region 初始化参数
        /// <summary>
        /// Loads every job setting by workname. If any lookup or the parsing throws, the error is
        /// logged and the fields not yet set keep their empty defaults.
        /// </summary>
        public Oracle_Work__Class(string workname)
        {
            try
            {
                _workname = workname;
                remoteip = work_local.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remoteip");
                // The port is looked up from ServerT by the remote address just read, so that
                // address has to be filled in first.
                remoteport = work_local.GetFieldValue("select port from ServerT where  serverip='" + sql_str(remoteip) + "'", "port");
                local_path = work_local.GetFieldValue("select local_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "local_tmp");
                remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remote_tmp");
                backup_type = work_local.GetFieldValue("select backup_type from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_type").Trim();
                backup_time = work_local.GetFieldValue("select backup_time from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_time").Trim();
                work_type = work_local.GetFieldValue("select work_type from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "work_type").Trim();

                DbHelper c = new DbHelper();
                backup_time=c.time_result(backup_time);

                // backup_dbs holds all file paths as tagged sections. The sections must come in
                // the order [参数], [密码], [spfile], [sncf], [ctl1], [ctl2], [ctl3], [redo1],
                // [redo2], [redo3], [db_psw], because each value is cut from just after its tag up
                // to the next tag.
                string oraclestr = work_local.GetFieldValue("select backup_dbs from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_dbs").Trim();
                // The added number is the tag length ("[参数]" is 4 characters, "[spfile]" 8,
                // "[ctl1]" 6, "[redo1]" 7). For "[ctl1]D:\ora\c1.ctl[***][ctl2]…", ctl1 becomes
                // "D:\ora\c1.ctl" once "[***]" is removed. A missing tag gives Substring a
                // negative index, which throws into the catch below.
                para_file = oraclestr.Substring(oraclestr.IndexOf("[参数]") + 4, oraclestr.IndexOf("[密码]") - oraclestr.IndexOf("[参数]") - 4).Replace("[***]", "").Trim();
                psw_file = oraclestr.Substring(oraclestr.IndexOf("[密码]") + 4, oraclestr.IndexOf("[spfile]") - oraclestr.IndexOf("[密码]") - 4).Replace("[***]", "").Trim();
                spfile = oraclestr.Substring(oraclestr.IndexOf("[spfile]") + 8, oraclestr.IndexOf("[sncf]") - oraclestr.IndexOf("[spfile]") - 8).Replace("[***]", "").Trim();
                sncf_file = oraclestr.Substring(oraclestr.IndexOf("[sncf]") + 6, oraclestr.IndexOf("[ctl1]") - oraclestr.IndexOf("[sncf]") - 6).Replace("[***]", "").Trim();
                ctl1 = oraclestr.Substring(oraclestr.IndexOf("[ctl1]") + 6, oraclestr.IndexOf("[ctl2]") - oraclestr.IndexOf("[ctl1]") - 6).Replace("[***]", "").Trim();
                ctl2 = oraclestr.Substring(oraclestr.IndexOf("[ctl2]") + 6, oraclestr.IndexOf("[ctl3]") - oraclestr.IndexOf("[ctl2]") - 6).Replace("[***]", "").Trim();
                ctl3 = oraclestr.Substring(oraclestr.IndexOf("[ctl3]") + 6, oraclestr.IndexOf("[redo1]") - oraclestr.IndexOf("[ctl3]") - 6).Replace("[***]", "").Trim();
                redo1 = oraclestr.Substring(oraclestr.IndexOf("[redo1]") + 7, oraclestr.IndexOf("[redo2]") - oraclestr.IndexOf("[redo1]") - 7).Replace("[***]", "").Trim();
                redo2 = oraclestr.Substring(oraclestr.IndexOf("[redo2]") + 7, oraclestr.IndexOf("[redo3]") - oraclestr.IndexOf("[redo2]") - 7).Replace("[***]", "").Trim();
                redo3 = oraclestr.Substring(oraclestr.IndexOf("[redo3]") + 7, oraclestr.IndexOf("[db_psw]") - oraclestr.IndexOf("[redo3]") - 7).Replace("[***]", "").Trim();
            }
            catch(Exception ex) {
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion

        #region SQL字符串转义
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example,
        /// O'Hara becomes O''Hara, and null becomes "".
        /// </summary>
        private static string sql_str(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        #endregion

        #region Oracle根据工作参数同步
        /// <summary>
        /// Runs the job until it is stopped. Each outer pass optionally clears the server, waits
        /// for the network, makes and sends a full backup, then sends incremental backups at
        /// backup_time intervals for up to 12 hours before starting the next pass. Every error
        /// inside the loop ends up in the outer catch, which logs it and ends the job.
        /// </summary>
        public void sync_work()
        {
            try
            {
                if (_workname != null)
                {
                    try
                    {
                        // remotepath is also used as a local staging folder, because
                        // tran_ctrl_redo copies files into it before sending them, so it is
                        // created here. A failure to create it is ignored.
                        if (!Directory.Exists(remotepath))
                        {
                            Directory.CreateDirectory(remotepath);
                        }
                    }
                    catch
                    {
                    }
                    
                    tran_dbsset_list.Clear();
                    // The job's own stop entry is removed under the lock so that an old stop
                    // request does not end the new run at once.
                    lock (work_brak_lock) work_brak_str = work_brak_str.Replace(_workname + "[***]", "");
                    start_time = DateTime.Now.ToString();
                    // The watcher must be running before a.bat runs, or the redo files that script
                    // creates would not be queued.
                    File_Watcher(true, local_path);
                    // The four parameter and password files are sent once per run, under the same
                    // path on both sides.
                    tran_client.Send_dbs_file(para_file, para_file, remoteip, remoteport, "[oracle_backup]");
                    tran_client.Send_dbs_file(psw_file, psw_file, remoteip, remoteport, "[oracle_backup]");
                    tran_client.Send_dbs_file(spfile, spfile, remoteip, remoteport, "[oracle_backup]");
                    tran_client.Send_dbs_file(sncf_file, sncf_file, remoteip, remoteport, "[oracle_backup]");
                    while (true)
                    {
                        #region 手动停止任务标志
                        if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                        {
                            msg = "任务停止.";
                            thread_sync_change();
                            File_Watcher(false, local_path);
                            break;
                        }
                        #endregion
                        #region 检测网络是否正常
                        // Asks the server to create remotepath\test. The reply is not checked, and
                        // the wait loop below is what gates on the network.
                        string cha = tran_client.Send_Test(remoteip, remoteport, "[oracle_create_dir]" + remotepath + "\\test");
                        msg = "数据库正常镜像中...";
                        thread_sync_change();
                        #endregion

                        #region  删除远程文件
                        if (work_type.Trim() == "Oracle同步")
                        {
                            File_Backup_Client_Class send_del = new File_Backup_Client_Class();
                            // Only rows up to the current highest id are handled, so rows the
                            // watcher adds during the pass are not deleted.
                            string mid = work_local.GetFieldValue("select max(id) as mid from backtable_" + _workname + "", "mid").Trim();
                            if (mid.Trim() != "")
                            {
                                // Distinct days (yyyy-mm-dd) of the stored rows. Each one is later
                                // turned into a dated remote folder to delete.
                                ArrayList plist = work_local.GetFieldValueList("select CONVERT(varchar(10), m_date, 120) AS m_date from backtable_" + _workname + " where id<="+mid+" GROUP BY CONVERT(varchar(10), m_date, 120)", "m_date");
                                ArrayList ilist= work_local.GetFieldValueList("select id from backtable_" + _workname + " where id<=" + mid , "id");
                                for (int l = 0; l < ilist.Count; l++)
                                {
                                    // Each stored backname is the full path the watcher saw. The
                                    // server is told to delete that file before the row itself is
                                    // removed.
                                    string mname = work_local.GetFieldValue("select backname from backtable_" + _workname + " where id='" + ilist[l].ToString() + "'", "backname");
                                    if (mname.Trim() != "")
                                    {
                                        send_del.send_del_file_info(remoteip, remoteport, "[file_del_info]" + mname);
                                        work_local.ENQ("delete from backtable_" + _workname + " where id='" + ilist[l].ToString() + "'");
                                    }
                                }
                                for (int i = 0; i < plist.Count; i++)
                                {
                                    DateTime d1 = new DateTime();
                                    d1 = Convert.ToDateTime(plist[i].ToString().Trim());
                                    // Deletes the remote folder named after each recorded day, in
                                    // the same short date format that tran_ctrl_redo uses for its
                                    // dated folders.
                                    send_del.send_del_file_info(remoteip, remoteport, "[file_del_info]" + remotepath + "\\" + d1.ToShortDateString());
                                }
                            }
                        }
                        #endregion

                        #region 检测网络正常状态
                        // Blocks until the server answers "ok", retrying every second, so the full
                        // backup only starts once the link is up; a stop while waiting ends the job.
                        while (true)
                        {

                            #region 手动停止任务标志
                            if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                            {
                                msg = "正在中止...";
                                thread_sync_change();
                                msg = "任务停止.";
                                thread_sync_change();
                                File_Watcher(false, local_path);
                                return;
                            }
                            #endregion

                            string cha2 = tran_client.Send_Test(remoteip, remoteport, "[Send_test]");
                            if (cha2 == "ok")
                            {
                                break;
                            }
                            else
                            {
                                msg = "网络中断...";
                                thread_sync_change();
                                Thread.Sleep(1000);
                                continue;
                            }
                        }
                        #endregion

                      

                        #region FULL备份
                        // Runs the full-backup script and blocks until it ends. The files it
                        // writes are queued by the watcher and then sent one by one, oldest first.
                        Bc(System.Windows.Forms.Application.StartupPath + "\\redo_"+_workname+"\\a.bat");
                        while (tran_dbsset_list.Count > 0)
                        {
                            tran_client.Send_dbs_file(tran_dbsset_list[0].ToString().Trim(), tran_dbsset_list[0].ToString().Trim(), remoteip, remoteport, "[oracle_backup]");
                            try
                            {
                                // The local copy is deleted after sending. If the delete fails,
                                // the entry is still dropped so the queue keeps moving.
                                File.Delete(tran_dbsset_list[0].ToString().Trim());
                            }
                            catch { }
                            tran_dbsset_list.RemoveAt(0);
                        }
                        #endregion

                        // Intervals under 30000 are raised to 60000. For example, "10000" becomes
                        // a one-minute pause, while "45000" is left as it is.
                        if (Convert.ToInt32(backup_time) < 30000)
                        {
                            backup_time = "60000";
                        }
                        //＊＊＊＊＊＊＊＊增量备份控制＊＊＊＊＊＊＊＊＊＊＊＊＊＊＊
                        #region 增量备份
                        DateTime dt1 = DateTime.Now;
                        // Incremental phase, which lasts until 12 hours have passed since dt1,
                        // taken just after the full backup. Then the outer loop makes a fresh full
                        // backup.
                        while(true){
                            DateTime dt2 = DateTime.Now;

                            TimeSpan ts = dt2.Subtract(dt1);
                            double ts1 = ts.TotalHours;
                            if(ts1>=12)
                            {
                                break;
                            }

                            #region 手动停止任务标志
                            if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                            {
                                msg = "正在中止...";
                                thread_sync_change();
                                incro_backup();
                                msg = "任务停止.";
                                thread_sync_change();
                                File_Watcher(false, local_path);
                                // This break only leaves the incremental loop. The outer loop's
                                // stop check then ends the job, and the second File_Watcher(false)
                                // call does nothing because the watcher is already null.
                                break;
                            }
                            #endregion

                            #region 检测网络是否正常
                            // Same wait as before the full backup, except that a stop here first
                            // sends one last incremental backup before returning.
                            while (true)
                            {

                                #region 手动停止任务标志
                                if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                                {
                                    msg = "正在中止...";
                                    thread_sync_change();
                                    incro_backup();
                                    msg = "任务停止.";
                                    thread_sync_change();
                                    File_Watcher(false, local_path);
                                    return;
                                }
                                #endregion
                                string cha2 = tran_client.Send_Test(remoteip, remoteport, "[Send_test]");
                                if (cha2 == "ok")
                                {
                                    break;
                                }
                                else
                                {
                                    msg = "网络中断...";
                                    thread_sync_change();
                                    Thread.Sleep(1000);
                                    continue;
                                }
                            }
                            #endregion

                            #region incr备份
                            incro_backup();

                            #region 手动停止任务标志
                            if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                            {
                                msg = "正在中止...";
                                thread_sync_change();
                                // A stop found right after a pass runs one more incremental
                                // backup, so files made during the pass are sent too.
                                incro_backup();
                                msg = "任务停止.";
                                thread_sync_change();
                                File_Watcher(false, local_path);
                                break;
                            }
                            #endregion
                    
                            #endregion
                            msg = "数据库任务备份中...";
                            thread_sync_change();
                            // With backup_time 60000, passes start at least one minute apart, plus
                            // however long each pass takes.
                            Thread.Sleep(Convert.ToInt32(backup_time));
                    }
                        #endregion
                    }
                }
            }
            catch(Exception ex)
            {

                DbHelper.write_log(ex.Message.ToString());
            }
        }

        #region 增量备份方法
        /// <summary>
        /// One incremental step: runs b.bat and sends the files it produced, ships the control and
        /// redo files, then sends the earliest and latest m_date of rows whose f_enable is not '1'
        /// as the o_start and o_end files.
        /// </summary>
        private void incro_backup()
        {
            Bc(System.Windows.Forms.Application.StartupPath + "\\redo_" + _workname + "\\b.bat");
            while (tran_dbsset_list.Count > 0)
            {
                tran_client.Send_dbs_file(tran_dbsset_list[0].ToString().Trim(), tran_dbsset_list[0].ToString().Trim(), remoteip, remoteport, "[oracle_backup]");
                try
                {
                    File.Delete(tran_dbsset_list[0].ToString().Trim());
                }
                catch { }
                tran_dbsset_list.RemoveAt(0);
            }
            tran_ctrl_redo();
            // If no rows match, an empty string is written, and the file is still sent.
            string start_date_str = work_local.GetFieldValue("select min(m_date) as m_date from backtable_" + _workname + " WHERE (f_enable <> '1')", "m_date").Trim();
            File.WriteAllText(System.Windows.Forms.Application.StartupPath + "\\o_start", start_date_str);

            tran_client.Send_dbs_file(System.Windows.Forms.Application.StartupPath + "\\o_start", remotepath + "\\o_start", remoteip, remoteport, "[oracle_backup]");
            string end_date_str = work_local.GetFieldValue("select max(m_date) as m_date from backtable_" + _workname + " WHERE (f_enable <> '1')", "m_date").Trim();
            File.WriteAllText(System.Windows.Forms.Application.StartupPath + "\\o_end", end_date_str);

            tran_client.Send_dbs_file(System.Windows.Forms.Application.StartupPath + "\\o_end", remotepath + "\\o_end", remoteip, remoteport, "[oracle_backup]");
        }
        #endregion

        #endregion

        #region 关闭线程
        /// <summary>
        /// Only shows a stopping message in the grid. The loop in sync_work ends only when the
        /// job's entry is in work_brak_str.
        /// </summary>
        public void thread_close()
        {
            try
            {
                msg = "正在中止....";
                thread_sync_change();

            }
            catch(Exception ex) { 
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion

        #region redo改名上传ABMRD
        /// <summary>
        /// Copies the three control files and three redo logs into the local remotepath folder,
        /// sends each to remotepath\&lt;today&gt;\&lt;slot&gt; on the server, and then deletes the
        /// local copies.
        /// </summary>
        private void tran_ctrl_redo()
        {

         
            if (_A_B == "d")
            {
                _A_B = "a";
            }
            else if (_A_B == "a")
            {
                _A_B = "b";
            }
            else if (_A_B == "b")
            {
                _A_B = "c";
            }
            else if (_A_B == "c")
            {
                _A_B = "d";
            }
            string datestr, dirstr;
            DateTime today = DateTime.Today;
            datestr = today.ToShortDateString();
            // Folder of ctl1, for example "D:\ORA" for "D:\ORA\CTL1.CTL". It is replaced in each
            // path, so only files in that same folder are moved to the new location.
            dirstr=ctl1.Substring(0, ctl1.LastIndexOf(Path.DirectorySeparatorChar));
            // Asks the server to create the dated slot folder before the files are sent into it.
            tran_client.Send_Test(remoteip, remoteport, "[oracle_create_dir]" + remotepath + "\\" + datestr + "\\" + _A_B + "\\test");

            // With remotepath "E:\tmp", "D:\ORA\CTL1.CTL" is lowercased to "d:\ora\ctl1.ctl", and
            // swapping the folder gives "E:\tmp\ctl1.ctl". Existing copies are overwritten.
            File.Copy(ctl1, ctl1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            File.Copy(ctl2, ctl2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            File.Copy(ctl3, ctl3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            File.Copy(redo1, redo1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            File.Copy(redo2, redo2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            File.Copy(redo3, redo3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), true);
            // Source is the staged copy. The destination on the server is, for example,
            // "E:\tmp\<today>\a\ctl1.ctl".
            tran_client.Send_dbs_file(ctl1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), ctl1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr+"\\"+_A_B), remoteip, remoteport, "[oracle_backup]");
            tran_client.Send_dbs_file(ctl2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), ctl2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr + "\\" + _A_B), remoteip, remoteport, "[oracle_backup]");
            tran_client.Send_dbs_file(ctl3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), ctl3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr + "\\" + _A_B), remoteip, remoteport, "[oracle_backup]");
            tran_client.Send_dbs_file(redo1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), redo1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr + "\\" + _A_B), remoteip, remoteport, "[oracle_backup]");
            tran_client.Send_dbs_file(redo2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), redo2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr + "\\" + _A_B), remoteip, remoteport, "[oracle_backup]");
            // Unlike the five sends before it, this one also appends the dated slot folder to the
            // tag.
            tran_client.Send_dbs_file(redo3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath), redo3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath + "\\" + datestr + "\\" + _A_B), remoteip, remoteport, "[oracle_backup]" + remotepath + "\\" + datestr + "\\" + _A_B);
          
            try
            {
                // The deletes share one try, so a failure stops the remaining deletes without any
                // error being raised.
                File.Delete(ctl1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
                File.Delete(ctl2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
                File.Delete(ctl3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
                File.Delete(redo1.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
                File.Delete(redo2.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
                File.Delete(redo3.ToLower().Trim().Replace(dirstr.ToLower(), remotepath));
            }
            catch { }
        }
        #endregion

        #region 监控其他部分数据文件
        /// <summary>
        /// true starts watching the folder; false stops and releases the watcher started before.
        /// </summary>
        private System.IO.FileSystemWatcher fileWatcher1;
        /// <summary>
        /// Calling it with true again replaces the reference without disposing of the earlier
        /// watcher. The path must be an existing folder, or setting Path throws.
        /// </summary>
        private void File_Watcher(bool true_false, string Watcher_filename)
        {
            if (!true_false)
            {
                if (fileWatcher1 != null)
                {
                    fileWatcher1.EnableRaisingEvents = false;
                    fileWatcher1.Dispose();
                    fileWatcher1 = null;
                }
                return;
            }
            // Only the Created event is hooked, so files that are modified or renamed into place
            // are not queued.
            fileWatcher1 = new System.IO.FileSystemWatcher();
            fileWatcher1.Path = Watcher_filename.Trim();
            fileWatcher1.IncludeSubdirectories = true;
            fileWatcher1.Filter = "*.*";
            fileWatcher1.Created += new System.IO.FileSystemEventHandler(this.fileWatcher1_Created);
            fileWatcher1.EnableRaisingEvents = true_false;




        }
        #endregion

        #region 文件监控返回代理
        /// <summary>
        /// Only files whose path contains "redofull" (flag 1) or "redoincr" (flag 2) are recorded
        /// and queued. This runs on a watcher thread while the job loop drains the same list, which
        /// is synchronized for that.
        /// </summary>
        private void fileWatcher1_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            if (e.FullPath.Trim().ToLower().IndexOf("redo") >= 0)
            {
                if (e.FullPath.Trim().ToLower().IndexOf("redofull") >= 0)
                {
                    // The full path stored as backname is what the delete step in sync_work later
                    // asks the server to remove.
                    work_local.ENQ("insert into backtable_" + _workname + "(backname,flag)values('" + sql_str(e.FullPath.Trim()) + "',1)");
                    tran_dbsset_list.Add(e.FullPath.Trim());
                  
                }
                else if (e.FullPath.Trim().ToLower().IndexOf("redoincr") >= 0)
                {

                    work_local.ENQ("insert into backtable_" + _workname + "(backname,flag)values('" + sql_str(e.FullPath.Trim()) + "',2)");
                    tran_dbsset_list.Add(e.FullPath.Trim());
                }
            }
        }

        #endregion    

        #region 通知界面改变
        /// <summary>
        /// Runs change on the thread of the form that owns the grid.
        /// </summary>
        private void thread_sync_change()
        {
            System.Windows.Forms.MethodInvoker mii = new MethodInvoker(change);
            // on_form_thread is given the name of the form that change writes to, and change is
            // what updates the grid.
            DbHelper.on_form_thread("Oracle_Work_Form", mii);
        }
        #endregion
        #region 改变界面显示
        /// <summary>
        /// Writes msg and start_time into every grid row whose column 1 matches the job name,
        /// ignoring case. If the form is closed or a cell is empty, the exception is swallowed and
        /// nothing changes.
        /// </summary>
        private void change()
        {
            try
            {
                DataGridView dg = (DataGridView)Application.OpenForms["Oracle_Work_Form"].Controls["dataGridView1"];
                if (dg != null)
                {
                    for (int i = 0; i < dg.RowCount; i++)
                    {
                        if (dg.Rows[i].Cells[1].Value.ToString().Trim().ToLower() == _workname.Trim().ToLower())
                        {
                            dg.Rows[i].Cells[4].Value = msg;
                            dg.Rows[i].Cells[5].Value = start_time;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        #endregion

        #region 运行系统命令
        /// <summary>
        /// Runs a batch file hidden and waits for it to finish. Its output and errors are read as
        /// they come, so a script that writes a lot does not block. Start errors go into msg.
        /// </summary>
        private void Bc(string path_file_bat)
        {
            System.Diagnostics.Process P = new System.Diagnostics.Process();
            P.StartInfo.FileName = path_file_bat;
            P.StartInfo.UseShellExecute = false;
            // Output and errors are redirected, and the async reads below drain them, so a script
            // that writes a lot cannot stall on a full pipe.
            P.StartInfo.RedirectStandardInput = true;
            P.StartInfo.RedirectStandardOutput = true;
            P.StartInfo.RedirectStandardError = true;
            P.StartInfo.CreateNoWindow = true;

            try
            {
                P.Start();
                P.BeginOutputReadLine();
                P.BeginErrorReadLine();
                // Blocks the job thread until the script exits. The watcher keeps queueing files
                // meanwhile, and they are sent once this returns.
                P.WaitForExit();
                P.Close();
            }
            catch (Exception ex)
            {
                msg = ex.Message.ToString();
            }
        }
        #endregion
    }
}
