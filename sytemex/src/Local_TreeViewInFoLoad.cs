/*
 * Fills a WinForms tree and grid with the machine's fixed and removable drives, then loads folder
 * levels one at a time as nodes are expanded. Form_Load sets up the root node, named after the
 * host server address, and one child per drive, each with a dummy "o" child so it shows an expand
 * arrow. When a node is about to expand, tv_BeforeExpand rebuilds its full path from the node
 * labels with get_parent and fills its subfolders with Add_Node_Dir_File. The parent_str field
 * carries the partial path between these calls, so it has to be reset before each walk.
 */
using System;
using System.IO;
using System.Windows.Forms;

    #region 本地树加载
    public class Local_TreeViewInFoLoad
    {
        Tran_Client send = new Tran_Client();
        /// <summary>
        /// Path prefix that get_parent builds from the ancestors of a node, for example "C:\Data\".
        /// It persists between calls, so tv_BeforeExpand clears it before each walk.
        /// </summary>
        string parent_str = "";

        #region 初始化
        public Local_TreeViewInFoLoad()
        {
        }
        #endregion




        #region 加载本地盘符
        /// <summary>
        /// Adds the root node and one child node and one grid row per usable drive. Nothing is
        /// added when no host server address is stored. Both controls are added to without being
        /// cleared, so a second call duplicates their contents.
        /// </summary>
        public void Form_Load(TreeView tv,DataGridView dg2)
        {
            try
            {
                local localexe = new local();
                // The root node label is the host server address from ServerT. If that address is
                // blank, only a message is shown and the tree stays empty.
                string ipstr = localexe.GetFieldValue("select top 1 serverip from ServerT where role='主机'", "serverip");
                if (ipstr.Trim() != "")
                {
                    tv.Nodes.Add(ipstr);
                    tv.Nodes[0].ImageIndex = 2;
                    tv.Nodes[0].SelectedImageIndex = 2;
                    string[] drives = Directory.GetLogicalDrives();
                    int index = 0;
                    foreach(string s in drives)
                    {
                        // Drive strings look like "C:\", so only the A drive contains an "A" and
                        // is skipped.
                        if (s.ToUpper().IndexOf("A")<0)
                        {
                            // The first character is the drive letter, e.g. "D" from "D:\", which
                            // DriveInfo accepts.
                            string drive_letter=s.Trim().Substring(0,1);
                            DriveInfo driveinfo = new DriveInfo(drive_letter);
                            // CD-ROM and network drives, and drives without media (not ready),
                            // are left out of both the grid and the tree.
                            if (driveinfo.IsReady && driveinfo.DriveType.ToString().ToLower().Trim().IndexOf("cdrom")<0 && driveinfo.DriveType.ToString().ToLower().Trim().IndexOf("network")<0)
                            {

                                // index counts only the drives that are shown, so grid rows line
                                // up with Rows[index] even when other drives are skipped.
                                dg2.Rows.Add();
                                dg2.Rows[index].Cells[0].Value = drive_letter + "盘";
                                if (driveinfo.DriveType.ToString().ToLower().Trim().IndexOf("removable") >= 0)
                                {
                                    dg2.Rows[index].Cells[1].Value = "可移动磁盘";
                                }
                                else
                                {
                                    dg2.Rows[index].Cells[1].Value = "本地磁盘";
                                }
                                dg2.Rows[index].Cells[2].Value = driveinfo.DriveFormat.ToString();
                                // Used space is total minus free. For example, 100 GB total with
                                // 40 GB free shows 60 GB used, formatted by _size.
                                dg2.Rows[index].Cells[3].Value = threadt.MyTask._size((driveinfo.TotalSize - driveinfo.TotalFreeSpace).ToString());
                                dg2.Rows[index].Cells[4].Value = threadt.MyTask._size(driveinfo.TotalFreeSpace.ToString());
                                index = index + 1;

                                if (driveinfo.DriveType.ToString().ToLower().Trim().IndexOf("removable") >= 0)
                                {
                                    // The label keeps the drive without its backslash, e.g.
                                    // "(C:)". get_parent and tv_BeforeExpand strip the label back
                                    // down to "C:" when they rebuild paths.
                                    tv.Nodes[0].Nodes.Add("可移动磁盘 (" + s.Replace("\\", "") + ")");

                                    // Placeholder child so the drive can be expanded.
                                    // Add_Node_Dir_File clears it when the real folders are
                                    // loaded.
                                    tv.Nodes[0].LastNode.Nodes.Add("o");
                                }
                                else
                                {
                                    tv.Nodes[0].Nodes.Add("本地磁盘 (" + s.Replace("\\", "") + ")");

                                    tv.Nodes[0].LastNode.Nodes.Add("o");
                                }
                            }
                        }
                        
                    }
                    tv.Nodes[0].Expand();
                }
                else 
                {
                    MessageBox.Show("对不起您还未设置本地服务器ip,请设置本地服务器ip地址!", "优备提示");
                }
            }
            catch(Exception ex)
                {
                // Any failure, such as a drive that becomes unready mid-read, is only logged, and
                // the tree and grid keep whatever was added before it.
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion

        #region 加载本地目录及文件
        /// <summary>
        /// Replaces the children of node with the subfolders of path, which must end in a separator
        /// because each child's label is made by cutting path out of the full folder name.
        /// </summary>
        private void Add_Node_Dir_File(TreeNode node, string path,TreeView tv1)
        {
            try
            {
                // Selecting the node is what the rest of the method works through, so expanding a
                // folder also moves the tree selection to it.
                tv1.SelectedNode = node;
                // The folder is listed before the old children are cleared, so if the folder
                // cannot be read the node keeps its placeholder and the error is logged.
                string[] dirs = Directory.GetDirectories(path);
                tv1.SelectedNode.Nodes.Clear();
                foreach (string s in dirs)
                {
                    if (s.ToLower().IndexOf("system volume information") < 0)
                    {
                        // With path "C:\" and s "C:\Data", the child label becomes "Data".
                        tv1.SelectedNode.Nodes.Add(s.Replace(path,""));
                        tv1.SelectedNode.LastNode.ImageIndex = 1;
                        tv1.SelectedNode.LastNode.SelectedImageIndex = 1;
                        // A checked parent passes its tick down to each newly loaded folder.
                        if (node.Checked)
                        {
                            tv1.SelectedNode.LastNode.Checked = true;
                        }

                        // Folders already present in the edited job's source path list come back
                        // checked; each stored entry ends in "[***]", so only a whole entry matches,
                        // written as the wizard writes a ticked folder.
                        if (("[***]" + DbHelper.edit_work_source_path).IndexOf("[***]" + sytemex.File_Sync_Work_Source_Form.node_path(tv1.SelectedNode.LastNode) + "[***]") >= 0)
                        {
                            tv1.SelectedNode.LastNode.Checked = true;
                        }
                        // Only folders that have subfolders get a placeholder, so leaves show no
                        // expand arrow. A folder that cannot be read gets none, and the listing
                        // goes on with the next one.
                        try
                        {
                            if (Directory.GetDirectories(s).Length > 0)
                            {
                                tv1.SelectedNode.LastNode.Nodes.Add("o");
                            }
                        }
                        catch (Exception ex)
                        {
                            DbHelper.write_log(ex.Message.ToString());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion

        #region 递归获取节点父目录
        /// <summary>
        /// Walks up from node, prepending each ancestor's folder name to parent_str until it
        /// reaches a drive node. For example, with the chain root &gt; "本地磁盘 (C:)" &gt; "Data" &gt;
        /// "Logs", calling it for "Logs" first gives "Data\" and then "C:\Data\".
        /// </summary>
        public void get_parent(TreeNode node, TreeView tv1)
        {
            try
            {
                TreeNode parent = node.Parent;
                // The walk stops at a null parent or at the root server node, so nodes directly
                // under the root add nothing.
                if ((parent != null) && (tv1.TopNode != null) && (parent.Text != tv1.Nodes[0].Text))
                {
                    if (parent.Text.IndexOf("本地磁盘") >= 0 || parent.Text.IndexOf("可移动磁盘") >= 0)
                    {
                        // A drive label such as "本地磁盘 (C:)" is stripped to "C:" and gets a
                        // backslash, ending the path at its drive root.
                        parent_str = parent.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "").Trim().TrimEnd('/')+ (parent.Text.EndsWith("/)") ? "/" : "\\") + parent_str;
                    }
                    else
                    {
                        parent_str = parent.Text + "\\" + parent_str;
                    }
                    parent_str = parent_str.Trim();
                    // Recursion stops once the drive node has been added, because the path is then
                    // complete.
                    if (parent.Text.IndexOf("本地磁盘") < 0 && parent.Text.IndexOf("可移动磁盘") < 0)
                    {
                        get_parent(parent, tv1);
                    }
                }
            }
            catch(Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion

        #region 本地树展开前事件
        /// <summary>
        /// Works out the real folder path of the node about to expand and loads its subfolders.
        /// Drive nodes are read straight from their label, and deeper nodes through get_parent.
        /// </summary>
        public void tv_BeforeExpand(TreeNode tn, TreeView tv)
        {
            try
            {
                if (tn.Text.IndexOf("本地磁盘") >= 0 || tn.Text.IndexOf("可移动磁盘") >= 0)
                {
                    // A drive node expands straight from its label, e.g. "C:\" (or "/" for the root here).
                    string path = tn.Text.Replace("本地磁盘", "").Replace("可移动磁盘", "").Replace("(", "").Replace(")", "").Trim().TrimEnd('/') + (tn.Text.EndsWith("/)") ? "/" : "\\");
                    Add_Node_Dir_File(tn, path,tv);
                }
                else
                {
                    // Cleared first because get_parent only prepends to whatever the field already
                    // holds.
                    parent_str = "";
                    get_parent(tn, tv);
                    // An empty prefix means the node is the root or has no drive above it, so
                    // nothing is loaded.
                    if (parent_str.Trim()!= "")
                    {

                        // For "Logs" under "C:\Data\", the path becomes "C:\Data\Logs\", ending in
                        // a separator as Add_Node_Dir_File needs.
                        string path = parent_str + tn.Text + "\\";
                        Add_Node_Dir_File(tn, path,tv);
                    }
                }
            }
            catch(Exception ex)
            {
                DbHelper.write_log(ex.Message.ToString());
            }
        }
        #endregion
    }
    #endregion
