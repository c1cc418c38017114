/*
 * Runs one backup job that mirrors SQL Server databases to a standby server. The constructor loads
 * the job's settings by job name. sync_work waits until the standby reports ready, then loops: it
 * takes full backups (or collects .qm files left by a sync job) and, for the incremental type, log
 * backups, sending each file with Tran_Client and recording it in the job's backtable_ table. A
 * background thread started from sync_work keeps reporting this machine's database list, and
 * auto_clear_data asks the standby to delete files past the retention count. The loops end when
 * the static work_brak_str holds "<workname>[***]", and progress text in msg is pushed to the
 * job's grid row through thread_sync_change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace sytemex
{
  /// <summary>
  /// One instance serves one job; its fields are shared by sync_work, the state-reporting thread
  /// and the UI callback.
  /// </summary>
  public class Work_dbs_Backup_Class
  {
      /// <summary>
      /// Job key, used in every settings lookup, in the backtable_ table name, in the stop marker
      /// and to find the grid row; sync_work does nothing while it is null.
      /// </summary>
      private string _workname = null;
      local work_local = new local();
      /// <summary>
      /// Stop requests for all jobs, as concatenated "&lt;workname&gt;[***]" markers; each loop
      /// here ends once its own marker appears, and sync_work removes its own marker when it
      /// starts.
      /// </summary>
      public static string work_brak_str = "";
      /// <summary>Held around every read-modify-write of work_brak_str.</summary>
      public static readonly object work_brak_lock = new object();
      /// <summary>
      /// Status text shown in column 4 of the job's grid row; written by sync_work, the state
      /// thread and thread_close, and read by change().
      /// </summary>
      private string msg = "";
      /// <summary>
      /// Set when sync_work starts and shown in column 5.
      /// </summary>
      private string start_time ="";
      private string remoteip = "";
      /// <summary>
      /// Port of the standby, looked up in ServerT by the standby's IP.
      /// </summary>
      private string remoteport = "";
      private string remotepath = "";
      private string local_path = "";//备机传输路径
      private string sync_local_path = "";//数据同步节点传输路径
      /// <summary>
      /// Compared with "全备" and "增量"; any other value gets the full-backup pass but no log backups
      /// and no one-hour minimum wait.
      /// </summary>
      private string backup_type = "";
      /// <summary>
      /// Milliseconds between passes once time_result has converted the stored value; it is parsed
      /// with Convert.ToInt32 at each use, so non-numeric text throws and ends sync_work through
      /// its catch.
      /// </summary>
      private string backup_time = "";
      /// <summary>
      /// Database names of this job, built by DbHelper.get_dbs from the list string given to the
      /// constructor.
      /// </summary>
      private ArrayList dbs_list = new ArrayList();
      private Tran_Client tran_client = new Tran_Client();
      /// <summary>
      /// State-reporting thread; sync_work starts a new one when this is null or has ended.
      /// </summary>
      private System.Threading.Thread set_remote_state_pro = null;

      /// <summary>
      /// Loads the job's settings by name; if a lookup throws, the error is logged and the fields
      /// not yet read keep their empty defaults.
      /// </summary>
      public Work_dbs_Backup_Class(string workname,string _dbs_str)
      {
          try
          {
              _workname = workname;
              remoteip = work_local.GetFieldValue("select remoteip from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remoteip");
              // The port comes from the server table, so this lookup depends on remoteip having
              // been read just before.
              remoteport = work_local.GetFieldValue("select port from ServerT where  serverip='" + sql_str(remoteip) + "'", "port");
              local_path = work_local.GetFieldValue("select local_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "local_tmp");
              remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remote_tmp");
              backup_type = work_local.GetFieldValue("select backup_type from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_type").Trim();
              backup_time = work_local.GetFieldValue("select backup_time from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_time").Trim();
              DbHelper cnn = new DbHelper();
              backup_time = cnn.time_result(backup_time);
              dbs_list = cnn.get_dbs(_dbs_str);
          }
          catch (Exception ex)
          {
              DbHelper.write_log(ex.Message.ToString());
          }
      }

      #region 同步处理过程
      /// <summary>
      /// Main loop of the job: registers the databases, waits for the standby, then repeats backup
      /// passes until the stop marker appears. After any exception is logged, the method returns.
      /// </summary>
      public void sync_work()
      {
          try
          {
              if (_workname != null)
              {
                  // Puts this job's databases into DbHelper.run_backup_data_list while it runs;
                  // databases held by a sync job are left out (see add_cnn_run_backup_db_list).
                  add_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                  // Clears an old stop request for this job so the loops below do not end at once.
                  lock (work_brak_lock) work_brak_str = work_brak_str.Replace(_workname + "[***]", "");
                  start_time = DateTime.Now.ToString();
                  for (int i = 0; i < dbs_list.Count; i++)
                  {
                      // BACKUP LOG further down needs a recovery model other than SIMPLE, so every
                      // database is switched to BULK_LOGGED on each start.
                      work_local.ENQ("alter database " + dbs_list[i].ToString().Trim() + " set recovery BULK_LOGGED ");
                  }
                  //检测备机状态
                  while (true)
                  {
                      if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                      {
                          del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                          msg = "任务停止.";
                          thread_sync_change();
                          break;
                      }
                      // Builds a comma list: erp and hr give "erp,hr," and the last comma is then
                      // cut to "erp,hr"; an empty list stays empty.
                      string db_list = "";
                      for (int n = 0; n < dbs_list.Count; n++)
                      {
                          db_list = db_list + dbs_list[n].ToString().Trim() + ",";
                      }
                      if (db_list.Length > 0)
                      {
                          db_list = db_list.Substring(0, db_list.Length - 1);
                      }
                      System.Net.IPHostEntry hostname = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
                      System.Net.IPAddress[] ipaddress = hostname.AddressList;

                      // The first DNS address of this host is sent as the reply address; an empty
                      // address list throws here and ends sync_work through its catch.
                      string local_ip = ipaddress[0].ToString();
                      if (local_ip.Trim() == "")
                      {
                          DbHelper.write_log("获取到本地ip为空!");
                      }
                      // Message form: "[get_dbs_remote_state]erp,hr[*]" followed by this IP. Only
                      // the reply "1" leaves the wait; "no" is logged, and any other reply just
                      // retries.
                      string remote_state = tran_client.Send_TXT_Info(remoteip, remoteport, "[get_dbs_remote_state]" + db_list + "[*]" + local_ip);
                      if (remote_state.Trim() == "1")//表示备机已启动
                          break;
                      else if (remote_state.Trim() == "no")
                      {
                          DbHelper.write_log("检测备机状态,无法连接备机服务器!");
                      }
                      msg = "数据库当前未启动同步...";
                      thread_sync_change();
                      // Polls the standby every 20 s until it reports ready.
                      System.Threading.Thread.Sleep(20000);
                  }
                  while (true)
                  {
                      #region 同步处理
                      // Only '-', ':' and spaces are removed, so the stamp format follows the
                      // current culture's DateTime.ToString(). Sync copies taken inside the
                      // incremental loop use that pass's own stamp.
                      string backup_time1 = DateTime.Now.ToString().Replace("-", "").Replace(":", "").Replace(" ", "").Trim();
                      // Checked once per full pass, before any backup is taken.
                      if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                      {
                          del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                          msg = "任务停止.";
                          thread_sync_change();
                          break;
                      }
                      // This thread keeps reporting this machine's database list to the standby
                      // every 30 s until the stop marker appears; one is started per job run.
                      if (set_remote_state_pro == null || !set_remote_state_pro.IsAlive)
                      {
                          set_remote_state_pro = new System.Threading.Thread(new System.Threading.ThreadStart(set_dbs_remote_state_proess));
                          set_remote_state_pro.IsBackground = true;
                          set_remote_state_pro.Start();
                      }
                      // Full pass, one database at a time.
                      for (int i = 0; i < dbs_list.Count; i++)
                      {
                          if (backup_type.Trim() == "全备")
                          {
                              msg = "数据库任务备份中...";
                          }
                          else
                          {
                              msg = "数据库正常镜像中...";
                          }
                          thread_sync_change();

                          // Logical names of the data and log files, found by 'mdf' and 'ldf' in
                          // the physical file name; they are stored with every backtable_ row.
                          string f_mdf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();
                          string f_ldf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();

                          // A database not held by a sync job is backed up here; one listed in
                          // DbHelper.run_sync_data_list instead has its .qm file taken from that
                          // sync job's folder (else branch).
                          if (DbHelper.run_sync_data_list.IndexOf(dbs_list[i].ToString()) < 0)
                          {
                              // Clears the database's msdb backup history, then writes a full
                              // backup to local_path as <db><stamp>.qm.
                              work_local.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + sql_str(dbs_list[i].ToString().Trim()) + "'");
                              work_local.ENQCC("backup database " + dbs_list[i].ToString().Trim() + " to disk='" + sql_str(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm") + "'");
                              // Flag 1 marks a full backup; auto_clear_data counts these rows to
                              // decide what to delete.
                              work_local.ENQ("insert into backtable_" + _workname + "(backname,flag,f_mdf,f_ldf)values('" + sql_str(dbs_list[i].ToString().Trim() + backup_time1 + ".qm") + "',1,'" + sql_str(f_mdf.Trim()) + "','" + sql_str(f_ldf.Trim()) + "')");
                              bool retvalue;
                              // Up to ten sends with 500 ms between failures; after the tenth
                              // failure only a log line is written and the pass goes on.
                              for (int n = 0; n < 10; n++)
                              {
                                  msg = "数据库正常镜像中" + dbs_list[i].ToString().Trim() + "...";
                                  thread_sync_change();
                                  // The tag "[get_full_mssql_backup_db]" marks a full backup for
                                  // the standby; the remote name keeps the stamp, so each pass
                                  // makes a new file there.
                                  retvalue = tran_client.Send_dbs_file(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm", remotepath + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm", remoteip, remoteport, "[get_full_mssql_backup_db]");
                                  if (retvalue)
                                  {
                                      msg = "数据库正常镜像中...";
                                      thread_sync_change();
                                      break;
                                  }
                                  else
                                  {
                                      msg = "数据库镜像网络中断中...";
                                      thread_sync_change();
                                      System.Threading.Thread.Sleep(500);
                                      if (n == 9)
                                          DbHelper.write_log("网络中断!");
                                  }
                              }
                              //复制到默认目录
                              System.IO.File.Copy(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm", local_path + "\\" + dbs_list[i].ToString() + ".qm", true);
                              // After the copy above, which overwrites the fixed name <db>.qm, the
                              // stamped file is removed; both steps run whether or not a send
                              // succeeded.
                              System.IO.File.Delete(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm");
                          }
                          else
                          {
                              // Finds the folder of a "数据库同步" job whose backup_dbs holds this
                              // database; in LIKE, "[[]" matches a literal '[', so for erp the
                              // values "erp[...]" and "...]erp[...]" match but "xerp[...]" does
                              // not.
                              this.sync_local_path = work_local.GetFieldValue("SELECT top 1 local_tmp FROM sql_backup_sync_t WHERE ((backup_dbs LIKE '%]" + sql_str(dbs_list[i].ToString().Trim()) + "[[]%') OR (backup_dbs LIKE '" + sql_str(dbs_list[i].ToString().Trim()) + "[[]%')) and work_type='数据库同步'", "local_tmp");
                              // If no file is there yet, nothing is done for this database in this
                              // pass.
                              if (System.IO.File.Exists(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm"))
                              {
                                  // Retries every 2 s until the file can be opened for reading
                                  // (default FileShare.Read, so opening fails while another handle
                                  // is writing it); there is no time limit.
                                  while (true)
                                  {
                                      //判断镜像文件是否在被占用
                                      try
                                      {
                                          System.IO.FileStream fs = new System.IO.FileStream(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                          fs.Length.ToString();
                                          fs.Close();//释放
                                          break;
                                      }
                                      catch (Exception) { }
                                      System.Threading.Thread.Sleep(2000);
                                  }
                                  // Copied into local_path under this pass's stamp; the sync
                                  // folder's copy is then deleted so the same file is not picked
                                  // up twice.
                                  System.IO.File.Copy(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm");
                                  System.IO.File.Delete(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm");
                                  work_local.ENQ("insert into backtable_" + _workname + "(backname,flag,f_mdf,f_ldf)values('" + sql_str(dbs_list[i].ToString().Trim() + backup_time1 + ".qm") + "',1,'" + sql_str(f_mdf.Trim()) + "','" + sql_str(f_ldf.Trim()) + "')");
                                  bool retvalue;
                                  for (int n = 0; n < 10; n++)
                                  {
                                      msg = "数据库正常镜像中" + dbs_list[i].ToString().Trim() + "...";
                                      thread_sync_change();
                                      retvalue = tran_client.Send_dbs_file(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm", remotepath + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm", remoteip, remoteport, "[get_full_mssql_backup_db]");
                                      if (retvalue)
                                      {
                                          msg = "数据库正常镜像中...";
                                          thread_sync_change();
                                          break;
                                      }
                                      else
                                      {
                                          msg = "数据库镜像网络中断中...";
                                          thread_sync_change();
                                          System.Threading.Thread.Sleep(500);
                                          if (n == 9)
                                              DbHelper.write_log("网络中断!");
                                      }
                                  }
                                  try
                                  {
                                      // The local stamped copy is deleted after sending; a failed
                                      // delete is ignored.
                                      System.IO.File.Delete(local_path + "\\" + dbs_list[i].ToString() + backup_time1 + ".qm");
                                  }
                                  catch { }
                              }
                          }
                      }
                      #region 增量执行
                      // Incremental type: after the full pass, log backups repeat for about one
                      // day before the next full pass.
                      if (backup_type.Trim() == "增量")
                      {
                          // Intervals under 30 s are raised to 60 s.
                          if (Convert.ToInt32(backup_time) < 30000)
                          {
                              backup_time = "60000";
                          }
                          // t starts at 86,400,000 ms (one day) and drops by the interval each
                          // round; with 60000 that is 1440 rounds, each followed by a sleep of the
                          // interval, so the time spent backing up makes the real span longer than
                          // a day.
                          for (int t = 60 * 60 * 24 * 1000; t > 0; t = t - Convert.ToInt32(backup_time))
                          {
                              #region 执行增量备份
                              string backup_time2 = DateTime.Now.ToString().Replace("-", "").Replace(":", "").Replace(" ", "").Trim();
                              // A stop request ends only this for loop; the sleep and cleanup
                              // below still run, and the outer loop's check at its next pass then
                              // ends sync_work.
                              if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
                              {
                                  del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                                  msg = "任务停止.";
                                  thread_sync_change();
                                  break;
                              }
                              for (int i = 0; i < dbs_list.Count; i++)
                              {
                                      string f_mdf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();
                                      string f_ldf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();
                                      //同步任务处理
                                      if (DbHelper.run_sync_data_list.Count > 0)
                                      {
                                          if (DbHelper.run_sync_data_list.IndexOf(dbs_list[i].ToString()) >= 0)//备机执行同步任务
                                          {
                                              this.sync_local_path = work_local.GetFieldValue("SELECT top 1 local_tmp FROM sql_backup_sync_t WHERE ((backup_dbs LIKE '%]" + sql_str(dbs_list[i].ToString().Trim()) + "[[]%') OR (backup_dbs LIKE '" + sql_str(dbs_list[i].ToString().Trim()) + "[[]%')) and work_type='数据库同步'", "local_tmp");
                                          }
                                          // sync_local_path is a field shared across databases, so
                                          // the list test is repeated here, and only a path just
                                          // read for this database is used.
                                          if (DbHelper.run_sync_data_list.IndexOf(dbs_list[i].ToString()) >= 0 && System.IO.File.Exists(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm"))
                                          {
                                              while (true)
                                              {
                                                  //判断镜像文件是否在被占用
                                                  try
                                                  {
                                                      System.IO.FileStream fs = new System.IO.FileStream(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                                      fs.Length.ToString();
                                                      fs.Close();//释放
                                                      break;
                                                  }
                                                  catch (Exception) { }
                                                  System.Threading.Thread.Sleep(2000);
                                              }
                                              System.IO.File.Copy(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm", local_path + "\\" + dbs_list[i].ToString() + backup_time2 + ".qm");
                                              System.IO.File.Delete(sync_local_path + "\\" + dbs_list[i].ToString().Trim() + ".qm");
                                              work_local.ENQ("insert into backtable_" + _workname + "(backname,flag,f_mdf,f_ldf)values('" + sql_str(dbs_list[i].ToString().Trim() + backup_time2 + ".qm") + "',1,'" + sql_str(f_mdf.Trim()) + "','" + sql_str(f_ldf.Trim()) + "')");
                                              bool retvalue;
                                              for (int n = 0; n < 10; n++)
                                              {
                                                  retvalue = tran_client.Send_dbs_file(local_path + "\\" + dbs_list[i].ToString() + backup_time2 + ".qm", remotepath + "\\" + dbs_list[i].ToString() + backup_time2 + ".qm", remoteip, remoteport, "[get_full_mssql_backup_db]");
                                                  if (retvalue)
                                                  {
                                                      msg = "数据库正常镜像中...";
                                                      thread_sync_change();
                                                      break;
                                                  }
                                                  else
                                                  {
                                                      msg = "数据库镜像网络中断中...";
                                                      thread_sync_change();
                                                      System.Threading.Thread.Sleep(500);
                                                      if (n == 9)
                                                          DbHelper.write_log("网络中断!");
                                                  }
                                              }
                                              try
                                              {
                                                  System.IO.File.Delete(local_path + "\\" + dbs_list[i].ToString() + backup_time2 + ".qm");
                                              }
                                              catch { }
                                          }
                                      }
                                      // Log backup to local_path as <db>log<stamp>, with no
                                      // extension; the "log" in the name lets the LIKE patterns in
                                      // auto_clear_data tell it apart from full files.
                                      work_local.ENQCC("BACKUP LOG " + dbs_list[i].ToString().Trim() + " TO DISK = '" + sql_str(local_path + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time2) + "'");
                                      work_local.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + sql_str(dbs_list[i].ToString().Trim()) + "'");
                                      // Flag 2 marks a log backup.
                                      work_local.ENQ("insert into backtable_" + _workname + "(backname,flag,f_mdf,f_ldf)values('" + sql_str(dbs_list[i].ToString().Trim() + "log" + backup_time2) + "',2,'" + sql_str(f_mdf.Trim()) + "','" + sql_str(f_ldf.Trim()) + "')");
                                      bool retvalue2;
                                      for (int n = 0; n < 10; n++)
                                      {
                                          // Sent under the tag "[get_cre_mssql_backup_db]", with
                                          // the same ten-try rule as full files.
                                          retvalue2 = tran_client.Send_dbs_file(local_path + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time2, remotepath + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time2, remoteip, remoteport, "[get_cre_mssql_backup_db]");
                                          if (retvalue2)
                                          {
                                              break;
                                          }
                                          else
                                          {
                                              msg = "数据库备份网络中断中...";
                                              thread_sync_change();
                                              System.Threading.Thread.Sleep(500);
                                              if (n == 9)
                                                  DbHelper.write_log("网络中断!");
                                          }
                                      }
                                      try
                                      {
                                          // Removed locally after sending, whatever the send
                                          // result.
                                          System.IO.File.Delete(local_path + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time2);
                                      }
                                      catch { }
                                  }
                              #endregion
                              msg = "数据库任务备份中...";
                              thread_sync_change();
                              // Interval between log rounds.
                              System.Threading.Thread.Sleep(Convert.ToInt32(backup_time));
                          }
                      }
                      #endregion
                      // The full type waits at least one hour between passes.
                      if (backup_type.Trim() == "全备")
                      {
                          if (Convert.ToInt32(backup_time) < 1000 * 60 * 60)
                          {
                              backup_time = "3600000";
                          }
                      }
                      // For the incremental type this adds one more interval after the day of log
                      // rounds; retention cleanup then runs once per pass.
                      System.Threading.Thread.Sleep(Convert.ToInt32(backup_time));
                      auto_clear_data();
                      #endregion
                  }
              }
          }
          catch (Exception ex)
          {
              // Logged; sync_work then returns, so the job's backup loops stop.
              DbHelper.write_log(ex.Message.ToString());
          }
      }
      //线程设置主机状态
      private void set_dbs_remote_state_proess()
      {
          // Runs on the background thread started by sync_work. Each round sends
          // "[set_dbs_remote_state]" with the comma list and this IP, then waits about 30 s in 1 s
          // steps, so a stop request is seen within a second.
          while (true)
          {
              if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
              {
                  del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                  msg = "任务停止.";
                  thread_sync_change();
                  break;
              }
              string db_list = "";
              for (int n = 0; n < dbs_list.Count; n++)
              {
                  db_list = db_list + dbs_list[n].ToString().Trim() + ",";
              }
              if (db_list.Length > 0)
              {
                  db_list = db_list.Substring(0, db_list.Length - 1);
              }
              System.Net.IPHostEntry hostname = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
              System.Net.IPAddress[] ipaddress = hostname.AddressList;

              string local_ip = ipaddress[0].ToString();
              if (local_ip.Trim() == "")
              {
                  DbHelper.write_log("获取到本地ip为空2!");
              }
              string remote_state = tran_client.Send_TXT_Info(remoteip, remoteport, "[set_dbs_remote_state]" + db_list + "[*]" + local_ip);
              // Only "no" is acted on, as a log line; any other reply is ignored.
              if (remote_state.Trim() == "no")
              {
                  DbHelper.write_log("检测备机状态,无法连接备机服务器!");
              }
              for (int n = 0; n < 30000; n += 1000)
              {
              System.Threading.Thread.Sleep(1000);
              // A stop during the wait leaves the wait early; the check at the top of the outer
              // loop then sees the same marker, runs the cleanup again and ends the thread.
              if (work_brak_str.IndexOf(_workname + "[***]") >= 0)
              {
                  del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
                  msg = "任务停止.";
                  thread_sync_change();
                  break;
              }
              }
          }
      }
      /// <summary>
      /// Keeps the newest N full backups of each database on the standby, N being the job's xx1
      /// value; older full and log files are removed through delete requests sent to the standby.
      /// </summary>
      public void auto_clear_data()
      {
          try
          {
              string clear_maxnumber = work_local.GetFieldValue("select xx1 from sql_backup_sync_t  where workname='" + sql_str(_workname.Trim()) + "'", "xx1");
              int max_number;
              // Blank text, "不清理" or non-integer text turns cleanup off; the TryParse check also
              // means only integer text goes into the TOP clauses below.
              if (clear_maxnumber.Trim() != "" && clear_maxnumber.Trim() != "不清理" && int.TryParse(clear_maxnumber.Trim(), out max_number))
              {
                  File_Backup_Client_Class file_client = new File_Backup_Client_Class();
                  for (int i = 0; i < dbs_list.Count; i++)
                  {
                      // A database's full backups are named <db><stamp>.qm and its log backups
                      // <db>log<stamp>, the stamp beginning with the year the row was written, so
                      // these patterns leave out the files of another database whose name goes on
                      // from this one, with a letter or a digit (erp2's erp22026... for erp).
                      string full_like = sql_str(dbs_list[i].ToString().Trim()) + "' + convert(varchar(4), m_date, 120) + '%";
                      string log_like = sql_str(dbs_list[i].ToString().Trim()) + "log' + convert(varchar(4), m_date, 120) + '%";
                      // Counts the newest N full rows of this database. Example: N = 3 and full
                      // rows with ids 2, 5, 9, 12, 15 give the top three 15, 12, 9, so the count
                      // is 3.
                      string m_count = work_local.GetFieldValue("SELECT COUNT(*) AS m_count FROM (SELECT TOP " + clear_maxnumber.Trim() + " id  FROM backtable_" + _workname.Trim() + " WHERE (flag = 1) and backname like '" + full_like + "' ORDER BY id DESC) DERIVEDTBL", "m_count");
                      // With fewer than N full backups nothing is old enough to delete.
                      if (Convert.ToInt32(m_count) == Convert.ToInt32(clear_maxnumber.Trim()))
                      {
                          // The lowest id among the newest N is the cutoff; in the example it is
                          // 9, so full backup 9 and the logs after it are kept.
                          string m_last_id = work_local.GetFieldValue("SELECT MIN(id) AS id FROM backtable_" + _workname.Trim() + " WHERE (id IN (SELECT TOP " + clear_maxnumber + " id FROM backtable_" + _workname.Trim() + " WHERE(flag = 1) and backname like '" + full_like + "' ORDER BY id DESC))", "id");
                          if (m_last_id.Trim() != "")
                          {
                              // Every row of this database below the cutoff, full or log, is
                              // chosen. In the example those are the rows with id < 9.
                              ArrayList id_list = work_local.GetFieldValueList("select id from backtable_" + _workname.Trim() + " where id<" + m_last_id + " and ((flag = 1 and backname like '" + full_like + "') or (flag = 2 and backname like '" + log_like + "')) order by id", "id");
                              for (int m = 0; m < id_list.Count; m++)
                              {
                                  // Each chosen row's file name is read back and a
                                  // "[file_del_info]" request naming remotepath\name goes to the
                                  // standby; a blank name is skipped.
                                  string file_name = work_local.GetFieldValue("select backname from backtable_" + _workname.Trim() + " where id='" + sql_str(id_list[m].ToString()) + "'", "backname");
                                  if (file_name.Trim() != "")
                                  {
                                      file_client.send_del_file_info(remoteip, remoteport, "[file_del_info]" + remotepath + "\\" + file_name);
                                  }
                              }
                          }
                      }
                  }
              }
          }
          catch (Exception ex)
          {
              // Any failure, including a non-numeric count, is logged and ends this round of
              // cleanup.
              DbHelper.write_log("自动清理数据:" + ex.Message.ToString());
          }
      }
      //线程关闭
      public void thread_close()
      {
          // Removes the job's databases from the running list. For the incremental type it then
          // takes one last log backup of each database, records it with flag 2 and sends it once
          // with no retry. Finally it shows the stopped status.
          try
          {
              del_cnn_run_backup_db_list(DbHelper.run_backup_data_list, dbs_list);
              // Same stamp form as in sync_work, so the final log files follow the naming that
              // auto_clear_data matches.
              string backup_time1 = DateTime.Now.ToString().Replace("-", "").Replace(":", "").Replace(" ", "").Trim();
              if (backup_type.Trim() == "增量")
              {
                  for (int i = 0; i < dbs_list.Count; i++)
                  {
                      string f_mdf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();
                      string f_ldf = work_local.GetMasterFieldValue("SELECT name FROM " + dbs_list[i].ToString() + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();
                      work_local.ENQCC("BACKUP LOG " + dbs_list[i].ToString().Trim() + " TO DISK = '" + sql_str(local_path + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time1) + "'");
                      work_local.ENQCC("use msdb exec sp_delete_database_backuphistory  '" + sql_str(dbs_list[i].ToString().Trim()) + "'");
                      work_local.ENQ("insert into backtable_" + _workname + "(backname,flag,f_mdf,f_ldf)values('" + sql_str(dbs_list[i].ToString().Trim() + "log" + backup_time1) + "',2,'" + sql_str(f_mdf.Trim()) + "','" + sql_str(f_ldf.Trim()) + "')");
                      tran_client.Send_dbs_file(local_path + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time1, remotepath + "\\" + dbs_list[i].ToString().Trim() + "log" + backup_time1, remoteip, remoteport, "[get_cre_mssql_backup_db]");
                  }
              }
              msg = "任务停止.";
              thread_sync_change();
          }
          catch (Exception ex)
          {
              DbHelper.write_log(ex.Message.ToString());
          }
      }

      /// <summary>
      /// Runs change() on the thread of the form that owns the grid.
      /// </summary>
      private void thread_sync_change()
      {
          MethodInvoker mi = new MethodInvoker(change);
          DbHelper.on_form_thread("Db_Backup_Work_Form", mi);
      }
      private void change()
      {
          // Writes msg and start_time into columns 4 and 5 of each grid row whose column 1 equals
          // the job name, ignoring case and surrounding spaces. Any exception is swallowed and the
          // update is skipped, for example when the form is not open and OpenForms returns null.
          try
          {
              DataGridView DataGridView1 = (DataGridView)Application.OpenForms["Db_Backup_Work_Form"].Controls["dataGridView1"];
              if (DataGridView1 != null)
              {
                  for (int i = 0; i < DataGridView1.RowCount; i++)
                  {
                      if (DataGridView1.Rows[i].Cells[1].Value.ToString().Trim().ToLower() == _workname.Trim().ToLower())
                      {
                          DataGridView1.Rows[i].Cells[4].Value = msg;
                          DataGridView1.Rows[i].Cells[5].Value = start_time;
                      }
                  }
              }
          }
          catch { }
      }
      //增加执行中的同步任务列表
      private void add_cnn_run_backup_db_list(System.Collections.ArrayList cnn_run_backup_data_list, System.Collections.ArrayList _dbs_backup_list)
      {
          // Remove followed by Add keeps one entry per name, moved to the end, so a restart adds
          // no duplicate; names held by a sync job are not added.
          for (int i = 0; i < _dbs_backup_list.Count; i++)
          {
              if (DbHelper.run_sync_data_list.IndexOf(_dbs_backup_list[i].ToString()) < 0)
              {
                  cnn_run_backup_data_list.Remove(_dbs_backup_list[i].ToString());
                  cnn_run_backup_data_list.Add(_dbs_backup_list[i].ToString());
              }
          }
      }
      //删除执行中的同步任务列表
      private void del_cnn_run_backup_db_list(System.Collections.ArrayList cnn_run_backup_data_list, System.Collections.ArrayList _dbs_backup_list)
      {
          for (int i = 0; i < _dbs_backup_list.Count; i++)
          {
              // ArrayList.Remove drops the first equal entry and does nothing when the name is
              // absent.
              cnn_run_backup_data_list.Remove(_dbs_backup_list[i].ToString());
          }
      }
      //SQL字符串值转义
      private static string sql_str(string value)
      {
          // Doubles single quotes for SQL string literals, so a'b becomes a''b; null is returned
          // as null. Used only for values placed between single quotes.
          return value == null ? value : value.Replace("'", "''");
      }
      #endregion
  }
}
