/*
 * Collects the first page of the Oracle task wizard: the database name, the password and ten file
 * paths, all required. Next copies them into static fields that Oracle_Work_Remote_Form.save_work
 * reads, then hides this page and shows the second page, reusing that page if it is already open.
 * When editing, Load splits the task's stored backup_dbs back into the boxes with part.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// First page of the Oracle task wizard: the database, its password and the files the task
    /// sends (parameter, password, spfile, sncf, three control and three redo files).
    /// </summary>
    public class Oracle_Work_Source_Form : Form
    {
        /// <summary>
        /// Set to the first control file, the item at index 4 of check_db_list.
        /// </summary>
        public static string ctl1_file = "";
        public static string db_name = "";
        public static string db_psw = "";
        /// <summary>The files in the order of their markers in backup_dbs.</summary>
        public static ArrayList check_db_list = new ArrayList();
        /// <summary>The markers of backup_dbs, after "[数据库]" and the database name.</summary>
        public static readonly string[] markers = { "[参数]", "[密码]", "[spfile]", "[sncf]", "[ctl1]", "[ctl2]", "[ctl3]", "[redo1]", "[redo2]", "[redo3]" };
        private TextBox txt_db = new TextBox();
        private TextBox txt_psw = new TextBox();
        /// <summary>
        /// One box per marker, in the same order, so box i fills check_db_list[i] and pairs with
        /// markers[i] in save_work.
        /// </summary>
        private TextBox[] txt_files = new TextBox[markers.Length];

        public Oracle_Work_Source_Form()
        {
            this.Name = "Oracle_Work_Source_Form";
            this.Text = "Oracle任务 - 数据库及文件";
            this.ClientSize = new System.Drawing.Size(560, 540);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            string[] labels = { "数据库名:", "数据库密码:", "参数文件:", "密码文件:", "spfile:", "sncf:", "控制文件1:", "控制文件2:", "控制文件3:", "日志文件1:", "日志文件2:", "日志文件3:" };
            for (int i = 0; i < labels.Length; i++)
                this.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 15 + i * 38, Width = 85 });
            txt_db.SetBounds(100, 12, 440, 24);
            txt_psw.SetBounds(100, 50, 440, 24);
            txt_psw.UseSystemPasswordChar = true;
            this.Controls.Add(txt_db);
            this.Controls.Add(txt_psw);
            for (int i = 0; i < markers.Length; i++)
            {
                txt_files[i] = new TextBox();
                txt_files[i].SetBounds(100, 88 + i * 38, 440, 24);
                this.Controls.Add(txt_files[i]);
            }
            Button but_next = new Button { Text = "下一步", Left = 360, Top = 502, Width = 85, Height = 28 };
            Button but_cancel = new Button { Text = "取消", Left = 455, Top = 502, Width = 85, Height = 28 };
            this.Controls.Add(but_next);
            this.Controls.Add(but_cancel);
            but_next.Click += new EventHandler(but_next_Click);
            but_cancel.Click += delegate { Oracle_Work_Remote_Form.close_all_work(); };
            this.Load += new EventHandler(Oracle_Work_Source_Form_Load);
        }

        /// <summary>The text after a marker of backup_dbs, up to the next marker.</summary>
        public static string part(string backup_dbs, string marker, string next)
        {
            int start = backup_dbs.IndexOf(marker);
            // The end marker is searched for only after this marker. Example: in
            // "[参数]p.ora[***][密码]pw.ora", part(s, "[参数]", "[密码]") finds start 0 and end 14, takes
            // "p.ora[***]" and returns "p.ora".
            int end = backup_dbs.IndexOf(next, start + marker.Length);
            if (start < 0 || end < 0) return "";
            return backup_dbs.Substring(start + marker.Length, end - start - marker.Length).Replace("[***]", "").Trim();
        }

        private void Oracle_Work_Source_Form_Load(object sender, EventArgs e)
        {
            if (DbHelper.edit_work_name == "") return;
            string dbs = DbHelper.work_field(DbHelper.edit_work_name, "backup_dbs");
            txt_db.Text = part(dbs, "[数据库]", "[参数]");
            for (int i = 0; i < markers.Length; i++)
                txt_files[i].Text = part(dbs, markers[i], i + 1 < markers.Length ? markers[i + 1] : "[db_psw]");
            // The password is everything after [db_psw] to the end, untrimmed, because save_work
            // appends it last.
            txt_psw.Text = dbs.Substring(dbs.IndexOf("[db_psw]") + "[db_psw]".Length);
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            if (txt_db.Text.Trim() == "" || txt_psw.Text == "")
            {
                MessageBox.Show("对不起,请填写数据库名及密码!", "优备提示");
                return;
            }
            // Cleared first so that a second Next after going back does not append the files
            // twice.
            check_db_list.Clear();
            foreach (TextBox t in txt_files)
            {
                // Stops at the first empty box, leaving check_db_list partly filled and db_name,
                // db_psw and ctl1_file unchanged.
                if (t.Text.Trim() == "")
                {
                    MessageBox.Show("对不起,请填写全部文件!", "优备提示");
                    return;
                }
                check_db_list.Add(t.Text.Trim());
            }
            db_name = txt_db.Text.Trim();
            // The password is kept as typed, without trimming.
            db_psw = txt_psw.Text;
            ctl1_file = check_db_list[4].ToString();
            // OpenForms finds the second page by its Name, so a page hidden by Back is shown again
            // with its entries instead of a new one being built.
            Form next = Application.OpenForms["Oracle_Work_Remote_Form"] ?? new Oracle_Work_Remote_Form();
            this.Visible = false;
            next.Visible = true;
        }
    }
}
