/*
 * Lets a user pick a database-backup work and act on its backup table over a time range. Clearing
 * deletes the remote files and their rows. Exporting copies the files to a remote folder, marks
 * each row and sends a list of ids. Importing reads that list back, copies the files into the
 * work's temp folder and unmarks the rows. Load fills the time combos and work lists, and three
 * link labels switch tabs and refresh the lists. The clear, export and import handlers share
 * remoteip and remoteport, and import expects the "<workname>.sytemex" id list that export placed
 * in the chosen folder.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

namespace sytemex
{
	/// <summary>
	/// Apart from remoteip and remoteport, the handlers keep no state of their own. Every action
	/// reads its inputs straight from the controls declared below at the moment its button is
	/// clicked.
	/// </summary>
	public class Db_Backup_DataManage_Form : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button but_save_clear;
		private System.Windows.Forms.Button but_start_clear;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.ComboBox combox_Seconds1;
		private System.Windows.Forms.ComboBox combox_Minutes1;
		private System.Windows.Forms.ComboBox combox_Hours1;
		private System.Windows.Forms.DateTimePicker combox_date1;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.ComboBox combox_Seconds;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.ComboBox combox_Minutes;
		private System.Windows.Forms.ComboBox combox_Hours;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.DateTimePicker combox_date;
		private System.Windows.Forms.ComboBox combox_work_import;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button but_export;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ComboBox combox_dd1;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox combox_work;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.ComboBox combox_Seconds_export1;
		private System.Windows.Forms.ComboBox combox_Minutes_export1;
		private System.Windows.Forms.ComboBox combox_Hours_export1;
		private System.Windows.Forms.DateTimePicker export_date1;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.Label label32;
		private System.Windows.Forms.ComboBox combox_Seconds_export;
		private System.Windows.Forms.ComboBox combox_Minutes_export;
		private System.Windows.Forms.ComboBox combox_Hours_export;
		private System.Windows.Forms.DateTimePicker export_date;
		private System.Windows.Forms.RadioButton radioButton4;
		private System.Windows.Forms.ComboBox combox_work_Export;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button but_export_look;
		private System.Windows.Forms.TextBox txt_export_path;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Button but_import;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Button but_import_look;
		private System.Windows.Forms.TextBox txt_import;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.LinkLabel linkLabel3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label14;

		/// <summary>
		/// Both are filled through out arguments by get_serverip_port at the start of clear, export
		/// and import. Every remote call in the same handler then uses them. The values stay until
		/// the next action overwrites them.
		/// </summary>
		private string remoteip="";
		private string remoteport="";
		/// <summary>
		/// Only the controls are built here. The work lists and the time items stay empty until the
		/// Load handler runs.
		/// </summary>
		public Db_Backup_DataManage_Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// A true disposing means an explicit Dispose call, so owned components are released.
			// Otherwise only the base cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Db_Backup_DataManage_Form));
			this.but_save_clear = new System.Windows.Forms.Button();
			this.but_start_clear = new System.Windows.Forms.Button();
			this.label24 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.combox_Seconds1 = new System.Windows.Forms.ComboBox();
			this.combox_Minutes1 = new System.Windows.Forms.ComboBox();
			this.combox_Hours1 = new System.Windows.Forms.ComboBox();
			this.combox_date1 = new System.Windows.Forms.DateTimePicker();
			this.label21 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.combox_Seconds = new System.Windows.Forms.ComboBox();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.combox_Minutes = new System.Windows.Forms.ComboBox();
			this.combox_Hours = new System.Windows.Forms.ComboBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.combox_date = new System.Windows.Forms.DateTimePicker();
			this.combox_work_import = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.but_export = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.label18 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.combox_dd1 = new System.Windows.Forms.ComboBox();
			this.label16 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.combox_work = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.combox_Seconds_export1 = new System.Windows.Forms.ComboBox();
			this.combox_Minutes_export1 = new System.Windows.Forms.ComboBox();
			this.combox_Hours_export1 = new System.Windows.Forms.ComboBox();
			this.export_date1 = new System.Windows.Forms.DateTimePicker();
			this.label30 = new System.Windows.Forms.Label();
			this.label31 = new System.Windows.Forms.Label();
			this.label32 = new System.Windows.Forms.Label();
			this.combox_Seconds_export = new System.Windows.Forms.ComboBox();
			this.combox_Minutes_export = new System.Windows.Forms.ComboBox();
			this.combox_Hours_export = new System.Windows.Forms.ComboBox();
			this.export_date = new System.Windows.Forms.DateTimePicker();
			this.radioButton4 = new System.Windows.Forms.RadioButton();
			this.combox_work_Export = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.but_export_look = new System.Windows.Forms.Button();
			this.txt_export_path = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label17 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.label4 = new System.Windows.Forms.Label();
			this.but_import = new System.Windows.Forms.Button();
			this.label20 = new System.Windows.Forms.Label();
			this.but_import_look = new System.Windows.Forms.Button();
			this.txt_import = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.linkLabel3 = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.tabPage1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// but_save_clear
			// 
			this.but_save_clear.BackColor = System.Drawing.SystemColors.Control;
			this.but_save_clear.Enabled = false;
			this.but_save_clear.Location = new System.Drawing.Point(61, 221);
			this.but_save_clear.Name = "but_save_clear";
			this.but_save_clear.Size = new System.Drawing.Size(75, 21);
			this.but_save_clear.TabIndex = 35;
			this.but_save_clear.Text = "保存设置";
			this.but_save_clear.UseVisualStyleBackColor = false;
			this.but_save_clear.Click += new System.EventHandler(this.but_save_clear_Click);
			// 
			// but_start_clear
			// 
			this.but_start_clear.BackColor = System.Drawing.SystemColors.Control;
			this.but_start_clear.Enabled = false;
			this.but_start_clear.Location = new System.Drawing.Point(62, 134);
			this.but_start_clear.Name = "but_start_clear";
			this.but_start_clear.Size = new System.Drawing.Size(75, 21);
			this.but_start_clear.TabIndex = 34;
			this.but_start_clear.Text = "开始清理";
			this.but_start_clear.UseVisualStyleBackColor = false;
			this.but_start_clear.Click += new System.EventHandler(this.but_start_clear_Click);
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(499, 112);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(17, 12);
			this.label24.TabIndex = 33;
			this.label24.Text = "秒";
			// 
			// label25
			// 
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(395, 113);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(29, 12);
			this.label25.TabIndex = 32;
			this.label25.Text = "分钟";
			// 
			// label26
			// 
			this.label26.AutoSize = true;
			this.label26.Location = new System.Drawing.Point(297, 113);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(29, 12);
			this.label26.TabIndex = 31;
			this.label26.Text = "小时";
			// 
			// combox_Seconds1
			// 
			this.combox_Seconds1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Seconds1.FormattingEnabled = true;
			this.combox_Seconds1.Location = new System.Drawing.Point(432, 109);
			this.combox_Seconds1.Name = "combox_Seconds1";
			this.combox_Seconds1.Size = new System.Drawing.Size(64, 20);
			this.combox_Seconds1.TabIndex = 30;
			// 
			// combox_Minutes1
			// 
			this.combox_Minutes1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Minutes1.FormattingEnabled = true;
			this.combox_Minutes1.Location = new System.Drawing.Point(332, 109);
			this.combox_Minutes1.Name = "combox_Minutes1";
			this.combox_Minutes1.Size = new System.Drawing.Size(64, 20);
			this.combox_Minutes1.TabIndex = 29;
			// 
			// combox_Hours1
			// 
			this.combox_Hours1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Hours1.FormattingEnabled = true;
			this.combox_Hours1.Location = new System.Drawing.Point(234, 109);
			this.combox_Hours1.Name = "combox_Hours1";
			this.combox_Hours1.Size = new System.Drawing.Size(64, 20);
			this.combox_Hours1.TabIndex = 28;
			// 
			// combox_date1
			// 
			this.combox_date1.CustomFormat = "dd";
			this.combox_date1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.combox_date1.Location = new System.Drawing.Point(118, 109);
			this.combox_date1.Name = "combox_date1";
			this.combox_date1.Size = new System.Drawing.Size(115, 21);
			this.combox_date1.TabIndex = 27;
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(499, 87);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(17, 12);
			this.label21.TabIndex = 26;
			this.label21.Text = "秒";
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(395, 88);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(29, 12);
			this.label22.TabIndex = 25;
			this.label22.Text = "分钟";
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(297, 88);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(29, 12);
			this.label23.TabIndex = 24;
			this.label23.Text = "小时";
			// 
			// combox_Seconds
			// 
			this.combox_Seconds.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Seconds.FormattingEnabled = true;
			this.combox_Seconds.Location = new System.Drawing.Point(432, 84);
			this.combox_Seconds.Name = "combox_Seconds";
			this.combox_Seconds.Size = new System.Drawing.Size(64, 20);
			this.combox_Seconds.TabIndex = 23;
			// 
			// linkLabel2
			// 
			this.linkLabel2.AutoSize = true;
			this.linkLabel2.Location = new System.Drawing.Point(77, 10);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(53, 12);
			this.linkLabel2.TabIndex = 1;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "导出文件";
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// combox_Minutes
			// 
			this.combox_Minutes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Minutes.FormattingEnabled = true;
			this.combox_Minutes.Location = new System.Drawing.Point(332, 84);
			this.combox_Minutes.Name = "combox_Minutes";
			this.combox_Minutes.Size = new System.Drawing.Size(64, 20);
			this.combox_Minutes.TabIndex = 22;
			// 
			// combox_Hours
			// 
			this.combox_Hours.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Hours.FormattingEnabled = true;
			this.combox_Hours.Location = new System.Drawing.Point(234, 84);
			this.combox_Hours.Name = "combox_Hours";
			this.combox_Hours.Size = new System.Drawing.Size(64, 20);
			this.combox_Hours.TabIndex = 21;
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(18, 10);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(53, 12);
			this.linkLabel1.TabIndex = 0;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "清理文件";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// combox_date
			// 
			this.combox_date.CustomFormat = "dd";
			this.combox_date.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.combox_date.Location = new System.Drawing.Point(118, 84);
			this.combox_date.Name = "combox_date";
			this.combox_date.Size = new System.Drawing.Size(115, 21);
			this.combox_date.TabIndex = 20;
			// 
			// combox_work_import
			// 
			this.combox_work_import.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_work_import.FormattingEnabled = true;
			this.combox_work_import.Location = new System.Drawing.Point(123, 57);
			this.combox_work_import.Name = "combox_work_import";
			this.combox_work_import.Size = new System.Drawing.Size(231, 20);
			this.combox_work_import.TabIndex = 62;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(62, 60);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(59, 12);
			this.label3.TabIndex = 61;
			this.label3.Text = "任务名称:";
			// 
			// but_export
			// 
			this.but_export.BackColor = System.Drawing.SystemColors.Control;
			this.but_export.Enabled = false;
			this.but_export.Location = new System.Drawing.Point(545, 228);
			this.but_export.Name = "but_export";
			this.but_export.Size = new System.Drawing.Size(75, 21);
			this.but_export.TabIndex = 61;
			this.but_export.Text = "导出";
			this.but_export.UseVisualStyleBackColor = false;
			this.but_export.Click += new System.EventHandler(this.but_export_Click);
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.tabPage1.Controls.Add(this.label18);
			this.tabPage1.Controls.Add(this.label14);
			this.tabPage1.Controls.Add(this.but_save_clear);
			this.tabPage1.Controls.Add(this.but_start_clear);
			this.tabPage1.Controls.Add(this.label24);
			this.tabPage1.Controls.Add(this.label25);
			this.tabPage1.Controls.Add(this.label26);
			this.tabPage1.Controls.Add(this.combox_Seconds1);
			this.tabPage1.Controls.Add(this.combox_Minutes1);
			this.tabPage1.Controls.Add(this.combox_Hours1);
			this.tabPage1.Controls.Add(this.combox_date1);
			this.tabPage1.Controls.Add(this.label21);
			this.tabPage1.Controls.Add(this.label22);
			this.tabPage1.Controls.Add(this.label23);
			this.tabPage1.Controls.Add(this.combox_Seconds);
			this.tabPage1.Controls.Add(this.combox_Minutes);
			this.tabPage1.Controls.Add(this.combox_Hours);
			this.tabPage1.Controls.Add(this.combox_date);
			this.tabPage1.Controls.Add(this.combox_dd1);
			this.tabPage1.Controls.Add(this.label16);
			this.tabPage1.Controls.Add(this.label15);
			this.tabPage1.Controls.Add(this.label13);
			this.tabPage1.Controls.Add(this.label12);
			this.tabPage1.Controls.Add(this.label11);
			this.tabPage1.Controls.Add(this.combox_work);
			this.tabPage1.Controls.Add(this.label10);
			this.tabPage1.Location = new System.Drawing.Point(4, 24);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(688, 487);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "清理文件";
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(17, 177);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(59, 12);
			this.label18.TabIndex = 37;
			this.label18.Text = "自动清理:";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(17, 59);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(59, 12);
			this.label14.TabIndex = 36;
			this.label14.Text = "手动清理:";
			// 
			// combox_dd1
			// 
			this.combox_dd1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_dd1.FormattingEnabled = true;
			this.combox_dd1.Items.AddRange(new object[] {
            "不清理",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "15",
            "20",
            "25",
            "30",
            "40",
            "60",
            "80",
            "90",
            "100",
            "200",
            "365",
            "400",
            "500",
            "730"});
			this.combox_dd1.Location = new System.Drawing.Point(158, 200);
			this.combox_dd1.Name = "combox_dd1";
			this.combox_dd1.Size = new System.Drawing.Size(61, 20);
			this.combox_dd1.TabIndex = 19;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(223, 203);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(53, 12);
			this.label16.TabIndex = 18;
			this.label16.Text = "天的数据";
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Location = new System.Drawing.Point(126, 203);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(29, 12);
			this.label15.TabIndex = 17;
			this.label15.Text = "预留";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(61, 203);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(59, 12);
			this.label13.TabIndex = 14;
			this.label13.Text = "清理方式:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(61, 114);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(59, 12);
			this.label12.TabIndex = 8;
			this.label12.Text = "终止时间:";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(61, 88);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(59, 12);
			this.label11.TabIndex = 7;
			this.label11.Text = "起始时间:";
			// 
			// combox_work
			// 
			this.combox_work.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_work.FormattingEnabled = true;
			this.combox_work.Location = new System.Drawing.Point(80, 19);
			this.combox_work.Name = "combox_work";
			this.combox_work.Size = new System.Drawing.Size(231, 20);
			this.combox_work.TabIndex = 5;
			this.combox_work.TextChanged += new System.EventHandler(this.combox_work_TextChanged);
			// Mono raises no TextChanged when a drop-down list changes its selection.
			this.combox_work.SelectedIndexChanged += new System.EventHandler(this.combox_work_TextChanged);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(15, 22);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(59, 12);
			this.label10.TabIndex = 4;
			this.label10.Text = "任务名称:";
			// 
			// label27
			// 
			this.label27.AutoSize = true;
			this.label27.Location = new System.Drawing.Point(504, 113);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(17, 12);
			this.label27.TabIndex = 54;
			this.label27.Text = "秒";
			// 
			// label28
			// 
			this.label28.AutoSize = true;
			this.label28.Location = new System.Drawing.Point(400, 114);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(29, 12);
			this.label28.TabIndex = 53;
			this.label28.Text = "分钟";
			// 
			// label29
			// 
			this.label29.AutoSize = true;
			this.label29.Location = new System.Drawing.Point(302, 114);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(29, 12);
			this.label29.TabIndex = 52;
			this.label29.Text = "小时";
			// 
			// combox_Seconds_export1
			// 
			this.combox_Seconds_export1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Seconds_export1.FormattingEnabled = true;
			this.combox_Seconds_export1.Location = new System.Drawing.Point(437, 110);
			this.combox_Seconds_export1.Name = "combox_Seconds_export1";
			this.combox_Seconds_export1.Size = new System.Drawing.Size(64, 20);
			this.combox_Seconds_export1.TabIndex = 51;
			// 
			// combox_Minutes_export1
			// 
			this.combox_Minutes_export1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Minutes_export1.FormattingEnabled = true;
			this.combox_Minutes_export1.Location = new System.Drawing.Point(337, 110);
			this.combox_Minutes_export1.Name = "combox_Minutes_export1";
			this.combox_Minutes_export1.Size = new System.Drawing.Size(64, 20);
			this.combox_Minutes_export1.TabIndex = 50;
			// 
			// combox_Hours_export1
			// 
			this.combox_Hours_export1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Hours_export1.FormattingEnabled = true;
			this.combox_Hours_export1.Location = new System.Drawing.Point(239, 110);
			this.combox_Hours_export1.Name = "combox_Hours_export1";
			this.combox_Hours_export1.Size = new System.Drawing.Size(64, 20);
			this.combox_Hours_export1.TabIndex = 49;
			// 
			// export_date1
			// 
			this.export_date1.CustomFormat = "dd";
			this.export_date1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.export_date1.Location = new System.Drawing.Point(123, 110);
			this.export_date1.Name = "export_date1";
			this.export_date1.Size = new System.Drawing.Size(115, 21);
			this.export_date1.TabIndex = 48;
			// 
			// label30
			// 
			this.label30.AutoSize = true;
			this.label30.Location = new System.Drawing.Point(504, 88);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(17, 12);
			this.label30.TabIndex = 47;
			this.label30.Text = "秒";
			// 
			// label31
			// 
			this.label31.AutoSize = true;
			this.label31.Location = new System.Drawing.Point(400, 89);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(29, 12);
			this.label31.TabIndex = 46;
			this.label31.Text = "分钟";
			// 
			// label32
			// 
			this.label32.AutoSize = true;
			this.label32.Location = new System.Drawing.Point(302, 89);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(29, 12);
			this.label32.TabIndex = 45;
			this.label32.Text = "小时";
			// 
			// combox_Seconds_export
			// 
			this.combox_Seconds_export.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Seconds_export.FormattingEnabled = true;
			this.combox_Seconds_export.Location = new System.Drawing.Point(437, 85);
			this.combox_Seconds_export.Name = "combox_Seconds_export";
			this.combox_Seconds_export.Size = new System.Drawing.Size(64, 20);
			this.combox_Seconds_export.TabIndex = 44;
			// 
			// combox_Minutes_export
			// 
			this.combox_Minutes_export.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Minutes_export.FormattingEnabled = true;
			this.combox_Minutes_export.Location = new System.Drawing.Point(337, 85);
			this.combox_Minutes_export.Name = "combox_Minutes_export";
			this.combox_Minutes_export.Size = new System.Drawing.Size(64, 20);
			this.combox_Minutes_export.TabIndex = 43;
			// 
			// combox_Hours_export
			// 
			this.combox_Hours_export.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_Hours_export.FormattingEnabled = true;
			this.combox_Hours_export.Location = new System.Drawing.Point(239, 85);
			this.combox_Hours_export.Name = "combox_Hours_export";
			this.combox_Hours_export.Size = new System.Drawing.Size(64, 20);
			this.combox_Hours_export.TabIndex = 42;
			// 
			// export_date
			// 
			this.export_date.CustomFormat = "dd";
			this.export_date.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.export_date.Location = new System.Drawing.Point(123, 85);
			this.export_date.Name = "export_date";
			this.export_date.Size = new System.Drawing.Size(115, 21);
			this.export_date.TabIndex = 41;
			// 
			// radioButton4
			// 
			this.radioButton4.AutoSize = true;
			this.radioButton4.Location = new System.Drawing.Point(141, 168);
			this.radioButton4.Name = "radioButton4";
			this.radioButton4.Size = new System.Drawing.Size(59, 16);
			this.radioButton4.TabIndex = 22;
			this.radioButton4.TabStop = true;
			this.radioButton4.Text = "磁带机";
			this.radioButton4.UseVisualStyleBackColor = true;
			// 
			// combox_work_Export
			// 
			this.combox_work_Export.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combox_work_Export.FormattingEnabled = true;
			this.combox_work_Export.Location = new System.Drawing.Point(81, 17);
			this.combox_work_Export.Name = "combox_work_Export";
			this.combox_work_Export.Size = new System.Drawing.Size(231, 20);
			this.combox_work_Export.TabIndex = 21;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(62, 89);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(59, 12);
			this.label7.TabIndex = 23;
			this.label7.Text = "起始时间:";
			// 
			// tabControl1
			// 
			this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(-8, 32);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(696, 515);
			this.tabControl1.TabIndex = 10;
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.tabPage2.Controls.Add(this.but_export);
			this.tabPage2.Controls.Add(this.label27);
			this.tabPage2.Controls.Add(this.label28);
			this.tabPage2.Controls.Add(this.label29);
			this.tabPage2.Controls.Add(this.combox_Seconds_export1);
			this.tabPage2.Controls.Add(this.combox_Minutes_export1);
			this.tabPage2.Controls.Add(this.combox_Hours_export1);
			this.tabPage2.Controls.Add(this.export_date1);
			this.tabPage2.Controls.Add(this.label30);
			this.tabPage2.Controls.Add(this.label31);
			this.tabPage2.Controls.Add(this.label32);
			this.tabPage2.Controls.Add(this.combox_Seconds_export);
			this.tabPage2.Controls.Add(this.combox_Minutes_export);
			this.tabPage2.Controls.Add(this.combox_Hours_export);
			this.tabPage2.Controls.Add(this.export_date);
			this.tabPage2.Controls.Add(this.but_export_look);
			this.tabPage2.Controls.Add(this.txt_export_path);
			this.tabPage2.Controls.Add(this.checkBox1);
			this.tabPage2.Controls.Add(this.label17);
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.label5);
			this.tabPage2.Controls.Add(this.radioButton3);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Controls.Add(this.label7);
			this.tabPage2.Controls.Add(this.radioButton4);
			this.tabPage2.Controls.Add(this.combox_work_Export);
			this.tabPage2.Controls.Add(this.label8);
			this.tabPage2.Location = new System.Drawing.Point(4, 24);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(688, 487);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "导出文件";
			// 
			// but_export_look
			// 
			this.but_export_look.BackColor = System.Drawing.SystemColors.Control;
			this.but_export_look.Location = new System.Drawing.Point(464, 228);
			this.but_export_look.Name = "but_export_look";
			this.but_export_look.Size = new System.Drawing.Size(75, 21);
			this.but_export_look.TabIndex = 40;
			this.but_export_look.Text = "浏览";
			this.but_export_look.UseVisualStyleBackColor = false;
			this.but_export_look.Click += new System.EventHandler(this.but_export_look_Click);
			// 
			// txt_export_path
			// 
			this.txt_export_path.Location = new System.Drawing.Point(97, 228);
			this.txt_export_path.Name = "txt_export_path";
			this.txt_export_path.ReadOnly = true;
			this.txt_export_path.Size = new System.Drawing.Size(361, 21);
			this.txt_export_path.TabIndex = 39;
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(18, 200);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(84, 16);
			this.checkBox1.TabIndex = 38;
			this.checkBox1.Text = "源文件保留";
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(16, 140);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(59, 12);
			this.label17.TabIndex = 37;
			this.label17.Text = "导出介质:";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(16, 61);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(59, 12);
			this.label9.TabIndex = 36;
			this.label9.Text = "导出日期:";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(32, 231);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(59, 12);
			this.label5.TabIndex = 30;
			this.label5.Text = "导出路径:";
			// 
			// radioButton3
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Checked = true;
			this.radioButton3.Location = new System.Drawing.Point(64, 168);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(47, 16);
			this.radioButton3.TabIndex = 25;
			this.radioButton3.TabStop = true;
			this.radioButton3.Text = "磁盘";
			this.radioButton3.UseVisualStyleBackColor = true;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(62, 113);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(59, 12);
			this.label6.TabIndex = 24;
			this.label6.Text = "终止时间:";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(16, 20);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(59, 12);
			this.label8.TabIndex = 20;
			this.label8.Text = "任务名称:";
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.tabPage3.Controls.Add(this.label4);
			this.tabPage3.Controls.Add(this.combox_work_import);
			this.tabPage3.Controls.Add(this.label3);
			this.tabPage3.Controls.Add(this.but_import);
			this.tabPage3.Controls.Add(this.label20);
			this.tabPage3.Controls.Add(this.but_import_look);
			this.tabPage3.Controls.Add(this.txt_import);
			this.tabPage3.Controls.Add(this.label2);
			this.tabPage3.Location = new System.Drawing.Point(4, 24);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(688, 487);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "导入文件";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(121, 117);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(0, 12);
			this.label4.TabIndex = 63;
			// 
			// but_import
			// 
			this.but_import.BackColor = System.Drawing.SystemColors.Control;
			this.but_import.Enabled = false;
			this.but_import.Location = new System.Drawing.Point(570, 82);
			this.but_import.Name = "but_import";
			this.but_import.Size = new System.Drawing.Size(75, 21);
			this.but_import.TabIndex = 60;
			this.but_import.Text = "导入";
			this.but_import.UseVisualStyleBackColor = false;
			this.but_import.Click += new System.EventHandler(this.but_import_Click);
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(63, 88);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(53, 12);
			this.label20.TabIndex = 59;
			this.label20.Text = "路   径:";
			// 
			// but_import_look
			// 
			this.but_import_look.BackColor = System.Drawing.SystemColors.Control;
			this.but_import_look.Location = new System.Drawing.Point(489, 83);
			this.but_import_look.Name = "but_import_look";
			this.but_import_look.Size = new System.Drawing.Size(75, 21);
			this.but_import_look.TabIndex = 56;
			this.but_import_look.Text = "浏览";
			this.but_import_look.UseVisualStyleBackColor = false;
			this.but_import_look.Click += new System.EventHandler(this.but_import_look_Click);
			// 
			// txt_import
			// 
			this.txt_import.Location = new System.Drawing.Point(122, 83);
			this.txt_import.Name = "txt_import";
			this.txt_import.ReadOnly = true;
			this.txt_import.Size = new System.Drawing.Size(361, 21);
			this.txt_import.TabIndex = 55;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 29);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(59, 12);
			this.label2.TabIndex = 53;
			this.label2.Text = "导入路径:";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.linkLabel3);
			this.panel1.Controls.Add(this.linkLabel2);
			this.panel1.Controls.Add(this.linkLabel1);
			this.panel1.Location = new System.Drawing.Point(-5, 31);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(688, 36);
			this.panel1.TabIndex = 13;
			// 
			// linkLabel3
			// 
			this.linkLabel3.AutoSize = true;
			this.linkLabel3.Location = new System.Drawing.Point(136, 10);
			this.linkLabel3.Name = "linkLabel3";
			this.linkLabel3.Size = new System.Drawing.Size(53, 12);
			this.linkLabel3.TabIndex = 2;
			this.linkLabel3.TabStop = true;
			this.linkLabel3.Text = "导入文件";
			this.linkLabel3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(212)), ((System.Byte)(208)), ((System.Byte)(199)));
			this.label1.Location = new System.Drawing.Point(7, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(131, 12);
			this.label1.TabIndex = 12;
			this.label1.Text = "数据库备份-->数据管理";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(3, 4);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(672, 21);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 11;
			this.pictureBox1.TabStop = false;
			// 
			// Db_Backup_DataManage_Form
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.ClientSize = new System.Drawing.Size(680, 541);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Db_Backup_DataManage_Form";
			this.Text = "Db_Backup_DataManage_Form";
			this.Load += new System.EventHandler(this.Db_Backup_DataManage_Form_Load);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		//escape a value placed inside a quoted sql literal
		private static string sql_text(string value)
		{
			// A null value is returned unchanged. Any other value has each single quote doubled so
			// it stays inside one quoted SQL literal. For example, O'Neil becomes O''Neil.
			if(value==null)
			{
				return value;
			}
			return value.Replace("'","''");
		}
		//quote the backup table of a work as a sql identifier
		private static string backtable(string workname)
		{
			// Wraps the work's table name in brackets and doubles any "]" so the name stays one
			// identifier. For example, work "a]b" becomes "[backtable_a]]b]".
			return "[backtable_"+workname.Replace("]","]]")+"]";
		}

		/// <summary>
		/// The steps run in this order: admin check, anchoring, time items, then the work list. If
		/// the work query fails, its message is shown, but the time combos are already filled.
		/// </summary>
		private void Db_Backup_DataManage_Form_Load(object sender, System.EventArgs e)
		{
			// The designer creates the four action buttons disabled, and only the admin user turns
			// them on here. Browsing stays available to everyone.
			if(DbHelper._username.ToLower()=="admin")
			{
				// ToLower makes the check ignore case, so "Admin" and "ADMIN" also pass.
				this.but_export.Enabled=true;
				this.but_import.Enabled=true;
				this.but_save_clear.Enabled=true;
				this.but_start_clear.Enabled=true;
			}
			// Anchoring is set at load because the designer code leaves these controls at the
			// default top-left anchor.
			panel1.Anchor=tabControl1.Anchor=pictureBox1.Anchor=(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			//datetimepicker
			load_datetime();

			//worklist
			try
			{
				local l=new local();
				// Only works of the database backup type are listed. The same list fills all three
				// work combos so each tab offers the same choices.
				ArrayList arr=l.GetFieldValueList("select workname from sql_backup_sync_t where work_type='数据库备份'","workname");
				// Clearing before adding keeps a repeated load free of duplicates. It also drops
				// each combo's current selection, so the user must pick a work again.
				combox_work.Items.Clear();
				combox_work_Export.Items.Clear();
				combox_work_import.Items.Clear();
				// An empty result leaves all three combos empty. Every action then stops at its
				// check for a selected work.
				for(int i=0;i<arr.Count;i++)
				{
					combox_work.Items.Add(arr[i].ToString());
					combox_work_Export.Items.Add(arr[i].ToString());
					combox_work_import.Items.Add(arr[i].ToString());
				}

			}
			catch(Exception ee)
			{
				// On failure, the combos keep whatever state the Clear calls left, which may be
				// empty.
				MessageBox.Show(ee.Message.ToString(),"系统提示");
			}

		}
		//===================load time
		private void load_datetime()
		{
			// Hours, minutes and seconds are added as two-digit text ("00".."23", "00".."59"). The
			// Text assignments below only select an item if the text matches an existing item
			// exactly, so the items must be filled first.
			for(int i=0;i<24;i++)
			{
				// Values below 10 get a leading zero, so 5 becomes "05". Every time string built
				// later therefore has two-digit parts, for example "09:05:00".
				if(i<10)
				{
					combox_Hours.Items.Add("0"+i.ToString());
					combox_Hours1.Items.Add("0"+i.ToString());
					combox_Hours_export.Items.Add("0"+i.ToString());
					combox_Hours_export1.Items.Add("0"+i.ToString());
				}
				else
				{
					combox_Hours.Items.Add(i.ToString());
					combox_Hours1.Items.Add(i.ToString());
					combox_Hours_export.Items.Add(i.ToString());
					combox_Hours_export1.Items.Add(i.ToString());
				}
			}
			// Each range starts at 00:00:00 on the picker's current date until the user changes
			// it.
			combox_Hours.Text="00";
			combox_Hours1.Text="00";

			combox_Hours_export.Text="00";
			combox_Hours_export1.Text="00";
			//minutes
			for(int i=0;i<60;i++)
			{
				// The minutes use the same padding as the hours, giving 60 items from "00" to
				// "59".
				if(i<10)
				{
					combox_Minutes.Items.Add("0"+i.ToString());
					combox_Minutes1.Items.Add("0"+i.ToString());
					combox_Minutes_export.Items.Add("0"+i.ToString());
					combox_Minutes_export1.Items.Add("0"+i.ToString());
				}
				else
				{
					combox_Minutes.Items.Add(i.ToString());
					combox_Minutes1.Items.Add(i.ToString());
					combox_Minutes_export.Items.Add(i.ToString());
					combox_Minutes_export1.Items.Add(i.ToString());
				}
			}
			// The minute combos start at "00" like the hours.
			combox_Minutes.Text="00";
			combox_Minutes1.Text="00";

			combox_Minutes_export.Text="00";
			combox_Minutes_export1.Text="00";
			//seconds
			for(int i=0;i<60;i++)
			{
				// The seconds are filled the same way as the minutes, from "00" to "59".
				if(i<10)
				{
					combox_Seconds.Items.Add("0"+i.ToString());
					combox_Seconds1.Items.Add("0"+i.ToString());
					combox_Seconds_export.Items.Add("0"+i.ToString());
					combox_Seconds_export1.Items.Add("0"+i.ToString());
				}
				else
				{
					combox_Seconds.Items.Add(i.ToString());
					combox_Seconds1.Items.Add(i.ToString());
					combox_Seconds_export.Items.Add(i.ToString());
					combox_Seconds_export1.Items.Add(i.ToString());
				}
			}
			// With all three parts at "00", the default time of each range is midnight.
			combox_Seconds.Text="00";
			combox_Seconds1.Text="00";

			combox_Seconds_export.Text="00";
			combox_Seconds_export1.Text="00";
		}
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		
			// Each link reloads the work lists so works added since the form opened appear. All
			// three combos are cleared first to avoid duplicate entries.
			tab(linkLabel1);
			// The tab is switched in code after tab() has marked this link, so the link color and
			// the visible page change together.
			tabControl1.SelectedTab=tabPage1;
			try
			{
				local l=new local();
				ArrayList arr=l.GetFieldValueList("select workname from sql_backup_sync_t where work_type='数据库备份'","workname");
				combox_work.Items.Clear();
				combox_work_Export.Items.Clear();
				combox_work_import.Items.Clear();
				for(int i=0;i<arr.Count;i++)
				{
					combox_work.Items.Add(arr[i].ToString());
					combox_work_Export.Items.Add(arr[i].ToString());
					combox_work_import.Items.Add(arr[i].ToString());
				}

			}
			catch(Exception ee)
			{
				MessageBox.Show(ee.Message.ToString(),"系统提示");
			}
		}

		/// <summary>
		/// Sets links 1 to 3 to blue and then the clicked one to red, so the red link shows the
		/// current page. The loop bounds 1 to 3 match the three links added to panel1.
		/// </summary>
		private void tab(System.Windows.Forms.LinkLabel oper_linklabel)
		{
			for(int i=1;i<4;i++)
			{
				// Finds this form through OpenForms by its name and the links by their names
				// "linkLabel1".."linkLabel3". Renaming the form, the panel or a link silently
				// drops it from recoloring because of the null check.
				LinkLabel l=(LinkLabel)System.Windows.Forms.Application.OpenForms["Db_Backup_DataManage_Form"].Controls["panel1"].Controls["linkLabel"+i.ToString()];
				if(l!=null)
				{
					l.LinkColor=Color.Blue;
				}
			}
			// This runs after the loop so the loop's blue does not overwrite the red.
			oper_linklabel.LinkColor=Color.Red;
		}

		/// <summary>
		/// This works like linkLabel1_LinkClicked but shows the export page.
		/// </summary>
		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			tab(linkLabel2);
			tabControl1.SelectedTab=tabPage2;
			try
			{
				local l=new local();
				ArrayList arr=l.GetFieldValueList("select workname from sql_backup_sync_t where work_type='数据库备份'","workname");
				combox_work.Items.Clear();
				combox_work_Export.Items.Clear();
				combox_work_import.Items.Clear();
				for(int i=0;i<arr.Count;i++)
				{
					combox_work.Items.Add(arr[i].ToString());
					combox_work_Export.Items.Add(arr[i].ToString());
					combox_work_import.Items.Add(arr[i].ToString());
				}

			}
			catch(Exception ee)
			{
				MessageBox.Show(ee.Message.ToString(),"系统提示");
			}
		}

		/// <summary>
		/// This works like linkLabel1_LinkClicked but shows the import page.
		/// </summary>
		private void linkLabel3_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			tab(linkLabel3);
			tabControl1.SelectedTab=tabPage3;
			try
			{
				local l=new local();
				ArrayList arr=l.GetFieldValueList("select workname from sql_backup_sync_t where work_type='数据库备份'","workname");
				combox_work.Items.Clear();
				combox_work_Export.Items.Clear();
				combox_work_import.Items.Clear();
				for(int i=0;i<arr.Count;i++)
				{
					combox_work.Items.Add(arr[i].ToString());
					combox_work_Export.Items.Add(arr[i].ToString());
					combox_work_import.Items.Add(arr[i].ToString());
				}

			}
			catch(Exception ee)
			{
				MessageBox.Show(ee.Message.ToString(),"系统提示");
			}
		}

		private void check_work_clear_Click(object sender, System.EventArgs e)
		{
		}
		//import look dest path
		private void but_import_look_Click(object sender, System.EventArgs e)
		{
			// The combo is a drop-down list, so its text is empty only when no work is selected.
			if(combox_work_import.Text.Trim()=="")
			{
				MessageBox.Show("请选择任务!","系统提示");
				return;
			}
			local l =new local();
			Remote_Dir_Form frm=new Remote_Dir_Form();
			// The remote folder browser needs the backup server of the selected work. The port
			// comes from ServerT by that server's ip. The chosen folder is written back into the
			// passed text box.
			frm.combox_ip.Text=l.GetFieldValue("select remoteip from sql_backup_sync_t where workname='"+sql_text(combox_work_import.Text.Trim())+"'","remoteip").Trim();
			frm._port=l.GetFieldValue("select port from ServerT where serverip='"+sql_text(frm.combox_ip.Text)+"'","port").Trim();
			frm.Show();
			frm._txbox=this.txt_import;
		}

		/// <summary>
		/// Does the same server and port lookup as the import browse, but the chosen folder is
		/// written into txt_export_path.
		/// </summary>
		private void but_export_look_Click(object sender, System.EventArgs e)
		{
			if(combox_work_Export.Text.Trim()=="")
			{
				MessageBox.Show("请选择任务!","系统提示");
				return;
			}
			local l =new local();
			Remote_Dir_Form frm=new Remote_Dir_Form();
			frm.combox_ip.Text=l.GetFieldValue("select remoteip from sql_backup_sync_t where workname='"+sql_text(combox_work_Export.Text.Trim())+"'","remoteip").Trim();
			frm._port=l.GetFieldValue("select port from ServerT where serverip='"+sql_text(frm.combox_ip.Text)+"'","port").Trim();
			frm.Show();
			frm._txbox=this.txt_export_path;
		}
		//start clear
		private void but_start_clear_Click(object sender, System.EventArgs e)
		{
			// Declared outside the try so the catch can close the progress form if it was opened.
			LogFilter jdd=null;
				try
				{
					// Confirmation is asked before the work check, so cancelling skips the
					// validation.
					DialogResult result=MessageBox.Show("确定要进行数据清理吗?","系统提示",MessageBoxButtons.OKCancel);
					if(result==DialogResult.OK)
					{
						if(this.combox_work.Text.Trim()=="")
						{
							MessageBox.Show("请选择任务!","系统提示");
							return;
						}
						//get backup server ip
						DbHelper db=new DbHelper();
						// Fills the shared remoteip and remoteport fields that the remote delete
						// requests in the loop below use.
						db.get_serverip_port(combox_work.Text.Trim(),out remoteip,out remoteport);

						File_Backup_Client_Class f=new File_Backup_Client_Class();
						// Builds the range bounds as "short date + hh:mm:ss" text. They are
						// compared against m_date as quoted literals, so the format follows the
						// machine's short date setting.
						string my_start_time=combox_date.Value.ToShortDateString()+" "+combox_Hours.Text.Trim()+":"+combox_Minutes.Text.Trim()+":"+combox_Seconds.Text.Trim();
						string my_end_time=combox_date1.Value.ToShortDateString()+" "+combox_Hours1.Text.Trim()+":"+combox_Minutes1.Text.Trim()+":"+combox_Seconds1.Text.Trim();
						local l=new local();
						// remote_tmp is the remote folder that holds this work's files. Each
						// file's path is built as remote_tmp, a backslash, then backname.
						string work_tmpfile=l.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+sql_text(combox_work.Text.Trim())+"'","remote_tmp");
						 // The first backed-up row (flag = 1) at or after the start time. An empty
						 // result means nothing to clear, and the method returns before touching
						 // anything.
						 string id_start=l.GetFieldValue("SELECT TOP 1 id FROM "+backtable(combox_work.Text.Trim())+" WHERE (m_date >='"+sql_text(my_start_time)+"') AND (flag = 1)","id");
						if(id_start.Trim()=="")
						{
							MessageBox.Show("对不起!在起始时间处还没有备份,请将起始时间向小调整!","系统提示");
							return;
						}
						// The last backed-up row at or before the end time. The descending order
						// makes TOP 1 pick the highest id.
						string id_end=l.GetFieldValue("SELECT TOP 1 id FROM "+backtable(combox_work.Text.Trim())+" WHERE (m_date <='"+sql_text(my_end_time)+"') AND (flag = 1) order by id desc","id");
						if(id_end.Trim()=="")
						{
							MessageBox.Show("对不起!在终止时间处还没有备份,请将终止时间向大调整!","系统提示");
							return;
						}
						// The range is half-open: ids from id_start up to but not including
						// id_end. The row at id_end is kept.
						ArrayList arr=l.GetFieldValueList("select id from "+backtable(combox_work.Text.Trim())+" where id>='"+sql_text(id_start.Trim())+"' and  id<'"+sql_text(id_end.Trim())+"' order by id","id");
						// The progress form opens only after every check has passed, so the early
						// returns above leave nothing to close.
						jdd=new LogFilter();
						jdd.Show();
						// Expects the LogFilter form just shown to be registered under the name
						// "jd" with a "progressBar1" control.
						ProgressBar bar=(ProgressBar)System.Windows.Forms.Application.OpenForms["jd"].Controls["progressBar1"];
						bar.Minimum=0;
						// Maximum is count+1 and one step is taken before the loop, so the bar
						// reaches Maximum after the last row. With an empty list the bar fills in
						// one step.
						bar.Maximum=arr.Count+1;
						bar.Value++;
						// With 3 ids, Maximum is 4. Value is 1 before the loop and 4 after it.
						for(int i=0;i<arr.Count;i++)
						{
							string file_name=l.GetFieldValue("select backname from "+backtable(combox_work.Text.Trim())+" where id='"+sql_text(arr[i].ToString())+"'","backname");
							// Rows with an empty backname are skipped and keep their record. For
							// other rows the remote file delete is sent before the row is removed.
							if(file_name.Trim()!="")
							{
								f.send_del_file_info(remoteip,remoteport,"[file_del_info]"+work_tmpfile+"\\"+file_name);
								l.ENQ("delete from "+backtable(combox_work.Text.Trim())+" where id='"+sql_text(arr[i].ToString())+"'");
							}
							bar.Value++;
						}

						// The progress form is closed here on success and in the catch on failure.
						jdd.Close();
						// The log entry is written only after the whole loop. If a row fails
						// midway, the earlier rows are already deleted and only the error is
						// logged.
						DbHelper.add_log("数据库备份","清理数据"+combox_work.Text.Trim());
						MessageBox.Show("清理数据完成!","系统提示");
					}
				}
				catch(Exception ee)
				{
					DbHelper.write_log(ee.Message.ToString());
					// IsDisposed covers an exception raised after the success path already closed
					// the form.
					if(jdd!=null && !jdd.IsDisposed) jdd.Close();
					MessageBox.Show("清理数据失败!"+ee.Message,"系统提示");
				}
		}

		private void but_export_Click(object sender, System.EventArgs e)
		{
			// Declared outside the try so the catch can close the list file if the export fails
			// partway.
			StreamWriter objWriter=null;
			LogFilter jdd=null;
			try
			{
				DialogResult result=MessageBox.Show("确定要进行数据导出吗?","系统提示",MessageBoxButtons.OKCancel);
				if(result==DialogResult.OK)
				{
					string my_workname=this.combox_work_Export.Text.Trim();
					if(my_workname.Trim()=="")
					{
						MessageBox.Show("对不起,您没有选择任务!","系统提示");
						return;
					}
					if(this.txt_export_path.Text.Trim()=="")
					{
						MessageBox.Show("对不起,您没有选择导出路径!","系统提示");
						return;
					}
					string my_export_path=txt_export_path.Text.Trim();
					// Drops one trailing backslash so the joined path has a single separator. For
					// example, "D:\bak\" plus "x.bak" gives "D:\bak\x.bak". The empty check above
					// guarantees Length is at least 1 here.
					if(my_export_path.Substring(my_export_path.Length-1,1)=="\\")
					{
						my_export_path=my_export_path.Substring(0,my_export_path.Length-1);
					}
					DbHelper db=new DbHelper();
					// Fills the shared remoteip and remoteport fields used by the copy requests
					// and the final file send.
					db.get_serverip_port(my_workname,out remoteip,out remoteport);
					// "1" asks the server to keep the source file after copying, and "2" is sent
					// otherwise.
					string keep_backup="2";
					if(checkBox1.Checked)
					{
						keep_backup="1";
					}
					File_Backup_Client_Class f=new File_Backup_Client_Class();
					string my_start_time=export_date.Value.ToShortDateString()+" "+combox_Hours_export.Text.Trim()+":"+combox_Minutes_export.Text.Trim()+":"+combox_Seconds_export.Text.Trim();
					string my_end_time=export_date1.Value.ToShortDateString()+" "+combox_Hours_export1.Text.Trim()+":"+combox_Minutes_export1.Text.Trim()+":"+combox_Seconds_export1.Text.Trim();
					local l=new local();
					// The remote source folder. Each file is copied from remote_tmp plus backname
					// to the export folder under the same backname.
					string work_tmpfile=l.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+sql_text(my_workname.Trim())+"'","remote_tmp");
				  // Export starts at the lowest of the task's databases' last full backups at or
				  // before the start time (<db><stamp>.qm), so every database's full goes with its
				  // logs, and stops before a row at or after the end time. The messages therefore
				  // ask to move the start later and the end earlier, the opposite of clearing.
				  string id_start="";
				  foreach(object backup_db in db.get_dbs(DbHelper.work_field(my_workname,"backup_dbs")))
				  {
					  // Takes the time and the database name as parameters @p0 and @p1 instead of
					  // quoted text. Style 120 cut to varchar(4) gives the year of each row's own
					  // m_date. The pattern therefore matches a backname that starts with the
					  // database name followed by that year.
					  string last_full=l.GetFieldValue("SELECT max(id) AS id FROM "+backtable(my_workname)+" WHERE (m_date <=@p0) AND (flag = 1) AND backname like @p1+convert(varchar(4), m_date, 120)+'%'","id",my_start_time,backup_db.ToString().Trim());
					  // Keeps the smallest id over all databases. For example, last fulls at ids
					  // 40 and 25 give an id_start of 25. A database with an empty result adds
					  // nothing, and the ids are compared as integers.
					  if(last_full!="" && (id_start=="" || int.Parse(last_full)<int.Parse(id_start))) id_start=last_full;
				  }
				  if(id_start.Trim()=="")
				  {
					  MessageBox.Show("对不起!在起始时间处还没有备份,请将起始时间向大调整!","系统提示");
					  return;
				  }
				 // The row this query returns becomes the exclusive upper bound, so only rows
				 // before it are exported.
				 string id_end=l.GetFieldValue("SELECT TOP 1 id FROM "+backtable(my_workname)+" WHERE (m_date >='"+sql_text(my_end_time)+"') AND (flag = 1)","id");
				 if(id_end.Trim()=="")
				 {
					 MessageBox.Show("对不起!在终止时间处还没有备份,请将终止时间向小调整!","系统提示");
					 return;
				 }
				 // The range is half-open like clearing: id_start is included and id_end is
				 // excluded.
				 ArrayList arr=l.GetFieldValueList("select id from "+backtable(my_workname)+" where id>='"+sql_text(id_start.Trim())+"' and  id<'"+sql_text(id_end.Trim())+"' order by id","id");
				  try
				  {
					  // AppendText appends to an existing file, so the id list from an earlier
					  // export of this work is deleted first. A failed delete is ignored.
					  System.IO.File.Delete(System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex");
				  }
				  catch
				  {

				  }
				  // AppendText creates the file when it does not exist. After the delete above it
				  // starts empty.
				  objWriter=System.IO.File.AppendText(System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex");
				  
				 jdd=new LogFilter();
				 jdd.Show();
				 ProgressBar bar=(ProgressBar)System.Windows.Forms.Application.OpenForms["jd"].Controls["progressBar1"];
				 bar.Minimum=0;
				 // Maximum is count plus one, with one step taken beforehand, just as in clearing.
				 bar.Maximum=arr.Count+1;
				 bar.Value++;
				  for(int i=0;i<arr.Count;i++)
				  {
					  string file_name=l.GetFieldValue("select backname from "+backtable(my_workname)+" where id='"+sql_text(arr[i].ToString())+"'","backname");
					  // Rows with an empty backname are not copied, marked or listed, so the list
					  // holds only ids whose files were sent. A copy reply of "no" aborts the
					  // export through the catch. Rows marked before the failure keep f_enable set
					  // to '1', and the list file is closed but never sent.
					  if(file_name.Trim()!="")
					  {
						  //===========copy file======
						  if(f.send_del_file_info(remoteip,remoteport,"[file_copy_info]"+work_tmpfile+"\\"+file_name+"[dest_path]"+my_export_path+"\\"+file_name+"[keep_backup]"+keep_backup)=="no") throw new Exception("无法连接备机服务器!");
						  //==========update fenable
						  l.ENQ("update "+backtable(my_workname)+" set f_enable='1' where id='"+sql_text(arr[i].ToString())+"'");
						  //===========add id to file===
						  objWriter.WriteLine(arr[i].ToString());
					  }
					  // The bar advances for skipped rows too, so it still reaches Maximum.
					  bar.Value++;
				  }
				  // The writer is flushed and closed before sending so the remote copy holds every
				  // id. The list file is placed in the export folder as "<workname>.sytemex".
				  objWriter.Flush();
				  objWriter.Close();
				  jdd.Close();
				  //====================send id file==
				  File_Sync_Client_Class ff=new File_Sync_Client_Class();
				  // Sends the finished list into the export folder under the same name. Import
				  // later fetches it from that folder by work name, so both must match.
				  ff.send_file_info1(System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex",remoteip,remoteport,"[file_sync_oper]noset",my_export_path+"\\"+my_workname+".sytemex");
					// The log entry and the success message come only after the list file has been
					// sent.
					DbHelper.add_log("数据库备份","导出数据"+my_workname);
					MessageBox.Show("数据导出完成!","系统提示");
				}
			}
			catch(Exception ee)
			{
				DbHelper.write_log(ee.Message.ToString());
				// Closes the list file if the writer was opened, so a later export of this work
				// can delete it.
				if(objWriter!=null) objWriter.Close();
				if(jdd!=null && !jdd.IsDisposed) jdd.Close();
				MessageBox.Show("数据导出失败!"+ee.Message,"系统提示");
			}
		}

		private void but_import_Click(object sender, System.EventArgs e)
		{
			StreamReader objReader=null;
			try
			{
				// Cancelling here leaves every control and file untouched.
				DialogResult result=MessageBox.Show("确定要进行数据导入吗?建议先检查空间情况!","系统提示",MessageBoxButtons.OKCancel);
				if(result==DialogResult.OK)
		{
					string my_workname=this.combox_work_import.Text.Trim();
					if(my_workname.Trim()=="")
					{
						MessageBox.Show("对不起,您没有选择任务!","系统提示");
						return;
					}
					if(this.txt_import.Text.Trim()=="")
					{
						MessageBox.Show("对不起,您没有选择导出路径!","系统提示");
						return;
					}
					string my_import_path=txt_import.Text.Trim();
					// Drops one trailing backslash, as in export, so the built paths have a single
					// separator.
					if(my_import_path.Substring(my_import_path.Length-1,1)=="\\")
					{
						my_import_path=my_import_path.Substring(0,my_import_path.Length-1);
					}
					DbHelper db=new DbHelper();
					// Fills the shared remoteip and remoteport fields for the fetch and the copy
					// requests below.
					db.get_serverip_port(my_workname,out remoteip,out remoteport);
			
				  File_Backup_Client_Class f=new File_Backup_Client_Class();
				  File_Backup_Restore_Class f2=new File_Backup_Restore_Class();
					local l=new local();
				    string work_tmpfile=l.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+sql_text(my_workname.Trim())+"'","remote_tmp");
					try
					{
					// Removes any local id list before the restore call writes a fresh copy of
					// "<workname>.sytemex" from the chosen folder into the startup path.
					System.IO.File.Delete(System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex");
					}
					  catch
					  {

					  }
					// Fetches the "<workname>.sytemex" list that an export wrote from the import
					// folder on the backup server into the startup path. An import therefore needs
					// the folder that an export of the same work targeted.
					f2.restorefile("[file_backup][file_backup_restore]"+my_import_path+"\\"+my_workname+".sytemex",System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex",remoteip,remoteport);
					 // Opening fails when the fetch produced no local file, and the catch then
					 // only writes the log.
					 objReader=System.IO.File.OpenText(System.Windows.Forms.Application.StartupPath+"\\"+my_workname+".sytemex");
					 string sInputLine=null;
					 string my_filename;
					 this.label4.Text="正在导入...";
					 // Each line is read as one id. Ids with no backname in the work's table are
					 // skipped. Each copied-back row has f_enable cleared to an empty string,
					 // undoing the export mark.
					 while((sInputLine=objReader.ReadLine())!=null)
					 {
						my_filename=l.GetFieldValue("select backname  from "+backtable(my_workname)+" where id='"+sql_text(sInputLine.Trim())+"'","backname");
						if(my_filename.Trim()!="")
						{
							// This copies in the reverse direction of export: from the import
							// folder back into remote_tmp under the same backname.
							f.send_del_file_info(remoteip,remoteport,"[file_copy_info_import]"+my_import_path+"\\"+my_filename+"[dest_path]"+work_tmpfile+"\\"+my_filename);
							l.ENQ("update "+backtable(my_workname)+" set f_enable='' where id='"+sql_text(sInputLine.Trim())+"'");
						}
					 }
					 objReader.Close();
					 // The status text is only cleared on success. After an exception it keeps
					 // showing the in-progress text.
					 this.label4.Text="";
						DbHelper.add_log("数据库备份","导入数据"+my_workname);
						MessageBox.Show("数据导入完成!","系统提示");
				}
			}
			catch(Exception ee)
			{
				DbHelper.write_log(ee.Message.ToString());
				// No message box is shown here. The error reaches the log only.
				if(objReader!=null) objReader.Close();
			}
		}

		/// <summary>
		/// Saves the retention choice for the selected work in xx1. combox_work_TextChanged reads
		/// it back when a work is selected.
		/// </summary>
		private void but_save_clear_Click(object sender, System.EventArgs e)
		{
			if(this.combox_work.Text.Trim()=="")
			{
				MessageBox.Show("对不起,您没有选择任务!","系统提示");
				return;
			}
			// combox_dd1 is a drop-down list with no default selection, so empty text means
			// nothing was picked.
			if(this.combox_dd1.Text.Trim()=="")
			{
				MessageBox.Show("对不起,您没有选择保留数据天数!","系统提示");
				return;
			}
			try
			{
				local l=new local();
				string dd=combox_dd1.Text.Trim();
				// Stores the selected item text as is in xx1. This may be a day count or the
				// first, non-numeric item of the list.
				l.ENQ("update sql_backup_sync_t set xx1='"+sql_text(dd)+"' where workname='"+sql_text(combox_work.Text.Trim())+"'");
				MessageBox.Show("保存成功!","系统提示");
			}
			catch(Exception ee)
			{
				// On failure, no message is shown and the stored value is left as it was.
				DbHelper.write_log(ee.Message.ToString());
			}
		}

		/// <summary>
		/// Wired to both TextChanged and SelectedIndexChanged, so one selection can run it twice.
		/// Each run only reads xx1 and sets combox_dd1.
		/// </summary>
		private void combox_work_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				local l=new local();
				string dd=l.GetFieldValue("select xx1 from sql_backup_sync_t  where workname='"+sql_text(combox_work.Text.Trim())+"'","xx1");
				// An empty xx1 leaves combox_dd1 unchanged, so the value shown for the previously
				// selected work stays visible.
				if(dd.Trim()!="")
				{
					// On a drop-down list, setting Text selects the item whose text matches the
					// stored value.
					this.combox_dd1.Text=dd.Trim();
				}

			}
			catch(Exception ee)
			{
				DbHelper.write_log(ee.Message.ToString());
			}

		}
	}
}
