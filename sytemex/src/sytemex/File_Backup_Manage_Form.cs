/*
 * Backs up files for a task and gives three tabs to manage the copies: clean files, export files
 * and import files. On load, admin users get the action buttons enabled, the time pickers are
 * filled, and task names with work_type '文件备份' are read from sql_backup_sync_t into the three task
 * combo boxes. Cleaning reads ids from the table filetable_<task> within a start–end time range,
 * asks the task's remote server to delete each stored path, and then removes the row. Exporting
 * sends a copy request for each id, sets f_enable to '1', writes the id to
 * <StartupPath>\<task>.sytemex, and then sends that list to the export path. Importing fetches the
 * list back, copies each listed path back into the task's remote_tmp folder and clears f_enable.
 * All three actions first set the shared remoteip and remoteport fields through get_serverip_port,
 * then read them in every send call.
 */
using System;

using System.Drawing;

using System.Collections;


using System.ComponentModel;

using System.Windows.Forms;

using System.Data.SqlClient;

using System.Data.OracleClient;

using System.Management;

using System.IO;



namespace sytemex

{
    public class File_Backup_Manage_Form : Form

    {

        /// <summary>
        /// Designer container that is disposed with the form when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Remote server address, filled as an out parameter by get_serverip_port at the start of
        /// each clean, export or import, and read by every send call that follows; it stays empty
        /// until the first action runs.
        /// </summary>
        private string remoteip = "";

        /// <summary>
        /// Remote server port, set together with remoteip by get_serverip_port and passed with it
        /// to each send call.
        /// </summary>
        private string remoteport = "";

        /// <summary>
        /// Export tab, holding the export task, the time range, the medium choice, the keep-source
        /// check box and the destination path.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage2;

        /// <summary>
        /// Holds the clean, export and import pages in that order; the link labels in panel1 switch
        /// the selected page.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;

        private System.Windows.Forms.TabPage tabPage1;

        /// <summary>
        /// Lists 1 to 60 for the cleaning interval in days; it has no DropDownList style, so the
        /// user can also type a value.
        /// </summary>
        private System.Windows.Forms.ComboBox combox_dd;

        private System.Windows.Forms.Label label13;

        private System.Windows.Forms.RadioButton radioButton2;

        private System.Windows.Forms.Label label12;

        private System.Windows.Forms.Label label11;

        private System.Windows.Forms.RadioButton radioButton1;

        /// <summary>
        /// Task chosen for cleaning; its text names both the filetable_ table that is queried and
        /// the sql_backup_sync_t row that is read.
        /// </summary>
        private System.Windows.Forms.ComboBox combox_work;

        private System.Windows.Forms.Label label10;

        private System.Windows.Forms.TabPage tabPage3;

        /// <summary>
        /// Lists 1 to 60 for the number of days of data to keep; it is editable like combox_dd.
        /// </summary>
        private System.Windows.Forms.ComboBox combox_dd1;

        private System.Windows.Forms.Label label16;

        private System.Windows.Forms.Label label15;

        private System.Windows.Forms.Label label14;

        private System.Windows.Forms.Label label17;

        private System.Windows.Forms.Label label9;

        private System.Windows.Forms.Label label5;

        private System.Windows.Forms.RadioButton radioButton3;

        private System.Windows.Forms.Label label6;

        private System.Windows.Forms.Label label7;

        private System.Windows.Forms.RadioButton radioButton4;

        /// <summary>
        /// Task chosen for export; the same task names are loaded into the clean and import combos.
        /// </summary>
        private System.Windows.Forms.ComboBox combox_work_Export;

        private System.Windows.Forms.Label label8;

        private System.Windows.Forms.Button but_export_look;

        /// <summary>
        /// Read-only destination path for export; browsing hands this box to Remote_Dir_Form, and
        /// no other shown code writes to it.
        /// </summary>
        private System.Windows.Forms.TextBox txt_export_path;

        /// <summary>
        /// When checked, export sends keep_backup "1"; otherwise it sends "2".
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox1;

        private System.Windows.Forms.Button but_import;

        private System.Windows.Forms.Label label20;

        private System.Windows.Forms.Button but_import_look;

        /// <summary>
        /// Read-only source folder for import, handed to Remote_Dir_Form in the same way as the
        /// export path.
        /// </summary>
        private System.Windows.Forms.TextBox txt_import;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.PictureBox pictureBox1;

        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Holds linkLabel1 to linkLabel3, which tab() finds by name under this panel's name.
        /// </summary>
        private System.Windows.Forms.Panel panel1;

        private System.Windows.Forms.LinkLabel linkLabel2;

        private System.Windows.Forms.LinkLabel linkLabel1;

        private System.Windows.Forms.LinkLabel linkLabel3;

        private System.Windows.Forms.Label label24;

        private System.Windows.Forms.Label label25;

        private System.Windows.Forms.Label label26;

        private System.Windows.Forms.ComboBox combox_Seconds1;

        private System.Windows.Forms.ComboBox combox_Minutes1;

        private System.Windows.Forms.ComboBox combox_Hours1;

        /// <summary>
        /// End date for cleaning; only its Value is used, and the time part comes from the three
        /// "1" combos.
        /// </summary>
        private System.Windows.Forms.DateTimePicker combox_date1;

        private System.Windows.Forms.Label label21;

        private System.Windows.Forms.Label label22;

        private System.Windows.Forms.Label label23;

        private System.Windows.Forms.ComboBox combox_Seconds;

        private System.Windows.Forms.ComboBox combox_Minutes;

        private System.Windows.Forms.ComboBox combox_Hours;

        /// <summary>
        /// Start date for cleaning; its date is joined with combox_Hours, combox_Minutes and
        /// combox_Seconds.
        /// </summary>
        private System.Windows.Forms.DateTimePicker combox_date;

        private System.Windows.Forms.Button but_save_clear;

        private System.Windows.Forms.Button but_start_clear;

        private System.Windows.Forms.Label label27;

        private System.Windows.Forms.Label label28;

        private System.Windows.Forms.Label label29;

        private System.Windows.Forms.ComboBox combox_Seconds_export1;

        private System.Windows.Forms.ComboBox combox_Minutes_export1;

        private System.Windows.Forms.ComboBox combox_Hours_export1;

        /// <summary>
        /// End date for export, joined with the combos whose names end in _export1.
        /// </summary>
        private System.Windows.Forms.DateTimePicker export_date1;

        private System.Windows.Forms.Label label30;

        private System.Windows.Forms.Label label31;

        private System.Windows.Forms.Label label32;

        private System.Windows.Forms.ComboBox combox_Seconds_export;

        private System.Windows.Forms.ComboBox combox_Minutes_export;

        private System.Windows.Forms.ComboBox combox_Hours_export;

        /// <summary>
        /// Start date for export, joined with the combos whose names end in _export.
        /// </summary>
        private System.Windows.Forms.DateTimePicker export_date;

        /// <summary>
        /// Task chosen for import; it names the list file &lt;task&gt;.sytemex and the table
        /// filetable_&lt;task&gt;.
        /// </summary>
        private System.Windows.Forms.ComboBox combox_work_import;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.Button but_export;

        /// <summary>
        /// Empty status label on the import tab; it shows the importing text while import reads the
        /// list.
        /// </summary>
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// Disposes designer components when disposing is true, then lets the base Form release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)

        {

            if (disposing)

            {

                if (components != null)

                {

                    components.Dispose();

                }

            }

            base.Dispose(disposing);

        }

        

        /// <summary>
        /// Creates the controls, places them and wires their events; the export, import, clean and
        /// save buttons start disabled, and only the Load handler turns them on. Each
        /// DateTimePicker uses the Short format, so its CustomFormat "dd" is never applied. The
        /// names panel1 and linkLabel1 to linkLabel3 and the form name are looked up as strings in
        /// tab(), so renaming them here would break the link highlighting.
        /// </summary>
        void InitializeComponent()

        {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(File_Backup_Manage_Form));

            this.tabPage2 = new System.Windows.Forms.TabPage();

            this.but_export = new System.Windows.Forms.Button();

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

            this.but_export_look = new System.Windows.Forms.Button();

            this.txt_export_path = new System.Windows.Forms.TextBox();

            this.checkBox1 = new System.Windows.Forms.CheckBox();

            this.label17 = new System.Windows.Forms.Label();

            this.label9 = new System.Windows.Forms.Label();

            this.label5 = new System.Windows.Forms.Label();

            this.radioButton3 = new System.Windows.Forms.RadioButton();

            this.label6 = new System.Windows.Forms.Label();

            this.label7 = new System.Windows.Forms.Label();

            this.radioButton4 = new System.Windows.Forms.RadioButton();

            this.combox_work_Export = new System.Windows.Forms.ComboBox();

            this.label8 = new System.Windows.Forms.Label();

            this.tabControl1 = new System.Windows.Forms.TabControl();

            this.tabPage1 = new System.Windows.Forms.TabPage();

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

            this.combox_Minutes = new System.Windows.Forms.ComboBox();

            this.combox_Hours = new System.Windows.Forms.ComboBox();

            this.combox_date = new System.Windows.Forms.DateTimePicker();

            this.combox_dd1 = new System.Windows.Forms.ComboBox();

            this.label16 = new System.Windows.Forms.Label();

            this.label15 = new System.Windows.Forms.Label();

            this.label14 = new System.Windows.Forms.Label();

            this.combox_dd = new System.Windows.Forms.ComboBox();

            this.label13 = new System.Windows.Forms.Label();

            this.radioButton2 = new System.Windows.Forms.RadioButton();

            this.label12 = new System.Windows.Forms.Label();

            this.label11 = new System.Windows.Forms.Label();

            this.radioButton1 = new System.Windows.Forms.RadioButton();

            this.combox_work = new System.Windows.Forms.ComboBox();

            this.label10 = new System.Windows.Forms.Label();

            this.tabPage3 = new System.Windows.Forms.TabPage();

            this.label4 = new System.Windows.Forms.Label();

            this.combox_work_import = new System.Windows.Forms.ComboBox();

            this.label3 = new System.Windows.Forms.Label();

            this.but_import = new System.Windows.Forms.Button();

            this.label20 = new System.Windows.Forms.Label();

            this.but_import_look = new System.Windows.Forms.Button();

            this.txt_import = new System.Windows.Forms.TextBox();

            this.label2 = new System.Windows.Forms.Label();

            this.pictureBox1 = new System.Windows.Forms.PictureBox();

            this.label1 = new System.Windows.Forms.Label();

            this.panel1 = new System.Windows.Forms.Panel();

            this.linkLabel3 = new System.Windows.Forms.LinkLabel();

            this.linkLabel2 = new System.Windows.Forms.LinkLabel();

            this.linkLabel1 = new System.Windows.Forms.LinkLabel();

            this.tabPage2.SuspendLayout();

            this.tabControl1.SuspendLayout();

            this.tabPage1.SuspendLayout();

            this.tabPage3.SuspendLayout();

            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();

            this.panel1.SuspendLayout();

            this.SuspendLayout();

            // 

            // tabPage2

            // 

            this.tabPage2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));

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

            // but_export

            // 

            this.but_export.BackColor = System.Drawing.SystemColors.Control;

            this.but_export.Enabled = false;

            this.but_export.Location = new System.Drawing.Point(545, 227);

            this.but_export.Name = "but_export";

            this.but_export.Size = new System.Drawing.Size(75, 21);

            this.but_export.TabIndex = 61;

            this.but_export.Text = "导出";

            this.but_export.UseVisualStyleBackColor = false;

            this.but_export.Click += new System.EventHandler(this.but_export_Click);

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

            // but_export_look

            // 

            this.but_export_look.BackColor = System.Drawing.SystemColors.Control;

            this.but_export_look.Location = new System.Drawing.Point(464, 227);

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

            // label7

            // 

            this.label7.AutoSize = true;

            this.label7.Location = new System.Drawing.Point(62, 89);

            this.label7.Name = "label7";

            this.label7.Size = new System.Drawing.Size(59, 12);

            this.label7.TabIndex = 23;

            this.label7.Text = "起始时间:";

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

            // label8

            // 

            this.label8.AutoSize = true;

            this.label8.Location = new System.Drawing.Point(16, 20);

            this.label8.Name = "label8";

            this.label8.Size = new System.Drawing.Size(59, 12);

            this.label8.TabIndex = 20;

            this.label8.Text = "任务名称:";

            // 

            // tabControl1

            // 

            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;

            this.tabControl1.Controls.Add(this.tabPage1);

            this.tabControl1.Controls.Add(this.tabPage2);

            this.tabControl1.Controls.Add(this.tabPage3);

            this.tabControl1.Location = new System.Drawing.Point(-8, 36);

            this.tabControl1.Name = "tabControl1";

            this.tabControl1.SelectedIndex = 0;

            this.tabControl1.Size = new System.Drawing.Size(696, 515);

            this.tabControl1.TabIndex = 2;

            // 

            // tabPage1

            // 

            this.tabPage1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));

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

            this.tabPage1.Controls.Add(this.label14);

            this.tabPage1.Controls.Add(this.combox_dd);

            this.tabPage1.Controls.Add(this.label13);

            this.tabPage1.Controls.Add(this.radioButton2);

            this.tabPage1.Controls.Add(this.label12);

            this.tabPage1.Controls.Add(this.label11);

            this.tabPage1.Controls.Add(this.radioButton1);

            this.tabPage1.Controls.Add(this.combox_work);

            this.tabPage1.Controls.Add(this.label10);

            this.tabPage1.Location = new System.Drawing.Point(4, 24);

            this.tabPage1.Name = "tabPage1";

            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);

            this.tabPage1.Size = new System.Drawing.Size(688, 487);

            this.tabPage1.TabIndex = 0;

            this.tabPage1.Text = "清理文件";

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

            // combox_date

            // 

            this.combox_date.CustomFormat = "dd";

            this.combox_date.Format = System.Windows.Forms.DateTimePickerFormat.Short;

            this.combox_date.Location = new System.Drawing.Point(118, 84);

            this.combox_date.Name = "combox_date";

            this.combox_date.Size = new System.Drawing.Size(115, 21);

            this.combox_date.TabIndex = 20;

            // 

            // combox_dd1

            // 

            this.combox_dd1.FormattingEnabled = true;

            this.combox_dd1.Location = new System.Drawing.Point(321, 198);

            this.combox_dd1.Name = "combox_dd1";

            this.combox_dd1.Size = new System.Drawing.Size(59, 20);

            this.combox_dd1.TabIndex = 19;

            // 

            // label16

            // 

            this.label16.AutoSize = true;

            this.label16.Location = new System.Drawing.Point(381, 203);

            this.label16.Name = "label16";

            this.label16.Size = new System.Drawing.Size(53, 12);

            this.label16.TabIndex = 18;

            this.label16.Text = "天的数据";

            // 

            // label15

            // 

            this.label15.AutoSize = true;

            this.label15.Location = new System.Drawing.Point(225, 203);

            this.label15.Name = "label15";

            this.label15.Size = new System.Drawing.Size(95, 12);

            this.label15.TabIndex = 17;

            this.label15.Text = "天清理一次,预留";

            // 

            // label14

            // 

            this.label14.AutoSize = true;

            this.label14.Location = new System.Drawing.Point(126, 203);

            this.label14.Name = "label14";

            this.label14.Size = new System.Drawing.Size(29, 12);

            this.label14.TabIndex = 16;

            this.label14.Text = "每隔";

            // 

            // combox_dd

            // 

            this.combox_dd.FormattingEnabled = true;

            this.combox_dd.Location = new System.Drawing.Point(160, 198);

            this.combox_dd.Name = "combox_dd";

            this.combox_dd.Size = new System.Drawing.Size(59, 20);

            this.combox_dd.TabIndex = 15;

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

            // radioButton2

            // 

            this.radioButton2.AutoSize = true;

            this.radioButton2.Location = new System.Drawing.Point(17, 174);

            this.radioButton2.Name = "radioButton2";

            this.radioButton2.Size = new System.Drawing.Size(71, 16);

            this.radioButton2.TabIndex = 9;

            this.radioButton2.TabStop = true;

            this.radioButton2.Text = "自动清理";

            this.radioButton2.UseVisualStyleBackColor = true;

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

            // radioButton1

            // 

            this.radioButton1.AutoSize = true;

            this.radioButton1.Location = new System.Drawing.Point(17, 58);

            this.radioButton1.Name = "radioButton1";

            this.radioButton1.Size = new System.Drawing.Size(71, 16);

            this.radioButton1.TabIndex = 6;

            this.radioButton1.TabStop = true;

            this.radioButton1.Text = "手动清理";

            this.radioButton1.UseVisualStyleBackColor = true;

            // 

            // combox_work

            // 

            this.combox_work.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            this.combox_work.FormattingEnabled = true;

            this.combox_work.Location = new System.Drawing.Point(80, 19);

            this.combox_work.Name = "combox_work";

            this.combox_work.Size = new System.Drawing.Size(231, 20);

            this.combox_work.TabIndex = 5;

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

            // tabPage3

            // 

            this.tabPage3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));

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

            this.label4.Location = new System.Drawing.Point(121, 116);

            this.label4.Name = "label4";

            this.label4.Size = new System.Drawing.Size(0, 12);

            this.label4.TabIndex = 63;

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

            // pictureBox1

            // 

            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));

            this.pictureBox1.Location = new System.Drawing.Point(3, 3);

            this.pictureBox1.Name = "pictureBox1";

            this.pictureBox1.Size = new System.Drawing.Size(672, 21);

            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;

            this.pictureBox1.TabIndex = 7;

            this.pictureBox1.TabStop = false;

            // 

            // label1

            // 

            this.label1.AutoSize = true;

            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(208)))), ((int)(((byte)(199)))));

            this.label1.Location = new System.Drawing.Point(7, 7);

            this.label1.Name = "label1";

            this.label1.Size = new System.Drawing.Size(119, 12);

            this.label1.TabIndex = 8;

            this.label1.Text = "文件备份-->文件管理";

            // 

            // panel1

            // 

            this.panel1.Controls.Add(this.linkLabel3);

            this.panel1.Controls.Add(this.linkLabel2);

            this.panel1.Controls.Add(this.linkLabel1);

            this.panel1.Location = new System.Drawing.Point(-5, 30);

            this.panel1.Name = "panel1";

            this.panel1.Size = new System.Drawing.Size(688, 36);

            this.panel1.TabIndex = 9;

            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);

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

            // File_Backup_Manage_Form

            // 

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(235)))), ((int)(((byte)(231)))));

            this.ClientSize = new System.Drawing.Size(680, 541);

            this.Controls.Add(this.panel1);

            this.Controls.Add(this.label1);

            this.Controls.Add(this.pictureBox1);

            this.Controls.Add(this.tabControl1);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

            this.Name = "File_Backup_Manage_Form";

            this.Text = "File_Backup_Manage_Form";

            this.Load += new System.EventHandler(this.File_Backup_Manage_Form_Load);

            this.tabPage2.ResumeLayout(false);

            this.tabPage2.PerformLayout();

            this.tabControl1.ResumeLayout(false);

            this.tabPage1.ResumeLayout(false);

            this.tabPage1.PerformLayout();

            this.tabPage3.ResumeLayout(false);

            this.tabPage3.PerformLayout();

            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();

            this.panel1.ResumeLayout(false);

            this.panel1.PerformLayout();

            this.ResumeLayout(false);

            this.PerformLayout();

        }

        /// <summary>
        /// Builds the controls; the lists and button states are filled later, in Load.
        /// </summary>
        public File_Backup_Manage_Form()

        {

            InitializeComponent();

        }

        /// <summary>
        /// Runs once when the form first loads: sets anchors, enables the action buttons for admin,
        /// fills the time and day lists, then loads the task names.
        /// </summary>
        void File_Backup_Manage_Form_Load(object sender, System.EventArgs e)

        {

            // Anchors are set here at runtime, so the tab control grows with the host while the
            // header panel and picture stretch only in width.
            tabControl1.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;

            panel1.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;

            pictureBox1.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;

            // The check ignores case, so "Admin" and "ADMIN" also unlock the four action buttons;
            // for any other user they stay disabled, as the designer left them.
            if (DbHelper._username.ToLower()=="admin")

            {

                but_export.Enabled=true;

                but_import.Enabled=true;

                but_save_clear.Enabled=true;

                but_start_clear.Enabled=true;

            }

            //初始化日期

            load_datetime();

            

            // A failed task query is only logged, leaving the three task combos empty but the form
            // still usable.
            try{

                local lc=new local();

                System.Collections.ArrayList bigrowlist1 = new System.Collections.ArrayList();

                // Reads every workname whose work_type is the file-backup value; the same list
                // fills all three tabs.
                bigrowlist1 = lc.GetFieldValueList("select workname from sql_backup_sync_t where work_type='文件备份'","workname");

                // The lists are cleared before they are filled, so reloading never adds the same
                // task twice.
                this.combox_work.Items.Clear();

                this.combox_work_Export.Items.Clear();

                this.combox_work_import.Items.Clear();

                // Each name goes into all three combos in the query's order, so the three lists
                // always match.
                for (int i = 0; i < bigrowlist1.Count; i++)

                {

                    combox_work.Items.Add(bigrowlist1[i].ToString());

                    combox_work_Export.Items.Add(bigrowlist1[i].ToString());

                    combox_work_import.Items.Add(bigrowlist1[i].ToString());

                }

            }

            catch(Exception err)

            {

                // Only the exception message is written to the log; nothing is shown to the user.
                DbHelper.write_log(err.Message.ToString());

            }

        }

        //加载时间

        void load_datetime()

        {

            //小时

            for (int i = 0; i <= 23; i++)

            {

                // Numbers below 10 get a leading zero, so 7 becomes "07"; this keeps every item
                // two digits wide in the HH:mm:ss text built later.
                if (i < 10)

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

            // "00" is one of the items, so setting Text selects it in the DropDownList and each
            // time starts at 00. load_datetime adds items without clearing, so it must run only
            // once, as Load calls it.
            combox_Hours.Text = "00";

            combox_Hours1.Text = "00";

            combox_Hours_export.Text = "00";

            combox_Hours_export1.Text = "00";

            //分钟

            for (int i = 0; i <= 59; i++)

            {

                if (i < 10)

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

            // Every minute combo starts at "00", the first of its 60 items.
            combox_Minutes.Text = "00";

            combox_Minutes1.Text = "00";

            combox_Minutes_export.Text = "00";

            combox_Minutes_export1.Text = "00";

            //秒

            for (int i = 0; i <= 59; i++)

            {

                if (i < 10)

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

            // Every second combo starts at "00", so a range with untouched time combos runs from
            // midnight of the start date to midnight of the end date.
            combox_Seconds.Text = "00";

            combox_Seconds1.Text = "00";

            combox_Seconds_export.Text = "00";

            combox_Seconds_export1.Text = "00";

            //清理文件保留时间

            for(int i=1;i<=60;i++)

            {

                // Both day lists hold 1 to 60, with no leading zeros.
                combox_dd.Items.Add(i.ToString());

                combox_dd1.Items.Add(i.ToString());

            }

        

        }

        /// <summary>
        /// Marks this link red, shows the clean tab and reloads the task lists, so tasks added
        /// elsewhere appear. Clearing the items also drops any task already chosen in all three
        /// combos.
        /// </summary>
        void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

        {

            tab((LinkLabel)sender);

            this.tabControl1.SelectedTab=this.tabPage1;

            //获取任务名称

            try{

                local lc=new local();

                System.Collections.ArrayList bigrowlist1 = new System.Collections.ArrayList();

                bigrowlist1 = lc.GetFieldValueList("select workname from sql_backup_sync_t where work_type='文件备份'","workname");

                this.combox_work.Items.Clear();

                this.combox_work_Export.Items.Clear();

                this.combox_work_import.Items.Clear();

                for (int i = 0; i < bigrowlist1.Count; i++)

                {

                    combox_work.Items.Add(bigrowlist1[i].ToString());

                    combox_work_Export.Items.Add(bigrowlist1[i].ToString());

                    combox_work_import.Items.Add(bigrowlist1[i].ToString());

                }

            }

            catch(Exception err)

            {

                DbHelper.write_log(err.Message.ToString());

            }

            

        }

        /// <summary>
        /// Same steps as the clean link, but it shows the export tab; it also reloads all three
        /// task combos, which clears any selection on the other tabs.
        /// </summary>
        void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

        {

            tab((LinkLabel)sender);

            this.tabControl1.SelectedTab=this.tabPage2;

            //获取任务名称

            try{

                local lc=new local();

                System.Collections.ArrayList bigrowlist1 = new System.Collections.ArrayList();

                bigrowlist1 = lc.GetFieldValueList("select workname from sql_backup_sync_t where work_type='文件备份'","workname");

                this.combox_work.Items.Clear();

                this.combox_work_Export.Items.Clear();

                this.combox_work_import.Items.Clear();

                for (int i = 0; i < bigrowlist1.Count; i++)

                {

                    combox_work.Items.Add(bigrowlist1[i].ToString());

                    combox_work_Export.Items.Add(bigrowlist1[i].ToString());

                    combox_work_import.Items.Add(bigrowlist1[i].ToString());

                }

            }

            catch(Exception err)

            {

                DbHelper.write_log(err.Message.ToString());

            }

        }

        /// <summary>
        /// Same steps for the import tab; the list reload is repeated here, so every tab switch
        /// reads the task list again.
        /// </summary>
        void linkLabel3_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

        {

            tab((LinkLabel)sender);

            this.tabControl1.SelectedTab=this.tabPage3;

            //获取任务名称

            try{

                local lc=new local();

                System.Collections.ArrayList bigrowlist1 = new System.Collections.ArrayList();

                bigrowlist1 = lc.GetFieldValueList("select workname from sql_backup_sync_t where work_type='文件备份'","workname");

                this.combox_work.Items.Clear();

                this.combox_work_Export.Items.Clear();

                this.combox_work_import.Items.Clear();

                for (int i = 0; i < bigrowlist1.Count; i++)

                {

                    combox_work.Items.Add(bigrowlist1[i].ToString());

                    combox_work_Export.Items.Add(bigrowlist1[i].ToString());

                    combox_work_import.Items.Add(bigrowlist1[i].ToString());

                }

            }

            catch(Exception err)

            {

                DbHelper.write_log(err.Message.ToString());

            }

        }

        /// <summary>
        /// Turns linkLabel1 to linkLabel3 blue and then the clicked one red, so only one link is
        /// highlighted. It finds them through the open form named File_Backup_Manage_Form and its
        /// panel1, and skips any name it does not find.
        /// </summary>
        void tab(LinkLabel oper_linklabel)

        {

            for(int i=1;i<4;i++ )

            {

                LinkLabel _tempLabel=(LinkLabel)(Application.OpenForms["File_Backup_Manage_Form"].Controls["panel1"].Controls["linkLabel"+i.ToString()]);

                

                if(_tempLabel!=null)

                    _tempLabel.LinkColor= Color.Blue;

            }

            oper_linklabel.LinkColor=Color.Red;

        }

        //转义SQL字符串中的单引号

        static string SqlText(string value)

        {

            // Null is returned as it is, not as an empty string.
            if(value==null)

                return value;

            // Each single quote is doubled for a SQL literal, so a'b becomes a''b; values placed
            // into a table name or a date string do not pass through here.
            return value.Replace("'","''");

        }

        void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)

        {

        }



        //导出路径

        void but_export_look_Click(object sender, System.EventArgs e)

        {

            

            // An empty export task stops the browse step before any lookup is made.
            if(combox_work_Export.Text.Trim()=="")

            {

                MessageBox.Show("请选择任务!","优备提示");

                return;

            }

            local lc=new local();

            // Presets the directory dialog with the task's remoteip, then reads that server's port
            // from ServerT by the same address.
            Remote_Dir_Form sdf=new Remote_Dir_Form();

            sdf.combox_ip.Text=lc.GetFieldValue("select remoteip from sql_backup_sync_t where workname='"+SqlText(this.combox_work_Export.Text.Trim())+"'","remoteip").Trim();

          

            sdf._port=lc.GetFieldValue("select port from ServerT where serverip='"+SqlText(sdf.combox_ip.Text)+"'","port").Trim();

            sdf.Show();

            // The dialog is modeless, so Show returns at once, and the export path box is handed
            // over before the user can pick anything.
            sdf._txbox=txt_export_path;

        

        }

        //导入路径

        void but_import_look_Click(object sender, System.EventArgs e)

        {

            // Needs an import task, just as export browsing does.
            if(combox_work_import.Text.Trim()=="")

            {

                MessageBox.Show("请选择任务!","优备提示");

                return;

            }

            local lc=new local();

            Remote_Dir_Form sdf=new Remote_Dir_Form();

            // Reads the remote address and port the same way as export browsing, but keyed by the
            // import task.
            sdf.combox_ip.Text=lc.GetFieldValue("select remoteip from sql_backup_sync_t where workname='"+SqlText(this.combox_work_import.Text.Trim())+"'","remoteip").Trim();

            sdf._port=lc.GetFieldValue("select port from ServerT where serverip='"+SqlText(sdf.combox_ip.Text)+"'","port").Trim();

            sdf.Show();

            sdf._txbox=txt_import;

        }

        //清理文件

        void but_start_clear_Click(object sender, System.EventArgs e)

        {

            // Any failure inside, including database and send errors, ends in the catch block,
            // which only logs it.
            try

            {

                // The confirmation comes before the task check, so cancelling never reaches it.
                DialogResult result=MessageBox.Show("确定要进行数据清理吗?","优备提示",MessageBoxButtons.OKCancel);

                if(result==DialogResult.OK)

                {

                    local lc=new local();

                    System.Collections.ArrayList al=new System.Collections.ArrayList();

                    if(combox_work.Text.Trim()=="")

                    {

                        MessageBox.Show("请选择任务!","优备提示");

                        return ;

                    }

                    // The list holds only the one chosen task, so the outer loop runs exactly
                    // once.
                    al.Add(combox_work.Text.Trim());

                    for(int i=0;i<al.Count;i++)

                    {

                        DbHelper cc=new DbHelper();

                    

                        //计算机IP 端口

                        cc.get_serverip_port(al[i].ToString(),out remoteip,out remoteport);

                        // remote_tmp is the remote folder prefix; each stored path is appended to
                        // it directly, with no separator added.
                        string remotepath=lc.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+SqlText(al[i].ToString())+"'","remote_tmp");

                      

                        File_Backup_Client_Class bc=new File_Backup_Client_Class();

                      

                        string m_date,m_date1,fileinfo,sourefileinfo,oldfile;

                       

                        // Builds the start time as the culture's short date, a space and HH:mm:ss;
                        // with 08, 05 and 00 chosen, the time part is 08:05:00. The text is
                        // compared with m_date in the query as a string literal.
                        m_date=combox_date.Value.ToShortDateString()+" "+combox_Hours.Text.Trim()+":"+combox_Minutes.Text.Trim()+":"+combox_Seconds.Text.Trim();

                    

                        m_date1=combox_date1.Value.ToShortDateString()+" "+combox_Hours1.Text.Trim()+":"+combox_Minutes1.Text.Trim()+":"+combox_Seconds1.Text.Trim();

                        //查询文件

                        System.Collections.ArrayList ids=lc.GetFieldValueList("select id from filetable_"+al[i].ToString()+" where m_date>='"+m_date+"' and  m_date<='"+m_date1+"' order by id desc","id");

                        // The LogFilter window serves as the progress display for the deletion
                        // loop.
                        LogFilter jd1=new LogFilter();

                        jd1.Show();

                       

                        // The bar is found by name on the open form named jd, under the control
                        // name progressBar1.
                        ProgressBar pb=(ProgressBar)(Application.OpenForms["jd"].Controls["progressBar1"]);

                        pb.Minimum=0;

                        // One step is taken before the loop and one per id, so Maximum is the
                        // count plus one: with 3 ids the bar goes from 0 to 1, then reaches 4.
                        pb.Maximum=ids.Count+1;

                        pb.Value=pb.Value+1;

                        //循环删除

                        for(int j=0;j<ids.Count;j++)

                        {

                        

                           // Each id takes four single-value queries; ids are handled from highest
                           // to lowest, as the query orders them.
                           sourefileinfo=lc.GetFieldValue("select sourefileinfo from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'","sourefileinfo");

                           fileinfo=lc.GetFieldValue("select fileinfo from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'","fileinfo");

                           oldfile=lc.GetFieldValue("select oldfile from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'","oldfile");

                           string fileordir=lc.GetFieldValue("select FileorDir from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'","FileorDir");

                           

                           //转移目录

                           if(oldfile.Trim()!="")

                           {

                            // oldfile wins when it is set, then sourefileinfo, then fileinfo; only
                            // the first non-empty path is deleted remotely. A row whose three
                            // paths are all empty stays in the table but still advances the bar.
                            bc.send_del_file_info(remoteip,remoteport,"[file_del_info]"+remotepath+oldfile);

                            // The row is deleted after the send call returns; the call's return
                            // value is not checked here, so it does not decide whether the row is
                            // removed.
                            lc.ENQ("delete from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'");

                           }

                           //以前目录

                           else if(sourefileinfo.Trim()!="")

                           {

                            // Only reached when oldfile is empty; the source path is deleted under
                            // remote_tmp.
                            bc.send_del_file_info(remoteip,remoteport,"[file_del_info]"+remotepath+sourefileinfo);

                            lc.ENQ("delete from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'");

                           }

                           //最新目录

                           else if(fileinfo.Trim()!="")

                           {

                            // Only reached when both oldfile and sourefileinfo are empty.
                            bc.send_del_file_info(remoteip,remoteport,"[file_del_info]"+remotepath+fileinfo);

                             lc.ENQ("delete from filetable_"+al[i].ToString()+" where id='"+SqlText(ids[j].ToString())+"'");

                           }

                           

                        pb.Value=pb.Value+1;

                       

                        }

                        // The progress window closes after the last id; an exception skips this
                        // close, because the catch block only logs.
                        jd1.Close();

                        

                    }

                     // The log entry records the clean action with the task name appended.
                     DbHelper.add_log("文件备份","清理数据"+combox_work.Text.Trim());

                     MessageBox.Show("清理数据完成!","优备提示");

                }

                

            }

            catch(Exception err)

            {

                // Errors are logged without a message box, so the success message appears only
                // when the whole loop finished.
                DbHelper.write_log(err.Message.ToString());

                

            }

            

        }

        //导出文件

        void but_export_Click(object sender, System.EventArgs e)

        {

            // sw and jd1 are declared outside the try, so the catch block can close the list file
            // and the progress window after a failure.
            System.IO.StreamWriter sw=null;

            LogFilter jd1=null;

            try

            {

                DialogResult result=MessageBox.Show("确定要进行数据导出吗?","优备提示",MessageBoxButtons.OKCancel);

                if(result==DialogResult.OK)

                {

                    string workname1=combox_work_Export.Text.Trim();

                    // The task and the path are checked after the confirmation; either one missing
                    // ends the handler with a message.
                    if(workname1.Trim()=="")

                    {

                        MessageBox.Show("对不起,您没有选择任务!","优备提示");

                        return ;

                    }

                    if(txt_export_path.Text.Trim()=="")

                    {

                        MessageBox.Show("对不起,您没有选择导出路径!","优备提示");

                        return ;

                    }

                    string toaddress=txt_export_path.Text.Trim();

                    // Removes one trailing backslash, so D:\out\ becomes D:\out, and the "\\" +
                    // task + ".sytemex" join later gives a single separator.
                    if(toaddress.Substring(toaddress.Length-1,1)=="\\")

                    {

                        toaddress=toaddress.Substring(0,toaddress.Length-1);

                    }

                    //通过名称求出ip与端口

                    DbHelper cc=new DbHelper();

                    // Fills the shared remoteip and remoteport fields for this task before any
                    // send call.
                    cc.get_serverip_port(workname1,out remoteip,out remoteport);

                    //是否保留原文件

                    string keep_backup="2";

                    // The keep flag is sent as text inside every copy request.
                    if(checkBox1.Checked)

                    {

                        keep_backup="1";

                    }

                   

                    File_Backup_Client_Class bc=new File_Backup_Client_Class();

                    String m_date,m_date1;

                    // Start and end times are built the same way as for cleaning, from the export
                    // pickers and combos.
                    m_date=export_date.Value.ToShortDateString()+" "+combox_Hours_export.Text.Trim()+":"+combox_Minutes_export.Text.Trim()+":"+combox_Seconds_export.Text.Trim();

                    m_date1=export_date1.Value.ToShortDateString()+" "+combox_Hours_export1.Text.Trim()+":"+combox_Minutes_export1.Text.Trim()+":"+combox_Seconds_export1.Text.Trim();

                  

                    local lc=new local();

                    //备份路径

                    string remotepath=lc.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+SqlText(workname1)+"'","remote_tmp");

                    //查询文件

                    System.Collections.ArrayList ids=lc.GetFieldValueList("select id from filetable_"+workname1+" where m_date>='"+m_date+"' and  m_date<='"+m_date1+"' order by id desc","id");

                    

                    // The earlier list file is deleted first, because AppendText would otherwise
                    // add this run's ids after the last run's; a missing file or a delete error is
                    // ignored.
                    try{

                    System.IO.File.Delete(Application.StartupPath+"\\"+workname1+".sytemex");

                    }

                    catch

                    {

                    }

                    // Opens a new list file in the application folder, one id per line, which
                    // import later reads back.
                    sw =System.IO.File.AppendText(Application.StartupPath+"\\"+workname1+".sytemex");

                   

                    jd1=new LogFilter();

                    jd1.Show();

                       

                    // Same progress scheme as cleaning: Maximum is the count plus one, and the bar
                    // steps once before the loop.
                    ProgressBar pb=(ProgressBar)(Application.OpenForms["jd"].Controls["progressBar1"]);

                    pb.Minimum=0;

                    pb.Maximum=ids.Count+1;

                    pb.Value=pb.Value+1;

                    

                    // Rows are processed from the highest id down; each one with a non-empty path
                    // gets a copy request, a database update and a line in the list.
                    for(int i=0;i<ids.Count;i++)

                    {

                        //查询文件信息

                        string sourefileinfo,fileinfo,oldfile;

                        //源文件路径

                        sourefileinfo=lc.GetFieldValue("select sourefileinfo from filetable_"+workname1+" where id='"+SqlText(ids[i].ToString())+"'","sourefileinfo");

                        fileinfo=lc.GetFieldValue("select fileinfo from filetable_"+workname1+" where id='"+SqlText(ids[i].ToString())+"'","fileinfo");

                        oldfile=lc.GetFieldValue("select oldfile from filetable_"+workname1+" where id='"+SqlText(ids[i].ToString())+"'","oldfile");

                        string fileordir=lc.GetFieldValue("select FileorDir from filetable_"+workname1+" where id='"+SqlText(ids[i].ToString())+"'","FileorDir");

                        //转移到的目录始终放在oldfile里

                        //oldfile存放所有文件目录

                        if(oldfile.Trim()!="")

                        {

                            // The request has the form [file_copy_info] source under remote_tmp
                            // [dest_path] same path under the export folder [keep_backup] 1 or 2.
                            // A reply of "no" throws, which stops the remaining ids; rows handled
                            // before that already have f_enable set to '1'.
                            if(bc.send_del_file_info(remoteip,remoteport,"[file_copy_info]"+remotepath+oldfile+"[dest_path]"+toaddress+oldfile+"[keep_backup]"+keep_backup)=="no") throw new Exception("无法连接备机服务器!");

                            // The row is marked exported only after the copy reply, and its id is
                            // written afterwards, so the list holds only ids whose copy was
                            // accepted.
                            lc.ENQ("update filetable_"+workname1+" set f_enable='1' where id='"+SqlText(ids[i].ToString())+"'");

                            //往文件中追加内容

                            sw.WriteLine(ids[i].ToString());

                        }

                        //备份文件

                        else if(sourefileinfo.Trim()!="")

                        {

                            //需要转移的文件与导出目录

                            if(bc.send_del_file_info(remoteip,remoteport,"[file_copy_info]"+remotepath+sourefileinfo+"[dest_path]"+toaddress+sourefileinfo+"[keep_backup]"+keep_backup)=="no") throw new Exception("无法连接备机服务器!");

                            // Same copy request for the source path, used when oldfile is empty.
                            lc.ENQ("update filetable_"+workname1+" set f_enable='1' where id='"+SqlText(ids[i].ToString())+"'");

                            //往文件中追加内容

                            sw.WriteLine(ids[i].ToString());

                        }

                        else if(fileinfo.Trim()!="")

                        {

                            // Same copy request for fileinfo, used only when the other two paths
                            // are empty; rows with no path are neither marked nor listed.
                            if(bc.send_del_file_info(remoteip,remoteport,"[file_copy_info]"+remotepath+fileinfo+"[dest_path]"+toaddress+fileinfo+"[keep_backup]"+keep_backup)=="no") throw new Exception("无法连接备机服务器!");

                            lc.ENQ("update filetable_"+workname1+" set f_enable='1' where id='"+SqlText(ids[i].ToString())+"'");

                            //往文件中追加内容

                            sw.WriteLine(ids[i].ToString());

                        }

                        

                        // The bar advances for every id, including ones that were skipped.
                        pb.Value=pb.Value+1;

                        

                    }

                    // The progress window closes before the list is sent, so the send step shows
                    // no progress.
                    jd1.Close();

                    

                    // The writer is flushed and closed before sending, so the file on disk holds
                    // every id.
                    sw.Flush();

                    sw.Close();

                    //发送数据库文件

                    File_Sync_Client_Class sfc=new File_Sync_Client_Class();

                    // Sends the local list file to the remote server, to be stored as <export
                    // folder>\<task>.sytemex next to the copied files, where import expects to
                    // find it.
                    sfc.send_file_info1(Application.StartupPath+"\\"+workname1+".sytemex",remoteip,remoteport,"[file_sync_oper]noset",toaddress+"\\"+workname1+".sytemex");

                    // The success log and message come only after the list has been sent.
                    DbHelper.add_log("文件备份","导出数据"+workname1.Trim());

                    MessageBox.Show("数据导出完成!","优备提示");

                }

                

                

            }

            catch(Exception err){

                // The writer is closed so the file is released; the progress window is closed only
                // if it is still open; then the error is shown with its message.
                DbHelper.write_log(err.Message.ToString());

                if(sw!=null) sw.Close();

                if(jd1!=null && !jd1.IsDisposed) jd1.Close();

                MessageBox.Show("数据导出失败!"+err.Message,"优备提示");

            }

        }

        /// <summary>
        /// Reverses an export: fetches &lt;task&gt;.sytemex from the chosen folder, then copies
        /// each listed id's file back under remote_tmp and clears its f_enable.
        /// </summary>
        void but_import_Click(object sender, System.EventArgs e)

        {

            // Declared outside the try, so the catch block can release the list file.
            System.IO.StreamReader objReader=null;

            try

            {

                // The prompt suggests checking free space before the files are copied back.
                DialogResult result=MessageBox.Show("确定要进行数据导入吗?建议先检查空间情况!","优备提示",MessageBoxButtons.OKCancel);

                if(result==DialogResult.OK)

                {

                    string workname1=combox_work_import.Text.Trim();

                    if(workname1.Trim()=="")

                    {

                        MessageBox.Show("对不起,您没有选择任务!","优备提示");

                        return ;

                    }

                    if(txt_import.Text.Trim()=="")

                    {

                        MessageBox.Show("对不起,您没有选择导出路径!","优备提示");

                        return ;

                    }

                    string importpath=txt_import.Text.Trim();

                    // Drops one trailing backslash, so the list path becomes
                    // <folder>\<task>.sytemex and each stored path is appended straight after the
                    // folder.
                    if(importpath.Substring(importpath.Length-1,1)=="\\")

                    {

                        importpath=importpath.Substring(0,importpath.Length-1);

                    }

                    //通过名称求出ip与端口

                    DbHelper cc=new DbHelper();

                    // Fills the shared remote address and port for the task before the restore and
                    // copy requests.
                    cc.get_serverip_port(workname1,out remoteip,out remoteport);

                    File_Backup_Client_Class bb=new File_Backup_Client_Class();

                    File_Backup_Restore_Class bc=new File_Backup_Restore_Class();

                    local lc=new local();

                    

                    //删除临时数据库

                    try{

                    // The local copy is deleted first, so a restore that writes nothing makes
                    // OpenText fail rather than read ids from an earlier run; delete errors are
                    // ignored.
                    System.IO.File.Delete(Application.StartupPath+"\\"+workname1+".sytemex");

                    }

                    catch

                    {

                    }

                    // Asks the remote side to send <import folder>\<task>.sytemex into the
                    // application folder under the same name.
                    bc.restorefile("[file_backup][file_backup_restore]"+importpath.Trim()+"\\"+workname1+".sytemex",Application.StartupPath+"\\"+workname1+".sytemex",remoteip,remoteport);

                    

                    // Opens the fetched list; if the file does not exist, OpenText throws and the
                    // catch block only logs it.
                    objReader = System.IO.File.OpenText(Application.StartupPath+"\\"+workname1+".sytemex");

                    //目标路径

                    string remotepath=lc.GetFieldValue("select remote_tmp from sql_backup_sync_t where workname='"+SqlText(workname1)+"'","remote_tmp");

                    

                    //进行导入操作

                    label4.Text="正在导入...";

                    // The four path strings are reused for each line read.
                    string sLine,sourefileinfo,fileinfo,oldfile;

                    

                    // Each line is one id, in the order export wrote it, highest first; the loop
                    // ends when ReadLine returns null at the end of the file.
                    while(true)

                    {

                        sLine=objReader.ReadLine();

                        if(sLine==null)

                        {

                            break;

                        }

                        //查询文件信息

                        

                        //源文件

                        sourefileinfo=lc.GetFieldValue("select sourefileinfo from filetable_"+workname1+" where id='"+SqlText(sLine.Trim())+"'","sourefileinfo");

                        // The ids are trimmed before the lookups, so stray spaces or a trailing
                        // carriage return do not break the match.
                        fileinfo=lc.GetFieldValue("select fileinfo from filetable_"+workname1+" where id='"+SqlText(sLine.Trim())+"'","fileinfo");

                        oldfile=lc.GetFieldValue("select oldfile from filetable_"+workname1+" where id='"+SqlText(sLine.Trim())+"'","oldfile");

                        string fileordir=lc.GetFieldValue("select FileorDir from filetable_"+workname1+" where id='"+SqlText(sLine.Trim())+"'","FileorDir");

                        //oldfile存放所有文件目录

                        if(oldfile.Trim()!="")

                        {

                            // The copy runs the other way from export: from the import folder plus
                            // the stored path to remote_tmp plus the same path, with no keep flag;
                            // the reply is not checked.
                            bb.send_del_file_info(remoteip,remoteport,"[file_copy_info_import]"+importpath.Trim()+oldfile+"[dest_path]"+remotepath+oldfile);

                            // Sets f_enable back to an empty value, undoing the '1' that export
                            // set.
                            lc.ENQ("update filetable_"+workname1+" set f_enable='' where id='"+SqlText(sLine.Trim())+"'");

                        }

                        //备份文件

                        else if(sourefileinfo.Trim()!="")

                        {

                            // Restores the source path when oldfile is empty.
                            bb.send_del_file_info(remoteip,remoteport,"[file_copy_info_import]"+importpath.Trim()+sourefileinfo+"[dest_path]"+remotepath+sourefileinfo);

                            lc.ENQ("update filetable_"+workname1+" set f_enable='' where id='"+SqlText(sLine.Trim())+"'");

                        }

                        else if(fileinfo.Trim()!="")

                        {

                            bb.send_del_file_info(remoteip,remoteport,"[file_copy_info_import]"+importpath.Trim()+fileinfo+"[dest_path]"+remotepath+fileinfo);

                            // Clears the flag after the fileinfo copy, the last choice when the
                            // other two paths are empty.
                            lc.ENQ("update filetable_"+workname1+" set f_enable='' where id='"+SqlText(sLine.Trim())+"'");

                        }

                    }

                 

                    // The reader is closed before the status text is reset, the action is logged
                    // and success is reported.
                    objReader.Close();

                    label4.Text="";

                    DbHelper.add_log("文件备份","导入数据"+workname1.Trim());

                    MessageBox.Show("数据导入完成!","优备提示");

                    

                 }

            }

            catch(Exception err)

            {

                // On failure the error is logged and the reader closed; no message box is shown
                // here.
                DbHelper.write_log(err.Message.ToString());

                if(objReader!=null) objReader.Close();

            }

        }

    }

}
