/*
 * Second page of the file sync wizard. Load lists the standbys and, when a task is being edited,
 * reselects its saved standby and remote folder. Next validates, stores the choice in the static
 * remoteip and remotepath, hides this page and shows the info page. It reuses an open instance
 * found by its Name or creates one. Back shows the source page again by name, and Cancel goes
 * through File_Sync_Work_info_Form.close_all_work. Pages are hidden rather than closed, so Back
 * and Next return to them with their entries intact.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>Second page of the file sync wizard: the standby and its folder.</summary>
    public class File_Sync_Create_Work_Remote_Form : Form
    {
        /// <summary>
        /// Static, so it is read by a later page without passing references, and it holds the last
        /// confirmed standby until the next Next click.
        /// </summary>
        public static string remoteip = "";
        /// <summary>
        /// The trimmed remote folder, set together with remoteip and only after both have been
        /// validated.
        /// </summary>
        public static string remotepath = "";
        private ComboBox combox_ip = new ComboBox();
        private TextBox txt_path = new TextBox();
        private Button but_look = new Button();
        private Button but_prio = new Button();
        private Button but_next = new Button();
        private Button but_cancel = new Button();

        public File_Sync_Create_Work_Remote_Form()
        {
            this.Name = "File_Sync_Create_Work_Remote_Form";
            this.Text = "新建文件同步任务 - 选择备机目录";
            this.ClientSize = new System.Drawing.Size(460, 170);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            Label l1 = new Label(), l2 = new Label();
            l1.Text = "备机:"; l1.SetBounds(15, 22, 70, 20);
            l2.Text = "备机目录:"; l2.SetBounds(15, 62, 70, 20);
            combox_ip.Name = "combox_ip"; combox_ip.SetBounds(90, 20, 350, 24);
            combox_ip.DropDownStyle = ComboBoxStyle.DropDownList;
            txt_path.Name = "txt_path"; txt_path.SetBounds(90, 60, 270, 24);
            but_look.Text = "浏览"; but_look.SetBounds(365, 58, 75, 26);
            but_prio.Text = "上一步"; but_prio.SetBounds(175, 125, 85, 28);
            but_next.Text = "下一步"; but_next.SetBounds(265, 125, 85, 28);
            but_cancel.Text = "取消"; but_cancel.SetBounds(355, 125, 85, 28);
            this.Controls.AddRange(new Control[] { l1, l2, combox_ip, txt_path, but_look, but_prio, but_next, but_cancel });
            but_look.Click += new EventHandler(but_look_Click);
            but_prio.Click += delegate
            {
                // Application.OpenForms includes hidden forms, so this finds the source page that
                // was hidden by its Next button. If it is gone, only this page hides.
                Form f = Application.OpenForms["File_Sync_Work_Source_Form"];
                if (f != null) f.Visible = true;
                this.Visible = false;
            };
            but_next.Click += new EventHandler(but_next_Click);
            but_cancel.Click += delegate { File_Sync_Work_info_Form.close_all_work(); };
            this.Load += new EventHandler(File_Sync_Create_Work_Remote_Form_Load);
        }

        private void File_Sync_Create_Work_Remote_Form_Load(object sender, EventArgs e)
        {
            combox_ip.Items.AddRange(DbHelper.standby_list().ToArray());
            if (DbHelper.edit_work_name != "")
            {
                combox_ip.SelectedItem = DbHelper.work_field(DbHelper.edit_work_name, "remoteip");
                txt_path.Text = DbHelper.work_field(DbHelper.edit_work_name, "remote_tmp");
            }
            else if (combox_ip.Items.Count > 0) combox_ip.SelectedIndex = 0;
        }

        private void but_look_Click(object sender, EventArgs e)
        {
            // Browsing lists folders on the chosen standby, so a standby must be selected first.
            if (combox_ip.Text == "")
            {
                MessageBox.Show("请选择备机!", "优备提示");
                return;
            }
            Remote_Dir_Form.browse(combox_ip.Text, txt_path);
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (combox_ip.Text == "" || txt_path.Text.Trim() == "")
            {
                MessageBox.Show("请选择备机及其目录!", "优备提示");
                return;
            }
            remoteip = combox_ip.Text;
            remotepath = txt_path.Text.Trim();
            // Reuses the info page if it is already open, so values entered earlier on it survive
            // a Back and Next.
            Form next = Application.OpenForms["File_Sync_Work_info_Form"] ?? new File_Sync_Work_info_Form();
            this.Visible = false;
            next.Visible = true;
        }
    }
}
