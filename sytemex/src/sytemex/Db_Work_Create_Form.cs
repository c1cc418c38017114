/*
 * The form is built in code and its backup-only fields are hidden for sync tasks. Load lists this
 * server's non-system databases and the standbys. When the task name captured from
 * DbHelper.edit_work_name is non-empty, Load also reloads that task's saved fields. The OK handler
 * validates the input and creates the local folder. It then either inserts a new sql_backup_sync_t
 * row, adding a backtable for backup tasks, or updates the existing row. Finally it reloads all
 * task lists and closes. DbHelper.edit_work_name must therefore be set before the form is
 * constructed.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// Creates or edits a database sync ("数据库同步") or backup ("数据库备份") task: the databases of
    /// this server in backup_dbs ("db1[***]db2[***]"), the standby, the local and remote folders,
    /// and for a backup task its type (全备 or 增量) and period, with its backtable_&lt;task&gt;.
    /// </summary>
    public class Db_Work_Create_Form : Form
    {
        private string work_type;
        /// <summary>
        /// Read once, when the form is constructed. "" means a new task; any other value is the
        /// name of the task being edited.
        /// </summary>
        private string edit_name = DbHelper.edit_work_name;
        private TextBox txt_work = new TextBox();
        private CheckedListBox list_dbs = new CheckedListBox();
        private ComboBox combox_ip = new ComboBox();
        private TextBox txt_local = new TextBox();
        private TextBox txt_remote = new TextBox();
        private ComboBox combox_type = new ComboBox();
        private ComboBox combox_period = new ComboBox();
        private TextBox txt_memo = new TextBox();

        public Db_Work_Create_Form(string type)
        {
            work_type = type;
            // Exact match on the type label. Any other type string is treated as a sync task.
            bool backup = type == "数据库备份";
            this.Name = "Db_Work_Create_Form";
            this.Text = (edit_name == "" ? "新建" : "修改") + type + "任务";
            this.ClientSize = new System.Drawing.Size(560, 430);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            string[] labels = { "任务名称:", "数据库:", "", "", "备机:", "本机目录:", "备机目录:", "备份类型:", "备份周期:", "任务描述:" };
            for (int i = 0; i < labels.Length; i++)
                this.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 15 + i * 38, Width = 75, Visible = backup || i < 7 || i == 9 });
            txt_work.SetBounds(90, 12, 450, 24);
            list_dbs.SetBounds(90, 50, 450, 105);
            list_dbs.CheckOnClick = true;
            combox_ip.SetBounds(90, 164, 450, 24);
            combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            txt_local.SetBounds(90, 202, 450, 24);
            txt_remote.SetBounds(90, 240, 370, 24);
            Button but_look = new Button { Text = "浏览", Left = 465, Top = 238, Width = 75, Height = 26 };
            combox_type.SetBounds(90, 278, 150, 24);
            combox_type.DropDownStyle = ComboBoxStyle.DropDownList;
            combox_type.Items.AddRange(new object[] { "全备", "增量" });
            combox_period.SetBounds(90, 316, 150, 24);
            combox_period.Items.AddRange(new object[] { "30秒", "10分钟", "30分钟", "1小时", "1天" });
            combox_type.Visible = combox_period.Visible = backup;
            txt_memo.SetBounds(90, 354, 450, 24);
            Button but_ok = new Button { Text = "完成", Left = 360, Top = 392, Width = 85, Height = 28 };
            Button but_cancel = new Button { Text = "取消", Left = 455, Top = 392, Width = 85, Height = 28 };
            this.Controls.AddRange(new Control[] { txt_work, list_dbs, combox_ip, txt_local, txt_remote, but_look, combox_type, combox_period, txt_memo, but_ok, but_cancel });
            but_look.Click += new EventHandler(but_look_Click);
            but_ok.Click += new EventHandler(but_ok_Click);
            but_cancel.Click += delegate { this.Close(); };
            this.Load += new EventHandler(Db_Work_Create_Form_Load);
        }

        private void Db_Work_Create_Form_Load(object sender, EventArgs e)
        {
            local l = new local();
            foreach (object o in l.GetMasterFieldValueList("SELECT name FROM sysdatabases ORDER BY name", "name"))
            {
                string n = o.ToString();
                // The four system databases are excluded by exact name. Every other database on
                // the server is offered.
                if (n != "master" && n != "tempdb" && n != "model" && n != "msdb") list_dbs.Items.Add(n);
            }
            combox_ip.Items.AddRange(DbHelper.standby_list().ToArray());
            // These defaults are set first so a new task starts with the first type and "1小时".
            // Edit mode overwrites them below.
            combox_type.SelectedIndex = 0;
            combox_period.Text = "1小时";
            if (edit_name == "")
            {
                // Only a new task preselects a standby. The count check avoids an out-of-range
                // index when no standby exists.
                if (combox_ip.Items.Count > 0) combox_ip.SelectedIndex = 0;
                return;
            }
            txt_work.Text = edit_name;
            txt_work.ReadOnly = true;
            // Saved databases that no longer exist on the server get IndexOf = -1 and are left
            // unchecked.
            foreach (object db in new DbHelper().get_dbs(DbHelper.work_field(edit_name, "backup_dbs")))
            {
                int i = list_dbs.Items.IndexOf(db.ToString());
                if (i >= 0) list_dbs.SetItemChecked(i, true);
            }
            // If the saved standby is no longer in the list, nothing is selected. OK then refuses
            // until the user picks one.
            combox_ip.SelectedItem = DbHelper.work_field(edit_name, "remoteip");
            txt_local.Text = DbHelper.work_field(edit_name, "local_tmp");
            txt_remote.Text = DbHelper.work_field(edit_name, "remote_tmp");
            combox_type.SelectedItem = DbHelper.work_field(edit_name, "backup_type");
            combox_period.Text = DbHelper.work_field(edit_name, "backup_time");
            txt_memo.Text = DbHelper.work_field(edit_name, "work_memo");
        }

        private void but_look_Click(object sender, EventArgs e)
        {
            Remote_Dir_Form.browse(combox_ip.Text, txt_remote);
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            string name = txt_work.Text.Trim();
            string dbs = "";
            // Builds the stored form with a trailing separator. For example, checking A and B
            // gives "A[***]B[***]", and checking nothing leaves "".
            foreach (object db in list_dbs.CheckedItems) dbs += db + "[***]";
            if (name == "")
            {
                MessageBox.Show("对不起,任务名称不能为空!", "优备提示");
                return;
            }
            if (dbs == "" || combox_ip.Text == "" || txt_local.Text.Trim() == "" || txt_remote.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择数据库、备机及本机和备机目录!", "优备提示");
                return;
            }
            local l = new local();
            // The duplicate check runs only for new tasks, because in edit mode the name box is
            // read-only.
            if (edit_name == "" && DbHelper.work_field(name, "workname") != "")
            {
                MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                return;
            }
            // Creates the local folder and any missing parents before saving. An existing folder
            // is left as it is.
            System.IO.Directory.CreateDirectory(txt_local.Text.Trim());
            bool backup = work_type == "数据库备份";
            // Order matches @p0..@p9. Sync tasks store "" for backup type and period.
            object[] values = { name, dbs, combox_ip.Text, txt_local.Text.Trim(), txt_remote.Text.Trim(), txt_memo.Text.Trim(), backup ? combox_type.Text : "", backup ? combox_period.Text.Trim() : "", work_type, DbHelper._username };
            if (edit_name == "")
            {
                l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,remoteip,local_tmp,remote_tmp,work_memo,backup_type,backup_time,work_type,create_user) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)", values);
                // Doubling "]" keeps the task name inside the bracketed identifier. For example,
                // "a]b" becomes [backtable_a]]b].
                if (backup)
                    l.ENQ("create table [backtable_" + name.Replace("]", "]]") + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, f_mdf nvarchar(255), f_ldf nvarchar(255), m_date datetime default getdate(), f_enable nvarchar(10) default '', HFdate nvarchar(50))");
                DbHelper.add_log(work_type, "新建任务" + name);
            }
            else
            {
                // Only the first eight values are bound, so work_type and create_user keep their
                // original values.
                l.ENQ("update sql_backup_sync_t set backup_dbs=@p1,remoteip=@p2,local_tmp=@p3,remote_tmp=@p4,work_memo=@p5,backup_type=@p6,backup_time=@p7 where workname=@p0", values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7]);
                DbHelper.add_log(work_type, "修改任务" + name);
            }
            // Reloads the cached task lists so the change appears without restarting.
            DbHelper.load_all_work_list();
            this.Close();
        }
    }
}
