/*
 * Keeps a list of SMS alarm numbers and an alarm text, and watches checked standby servers by
 * ping, sending that text to every number when one of them stops answering. On load, the local
 * helper fills the server list, the number list and the text box from ServerT, bj_table and
 * sys_table. The add, delete and save buttons write back through the same helper. The start button
 * copies the text and numbers into fields and starts one background bj_work thread per checked
 * server. Those threads read the shared fields and stop once break_bj no longer holds their run
 * mark, which the stop button, a new start or Dispose changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using threadt;

namespace sytemex
{
    /// <summary>
    /// Form for editing SMS alarm numbers and the alarm text, and for watching selected standby
    /// servers by ping.
    /// </summary>
    public class System_Bj_Info_Form : Form
    {
        private IContainer components;
        private Label label1;
        private PictureBox pictureBox1;
        private GroupBox groupBox1;
        private Button but_save;
        private Button but_del;
        private Button but_add;
        private RichTextBox richTextBox1;
        private Label label4;
        private ListBox listBox1;
        private Label label3;
        private Label label2;
        private TextBox textBox1;
        private Button button6;
        private Button button5;
        private Label label5;
        private CheckedListBox checkedListBox1;
        private LinkLabel linkLabel1;
        /// <summary>
        /// Set to each checked address in turn during a start, so afterwards it holds the last one.
        /// Workers use their own copy and never read this field.
        /// </summary>
        private string _ip = "";
        /// <summary>
        /// Alarm text captured at start. Every worker reads it when sending SMS.
        /// </summary>
        private string _bj_content = "";
        /// <summary>
        /// Numbers captured at start. Workers read it only when raising an alarm, and each start
        /// clears and refills it.
        /// </summary>
        private ArrayList mobile_list = new ArrayList();
        /// <summary>
        /// Current run mark. It is empty until the first start, then either a GUID string or the
        /// fixed stop value.
        /// </summary>
        private string break_bj = "";

        public System_Bj_Info_Form()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both lists are cleared before filling, so running this again cannot duplicate entries.
        /// The anchors let the group box stretch with the form while the banner stretches only
        /// sideways.
        /// </summary>
        private void System_Bj_Info_Form_Load(object sender, EventArgs e)
        {
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.checkedListBox1.Items.Clear();
            local lo = new local();
            // Only servers whose role differs from the literal in the query are listed. Each
            // entry's ToString is what the user checks and what a worker later pings.
            ArrayList servers = lo.GetFieldValueList("select serverip from ServerT where role!='主机'", "serverip");
            for (int index = 0; index < servers.Count; ++index)
                this.checkedListBox1.Items.Add(servers[index].ToString());
            this.listBox1.Items.Clear();
            ArrayList mobiles = lo.GetFieldValueList("select mobile from bj_table", "mobile");
            for (int index = 0; index < mobiles.Count; ++index)
                this.listBox1.Items.Add(mobiles[index].ToString());
            // Whatever GetFieldValue returns is shown as the saved alarm text.
            this.richTextBox1.Text = lo.GetFieldValue("select bj_content from sys_table", "bj_content");
        }

        /// <summary>
        /// Checks bj_table for the number, inserts it if absent, then mirrors it in the list box
        /// and clears the input for the next entry. Any exception is only shown, and the list stays
        /// unchanged.
        /// </summary>
        private void but_add_Click(object sender, EventArgs e)
        {
            try
            {
                local lo = new local();
                // Apostrophes are removed before both the duplicate check and the insert, because
                // the number is placed inside a quoted SQL literal. Blank input returns without a
                // message.
                this.textBox1.Text = this.textBox1.Text.Replace("'", "");
                if (this.textBox1.Text.Trim() == "")
                    return;
                // A non-empty trimmed result means a row already matches. Input " 138 " is both
                // checked and stored as "138".
                string existing = lo.GetFieldValue("select mobile from bj_table where mobile='" + this.textBox1.Text.Trim() + "'", "mobile");
                if (existing.Trim() != "")
                {
                    MessageBox.Show("对不起，此手机号列表中已经存在!", "优备提示");
                }
                else
                {
                    lo.ENQ("insert into bj_table(mobile)values('" + this.textBox1.Text.Trim() + "')");
                    // The list box is updated only after ENQ returns, so a failed insert leaves it
                    // as it was.
                    this.listBox1.Items.Add(this.textBox1.Text.Trim());
                    this.textBox1.Text = "";
                    this.textBox1.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Deletes the selected number from bj_table, then from the list box. Nothing happens
        /// without a selection except the prompt.
        /// </summary>
        private void but_del_Click(object sender, EventArgs e)
        {
            try
            {
                local lo = new local();

                if (this.listBox1.SelectedIndex >= 0)
                {
                    // The row is matched on the displayed text, with quotes doubled for the SQL
                    // literal.
                    lo.ENQ("delete from bj_table where mobile='" + this.listBox1.Items[this.listBox1.SelectedIndex].ToString().Trim().Replace("'", "''") + "'");
                    // The row is deleted first, so if ENQ throws, the item stays in the list.
                    this.listBox1.Items.RemoveAt(this.listBox1.SelectedIndex);
                }
                else
                {
                    MessageBox.Show("请选择您要删除的手机号!", "优备提示");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Blank text is rejected before any database call. The update has no where clause, so
        /// every row of sys_table gets the text that the load step reads back.
        /// </summary>
        private void but_save_Click(object sender, EventArgs e)
        {
            if (this.richTextBox1.Text.Trim() != "")
            {
                try
                {
                    new local().ENQ("update sys_table set bj_content='" + this.richTextBox1.Text.Trim().Replace("'", "''") + "'");
                    MessageBox.Show("保存成功!", "优备提示");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }
            else
            {
                MessageBox.Show("对不起,报警内容不能为空!", "优备提示");
            }
        }

        /// <summary>
        /// Runs ping once and returns one of two status strings, which bj_work compares exactly.
        /// </summary>
        private static string CmdPing(string strIp)
        {
            Process process = new Process();
            process.StartInfo.FileName = "ping.exe";
            // -n 1 sends a single echo request. Quotes are stripped so the address cannot break
            // out of the quoted argument, and null becomes an empty argument.
            process.StartInfo.Arguments = "-n 1 \"" + (strIp ?? "").Replace("\"", "") + "\"";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            string result = "";
            process.Start();

            // ReadToEnd blocks until ping exits, so one cycle takes the ping time plus the
            // two-second sleep.
            string output = process.StandardOutput.ReadToEnd();
            // Only this exact text in ping's output counts as connected. Any other output,
            // including a timeout, is treated as a failure.
            if (output.IndexOf("(0% loss)") != -1)
                result = "连接";
            else
                result = "异常";
            // Releases the process resources. ping has already exited, because ReadToEnd has
            // returned.
            process.Close();
            return result;
        }

        /// <summary>
        /// Validation runs in order: alarm text, then at least one number, then at least one
        /// checked server. Each failure shows a message and starts nothing.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            // The message and the number list are read only here. Edits or saves made while
            // monitoring is running reach the workers only after a restart.
            this._bj_content = this.richTextBox1.Text.Trim();
            if (this._bj_content.Trim() == "")
            {
                MessageBox.Show("报警内容不能为空!", "优备提示");
            }
            else
            {
                // The list is rebuilt from the list box, so numbers added since the last start are
                // included.
                this.mobile_list.Clear();
                for (int index = 0; index < this.listBox1.Items.Count; ++index)
                    this.mobile_list.Add(this.listBox1.Items[index].ToString());
                if (this.mobile_list.Count < 1)
                {
                    MessageBox.Show("手机号列表不能为空!", "优备提示");
                }
                else
                {
                    // Each start gets its own run mark, handed to its workers. A stop, or a later
                    // start, changes break_bj, which ends every worker of an earlier run.
                    this.break_bj = Guid.NewGuid().ToString();
                    // The lambda captures this local, not the field, so a later start's mark
                    // cannot be mistaken for this run's.
                    string run = this.break_bj;
                    bool started = false;
                    for (int index = 0; index < this.checkedListBox1.Items.Count; ++index)
                    {
                        if (this.checkedListBox1.GetItemChecked(index))
                        {
                            this._ip = this.checkedListBox1.Items[index].ToString();
                            // Each worker is handed its own address, so the next checked server
                            // cannot change it, however late the thread starts. Background threads
                            // do not keep the program alive once it exits.
                            string ip = this._ip;
                            Thread thread = new Thread(() => this.bj_work(ip, run));
                            thread.IsBackground = true;
                            thread.Start();
                            started = true;
                        }
                    }
                    if (!started)
                    {
                        MessageBox.Show("没有选中监控备机!", "优备提示");
                    }
                    else
                    {
                        // The buttons toggle only if at least one worker was started.
                        this.button5.Enabled = false;
                        this.button6.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Watches one address until its run mark changes, an alarm is raised or an exception
        /// occurs. It runs on a background thread and shows its messages from there.
        /// </summary>
        private void bj_work(string strIp, string run)
        {
            try
            {
                // Each worker keeps its own count of consecutive failures.
                int fail_count = 0;
                while (true)
                {
                    // Any value other than this worker's run mark stops it. It is checked once per
                    // cycle, so a stop takes effect within one ping plus the two-second sleep.
                    if (this.break_bj != run)
                    {
                        break;
                    }
                    string state = CmdPing(strIp); //即时获取IP的状态 连接 或 异常
                    if (state != "异常")//正常连接
                    {
                        // One good ping resets the streak, so only five failures in a row raise
                        // the alarm. For example, fail, fail, ok, then five fails alarms on the
                        // eighth ping.
                        if (state == "连接" && fail_count < 5)
                        {
                            fail_count = 0;
                        }
                    }
                    else//异常
                    {
                        ++fail_count;  //异常次数
                    }
                    // After the alarm the loop breaks, so each server alarms at most once per
                    // start and is no longer watched.
                    if (fail_count >= 5 && state == "异常")    //连续检测异常达到5次,则发送短信报警
                    {
                        // Collects each number whose init or send fails, each followed by a comma.
                        string failed_mobiles = "";
                        for (int index = 0; index < this.mobile_list.Count; ++index)
                        {
                            // The modem is initialised again before every number. A number counts
                            // as failed if either the init or the send returns false.
                            if (!smsend.InitModem(1, 115200) || !smsend.SendSms(1, 115200, this._bj_content, this.mobile_list[index].ToString().Trim(), false, false, false))
                                failed_mobiles = failed_mobiles + this.mobile_list[index].ToString().Trim() + ",";
                        }
                        if (failed_mobiles == "")
                        {
                            // Every number succeeded. One message is shown per server, and the
                            // worker ends.
                            MessageBox.Show("备机:" + strIp + " 网络中断,已成功进行手机报警!", "优备提示");
                            break;
                        }
                        // failed_mobiles ends with a trailing comma, which Substring drops, so
                        // "a,b," is shown as "a,b". failed_mobiles is non-empty here, so the
                        // length is at least 1.
                        MessageBox.Show("备机:" + strIp + " 网络中断,已进行手机报警,但手机号:" + failed_mobiles.Substring(0, failed_mobiles.Length - 1) + " 报警信息发送失败!", "优备提示");
                        break;
                    }
                    // The sleep is reached only on cycles without an alarm, so checks are about
                    // two seconds plus the ping time apart.
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this server's monitoring. It is logged and shown.
                DbHelper.write_log(ex.Message.ToString());
                MessageBox.Show("备机:" + strIp + " 监控已停止:" + ex.Message, "优备提示");
            }
        }

        /// <summary>
        /// Writes a fixed value that never equals a GUID string, so every running worker leaves its
        /// loop at its next check. The buttons flip back at once, without waiting for the threads.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            this.break_bj = "break_bj";
            this.button5.Enabled = true;
            this.button6.Enabled = false;
        }

        /// <summary>
        /// Reloads the server list with the same query as the load step. Clearing drops all check
        /// marks, but running workers keep their addresses.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.checkedListBox1.Items.Clear();
            local lo = new local();
            ArrayList servers = lo.GetFieldValueList("select serverip from ServerT where role!='主机'", "serverip");
            for (int index = 0; index < servers.Count; ++index)
                this.checkedListBox1.Items.Add(servers[index].ToString());
        }

        /// <summary>
        /// The mark is changed before base disposal, so workers still sleeping exit on their next
        /// cycle rather than running after the form is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A closed screen stops its workers, as its stop button would.
            this.break_bj = "break_bj";
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires the click, link and load handlers. The stop
        /// button starts disabled, so it can only be used after a successful start.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(System_Bj_Info_Form));
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.groupBox1 = new GroupBox();
            this.label5 = new Label();
            this.checkedListBox1 = new CheckedListBox();
            this.button6 = new Button();
            this.button5 = new Button();
            this.but_save = new Button();
            this.but_del = new Button();
            this.but_add = new Button();
            this.richTextBox1 = new RichTextBox();
            this.label4 = new Label();
            this.listBox1 = new ListBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.textBox1 = new TextBox();
            this.linkLabel1 = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(212, 208, 199);
            this.label1.Location = new Point(12, 7);
            this.label1.Name = "label1";
            this.label1.Size = new Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "移动无线报警";
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(4, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(672, 21);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 45;
            this.pictureBox1.TabStop = false;
            this.groupBox1.Controls.Add(this.linkLabel1);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.checkedListBox1);
            this.groupBox1.Controls.Add(this.button6);
            this.groupBox1.Controls.Add(this.button5);
            this.groupBox1.Controls.Add(this.but_save);
            this.groupBox1.Controls.Add(this.but_del);
            this.groupBox1.Controls.Add(this.but_add);
            this.groupBox1.Controls.Add(this.richTextBox1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.listBox1);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Location = new Point(4, 30);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(671, 505);
            this.groupBox1.TabIndex = 46;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "手机报警";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(44, 222);
            this.label5.Name = "label5";
            this.label5.Size = new Size(59, 12);
            this.label5.TabIndex = 52;
            this.label5.Text = "监控备机:";
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new Point(116, 221);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new Size(387, 116);
            this.checkedListBox1.TabIndex = 51;
            this.button6.BackColor = SystemColors.Control;
            this.button6.Enabled = false;
            this.button6.Location = new Point(128, 457);
            this.button6.Name = "button6";
            this.button6.Size = new Size(73, 21);
            this.button6.TabIndex = 50;
            this.button6.Text = "停止";
            this.button6.UseVisualStyleBackColor = false;
            this.button6.Click += new EventHandler(this.button6_Click);
            this.button5.BackColor = SystemColors.Control;
            this.button5.Location = new Point(45, 457);
            this.button5.Name = "button5";
            this.button5.Size = new Size(73, 21);
            this.button5.TabIndex = 49;
            this.button5.Text = "开启";
            this.button5.UseVisualStyleBackColor = false;
            this.button5.Click += new EventHandler(this.button5_Click);
            this.but_save.BackColor = SystemColors.Control;
            this.but_save.Location = new Point(409, 175);
            this.but_save.Name = "but_save";
            this.but_save.Size = new Size(73, 21);
            this.but_save.TabIndex = 9;
            this.but_save.Text = "保存";
            this.but_save.UseVisualStyleBackColor = false;
            this.but_save.Click += new EventHandler(this.but_save_Click);
            this.but_del.BackColor = SystemColors.Control;
            this.but_del.Location = new Point(409, 115);
            this.but_del.Name = "but_del";
            this.but_del.Size = new Size(73, 21);
            this.but_del.TabIndex = 8;
            this.but_del.Text = "删除";
            this.but_del.UseVisualStyleBackColor = false;
            this.but_del.Click += new EventHandler(this.but_del_Click);
            this.but_add.BackColor = SystemColors.Control;
            this.but_add.Location = new Point(409, 47);
            this.but_add.Name = "but_add";
            this.but_add.Size = new Size(73, 21);
            this.but_add.TabIndex = 7;
            this.but_add.Text = "添加";
            this.but_add.UseVisualStyleBackColor = false;
            this.but_add.Click += new EventHandler(this.but_add_Click);
            this.richTextBox1.Location = new Point(116, 144);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new Size(287, 54);
            this.richTextBox1.TabIndex = 6;
            this.richTextBox1.Text = "";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(44, 147);
            this.label4.Name = "label4";
            this.label4.Size = new Size(59, 12);
            this.label4.TabIndex = 5;
            this.label4.Text = "报警内容:";
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 12;
            this.listBox1.Location = new Point(116, 74);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(287, 64);
            this.listBox1.TabIndex = 4;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(44, 91);
            this.label3.Name = "label3";
            this.label3.Size = new Size(71, 12);
            this.label3.TabIndex = 3;
            this.label3.Text = "删除手机号:";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(44, 50);
            this.label2.Name = "label2";
            this.label2.Size = new Size(71, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "输入手机号:";
            this.textBox1.Location = new Point(116, 47);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(287, 21);
            this.textBox1.TabIndex = 1;
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(510, 221);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(29, 12);
            this.linkLabel1.TabIndex = 53;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "刷新";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(236, 235, 231);
            this.ClientSize = new Size(680, 541);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "System_Bj_Info_Form";
            this.Text = "System_Bj_Info_Form";
            this.Load += new EventHandler(this.System_Bj_Info_Form_Load);
            ((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
