/*
 * Collects a server's IP and its role, host or standby, and passes on to ServerForm_FTPset once
 * both are filled. The hidden txt_role carries the role as text. The two radio buttons write "主机"
 * or "备机" into it, and but_next_Click checks it together with the IP. A non-empty serverip locks
 * the IP and both radio buttons, so a server's IP and role are fixed in this step when editing.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>First step of adding or editing a server: its IP and role; the next step is ServerForm_FTPset.</summary>
    public class ServerForm_Add : Form
    {
        private GroupBox groupBox1 = new GroupBox();
        private TextBox txt_serverip = new TextBox();
        private TextBox txt_role = new TextBox();
        private RadioButton radio_host = new RadioButton();
        private RadioButton radio_standby = new RadioButton();
        private Button but_next = new Button();
        private Button but_cancel = new Button();

        public ServerForm_Add(string serverip, string role)
        {
            this.Name = "ServerForm_Add";
            this.Text = "服务器设置";
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            groupBox1.Name = "groupBox1";
            groupBox1.Text = "服务器信息";
            groupBox1.SetBounds(10, 10, 380, 140);
            Label l1 = new Label(), l2 = new Label();
            l1.Text = "服务器IP:"; l1.SetBounds(15, 30, 75, 20);
            l2.Text = "角色:"; l2.SetBounds(15, 70, 75, 20);
            txt_serverip.Name = "txt_serverip"; txt_serverip.SetBounds(95, 27, 260, 24);
            txt_role.Name = "txt_role"; txt_role.Visible = false;
            radio_host.Text = "主机 (本机)"; radio_host.SetBounds(95, 68, 120, 24);
            radio_standby.Text = "备机"; radio_standby.SetBounds(225, 68, 120, 24);
            // These handlers are attached before the role argument is applied below, so checking a
            // radio button there also fills txt_role. If they were attached after, txt_role would
            // stay empty and the next step would be refused.
            radio_host.CheckedChanged += delegate { if (radio_host.Checked) txt_role.Text = "主机"; };
            radio_standby.CheckedChanged += delegate { if (radio_standby.Checked) txt_role.Text = "备机"; };
            groupBox1.Controls.AddRange(new Control[] { l1, l2, txt_serverip, txt_role, radio_host, radio_standby });
            but_next.Text = "下一步"; but_next.SetBounds(210, 160, 85, 28);
            but_cancel.Text = "取消"; but_cancel.SetBounds(305, 160, 85, 28);
            this.Controls.AddRange(new Control[] { groupBox1, but_next, but_cancel });
            but_next.Click += new EventHandler(but_next_Click);
            but_cancel.Click += delegate { this.Close(); };

            txt_serverip.Text = serverip;
            if (serverip != "")
            {
                // Editing changes only the port and the FTP entries.
                txt_serverip.ReadOnly = true;
                radio_host.Enabled = radio_standby.Enabled = false;
            }
            // Any non-empty role other than "主机" selects standby. An empty role checks neither
            // button and leaves txt_role empty.
            if (role == "主机") radio_host.Checked = true;
            else if (role != "") radio_standby.Checked = true;
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            // Input that is only whitespace counts as empty. The role check is what enforces that
            // a radio button was chosen.
            if (txt_serverip.Text.Trim() == "" || txt_role.Text.Trim() == "")
            {
                MessageBox.Show("请填写服务器IP并选择角色!", "优备提示");
                return;
            }
            ServerForm_FTPset next = new ServerForm_FTPset();
            // Finishing or cancelling the next step ends this one too; "back" shows it again.
            next.FormClosed += delegate { if (!this.Visible) this.Close(); };
            // Hiding rather than closing keeps this form alive, so the handler above can still
            // tell from Visible whether the next step was left by going back.
            this.Hide();
            next.Show();
        }
    }
}
