using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>A database backup task's stored data: export of the management screen and the restore screen's worker.</summary>
    public class DataManageTests
    {
        public DataManageTests() { Stack.Sql(); }

        /// <summary>Answers each message box as it opens, from any thread: Cancel where its text holds one of cancel, else OK.</summary>
        sealed class Answerer : IDisposable
        {
            public readonly List<string> Shown = new List<string>();
            volatile bool stop;

            public Answerer(params string[] cancel)
            {
                FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                HashSet<Form> done = new HashSet<Form>();
                new Thread(() =>
                {
                    while (!stop)
                    {
                        try
                        {
                            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                                if (f.GetType() == text.DeclaringType && f.IsHandleCreated && done.Add(f))
                                {
                                    string s = (string)text.GetValue(f);
                                    lock (Shown) Shown.Add(s);
                                    f.Invoke(new MethodInvoker(() => f.DialogResult = cancel.Any(c => s.Contains(c)) ? DialogResult.Cancel : DialogResult.OK));
                                }
                        }
                        catch (Exception) { }
                        Thread.Sleep(100);
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { stop = true; }
        }

        static void Set(object form, string control, string property, object value)
        {
            object c = form.GetType().GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            c.GetType().GetProperty(property).SetValue(c, value, null);
        }

        static void Click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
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
        public void Export_starts_at_the_last_full_backup_before_the_chosen_start()
        {
            string remote = Dir("dmr"), export = Dir("dme");
            string name = NewTask("全备", "d[***]", remote);
            local l = new local();
            DateTime now = DateTime.Now;
            DateTime[] when = { now.AddDays(-20), now.AddDays(-10), now, now.AddDays(10) };
            for (int i = 0; i < when.Length; i++)
            {
                File.WriteAllText(Path.Combine(remote, "d" + i + ".qm"), "full " + i);
                l.ENQ("insert into [backtable_" + name + "](backname,flag,m_date) values(@p0,1,@p1)", "d" + i + ".qm", when[i]);
            }
            sytemex.Db_Backup_DataManage_Form form = new sytemex.Db_Backup_DataManage_Form();
            form.Show();
            try
            {
                Set(form, "combox_work_Export", "Text", name);
                Set(form, "txt_export_path", "Text", export);
                Set(form, "export_date", "Value", now.AddDays(-5));
                Set(form, "export_date1", "Value", now.AddDays(5));
                using (Answerer a = new Answerer()) Click(form, "but_export_Click");
            }
            finally { form.Close(); }
            // From the full backup that holds the start up to the first one after the end.
            Assert.Equal(new object[] { "", "1", "1", "" }, l.GetFieldValueList("select f_enable from [backtable_" + name + "] order by id", "f_enable").ToArray());
            Assert.Equal(new[] { "d1.qm", "d2.qm" }, Directory.GetFiles(export, "*.qm").Select(Path.GetFileName).OrderBy(f => f).ToArray());
        }
    }
}
