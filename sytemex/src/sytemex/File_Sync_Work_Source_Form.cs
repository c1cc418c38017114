/*
 * First page of the file sync wizard. On Load it sets the static get_path_al from
 * DbHelper.edit_work_source_path and fills the folder tree and disk grid. Next collects the
 * checked folders; if none are checked it keeps the previous list, and if that list is empty too
 * it refuses. node_path and checked_paths turn checked tree nodes into folder paths, and
 * File_Backup_Create_Form uses them as well. Pages are found by Name through Application.OpenForms
 * and are hidden, not closed.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>First page of the file sync wizard: the local folders to keep mirrored.</summary>
    public class File_Sync_Work_Source_Form : Form
    {
        /// <summary>
        /// Static, so the later pages can read it. Load replaces it with the edited task's saved
        /// paths, and Next replaces it when at least one folder is checked.
        /// </summary>
        public static ArrayList get_path_al = new ArrayList();
        private TreeView treeView1 = new TreeView();
        private DataGridView dataGridView2 = new DataGridView();
        private Button but_next = new Button();
        private Button but_cancel = new Button();
        private Local_TreeViewInFoLoad tree_load = new Local_TreeViewInFoLoad();

        public File_Sync_Work_Source_Form()
        {
            this.Name = "File_Sync_Work_Source_Form";
            this.Text = "新建文件同步任务 - 选择源目录";
            this.ClientSize = new System.Drawing.Size(520, 480);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            treeView1.Name = "treeView1";
            treeView1.CheckBoxes = true;
            treeView1.SetBounds(10, 10, 500, 320);
            dataGridView2.SetBounds(10, 335, 500, 95);
            dataGridView2.AllowUserToAddRows = false;
            dataGridView2.ReadOnly = true;
            dataGridView2.RowHeadersVisible = false;
            foreach (string h in new string[] { "磁盘", "类型", "格式", "已用", "可用" }) dataGridView2.Columns.Add(h, h);
            but_next.Text = "下一步"; but_next.SetBounds(330, 440, 85, 28);
            but_cancel.Text = "取消"; but_cancel.SetBounds(425, 440, 85, 28);
            this.Controls.AddRange(new Control[] { treeView1, dataGridView2, but_next, but_cancel });
            treeView1.BeforeExpand += delegate (object s, TreeViewCancelEventArgs e) { tree_load.tv_BeforeExpand(e.Node, treeView1); };
            but_next.Click += new EventHandler(but_next_Click);
            but_cancel.Click += delegate { File_Sync_Work_info_Form.close_all_work(); };
            this.Load += delegate
            {
                get_path_al = new DbHelper().get_dbs(DbHelper.edit_work_source_path);
                tree_load.Form_Load(treeView1, dataGridView2);
            };
        }

        /// <summary>The folder of a node below a drive node such as "本地磁盘 (C:)" or "本地磁盘 (/)".</summary>
        internal static string node_path(TreeNode node)
        {
            string path = "";
            // Walks up while the node has a grandparent, so it stops at the drive node one level
            // below the root. For "C:" > "Data" > "Logs" with "\" as separator, path becomes
            // "Data\Logs".
            for (; node.Parent != null && node.Parent.Parent != null; node = node.Parent)
                path = node.Text.Trim('/', '\\') + (path == "" ? "" : Path.DirectorySeparatorChar + path);
            // "本地磁盘 (C:)" becomes "C:", and "本地磁盘 (/)" becomes "" after the "/" is trimmed. The
            // root therefore comes back through the separator added on the next line, e.g.
            // "/Data/Logs".
            string drive = node.Text.Substring(node.Text.IndexOf("(") + 1).TrimEnd(')').TrimEnd('/', '\\');
            return drive + Path.DirectorySeparatorChar + path;
        }

        /// <summary>The checked folders, each once: a checked folder stands for all below it.</summary>
        internal static void checked_paths(TreeNodeCollection nodes, ArrayList result)
        {
            foreach (TreeNode n in nodes)
            {
                // Only folder nodes (depth two or more) are added. A checked folder is not
                // searched further, and checked root or drive nodes add nothing themselves but
                // their children are still searched.
                if (n.Checked && n.Parent != null && n.Parent.Parent != null) result.Add(node_path(n));
                else checked_paths(n.Nodes, result);
            }
        }

        private void but_next_Click(object sender, EventArgs e)
        {
            ArrayList paths = new ArrayList();
            checked_paths(treeView1.Nodes, paths);
            // With nothing checked, the saved paths from Load are kept, so an edit can go on
            // unchanged.
            if (paths.Count > 0) get_path_al = paths;
            if (get_path_al.Count == 0)
            {
                MessageBox.Show("请选择要同步的目录!", "优备提示");
                return;
            }
            // Reuses the remote page if it is open, so its choices survive a Back and Next.
            Form next = Application.OpenForms["File_Sync_Create_Work_Remote_Form"] ?? new File_Sync_Create_Work_Remote_Form();
            this.Visible = false;
            next.Visible = true;
        }
    }
}
