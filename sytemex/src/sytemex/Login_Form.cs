/*
 * Shows a fixed login dialog and checks the typed name and password against user_table. Enter runs
 * the check and Escape cancels. A match stores the name in DbHelper._username, writes a login log
 * entry and closes the dialog with OK. A wrong pair or a database error leaves the dialog open
 * with a message.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The login: checks the user and password against user_table.</summary>
    public class Login_Form : Form
    {
        private TextBox txt_user = new TextBox();
        private TextBox txt_psw = new TextBox();
        private Button but_ok = new Button();
        private Button but_cancel = new Button();

        public Login_Form()
        {
            this.Name = "Login_Form";
            this.Text = "用户登录";
            this.ClientSize = new System.Drawing.Size(300, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            Label l1 = new Label(), l2 = new Label();
            l1.Text = "用户名:"; l1.SetBounds(20, 22, 70, 20);
            l2.Text = "密码:"; l2.SetBounds(20, 57, 70, 20);
            txt_user.Name = "txt_user"; txt_user.SetBounds(95, 20, 180, 24);
            txt_psw.Name = "txt_psw"; txt_psw.SetBounds(95, 55, 180, 24);
            txt_psw.UseSystemPasswordChar = true;
            but_ok.Text = "登录"; but_ok.SetBounds(95, 100, 85, 28);
            but_cancel.Text = "取消"; but_cancel.SetBounds(190, 100, 85, 28);
            but_cancel.DialogResult = DialogResult.Cancel;
            // AcceptButton maps Enter to the login check; CancelButton maps Escape to but_cancel,
            // whose DialogResult of Cancel closes the modal dialog.
            this.AcceptButton = but_ok;
            this.CancelButton = but_cancel;
            this.Controls.AddRange(new Control[] { l1, l2, txt_user, txt_psw, but_ok, but_cancel });
            but_ok.Click += new EventHandler(but_ok_Click);
        }

        /// <summary>The stored user name when the password fits, else "".</summary>
        public static string check_login(string user, string psw)
        {
            // Both values are passed as @p0 and @p1 rather than joined into the SQL text.
            return new local().GetFieldValue("select username from user_table where username=@p0 and psw=@p1", "username", user, psw);
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            string user = "";
            try
            {
                // Only the name is trimmed; the password is compared exactly as typed, spaces
                // included.
                user = check_login(txt_user.Text.Trim(), txt_psw.Text);
            }
            catch (Exception ex)
            {
                DbHelper.write_log(ex.Message);
                MessageBox.Show("无法连接数据库!", "优备提示");
                return;
            }
            if (user == "")
            {
                MessageBox.Show("用户名或密码错误!", "优备提示");
                return;
            }
            // The stored name is saved before add_log runs and before Main_Form builds its title
            // from it.
            DbHelper._username = user;
            DbHelper.add_log("登录", "用户登录");
            // Setting DialogResult on a modal form closes it, so ShowDialog in Main returns OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
