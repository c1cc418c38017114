/*
 * Plugs operating-system backup tasks into Work_List_Form. create_work opens the editor, work
 * hands back a thread entry point on Work_OS_Backup_Class, and stop_work queues the task name in a
 * shared stop string. The editor takes the task named in DbHelper.edit_work_name when it is built
 * and fills its fields through DbHelper.work_field on Load. On save it inserts or updates the row
 * in sql_backup_sync_t and reloads DbHelper's task list.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The operating-system backup tasks: the system drive copied into a dated folder on each pass (Work_OS_Backup_Class).</summary>
    public class OS_Backup_Work_Form : Work_List_Form
    {
        public OS_Backup_Work_Form() : base("OS_Backup_Work_Form", "操作系统备份任务", "操作系统备份") { }

        protected override void create_work()
        {
            new OS_Backup_Create_Form().Show();
        }

        protected override ThreadStart work(string workname, string backup_dbs)
        {
            // Each start creates a new worker for the task's name and stored backup_dbs, and its
            // sync_work method is what the thread runs.
            return new Work_OS_Backup_Class(workname, backup_dbs).sync_work;
        }

        /// <summary>The worker reads its stop flag from Work_File_Sync_Class.</summary>
        protected override void stop_work(string workname)
        {
            // Names are appended with a [***] terminator, so one string can hold several pending
            // stops; the lock keeps concurrent appends from overwriting each other.
            lock (Work_File_Sync_Class.work_brak_lock) Work_File_Sync_Class.work_brak_str += workname + "[***]";
        }
    }

    /// <summary>Creates or edits an operating-system backup task: source (the system drive), destination, period, keep days.</summary>
    public class OS_Backup_Create_Form : Form
    {
        /// <summary>
        /// Captured once at construction, so DbHelper.edit_work_name must be set, or cleared to ""
        /// for a new task, before the form is created.
        /// </summary>
        private string edit_name = DbHelper.edit_work_name;
        private TextBox txt_work = new TextBox();
        private TextBox txt_source = new TextBox();
        private TextBox txt_dest = new TextBox();
        private ComboBox combox_period = new ComboBox();
        private ComboBox combox_keep = new ComboBox();
        private TextBox txt_memo = new TextBox();

        public OS_Backup_Create_Form()
        {
            this.Name = "OS_Backup_Create_Form";
            this.Text = (edit_name == "" ? "新建" : "修改") + "操作系统备份任务";
            this.ClientSize = new System.Drawing.Size(520, 290);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            string[] labels = { "任务名称:", "备份源:", "备份目录:", "备份周期:", "保留时间:", "任务描述:" };
            for (int i = 0; i < labels.Length; i++)
                this.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 15 + i * 38, Width = 75 });
            txt_work.SetBounds(90, 12, 410, 24);
            txt_source.SetBounds(90, 50, 410, 24);
            txt_source.Text = "C:\\";
            txt_dest.SetBounds(90, 88, 410, 24);
            combox_period.SetBounds(90, 126, 150, 24);
            // The period list is editable, so a typed value is saved as it stands.
            combox_period.Items.AddRange(new object[] { "1小时", "1天", "7天" });
            combox_period.Text = "1天";
            combox_keep.SetBounds(90, 164, 150, 24);
            combox_keep.DropDownStyle = ComboBoxStyle.DropDownList;
            combox_keep.Items.Add("永久保留");
            // Index 0 means keep forever and index n means keep n days, so the stored xx1 text is
            // "永久保留" or one of "保留1天" to "保留60天".
            for (int i = 1; i <= 60; i++) combox_keep.Items.Add("保留" + i + "天");
            combox_keep.SelectedIndex = 0;
            txt_memo.SetBounds(90, 202, 410, 24);
            Button but_ok = new Button { Text = "完成", Left = 320, Top = 250, Width = 85, Height = 28 };
            Button but_cancel = new Button { Text = "取消", Left = 415, Top = 250, Width = 85, Height = 28 };
            this.Controls.AddRange(new Control[] { txt_work, txt_source, txt_dest, combox_period, combox_keep, txt_memo, but_ok, but_cancel });
            but_ok.Click += new EventHandler(but_ok_Click);
            but_cancel.Click += delegate { this.Close(); };
            this.Load += delegate
            {
                if (edit_name == "") return;
                txt_work.Text = edit_name;
                txt_work.ReadOnly = true;
                // The source is stored with a [***] terminator, which is stripped here for display
                // and added back on save.
                txt_source.Text = DbHelper.work_field(edit_name, "backup_dbs").Replace("[***]", "");
                txt_dest.Text = DbHelper.work_field(edit_name, "remote_tmp");
                combox_period.Text = DbHelper.work_field(edit_name, "backup_time");
                combox_keep.SelectedItem = DbHelper.work_field(edit_name, "xx1");
                txt_memo.Text = DbHelper.work_field(edit_name, "work_memo");
            };
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            string name = txt_work.Text.Trim();
            if (name == "" || txt_source.Text.Trim() == "" || txt_dest.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请填写任务名称、备份源及备份目录!", "优备提示");
                return;
            }
            local l = new local();
            // The duplicate check runs only for new tasks; in edit mode the name box is read-only,
            // so the name cannot change.
            if (edit_name == "" && DbHelper.work_field(name, "workname") != "")
            {
                MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                return;
            }
            // The array order matches @p0 to @p5, so the update can take the array whole, with the
            // name as @p0 in its where clause.
            object[] values = { name, txt_source.Text.Trim() + "[***]", txt_dest.Text.Trim(), combox_period.Text.Trim(), combox_keep.Text, txt_memo.Text.Trim() };
            if (edit_name == "")
            {
                // work_type is fixed in the SQL rather than taken from the form, and @p6 records
                // the logged-in user as creator.
                l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,remote_tmp,backup_time,xx1,work_memo,work_type,create_user) values(@p0,@p1,@p2,@p3,@p4,@p5,'操作系统备份',@p6)", name, values[1], values[2], values[3], values[4], values[5], DbHelper._username);
                DbHelper.add_log("操作系统备份", "新建任务" + name);
            }
            else
            {
                l.ENQ("update sql_backup_sync_t set backup_dbs=@p1,remote_tmp=@p2,backup_time=@p3,xx1=@p4,work_memo=@p5 where workname=@p0", values);
                DbHelper.add_log("操作系统备份", "修改任务" + name);
            }
            DbHelper.load_all_work_list();
            this.Close();
        }
    }
}
