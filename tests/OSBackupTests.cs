using System;
using System.IO;
using System.Threading;
using Xunit;

namespace tests
{
    /// <summary>An operating-system backup task run by Work_OS_Backup_Class on a machine without a C: drive.</summary>
    public class OSBackupTests
    {
        public OSBackupTests() { Stack.Sql(); }

        [Fact]
        public void Run_meets_the_missing_system_drive_logs_it_and_stops_on_its_flag()
        {
            string name = "os" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dest = Path.Combine(Path.GetTempPath(), name) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dest);
            local l = new local();
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,remote_tmp,backup_time,xx1,work_type) values(@p0,'C:\\[***]',@p1,'1天','永久保留','操作系统备份')", name, dest);
            Thread t = new Thread(new sytemex.Work_OS_Backup_Class(name, "C:\\[***]").sync_work) { IsBackground = true };
            t.Start();
            string[] dated = new string[0];
            for (int i = 0; i < 100 && dated.Length == 0; i++) { Thread.Sleep(100); dated = Directory.GetDirectories(dest, "系统*"); }
            Assert.Single(dated);
            Assert.Empty(Directory.GetFileSystemEntries(dated[0]));
            Thread.Sleep(1000);
            Assert.NotEqual("", l.GetFieldValue("select log_text from log_table where log_type='操作系统备份' and log_text like @p0", "log_text", "%sys%"));
            sytemex.Work_File_Sync_Class.work_brak_str += name + "[***]";
            Assert.True(t.Join(10000));
        }
    }
}
