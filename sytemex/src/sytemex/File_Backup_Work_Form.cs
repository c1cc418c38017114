/*
 * File_Backup_Work_Form hooks the file backup task type into Work_List_Form. Creating a task opens
 * File_Backup_Create_Form, running one returns Work_File_Backup_Class.sync_work, and stopping one
 * appends the name to a shared stop string. Deleting a task drops its filetable and removes its
 * folder under the application folder. File_Backup_Create_Form holds one task row in
 * sql_backup_sync_t: the checked tree folders become backup_dbs, xx3 chooses between a period
 * (backup_time) and a daily time (xx2), and xx4 holds the retention. Whether the form creates or
 * edits depends on DbHelper.edit_work_name at construction, and an edit reuses the saved source
 * paths when no folder is checked.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The file backup tasks: each copies folders to a standby, then changes into dated folders (Work_File_Backup_Class).</summary>
    public class File_Backup_Work_Form : Work_List_Form
    {
        public File_Backup_Work_Form() : base("File_Backup_Work_Form", "文件备份任务", "文件备份") { }

        protected override void create_work()
        {
            new File_Backup_Create_Form().Show();
        }

        protected override ThreadStart work(string workname, string backup_dbs)
        {
            return new Work_File_Backup_Class(workname, backup_dbs).sync_work;
        }

        protected override void stop_work(string workname)
        {
            // The lock keeps appends from several threads from overwriting each other's names.
            // Stopping only records the name here.
            lock (Work_File_Backup_Class.work_brak_lock) Work_File_Backup_Class.work_brak_str += workname + "[***]";
        }

        protected override void delete_work(string workname)
        {
            // A failed drop is logged and the delete still goes on to the folder.
            try { new local().ENQ("drop table [filetable_" + workname.Replace("]", "]]") + "]"); }
            catch (Exception e) { DbHelper.write_log(e.Message); }
            // Recursive delete of the task folder. Any error, including a folder that does not
            // exist, is ignored.
            try { Directory.Delete(Application.StartupPath + "\\" + workname, true); }
            catch (Exception) { }
        }
    }

    /// <summary>Creates or edits a file backup task: what Work_File_Backup_Class reads from sql_backup_sync_t.</summary>
    public class File_Backup_Create_Form : Form
    {
        private TextBox txt_work = new TextBox();
        private TreeView treeView1 = new TreeView();
        private DataGridView dataGridView2 = new DataGridView();
        private ComboBox combox_ip = new ComboBox();
        private TextBox txt_path = new TextBox();
        private RadioButton radio_period = new RadioButton();
        private RadioButton radio_daily = new RadioButton();
        private ComboBox combox_period = new ComboBox();
        private DateTimePicker time_daily = new DateTimePicker();
        private ComboBox combox_keep = new ComboBox();
        private TextBox txt_memo = new TextBox();
        /// <summary>
        /// Fills the tree and the disk grid on Load, and adds subfolders lazily when a node is
        /// expanded.
        /// </summary>
        private Local_TreeViewInFoLoad tree_load = new Local_TreeViewInFoLoad();
        /// <summary>
        /// Captured at construction. "" means a new task.
        /// </summary>
        private string edit_name = DbHelper.edit_work_name;

        public File_Backup_Create_Form()
        {
            this.Name = "File_Backup_Create_Form";
            this.Text = edit_name == "" ? "新建文件备份任务" : "修改文件备份任务";
            this.ClientSize = new System.Drawing.Size(760, 470);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            treeView1.CheckBoxes = true;
            treeView1.SetBounds(10, 10, 360, 340);
            dataGridView2.SetBounds(10, 355, 360, 105);
            dataGridView2.AllowUserToAddRows = false;
            dataGridView2.RowHeadersVisible = false;
            foreach (string h in new string[] { "磁盘", "类型", "格式", "已用", "可用" }) dataGridView2.Columns.Add(h, h);
            string[] labels = { "任务名称:", "备机:", "备机目录:", "备份方式:", "", "保留时间:", "任务描述:" };
            for (int i = 0; i < labels.Length; i++)
                this.Controls.Add(new Label { Text = labels[i], Left = 385, Top = 15 + i * 40, Width = 75 });
            txt_work.SetBounds(465, 12, 280, 24);
            combox_ip.SetBounds(465, 52, 280, 24);
            combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            txt_path.SetBounds(465, 92, 200, 24);
            Button but_look = new Button { Text = "浏览", Left = 670, Top = 90, Width = 75, Height = 26 };
            radio_period.Text = "周期"; radio_period.SetBounds(465, 132, 60, 24);
            combox_period.SetBounds(530, 132, 120, 24);
            combox_period.Items.AddRange(new object[] { "30秒", "10分钟", "30分钟", "1小时", "1天" });
            radio_daily.Text = "每天"; radio_daily.SetBounds(465, 172, 60, 24);
            time_daily.Format = DateTimePickerFormat.Custom;
            // Hours without a leading zero. ShowUpDown gives a spinner instead of a calendar,
            // since only the time matters.
            time_daily.CustomFormat = "H:mm";
            time_daily.ShowUpDown = true;
            time_daily.SetBounds(530, 172, 120, 24);
            combox_keep.SetBounds(465, 212, 120, 24);
            combox_keep.DropDownStyle = ComboBoxStyle.DropDownList;
            combox_keep.Items.Add("永久保留");
            // Index 0 is "永久保留", followed by "保留1天" through "保留60天", 61 items in all. The chosen
            // text is stored as-is in xx4.
            for (int i = 1; i <= 60; i++) combox_keep.Items.Add("保留" + i + "天");
            txt_memo.SetBounds(465, 252, 280, 24);
            Button but_ok = new Button { Text = "完成", Left = 570, Top = 430, Width = 85, Height = 28 };
            Button but_cancel = new Button { Text = "取消", Left = 660, Top = 430, Width = 85, Height = 28 };
            this.Controls.AddRange(new Control[] { treeView1, dataGridView2, txt_work, combox_ip, txt_path, but_look, radio_period, combox_period, radio_daily, time_daily, combox_keep, txt_memo, but_ok, but_cancel });
            // Subfolders are loaded only when a node is about to expand, so the whole disk is not
            // read up front.
            treeView1.BeforeExpand += delegate (object s, TreeViewCancelEventArgs e) { tree_load.tv_BeforeExpand(e.Node, treeView1); };
            but_look.Click += new EventHandler(but_look_Click);
            but_ok.Click += new EventHandler(but_ok_Click);
            but_cancel.Click += delegate { this.Close(); };
            this.Load += new EventHandler(File_Backup_Create_Form_Load);
        }

        private void File_Backup_Create_Form_Load(object sender, EventArgs e)
        {
            combox_ip.Items.AddRange(DbHelper.standby_list().ToArray());
            // These defaults come before the edit values. A new task therefore starts on a
            // 30-minute period, with the first retention item, i.e. permanent.
            radio_period.Checked = true;
            combox_period.Text = "30分钟";
            combox_keep.SelectedIndex = 0;
            if (edit_name != "")
            {
                txt_work.Text = edit_name;
                txt_work.ReadOnly = true;
                // Keeps the saved source folders so but_ok_Click can fall back to them when the
                // user checks nothing in the tree.
                DbHelper.edit_work_source_path = DbHelper.work_field(edit_name, "backup_dbs");
                combox_ip.SelectedItem = DbHelper.work_field(edit_name, "remoteip");
                txt_path.Text = DbHelper.work_field(edit_name, "remote_tmp");
                radio_daily.Checked = DbHelper.work_field(edit_name, "xx3") == "2";
                combox_period.Text = DbHelper.work_field(edit_name, "backup_time");
                DateTime daily;
                // An unparsable or empty xx2 leaves the picker at its current time.
                if (DateTime.TryParse(DbHelper.work_field(edit_name, "xx2"), out daily)) time_daily.Value = daily;
                // A retention text that is not in the list leaves the selection at index 0.
                combox_keep.SelectedItem = DbHelper.work_field(edit_name, "xx4");
                txt_memo.Text = DbHelper.work_field(edit_name, "work_memo");
            }
            else if (combox_ip.Items.Count > 0) combox_ip.SelectedIndex = 0;
            // The tree loads last, after the edit fields have been filled.
            tree_load.Form_Load(treeView1, dataGridView2);
        }

        private void but_look_Click(object sender, EventArgs e)
        {
            Remote_Dir_Form.browse(combox_ip.Text, txt_path);
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            System.Collections.ArrayList paths = new System.Collections.ArrayList();
            File_Sync_Work_Source_Form.checked_paths(treeView1.Nodes, paths);
            string backup_dbs = "";
            foreach (object p in paths) backup_dbs += p + "[***]";
            // In edit mode, unchecked boxes mean "keep the saved folders" rather than an empty
            // selection.
            if (backup_dbs == "" && edit_name != "") backup_dbs = DbHelper.edit_work_source_path;
            string name = txt_work.Text.Trim();
            if (name == "")
            {
                MessageBox.Show("对不起,任务名称不能为空!", "优备提示");
                return;
            }
            if (backup_dbs == "" || combox_ip.Text == "" || txt_path.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请选择备份目录、备机及备机目录!", "优备提示");
                return;
            }
            local l = new local();
            // For a new task edit_name is "", so any existing row with this name blocks it. In
            // edit mode the read-only name equals edit_name, so the check is skipped.
            if (name != edit_name && DbHelper.work_field(name, "workname") != "")
            {
                MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                return;
            }
            // Both the period and the daily time are saved whichever radio is chosen, and xx3
            // records which one applies. ToShortTimeString follows the current culture. @p9 is the
            // creator for an insert but the original task name for the update's where clause.
            object[] values = { name, backup_dbs, combox_ip.Text, txt_path.Text.Trim(), txt_memo.Text.Trim(), combox_period.Text.Trim(), time_daily.Value.ToShortTimeString(), radio_daily.Checked ? "2" : "1", combox_keep.Text, edit_name == "" ? DbHelper._username : edit_name };
            if (edit_name == "")
            {
                l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,remote_tmp,work_memo,backup_time,xx2,xx3,xx4,create_user) values(@p0,@p1,'文件备份',@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)", values);
                // Doubling "]" keeps the name inside the brackets, so "a]b" becomes
                // [filetable_a]]b].
                l.ENQ("create table [filetable_" + name.Replace("]", "]]") + "](id int identity(1,1) primary key, fileinfo nvarchar(1000), sourefileinfo nvarchar(1000), oldfile nvarchar(1000), FileorDir int, m_date datetime default getdate(), f_enable nvarchar(10) default '')");
                DbHelper.add_log("文件备份", "新建任务" + name);
            }
            else
            {
                // workname is set from @p0 and matched on @p9. In edit mode the two are equal
                // because the name box is read-only.
                l.ENQ("update sql_backup_sync_t set workname=@p0,backup_dbs=@p1,remoteip=@p2,remote_tmp=@p3,work_memo=@p4,backup_time=@p5,xx2=@p6,xx3=@p7,xx4=@p8 where workname=@p9", values);
                DbHelper.add_log("文件备份", "修改任务" + name);
            }
            DbHelper.load_all_work_list();
            this.Close();
        }
    }
}
