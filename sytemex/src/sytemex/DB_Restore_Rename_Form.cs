/*
 * Shows one grid row per entry of db_list, pairing a read-only original name with an editable
 * target name that starts as the original. Load copies db_list into the static _ok_db_list
 * straight away, so the list holds the original names until the user confirms. The OK button
 * replaces the list with the trimmed grid names in row order, but only if none of them is blank.
 * Closing the form by any path sets the static hf_start_str. db_list must be filled before the
 * form is shown, because Load reads it.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// A new name for each database being restored, in db_list's order, into _ok_db_list; the
    /// waiting restore goes on once hf_start_str is set.
    /// </summary>
    public class DB_Restore_Rename_Form : Form
    {
        /// <summary>
        /// Static, so it is shared by every instance and cleared on each Load. Entry i matches
        /// db_list[i] because rows are added in db_list order.
        /// </summary>
        public static ArrayList _ok_db_list = new ArrayList();
        public static string hf_start_str = "";
        public ArrayList db_list = new ArrayList();
        private DataGridView dataGridView1 = new DataGridView();

        public DB_Restore_Rename_Form()
        {
            this.Name = "DB_Restore_Rename_Form";
            this.Text = "更换数据库名称";
            this.ClientSize = new System.Drawing.Size(420, 300);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            dataGridView1.SetBounds(10, 10, 400, 240);
            // Without the new-row placeholder, the grid has exactly one row per database.
            // Otherwise but_ok_Click would also visit the empty placeholder row and reject it as a
            // blank name.
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.Columns.Add("db", "数据库");
            dataGridView1.Columns.Add("new_db", "恢复为");
            dataGridView1.Columns[0].ReadOnly = true;
            dataGridView1.Columns[0].Width = 180;
            dataGridView1.Columns[1].Width = 200;
            Button but_ok = new Button { Text = "确定", Left = 325, Top = 262, Width = 85, Height = 28 };
            this.Controls.AddRange(new Control[] { dataGridView1, but_ok });
            but_ok.Click += new EventHandler(but_ok_Click);
            this.Load += new EventHandler(DB_Restore_Rename_Form_Load);
            // Closing without confirming restores under the original names.
            this.FormClosed += delegate { hf_start_str = "ok"; };
        }

        private void DB_Restore_Rename_Form_Load(object sender, EventArgs e)
        {
            // Filled at once, so that the restore, started right after this is shown, waits.
            _ok_db_list.Clear();
            foreach (object db in db_list)
            {
                _ok_db_list.Add(db.ToString());
                dataGridView1.Rows.Add(db.ToString(), db.ToString());
            }
        }

        private void but_ok_Click(object sender, EventArgs e)
        {
            // Commits a cell that is still being edited, so the last typed name reaches Value
            // before it is read.
            dataGridView1.EndEdit();
            ArrayList names = new ArrayList();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Convert.ToString returns "" for a null cell value, so an emptied cell fails the
                // blank check below instead of throwing.
                string name = Convert.ToString(row.Cells[1].Value).Trim();
                if (name == "")
                {
                    MessageBox.Show("对不起,数据库名称不能为空!", "优备提示");
                    // The form stays open and _ok_db_list keeps the names set in Load.
                    return;
                }
                names.Add(name);
            }
            // The list is swapped only after every row has passed the check. For example, rows
            // a→"a2" and b→"b" give ["a2", "b"].
            _ok_db_list.Clear();
            _ok_db_list.AddRange(names);
            this.Close();
        }
    }
}
