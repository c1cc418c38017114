/*
 * Lists the Oracle sync tasks stored in sql_backup_sync_t in a checkbox grid and shows the clicked
 * task's properties in an eleven-row label/value grid below it. Toolbar links create, edit, start,
 * close and delete the checked tasks. Start runs Oracle_Work__Class.sync_work on a new thread and
 * records that thread in Work_List_Form.running, which is_running consults. Close appends the task
 * name to Oracle_Work__Class.work_brak_str and runs thread_close on another thread. Create and
 * edit reset statics shared with Oracle_Work_Source_Form and Oracle_Work_Remote_Form before
 * opening the source form, and edit passes the task through DbHelper.edit_work_name. The list is
 * rebuilt at load and whenever DbHelper.work_list_changed fires.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.ServiceProcess;


using System.IO;
using System.Threading;
using System.Security.Cryptography;





namespace sytemex
{
	/// <summary>
	/// The form has no border or title bar of its own, and its Resize handler widens or narrows
	/// grid columns as its width changes.
	/// </summary>
	public class Oracle_Work_Form : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The task list. Cell 0 holds the check state, and cell 1 holds the task name that every
		/// handler uses as the task's key.
		/// </summary>
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.PictureBox pic_new_work;
		private System.Windows.Forms.LinkLabel link_del;
		private System.Windows.Forms.LinkLabel link_create;
		private System.Windows.Forms.PictureBox pic_edit_work;
		private System.Windows.Forms.LinkLabel link_close;
		private System.Windows.Forms.PictureBox pic_start_work;
		private System.Windows.Forms.LinkLabel link_start;
		private System.Windows.Forms.PictureBox pic_close_work;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.PictureBox pic_del_work;
		/// <summary>
		/// The property grid has its headers hidden. Column 0 holds the fixed labels and column 1
		/// the values of the last clicked task.
		/// </summary>
		private System.Windows.Forms.DataGridView dataGridView2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// The handlers address these columns by index 0 to 5, not by field name, and the header
		/// texts set below differ from the field names.
		/// </summary>
		private System.Windows.Forms.DataGridViewCheckBoxColumn Column1;
		private System.Windows.Forms.DataGridViewTextBoxColumn 序号;
		private System.Windows.Forms.DataGridViewTextBoxColumn 协议;
		private System.Windows.Forms.DataGridViewTextBoxColumn 物资编码;
		private System.Windows.Forms.DataGridViewTextBoxColumn 物资说明;
		private System.Windows.Forms.DataGridViewTextBoxColumn 规格型号;
		/// <summary>
		/// Width in pixels beyond the designed 680, already spread over the grid columns. Each
		/// resize only adds the change since the previous one.
		/// </summary>
		private int current_frm_Width = 0;



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Oracle_Work_Form));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pic_new_work = new System.Windows.Forms.PictureBox();
			this.link_del = new System.Windows.Forms.LinkLabel();
			this.link_create = new System.Windows.Forms.LinkLabel();
			this.pic_edit_work = new System.Windows.Forms.PictureBox();
			this.link_close = new System.Windows.Forms.LinkLabel();
			this.pic_start_work = new System.Windows.Forms.PictureBox();
			this.link_start = new System.Windows.Forms.LinkLabel();
			this.pic_close_work = new System.Windows.Forms.PictureBox();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.pic_del_work = new System.Windows.Forms.PictureBox();
			this.dataGridView2 = new System.Windows.Forms.DataGridView();
			this.label4 = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Column1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.序号 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.协议 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.物资编码 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.物资说明 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.规格型号 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_new_work)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_edit_work)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_start_work)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_close_work)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_del_work)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(35)), ((System.Byte)(140)), ((System.Byte)(213)));
			dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridView1.ColumnHeadersHeight = 24;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
																								  this.Column1,
																								  this.序号,
																								  this.协议,
																								  this.物资编码,
																								  this.物资说明,
																								  this.规格型号});
			this.dataGridView1.Location = new System.Drawing.Point(4, 66);
			this.dataGridView1.Name = "dataGridView1";
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView1.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridView1.RowHeadersVisible = false;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(246)), ((System.Byte)(252)), ((System.Byte)(255)));
			this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.dataGridView1.RowTemplate.Height = 23;
			this.dataGridView1.Size = new System.Drawing.Size(672, 139);
			this.dataGridView1.TabIndex = 81;
			this.dataGridView1.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.DataPropertyName = "workname";
			this.dataGridViewTextBoxColumn1.HeaderText = "任务名称";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			this.dataGridViewTextBoxColumn1.Width = 120;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.DataPropertyName = "filename";
			this.dataGridViewTextBoxColumn2.HeaderText = "备份文件";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			this.dataGridViewTextBoxColumn2.Width = 550;
			// 
			// pic_new_work
			// 
			this.pic_new_work.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pic_new_work.Image = ((System.Drawing.Image)(resources.GetObject("pic_new_work.Image")));
			this.pic_new_work.Location = new System.Drawing.Point(21, 24);
			this.pic_new_work.Name = "pic_new_work";
			this.pic_new_work.Size = new System.Drawing.Size(24, 24);
			this.pic_new_work.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic_new_work.TabIndex = 72;
			this.pic_new_work.TabStop = false;
			// 
			// link_del
			// 
			this.link_del.AutoSize = true;
			this.link_del.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.link_del.LinkColor = System.Drawing.Color.Black;
			this.link_del.Location = new System.Drawing.Point(281, 51);
			this.link_del.Name = "link_del";
			this.link_del.Size = new System.Drawing.Size(53, 12);
			this.link_del.TabIndex = 80;
			this.link_del.TabStop = true;
			this.link_del.Text = "删除任务";
			this.link_del.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_del_LinkClicked);
			// 
			// link_create
			// 
			this.link_create.AutoSize = true;
			this.link_create.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.link_create.LinkColor = System.Drawing.Color.Black;
			this.link_create.Location = new System.Drawing.Point(8, 50);
			this.link_create.Name = "link_create";
			this.link_create.Size = new System.Drawing.Size(53, 12);
			this.link_create.TabIndex = 71;
			this.link_create.TabStop = true;
			this.link_create.Text = "新建任务";
			this.link_create.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_create_LinkClicked);
			// 
			// pic_edit_work
			// 
			this.pic_edit_work.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pic_edit_work.Image = ((System.Drawing.Image)(resources.GetObject("pic_edit_work.Image")));
			this.pic_edit_work.Location = new System.Drawing.Point(85, 25);
			this.pic_edit_work.Name = "pic_edit_work";
			this.pic_edit_work.Size = new System.Drawing.Size(24, 24);
			this.pic_edit_work.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic_edit_work.TabIndex = 73;
			this.pic_edit_work.TabStop = false;
			// 
			// link_close
			// 
			this.link_close.AutoSize = true;
			this.link_close.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.link_close.LinkColor = System.Drawing.Color.Black;
			this.link_close.Location = new System.Drawing.Point(208, 51);
			this.link_close.Name = "link_close";
			this.link_close.Size = new System.Drawing.Size(53, 12);
			this.link_close.TabIndex = 79;
			this.link_close.TabStop = true;
			this.link_close.Text = "关闭任务";
			this.link_close.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_close_LinkClicked);
			// 
			// pic_start_work
			// 
			this.pic_start_work.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pic_start_work.Image = ((System.Drawing.Image)(resources.GetObject("pic_start_work.Image")));
			this.pic_start_work.Location = new System.Drawing.Point(151, 25);
			this.pic_start_work.Name = "pic_start_work";
			this.pic_start_work.Size = new System.Drawing.Size(24, 24);
			this.pic_start_work.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic_start_work.TabIndex = 74;
			this.pic_start_work.TabStop = false;
			// 
			// link_start
			// 
			this.link_start.AutoSize = true;
			this.link_start.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.link_start.LinkColor = System.Drawing.Color.Black;
			this.link_start.Location = new System.Drawing.Point(140, 51);
			this.link_start.Name = "link_start";
			this.link_start.Size = new System.Drawing.Size(53, 12);
			this.link_start.TabIndex = 78;
			this.link_start.TabStop = true;
			this.link_start.Text = "启动任务";
			this.link_start.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_start_LinkClicked);
			// 
			// pic_close_work
			// 
			this.pic_close_work.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pic_close_work.Image = ((System.Drawing.Image)(resources.GetObject("pic_close_work.Image")));
			this.pic_close_work.Location = new System.Drawing.Point(219, 26);
			this.pic_close_work.Name = "pic_close_work";
			this.pic_close_work.Size = new System.Drawing.Size(24, 24);
			this.pic_close_work.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic_close_work.TabIndex = 75;
			this.pic_close_work.TabStop = false;
			// 
			// linkLabel2
			// 
			this.linkLabel2.AutoSize = true;
			this.linkLabel2.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.linkLabel2.LinkColor = System.Drawing.Color.Black;
			this.linkLabel2.Location = new System.Drawing.Point(72, 51);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(53, 12);
			this.linkLabel2.TabIndex = 77;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "编辑任务";
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// pic_del_work
			// 
			this.pic_del_work.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pic_del_work.Image = ((System.Drawing.Image)(resources.GetObject("pic_del_work.Image")));
			this.pic_del_work.Location = new System.Drawing.Point(294, 26);
			this.pic_del_work.Name = "pic_del_work";
			this.pic_del_work.Size = new System.Drawing.Size(24, 24);
			this.pic_del_work.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic_del_work.TabIndex = 76;
			this.pic_del_work.TabStop = false;
			// 
			// dataGridView2
			// 
			this.dataGridView2.AllowUserToAddRows = false;
			this.dataGridView2.BackgroundColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.dataGridView2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(35)), ((System.Byte)(140)), ((System.Byte)(213)));
			dataGridViewCellStyle4.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			dataGridViewCellStyle4.ForeColor = System.Drawing.Color.White;
			dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.dataGridView2.ColumnHeadersHeight = 24;
			this.dataGridView2.ColumnHeadersVisible = false;
			this.dataGridView2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
																								  this.dataGridViewTextBoxColumn1,
																								  this.dataGridViewTextBoxColumn2});
			this.dataGridView2.Location = new System.Drawing.Point(5, 228);
			this.dataGridView2.Name = "dataGridView2";
			dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle5.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle5.SelectionForeColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView2.RowHeadersDefaultCellStyle = dataGridViewCellStyle5;
			this.dataGridView2.RowHeadersVisible = false;
			dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			dataGridViewCellStyle6.SelectionBackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			dataGridViewCellStyle6.SelectionForeColor = System.Drawing.Color.Black;
			this.dataGridView2.RowsDefaultCellStyle = dataGridViewCellStyle6;
			this.dataGridView2.RowTemplate.Height = 23;
			this.dataGridView2.Size = new System.Drawing.Size(671, 312);
			this.dataGridView2.TabIndex = 70;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.SystemColors.Control;
			this.label4.Location = new System.Drawing.Point(10, 212);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(29, 12);
			this.label4.TabIndex = 69;
			this.label4.Text = "属性";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(4, 207);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(673, 21);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox2.TabIndex = 68;
			this.pictureBox2.TabStop = false;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(212)), ((System.Byte)(208)), ((System.Byte)(199)));
			this.label3.Location = new System.Drawing.Point(10, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 12);
			this.label3.TabIndex = 67;
			this.label3.Text = "任务管理";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(5, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(672, 21);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 66;
			this.pictureBox1.TabStop = false;
			// 
			// Column1
			// 
			this.Column1.DataPropertyName = "aaa";
			this.Column1.HeaderText = "选择";
			this.Column1.Name = "Column1";
			this.Column1.Width = 39;
			// 
			// 序号
			// 
			this.序号.DataPropertyName = "workname";
			dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			this.序号.DefaultCellStyle = dataGridViewCellStyle7;
			this.序号.HeaderText = "任务名称";
			this.序号.Name = "序号";
			this.序号.ReadOnly = true;
			// 
			// 协议
			// 
			this.协议.DataPropertyName = "backup_dbs";
			this.协议.HeaderText = "源数据库";
			this.协议.Name = "协议";
			this.协议.ReadOnly = true;
			this.协议.Width = 150;
			// 
			// 物资编码
			// 
			this.物资编码.DataPropertyName = "work_type";
			this.物资编码.HeaderText = "任务类型";
			this.物资编码.Name = "物资编码";
			this.物资编码.ReadOnly = true;
			this.物资编码.Width = 110;
			// 
			// 物资说明
			// 
			this.物资说明.DataPropertyName = "物资说明";
			this.物资说明.HeaderText = "状态";
			this.物资说明.Name = "物资说明";
			this.物资说明.ReadOnly = true;
			this.物资说明.Width = 120;
			// 
			// 规格型号
			// 
			this.规格型号.DataPropertyName = "work_start";
			this.规格型号.HeaderText = "开始执行时间";
			this.规格型号.Name = "规格型号";
			this.规格型号.ReadOnly = true;
			this.规格型号.Width = 150;
			// 
			// Oracle_Work_Form
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(235)), ((System.Byte)(231)));
			this.ClientSize = new System.Drawing.Size(680, 541);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.pic_new_work);
			this.Controls.Add(this.link_del);
			this.Controls.Add(this.link_create);
			this.Controls.Add(this.pic_edit_work);
			this.Controls.Add(this.link_close);
			this.Controls.Add(this.pic_start_work);
			this.Controls.Add(this.link_start);
			this.Controls.Add(this.pic_close_work);
			this.Controls.Add(this.linkLabel2);
			this.Controls.Add(this.pic_del_work);
			this.Controls.Add(this.dataGridView2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Oracle_Work_Form";
			this.Text = "Oracle_Work_Form";
			this.Resize += new System.EventHandler(this.Oracle_Work_Form_Resize);
			this.Load += new System.EventHandler(this.Oracle_Work_Form_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_new_work)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_edit_work)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_start_work)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_close_work)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pic_del_work)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public Oracle_Work_Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The list reloads whenever a task is saved or deleted (DbHelper.load_all_work_list).
			EventHandler reload = delegate { if (this.IsHandleCreated) this.BeginInvoke(new MethodInvoker(load_work_list)); };
			// The handler is kept in a local so the same delegate can be removed at close.
			// BeginInvoke queues the reload on the form's UI thread whichever thread raises the
			// event, and the IsHandleCreated check avoids BeginInvoke before a window exists,
			// which throws.
			DbHelper.work_list_changed += reload;
			// The event is static, so without this removal it would keep a reference to the closed
			// form and keep queuing reloads on it.
			this.FormClosed += delegate { DbHelper.work_list_changed -= reload; };
		}



		//清空文件备份
		private void clear_filebackup()
		{
			// These statics are shared with the source and remote forms. They are reset so a new
			// or edited task does not inherit values from the previous one.
			Oracle_Work_Source_Form.ctl1_file="";
			Oracle_Work_Source_Form.db_name="";
			Oracle_Work_Source_Form.db_psw="";
			Oracle_Work_Source_Form.check_db_list.Clear();


			Oracle_Work_Remote_Form.backup_type="";
			Oracle_Work_Remote_Form.remote_ip="";


			DbHelper.edit_work_name="";

		}

		//任务是否运行中
		private static bool is_running(object workname)
		{
			// A task runs while the job thread started for it is alive, as in the other task lists.
			return Work_List_Form.is_running(workname.ToString().Trim());
		}

		//SQL字符串转义
		private static string sql_text(string value)
		{
			// Doubles single quotes for use inside a '...' literal, for example a'b becomes a''b.
			// Null gives an empty string.
			return value==null?"":value.Replace("'","''");
		}

		//SQL标识符引用
		private static string sql_name(string value)
		{
			// Brackets an identifier and doubles any "]", for example a]b becomes [a]]b].
			return "["+(value==null?"":value.Replace("]","]]"))+"]";
		}


		private void Oracle_Work_Form_Load(object sender, System.EventArgs e)
		{
			// Anchors are set at load: grid2 stretches both ways, and the top grid and banners
			// stretch only horizontally.
			this.dataGridView2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right;
			this.dataGridView1.Anchor = this.pictureBox1.Anchor = this.pictureBox2.Anchor = (AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right);
			// The task list reads and writes only dataGridView1, so it does not depend on the
			// property rows added below.
			load_work_list();

			//加载任务属性
			string[] sign1={"任务名称","主服务器IP","源数据库","备用服务器IP","目标数据库","任务创建者","任务创建时间","传输方式","传输状态","传输类型","输周期"};
			// Exactly 11 property rows, one per label. The cell-click handler writes rows 0 to 10
			// and depends on them existing.
			for(int i=0;i<11;i++)
			{
				// The grid is empty at load, so the index of the row just added equals i.
				this.dataGridView2.Rows.Add();
				this.dataGridView2.Rows[i].Cells[0].Value=sign1[i].ToString();
			}
		}

		/// <summary>Fills the task list with the Oracle tasks.</summary>
		private void load_work_list()
		{
			local oper = new local();
			DataGridView d = this.dataGridView1;
			// Clearing first keeps Rows[i] aligned with ids[i], because every id adds exactly one
			// row.
			d.Rows.Clear();
			// Only tasks whose work_type starts with "Oracle" are listed. Each field is read with
			// its own query by id.
			ArrayList ids=oper.GetFieldValueList("select id from sql_backup_sync_t where work_type like 'Oracle%'","id");
			// With four lookups per id, n tasks cost 1+4n queries, so 10 tasks make 41 round
			// trips.
			for(int i=0;i<ids.Count;i++)
			{
				// The name is kept untrimmed. is_running and the logs trim it, but the lookups by
				// workname in the click and delete handlers use the cell text as it is.
				string workname=oper.GetFieldValue("select workname from sql_backup_sync_t where id='"+sql_text(ids[i].ToString().Trim())+"'","workname");
				// For a value "abcdeDB1[***][参数]x", IndexOf finds the marker at 13, so
				// Substring(5, 8) leaves "DB1[***]", which is shown as "DB1".
				string db_name=oper.GetFieldValue("select backup_dbs from sql_backup_sync_t where id='"+sql_text(ids[i].ToString().Trim())+"'","backup_dbs").Trim();
				// backup_dbs must start with five characters to skip and contain the "[参数]"
				// marker. If the marker is missing, IndexOf gives -1 and the length becomes -6, so
				// Substring throws and the load stops with the grid only partly filled.
				db_name=db_name.Substring(5,(db_name.IndexOf("[参数]")-5));

				string work_start=oper.GetFieldValue("select work_start from sql_backup_sync_t where id='"+sql_text(ids[i].ToString().Trim())+"'","work_start");

				string work_type=oper.GetFieldValue("select work_type from sql_backup_sync_t where id='"+sql_text(ids[i].ToString().Trim())+"'","work_type");

				if(d!=null)
				{
					d.Rows.Add();
					d.Rows[i].Cells[0].Value="false";
					d.Rows[i].Cells[1].Value=workname;
					// The "[***]" separators are removed for display, so a value like
					// "db1[***]db2[***]" is shown as "db1db2".
					d.Rows[i].Cells[2].Value=db_name.Replace("[***]","");
					d.Rows[i].Cells[3].Value=work_type;
					// The job writes its status here while it runs. The start, close, edit and
					// delete handlers go by the job's thread, not by this cell.
					d.Rows[i].Cells[4].Value="无";
					d.Rows[i].Cells[5].Value=work_start;
				}
			}



		}



		private void Oracle_Work_Form_Resize(object sender, System.EventArgs e)
		{
			// Six matches the number of columns in dataGridView1.
			int column=6;
			int scale=this.Width-current_frm_Width;
			int _scale=scale/column;
			// This is the width change since the last resize, because current_frm_Width holds the
			// previous excess over 680.
			scale=this.Width-(680+current_frm_Width);
			_scale=scale/column;
			// A zero width leaves current_frm_Width as it was instead of setting it to -680.
			if(this.Width>0)
			{
				for(int j=0;j<column;j++)
				{
					// When MinimumWidth clamps a shrink, the part not taken off is not recorded,
					// so a later grow by the same amount leaves the column wider than it was
					// before.
					this.dataGridView1.Columns[j].Width=Math.Max(this.dataGridView1.Columns[j].MinimumWidth,this.dataGridView1.Columns[j].Width+_scale);
				}


				column=1;
				// With a width going from 680 to 740, scale is 60: each of the six grid1 columns
				// gains 10 and grid2's value column gains 60. Integer division drops the
				// remainder, so a change of 65 still adds only 10 per column. A column never
				// shrinks below its minimum width.
				scale=this.Width-(680+current_frm_Width);
				_scale=scale/column;

				// Only the value column of the property grid takes the change. The label column
				// keeps its width.
				this.dataGridView2.Columns[1].Width=Math.Max(this.dataGridView2.Columns[1].MinimumWidth,this.dataGridView2.Columns[1].Width+_scale);
				// The next resize subtracts this value. It is negative when the form is narrower
				// than 680.
				current_frm_Width=this.Width-680;
			}

		}



		

		private void link_create_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			clear_filebackup();
			Oracle_Work_Source_Form new_work=new Oracle_Work_Source_Form();
			// Show is modeless, so several source forms can be open at once, and all of them share
			// the same static fields.
			new_work.Show();
		}

		/// <summary>
		/// Name and database come from the clicked row's cells. The other values are read by query
		/// each time a row is clicked.
		/// </summary>
		private void dataGridView1_CellMouseClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
		{
			// A negative RowIndex is the header row, which has no task behind it.
			if(e.RowIndex>=0)
			{
				local oper=new local();
				//名称
				string workname=this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString();
				this.dataGridView2.Rows[0].Cells[1].Value=workname;
				//主机IP
				string localip=oper.GetFieldValue("select serverip from ServerT where role='主机'","serverip");
				this.dataGridView2.Rows[1].Cells[1].Value=localip;
				//源数据库
				string localdb=this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
				this.dataGridView2.Rows[2].Cells[1].Value=localdb;
				//备用IP
				string remoteip=oper.GetFieldValue("select remoteip from sql_backup_sync_t where workname='"+sql_text(this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString())+"'","remoteip");
				this.dataGridView2.Rows[3].Cells[1].Value=remoteip;
				//目标数据库
				string remotedb=this.dataGridView1.Rows[e.RowIndex].Cells[2].Value.ToString();
				this.dataGridView2.Rows[4].Cells[1].Value=remotedb;
				//创建者
				string create_user=oper.GetFieldValue("select create_user from sql_backup_sync_t where workname='"+sql_text(this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString())+"'","create_user");
				this.dataGridView2.Rows[5].Cells[1].Value=create_user;
				//创建时间
				string create_time=oper.GetFieldValue("select create_time from sql_backup_sync_t where workname='"+sql_text(this.dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString())+"'","create_time");
				this.dataGridView2.Rows[6].Cells[1].Value=create_time;
				//传输方式
				string tramstype=oper.GetFieldValue("select port from ServerT where serverip='"+sql_text(remoteip)+"'","port");
				this.dataGridView2.Rows[7].Cells[1].Value=tramstype;
				//传输状态
				string remotestats="打开";
				this.dataGridView2.Rows[8].Cells[1].Value=remotestats;
				//传输类型
				string bakuptype=oper.GetFieldValue("select backup_type from sql_backup_sync_t where workname='"+sql_text(workname)+"'","backup_type");
				this.dataGridView2.Rows[9].Cells[1].Value=bakuptype;
				//周期
				string backuptime=oper.GetFieldValue("select backup_time from sql_backup_sync_t where workname='"+sql_text(workname)+"'","backup_time");
				this.dataGridView2.Rows[10].Cells[1].Value=backuptime;

				
			

			}

		}

		private void link_start_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			bool check=false;
			int total_count=0;
			int total_oksel=0;
			for(int i=0;i<this.dataGridView1.RowCount;i++)
			{
				// The check cell may hold the string "false" set at load or the bool from user
				// clicks. ToString().ToLower() treats both alike, but a null value would throw.
				if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
				{
					check=true;
					total_count=total_count+1;
					// total_oksel counts the selected tasks that are already running.
					if(is_running(this.dataGridView1.Rows[i].Cells[1].Value))
					{
						total_oksel=total_oksel+1;
					}
				}
			}

			// With no rows the counting loop above does nothing, so this check still sees a clean
			// state.
			if(this.dataGridView1.RowCount<1)
			{
				MessageBox.Show("对不起,没有任务!","优备提示");
				return;
			}
			if(!check)
			{
				MessageBox.Show("请选择要启动的任务!","优备提示");
				return;
			}

			// Every selected task already counts as running, so there is nothing to start.
			if(total_count==total_oksel)
			{
				MessageBox.Show("任务已启动!","优备提示");
				return;
			}


			DialogResult a=MessageBox.Show("确定要启动任务吗?","优备提示",MessageBoxButtons.OKCancel);
			if(a==DialogResult.OK)
			{
				try
				{
					local oper=new local();
					int srow=this.dataGridView1.RowCount;
					for(int i=srow-1;i>=0;i--)
					{
						if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
						{
							string workname=this.dataGridView1.Rows[i].Cells[1].Value.ToString();
							// The running state is checked again per row. With three tasks
							// selected and one running, only the other two get threads.
							if(!is_running(workname))
							{
								Oracle_Work__Class mm=new Oracle_Work__Class(workname);
								ThreadStart mms=new ThreadStart(mm.sync_work);
								Thread mmt=new Thread(mms);
								// Threads are foreground by default, so a running sync keeps the
								// process alive after the form closes.
								mmt.Start();
								// The key is the trimmed name, the same form is_running looks up.
								// Starting the same name again overwrites the stored thread.
								lock(Work_List_Form.running) Work_List_Form.running[workname.Trim()]=mmt;
								DbHelper.add_log("Oracle同步备份","启动任务"+workname.Trim());
							}

						}
					}
				}
				catch{}
			
			}
		}

		private void link_close_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			bool check=false;
			int total_count=0;
			int total_oksel=0;
			for(int i=0;i<this.dataGridView1.RowCount;i++)
			{
				if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
				{
					check=true;
					total_count=total_count+1;
					// Here total_oksel counts the selected tasks that are not running, the reverse
					// of the start handler.
					if(!is_running(this.dataGridView1.Rows[i].Cells[1].Value))
					{
						total_oksel=total_oksel+1;
					}
				}
			}

			if(this.dataGridView1.RowCount<1)
			{
				MessageBox.Show("对不起,没有任务!","优备提示");
				return;
			}
			if(!check)
			{
				MessageBox.Show("请选择要关闭的任务!","优备提示");
				return;
			}

			// Every selected task is already stopped, so the handler returns without a message.
			if(total_count==total_oksel)
			{
				return;
			}



			DialogResult a=MessageBox.Show("确定要关闭任务吗?","任务关闭",MessageBoxButtons.OKCancel);
			if(a==DialogResult.OK)
			{
				try
				{
					local oper=new local();
					int srow=this.dataGridView1.RowCount;
					for(int i=srow-1;i>=0;i--)
					{
						if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
						{
							
							string workname=this.dataGridView1.Rows[i].Cells[1].Value.ToString();
							// The name and its "[***]" separator are appended before the thread
							// starts, so the shared string already holds the name when
							// thread_close runs. Closing the same task twice appends it twice.
							lock(Oracle_Work__Class.work_brak_lock) Oracle_Work__Class.work_brak_str+=workname+"[***]";
							// No is_running check is made here, so every checked row gets a
							// thread_close thread. This handler removes nothing from
							// Work_List_Form.running.
							Oracle_Work__Class mm=new Oracle_Work__Class(workname);
							ThreadStart mms=new ThreadStart(mm.thread_close);
							Thread mmt=new Thread(mms);
							mmt.Start();
							DbHelper.add_log("Oracle同步备份","关闭任务"+workname.Trim());

						}
					}
				}
				catch{}
			}
		}

		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			bool check=false;
			int total_count=0;
			int total_oksel=0;
			for(int i=0;i<this.dataGridView1.RowCount;i++)
			{
				if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
				{
					check=true;
					total_count=total_count+1;
					if(is_running(this.dataGridView1.Rows[i].Cells[1].Value))
					{
						total_oksel=total_oksel+1;
					}
				}
			}

			if(this.dataGridView1.RowCount<1)
			{
				MessageBox.Show("对不起,没有任务!","优备提示");
				return;
			}
			if(!check)
			{
				MessageBox.Show("请选择要编辑的任务!","优备提示");
				return;
			}

			// Editing takes exactly one checked row, so after this check total_count is 1.
			if(total_count>1)
			{
				MessageBox.Show("对不起,只能选择一条任务进行编辑!","优备提示");
				return;
			}

			// With one row selected, equality means that row is running.
			if(total_count==total_oksel)
			{
				MessageBox.Show("任务运行中,无法编辑!","优备提示");
				return;
			}




			// Clearing comes first because clear_filebackup resets edit_work_name to "". Setting
			// the name before clearing would make the source form open in create mode.
			clear_filebackup();
			DbHelper.clear_edit_filework();
			local oper=new local();
			int srow=this.dataGridView1.RowCount;
			// The checks above allow exactly one selected, non-running row, so the return after
			// opening its form always ends the loop.
			for(int i=srow,m=0;m<i;m++)
			{
				if(this.dataGridView1.Rows[m].Cells[0].Value.ToString().ToLower()=="true")
				{
					string workname=this.dataGridView1.Rows[m].Cells[1].Value.ToString();
					string localdb=oper.GetFieldValue("select backup_dbs from sql_backup_sync_t where workname='"+sql_text(workname.Trim())+"'","backup_dbs").Trim();
					// The running state is checked again at the moment of opening, since a task
					// may have started after the checks above.
					if(!is_running(workname))
					{
						// This is set after the clearing calls above and before the form is
						// created, so the source form sees the name when it opens.
						DbHelper.edit_work_name=workname.Trim();
						Oracle_Work_Source_Form filework=new Oracle_Work_Source_Form();
						filework.Show();
						return;
					}
					else
					{
						MessageBox.Show("任务正在运行,无法编辑!","优备提示");
					}
				}
			}
		}

		private void link_del_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			bool check=false;
			int total_count=0;
			int total_oksel=0;
			for(int i=0;i<this.dataGridView1.RowCount;i++)
			{
				if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
				{
					check=true;
					total_count=total_count+1;
					// Counts the selected running tasks. The check below blocks only when all of
					// them are running.
					if(is_running(this.dataGridView1.Rows[i].Cells[1].Value))
					{
						total_oksel=total_oksel+1;
					}
				}
			}

			if(this.dataGridView1.RowCount<1)
			{
				MessageBox.Show("对不起,没有任务!","优备提示");
				return;
			}
			if(!check)
			{
				MessageBox.Show("请选择要删除的任务!","优备提示");
				return;
			}

			// A mix of running and stopped selections gets past this check. The loop then stops at
			// the first running row it meets from the end.
			if(total_count==total_oksel)
			{
				MessageBox.Show("任务运行中,无法删除!","优备提示");
				return;
			}


			DialogResult a=MessageBox.Show("确定要删除任务吗?","优备提示",MessageBoxButtons.OKCancel);
			if(a==DialogResult.OK)
			{
				try
				{
					local oper=new local();
					int srow=this.dataGridView1.RowCount;
					// Rows are walked from the end because RemoveAt(i) shifts every later row.
					// Walking forward would skip the row after each deleted one.
					for(int i=srow-1;i>=0;i--)
					{
						if(this.dataGridView1.Rows[i].Cells[0].Value.ToString().ToLower()=="true")
						{
							if(!is_running(this.dataGridView1.Rows[i].Cells[1].Value))
							{
								// The delete matches by name, so every row with that name is
								// removed. The backtable_ table and the redo_ folder are dropped
								// next, each in its own try, so a missing table or folder does not
								// stop the delete.
								oper.ENQ("delete from sql_backup_sync_t where workname='"+sql_text(this.dataGridView1.Rows[i].Cells[1].Value.ToString())+"'");
							
								//删除变迁表
								try{oper.ENQ("drop table "+sql_name("backtable_"+this.dataGridView1.Rows[i].Cells[1].Value.ToString()));}catch{}

								//删除变迁文件
								try{Directory.Delete(Application.StartupPath+"\\redo_"+this.dataGridView1.Rows[i].Cells[1].Value.ToString(),true);}catch{}
								DbHelper.add_log("数据库备份","删除任务"+this.dataGridView1.Rows[i].Cells[1].Value.ToString());
								// The grid row is removed directly rather than through a reload.
								// Index i stays valid because only later rows have been removed so
								// far.
								this.dataGridView1.Rows.RemoveAt(i);
							}
							else
							{
								MessageBox.Show("对不起,请关闭任务后再进行删除操作!");
								// The first running row stops the loop. Rows after it were already
								// handled, and rows before it are left untouched.
								break;
							}	
						}
					}
					// Reloads the shared work list so other parts of the program stop seeing the
					// deleted tasks.
					DbHelper.load_all_work_list();
				}
				catch(Exception ex)
				{
					// Rows deleted before the failure stay deleted, and load_all_work_list is
					// skipped on this path.
					MessageBox.Show(ex.Message,"优备提示");
				}
			}
			




		}
	}
}
