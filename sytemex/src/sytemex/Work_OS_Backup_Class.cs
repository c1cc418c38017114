/*
 * Backs up the C:\ drive into a new time-named folder under a remote path, repeats on a timer,
 * reports progress to a grid row and prunes old backup folders. The constructor loads the task's
 * remote folder, wait time and retention from sql_backup_sync_t. sync_work then loops: bwork
 * counts the files, then copies each source tree through DirSearch. Between runs it waits
 * backup_time in 2 s steps, checking Work_File_Sync_Class.work_brak_str for this task's stop
 * marker, and calls Clear_Dir about every two hours of waiting. Where listing, copying or deleting
 * is refused, the methods grant the current user Modify in the ACL, retry, then remove the rule.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Management;
using System.Data;
using System.Security.AccessControl;
using System.Security.Principal;

namespace sytemex
{
    /// <summary>
    /// sync_work loops until its stop marker appears or an exception occurs, so the thread that
    /// calls it is held for the whole life of the task.
    /// </summary>
    public class Work_OS_Backup_Class
    {
        /// <summary>
        /// Files found under the first source by GetFile_Count; bwork resets it to 0 before each
        /// count.
        /// </summary>
        private int totalFile;
        public static string work_brak_str = "";
        //共同变量
        private string _workname;

        //单独变量
        private int jd_int;
        /// <summary>
        /// restoresum is the counted total and step the number of files handled so far; jsbf
        /// divides them for the percentage it shows.
        /// </summary>
        private double restoresum;
        private double step;

       local work_local = new local();
       /// <summary>
       /// Status text set by the copy and wait steps; change writes it into column 4 of the task's
       /// grid row.
       /// </summary>
       private string msg = "";
       private string start_time = "";
       /// <summary>
       /// Wait between runs in milliseconds: sync_work's wait loop subtracts 2000 for each 2 s
       /// sleep.
       /// </summary>
       private string backup_time = "";
       /// <summary>
       /// Days of backups to keep, as text; Clear_Dir converts it to an int only when it meets a
       /// new date.
       /// </summary>
       private string clear_data_day = "";
       /// <summary>
       /// Source roots. sync_work requires the first one to be C:\, and bwork counts files only
       /// under that first one.
       /// </summary>
       private ArrayList files_list = new ArrayList();
       //单独变量

       Tran_Client tran_client = new Tran_Client();
       File_Sync_Client_Class file_s_client = new File_Sync_Client_Class();

       private string remoteip = "";
       private string remoteport = "";
       private string remotepath = "";
       ArrayList reli = new ArrayList();
       DbHelper oracle_alter_oper = new DbHelper();
       private string remote_time_path = "";//远程加入时间的路径
       /// <summary>
       /// source_path and remote_time_path are set by bwork for each source before DirSearch runs;
       /// DirSearch replaces source_path in every path with the target folder built from
       /// remote_time_path.
       /// </summary>
       private string source_path = "";
       /// <summary>
       /// Any failure while loading settings is logged, and the fields loaded up to that point are
       /// kept; an empty files_list then makes sync_work fail at its first check.
       /// </summary>
       public Work_OS_Backup_Class(string workname, string _files_str)
       {
           try
           {
               _workname = workname;

               // workname goes through sql_str, so a quote in the name cannot end the SQL literal
               // early.
               remotepath = work_local.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "remote_tmp");

               DbHelper b = new DbHelper();
               files_list = b.get_dbs(_files_str);
               string timer_str = work_local.GetFieldValue("select backup_time from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "backup_time");
               backup_time = b.time_result(timer_str);

               string cdd_str1 = work_local.GetFieldValue("select xx1 from sql_backup_sync_t where workname='" + sql_str(workname) + "'", "xx1");
               // Removes the words around the number, e.g. stored text "保留7天" becomes "7".
               clear_data_day = cdd_str1.Replace("保留", "").Replace("天", "");


           }
           catch (Exception ee)
           {
               DbHelper.write_log(ee.Message.ToString());
           }
       }
       /// <summary>
       /// Doubles each single quote for use inside a SQL string literal, e.g. a'b becomes a''b;
       /// null becomes an empty string.
       /// </summary>
       private static string sql_str(string s)
       {
           return s == null ? "" : s.Replace("'", "''");
       }
       public void sync_work()
       {
          
           try
           {
               // Clears any stop marker left from an earlier run so this run is not stopped at
               // once; the lock is the one shared with other code that edits the marker string.
               lock (Work_File_Sync_Class.work_brak_lock) Work_File_Sync_Class.work_brak_str = Work_File_Sync_Class.work_brak_str.Replace(_workname + "[***]", "");
               // A null name skips the whole task. Only the first source is checked below, and an
               // empty list throws there, which the outer catch logs.
               if (_workname != null)
               {
                 
                   //验证数据
                   if (files_list[0].ToString().ToUpper() != "C:\\")
                   {
                       MessageBox.Show("对不起，备份操作系统路径错误!", "优备");
                       return;
                   }
                  
                   // Set once per sync_work call and written to the grid with every status update.
                   start_time = DateTime.Now.ToString();
                   QYMLIDLL_USE.bootfile_modify();//允许备份启动项

                   while (true)
                   {

                       msg = "正在准备备份...";
                       thread_sync_change();
                       // The break in the wait loop leaves only that loop; this check then ends
                       // the outer loop on the next pass, after the extra 2 s sleep.
                       if (Work_File_Sync_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                       {
                           msg = "任务停止.";
                           thread_sync_change();
                           break;
                       }
                     
                       bwork();
                       // backup_time must be numeric, or Convert throws and the outer catch ends
                       // the task. E.g. 600000 gives 300 passes of 2 s, ten minutes.
                       long xhsj = Convert.ToInt64(backup_time);
                       long wait_steps = 1;
                       for (long i = xhsj; i > 0; i = i - 2000)
                       {
                           if (Work_File_Sync_Class.work_brak_str.IndexOf(_workname + "[***]") >= 0)
                           {
                               msg = "任务停止.";
                               thread_sync_change();
                               break;
                           }
                           msg = "本次备份完成,准备下次备份中...";
                           thread_sync_change();
                           System.Threading.Thread.Sleep(2000);
                           wait_steps = wait_steps + 1;
                           // wait_steps starts at 1, so it reaches 3600 after 3599 sleeps of 2 s,
                           // about 7198 s or two hours of waiting. Pruning happens only during
                           // waits, so waits shorter than that never prune.
                           if (wait_steps == 3600)
                           {
                               if (clear_data_day != "永久保留")
                               {
                                   this.Clear_Dir(remotepath, clear_data_day);
                               }
                               wait_steps = 1;
                           }
                       }

                       // Adds a further 2 s between the end of the wait and the next run.
                       System.Threading.Thread.Sleep(2000);
                   }


               }
           }
           catch (Exception ee)
           {
               // Any exception, whether from a bad setting or from bwork, is logged and ends the
               // task.
               DbHelper.write_log(ee.Message.ToString());
           }
       }
       /// <summary>
       /// Grants the current user Modify on p and tries one recursive delete. If that fails, it
       /// deletes files one by one, granting Modify on each file it cannot delete, then recurses
       /// into subfolders. Every error is swallowed, so the caller cannot tell whether p is gone.
       /// </summary>
       public void DelAllFiles(string p) //彻底删除一个文件夹 
       {
           try
           {


               DirectoryInfo di = new System.IO.DirectoryInfo(p);
               // Add the current user to the Access Control List (ACL).
               // Get the Windows account name of the current user.
               string Account = Environment.UserName;
               FileSystemAccessRule Rule = new FileSystemAccessRule(Account, FileSystemRights.Modify, AccessControlType.Allow);
               // Get the ACL from the directory.
               DirectorySecurity DirSecurity = di.GetAccessControl();
               // Add the access rule to the ACL.
               DirSecurity.AddAccessRule(Rule);
               // Set the updated ACL on the directory.
               di.SetAccessControl(DirSecurity);




               try
               {
                   di.Attributes = FileAttributes.Normal;
                   di.Delete(true);
               }
               catch
               {
                   // Reached only when the recursive delete fails; this path does not delete p
                   // itself, and Clear_Dir deletes it after this returns.
                   foreach (FileInfo file in di.GetFiles())
                   {
                       string filepathname = file.FullName;
                       try
                       {
                           file.Attributes = FileAttributes.Normal;
                           file.Delete();
                       }
                       catch
                       {
                           try
                           {
                               FileInfo k = new FileInfo(filepathname);
                               FileSecurity fs1 = k.GetAccessControl();

                               fs1.AddAccessRule(Rule);
                               k.SetAccessControl(fs1);

                               k.Attributes = FileAttributes.Normal;
                               k.Delete();

                               fs1.RemoveAccessRule(Rule);
                               k.SetAccessControl(fs1);

                           }
                           catch
                           {
                           }
                       }
                       // 10 ms pause per file, so 1,000 files add at least 10 s.
                       System.Threading.Thread.Sleep(10);
                   }

                   foreach (DirectoryInfo subdi in di.GetDirectories())
                   {
                       this.DelAllFiles(subdi.FullName);
                   }
                   // A second pass reaches any subfolders still present after the first pass.
                   foreach (DirectoryInfo subdi in di.GetDirectories())
                   {
                       this.DelAllFiles(subdi.FullName);
                   }
               }
               // If p was deleted above, reading its ACL throws and the outer catch ends the
               // method silently, so the rule is removed only while p still exists.
               DirSecurity = di.GetAccessControl();
               DirSecurity.RemoveAccessRule(Rule);
               di.SetAccessControl(DirSecurity);


           }
           catch (Exception e)
           {
           }
       }
       /// <summary>
       /// Keeps the subfolders of p whose last write dates fall on the day_count most recent
       /// distinct dates and deletes the rest. Trace with day_count 2 and one folder on each of
       /// days 1, 3, 4 and 5: walking back from day 5, day 5 and then day 4 are kept (kept_days
       /// becomes 2, then 3), and days 3 and 1 go to del_times. With no subfolders the [0] access
       /// throws, and all errors are swallowed.
       /// </summary>
       public void Clear_Dir(string p, string day_count)//p 路径，day_count天数
       {
           try
           {
               ArrayList arr_max_min = new ArrayList();
               ArrayList del_times = new ArrayList();
               // Only direct subfolders are examined; files lying in p itself are left alone.
               string[] path_list = Directory.GetDirectories(p);
               for (int i = 0; i < path_list.Length; i++)
               {
                   DirectoryInfo di2 = new DirectoryInfo(path_list[i].ToString());
                   // Kept as dates, so the sort below orders them in time and not as text.
                   arr_max_min.Add(di2.LastWriteTime);
               }
               arr_max_min.Sort();

               // The date of the first sorted entry is the starting reference; entries on that
               // same date never differ from it while it stays the reference, so they are not
               // added to del_times.
               DateTime dt1 = Convert.ToDateTime(arr_max_min[0].ToString());
               string date_tmp_str = dt1.ToShortDateString();
               int kept_days = 1;
               // Walks from the last sorted entry back. Each entry on a new date counts as one
               // kept day until day_count days are counted; after that, entries whose date differs
               // from the last kept date go to del_times for deletion.
               for (int q = arr_max_min.Count - 1; q >= 0; q--)
               {
                   DateTime dt2 = Convert.ToDateTime(arr_max_min[q].ToString());
                   if (dt2.ToShortDateString() != date_tmp_str)
                   {
                       // day_count is parsed here each time a new date is met; text that is not a
                       // number throws before any folder is deleted.
                       if (kept_days <= Convert.ToInt32(day_count))
                       {
                           kept_days = kept_days + 1;
                           DateTime dt3 = Convert.ToDateTime(arr_max_min[q].ToString());
                           date_tmp_str = dt3.ToShortDateString();
                       }
                       else
                       {
                           del_times.Add(arr_max_min[q].ToString());
                       }


                   }
               }

               // Folders are matched to del_times by the text form of their last write time, so
               // folders whose times print the same are treated alike.
               for (int i = 0; i < path_list.Length; i++)
               {

                   DirectoryInfo di2 = new DirectoryInfo(path_list[i].ToString());
                   arr_max_min.Add(di2.LastWriteTime.ToString());
                   for (int j = 0; j < del_times.Count; j++)
                   {
                       if (del_times[j].ToString() == di2.LastWriteTime.ToString())
                       {
                           try
                           {
                               this.DelAllFiles(path_list[i].ToString());
                               // DelAllFiles does not report failure, so the folder is deleted
                               // again here, recursively. An exception here is ignored and the
                               // remaining del_times entries are still compared.
                               Directory.Delete(path_list[i].ToString(), true);
                               break;
                           }
                           catch
                           {
                           }
                       }
                   }
               }
           }
           catch (Exception)
           {
           }
       }
     
       /// <summary>
       /// Counts the files under the first source for the percentage, then, for each source,
       /// creates a target folder named from the source and the time, and copies the tree into it
       /// with DirSearch.
       /// </summary>
       private void bwork()//操作系统备份
       {
           totalFile = 0;
           DirectoryInfo dirInfo = new DirectoryInfo(files_list[0].ToString().Trim());//假设此文件不会被锁定
           // The tree is walked once to count before it is walked again to copy, so each run reads
           // it twice.
           GetFile_Count(dirInfo);
           restoresum = totalFile;
           step = 0;
           msg = "系统正在备份中...";
           thread_sync_change();
                       for (int i = 0; i < files_list.Count; i++)
                       {
                           source_path = files_list[i].ToString();
                           // The name is the text after the last backslash plus the current time
                           // in the program's own format, whatever the culture, with ':' replaced
                           // by ';', since ':' cannot be used in a folder name, e.g. "12:30:05"
                           // becomes "12;30;05". For "C:\" the text after the backslash is empty,
                           // so only the time is used.
                           remote_time_path = files_list[i].ToString().Substring(files_list[i].ToString().LastIndexOf("\\")+1) + DateTime.Now.ToString("yyyy-M-d H:mm:ss", System.Globalization.CultureInfo.InvariantCulture).Replace(":",";") ;
                           try
                           {
                               // remotepath and "系统" are joined with no separator, so the folder
                               // lands inside remotepath only when remotepath ends with a
                               // backslash. A failure here is ignored and the copy is still
                               // attempted.
                               Directory.CreateDirectory(remotepath.Trim() +"系统" + remote_time_path);
                           }
                           catch
                           {
                           }
                           this.DirSearch(files_list[i].ToString());
                       }

           msg = "本次备份完成,准备下次备份中...";
           thread_sync_change();

       }
       /// <summary>
       /// Copies sDir's files, then creates each subfolder at the target and recurses into it. E.g.
       /// with source_path "C:\" and remotepath "D:\bak\", "c:\Windows\a.dll" becomes
       /// "C:\Windows\a.dll", then "D:\bak\系统&lt;time&gt;\Windows\a.dll". Each recursive call has
       /// its own catch, so a failure in one subtree leaves its siblings to be copied.
       /// </summary>
       private void DirSearch(string sDir)//正过来=远程路径替换源路径===============
       {
           try
           {
           try
           {
               

               foreach (string f in Directory.GetFiles(sDir, "*.*"))
               {
                   step = step + 1;//百分比递增
                   jsbf();
                   string sourceall = "";//源文件
                   // The drive letter is uppercased so that Replace finds an uppercase source_path
                   // such as "C:\".
                   string source_f = f.Substring(0, 1);
                   source_f = source_f.ToUpper();
                   sourceall = source_f + f.Substring(1);

                   try
                   {
                       // Overwrites any existing target. If this copy fails, the current user gets
                       // Modify on the source file for a second copy, and the rule is removed
                       // afterwards; if that also fails, QYMLIDLL_USE.copyf is tried.
                       File.Copy(sourceall, sourceall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\").Trim(), true);
                   }
                   catch
                   {
                       try
                       {
                           string Account = Environment.UserName;
                           FileSystemAccessRule Rule = new FileSystemAccessRule(Account, FileSystemRights.Modify, AccessControlType.Allow);
                           FileInfo oldFileInfo = new FileInfo(sourceall);
                           FileSecurity security = oldFileInfo.GetAccessControl();
                           security.AddAccessRule(Rule);
                           oldFileInfo.SetAccessControl(security);
                           oldFileInfo.CopyTo(sourceall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\").Trim(), true);
                           security = oldFileInfo.GetAccessControl();
                           security.RemoveAccessRule(Rule);
                           oldFileInfo.SetAccessControl(security);
                       }
                       catch
                       {
                           QYMLIDLL_USE.copyf(sourceall, sourceall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\").Trim(),"COPY_KEY_PLACEHOLDER");
                       }
                   }

                   // 10 ms pause per file, so 10,000 files add at least 100 s to a run.
                   System.Threading.Thread.Sleep(10);
               }

               foreach (string d in Directory.GetDirectories(sDir))
               {
                   string dirall = "";//源路径
                   string source_d = d.Substring(0, 1);
                   source_d = source_d.ToUpper();
                   dirall = source_d + d.Substring(1); 
                   try
                   {
                       // The target folder is created before recursing, so empty source folders
                       // are reproduced too; a failure here is ignored.
                       Directory.CreateDirectory(dirall.Replace(source_path.Trim(), remotepath.Trim() +"系统"+ remote_time_path + "\\"));
                   }
                   catch { }
                   System.Threading.Thread.Sleep(10);
                   DirSearch(d);
               }
           }
           catch (Exception)
           {
               // Reached when listing sDir fails. The current user gets Modify on sDir, the same
               // copy is repeated through DirectoryInfo, and the rule is then removed. A failure
               // here goes to the outer catch, which writes the error to both logs.
               DirectoryInfo di = new DirectoryInfo(sDir);
               // Add the current user to the Access Control List (ACL).
               // Get the Windows account name of the current user.
               string Account = Environment.UserName;
               FileSystemAccessRule Rule = new FileSystemAccessRule(Account, FileSystemRights.Modify, AccessControlType.Allow);
               // Get the ACL from the directory.
               DirectorySecurity DirSecurity = di.GetAccessControl();
               // Add the access rule to the ACL.
               DirSecurity.AddAccessRule(Rule);
               // Set the updated ACL on the directory.
               di.SetAccessControl(DirSecurity);


               foreach (FileInfo f in di.GetFiles())
               {
                   step = step + 1;//百分比递增
                   jsbf();
                   string sourceall = "";//源文件
                   string source_f = f.FullName.Substring(0, 1);
                   source_f = source_f.ToUpper();
                   sourceall = source_f + f.FullName.Substring(1);

                   try
                   {
                       File.Copy(sourceall, sourceall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\").Trim(), true);
                   }
                   catch
                   {
                       try
                       {
                           FileInfo oldFileInfo = new FileInfo(sourceall);
                           FileSecurity security = oldFileInfo.GetAccessControl();
                           security.AddAccessRule(Rule);
                           oldFileInfo.SetAccessControl(security);
                           oldFileInfo.CopyTo(sourceall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\").Trim(), true);
                           security.RemoveAccessRule(Rule);
                           oldFileInfo.SetAccessControl(security);
                       }
                       catch
                       {
                           QYMLIDLL_USE.copyf(sourceall, sourceall.Replace(source_path.Trim(), remotepath.Trim() +"系统"+ remote_time_path + "\\").Trim(), "COPY_KEY_PLACEHOLDER");
                       }
                   }

                   System.Threading.Thread.Sleep(10);
               }
               foreach (DirectoryInfo d in di.GetDirectories())
               {
                   string dirall = "";//源路径
                   string source_d = d.FullName.Substring(0, 1);
                   source_d = source_d.ToUpper();
                   dirall = source_d + d.FullName.Substring(1); 
                   try
                   {
                       Directory.CreateDirectory(dirall.Replace(source_path.Trim(), remotepath.Trim()+"系统" + remote_time_path + "\\"));
                   }
                   catch { }
                   System.Threading.Thread.Sleep(10);
                   DirSearch(d.FullName);
               }
               DirSecurity = di.GetAccessControl();
               DirSecurity.RemoveAccessRule(Rule);
               di.SetAccessControl(DirSecurity);



           }
           }
           catch (Exception e)
           {
               DbHelper.write_log("sys29" + e.Message.ToString());
               DbHelper.add_log("操作系统备份", "sys29" + e.Message.ToString());
           }
       }
       /// <summary>
       /// Shows progress as step / restoresum in whole percent, e.g. 250 of 1000 gives "25%". A
       /// zero count skips the update, and once the text contains "100%" it stays until bwork
       /// replaces msg.
       /// </summary>
       private void jsbf()
       {
               if (restoresum != 0 && msg.Trim().IndexOf("100%") < 0)
               {
                   double percent = (step / restoresum * 100);
                   msg = "系统正在备份中..." + percent.ToString("0") + "%";
                   thread_sync_change();
               }
       }
       /// <summary>
       /// Runs change on the thread of the task list form that owns the grid, or directly when
       /// that form is not open or this is already its thread.
       /// </summary>
       private void thread_sync_change()
       {
           MethodInvoker inv = new MethodInvoker(change);
           DbHelper.on_form_thread("OS_Backup_Work_Form", inv);
       }
   
       /// <summary>
       /// Writes msg and start_time into columns 4 and 5 of each row whose column 1 matches the
       /// task name, ignoring case and surrounding spaces. If the form is not open, the lookup
       /// returns null and the resulting exception is swallowed. A null cell value is swallowed the
       /// same way and stops the scan at that row.
       /// </summary>
       private void change()
       {
           try
           {
               DataGridView dg = (DataGridView)Application.OpenForms["OS_Backup_Work_Form"].Controls["dataGridView1"];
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
           catch { }
       }
       /// <summary>
       /// Adds the file count of dirInfo and of all folders below it to totalFile; a missing folder
       /// adds nothing. When listing files fails, the current user gets Modify on the folder, the
       /// count and recursion are retried, and the rule is removed.
       /// </summary>
       private void GetFile_Count(DirectoryInfo dirInfo)
       {
           if (dirInfo == null || !dirInfo.Exists)
               return;
           FileInfo[] fileInfo = null;
           try
           {
               fileInfo = dirInfo.GetFiles();
               totalFile += fileInfo.Length;

           }
           catch
           {
           }
           if (fileInfo != null)
           {
               // This GetDirectories call is outside any catch, so a failure here goes up through
               // the recursive calls and bwork to sync_work's catch, which logs it and ends the
               // task.
               foreach (DirectoryInfo subInfo in dirInfo.GetDirectories())
               {
                   GetFile_Count(subInfo);
               }
           }

           else 
           {   // Add the current user to the Access Control List (ACL).
               // Get the Windows account name of the current user.
               string Account = Environment.UserName;
               FileSystemAccessRule Rule = new FileSystemAccessRule(Account, FileSystemRights.Modify, AccessControlType.Allow);
               // Get the ACL from the directory.
               DirectorySecurity DirSecurity = dirInfo.GetAccessControl();
               // Add the access rule to the ACL.
               DirSecurity.AddAccessRule(Rule);
               // Set the updated ACL on the directory.
               dirInfo.SetAccessControl(DirSecurity);

               // A failure in this retry is ignored; files already added stay counted and any
               // folders not yet reached are skipped.
               try
               {
                   totalFile += dirInfo.GetFiles().Length;
                   foreach (DirectoryInfo subInfo in dirInfo.GetDirectories())
                   {
                       GetFile_Count(subInfo);
                   }
               }
               catch (Exception e)
               {
               }
               DirSecurity = dirInfo.GetAccessControl();
               DirSecurity.RemoveAccessRule(Rule);
               dirInfo.SetAccessControl(DirSecurity);
           }
       }
    }
}
