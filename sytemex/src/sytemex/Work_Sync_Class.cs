/*
 * Keeps a set of local SQL Server databases mirrored onto a standby server named by a task row.
 * The constructor reads the standby address, port and backup folders from configuration tables.
 * sync_work then loops on its calling thread: it sets each database to bulk-logged recovery and
 * sends a full backup of each one. After that it sends a differential backup of each database
 * every round for a long countdown, then starts over with fresh full backups. A background thread
 * started from sync_work re-announces the database list to the standby every 20 seconds, and both
 * threads stop when the static work_brak_str contains the task name followed by "[***]".
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Management; //WMI组件
using System.ServiceProcess;


namespace sytemex
{
    /// <summary>
    /// sync_work does not return until the task's stop marker is seen or an exception ends it, so
    /// the calling thread is held for the task's whole run.
    /// </summary>
    public class Work_Sync_Class
    {
        #region 变量

        /// <summary>
        /// A null name makes sync_work do nothing. The name is also matched against grid column 1
        /// in change() and forms the stop marker name + "[***]".
        /// </summary>
        private string _workname = null;//任务名称
        /// <summary>
        /// Configuration lookups and backup statements in this class are issued through this
        /// object.
        /// </summary>
        private local work_local = new local();//本地服务器

        /// <summary>
        /// Written by both sync_work and the state thread, and copied into grid column 4 by
        /// change(); whichever value is current when change runs is the one shown.
        /// </summary>
        private string msg = "";//显示信息

        /// <summary>
        /// Set once at the start of each sync_work call and shown in grid column 5.
        /// </summary>
        private string start_time = "";//开始时间

        //备份信息
        private string remoteip = "";//备机ip
        /// <summary>
        /// Looked up in ServerT by remoteip, so it depends on the ip lookup made just before it.
        /// </summary>
        private string remoteport = "";//备机端口
        /// <summary>
        /// The sender is given remotepath + "\\" + name + ".qm" for full backups and name + "z.qm"
        /// for differentials; the restore command sent at stop names the "z.qm" file.
        /// </summary>
        private string remotepath = "";//备机存放数据库备份文件目录
        /// <summary>
        /// Example: local_path "D:\tmp" and database "sales" give "D:\tmp\sales.qm" for the full
        /// backup and "D:\tmp\salesz.qm" for the differential.
        /// </summary>
        private string local_path = "";//本机存放数据库备份文件目录
        /// <summary>
        /// Reloaded per database from the backup task whose backup_dbs lists that database; a file
        /// found there is copied into local_path and then deleted at the source.
        /// </summary>
        private string backup_local_path = "";//备份服务器存放数据库备份文件目录

        /// <summary>
        /// Filled by DbHelper.get_dbs from the constructor's string; it stays empty if the
        /// constructor fails before that call.
        /// </summary>
        private ArrayList dbs_list = new ArrayList();//同步数据库列表

        /// <summary>
        /// One client is reused for every file send, restore command and state message, from both
        /// threads.
        /// </summary>
        private Tran_Client tran_client = new Tran_Client();//发送客户端

        /// <summary>
        /// Kept so sync_work can tell whether the state thread is still alive and start a new one
        /// only when it is not.
        /// </summary>
        private Thread thread_set_state = null;//备机状态线程

        /// <summary>
        /// A task stops when this string contains its name followed by "[***]". sync_work removes
        /// its own marker when it starts, so an earlier stop request does not end the new run.
        /// </summary>
        public static string work_brak_str = "";//任务中断
        /// <summary>Held around every read-modify-write of work_brak_str.</summary>
        public static readonly object work_brak_lock = new object();

        #endregion

        #region 构造函数

        /// <summary>
        /// Failures in the lookups are logged and swallowed, leaving later fields at their ""
        /// defaults and dbs_list possibly empty.
        /// </summary>
        public Work_Sync_Class(string workname,string _dbs_str)
        {
            try
            {
                _workname = workname;

                remoteip = work_local.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_text(workname) + "'", "remoteip");//备机ip地址
                // Must follow the remoteip lookup, because its query is built from that value.
                remoteport = work_local.GetFieldValue("select port from ServerT where serverip='" + sql_text(remoteip) + "'", "port");//备机端口
                local_path = work_local.GetFieldValue("select local_tmp from sql_backup_sync_t where workname='" + sql_text(workname) + "'", "local_tmp");//本地探针数据库备份目录
                remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_text(workname) + "'", "remote_tmp");//备机探针数据库备份目录

                DbHelper _cnn = new DbHelper();
                this.dbs_list = _cnn.get_dbs(_dbs_str);
                // Reached only when every lookup succeeded, because an exception jumps straight to
                // the catch.
                DbHelper.add_log("数据库同步", "任务正常加载..");
            }
            catch(Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
                DbHelper.add_log("数据库同步", "任务正常加载出错.." + ex.Message.ToString());
            }
        }

        //转义SQL字符串中的单引号
        private static string sql_text(string value)
        {
            // Doubles single quotes so the value can sit inside a '...' SQL literal; null becomes
            // "". Example: "O'Neil" becomes "O''Neil".
            return value == null ? "" : value.Replace("'", "''");
        }

        //将数据库名作为SQL标识符引用
        private static string sql_name(string value)
        {
            // Trims the value, doubles any closing bracket and wraps it in brackets for use as a
            // database name. Example: " my]db " becomes "[my]]db]".
            return "[" + (value == null ? "" : value.Trim().Replace("]", "]]")) + "]";
        }

        #endregion

        #region 同步工作函数

        /// <summary>
        /// Runs the whole task on the calling thread. It repeats a full-backup phase followed by a
        /// sync phase of up to 43,200 rounds until the stop marker is seen; an exception anywhere
        /// ends the run after being logged.
        /// </summary>
        public void sync_work()
        {
            try
            {
                if (_workname != null)
                {
                    //添加运行中的同步数据库名称
                    this.add_cnn_run_sync_db_list(DbHelper.run_sync_data_list, this.dbs_list);
                    //同步工作开始
                    lock (work_brak_lock) work_brak_str = work_brak_str.Replace(_workname + "[***]", "");
                    start_time = System.DateTime.Now.ToString();

                    for (int i = 0; i < dbs_list.Count; i++)
                    {
                        // Bulk-logged recovery is set once per run, before any backup, for every
                        // listed database.
                        work_local.ENQ("alter database " + sql_name(dbs_list[i].ToString()) + " set recovery BULK_LOGGED ");//修改数据库模式,大批量日志恢复
                    }

                    //循环
                    while (true)
                    {
                        #region 判断是否中断

                        // Checked once per outer pass, before the full-backup phase. A stop seen
                        // inside the sync phase also ends the method here, after the one-second
                        // pause at the bottom of the loop.
                        if (Work_Sync_Class.work_brak_str.IndexOf(this._workname + "[***]") >= 0)
                        {
                            //删除运行中的同步数据库名称
                            this.del_cnn_run_sync_db_list(DbHelper.run_sync_data_list, this.dbs_list);
                            //同步工作中断
                            msg = "任务停止.";
                            this.thread_sync_change();
                            break;
                        }

                        #endregion

                        #region 设置备机状态
                        //在备机上为这批数据库设置同步状态
                        // Starts one background thread per run that tells the standby every 20
                        // seconds which databases are syncing.
                        if (thread_set_state == null || !thread_set_state.IsAlive)
                        {
                            // A new state thread is started only when none exists or the previous
                            // one has exited, so at most one runs per instance at a time.
                            thread_set_state = new Thread(new ThreadStart(this.set_dbs_remote_state_proess));
                            // A background thread does not keep the process alive when the
                            // application exits.
                            thread_set_state.IsBackground = true;
                            thread_set_state.Start();
                        }
                        #endregion

                        #region 初始化数据库
                        for (int i = 0; i < dbs_list.Count; i++)
                        {
                            #region 初始化数据库

                            msg = "数据库正常镜像中...";
                            this.thread_sync_change();

                            // These are the logical names of the data and log files, found by
                            // 'mdf' or 'ldf' in the physical file name. They travel with every
                            // send as data + "[]" + log + "[command]", e.g.
                            // "sales[]sales_log[get_full_mssql_database]".
                            string dbsname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();//数据文件
                            string logname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();//日志文件


                            // When no backup task holds this database, a fresh full backup is
                            // taken here. Otherwise the file that task produced is reused; if that
                            // file does not exist yet, nothing is sent for this database in this
                            // phase.
                            if (DbHelper.run_backup_data_list.IndexOf(dbs_list[i].ToString()) < 0)
                            {
                                #region 备机没有正在备份,则本机立即开始数据库镜像

                                //删除该数据库的全部备份历史记录
                                work_local.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + sql_text(dbs_list[i].ToString().Trim()) + "'");
                                //删除该数据库的备份文件,必须删除，否则会造成备份文件有多套数据库镜像的日志!
                                try { System.IO.File.Delete(this.local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm"); }
                                catch { }

                                //在探针本地备份该数据库
                                work_local.ENQCC("backup database " + sql_name(dbs_list[i].ToString()) + " to disk='" + sql_text(this.local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm") + "'");
                                //将探针本地备份文件复制到备机存放目录
                                for (int k = 0; k < 10; k++)
                                {
                                    msg = "数据库正常镜像中" + dbs_list[i].ToString().Trim() + "...";
                                    this.thread_sync_change();

                                    //建立网络传送通道
                                    bool flag_network = this.tran_client.Send_dbs_file(this.local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", this.remotepath + "\\" + dbs_list[i].ToString().Trim() + ".qm", this.remoteip, this.remoteport, dbsname_str + "[]" + logname_str + "[get_full_mssql_database]");
                                    // Up to 10 attempts with 500 ms between failures. After the
                                    // tenth failure only a log line is written, and the loop moves
                                    // on to the next database.
                                    if (flag_network == true) break;

                                    msg = "数据库镜像网络中断中...";
                                    this.thread_sync_change();
                                    Thread.Sleep(500);
                                    if (k == 9) DbHelper.write_log("网络中断!");
                                }
                                #endregion
                            }
                            else
                            {

                                #region 备机正在备份,则等到备机备份完毕拿到备机服务器上的备份

                                //获取备机探针上的备份文件路径
                                this.backup_local_path = this.work_local.GetFieldValue("SELECT top 1 local_tmp FROM sql_backup_sync_t WHERE ((backup_dbs LIKE '%]" + sql_text(dbs_list[i].ToString().Trim()) + "[[]%') OR (backup_dbs LIKE '" + sql_text(dbs_list[i].ToString().Trim()) + "[[]%')) and work_type='数据库备份'", "local_tmp");
                                //判断备机是否备份该数据库完毕

                                if (System.IO.File.Exists(this.backup_local_path + "\\" + dbs_list[i].ToString() + ".qm"))
                                {

                                    // Any failure to open the file for reading is retried every 2
                                    // seconds with no limit, so the copy below starts only after a
                                    // read open succeeds.
                                    while (true) { try { System.IO.FileStream myfstream = new System.IO.FileStream(this.backup_local_path + "\\" + dbs_list[i].ToString() + ".qm", System.IO.FileMode.Open, System.IO.FileAccess.Read); long len = myfstream.Length; myfstream.Close(); break; } catch (Exception ex) { } System.Threading.Thread.Sleep(2000); }

                                    //备机备份该数据库完毕,拷贝备份文件到探针本机
                                    System.IO.File.Copy(this.backup_local_path + "\\" + dbs_list[i].ToString() + ".qm", this.local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", true);
                                    //删除备机探针备份文件
                                    System.IO.File.Delete(this.backup_local_path + "\\" + dbs_list[i].ToString() + ".qm");

                                    //将探针本地备份文件复制到备机存放目录
                                    for (int k = 0; k < 10; k++)
                                    {
                                        msg = "数据库正常镜像中" + dbs_list[i].ToString().Trim() + "...";
                                        this.thread_sync_change();

                                        //建立网络传送通道
                                        bool flag_network = this.tran_client.Send_dbs_file(this.local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", this.remotepath + "\\" + dbs_list[i].ToString().Trim() + ".qm", this.remoteip, this.remoteport, dbsname_str + "[]" + logname_str + "[get_full_mssql_database]");
                                        if (flag_network == true) break;

                                        msg = "数据库镜像网络中断中...";
                                        this.thread_sync_change();
                                        Thread.Sleep(500);
                                        if (k == 9) DbHelper.write_log("网络中断!");
                                    }

                                }

                                #endregion

                            }

                            #endregion

                        }
                        #endregion

                        #region 同步数据库
                        // A countdown in milliseconds: 86,400,000 / 2,000 gives 43,200 rounds.
                        // Each round ends with a 2-second sleep on top of its backup and send
                        // time, and when the countdown runs out the outer loop takes new full
                        // backups.
                        for (int i = 86400000; i > 0; i -= 2000)
                        {
                            #region 判断是否中断
                            // Checked every round. On stop, the standby is told to restore each
                            // database from its last differential file, then only this countdown
                            // loop is left.
                            if (Work_Sync_Class.work_brak_str.IndexOf(this._workname + "[***]") >= 0)
                            {
                                //删除运行中的同步数据库名称
                                this.del_cnn_run_sync_db_list(DbHelper.run_sync_data_list, this.dbs_list);
                                //同步工作中断
                                msg = "任务停止.";
                                this.thread_sync_change();

                                //最后通知备机恢复同步的数据库
                                for (int m = 0; m < dbs_list.Count; m++)
                                {
                                    // File names are read again here because the ones from the
                                    // full-backup phase are scoped to that loop.
                                    string dbsname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[m].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();//数据文件
                                    string logname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[m].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();//日志文件

                                    //发送恢复指令
                                    this.tran_client.Send_Test(this.remoteip, this.remoteport, dbsname_str + "[]" + logname_str + "[restore_sync_db]" + this.remotepath + "\\" + dbs_list[m].ToString() + "z.qm");
                                }

                                break;
                            }
                            #endregion

                            for (int i2 = 0; i2 < dbs_list.Count; i2++)
                            {
                                // Only while some backup task is running can there be a newer full
                                // backup from it to forward before this round's differential.
                                if (DbHelper.run_backup_data_list.Count > 0)
                                {
                                    #region 本机实时同步备机没有做完的数据库备份
                                    // In LIKE, "[[]" matches a literal "[". The name must
                                    // therefore start backup_dbs or follow a "]", and be followed
                                    // by "[". For example, "sales" matches in "hr[x]sales[y]".
                                    this.backup_local_path = this.work_local.GetFieldValue("SELECT top 1 local_tmp FROM sql_backup_sync_t WHERE ((backup_dbs LIKE '%]" + sql_text(dbs_list[i2].ToString().Trim()) + "[[]%') OR (backup_dbs LIKE '" + sql_text(dbs_list[i2].ToString().Trim()) + "[[]%')) and work_type='数据库备份'", "local_tmp");

                                    //备机备份这个数据库
                                    if (DbHelper.run_backup_data_list.IndexOf(dbs_list[i2].ToString()) >= 0)
                                    {
                                        //备机服务器备份文件不为空
                                        if (System.IO.File.Exists(this.backup_local_path + "\\" + dbs_list[i2].ToString() + ".qm"))
                                        {

                                            // Same unlimited 2-second wait for a readable file as
                                            // in the full-backup phase.
                                            while (true) { try { System.IO.FileStream myfstream = new System.IO.FileStream(this.backup_local_path + "\\" + dbs_list[i2].ToString() + ".qm", System.IO.FileMode.Open, System.IO.FileAccess.Read); long len = myfstream.Length; myfstream.Close(); break; } catch (Exception ex) { } System.Threading.Thread.Sleep(2000); }



                                            //备机备份该数据库完毕,获取探针本地数据库文件名
                                            string backup_dbsname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i2].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();//数据文件
                                            // The backup task's full backup is forwarded with
                                            // get_full_mssql_database before the differential
                                            // below for the same database.
                                            string backup_logname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i2].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();//日志文件

                                            //拷贝备份文件到探针本机
                                            System.IO.File.Copy(this.backup_local_path + "\\" + dbs_list[i2].ToString() + ".qm", this.local_path + "\\" + dbs_list[i2].ToString().Trim() + ".qm", true);
                                            //删除备机探针备份文件
                                            System.IO.File.Delete(this.backup_local_path + "\\" + dbs_list[i2].ToString() + ".qm");

                                            //将探针本地备份文件复制到备机存放目录
                                            for (int k = 0; k < 10; k++)
                                            {
                                                msg = "数据库正常镜像中" + dbs_list[i2].ToString().Trim() + "...";
                                                this.thread_sync_change();

                                                //建立网络传送通道
                                                bool flag_network = this.tran_client.Send_dbs_file(this.local_path + "\\" + dbs_list[i2].ToString().Trim() + ".qm", this.remotepath + "\\" + dbs_list[i2].ToString().Trim() + ".qm", this.remoteip, this.remoteport, backup_dbsname_str + "[]" + backup_logname_str + "[get_full_mssql_database]");
                                                if (flag_network == true) break;

                                                msg = "数据库镜像网络中断中...";
                                                this.thread_sync_change();
                                                Thread.Sleep(500);
                                                if (k == 9) DbHelper.write_log("网络中断!");
                                            }
                                        }
                                    }
                                    #endregion
                                }

                                #region 差异备份
                                //删除目标目录下这个数据库的镜像文件
                                try { System.IO.File.Delete(this.local_path + "\\" + dbs_list[i2].ToString().Trim() + "z.qm"); }
                                catch { }
                                //同步前，备份数据库(使用bulklogged模式,可以很快将数据库前后更改的数据页备份,而不是将整个数据库备份，可以大大提示数据库的备份时间)
                                work_local.ENQCC("backup database " + sql_name(dbs_list[i2].ToString()) + " to disk='" + sql_text(this.local_path + "\\" + dbs_list[i2].ToString().Trim() + "z.qm") + "' with init,differential,stats=10,noformat");
                                // WITH INIT overwrites namez.qm instead of appending to it, so
                                // each round's file holds one differential. Backup history is
                                // cleared afterwards, as the full-backup path clears it before its
                                // backup.
                                work_local.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + sql_text(dbs_list[i2].ToString().Trim()) + "'");
                                #endregion

                                #region 实时同步

                                //获取数据文件和日志文件名
                                string dbsname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i2].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();//数据文件
                                string logname_str = work_local.GetMasterFieldValue("SELECT name FROM " + sql_name(dbs_list[i2].ToString()) + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();//日志文件

                                // Differential sends use get_cre_mssql_database with the same
                                // 10-attempt, 500 ms retry. A round with a failed send still goes
                                // on to the next database.
                                for (int k = 0; k < 10; k++)
                                {
                                    //发送差异备份文件
                                    bool flag_network = this.tran_client.Send_dbs_file(this.local_path + "\\" + dbs_list[i2].ToString().Trim() + "z.qm", this.remotepath + "\\" + dbs_list[i2].ToString().Trim() + "z.qm", this.remoteip, this.remoteport, dbsname_str + "[]" + logname_str + "[get_cre_mssql_database]");
                                    if (flag_network == true) break;

                                    msg = "数据库同步网络中断中...";
                                    this.thread_sync_change();
                                    Thread.Sleep(500);
                                    if (k == 9) DbHelper.write_log("网络中断!");
                                }
                                #endregion
                            }

                            msg = "数据库实时同步中...";
                            this.thread_sync_change();
                            // This 2-second sleep matches the 2,000 subtracted from the countdown
                            // on each round.
                            Thread.Sleep(2000);
                        }
                        #endregion

                        //循环完毕，等待1秒
                        System.Threading.Thread.Sleep(1000);
                    }
                }

            }
            catch (Exception ex)
            {
                // The method then returns, so the task ends with the last status left in the grid.
                DbHelper.write_log(ex.Message.ToString());
                DbHelper.add_log("数据库同步", "任务运行中出错.." + ex.Message.ToString());
            }
        }

        #endregion

        #region 备机设置同步的数据库状态进程
        //备机设置同步的数据库状态进程函数
        private void set_dbs_remote_state_proess()
        {
            // Each pass sends the database list, then waits up to 20 seconds in one-second steps,
            // so a stop is noticed within about a second.
            while (true)
            {
                #region 判断是否中断
                if (Work_Sync_Class.work_brak_str.IndexOf(this._workname + "[***]") >= 0)
                {
                    //删除运行中的同步数据库名称
                    this.del_cnn_run_sync_db_list(DbHelper.run_sync_data_list, dbs_list);
                    //同步工作中断
                    msg = "任务停止.";
                    this.thread_sync_change();
                    return;
                }
                #endregion

                #region 通知备机重设这批数据库状态(正在同步中)
                string dbs_str = "";
                for (int i = 0; i < dbs_list.Count; i++)
                {
                    dbs_str = dbs_str + dbs_list[i].ToString().Trim() + ",";
                }
                // Drops the trailing comma. Example: ["a","b"] gives "a,b", and an empty list
                // gives "".
                if (dbs_str.Length > 0) dbs_str = dbs_str.Substring(0, dbs_str.Length - 1);

                //获取本机IP
                IPAddress[] address = Dns.GetHostByName(Dns.GetHostName()).AddressList;
                // The first address in the host's DNS entry is sent as this machine's address.
                string ip = address[0].ToString();
                if (ip.Trim() == "") DbHelper.write_log("获取到本地ip为空2!");

                string remote_state = this.tran_client.Send_TXT_Info(this.remoteip, this.remoteport, "[set_dbs_remote_state]" + dbs_str + "[*]" + ip);

                if (remote_state.Trim() == "no") DbHelper.write_log("检测备机状态,无法连接备机服务器!");
                #endregion

                #region 每20秒设置一次备机数据库状态
                // i counts elapsed milliseconds: 20 one-second sleeps of 1,000 each reach 20,000.
                for (int i = 0; i < 20000; )
                {
                    System.Threading.Thread.Sleep(1000);
                    i += 1000;
                    if (Work_Sync_Class.work_brak_str.IndexOf(this._workname + "[***]") >= 0)
                    {
                        //删除运行中的同步数据库名称
                        this.del_cnn_run_sync_db_list(DbHelper.run_sync_data_list, dbs_list);
                        //同步工作中断
                        msg = "任务停止.";
                        this.thread_sync_change();
                        // break only leaves the wait. The check at the top of the while then sees
                        // the same marker and returns, repeating the list removal and the status
                        // update.
                        break;
                    }

                }
                #endregion

            }
        }
        #endregion

        #region 线程同步改变界面函数
        /// <summary>
        /// Runs change() on the thread of the form that owns the grid.
        /// </summary>
        private void thread_sync_change()
        {
            // change touches the grid, so it is handed to DbHelper.on_form_thread with the form
            // name instead of being called here.
            MethodInvoker m = new MethodInvoker(this.change);
            DbHelper.on_form_thread("Db_Sync_Work_Form", m);
        }

        private void change()
        {
            try
            {
                //找数据库同步列表找到需要刷新的的行号
                DataGridView dg = (DataGridView)Application.OpenForms["Db_Sync_Work_Form"].Controls["dataGridView1"];
                if (dg != null)
                {
                    for (int i = 0; i < dg.RowCount; i++)
                    {
                        // The task is matched by grid column 1, trimmed and case-insensitive.
                        // Every matching row is updated, not only the first; a null cell ends the
                        // scan through the catch.
                        if (dg.Rows[i].Cells[1].Value.ToString().Trim().ToLower() == this._workname.Trim().ToLower())
                        {
                            dg.Rows[i].Cells[4].Value = this.msg;
                            dg.Rows[i].Cells[5].Value = this.start_time;
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        #region 数据库同步变量管理函数
        /// <summary>
        /// Marks this task's databases as syncing and skips any that run_backup_data_list holds.
        /// ArrayList.Remove drops only the first match, so removing before adding moves an existing
        /// name to the end instead of adding a second copy.
        /// </summary>
        private void add_cnn_run_sync_db_list(ArrayList cnn_run_sync_data_list, ArrayList _dbs_sync_list)
        {
            for (int i = 0; i < _dbs_sync_list.Count; i++)
            {
                if (DbHelper.run_backup_data_list.IndexOf(_dbs_sync_list[i].ToString()) < 0)
                {
                    cnn_run_sync_data_list.Remove(_dbs_sync_list[i].ToString());
                    cnn_run_sync_data_list.Add(_dbs_sync_list[i].ToString());
                }
            }
        }

        /// <summary>
        /// Removes one occurrence of each name; ArrayList.Remove does nothing for a name that is
        /// not in the list.
        /// </summary>
        private void del_cnn_run_sync_db_list(ArrayList cnn_run_sync_data_list, ArrayList _dbs_sync_list)
        {
            for (int i = 0; i < _dbs_sync_list.Count; i++)
            {
                cnn_run_sync_data_list.Remove(_dbs_sync_list[i].ToString());
            }
        }

        #endregion

    }
}
