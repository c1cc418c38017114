/*
 * Finishes the two-page Oracle task wizard. It takes the standby, folders, type and period, and
 * combines them with the database, password and file list that the first page left in its static
 * fields. Saving writes or updates the row in sql_backup_sync_t, creates backtable_<task> for a
 * new task, and writes two RMAN scripts under the program folder. The pages find each other
 * through Application.OpenForms by their Name values and hide rather than close when moving back
 * and forth, so typed entries survive. close_all_work closes both pages at the end or on cancel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// Second page of the Oracle task wizard: the task name, standby, local and remote folders,
    /// type and period. Saves the task, its backtable_&lt;task&gt; and its two backup scripts,
    /// redo_&lt;task&gt;\a.bat (full) and b.bat (incremental), whose pieces are named with
    /// redofull/redoincr in the local folder.
    /// </summary>
    public class Oracle_Work_Remote_Form : Form
    {
        /// <summary>
        /// Set from the form just before save_work, which reads these values instead of taking them
        /// as arguments.
        /// </summary>
        public static string backup_type = "";
        public static string remote_ip = "";
        private TextBox txt_work = new TextBox();
        private ComboBox combox_ip = new ComboBox();
        private TextBox txt_local = new TextBox();
        private TextBox txt_remote = new TextBox();
        private ComboBox combox_type = new ComboBox();
        private ComboBox combox_period = new ComboBox();
        private TextBox txt_memo = new TextBox();

        public Oracle_Work_Remote_Form()
        {
            this.Name = "Oracle_Work_Remote_Form";
            this.Text = "Oracle任务 - 备机及周期";
            this.ClientSize = new System.Drawing.Size(560, 330);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            string[] labels = { "任务名称:", "备机:", "本机目录:", "备机目录:", "任务类型:", "增量周期:", "任务描述:" };
            for (int i = 0; i < labels.Length; i++)
                this.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 15 + i * 38, Width = 85 });
            txt_work.SetBounds(100, 12, 440, 24);
            combox_ip.SetBounds(100, 50, 440, 24);
            combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            txt_local.SetBounds(100, 88, 440, 24);
            txt_remote.SetBounds(100, 126, 360, 24);
            Button but_look = new Button { Text = "浏览", Left = 465, Top = 124, Width = 75, Height = 26 };
            combox_type.SetBounds(100, 164, 150, 24);
            combox_type.DropDownStyle = ComboBoxStyle.DropDownList;
            combox_type.Items.AddRange(new object[] { "Oracle同步", "Oracle备份" });
            combox_period.SetBounds(100, 202, 150, 24);
            // The period list is editable, so values other than the four offered can be typed and
            // are stored as text.
            combox_period.Items.AddRange(new object[] { "30秒", "10分钟", "30分钟", "1小时" });
            txt_memo.SetBounds(100, 240, 440, 24);
            Button but_prio = new Button { Text = "上一步", Left = 265, Top = 290, Width = 85, Height = 28 };
            Button but_ok = new Button { Text = "完成", Left = 360, Top = 290, Width = 85, Height = 28 };
            Button but_cancel = new Button { Text = "取消", Left = 455, Top = 290, Width = 85, Height = 28 };
            this.Controls.AddRange(new Control[] { txt_work, combox_ip, txt_local, txt_remote, but_look, combox_type, combox_period, txt_memo, but_prio, but_ok, but_cancel });
            but_look.Click += new EventHandler(but_look_Click);
            but_prio.Click += delegate
            {
                // Back hides this page instead of closing it, so both pages keep their entries and
                // the next Next shows this same instance again.
                Form f = Application.OpenForms["Oracle_Work_Source_Form"];
                if (f != null) f.Visible = true;
                this.Visible = false;
            };
            but_ok.Click += new EventHandler(but_ok_Click);
            but_cancel.Click += delegate { close_all_work(); };
            this.Load += new EventHandler(Oracle_Work_Remote_Form_Load);
        }

        public static void close_all_work()
        {
            // Each page is looked up by its Name; a page that is already closed is skipped.
            foreach (string name in new string[] { "Oracle_Work_Source_Form", "Oracle_Work_Remote_Form" })
            {
                Form f = Application.OpenForms[name];
                if (f != null) f.Close();
            }
        }

        private void Oracle_Work_Remote_Form_Load(object sender, EventArgs e)
        {
            // Load runs once, on first showing; later trips back and forth reuse the instance, so
            // the lists are not reloaded and edits are not overwritten.
            combox_ip.Items.AddRange(DbHelper.standby_list().ToArray());
            combox_type.SelectedIndex = 0;
            combox_period.Text = "10分钟";
            string name = DbHelper.edit_work_name;
            if (name == "")
            {
                // With no standby configured the box stays empty, and the check on save then
                // refuses the task.
                if (combox_ip.Items.Count > 0) combox_ip.SelectedIndex = 0;
                return;
            }
            txt_work.Text = name;
            txt_work.ReadOnly = true;
            combox_ip.SelectedItem = DbHelper.work_field(name, "remoteip");
            txt_local.Text = DbHelper.work_field(name, "local_tmp");
            txt_remote.Text = DbHelper.work_field(name, "remote_tmp");
            combox_type.SelectedItem = DbHelper.work_field(name, "work_type");
            combox_period.Text = DbHelper.work_field(name, "backup_time");
            txt_memo.Text = DbHelper.work_field(name, "work_memo");
        }

        private void but_look_Click(object sender, EventArgs e)
        {
            Remote_Dir_Form.browse(combox_ip.Text, txt_remote);
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            string name = txt_work.Text.Trim();
            if (name == "" || combox_ip.Text == "" || txt_local.Text.Trim() == "" || txt_remote.Text.Trim() == "")
            {
                MessageBox.Show("对不起,请填写任务名称、备机及本机和备机目录!", "优备提示");
                return;
            }
            if (DbHelper.edit_work_name == "" && DbHelper.work_field(name, "workname") != "")
            {
                MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                return;
            }
            backup_type = combox_type.Text;
            remote_ip = combox_ip.Text;
            // Edit mode is judged from DbHelper.edit_work_name, the same value both pages used on
            // Load.
            save_work(name, txt_local.Text.Trim(), txt_remote.Text.Trim(), combox_period.Text.Trim(), txt_memo.Text.Trim(), DbHelper.edit_work_name != "");
            DbHelper.load_all_work_list();
            MessageBox.Show(DbHelper.edit_work_name == "" ? "任务已生成!" : "任务已修改!", "优备提示");
            close_all_work();
        }

        /// <summary>Stores the task from both pages' statics and writes its scripts.</summary>
        public static void save_work(string name, string local_path, string remote_path, string period, string memo, bool edit)
        {
            // Builds one string of markers and values. For a database named orcl it starts
            // "[数据库]orcl[参数]" followed by the parameter file, then each later marker with its
            // file, and ends with "[db_psw]" plus the password. Oracle_Work_Source_Form.part and
            // its Load later split this string apart.
            string dbs = "[数据库]" + Oracle_Work_Source_Form.db_name;
            for (int i = 0; i < Oracle_Work_Source_Form.markers.Length; i++)
                dbs += Oracle_Work_Source_Form.markers[i] + Oracle_Work_Source_Form.check_db_list[i];
            dbs += "[db_psw]" + Oracle_Work_Source_Form.db_psw;
            local l = new local();
            if (!edit)
            {
                // @p2 fills both work_type and backup_type, and the update below does the same, so
                // the two columns hold the same type text.
                l.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,local_tmp,remote_tmp,backup_type,backup_time,work_memo,create_user) values(@p0,@p1,@p2,@p3,@p4,@p5,@p2,@p6,@p7,@p8)", name, dbs, backup_type, remote_ip, local_path, remote_path, period, memo, DbHelper._username);
                // Each task gets its own table. A ] in the name is doubled so the bracketed
                // identifier stays intact; a task named a]b gives [backtable_a]]b].
                l.ENQ("create table [backtable_" + name.Replace("]", "]]") + "](id int identity(1,1) primary key, backname nvarchar(1000), flag int, m_date datetime default getdate(), f_enable nvarchar(10) default '')");
                DbHelper.add_log("Oracle同步备份", "新建任务" + name);
            }
            else
            {
                // On edit no table is created, because the name cannot change and its table was
                // made when the task was created.
                l.ENQ("update sql_backup_sync_t set backup_dbs=@p1,work_type=@p2,backup_type=@p2,remoteip=@p3,local_tmp=@p4,remote_tmp=@p5,backup_time=@p6,work_memo=@p7 where workname=@p0", name, dbs, backup_type, remote_ip, local_path, remote_path, period, memo);
                DbHelper.add_log("Oracle同步备份", "修改任务" + name);
            }
            Directory.CreateDirectory(local_path);
            string dir = Application.StartupPath + "\\redo_" + name;
            Directory.CreateDirectory(dir);
            // Connects as sys with the first page's password to the named database, as sysdba.
            string target = "target \"sys/" + Oracle_Work_Source_Form.db_psw + "@" + Oracle_Work_Source_Form.db_name + " as sysdba\"";
            // a.bat takes a level 0 (full) backup and b.bat a level 1 incremental; RMAN replaces
            // %U with a unique name for each piece. Both scripts are rewritten on every save, so
            // edits reach them.
            write_script(dir + "\\a.bat", target, "backup incremental level 0 database format '" + local_path + Path.DirectorySeparatorChar + "redofull_%U';");
            write_script(dir + "\\b.bat", target, "backup incremental level 1 database format '" + local_path + Path.DirectorySeparatorChar + "redoincr_%U';");
        }

        /// <summary>An RMAN run as a script that starts here (a #! first line, made executable).</summary>
        private static void write_script(string file, string target, string backup)
        {
            // The quoted RMAN here-document delimiter keeps the shell from expanding anything
            // inside, such as a $ in the password.
            File.WriteAllText(file, "#!/bin/sh\nrman " + target + " <<'RMAN'\nrun { " + backup + " }\nexit;\nRMAN\n");
            // Runs chmod only where the directory separator is '/', and waits so the script is
            // executable when save_work returns.
            if (Path.DirectorySeparatorChar == '/') Process.Start("chmod", "+x \"" + file.Replace('\\', '/') + "\"").WaitForExit();
        }
    }
}
