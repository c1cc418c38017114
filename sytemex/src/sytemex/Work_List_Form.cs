/*
 * Base form for a task list: it shows the tasks of one work_type read from sql_backup_sync_t, and
 * its five buttons act on the checked rows. Subclasses supply the task-specific steps through the
 * abstract and virtual members. This class owns the order around those steps, such as refusing to
 * edit or delete a running task and recording each thread in the static running dictionary before
 * starting it. The grid reloads on Load, after a delete, and whenever DbHelper raises
 * work_list_changed, with that reload queued onto the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// What every task list shares: the tasks of one work_type in dataGridView1 (0 check, 1 name,
    /// 2 source, 3 type, 4 status, 5 start time, the cells the workers write), and create, edit,
    /// start, stop and delete. Each task list says how its tasks are created, run and stopped.
    /// </summary>
    public abstract class Work_List_Form : Form
    {
        protected DataGridView dataGridView1 = new DataGridView();
        protected string work_type;
        /// <summary>The thread of each running task, by task name; the Oracle list keeps its tasks here too.</summary>
        protected internal static Dictionary<string, Thread> running = new Dictionary<string, Thread>();

        protected Work_List_Form(string name, string title, string type)
        {
            this.Name = name;
            this.Text = title;
            this.work_type = type;
            this.ClientSize = new System.Drawing.Size(900, 600);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.SetBounds(0, 40, 900, 560);
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.RowHeadersVisible = false;
            // The checkbox stores the strings "true" and "false", matching the "false" written by
            // load_work_list and the string test in checked_works.
            dataGridView1.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "选择", Width = 40, TrueValue = "true", FalseValue = "false" });
            string[] headers = { "任务名称", "源", "任务类型", "运行状态", "开始执行时间" };
            foreach (string h in headers) dataGridView1.Columns.Add(h, h);
            // Starting at 1 leaves only the checkbox column editable.
            for (int i = 1; i < dataGridView1.Columns.Count; i++) dataGridView1.Columns[i].ReadOnly = true;
            dataGridView1.Columns[2].Width = 260;
            dataGridView1.Columns[4].Width = 200;
            this.Controls.Add(dataGridView1);
            string[] buttons = { "新建", "修改", "启动", "停止", "删除" };
            EventHandler[] actions = { create_click, edit_click, start_click, stop_click, delete_click };
            for (int i = 0; i < buttons.Length; i++)
            {
                Button b = new Button();
                b.Name = "but_" + i;
                b.Text = buttons[i];
                // Buttons sit 85 pixels apart from x=5, at 5, 90, 175, 260 and 345.
                b.SetBounds(5 + i * 85, 6, 80, 28);
                b.Click += actions[i];
                this.Controls.Add(b);
            }
            // work_list_changed may be raised off the form's thread, so the reload is queued with
            // BeginInvoke. BeginInvoke needs a window handle, and before one exists the Load
            // handler does the first fill anyway.
            EventHandler reload = delegate { if (this.IsHandleCreated) this.BeginInvoke(new MethodInvoker(load_work_list)); };
            DbHelper.work_list_changed += reload;
            // The event is static, so without this a closed form would stay subscribed and keep
            // receiving reloads.
            this.FormClosed += delegate { DbHelper.work_list_changed -= reload; };
            this.Load += delegate { load_work_list(); };
        }

        /// <summary>Opens the screen that creates a task.</summary>
        protected abstract void create_work();
        /// <summary>Opens the screen that edits the task (DbHelper.edit_work_name is set).</summary>
        protected virtual void edit_work(string workname) { create_work(); }
        /// <summary>What runs the task on its own thread.</summary>
        protected abstract ThreadStart work(string workname, string backup_dbs);
        /// <summary>Asks the running task to stop, through the flag its worker reads.</summary>
        protected abstract void stop_work(string workname);
        /// <summary>Removes what belongs to the task besides its row.</summary>
        protected virtual void delete_work(string workname) { }
        /// <summary>The task's source as shown in the grid.</summary>
        protected virtual string show_source(string backup_dbs)
        {
            // Example: "d[***]e[***]" becomes "d,e," and then "d,e".
            return backup_dbs.Replace("[***]", ",").TrimEnd(',');
        }

        public static bool is_running(string workname)
        {
            // A name with no entry, or whose thread has finished, is not running.
            lock (running) return running.ContainsKey(workname) && running[workname].IsAlive;
        }

        protected void load_work_list()
        {
            local l = new local();
            // Rows are rebuilt from scratch, so ticks are cleared on every reload. The status
            // shows only running or not, and the start time is always written as "无".
            dataGridView1.Rows.Clear();
            foreach (object o in l.GetFieldValueList("select workname from sql_backup_sync_t where work_type=@p0 order by id", "workname", work_type))
            {
                string name = o.ToString();
                string dbs = DbHelper.work_field(name, "backup_dbs");
                dataGridView1.Rows.Add("false", name, show_source(dbs), work_type, is_running(name) ? "运行中" : "无", "无");
            }
        }

        /// <summary>The names of the checked tasks.</summary>
        protected List<string> checked_works()
        {
            // Commits a checkbox still being edited, so the last click is counted.
            dataGridView1.EndEdit();
            List<string> names = new List<string>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
                if (Convert.ToString(row.Cells[0].Value).ToLower() == "true") names.Add(row.Cells[1].Value.ToString());
            // An empty result has already been reported here, so callers just return.
            if (names.Count == 0) MessageBox.Show("请选择任务!", "优备提示");
            return names;
        }

        private void create_click(object sender, EventArgs e)
        {
            // Both create and edit clear this state first, and only edit then sets edit_work_name.
            DbHelper.clear_edit_filework();
            create_work();
        }

        private void edit_click(object sender, EventArgs e)
        {
            List<string> names = checked_works();
            if (names.Count == 0) return;
            if (names.Count > 1)
            {
                MessageBox.Show("对不起,只能选择一条任务进行编辑!", "优备提示");
                return;
            }
            if (is_running(names[0]))
            {
                MessageBox.Show("任务运行中,无法编辑!", "优备提示");
                return;
            }
            DbHelper.clear_edit_filework();
            // Set after the clear, so edit_work runs with this task's name in place.
            DbHelper.edit_work_name = names[0];
            edit_work(names[0]);
        }

        private void start_click(object sender, EventArgs e)
        {
            foreach (string name in checked_works())
            {
                if (is_running(name)) continue;
                string dbs = DbHelper.work_field(name, "backup_dbs");
                // backup_dbs is read at start, so the worker gets the value stored at that moment.
                Thread t = new Thread(work(name, dbs));
                // Background, so a running task does not keep the process alive after the forms
                // close.
                t.IsBackground = true;
                // Registered before Start. An entry left by a finished thread is simply replaced.
                lock (running) running[name] = t;
                t.Start();
                DbHelper.add_log(work_type, "启动任务" + name);
            }
        }

        private void stop_click(object sender, EventArgs e)
        {
            foreach (string name in checked_works())
            {
                if (!is_running(name)) continue;
                // This only requests the stop, and the thread may still be alive afterwards, so
                // the row's status is not changed here.
                stop_work(name);
                DbHelper.add_log(work_type, "关闭任务" + name);
            }
        }

        private void delete_click(object sender, EventArgs e)
        {
            List<string> names = checked_works();
            if (names.Count == 0) return;
            // One confirmation covers all the checked tasks.
            if (MessageBox.Show("确定要删除任务吗?", "优备提示", MessageBoxButtons.OKCancel) != DialogResult.OK) return;
            local l = new local();
            foreach (string name in names)
            {
                if (is_running(name))
                {
                    MessageBox.Show("对不起,请关闭任务后再进行删除操作!", "优备提示");
                    // A running task is skipped with its own message, and the others are still
                    // deleted.
                    continue;
                }
                l.ENQ("delete from sql_backup_sync_t where workname=@p0", name);
                delete_work(name);
                DbHelper.add_log(work_type, "删除任务" + name);
            }
            // Reloads even when some deletes were skipped.
            load_work_list();
        }
    }
}
