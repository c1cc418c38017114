using System;
using System.Threading;

namespace sytemex
{
    /// <summary>The database backup tasks: full and log backups sent to a standby (Work_dbs_Backup_Class).</summary>
    public class Db_Backup_Work_Form : Work_List_Form
    {
        public Db_Backup_Work_Form() : base("Db_Backup_Work_Form", "数据库备份任务", "数据库备份") { }

        protected override void create_work()
        {
            new Db_Work_Create_Form(work_type).Show();
        }

        protected override ThreadStart work(string workname, string backup_dbs)
        {
            return new Work_dbs_Backup_Class(workname, backup_dbs).sync_work;
        }

        /// <summary>Stops the task, then thread_close takes the last log backup of an incremental task.</summary>
        protected override void stop_work(string workname)
        {
            lock (Work_dbs_Backup_Class.work_brak_lock) Work_dbs_Backup_Class.work_brak_str += workname + "[***]";
            string dbs = DbHelper.work_field(workname, "backup_dbs");
            new Thread(new Work_dbs_Backup_Class(workname, dbs).thread_close) { IsBackground = true }.Start();
        }

        protected override void delete_work(string workname)
        {
            try { new local().ENQ("drop table [backtable_" + workname.Replace("]", "]]") + "]"); }
            catch (Exception e) { DbHelper.write_log(e.Message); }
        }
    }
}
