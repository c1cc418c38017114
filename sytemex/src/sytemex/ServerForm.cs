/*
 * Shows the servers in a grid and tree filled by DbHelper.Load_dg_tv1 and lets the user add, edit
 * or delete one. Add and edit set DbHelper.edit_serverip, empty for a new server, before opening
 * ServerForm_Add. Delete removes the server's Port_Tran_Info rows and then its ServerT row, logs
 * the deletion and reloads the list.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The servers of ServerT: this machine and its standbys; add, edit (port and FTP entries) and delete.</summary>
    public class ServerForm : Form
    {
        private DataGridView dataGridView1 = new DataGridView();
        private TreeView treeView1 = new TreeView();
        private Button but_add = new Button();
        private Button but_edit = new Button();
        private Button but_del = new Button();

        public ServerForm()
        {
            this.Name = "ServerForm";
            this.Text = "服务器管理";
            this.ClientSize = new System.Drawing.Size(900, 600);
            treeView1.Name = "treeView1";
            treeView1.SetBounds(0, 40, 180, 560);
            treeView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.SetBounds(185, 40, 715, 560);
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.AllowUserToAddRows = false;
            // Read-only, whole-row and single selection make CurrentRow the one server that the
            // buttons act on.
            dataGridView1.ReadOnly = true;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.MultiSelect = false;
            // Columns are read by index: 0 holds the IP and 2 the role.
            dataGridView1.Columns.Add("serverip", "服务器IP");
            dataGridView1.Columns.Add("port", "端口");
            dataGridView1.Columns.Add("role", "角色");
            but_add.Text = "添加"; but_add.SetBounds(5, 6, 80, 28);
            but_edit.Text = "修改"; but_edit.SetBounds(90, 6, 80, 28);
            but_del.Text = "删除"; but_del.SetBounds(175, 6, 80, 28);
            this.Controls.AddRange(new Control[] { but_add, but_edit, but_del, treeView1, dataGridView1 });
            but_add.Click += new EventHandler(but_add_Click);
            but_edit.Click += new EventHandler(but_edit_Click);
            but_del.Click += new EventHandler(but_del_Click);
            this.Load += delegate { load_list(); };
        }

        private void load_list()
        {
            // A failed load is only logged; no message is shown.
            try { new DbHelper().Load_dg_tv1(dataGridView1, treeView1); }
            catch (Exception ex) { DbHelper.write_log(ex.Message); }
        }

        private string selected_ip()
        {
            // CurrentRow is null when the grid has no rows, which the buttons treat as nothing
            // selected.
            if (dataGridView1.CurrentRow == null) return "";
            return dataGridView1.CurrentRow.Cells[0].Value.ToString();
        }

        private void but_add_Click(object sender, EventArgs e)
        {
            // Cleared before the add window opens, alongside the empty IP and role passed to it.
            DbHelper.edit_serverip = "";
            new ServerForm_Add("", "").Show();
        }

        private void but_edit_Click(object sender, EventArgs e)
        {
            if (selected_ip() == "")
            {
                MessageBox.Show("请选择服务器!", "优备提示");
                return;
            }
            DbHelper.edit_serverip = selected_ip();
            // edit_serverip is set before the window is created, and the row's IP and role are
            // passed to it.
            new ServerForm_Add(selected_ip(), dataGridView1.CurrentRow.Cells[2].Value.ToString()).Show();
        }

        private void but_del_Click(object sender, EventArgs e)
        {
            string ip = selected_ip();
            if (ip == "")
            {
                MessageBox.Show("请选择服务器!", "优备提示");
                return;
            }
            // Nothing is deleted unless the user confirms with OK.
            if (MessageBox.Show("确定要删除服务器" + ip + "吗?", "优备提示", MessageBoxButtons.OKCancel) != DialogResult.OK) return;
            local l = new local();
            // Port rows go first, then the server row, so no Port_Tran_Info row is left for a
            // server already removed from ServerT.
            l.ENQ("delete from Port_Tran_Info where serverip=@p0", ip);
            l.ENQ("delete from ServerT where serverip=@p0", ip);
            DbHelper.add_log("服务器管理", "删除服务器" + ip);
            // Reloads so the deleted server disappears from the grid and tree.
            load_list();
        }
    }
}
