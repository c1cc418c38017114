/*
 * Hosts every screen inside one window. A left tree groups screen titles, and selecting a title
 * builds a fresh form from its factory and embeds it in the right panel. add_screen builds the
 * tree and the title-to-factory map together, and open_screen closes whatever form was embedded
 * before.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>The main window: a tree of screens on the left, the chosen screen inside on the right.</summary>
    public class Main_Form : Form
    {
        private TreeView tree_menu = new TreeView();
        private Panel panel_screen = new Panel();
        /// <summary>
        /// Keyed by the leaf title alone, so two screens with the same title in different groups
        /// would share one entry, and the later one would win.
        /// </summary>
        private Dictionary<string, Func<Form>> screens = new Dictionary<string, Func<Form>>();

        public Main_Form()
        {
            this.Name = "Main_Form";
            this.Text = "备份与同步 - " + DbHelper._username;
            this.ClientSize = new System.Drawing.Size(1100, 700);
            this.StartPosition = FormStartPosition.CenterScreen;
            tree_menu.Name = "tree_menu";
            tree_menu.Dock = DockStyle.Left;
            tree_menu.Width = 180;
            panel_screen.Name = "panel_screen";
            panel_screen.Dock = DockStyle.Fill;
            // The panel is added before the tree, so the tree is docked first and the Fill panel
            // takes only the space to its right.
            this.Controls.Add(panel_screen);
            this.Controls.Add(tree_menu);
            tree_menu.AfterSelect += delegate (object s, TreeViewEventArgs e)
            {
                // Group titles are not keys, so selecting a group does nothing; each selection of
                // a leaf creates a new form.
                if (screens.ContainsKey(e.Node.Text)) open_screen(screens[e.Node.Text]());
            };
            add_screen("系统设置", "服务器管理", () => new ServerForm());
            add_screen("系统设置", "报警设置", () => new System_Bj_Info_Form());
            add_screen("任务管理", "文件同步", () => new File_Sync_Work_Form());
            add_screen("任务管理", "文件备份", () => new File_Backup_Work_Form());
            add_screen("任务管理", "数据库同步", () => new Db_Sync_Work_Form());
            add_screen("任务管理", "数据库备份", () => new Db_Backup_Work_Form());
            add_screen("任务管理", "Oracle", () => new Oracle_Work_Form());
            add_screen("任务管理", "操作系统备份", () => new OS_Backup_Work_Form());
            add_screen("数据管理", "文件备份数据", () => new File_Backup_Manage_Form());
            add_screen("数据管理", "数据库备份数据", () => new Db_Backup_DataManage_Form());
            add_screen("数据管理", "数据库恢复", () => new Db_Backup_Restore_Form());
            tree_menu.ExpandAll();
        }

        private void add_screen(string group, string text, Func<Form> create)
        {
            TreeNode parent = null;
            // A missing group is created as a new root node.
            foreach (TreeNode n in tree_menu.Nodes) if (n.Text == group) parent = n;
            if (parent == null) parent = tree_menu.Nodes.Add(group);
            parent.Nodes.Add(text);
            screens[text] = create;
        }

        /// <summary>Shows the screen inside the window in place of the one shown before.</summary>
        public void open_screen(Form screen)
        {
            // The old screen is closed, not only removed, before Clear empties the panel. Every
            // child here was added by this method, so the cast to Form holds.
            foreach (Control c in panel_screen.Controls) ((Form)c).Close();
            panel_screen.Controls.Clear();
            // A form must stop being top-level before it can be added as a child control.
            screen.TopLevel = false;
            screen.FormBorderStyle = FormBorderStyle.None;
            screen.Dock = DockStyle.Fill;
            panel_screen.Controls.Add(screen);
            screen.Show();
        }
    }
}
