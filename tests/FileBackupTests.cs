using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A file backup task run by Work_File_Backup_Class against the standby.</summary>
    public class FileBackupTests
    {
        public FileBackupTests() { Stack.Sql(); }


        [Fact]
        public void Changed_files_land_in_a_dated_folder_and_expired_ones_merge_back()
        {
            string top = Path.Combine(Path.GetTempPath(), "bk" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string src = Path.Combine(top, "data"), remote = top + "_remote";
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(remote);
            File.WriteAllText(Path.Combine(src, "x.txt"), "x1");
            File.WriteAllText(Path.Combine(src, "y.txt"), "y1");
            File.WriteAllText(Path.Combine(src, "z.txt"), "z1");
            string name = FileSyncTests.NewTask("文件备份", src + "[***]", remote);
            local l = new local();
            l.ENQ("update sql_backup_sync_t set xx3='1', backup_time='2秒', xx4='永久保留' where workname=@p0", name);
            l.ENQ("create table [filetable_" + name + "](id int identity(1,1) primary key, fileinfo nvarchar(1000), sourefileinfo nvarchar(1000), oldfile nvarchar(1000), FileorDir int, m_date datetime default getdate(), f_enable nvarchar(10) default '')");
            Thread t = new Thread(new sytemex.Work_File_Backup_Class(name, src + "[***]").sync_work) { IsBackground = true };
            t.Start();
            try
            {
                Assert.True(Stack.WaitFor(() => File.Exists(Path.Combine(remote, "data", "z.txt")), 20));
                Thread.Sleep(1000);
                File.WriteAllText(Path.Combine(src, "x.txt"), "x2");
                File.Delete(Path.Combine(src, "y.txt"));
                Func<string> dated = () => Directory.GetDirectories(remote).FirstOrDefault(d => Path.GetFileName(d).StartsWith("data2"));
                Assert.True(Stack.WaitFor(() => dated() != null && File.Exists(Path.Combine(dated(), "delback_tmp.log")), 30));
                Assert.Equal("x2", File.ReadAllText(Path.Combine(dated(), "data", "x.txt")));
                Assert.False(File.Exists(Path.Combine(dated(), "data", "z.txt")));
                Assert.Contains("y.txt", File.ReadAllText(Path.Combine(dated(), "delback_tmp.log")));
                Assert.Contains("/data/x.txt", l.GetFieldValueList("select fileinfo from [filetable_" + name + "]", "fileinfo").ToArray());

                // A later period compares with the newest copy, so x.txt is not sent again.
                string folder = dated();
                File.WriteAllText(Path.Combine(src, "w.txt"), "w");
                Func<string> later = () => Directory.GetDirectories(remote).FirstOrDefault(d => d != folder && File.Exists(Path.Combine(d, "data", "w.txt")));
                Assert.True(Stack.WaitFor(() => later() != null, 30));
                Assert.False(File.Exists(Path.Combine(later(), "data", "x.txt")));

                // Kept no days: a pass of the restarted task clears the dated folders into the base copy.
                sytemex.Work_File_Backup_Class.work_brak_str += name + "[***]";
                Assert.True(t.Join(20000));
                l.ENQ("update sql_backup_sync_t set xx4='保留0天' where workname=@p0", name);
                t = new Thread(new sytemex.Work_File_Backup_Class(name, src + "[***]").sync_work) { IsBackground = true };
                t.Start();
                Assert.True(Stack.WaitFor(() => !Directory.Exists(folder), 30));
                Assert.Equal("x2", File.ReadAllText(Path.Combine(remote, "data", "x.txt")));
                Assert.False(File.Exists(Path.Combine(remote, "data", "y.txt")));
            }
            finally { sytemex.Work_File_Backup_Class.work_brak_str += name + "[***]"; }
            Assert.True(t.Join(20000));
        }
    }
}
