/*
 * Hooks the file sync task type into Work_List_Form. Creating or editing a task opens the first
 * wizard page; an edit first stores the task's saved source folders for that page to read.
 * Stopping appends the name to a shared stop string under its lock. Deleting removes the task's
 * temporary .mdb file.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The file sync tasks: each keeps folders mirrored on a standby (Work_File_Sync_Class).</summary>
    public class File_Sync_Work_Form : Work_List_Form
    {
        public File_Sync_Work_Form() : base("File_Sync_Work_Form", "文件同步任务", "文件同步") { }

        protected override void create_work()
        {
            new File_Sync_Work_Source_Form().Show();
        }

        protected override void edit_work(string workname)
        {
            // Must be set before create_work, because the source page reads it in its Load
            // handler.
            DbHelper.edit_work_source_path = DbHelper.work_field(workname, "backup_dbs");
            create_work();
        }

        protected override ThreadStart work(string workname, string backup_dbs)
        {
            return new Work_File_Sync_Class(workname, backup_dbs).sync_work;
        }

        protected override void stop_work(string workname)
        {
            lock (Work_File_Sync_Class.work_brak_lock) Work_File_Sync_Class.work_brak_str += workname + "[***]";
        }

        protected override void delete_work(string workname)
        {
            // File.Delete does not throw when the file is missing. Other failures are logged.
            try { File.Delete(Application.StartupPath + "\\sy_f_tmp\\tempf_" + workname + ".mdb"); }
            catch (System.Exception e) { DbHelper.write_log(e.Message); }
        }
    }
}
