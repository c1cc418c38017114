/*
 * Restores SQL Server databases from the stored backup files of a chosen backup job. Load fills
 * the job list and a tree of local databases, picking a job lists its databases in treeView1, and
 * checking them fills db_list in check order. The restore button validates the inputs, may open
 * the rename form, copies the job's paths, address and type into fields, and then starts
 * datarestoreWork on a new thread. That worker picks a full backup and, for non-full jobs, a log
 * chain from the job's backtable, fetches the files and runs one restore batch per database. The
 * worker reports back only through msg, which timer1 polls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.ServiceProcess;

namespace sytemex
{
	/// <summary>
	/// Borderless form (FormBorderStyle.None) whose fields below carry one restore's settings from
	/// the UI thread to the worker thread.
	/// </summary>
	public class Db_Backup_Restore_Form : System.Windows.Forms.Form
	{
		
        /// <summary>
        /// Checked source database names from treeView1, in check order without duplicates. Cleared
        /// on Load and on every job change. The worker reads it by index, and the rename form gets
        /// the same ArrayList reference, not a copy.
        /// </summary>
        ArrayList db_list = new ArrayList();
        /// <summary>
        /// Restore point as text. It is copied from txt_time before the worker starts. The worker
        /// then moves it per database, so after a run it holds the value used for the last
        /// database.
        /// </summary>
        string HFdatatime = "";
        /// <summary>
        /// Progress text written by the worker thread and copied to label4 by timer1_Tick on the UI
        /// thread.
        /// </summary>
        string msg = "";
        string errorstr = "";
        /// <summary>
        /// remoteip and remoteport are filled through out parameters by get_serverip_port for the
        /// chosen job, and every file fetch in the worker uses them.
        /// </summary>
        string remoteip = "";
        string remoteport = "";
        /// <summary>
        /// Job name. It builds the per-job table name backtable_&lt;work_name&gt;, which is always
        /// wrapped with sql_name.
        /// </summary>
        string work_name = "";
        /// <summary>
        /// The job's remote_tmp value. Each fetched file's source path is this folder joined with
        /// the file's backname.
        /// </summary>
        string remote_path = "";
        private int current_frm_Width = 0;
        /// <summary>
        /// Target folder from textBox1, with any one trailing backslash removed. Backup files are
        /// downloaded here, and the restored .mdf and .ldf files are moved here.
        /// </summary>
        string local_path = "";
        /// <summary>
        /// A single instance shared by every fetch of a run: the full backup and each log file.
        /// </summary>
        File_Backup_Restore_Class restorefile = new File_Backup_Restore_Class();
        /// <summary>
        /// The job's backup_type. "全备" takes the single full-restore path in the worker. Any other
        /// value takes the full-plus-log-chain path.
        /// </summary>
        string backup_type = "";
        /// <summary>
        /// The worker thread of the latest restore. timer1_Tick checks IsAlive on it to know when
        /// to stop polling.
        /// </summary>
        System.Threading.Thread restore_thread;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button but_restore;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ComboBox combox_work;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TreeView treeView2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.LinkLabel link_gettime;
        private System.Windows.Forms.TextBox txt_time;
        private System.Windows.Forms.Button but_look;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.LinkLabel link_fresh;
        private Button button1;
        private Label label7;

        /// <summary>
        /// Only the controls are built here. Data is loaded later by the Load event.
        /// </summary>
        public Db_Backup_Restore_Form()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
        }
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds imageList1 and timer1, which were created with it as their
			// container, so disposing it releases both.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Db_Backup_Restore_Form));
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.link_gettime = new System.Windows.Forms.LinkLabel();
            this.txt_time = new System.Windows.Forms.TextBox();
            this.but_restore = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.but_look = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.treeView2 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.combox_work = new System.Windows.Forms.ComboBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.label5 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.link_fresh = new System.Windows.Forms.LinkLabel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tabPage2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(208)))), ((int)(((byte)(199)))));
            this.label1.Location = new System.Drawing.Point(7, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "数据恢复";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.button1);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.link_gettime);
            this.tabPage2.Controls.Add(this.txt_time);
            this.tabPage2.Controls.Add(this.but_restore);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Location = new System.Drawing.Point(4, 24);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(686, 502);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "恢复文件";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.tabPage2.Click += new System.EventHandler(this.tabPage2_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(202, 432);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(0, 12);
            this.label7.TabIndex = 16;
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.SystemColors.Control;
            this.button1.Location = new System.Drawing.Point(416, 409);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(105, 20);
            this.button1.TabIndex = 15;
            this.button1.Text = "获取备份时间段";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(104, 454);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0, 12);
            this.label4.TabIndex = 14;
            // 
            // link_gettime
            // 
            this.link_gettime.AutoSize = true;
            this.link_gettime.Location = new System.Drawing.Point(104, 432);
            this.link_gettime.Name = "link_gettime";
            this.link_gettime.Size = new System.Drawing.Size(77, 12);
            this.link_gettime.TabIndex = 13;
            this.link_gettime.TabStop = true;
            this.link_gettime.Text = "获取当前时间";
            this.link_gettime.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_gettime_LinkClicked);
            // 
            // txt_time
            // 
            this.txt_time.Location = new System.Drawing.Point(106, 408);
            this.txt_time.Name = "txt_time";
            this.txt_time.Size = new System.Drawing.Size(207, 21);
            this.txt_time.TabIndex = 12;
            // 
            // but_restore
            // 
            this.but_restore.BackColor = System.Drawing.SystemColors.Control;
            this.but_restore.Enabled = false;
            this.but_restore.Location = new System.Drawing.Point(328, 409);
            this.but_restore.Name = "but_restore";
            this.but_restore.Size = new System.Drawing.Size(75, 20);
            this.but_restore.TabIndex = 9;
            this.but_restore.Text = "恢复";
            this.but_restore.UseVisualStyleBackColor = false;
            this.but_restore.Click += new System.EventHandler(this.but_restore_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(70, 414);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "日期";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 414);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "恢复时间";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.but_look);
            this.groupBox3.Controls.Add(this.textBox1);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.treeView2);
            this.groupBox3.Location = new System.Drawing.Point(328, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(334, 390);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "本机数据库";
            // 
            // but_look
            // 
            this.but_look.BackColor = System.Drawing.SystemColors.Control;
            this.but_look.Location = new System.Drawing.Point(268, 18);
            this.but_look.Name = "but_look";
            this.but_look.Size = new System.Drawing.Size(55, 21);
            this.but_look.TabIndex = 63;
            this.but_look.Text = "浏览...";
            this.but_look.UseVisualStyleBackColor = false;
            this.but_look.Click += new System.EventHandler(this.but_look_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(164, 19);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(100, 21);
            this.textBox1.TabIndex = 62;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(44, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(119, 12);
            this.label6.TabIndex = 60;
            this.label6.Text = "恢复数据库路径选择:";
            // 
            // treeView2
            // 
            this.treeView2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(252)))), ((int)(((byte)(255)))));
            this.treeView2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.treeView2.ImageIndex = 0;
            this.treeView2.ImageList = this.imageList1;
            this.treeView2.Indent = 18;
            this.treeView2.ItemHeight = 19;
            this.treeView2.Location = new System.Drawing.Point(12, 45);
            this.treeView2.Name = "treeView2";
            this.treeView2.SelectedImageIndex = 0;
            this.treeView2.ShowLines = false;
            this.treeView2.Size = new System.Drawing.Size(313, 339);
            this.treeView2.TabIndex = 59;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "小图标副本.jpg");
            this.imageList1.Images.SetKeyName(1, "文件夹小图标 副  本.jpg");
            this.imageList1.Images.SetKeyName(2, "1副本.jpg");
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.combox_work);
            this.groupBox2.Controls.Add(this.treeView1);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(13, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(309, 390);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "备份任务";
            // 
            // combox_work
            // 
            this.combox_work.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.combox_work.FormattingEnabled = true;
            this.combox_work.Location = new System.Drawing.Point(72, 19);
            this.combox_work.Name = "combox_work";
            this.combox_work.Size = new System.Drawing.Size(121, 20);
            this.combox_work.TabIndex = 59;
            this.combox_work.TextChanged += new System.EventHandler(this.combox_work_TextChanged);
            // Mono raises no TextChanged when a drop-down list changes its selection.
            this.combox_work.SelectedIndexChanged += new System.EventHandler(this.combox_work_TextChanged);
            // 
            // treeView1
            // 
            this.treeView1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(252)))), ((int)(((byte)(255)))));
            this.treeView1.CheckBoxes = true;
            this.treeView1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Indent = 18;
            this.treeView1.ItemHeight = 19;
            this.treeView1.Location = new System.Drawing.Point(6, 45);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowLines = false;
            this.treeView1.Size = new System.Drawing.Size(294, 339);
            this.treeView1.TabIndex = 58;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 12);
            this.label5.TabIndex = 7;
            this.label5.Text = "任务名称:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(2, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(672, 21);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(-6, 28);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(694, 530);
            this.tabControl1.TabIndex = 7;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.link_fresh);
            this.panel2.Location = new System.Drawing.Point(-4, 25);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(688, 36);
            this.panel2.TabIndex = 10;
            // 
            // link_fresh
            // 
            this.link_fresh.AutoSize = true;
            this.link_fresh.Location = new System.Drawing.Point(26, 12);
            this.link_fresh.Name = "link_fresh";
            this.link_fresh.Size = new System.Drawing.Size(29, 12);
            this.link_fresh.TabIndex = 62;
            this.link_fresh.TabStop = true;
            this.link_fresh.Text = "刷新";
            this.link_fresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_fresh_LinkClicked_1);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Db_Backup_Restore_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));
            this.ClientSize = new System.Drawing.Size(680, 541);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Db_Backup_Restore_Form";
            this.Text = "Db_Backup_Restore_Form";
            this.Resize += new System.EventHandler(this.Db_Backup_Restore_Form_Resize);
            this.Load += new System.EventHandler(this.Db_Backup_Restore_Form_Load);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Runs at form load and again from the refresh link. It sets anchors, enables restore for
        /// admin, rebuilds the local tree and refills the job list from sql_backup_sync_t.
        /// </summary>
        private void Db_Backup_Restore_Form_Load(object sender, EventArgs e)
        {
            // These anchors let the tab page content and top bar stretch when the form is resized.
            tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            // The chained assignment gives all four controls the same anchors. groupBox2 and
            // treeView1 are not anchored right and keep their width.
            groupBox3.Anchor = treeView2.Anchor = panel2.Anchor = pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Restore is enabled only for the admin user; the designer leaves it disabled.
            if (DbHelper._username.ToLower() == "admin")
            {
                but_restore.Enabled = true;
            }

            db_list.Clear();
            // load_tv2 sits outside the try below, so an error while listing local databases is
            // not caught here and leaves Load.
            load_tv2();

            try
            {
                local lo = new local();

                // Only jobs whose work_type equals the literal "数据库备份" are listed. Other jobs in
                // the same table are not offered.
                ArrayList worknames = lo.GetFieldValueList("select workname from sql_backup_sync_t where work_type='数据库备份'", "workname");

                // Clearing before the refill keeps a repeated Load, such as one from the refresh
                // link, from adding each job twice.
                combox_work.Items.Clear();

                for (int k = 0; k < worknames.Count; k++)
                {
                    combox_work.Items.Add(worknames[k].ToString());
                }
            }
            catch (Exception ex)
            {
                // A failing job query is only logged, and the combo box stays empty.
                DbHelper.write_log(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Rebuilds treeView2 as a display of the local server's user databases: a root with image
        /// 1 and children with image 2. The restore takes its target folder from textBox1, not from
        /// this tree.
        /// </summary>
        private void load_tv2()
        {
            treeView2.Nodes.Clear();
            treeView2.Nodes.Add("本机数据库");
            treeView2.Nodes[0].ImageIndex = 1;
            treeView2.Nodes[0].SelectedImageIndex = 1;

            local lo = new local();

            // Names come from sysdatabases, sorted by name, so the children appear in alphabetical
            // order.
            ArrayList databases = lo.GetMasterFieldValueList("SELECT name FROM sysdatabases ORDER BY name", "name");

            for (int i = 0; i < databases.Count; i++)
            {
                // The name is trimmed and lowered for the filter test only. The node text below
                // uses the untrimmed value.
                string dbname = databases[i].ToString().Trim();

                // This is a substring test, so any database whose name merely contains one of
                // these words is hidden too.
                if (dbname.ToLower().IndexOf("master") < 0 && dbname.ToLower().IndexOf("msdb") < 0 && dbname.ToLower().IndexOf("model") < 0 && dbname.ToLower().IndexOf("pubs") < 0 && dbname.ToLower().IndexOf("northwind") < 0 && dbname.ToLower().IndexOf("rcafe") < 0)
                {
                    treeView2.Nodes[0].Nodes.Add(databases[i].ToString());
                    treeView2.Nodes[0].LastNode.ImageIndex = 2;
                    treeView2.Nodes[0].LastNode.SelectedImageIndex = 2;
                }
            }
            // ExpandAll shows every database without the user opening the root.
            treeView2.ExpandAll();

        }

        private void Db_Backup_Restore_Form_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changing the job clears the selection and rebuilds the tree from the job's backup_dbs
        /// list.
        /// </summary>
        private void combox_work_TextChanged(object sender, EventArgs e)
        {
            // The rebuilt nodes all start unchecked, so the selection is emptied along with them.
            db_list.Clear();
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add("数据库");
            treeView1.Nodes[0].ImageIndex = 1;
            treeView1.Nodes[0].SelectedImageIndex = 1;

            local lo = new local();

            // Single quotes in the job name are doubled so the name still matches inside the SQL
            // literal.
            string backup_dbs = lo.GetFieldValue("select backup_dbs from sql_backup_sync_t where workname='" + combox_work.Text.Trim().Replace("'", "''") + "'", "backup_dbs");

            // An empty or blank backup_dbs leaves the tree with only its root node.
            if (backup_dbs.Trim() != "")
            {
                // get_dbs keeps the stored order, so the children appear in the order the job
                // saved them.
                ArrayList list = get_dbs(backup_dbs);

                for (int i = 0; i < list.Count; i++)
                {
                    treeView1.Nodes[0].Nodes.Add(list[i].ToString());
                    treeView1.Nodes[0].LastNode.ImageIndex = 2;
                    treeView1.Nodes[0].LastNode.SelectedImageIndex = 2;
                }
            }
            // The children are expanded so their checkboxes can be ticked at once.
            treeView1.Nodes[0].ExpandAll();
        }

        /// <summary>
        /// Splits the stored list on the "[***]" separator. Each name must be followed by a
        /// separator, and text after the last one is dropped. Example: "a[***]b[***]" gives a and
        /// b, "a[***]b" gives only a, and "" gives an empty list. A "*" inside a name also splits
        /// it.
        /// </summary>
        internal static ArrayList get_dbs(string dbs_str)
        {
            ArrayList _list = new ArrayList();

            // Each five-character separator becomes a single "*", so the loop below can work one
            // character at a time.
            dbs_str = dbs_str.Replace("[***]", "*");
            string temp = "";

            for (int i = 0; i < dbs_str.Length; i++)
            {
                if (dbs_str.Substring(i, 1) == "*")
                {
                    // An empty name is also added when two separators are adjacent. Example:
                    // "a[***][***]" gives "a" and "".
                    _list.Add(temp);
                    temp = "";
                }
                else
                {
                    temp = temp + dbs_str.Substring(i, 1);
                }
            }
            return _list;
        }

        private void tabPage2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Remove before Add keeps db_list free of duplicates and in check order. That order
        /// decides which renamed target each database gets. The root node is skipped by its text.
        /// </summary>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Text.Trim() != "数据库")
            {
                if (e.Node.Checked == true)
                {
                    db_list.Remove(e.Node.Text.Trim());
                    db_list.Add(e.Node.Text.Trim());
                    return;
                }
                db_list.Remove(e.Node.Text.Trim());
            }
        }

        private void link_fresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            load_tv2();
        }

        private void link_gettime_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            txt_time.Text = DateTime.Now.ToString();
        }

        /// <summary>
        /// textBox1 is read-only, so this dialog is the only way to set the restore target folder.
        /// </summary>
        private void but_look_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();

            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                // The path is trimmed here. The restore also drops a trailing backslash before
                // using it.
                textBox1.Text = folderDlg.SelectedPath.Trim();
            }

        }

        /// <summary>
        /// Asks for confirmation before validating. After that, one failed check shows a message
        /// and returns before anything is started or changed.
        /// </summary>
        private void but_restore_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = MessageBox.Show("确定要进行数据恢复吗?", "优备提示", MessageBoxButtons.OKCancel);
                if (result == DialogResult.OK)
                {
                    // Checks run in this order: job, then at least one database, then folder, then
                    // restore time. Only the first failing one is reported.
                    if (combox_work.Text.Trim() == "")
                    {
                        MessageBox.Show("请选择任务!", "优备提示");
                    }
                    else if (db_list.Count < 1)
                    {
                        MessageBox.Show("请选择要恢复的数据库!", "优备提示");
                    }
                    else if (textBox1.Text.Trim() == "")
                    {
                        MessageBox.Show("请选择本地数据库保存路径!", "优备提示");
                    }
                    else if (txt_time.Text.Trim() == "")
                    {
                        MessageBox.Show("请填写恢复时间!", "优备提示");
                    }
                    else
                    {
                        // Cleared before the rename question, so the worker restores under the
                        // original names unless the rename form fills this list again.
                        DB_Restore_Rename_Form._ok_db_list.Clear();
                        // With Cancel, the worker sees the cleared list and restores under the
                        // original names.
                        DialogResult rename_answer = MessageBox.Show("需要更换“数据库名称”进行数据恢复吗?", "优备提示", MessageBoxButtons.OKCancel);
                        if (rename_answer == DialogResult.OK)
                        {
                            DB_Restore_Rename_Form rename_form = new DB_Restore_Rename_Form();
                            // The rename form gets db_list itself, so it sees the same checked
                            // names in the same order as the worker.
                            rename_form.db_list = db_list;
                            // Shown modeless, so this method goes on and starts the worker at
                            // once. The worker waits for hf_start_str instead.
                            rename_form.Show();
                        }
                        DbHelper db = new DbHelper();
                        // The job name selects which server address and port are used for every
                        // file fetch in this run.
                        db.get_serverip_port(combox_work.Text.Trim(), out remoteip, out remoteport);
                        local lo = new local();
                        try
                        {
                            // Creates the helper that kills every session on a database, because
                            // RESTORE needs exclusive access. Creating it fails once the procedure
                            // exists, and that error is swallowed so later restores reuse it.
                            lo.ENQCC(@"CREATE PROC killspid(@dbname varchar(128))
                    AS
                    BEGIN     
                    DECLARE     @sql     nvarchar(500),     @temp     varchar(1000)     
                    DECLARE     @spid     int          
                    SET     @sql     =   'declare     getspid     cursor     for
                    select     spid
                    from     sysprocesses
                    where     dbid=db_id(''' + replace(@dbname, '''', '''''') + ''')'     
                    EXEC(@sql)     
                    OPEN     getspid     
                    FETCH     next     FROM     getspid     INTO     @spid     
                    WHILE     @@fetch_status=0     
                    BEGIN     
                    SET     @temp     =   'kill     '     +     rtrim(@spid)     
                    EXEC(@temp)     
                    FETCH     next     FROM     getspid     INTO     @spid     
                    END     
                    CLOSE     getspid     
                    DEALLOCATE     getspid     
                    END ");
                        }
                        catch
                        {
                        }
                        // Quotes in the job name are doubled as in the other lookups on
                        // sql_backup_sync_t.
                        remote_path = lo.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='" + combox_work.Text.Trim().Replace("'", "''") + "'", "remote_tmp").Trim();
                        local_path = textBox1.Text.Trim();
                        // Drops one trailing backslash so the paths built with "\\" below get no
                        // doubled separator. textBox1 was checked non-empty above, so Substring
                        // always has at least one character.
                        if (local_path.Substring(local_path.Length - 1, 1) == "\\")
                        {
                            local_path = local_path.Substring(0, local_path.Length - 1);
                        }
                        // All fields read by the worker are set here, on the UI thread, before
                        // Start. A change made to the form after Start does not reach the running
                        // restore.
                        work_name = combox_work.Text.Trim();
                        // The restore time is sent to SQL as typed, or as DateTime.Now.ToString()
                        // from the link, in the current culture's format.
                        HFdatatime = txt_time.Text.Trim();
                        // A job with no matching row gives a value other than "全备", which leads
                        // the worker down the log-chain path.
                        backup_type = lo.GetFieldValue("select backup_type from sql_backup_sync_t where workname='" + combox_work.Text.Trim().Replace("'", "''") + "'", "backup_type").Trim();
                        // Cleared so the first ticks do not show the previous run's final message
                        // before the worker writes its own.
                        msg = "";
                        // A new Thread is a foreground thread by default, so the process keeps
                        // running until the restore ends.
                        restore_thread = new System.Threading.Thread(new System.Threading.ThreadStart(datarestoreWork));
                        restore_thread.Start();
                        // The interval is 1000 ms, so label4 follows msg about once a second until
                        // the worker ends.
                        timer1.Enabled = true;
                        // The log entry is written when the restore starts, whether or not it
                        // later succeeds.
                        DbHelper.add_log("数据库备份", "恢复数据" + combox_work.Text.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal, e.g. O'Brien becomes
        /// O''Brien.
        /// </summary>
        private static string sql_text(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name as a bracketed T-SQL identifier and doubles any "]", e.g. a]b becomes
        /// [a]]b].
        /// </summary>
        private static string sql_name(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The condition for the backups of one database: <db><stamp>.qm (full) or <db>log<stamp>
        /// (log), the stamp beginning with the year the row was written. A database whose name
        /// goes on from this one is left out: erp2's erp22026....qm is not erp's.
        /// </summary>
        private static string backname_like(string db)
        {
            // convert style 120 gives yyyy-mm-dd hh:mi:ss, and varchar(4) keeps only the year. For
            // database erp and a row dated in 2026, the pattern becomes 'erp2026%'.
            string year = "' + convert(varchar(4), m_date, 120) + '%'";
            return "(backname like '" + sql_text(db) + year + " or backname like '" + sql_text(db) + "log" + year + ")";
        }

        /// <summary>
        /// Runs on a worker thread started by but_restore_Click and reports progress only through
        /// msg, which timer1 copies to label4. For each database it fetches the backup files into
        /// local_path, then runs one T-SQL batch. db_list holds the source names used to find
        /// backup rows. restore_names holds the names restored into, matched by the same index i.
        /// </summary>
        private void datarestoreWork()
        {
            // Cleared before the wait below, so only a signal given after this point ends the
            // wait.
            DB_Restore_Rename_Form.hf_start_str = "";
            ArrayList restore_names = new ArrayList();
            // When the rename form has filled _ok_db_list, this waits in 2 s steps until that form
            // sets hf_start_str; there is no timeout. The renamed list must keep db_list's order
            // and have at least as many entries, since restore_names[i] is read for every db_list[i].
            if (DB_Restore_Rename_Form._ok_db_list.Count > 0)
            {
                while (DB_Restore_Rename_Form.hf_start_str.Trim() == "")
                {
                    System.Threading.Thread.Sleep(2000);
                }
                // restore_names now refers to the rename form's static list, not a copy.
                restore_names = DB_Restore_Rename_Form._ok_db_list;
            }
            else
            {
                // The same list as db_list, so each database is restored under its own name.
                restore_names = db_list;
            }
            try
            {
                errorstr = "";
                msg = "准备数据恢复...";
                local lo = new local();
                // Keeps the user's time so each database in the loop starts from it again.
                string hf_start = HFdatatime;
                int i = 0;
                // Every branch ends by advancing i, either through continue or at the bottom, so
                // each checked database is handled once.
                while (i < db_list.Count)
                {
                    string backname = "";
                    string mdf = "";
                    string ldf = "";
                    msg = "数据正在恢复...";
                    string strsql = "";
                    // Each database starts from the chosen time; the steps below move it for
                    // that database only.
                    HFdatatime = hf_start;
                    // Base of the chain: the newest full backup (flag=1) taken before the restore
                    // time, skipping rows with f_enable='1'. backname_like keeps to this database's
                    // own backup names.
                    string last_id = lo.GetFieldValue(string.Concat(new string[]
					{
						"select max(id) as id from ",
						sql_name("backtable_" + work_name),
						" where flag=1 and m_date<'",
						sql_text(HFdatatime),
						"' and ",
						backname_like(db_list[i].ToString().Trim()),
						" and f_enable<>'1'"
					}), "id");
                    // No full backup before the restore time, so fall back to the earliest one
                    // after it. For incremental jobs the restore time is then moved to the first
                    // log backup (flag=2) after that full backup, so the point in time only moves
                    // forward.
                    if (last_id.Trim() == "")
                    {
                        // min(id) with m_date after the time picks the first full backup taken
                        // after the restore point.
                        last_id = lo.GetFieldValue(string.Concat(new string[]
						{
							"select min(id) as id from ",
							sql_name("backtable_" + work_name),
							" where flag=1 and m_date>'",
							sql_text(HFdatatime),
							"' and ",
							backname_like(db_list[i].ToString().Trim()),
							" and f_enable<>'1'"
						}), "id");
                        // For a full-backup job this restores that later full backup as it is. No
                        // point in time is applied.
                        if (backup_type == "全备")
                        {
                            // With no full backup at all, last_id is empty, no row matches and
                            // backname stays empty. This database is then passed over without a
                            // restore.
                            backname = lo.GetFieldValue(string.Concat(new string[]
							{
								"select backname from ",
								sql_name("backtable_" + work_name),
								" where id='",
								sql_text(last_id),
								"' and ",
								backname_like(db_list[i].ToString().Trim())
							}), "backname").Trim();
                            if (backname.Trim() != "")
                            {
                                // f_mdf and f_ldf are used twice: as the logical file names in
                                // MOVE and as the physical file names under local_path.
                                mdf = lo.GetFieldValue(string.Concat(new string[]
								{
									"select f_mdf from ",
									sql_name("backtable_" + work_name),
									" where  backname='",
									sql_text(backname.Trim()),
									"'"
								}), "f_mdf").Trim();
                                ldf = lo.GetFieldValue(string.Concat(new string[]
								{
									"select f_ldf from ",
									sql_name("backtable_" + work_name),
									" where  backname='",
									sql_text(backname.Trim()),
									"'"
								}), "f_ldf").Trim();
                                // Data files already in the chosen folder are not overwritten. The
                                // worker ends here with a message, before any file is fetched.
                                if (File.Exists(local_path + "\\" + mdf + ".mdf") || File.Exists(local_path + "\\" + ldf + ".ldf"))
                                {
                                    MessageBox.Show("对不起,请更换数据库保存路径,此路径下已存在相同数据库文件!");
                                    msg = "请重新更换路径恢复!";
                                    return;
                                }
                                // The source is remote_path and backname behind a fixed prefix.
                                // The file is written to local_path under the same backname that
                                // the RESTORE statement reads.
                                restorefile.restorefile(string.Concat(new string[]
								{
									"[file_backup][file_backup_restore]",
									remote_path,
									"\\",
									backname
								}), string.Concat(new string[]
								{
									local_path,
									"\\",
									backname
								}), remoteip, remoteport);
                                // Full-backup jobs have no log chain, so the full backup is
                                // restored with recovery and replace and is online at once.
                                strsql = string.Concat(new string[]
								{
									"use master exec     killspid     '",
									sql_text(restore_names[i].ToString().Trim()),
									"'   RESTORE DATABASE ",
									sql_name(restore_names[i].ToString().Trim()),
									" FROM DISK = '",
									sql_text(local_path),
									"\\",
									sql_text(backname),
									"' with  MOVE   '",
									sql_text(mdf),
									"'   to   '",
									sql_text(local_path),
									"\\",
									sql_text(mdf),
									".mdf',MOVE   '",
									sql_text(ldf),
									"' to '",
									sql_text(local_path),
									"\\",
									sql_text(ldf),
									".ldf',recovery,replace"
								});
                                // An exception from the batch goes to the catch at the end of this
                                // method, which ends the loop for all remaining databases.
                                lo.ENQCC(strsql);
                                msg = "数据恢复成功!";
                                // The message box is shown on the worker thread and blocks it, so
                                // the next database starts only after the user clicks OK.
                                MessageBox.Show(msg);
                            }
                            // i advances whether or not a backup name was found.
                            i++;
                            continue;
                        }
                        // The first log after the chosen full backup gives the new restore time.
                        // Example: full id 10 and log 11 dated later than the user's time make the
                        // stopat the time of log 11.
                        string hf_time = lo.GetFieldValue(string.Concat(new string[]
						{
							"select min(m_date) as m_date from ",
							sql_name("backtable_" + work_name),
							" where flag=2 and id>'",
							sql_text(last_id),
							"' and ",
							backname_like(db_list[i].ToString().Trim()),
							" and f_enable<>'1'"
						}), "m_date");
                        HFdatatime = hf_time;
                    }
                    else if (backup_type == "全备")
                    {
                        backname = lo.GetFieldValue(string.Concat(new string[]
						{
							"select backname from ",
							sql_name("backtable_" + work_name),
							" where id='",
							sql_text(last_id),
							"' and ",
							backname_like(db_list[i].ToString().Trim())
						}), "backname").Trim();
                        if (backname.Trim() != "")
                        {
                            mdf = lo.GetFieldValue(string.Concat(new string[]
							{
								"select f_mdf from ",
								sql_name("backtable_" + work_name),
								" where  backname='",
								sql_text(backname.Trim()),
								"'"
							}), "f_mdf").Trim();
                            ldf = lo.GetFieldValue(string.Concat(new string[]
							{
								"select f_ldf from ",
								sql_name("backtable_" + work_name),
								" where  backname='",
								sql_text(backname.Trim()),
								"'"
							}), "f_ldf").Trim();
                            if (File.Exists(local_path + "\\" + mdf + ".mdf") || File.Exists(local_path + "\\" + ldf + ".ldf"))
                            {
                                MessageBox.Show("对不起,请更换数据库保存路径,此路径下已存在相同数据库文件!");
                                msg = "请重新更换路径恢复!";
                                return;
                            }
                            // The full backup is fetched only after the existing-file check has
                            // passed for this database.
                            restorefile.restorefile(string.Concat(new string[]
							{
								"[file_backup][file_backup_restore]",
								remote_path,
								"\\",
								backname
							}), string.Concat(new string[]
							{
								local_path,
								"\\",
								backname
							}), remoteip, remoteport);
                            // Restored with recovery, so the database is online once this batch
                            // ends.
                            strsql = string.Concat(new string[]
							{
								"use master exec     killspid     '",
								sql_text(restore_names[i].ToString().Trim()),
								"'   RESTORE DATABASE ",
								sql_name(restore_names[i].ToString().Trim()),
								" FROM DISK = '",
								sql_text(local_path),
								"\\",
								sql_text(backname),
								"' with  MOVE   '",
								sql_text(mdf),
								"'   to   '",
								sql_text(local_path),
								"\\",
								sql_text(mdf),
								".mdf',MOVE   '",
								sql_text(ldf),
								"' to '",
								sql_text(local_path),
								"\\",
								sql_text(ldf),
								".ldf',recovery,replace"
							});
                            lo.ENQCC(strsql);
                            msg = "数据恢复成功!";
                            MessageBox.Show(msg);
                        }
                        // i advances even when backname was empty and nothing was restored.
                        i++;
                        continue;
                    }
                    // Log-chain path: the full backup found above is the base that every later log
                    // is applied to.
                    backname = lo.GetFieldValue(string.Concat(new string[]
					{
						"select backname from ",
						sql_name("backtable_" + work_name),
						" where id='",
						sql_text(last_id),
						"' and ",
						backname_like(db_list[i].ToString().Trim())
					}), "backname").Trim();
                    mdf = lo.GetFieldValue(string.Concat(new string[]
					{
						"select f_mdf from ",
						sql_name("backtable_" + work_name),
						" where  backname='",
						sql_text(backname.Trim()),
						"'"
					}), "f_mdf").Trim();
                    ldf = lo.GetFieldValue(string.Concat(new string[]
					{
						"select f_ldf from ",
						sql_name("backtable_" + work_name),
						" where  backname='",
						sql_text(backname.Trim()),
						"'"
					}), "f_ldf").Trim();
                    // The check runs per database. Databases handled earlier in the loop are
                    // already restored when it stops the run.
                    if (File.Exists(local_path + "\\" + mdf + ".mdf") || File.Exists(local_path + "\\" + ldf + ".ldf"))
                    {
                        MessageBox.Show("对不起,请更换数据库保存路径,此路径下已存在相同数据库文件!");
                        msg = "请重新更换路径恢复!";
                        return;
                    }
                    // Upper bound for the log chain: logs taken after the next full backup belong
                    // to a later chain and are cut off with "id < next full id". It stays empty
                    // when no later full backup exists.
                    string log_id2 = lo.GetFieldValue(string.Concat(new string[]
					{
						"select min(id) as id from ",
						sql_name("backtable_" + work_name),
						" where flag=1 and m_date>'",
						sql_text(HFdatatime),
						"' and ",
						backname_like(db_list[i].ToString().Trim()),
						" and f_enable<>'1'"
					}), "id");
                    // The id goes in unquoted. Example: next full id 20 gives " and id<20".
                    if (log_id2.Trim() != "")
                    {
                        log_id2 = " and id<" + log_id2;
                    }
                    // The first log backup after the restore time is the one that contains that
                    // moment and gets the stopat. Example: full id 10, logs 11 to 15, restore time
                    // between the times of logs 13 and 14 gives m_date_id 14, and logs 11, 12, 13
                    // and 14 are applied.
                    string m_date_id = lo.GetFieldValue(string.Concat(new string[]
					{
						"select min(id) as id from ",
						sql_name("backtable_" + work_name),
						" where flag=2  and m_date>'",
						sql_text(HFdatatime),
						"'  and f_enable<>'1' and ",
						backname_like(db_list[i].ToString().Trim()),
						log_id2
					}), "id");
                    // No log after the restore time: use the last log before it and move the
                    // restore time to that log's own time, so stopat stays inside the last log.
                    if (m_date_id.Trim() == "")
                    {
                        // Only logs after the base full backup (id > last_id) are searched, so the
                        // chosen log belongs to this chain.
                        m_date_id = lo.GetFieldValue(string.Concat(new string[]
						{
							"select max(id) as id from ",
							sql_name("backtable_" + work_name),
							" where flag=2  and id>",
							last_id,
							" and m_date<'",
							sql_text(HFdatatime),
							"' and f_enable<>'1' and ",
							backname_like(db_list[i].ToString().Trim())
						}), "id");
                        // m_date_id is passed as the third argument for the @p0 placeholder.
                        // Example: logs 11 to 15, all before the restore time, give m_date_id 15
                        // and a stopat equal to log 15's time.
                        string hf_time = lo.GetFieldValue("select m_date from " + sql_name("backtable_" + work_name) + " where id=@p0 and " + backname_like(db_list[i].ToString().Trim()) + " and f_enable<>'1'", "m_date", m_date_id);
                        HFdatatime = hf_time;
                    }
                    if (backname.Trim() != "")
                    {
                        // The full backup file is downloaded before its RESTORE statement is added
                        // to the batch.
                        restorefile.restorefile(string.Concat(new string[]
						{
							"[file_backup][file_backup_restore]",
							remote_path,
							"\\",
							backname
						}), string.Concat(new string[]
						{
							local_path,
							"\\",
							backname
						}), remoteip, remoteport);
                        // The full backup is restored with norecovery so the logs below can still
                        // be applied. strsql stays empty when no backup name was found, and the
                        // batch then starts with the log steps.
                        strsql = string.Concat(new string[]
						{
							"use master exec     killspid     '",
							sql_text(restore_names[i].ToString().Trim()),
							"'   RESTORE DATABASE ",
							sql_name(restore_names[i].ToString().Trim()),
							" FROM DISK = '",
							sql_text(local_path),
							"\\",
							sql_text(backname),
							"' with  MOVE   '",
							sql_text(mdf),
							"'   to   '",
							sql_text(local_path),
							"\\",
							sql_text(mdf),
							".mdf',MOVE   '",
							sql_text(ldf),
							"' to '",
							sql_text(local_path),
							"\\",
							sql_text(ldf),
							".ldf',norecovery,replace"
						});
                    }
                    // Logs are applied in id order, from just after the full backup up to and
                    // including m_date_id. SQL Server rejects a log chain restored out of order or
                    // with a gap.
                    ArrayList logarr = lo.GetFieldValueList(string.Concat(new string[]
					{
						"select id from ",
						sql_name("backtable_" + work_name),
						" where flag=2 and id<='",
						sql_text(m_date_id),
						"' and id>'",
						sql_text(last_id),
						"' and f_enable<>'1' and ",
						backname_like(db_list[i].ToString().Trim()),
						" order by id"
					}), "id");
                    // Every log except the last is applied whole. The last one is handled after
                    // this loop with stopat.
                    for (int j = 0; j < logarr.Count - 1; j++)
                    {
                        // Each log's file name is looked up by id within this database's
                        // backnames.
                        string eachfilename = lo.GetFieldValue(string.Concat(new string[]
						{
							"select backname from ",
							sql_name("backtable_" + work_name),
							" where id='",
							sql_text(logarr[j].ToString()),
							"' and ",
							backname_like(db_list[i].ToString().Trim())
						}), "backname");
                        string hf_date = lo.GetFieldValue(string.Concat(new string[]
						{
							"select HFdate from ",
							sql_name("backtable_" + work_name),
							" where id='",
							sql_text(logarr[j].ToString()),
							"' and ",
							backname_like(db_list[i].ToString().Trim())
						}), "HFdate");
                        // Each log file is fetched before its statement is appended, so every file
                        // is in local_path when the batch runs.
                        restorefile.restorefile(string.Concat(new string[]
						{
							"[file_backup][file_backup_restore]",
							remote_path,
							"\\",
							eachfilename.Trim()
						}), string.Concat(new string[]
						{
							local_path,
							"\\",
							eachfilename.Trim()
						}), remoteip, remoteport);
                        // Each statement is appended to strsql, so the batch keeps the id order of
                        // logarr.
                        strsql = string.Concat(new string[]
						{
							strsql,
							" use master exec     killspid     '",
							sql_text(restore_names[i].ToString().Trim()),
							"' RESTORE log ",
							sql_name(restore_names[i].ToString().Trim()),
							" FROM DISK = '",
							sql_text(local_path),
							"\\",
							sql_text(eachfilename.Trim()),
							"' with norecovery "
						});
                    }
                    // Only when at least one log was found. Otherwise the batch holds just the
                    // full restore and the final recovery step.
                    if (logarr.Count > 0)
                    {
                        // The last log's name is looked up by its id only.
                        string eachfilename = lo.GetFieldValue(string.Concat(new string[]
						{
							"select backname from ",
							sql_name("backtable_" + work_name),
							" where id='",
							sql_text(logarr[logarr.Count - 1].ToString()),
							"'"
						}), "backname");
                        restorefile.restorefile(string.Concat(new string[]
						{
							"[file_backup][file_backup_restore]",
							remote_path,
							"\\",
							eachfilename.Trim()
						}), string.Concat(new string[]
						{
							local_path,
							"\\",
							eachfilename.Trim()
						}), remoteip, remoteport);
                        // stopat stops the restore at HFdatatime inside this log. norecovery keeps
                        // the database restoring for the recovery step appended below.
                        strsql = string.Concat(new string[]
						{
							strsql,
							" use master exec     killspid     '",
							sql_text(restore_names[i].ToString().Trim()),
							"' RESTORE log ",
							sql_name(restore_names[i].ToString().Trim()),
							" FROM DISK = '",
							sql_text(local_path),
							"\\",
							sql_text(eachfilename.Trim()),
							"' with stopat='",
							sql_text(HFdatatime),
							"',norecovery "
						});
                        // Records in the last log's row the point in time it was restored to.
                        lo.ENQ(string.Concat(new string[]
						{
							"update ",
							sql_name("backtable_" + work_name),
							" set HFdate='",
							sql_text(HFdatatime),
							"' where id='",
							sql_text(logarr[logarr.Count - 1].ToString()),
							"'"
						}));
                    }
                    // This final step brings the database online. Until it runs, the database
                    // stays in the restoring state left by norecovery.
                    strsql = string.Concat(new string[]
					{
						strsql,
						" use master exec     killspid     '",
						sql_text(restore_names[i].ToString().Trim()),
						"' restore   log   ",
						sql_name(restore_names[i].ToString().Trim()),
						"   with  recovery"
					});
                    // One batch: the full restore, every log restore and the recovery step run
                    // together. Each is preceded by killspid to drop open sessions on the target
                    // database.
                    lo.ENQCC(strsql);
                    // Success is reported once for each database, after its batch has run.
                    msg = "数据恢复成功!";
                    MessageBox.Show(msg);
                    i++;
                }
            }
            catch (Exception ex)
            {
                // A failure ends the whole run. Databases restored before it stay restored, and
                // those after it are not tried.
                msg = "数据恢复失败...";
                DbHelper.write_log(ex.Message.ToString());
            }
            // Reset so the next restore waits again for the rename form.
            DB_Restore_Rename_Form.hf_start_str = "";
        }
        /// <summary>
        /// Runs on the UI thread every second while enabled, showing the worker's latest msg.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // restore_thread is null before any restore, and a tick then only stops the timer.
            bool running = restore_thread != null && restore_thread.IsAlive;
            label4.Text = msg.Trim();
            // Polling stops once the worker has ended, so its last message stays shown.
            if (!running)
            {
                timer1.Enabled = false;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handler wired to link_fresh. It rebuilds the local tree and then runs the whole Load
        /// logic.
        /// </summary>
        private void link_fresh_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            load_tv2();
            // Load reloads the local tree again, clears db_list and refills the job list.
            Db_Backup_Restore_Form_Load(null,null);
        }

        /// <summary>
        /// Shows the time range available for restore. For incremental jobs this is the span of log
        /// backups, for full jobs the span of full backups, in both cases ignoring rows with
        /// f_enable='1'.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Same checks as the restore button, except that no restore time is needed here.
            if (combox_work.Text.Trim() == "")
            {
                MessageBox.Show("请选择任务!", "优备提示");
                return;
            }
            if (db_list.Count < 1)
            {
                MessageBox.Show("请选择要恢复的数据库!", "优备提示");
                return;
            }
            if (textBox1.Text.Trim() == "")
            {
                MessageBox.Show("请选择本地数据库保存路径!", "优备提示");
                return;
            }
            local lo = new local();
            string workname = combox_work.Text.Trim();
            // The job type decides whether full backups (flag=1) or log backups (flag=2) set the
            // range.
            string backuptype = lo.GetFieldValue("select backup_type from sql_backup_sync_t where workname='" + workname.Trim().Replace("'", "''") + "'", "backup_type").Trim();
            // The two checks are separate ifs. A type that is neither value leaves label7
            // unchanged.
            if (backuptype == "增量")
            {
                // No backname_like filter is applied, so the range covers every database in the
                // job's table, not only the checked ones.
                string start_date = lo.GetFieldValue("select min(m_date) as m_date from " + sql_name("backtable_" + workname) + " where flag=2  and f_enable<>'1'", "m_date");
                string end_date = lo.GetFieldValue("select max(m_date) as m_date from " + sql_name("backtable_" + workname) + " where  flag=2 and f_enable<>'1'", "m_date");
                if (start_date.Trim() != "" && end_date.Trim() != "")
                {
                    // Shown as "start----end" using the dates exactly as the query returns them.
                    label7.Text = start_date + "----" + end_date;
                }
                else
                {
                    label7.Text = "没有备份集!";
                }
            }
            if (backuptype == "全备")
            {
                // For full jobs the range runs from the oldest to the newest usable full backup.
                string start_date = lo.GetFieldValue("select min(m_date) as m_date from " + sql_name("backtable_" + workname) + " where flag=1  and f_enable<>'1'", "m_date");
                string end_date = lo.GetFieldValue("select max(m_date) as m_date from " + sql_name("backtable_" + workname) + " where  flag=1 and f_enable<>'1'", "m_date");
                if (start_date.Trim() != "" && end_date.Trim() != "")
                {
                    label7.Text = start_date + "----" + end_date;
                    // Returns early so the no-backup text below is not written over the range.
                    return;
                }
                label7.Text = "没有备份集!";
            }
        }
    }
}
