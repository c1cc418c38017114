/*
 * The last page of the file-sync job wizard takes a job name and description, then saves them with
 * the source paths and remote target gathered on the earlier pages. Source paths are read from
 * File_Sync_Work_Source_Form.get_path_al, and the remote address and folder from static fields of
 * File_Sync_Create_Work_Remote_Form. DbHelper.edit_work_name decides whether Finish creates a new
 * job or edits an existing one. On success it writes the row to sql_backup_sync_t, creates or
 * moves the job's own .mdb copy and logs the change. It then mirrors the change into the open job
 * list grid, reloads the job list and closes every wizard page. Back shows the hidden previous
 * page, and Cancel closes all pages without saving.
 */
namespace sytemex
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// The form keeps no job state of its own beyond its two text boxes; everything else is read
    /// from static members of other classes at the moment Finish is pressed.
    /// </summary>
    public class File_Sync_Work_info_Form : Form
    {
        private IContainer components;
        private Label label1;
        private LinkLabel linkLabel4;
        private Button but_finishi;
        private Button but_prio;
        private Button but_Cancel;
        private Label label3;
        private Panel panel1;
        private PictureBox pictureBox7;
        private Panel panel3;
        private LinkLabel linkLabel2;
        private LinkLabel linkLabel1;
        private PictureBox pictureBox6;
        private PictureBox pictureBox5;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Panel panel2;
        private Label label5;
        private RichTextBox txt_memo;
        private Label label2;
        private Label label9;
        /// <summary>
        /// The job name is trimmed before every use and serves as the table key, the database file
        /// suffix, the log text and the grid's name cell.
        /// </summary>
        private TextBox txt_work;

        public File_Sync_Work_info_Form()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null value is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value == null) ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Discards the wizard by closing every page, this one included, without writing anything.
        /// </summary>
        private void but_Cancel_Click(object sender, EventArgs e)
        {
            close_all_work();
        }

        private void but_prio_Click(object sender, EventArgs e)
        {
            // The previous page is only hidden, not closed, so showing it again keeps what was
            // entered there.
            Form form = Application.OpenForms["File_Sync_Create_Work_Remote_Form"];
            if (form != null)
            {
                form.Visible = true;
            }
            // This page is hidden rather than closed, so its text boxes keep their contents while
            // it stays open.
            this.Visible = false;
        }

        /// <summary>
        /// Closes the three wizard pages by form name. Any page that is not open is skipped.
        /// </summary>
        public static void close_all_work()
        {
            // Each page is found through Application.OpenForms by its form Name. This page is
            // closed last, so when the call comes from its own buttons the other pages have
            // already closed by then.
            Form source = Application.OpenForms["File_Sync_Work_Source_Form"];
            if (source != null)
            {
                source.Close();
            }
            Form remote = Application.OpenForms["File_Sync_Create_Work_Remote_Form"];
            if (remote != null)
            {
                remote.Close();
            }
            Form info = Application.OpenForms["File_Sync_Work_info_Form"];
            if (info != null)
            {
                info.Close();
            }
        }

        private void but_finishi_Click(object sender, EventArgs e)
        {
            // Any exception in the steps below, including database and file errors, ends up in the
            // catch at the bottom. Steps that finished before the exception stay done.
            try
            {
                // Both name and description are required and are checked after trimming.
                if ((this.txt_work.Text.Trim() != "") && (this.txt_memo.Text.Trim() != ""))
                {
                    // The name also names the job's database file, so it must be a plain file name.
                    if (this.txt_work.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || this.txt_work.Text.IndexOf('\\') >= 0)
                    {
                        MessageBox.Show("对不起,任务名称不能含有 \\ / : * ? \" < > | 等字符!", "优备提示");
                        return;
                    }
                    // The loop takes the paths chosen on the first page and trims each one. An
                    // empty list leaves paths as an empty string.
                    string paths = "";
                    for (int i = 0; i < File_Sync_Work_Source_Form.get_path_al.Count; i++)
                    {
                        // Every path gets the "[***]" marker after it, so the list always ends
                        // with one, e.g. "C:\a[***]D:\b[***]".
                        paths = paths + File_Sync_Work_Source_Form.get_path_al[i].ToString().Trim() + "[***]";
                    }
                    local lo = new local();
                    // An empty edit_work_name means a new job. Otherwise it holds the current name
                    // of the job being edited.
                    if (DbHelper.edit_work_name.Trim() == "")
                    {
                        // Every user value is spliced into the SQL as a quoted literal, so each
                        // one passes through SqlText first.
                        string existing_name = lo.GetFieldValue("select workname from sql_backup_sync_t where workname='" + SqlText(this.txt_work.Text.Trim()) + "'", "workname");
                        // An empty lookup result is taken to mean no job has this name yet. Job
                        // names must stay unique because they key both the table row and the
                        // database file name.
                        if (existing_name.Trim() == "")
                        {
                            // work_type is fixed to the file-sync label, and create_user takes the
                            // name held in DbHelper._username.
                            lo.ENQ("insert into sql_backup_sync_t(workname,backup_dbs,work_type,remoteip,remote_tmp,work_memo,create_user)values('" + SqlText(this.txt_work.Text.Trim()) + "','" + SqlText(paths) + "','文件同步','" + SqlText(File_Sync_Create_Work_Remote_Form.remoteip) + "','" + SqlText(File_Sync_Create_Work_Remote_Form.remotepath) + "','" + SqlText(this.txt_memo.Text.Trim()) + "','" + SqlText(DbHelper._username) + "')");
                            // Each job gets its own copy of the template database, named after the
                            // job. The copy overwrites any existing file of that name.
                            File.Copy(Application.StartupPath + @"\sy_f_tmp\tempf.mdb", Application.StartupPath + @"\sy_f_tmp\tempf_" + this.txt_work.Text.Trim() + ".mdb", true);
                            // The log entry records the new job under the file-sync category with
                            // its trimmed name.
                            DbHelper.add_log("文件同步", "新建任务" + this.txt_work.Text.Trim());
                        }
                        else
                        {
                            MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                            return;
                        }
                    }
                    else
                    {
                        // A rename onto another job's name is refused, as for a new job. A change
                        // of letter case alone keeps the job's own name.
                        if (!string.Equals(DbHelper.edit_work_name.Trim(), this.txt_work.Text.Trim(), StringComparison.OrdinalIgnoreCase) && lo.GetFieldValue("select workname from sql_backup_sync_t where workname=@p0", "workname", this.txt_work.Text.Trim()).Trim() != "")
                        {
                            MessageBox.Show("对不起,任务名称已经存在,请重新命名!", "优备提示");
                            return;
                        }
                        // The WHERE clause matches on the old name, so a rename changes the key in
                        // this same statement.
                        lo.ENQ("update sql_backup_sync_t set workname='" + SqlText(this.txt_work.Text.Trim()) + "',backup_dbs='" + SqlText(paths) + "',remoteip='" + SqlText(File_Sync_Create_Work_Remote_Form.remoteip) + "',remote_tmp='" + SqlText(File_Sync_Create_Work_Remote_Form.remotepath) + "',work_memo='" + SqlText(this.txt_memo.Text.Trim()) + "' where workname='" + SqlText(DbHelper.edit_work_name.Trim()) + "'");
                        if (!string.Equals(DbHelper.edit_work_name.Trim(), this.txt_work.Text.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            // A rename moves the job's database by copying it to the new name and
                            // then deleting the old file. If the delete fails, it is ignored and
                            // the old file stays. A change of letter case alone names the same
                            // file, so it is left where it is.
                            File.Copy(Application.StartupPath + @"\sy_f_tmp\tempf_" + DbHelper.edit_work_name.Trim() + ".mdb", Application.StartupPath + @"\sy_f_tmp\tempf_" + this.txt_work.Text.Trim() + ".mdb", true);
                            try
                            {
                                File.Delete(Application.StartupPath + @"\sy_f_tmp\tempf_" + DbHelper.edit_work_name.Trim() + ".mdb");
                            }
                            catch
                            {
                            }
                        }
                        // The log entry carries the new name, not the old one.
                        DbHelper.add_log("文件同步", "修改任务" + this.txt_work.Text.Trim());
                    }
                    // The saved job is mirrored into the grid on File_Sync_Work_Form, so the
                    // visible list shows the change right away.
                    DataGridView view = (DataGridView) Application.OpenForms["File_Sync_Work_Form"].Controls["dataGridView1"];
                    if (view != null)
                    {
                        // Turns the stored form into a display form by swapping each marker for a
                        // comma and then dropping the final comma, e.g. "C:\a,D:\b,". Display
                        // becomes "C:\a,D:\b".
                        paths = paths.Replace("[***]", ",");
                        paths = paths.Substring(0, paths.Length - 1);
                        if (DbHelper.edit_work_name.Trim() == "")
                        {
                            // A new job is appended as a row holding the select cell as the text
                            // "false", the name, the display paths, the job type label, and the
                            // placeholder "无" in the last two columns.
                            view.Rows.Add();
                            view.Rows[view.Rows.Count - 1].Cells[0].Value = "false";
                            view.Rows[view.Rows.Count - 1].Cells[1].Value = this.txt_work.Text.Trim();
                            view.Rows[view.Rows.Count - 1].Cells[2].Value = paths;
                            view.Rows[view.Rows.Count - 1].Cells[3].Value = "文件同步";
                            view.Rows[view.Rows.Count - 1].Cells[4].Value = "无";
                            view.Rows[view.Rows.Count - 1].Cells[5].Value = "无";
                        }
                        else
                        {
                            for (int j = 0; j < view.RowCount; j++)
                            {
                                // Matching ignores case, and every matching row is updated.
                                if (view.Rows[j].Cells[1].Value.ToString().ToLower() == DbHelper.edit_work_name.ToLower().Trim())
                                {
                                    // Only the name and paths cells are refreshed; the other
                                    // columns keep their earlier values.
                                    view.Rows[j].Cells[1].Value = this.txt_work.Text.Trim();
                                    view.Rows[j].Cells[2].Value = paths;
                                }
                            }
                        }
                    }
                    // The mode test repeats the one above; nothing in this method clears
                    // edit_work_name, so it still tells new from edit.
                    if (DbHelper.edit_work_name.Trim() == "")
                    {
                        MessageBox.Show("任务已生成!", "优备提示");
                    }
                    else
                    {
                        MessageBox.Show("任务已修改!", "优备提示");
                    }
                    // The job list is reloaded before closing, so the next open sees the saved
                    // job.
                    DbHelper.load_all_work_list();
                    close_all_work();
                }
                else
                {
                    MessageBox.Show("对不起,任务信息不能为空!", "优备提示");
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is passed to the log and to the dialog.
                DbHelper.write_log(exception.Message.ToString());
                MessageBox.Show(exception.Message.ToString(), "优备提示");
            }
        }

        /// <summary>
        /// In new-job mode the fields keep their designer defaults, so both start empty.
        /// </summary>
        private void File_Sync_Work_info_Form_Load(object sender, EventArgs e)
        {
            try
            {
                // In edit mode, the fields are filled from the stored job.
                if (DbHelper.edit_work_name.Trim() != "")
                {
                    local lo = new local();
                    this.txt_work.Text = DbHelper.edit_work_name.Trim();
                    // The description is read back by the name just placed in txt_work, which is
                    // the trimmed edit_work_name.
                    this.txt_memo.Text = lo.GetFieldValue("select work_memo from sql_backup_sync_t where workname='" + SqlText(this.txt_work.Text.Trim()) + "'", "work_memo");
                }
            }
            catch (Exception exception)
            {
                // Load errors are logged but not shown, so the page still opens with whatever
                // fields were filled before the failure.
                DbHelper.write_log(exception.Message.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout has a left step panel listing the three wizard steps, a header image
        /// with the page title, and the name and description inputs with their labels inside
        /// panel2. Below a divider sit the Back, Finish and Cancel buttons. It also hooks the three
        /// button clicks and the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(File_Sync_Work_info_Form));
            this.label1 = new Label();
            this.linkLabel4 = new LinkLabel();
            this.but_finishi = new Button();
            this.but_prio = new Button();
            this.but_Cancel = new Button();
            this.label3 = new Label();
            this.panel1 = new Panel();
            this.pictureBox7 = new PictureBox();
            this.panel3 = new Panel();
            this.linkLabel2 = new LinkLabel();
            this.linkLabel1 = new LinkLabel();
            this.pictureBox6 = new PictureBox();
            this.pictureBox5 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.panel2 = new Panel();
            this.label5 = new Label();
            this.txt_memo = new RichTextBox();
            this.label2 = new Label();
            this.label9 = new Label();
            this.txt_work = new TextBox();
            ((ISupportInitialize) this.pictureBox7).BeginInit();
            this.panel3.SuspendLayout();
            ((ISupportInitialize) this.pictureBox6).BeginInit();
            ((ISupportInitialize) this.pictureBox5).BeginInit();
            ((ISupportInitialize) this.pictureBox3).BeginInit();
            ((ISupportInitialize) this.pictureBox2).BeginInit();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(0x48, 0x68, 0x6a);
            this.label1.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0x86);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(0x1a, 0x12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x3f, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "任务向导";
            this.linkLabel4.AutoSize = true;
            this.linkLabel4.BackColor = Color.White;
            this.linkLabel4.DisabledLinkColor = Color.White;
            this.linkLabel4.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabel4.LinkColor = Color.Black;
            this.linkLabel4.Location = new Point(0x43, 0x63);
            this.linkLabel4.Name = "linkLabel4";
            this.linkLabel4.Size = new Size(0x35, 12);
            this.linkLabel4.TabIndex = 9;
            this.linkLabel4.TabStop = true;
            this.linkLabel4.Text = "任务信息";
            this.but_finishi.BackColor = SystemColors.Control;
            this.but_finishi.Location = new Point(0x2a4, 550);
            this.but_finishi.Name = "but_finishi";
            this.but_finishi.Size = new Size(0x4b, 0x17);
            this.but_finishi.TabIndex = 0x3e;
            this.but_finishi.Text = "完成";
            this.but_finishi.UseVisualStyleBackColor = false;
            this.but_finishi.Click += new EventHandler(this.but_finishi_Click);
            this.but_prio.BackColor = SystemColors.Control;
            this.but_prio.Location = new Point(0x242, 0x225);
            this.but_prio.Name = "but_prio";
            this.but_prio.Size = new Size(0x4b, 0x17);
            this.but_prio.TabIndex = 60;
            this.but_prio.Text = "上一步(&B)";
            this.but_prio.UseVisualStyleBackColor = false;
            this.but_prio.Click += new EventHandler(this.but_prio_Click);
            this.but_Cancel.BackColor = SystemColors.Control;
            this.but_Cancel.Location = new Point(0x2f5, 0x225);
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.Size = new Size(0x4b, 0x17);
            this.but_Cancel.TabIndex = 0x3d;
            this.but_Cancel.Text = "取消";
            this.but_Cancel.UseVisualStyleBackColor = false;
            this.but_Cancel.Click += new EventHandler(this.but_Cancel_Click);
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(0x48, 0x68, 0x6a);
            this.label3.Font = new Font("宋体", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0x86);
            this.label3.ForeColor = Color.White;
            this.label3.Location = new Point(0xbb, 0x13);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x3f, 13);
            this.label3.TabIndex = 0x3b;
            this.label3.Text = "任务信息";
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Location = new Point(-5, 0x220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x35b, 4);
            this.panel1.TabIndex = 0x3a;
            this.pictureBox7.Image = (Image) resources.GetObject("pictureBox7.Image");
            this.pictureBox7.Location = new Point(0xa6, 14);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new Size(0x2a4, 0x17);
            this.pictureBox7.TabIndex = 0x39;
            this.pictureBox7.TabStop = false;
            this.panel3.BackColor = Color.FromArgb(0xbf, 0xd0, 0xd7);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.linkLabel4);
            this.panel3.Controls.Add(this.linkLabel2);
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Controls.Add(this.pictureBox6);
            this.panel3.Controls.Add(this.pictureBox5);
            this.panel3.Controls.Add(this.pictureBox3);
            this.panel3.Controls.Add(this.pictureBox2);
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Location = new Point(-5, 1);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(0xa9, 0x220);
            this.panel3.TabIndex = 0x38;
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.BackColor = Color.White;
            this.linkLabel2.DisabledLinkColor = Color.White;
            this.linkLabel2.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabel2.LinkColor = Color.Black;
            this.linkLabel2.Location = new Point(0x43, 0x4c);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new Size(0x35, 12);
            this.linkLabel2.TabIndex = 7;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "目标目录";
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = Color.White;
            this.linkLabel1.DisabledLinkColor = Color.White;
            this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabel1.LinkColor = Color.Black;
            this.linkLabel1.Location = new Point(0x43, 0x33);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(0x35, 12);
            this.linkLabel1.TabIndex = 6;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "源 目 录";
            this.pictureBox6.Image = (Image) resources.GetObject("pictureBox6.Image");
            this.pictureBox6.Location = new Point(0x23, 0x2f);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new Size(0x15, 0x13);
            this.pictureBox6.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox6.TabIndex = 5;
            this.pictureBox6.TabStop = false;
            this.pictureBox5.Image = (Image) resources.GetObject("pictureBox5.Image");
            this.pictureBox5.Location = new Point(0x23, 0x49);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new Size(0x15, 0x13);
            this.pictureBox5.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox5.TabIndex = 4;
            this.pictureBox5.TabStop = false;
            this.pictureBox3.Image = (Image) resources.GetObject("pictureBox3.Image");
            this.pictureBox3.Location = new Point(0x23, 0x60);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(0x15, 0x13);
            this.pictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 2;
            this.pictureBox3.TabStop = false;
            this.pictureBox2.BackColor = Color.White;
            this.pictureBox2.Location = new Point(0x10, 0x23);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(0x86, 0x8d);
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            this.pictureBox1.Image = (Image) resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(0x10, 13);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x86, 0x17);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.panel2.BackColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.txt_memo);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label9);
            this.panel2.Controls.Add(this.txt_work);
            this.panel2.Location = new Point(0xa7, 0x25);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(0x2a3, 0x1fc);
            this.panel2.TabIndex = 0x37;
            this.label5.AutoSize = true;
            this.label5.Location = new Point(0x57, 210);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x83, 12);
            this.label5.TabIndex = 0x18;
            this.label5.Text = "(注:不可超过50个字符)";
            this.txt_memo.Location = new Point(0x59, 0x38);
            this.txt_memo.Name = "txt_memo";
            this.txt_memo.Size = new Size(0x1fd, 0x95);
            this.txt_memo.TabIndex = 0x10;
            this.txt_memo.Text = "";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x17, 0x39);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x3b, 12);
            this.label2.TabIndex = 15;
            this.label2.Text = "任务描述:";
            this.label9.AutoSize = true;
            this.label9.Location = new Point(0x17, 0x1a);
            this.label9.Name = "label9";
            this.label9.Size = new Size(0x3b, 12);
            this.label9.TabIndex = 13;
            this.label9.Text = "任务名称:";
            this.txt_work.Location = new Point(0x59, 0x15);
            this.txt_work.Name = "txt_work";
            this.txt_work.Size = new Size(0xcd, 0x15);
            this.txt_work.TabIndex = 14;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(0xec, 0xeb, 0xe7);
            base.ClientSize = new Size(848, 574);
            base.Controls.Add(this.but_finishi);
            base.Controls.Add(this.but_prio);
            base.Controls.Add(this.but_Cancel);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.panel1);
            base.Controls.Add(this.pictureBox7);
            base.Controls.Add(this.panel3);
            base.Controls.Add(this.panel2);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            base.Name = "File_Sync_Work_info_Form";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "系统设置(任务信息)--文件同步";
            base.Load += new EventHandler(this.File_Sync_Work_info_Form_Load);
            ((ISupportInitialize) this.pictureBox7).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((ISupportInitialize) this.pictureBox6).EndInit();
            ((ISupportInitialize) this.pictureBox5).EndInit();
            ((ISupportInitialize) this.pictureBox3).EndInit();
            ((ISupportInitialize) this.pictureBox2).EndInit();
            ((ISupportInitialize) this.pictureBox1).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
