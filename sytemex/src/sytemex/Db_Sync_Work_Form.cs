/*
 * Hooks the database sync task type into Work_List_Form. Creating a task opens
 * Db_Work_Create_Form, running one wraps Work_Sync_Class.sync_work, and stopping one appends the
 * name plus "[***]" to the shared stop string under its lock.
 */
using System.Threading;

namespace sytemex
{
    /// <summary>The database sync tasks: each mirrors databases to a standby (Work_Sync_Class).</summary>
    public class Db_Sync_Work_Form : Work_List_Form
    {
        public Db_Sync_Work_Form() : base("Db_Sync_Work_Form", "数据库同步任务", "数据库同步") { }

        protected override void create_work()
        {
            new Db_Work_Create_Form(work_type).Show();
        }

        protected override ThreadStart work(string workname, string backup_dbs)
        {
            return new Work_Sync_Class(workname, backup_dbs).sync_work;
        }

        protected override void stop_work(string workname)
        {
            lock (Work_Sync_Class.work_brak_lock) Work_Sync_Class.work_brak_str += workname + "[***]";
        }
    }
}
