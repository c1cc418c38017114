/*
 * Lets the user pick a folder on a standby machine. browse looks up the standby's port in ServerT,
 * shows the window and records the target box. Load lists the standby's drives through
 * Tran_Client, each node's subfolders are fetched only when it is first expanded, and OK writes
 * the selected node's full path into the target box. Choosing another standby looks up its port
 * and reloads the drives.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// Browses a standby's drives and folders ([get_driver], [get_path_dir]) and writes the chosen
    /// folder into the caller's text box.
    /// </summary>
    public class Remote_Dir_Form : Form
    {
        public ComboBox combox_ip = new ComboBox();
        public string _port = "";
        public TextBox _txbox;
        private TreeView treeView1 = new TreeView();
        private Button but_ok = new Button();
        private Button but_cancel = new Button();
        private Tran_Client tran_client = new Tran_Client();
        /// <summary>
        /// Stays false until Load has filled and selected the standby list. The selection change
        /// that Load itself causes therefore neither looks up the port nor loads the drives a
        /// second time.
        /// </summary>
        private bool loaded = false;

        public Remote_Dir_Form()
        {
            this.Text = "选择备机目录";
            this.Name = "Remote_Dir_Form";
            this.ClientSize = new System.Drawing.Size(420, 460);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.combox_ip.SetBounds(10, 10, 400, 24);
            this.treeView1.SetBounds(10, 40, 400, 370);
            this.treeView1.Name = "treeView1";
            this.but_ok.SetBounds(240, 420, 80, 28);
            this.but_ok.Text = "确定";
            this.but_cancel.SetBounds(330, 420, 80, 28);
            this.but_cancel.Text = "取消";
            this.Controls.AddRange(new Control[] { this.combox_ip, this.treeView1, this.but_ok, this.but_cancel });
            this.Load += new EventHandler(Remote_Dir_Form_Load);
            this.combox_ip.SelectedIndexChanged += new EventHandler(combox_ip_SelectedIndexChanged);
            this.treeView1.BeforeExpand += new TreeViewCancelEventHandler(treeView1_BeforeExpand);
            this.but_ok.Click += new EventHandler(but_ok_Click);
            this.but_cancel.Click += delegate { this.Close(); };
        }

        /// <summary>Browses the folders of the standby at ip (its port from ServerT) into target.</summary>
        public static void browse(string ip, TextBox target)
        {
            Remote_Dir_Form frm = new Remote_Dir_Form();
            frm.combox_ip.Text = ip;
            frm._port = new local().GetFieldValue("select port from ServerT where serverip=@p0", "port", ip).Trim();
            // Show runs Load, which reads the IP already placed in combox_ip; _txbox is read only
            // by OK, so setting it after Show still works.
            frm.Show();
            frm._txbox = target;
        }

        private void Remote_Dir_Form_Load(object sender, EventArgs e)
        {
            string ip = combox_ip.Text.Trim();
            try
            {
                combox_ip.Items.AddRange(DbHelper.standby_list().ToArray());
            }
            catch (Exception ex) { DbHelper.write_log(ex.Message); }
            // An IP that is not among the listed standbys is added so it can still be selected and
            // browsed.
            if (ip != "" && !combox_ip.Items.Contains(ip)) combox_ip.Items.Add(ip);
            combox_ip.SelectedItem = ip;
            if (ip != "") load_drives();
            loaded = true;
        }

        private void combox_ip_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!loaded) return;
            _port = new local().GetFieldValue("select port from ServerT where serverip=@p0", "port", combox_ip.Text.Trim()).Trim();
            load_drives();
        }

        private void load_drives()
        {
            treeView1.Nodes.Clear();
            try
            {
                foreach (object o in tran_client.Get_List(combox_ip.Text.Trim(), _port, "[get_driver]"))
                {
                    // Each entry holds the drive name followed by [type] and more text; only the
                    // part before [type] is kept, as both label and path.
                    string drive = o.ToString().Substring(0, o.ToString().IndexOf("[type]"));
                    add_node(treeView1.Nodes, drive, drive, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("无法连接服务器!", "优备提示");
                DbHelper.write_log(ex.Message);
            }
        }

        private void add_node(TreeNodeCollection nodes, string text, string path, bool has_sub)
        {
            TreeNode node = nodes.Add(text);
            node.Tag = path;
            // A child with no Tag stands in for subfolders not yet loaded, so the node shows an
            // expand sign; real nodes always carry their path in Tag.
            if (has_sub) node.Nodes.Add("o");
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only a node whose single child is the placeholder is loaded; after that its children
            // have Tags, so later expansions reuse them.
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null) return;
            // Because the node is cleared first, a failed fetch leaves it with no children, and
            // the error reaches only the log.
            e.Node.Nodes.Clear();
            try
            {
                foreach (object o in tran_client.Get_List(combox_ip.Text.Trim(), _port, "[get_path_dir]" + e.Node.Tag))
                {
                    // Entries ending in [exists_dir_o] are folders with subfolders, so they get a
                    // placeholder. For "D:\data[exists_dir_o]" the node shows data and stores the
                    // path D:\data.
                    string path = o.ToString().Replace("[exists_dir_o]", "");
                    add_node(e.Node.Nodes, Path.GetFileName(path), path, o.ToString().EndsWith("[exists_dir_o]"));
                }
            }
            catch (Exception ex) { DbHelper.write_log(ex.Message); }
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode == null)
            {
                MessageBox.Show("请选择目录!", "优备提示");
                return;
            }
            // Writes the full path from Tag, not the label, so nested folders come back complete.
            if (_txbox != null) _txbox.Text = treeView1.SelectedNode.Tag.ToString();
            this.Close();
        }
    }
}
