/*
 * Second page of an add-or-edit-server wizard: it reads the server IP and role from the still-open
 * ServerForm_Add page, tests the port through Tran_Client, and manages this server's FTP entries
 * in Port_Tran_Info. Finishing writes or updates the ServerT row, then reloads ServerForm's grid
 * and tree. A successful port test enables finishing and FTP editing. A successful FTP test
 * enables one Add. Every handler reaches into ServerForm_Add's groupBox1, so that form must stay
 * open; if it is closed, OpenForms returns null and the chained Controls access throws.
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
	public class ServerForm_FTPset:Form
	{
		private ArrayList [,]ftp_list_info=new ArrayList[200,4];
		private ArrayList [,]port_list_info=new ArrayList[200,2];
		
        public ServerForm_FTPset()
		{
			InitializeComponent();
        }
		
		/// <summary>
		/// Returns "" for null; otherwise doubles each single quote so the value fits inside a
		/// '...' SQL literal, e.g. O'Brien becomes O''Brien.
		/// </summary>
		private static string SqlText(string value)
		{
			return value==null?"":value.Replace("'","''");
		}
		
		/// <summary>
		/// Closes the earlier wizard page too, if it is still open, so cancelling ends the whole
		/// wizard.
		/// </summary>
		void But_CancelClick(object sender, EventArgs e)
		{
		    Form f = System.Windows.Forms.Application.OpenForms["ServerForm_Add"];
		    if (f!=null) f.Close();
		    this.Close();
		}
		/// <summary>
		/// Shows the existing ServerForm_Add instead of creating a new one, so the IP and role
		/// typed there are kept.
		/// </summary>
		void Button5Click(object sender, EventArgs e)
		{
		    //上一步			
		    Form f = System.Windows.Forms.Application.OpenForms["ServerForm_Add"];
            if (f!=null) f.Visible=true;
		    this.Close();
		   
		}
		/// <summary>
		/// Finishes the wizard. The first try block validates the input and writes ServerT, logging
		/// any exception. The second try block then reloads ServerForm, unless an early return
		/// below has already left the method.
		/// </summary>
		void But_okClick(object sender, EventArgs e)
		{   
			local mylocal;
			string maxid="";
	        TextBox txt_serverip,txt_role;
	        try{
	        mylocal =new local();
	        maxid=mylocal.GetFieldValue("select max(id) as mid from ServerT","mid");
			// Next id is max(id)+1: an empty table gives "" and so 1, and "7" gives 8; a
			// non-numeric value throws and is logged by the catch below.
			if (maxid.Trim()==""){maxid="1";}else{maxid=System.Convert.ToString(System .Convert .ToInt32(maxid.Trim()) +1);}
	       
	        txt_serverip =(TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
	        txt_role =(TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_role"];
	      
	        if (txt_serverip.Text.Trim()!="" && txt_role.Text.Trim()!="")
	        {
	        	
		        // This return leaves the whole method, so ServerForm is not reloaded when the port
		        // is blank.
		        if (txt_port_port.Text.Trim()=="")
				{
			       MessageBox.Show("对不起,请设置端口号!","优备提示");
			       return;
		        }
		       
		         
		        string backip=mylocal.GetFieldValue("select serverip from ServerT where serverip='"+SqlText(txt_serverip.Text.Trim())+"'","serverip");
	         	// Edit mode is checked before the duplicate test, so editing a server whose IP
	         	// already exists updates only its port instead of showing the "already added"
	         	// message.
	         	if (DbHelper.edit_serverip.Trim()!="")
	         	{
	         		mylocal.ENQ("update ServerT set port='"+SqlText(txt_port_port.Text.Trim())+"' where serverip='"+SqlText(txt_serverip.Text.Trim())+"'");
	          		this.Close();
	         		
	         	}
	         	else if (backip.Trim()=="")
	        	{
		          // A new row stores the computed id together with the IP, port and role from both
		          // wizard pages.
		          mylocal.ENQ("insert into ServerT(id,serverip,port,role)values('"+SqlText(maxid)+"','"+SqlText(txt_serverip.Text.Trim())+"','"+SqlText(txt_port_port.Text.Trim())+"','"+SqlText(txt_role.Text.Trim())+"')");
	      		  this.Close(); 
	         	 }	
	        	else
	        	{
	        		// After this message, control still falls through to the reload below.
	        		MessageBox.Show("对不起,此服务器已经添加,请在“上一步”中更换IP!","优备提示");
	        	}
	         
	           
	        }
	        else
	        {
	       	    MessageBox.Show("对不起,上一步中您未认真填写必要信息!","优备提示");
	        }
	          }catch (Exception exc){DbHelper.write_log(exc.Message.ToString());}
	        
			// Kept in its own try so a failure while saving does not stop ServerForm from
			// refreshing; it also runs after this.Close() above.
			try 
			{
              
			DataGridView v_dgv1 =(DataGridView)System.Windows.Forms.Application.OpenForms["ServerForm"].Controls["dataGridView1"];
			TreeView v_tv1 = (TreeView)System.Windows.Forms.Application.OpenForms["ServerForm"].Controls["treeView1"];
		   	 DbHelper k_cnn=new DbHelper();
		   	 k_cnn.Load_dg_tv1(v_dgv1,v_tv1);
			} catch (Exception exc2) {DbHelper.write_log(exc2.Message.ToString());}
		   	 
		}
		
		
		/// <summary>
		/// Adds one FTP entry for the current server IP. All four fields must be non-blank, and
		/// neither the folder nor the custom name may already exist for this IP.
		/// </summary>
		void But_Ftp_addClick(object sender, EventArgs e)
		{		
		    //***检查是否输入服务器IP
		    TextBox txt_serverip =(TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
			if (txt_serverip.Text.Trim()=="")
			{
		      MessageBox.Show("对不起,上一步中您未认真填写必要信息!","优备提示");
		      return;
			}
		   
		    if (txt_FTP_user_name.Text.Trim()!="" && txt_Ftp_username.Text.Trim()!="" && txt_Ftp_psw.Text.Trim()!="" && txt_Ftp_path.Text.Trim()!="")
			{
		    	local myl=new local();
			     string backuppath=myl.GetFieldValue("select path from Port_Tran_Info where tran_type='ftp' and path='"+SqlText(txt_Ftp_path.Text.Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","path");
			     string backupname=myl.GetFieldValue("select port_user_name from Port_Tran_Info where tran_type='ftp' and port_user_name='"+SqlText(txt_FTP_user_name.Text.Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","port_user_name");
			// A match on either the path or the custom name alone is enough to reject the entry.
			if (backuppath.Trim()=="" && backupname.Trim()=="")
			{
                myl.ENQ("insert into Port_Tran_Info(serverip,port_user_name,path,username,psw,tran_type)values('"+SqlText(txt_serverip.Text.Trim())+"','"+SqlText(txt_FTP_user_name.Text.Trim())+"'"+",'"+SqlText(txt_Ftp_path.Text.Trim())+"','"+SqlText(txt_Ftp_username.Text.Trim())+"','"+SqlText(txt_Ftp_psw.Text.Trim())+"','ftp')");  
		        this.list_FTP.Items.Add(txt_FTP_user_name.Text.Trim());
		        this.txt_FTP_user_name.Text="";
		        this.txt_Ftp_username.Text="";
		        this.txt_Ftp_psw.Text="";
		        this.txt_Ftp_path.Text="";
		        // Add is switched off again, so each further entry needs a new successful FTP test
		        // in Button2Click first.
		        this.but_Ftp_add.Enabled=false;
		       
			}else{
			      MessageBox.Show("对不起，FTP设置已被使用,请更换路径或自定义名称","优备提示");
			       }
			}else{
			     MessageBox.Show("对不起,请添写必要信息!","优备提示");
			       }
			    
		}
		
		/// <summary>
		/// Loads the selected entry back into the inputs with three separate lookups keyed on
		/// custom name plus server IP; nothing happens when no item is selected.
		/// </summary>
		void List_FTPDoubleClick(object sender, EventArgs e)
		{   
			if (this.list_FTP.SelectedIndex>=0)
			{
				TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
				local mylocal=new local() ;
				this.txt_FTP_user_name.Text=this.list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim();
				this.txt_Ftp_path.Text=mylocal.GetFieldValue("select path from Port_Tran_Info where tran_type='ftp' and port_user_name='"+SqlText(this.list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","path");
				this.txt_Ftp_username.Text=mylocal.GetFieldValue("select username from Port_Tran_Info where tran_type='ftp' and port_user_name='"+SqlText(this.list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","username");
				this.txt_Ftp_psw.Text=mylocal.GetFieldValue("select psw from Port_Tran_Info where tran_type='ftp' and port_user_name='"+SqlText(this.list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","psw");
			}
		}
		
		/// <summary>
		/// Deletes every ftp row with the selected name for this IP, then removes the list item and
		/// clears the inputs. Errors are shown in a message box rather than logged.
		/// </summary>
		void But_del_ftpClick(object sender, EventArgs e)
		{   
			try{
			local mylocal=new local() ;
			if (this.list_FTP.SelectedIndex>=0)
			{   TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
				mylocal.ENQ("delete from Port_Tran_Info where tran_type='ftp' and port_user_name='"+SqlText(this.list_FTP.Items[list_FTP.SelectedIndex].ToString().Trim())+"'"+" and serverip='"+SqlText(txt_serverip.Text.Trim())+"'");
			    this.list_FTP.Items.RemoveAt(this.list_FTP.SelectedIndex);
				this.txt_FTP_user_name.Text="";
		        this.txt_Ftp_username.Text="";
		        this.txt_Ftp_psw.Text="";
		        this.txt_Ftp_path.Text="";
			}
			else {MessageBox.Show("请选择您要删除的自定义FTP名称!","优备提示");}
			}catch(Exception exc){MessageBox.Show(exc.Message.ToString());}
		}
		
		/// <summary>
		/// Fills the port box from ServerT (blank for a server not yet saved) and rebuilds list_FTP
		/// from this IP's ftp entries.
		/// </summary>
		void ServerForm_FTPsetLoad(object sender, EventArgs e)
		{
			local mylocal=new local() ;
			TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];
			this.txt_port_port.Text=mylocal.GetFieldValue("select port from ServerT where  serverip='"+SqlText(txt_serverip.Text.Trim())+"'","port");
			
		 	 ArrayList myarray=mylocal.GetFieldValueList("select port_user_name from Port_Tran_Info where tran_type='ftp' and serverip='"+SqlText(txt_serverip.Text.Trim())+"'","port_user_name");
			 // Clearing first keeps a repeated load from listing names twice.
			 this.list_FTP.Items.Clear();
			for(int k=0;k<myarray.Count;k++)
			{   
					   this.list_FTP.Items.Add(myarray[k].ToString());
			}
		}
		
//开始连接测试
void Button1Click(object sender, EventArgs e)

        {   TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];         

		    // The port test needs the IP from the previous page.
		    if (txt_serverip.Text.Trim()=="") 
		    {
		       MessageBox.Show("对不起,上一步中请写服务器ip信息,否则无法测试!","优备提示");
		       return;}
        
           // The button is disabled for the duration of the Send_Test call and restored at the end
           // whatever the answer was.
           button1.Text="测试...";button1.Enabled=false;
           
           Tran_Client myclient=new Tran_Client();
		   string returnvalue=myclient.Send_Test(txt_serverip.Text.Trim(),txt_port_port.Text.Trim(),"[Send_test]");
		    // Only "ok" unlocks Finish and the FTP controls; a failed test leaves them in their
		    // previous state.
		    if (returnvalue=="ok")
		    {
		        MessageBox.Show("通信正常!","优备提示");
		        this.but_ok.Enabled=true;
		        // With the port answering, this server's FTP entries can be tested, added and deleted.
		        this.button2.Enabled=this.txt_FTP_user_name.Enabled=this.txt_Ftp_path.Enabled=this.txt_Ftp_psw.Enabled=this.txt_Ftp_username.Enabled=this.list_FTP.Enabled=this.but_del_ftp.Enabled=true;
		    }
		    // Any reply other than "ok" or "no" produces no message.
		    if (returnvalue=="no")
		    {    
		        MessageBox.Show("无法连接服务器!","优备提示");
		    }
		    button1.Text="测试";button1.Enabled=true;
        }
		
//开始ftp测试		
		void Button2Click(object sender, EventArgs e)
		{
			// The FTP test uploads a small check file to the entered folder and downloads it back,
			// using the login and password from the inputs.
			TextBox txt_serverip = (TextBox)System.Windows.Forms.Application.OpenForms["ServerForm_Add"].Controls["groupBox1"].Controls["txt_serverip"];         
            if (txt_serverip.Text.Trim()=="") 
		    {
		      MessageBox.Show("对不起,上一步中请写服务器ip信息,否则无法测试!","优备提示");
		      return;
		    }
			     FtpUpDown ftpUpDown = new FtpUpDown(txt_serverip.Text.Trim(), txt_Ftp_username.Text.Trim(), txt_Ftp_psw.Text.Trim());
				 // A write failure is ignored and the upload is still attempted.
				 try{ File.WriteAllText(Application.StartupPath+"\\check.txt", "0");}catch(Exception){}
				 ftpUpDown.Upload(Application.StartupPath+"\\check.txt",this.txt_Ftp_path.Text.Trim(),txt_serverip.Text.Trim());
				 // The local copy is removed before the download, so any check.txt in the startup
				 // folder afterwards came back from the server.
				 try{ File.Delete(Application.StartupPath+"\\check.txt");}catch{}
				string outvalue="";
			     ftpUpDown.Download(Application.StartupPath+"\\",this.txt_Ftp_path.Text.Trim()+"\\check.txt", out outvalue);
			 // Success depends only on the text Download reports, not on the file itself; on
			 // failure no message is shown and Add stays disabled.
			 if (outvalue.Trim()=="下载成功")
		     {
		        MessageBox.Show("FTP通信正常!","优备提示");
		        this.but_Ftp_add.Enabled=true;
		     }
		}
		

		void But_test_linkClick(object sender, EventArgs e)
		{
		}
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button but_ok;
		private System.Windows.Forms.Button but_Cancel;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button but_del_ftp;
		private System.Windows.Forms.Button but_Ftp_add;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txt_FTP_user_name;
		private System.Windows.Forms.TextBox txt_Ftp_path;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txt_Ftp_psw;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button5;
		/// <summary>
		/// The port typed here is used both by the connection test and by the ServerT insert and
		/// update.
		/// </summary>
		private System.Windows.Forms.TextBox txt_port_port;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox txt_Ftp_username;
		private System.Windows.Forms.ListBox list_FTP;
		

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only when set; InitializeComponent here never assigns it.
			if (disposing)
			{if (components != null){components.Dispose();}}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds a port tab and an FTP tab. Finish, the FTP test button, the FTP inputs, the list,
		/// Add and Delete all start disabled, so a successful port test must come first. Login and
		/// password start as "anonymous", and the password box masks input with '*'.
		/// </summary>
		private void InitializeComponent()
		{
			
			this.but_ok = new System.Windows.Forms.Button();
			this.but_Cancel = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.button1 = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.txt_port_port = new System.Windows.Forms.TextBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.button2 = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.txt_FTP_user_name = new System.Windows.Forms.TextBox();
			this.txt_Ftp_path = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.txt_Ftp_psw = new System.Windows.Forms.TextBox();
			this.but_del_ftp = new System.Windows.Forms.Button();
			this.but_Ftp_add = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.txt_Ftp_username = new System.Windows.Forms.TextBox();
			this.list_FTP = new System.Windows.Forms.ListBox();
			this.button5 = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// but_ok
			// 
			this.but_ok.Enabled = false;
			this.but_ok.Location = new System.Drawing.Point(325, 283);
			this.but_ok.Name = "but_ok";
			this.but_ok.Size = new System.Drawing.Size(82, 22);
			this.but_ok.TabIndex = 25;
			this.but_ok.Text = "完成";
			this.but_ok.UseVisualStyleBackColor = true;
			this.but_ok.Click += new System.EventHandler(this.But_okClick);
			// 
			// but_Cancel
			// 
			this.but_Cancel.Location = new System.Drawing.Point(413, 283);
			this.but_Cancel.Name = "but_Cancel";
			this.but_Cancel.Size = new System.Drawing.Size(82, 22);
			this.but_Cancel.TabIndex = 26;
			this.but_Cancel.Text = "关闭";
			this.but_Cancel.UseVisualStyleBackColor = true;
			this.but_Cancel.Click += new System.EventHandler(this.But_CancelClick);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(-1, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(496, 281);
			this.tabControl1.TabIndex = 29;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.button1);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.txt_port_port);
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(488, 256);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "端口通信";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(164, 23);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 22);
			this.button1.TabIndex = 8;
			this.button1.Text = "测试";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.Button1Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(18, 28);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(35, 12);
			this.label5.TabIndex = 2;
			this.label5.Text = "端口:";
			// 
			// txt_port_port
			// 
			this.txt_port_port.Location = new System.Drawing.Point(59, 23);
			this.txt_port_port.Name = "txt_port_port";
			this.txt_port_port.Size = new System.Drawing.Size(100, 21);
			this.txt_port_port.TabIndex = 1;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.button2);
			this.tabPage2.Controls.Add(this.label4);
			this.tabPage2.Controls.Add(this.txt_FTP_user_name);
			this.tabPage2.Controls.Add(this.txt_Ftp_path);
			this.tabPage2.Controls.Add(this.label10);
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.txt_Ftp_psw);
			this.tabPage2.Controls.Add(this.but_del_ftp);
			this.tabPage2.Controls.Add(this.but_Ftp_add);
			this.tabPage2.Controls.Add(this.label7);
			this.tabPage2.Controls.Add(this.label8);
			this.tabPage2.Controls.Add(this.txt_Ftp_username);
			this.tabPage2.Controls.Add(this.list_FTP);
			this.tabPage2.Location = new System.Drawing.Point(4, 21);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(488, 256);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "FTP通信";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.Enabled = false;
			this.button2.Location = new System.Drawing.Point(385, 8);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 22);
			this.button2.TabIndex = 20;
			this.button2.Text = "测试";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.Button2Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(9, 18);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(71, 12);
			this.label4.TabIndex = 19;
			this.label4.Text = "自定义名称:";
			// 
			// txt_FTP_user_name
			// 
			this.txt_FTP_user_name.Enabled = false;
			this.txt_FTP_user_name.Location = new System.Drawing.Point(81, 13);
			this.txt_FTP_user_name.Name = "txt_FTP_user_name";
			this.txt_FTP_user_name.Size = new System.Drawing.Size(100, 21);
			this.txt_FTP_user_name.TabIndex = 18;
			// 
			// txt_Ftp_path
			// 
			this.txt_Ftp_path.Enabled = false;
			this.txt_Ftp_path.Location = new System.Drawing.Point(81, 88);
			this.txt_Ftp_path.Name = "txt_Ftp_path";
			this.txt_Ftp_path.Size = new System.Drawing.Size(165, 21);
			this.txt_Ftp_path.TabIndex = 17;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(25, 93);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(47, 12);
			this.label10.TabIndex = 16;
			this.label10.Text = "文件夹:";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(31, 66);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(47, 12);
			this.label9.TabIndex = 13;
			this.label9.Text = "密  码:";
			// 
			// txt_Ftp_psw
			// 
			this.txt_Ftp_psw.Enabled = false;
			this.txt_Ftp_psw.Location = new System.Drawing.Point(81, 63);
			this.txt_Ftp_psw.Name = "txt_Ftp_psw";
			this.txt_Ftp_psw.PasswordChar = '*';
			this.txt_Ftp_psw.Size = new System.Drawing.Size(100, 21);
			this.txt_Ftp_psw.TabIndex = 12;
			this.txt_Ftp_psw.Text = "anonymous";
			// 
			// but_del_ftp
			// 
			this.but_del_ftp.Enabled = false;
			this.but_del_ftp.Location = new System.Drawing.Point(385, 69);
			this.but_del_ftp.Name = "but_del_ftp";
			this.but_del_ftp.Size = new System.Drawing.Size(75, 22);
			this.but_del_ftp.TabIndex = 11;
			this.but_del_ftp.Text = "删除";
			this.but_del_ftp.UseVisualStyleBackColor = true;
			this.but_del_ftp.Click += new System.EventHandler(this.But_del_ftpClick);
			// 
			// but_Ftp_add
			// 
			this.but_Ftp_add.Enabled = false;
			this.but_Ftp_add.Location = new System.Drawing.Point(385, 41);
			this.but_Ftp_add.Name = "but_Ftp_add";
			this.but_Ftp_add.Size = new System.Drawing.Size(75, 22);
			this.but_Ftp_add.TabIndex = 10;
			this.but_Ftp_add.Text = "添加";
			this.but_Ftp_add.UseVisualStyleBackColor = true;
			this.but_Ftp_add.Click += new System.EventHandler(this.But_Ftp_addClick);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(40, 113);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(35, 12);
			this.label7.TabIndex = 9;
			this.label7.Text = "列表:";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(31, 41);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(47, 12);
			this.label8.TabIndex = 8;
			this.label8.Text = "登录名:";
			// 
			// txt_Ftp_username
			// 
			this.txt_Ftp_username.Enabled = false;
			this.txt_Ftp_username.Location = new System.Drawing.Point(81, 38);
			this.txt_Ftp_username.Name = "txt_Ftp_username";
			this.txt_Ftp_username.Size = new System.Drawing.Size(100, 21);
			this.txt_Ftp_username.TabIndex = 7;
			this.txt_Ftp_username.Text = "anonymous";
			// 
			// list_FTP
			// 
			this.list_FTP.BackColor = System.Drawing.SystemColors.Control;
			this.list_FTP.Enabled = false;
			this.list_FTP.FormattingEnabled = true;
			this.list_FTP.ItemHeight = 12;
			this.list_FTP.Location = new System.Drawing.Point(81, 113);
			this.list_FTP.Name = "list_FTP";
			this.list_FTP.Size = new System.Drawing.Size(261, 100);
			this.list_FTP.TabIndex = 6;
			this.list_FTP.DoubleClick += new System.EventHandler(this.List_FTPDoubleClick);
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(214, 283);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(82, 22);
			this.button5.TabIndex = 30;
			this.button5.Text = "上一步";
			this.button5.UseVisualStyleBackColor = true;
			this.button5.Click += new System.EventHandler(this.Button5Click);
			// 
			// ServerForm_FTPset
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(496, 311);
			this.Controls.Add(this.button5);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.but_ok);
			this.Controls.Add(this.but_Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ServerForm_FTPset";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "通信设置";
			this.Load += new System.EventHandler(this.ServerForm_FTPsetLoad);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
