using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A database backup task's stored data: export of the management screen and the restore screen's worker.</summary>
    public class DataManageTests
    {
        public DataManageTests() { Stack.Sql(); }

        static void Set(object form, string control, string property, object value)
        {
            object c = Screens.Field<object>(form, control);
            c.GetType().GetProperty(property).SetValue(c, value, null);
        }

        static string Dir(string tag)
        {
            string d = Path.Combine(Path.GetTempPath(), tag + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>A database backup task on the in-process standby, with its backup table.</summary>
        static string NewTask(string backup_type, string dbs, string remote)
        {
            FileSyncTests.Standby();
            string name = "dm" + Guid.NewGuid().ToString("N").Substring(0, 8);
            local l = new local();
            l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time) values(@p0,@p1,'数据库备份','127.0.0.1',@p2,@p2,@p3,'1小时')", name, dbs, remote, backup_type);
            l.ENQ("create table [backtable_" + name + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
            return name;
        }

        [Fact]
        public void Export_starts_at_the_lowest_of_the_databases_last_full_backups_before_the_chosen_start()
        {
            string remote = Dir("dmr"), export = Dir("dme");
            string name = NewTask("全备", "d[***]e[***]", remote);
            local l = new local();
            DateTime now = DateTime.Now;
            // The round ten days back backs up both databases, e a few seconds after d, as the worker writes them.
            string[] db = { "d", "d", "e", "d", "d" };
            DateTime[] when = { now.AddDays(-20), now.AddDays(-10), now.AddDays(-10).AddSeconds(3), now, now.AddDays(10) };
            string[] file = new string[when.Length];
            for (int i = 0; i < when.Length; i++)
            {
                file[i] = db[i] + when[i].ToString("yyyyMMddHHmmss") + ".qm";
                File.WriteAllText(Path.Combine(remote, file[i]), "full " + i);
                l.ENQ("insert into [backtable_" + name + "](backname,flag,m_date) values(@p0,1,@p1)", file[i], when[i]);
            }
            sytemex.Db_Backup_DataManage_Form form = new sytemex.Db_Backup_DataManage_Form();
            form.Show();
            try
            {
                Set(form, "combox_work_Export", "Text", name);
                Set(form, "txt_export_path", "Text", export);
                Set(form, "export_date", "Value", now.AddDays(-5));
                Set(form, "export_date1", "Value", now.AddDays(5));
                using (Screens.Answerer a = new Screens.Answerer()) Screens.Click(form, "but_export_Click");
            }
            finally { form.Close(); }
            // From the lowest of d's and e's last fulls at or before the start, up to the first row at or after the end.
            Assert.Equal(new object[] { "", "1", "1", "1", "" }, l.GetFieldValueList("select f_enable from [backtable_" + name + "] order by id", "f_enable").ToArray());
            Assert.Equal(new[] { file[1], file[3], file[2] }, Directory.GetFiles(export, "*.qm").Select(Path.GetFileName).OrderBy(f => f).ToArray());
        }

        /// <summary>A database, named db or a new name, with a table t holding the value; its name.</summary>
        static string NewDb(string value, string db = null)
        {
            local l = new local();
            db = db ?? "rs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            l.ENQCC("create database " + db);
            l.ENQCC("create table [" + db + "].dbo.t(id int identity(1,1), v varchar(20))");
            l.ENQCC("insert into [" + db + "].dbo.t(v) values('" + value + "')");
            return db;
        }

        /// <summary>Backs db up into the task's folder and records it as the task does (flag 1 full
        /// <db><stamp>.qm, 2 log <db>log<stamp>); the file's name.</summary>
        static string Backup(string name, string db, string remote, int flag, DateTime when)
        {
            local l = new local();
            string file = db + (flag == 1 ? "" : "log") + when.ToString().Replace("-", "").Replace(":", "").Replace(" ", "") + (flag == 1 ? ".qm" : "");
            l.ENQCC("backup " + (flag == 1 ? "database" : "log") + " [" + db + "] to disk='" + remote + "\\" + file + "'");
            l.ENQ("insert into [backtable_" + name + "](backname,flag,f_mdf,f_ldf,m_date) values(@p0,@p1,@p2,@p3,@p4)", file, flag, db, db + "_log", when);
            return file;
        }

        static string[] Values(string db)
        {
            return new local().GetMasterFieldValueList("select v from [" + db + "].dbo.t order by id", "v").Cast<string>().ToArray();
        }

        /// <summary>Restores the databases, ticked in this order, to the given time, as the admin does on the restore screen.</summary>
        static void Restore(string name, string time, int dbs, params string[] ticked)
        {
            sytemex.Db_Backup_Restore_Form form = new sytemex.Db_Backup_Restore_Form();
            form.Show();
            try
            {
                Set(form, "combox_work", "Text", name);
                TreeView tv = Screens.Field<TreeView>(form, "treeView1");
                foreach (string db in ticked)
                    tv.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == db).Checked = true;
                Set(form, "textBox1", "Text", Dir("dml"));
                Set(form, "txt_time", "Text", time);
                FieldInfo msg = form.GetType().GetField("msg", BindingFlags.NonPublic | BindingFlags.Instance);
                using (Screens.Answerer a = new Screens.Answerer("需要更换"))
                {
                    Screens.Click(form, "but_restore_Click");
                    Stack.WaitFor(() => (string)msg.GetValue(form) == "数据恢复失败..." || a.Shown.Count(s => s == "数据恢复成功!") == dbs, 20);
                    Assert.Equal("数据恢复成功!", (string)msg.GetValue(form));
                }
            }
            finally { form.Close(); }
        }

        [Fact]
        public void Full_backup_restore_restores_every_ticked_database()
        {
            string remote = Dir("dmr");
            // b's name goes on from a's with a digit: b's backups are not a's.
            string a = NewDb("a1"), b = NewDb("b1", a + "2");
            string name = NewTask("全备", a + "[***]" + b + "[***]", remote);
            Backup(name, a, remote, 1, DateTime.Now.AddHours(-1));
            Backup(name, b, remote, 1, DateTime.Now.AddHours(-1));
            new local().ENQCC("insert into [" + a + "].dbo.t(v) values('a2')");
            new local().ENQCC("insert into [" + b + "].dbo.t(v) values('b2')");
            Restore(name, DateTime.Now.ToString(), 2, a, b);
            Assert.Equal(new[] { "a1" }, Values(a));
            Assert.Equal(new[] { "b1" }, Values(b));
        }

        [Fact]
        public void Log_restore_takes_each_database_to_the_chosen_time_even_one_without_logs()
        {
            string remote = Dir("dmr");
            DateTime now = DateTime.Now;
            string time = now.ToString();
            // a has a full backup and no log yet; b has logs before and after the chosen time.
            string a = NewDb("a1"), b = NewDb("b1");
            string name = NewTask("增量", a + "[***]" + b + "[***]", remote);
            Backup(name, a, remote, 1, now.AddHours(-4));
            new local().ENQCC("insert into [" + a + "].dbo.t(v) values('a2')");
            Backup(name, b, remote, 1, now.AddHours(-4));
            new local().ENQCC("insert into [" + b + "].dbo.t(v) values('b2')");
            Backup(name, b, remote, 2, now.AddHours(-2));
            new local().ENQCC("insert into [" + b + "].dbo.t(v) values('b3')");
            string log2 = Backup(name, b, remote, 2, now.AddHours(1));
            new local().ENQCC("insert into [" + b + "].dbo.t(v) values('b4')");
            Restore(name, time, 2, a, b);
            Assert.Equal(new[] { "a1" }, Values(a));
            // The log holding the chosen time is the last one applied, stopped at that time.
            string stopped = new local().GetFieldValue("select HFdate from [backtable_" + name + "] where backname=@p0", "HFdate", log2);
            Assert.Equal(time, stopped == "" ? "" : DateTime.Parse(stopped).ToString());
            Assert.Equal(new[] { "b1", "b2", "b3" }, Values(b));
        }
    }
}
