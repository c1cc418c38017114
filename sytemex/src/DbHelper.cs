using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// What the screens and the task threads share: who is logged in, which task or server is being
/// edited, which databases run in a backup or sync task now, the logs, and small helpers.
/// </summary>
public class DbHelper
{
    public static string _username = "";
    public static string edit_work_name = "";
    public static string edit_serverip = "";
    public static string edit_work_source_path = "";
    public static ArrayList run_backup_data_list = new ArrayList();
    public static ArrayList run_sync_data_list = new ArrayList();

    /// <summary>Raised by load_all_work_list; each task list reloads its grid.</summary>
    public static event EventHandler work_list_changed;

    private static readonly object log_lock = new object();

    public static void write_log(string info)
    {
        try
        {
            lock (log_lock)
                File.AppendAllText(Application.StartupPath + "\\sytemex.log", DateTime.Now.ToString() + " " + info + Environment.NewLine);
        }
        catch { }
    }

    /// <summary>
    /// Runs m on the thread of the open form form_name, whose grid it changes, or at once where
    /// that form is not open or this is already its thread. A task thread shows its status so.
    /// </summary>
    public static void on_form_thread(string form_name, MethodInvoker m)
    {
        Form f = Application.OpenForms[form_name];
        try { if (f != null && f.InvokeRequired) f.Invoke(m); else m(); }
        catch { }
    }

    /// <summary>Records what a user did in log_table.</summary>
    public static void add_log(string log_type, string log_text)
    {
        try
        {
            new local().ENQ("insert into log_table(log_type,log_text) values(@p0,@p1)", log_type, (_username + " " + log_text).Trim());
        }
        catch (Exception e)
        {
            write_log(e.Message);
        }
    }

    public static void load_all_work_list()
    {
        EventHandler handler = work_list_changed;
        if (handler != null) handler(null, EventArgs.Empty);
    }

    public static void clear_edit_filework()
    {
        edit_work_name = "";
        edit_work_source_path = "";
    }

    /// <summary>Appends the line to the file unless the file holds it already.</summary>
    public static void write_addoredit_f(string filename, string line)
    {
        if (read_all(filename).IndexOf(line.Trim()) < 0) insert_m(line, filename);
    }

    /// <summary>Every line of the file, trimmed; empty when there is no file.</summary>
    public static ArrayList read_all(string filename)
    {
        ArrayList result = new ArrayList();
        foreach (object line in threadt.File_Del_Copy.File_Oper_Class.read_log_all(filename))
            if (line.ToString().Trim() != "") result.Add(line.ToString().Trim());
        return result;
    }

    /// <summary>Appends one line to the file, making its folder if needed.</summary>
    public static void insert_m(string line, string filename)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename.Trim()));
            File.AppendAllText(filename.Trim(), line.Trim() + Environment.NewLine);
        }
        catch (Exception e)
        {
            write_log(e.Message);
        }
    }

    /// <summary>Splits a stored list such as "C:\a[***]D:\b[***]", as the restore screen does.</summary>
    public ArrayList get_dbs(string dbs_str)
    {
        return sytemex.Db_Backup_Restore_Form.get_dbs(dbs_str ?? "");
    }

    /// <summary>
    /// A stored period ("30秒", "10分钟", "2小时", "1天"; a bare number is minutes) in milliseconds.
    /// </summary>
    public string time_result(string period)
    {
        string p = (period ?? "").Trim();
        long unit = 60000;
        if (p.EndsWith("秒")) unit = 1000;
        else if (p.EndsWith("小时")) unit = 3600000;
        else if (p.EndsWith("天")) unit = 86400000;
        string number = p.Replace("秒", "").Replace("分钟", "").Replace("小时", "").Replace("天", "").Trim();
        return (Convert.ToInt64(number == "" ? "0" : number) * unit).ToString();
    }

    /// <summary>A column of a task's row in sql_backup_sync_t ("" when there is none).</summary>
    public static string work_field(string workname, string field)
    {
        return new local().GetFieldValue("select " + field + " from sql_backup_sync_t where workname=@p0", field, workname);
    }

    /// <summary>The standbys of ServerT: every server but this machine.</summary>
    public static ArrayList standby_list()
    {
        return new local().GetFieldValueList("select serverip from ServerT where role!='主机'", "serverip");
    }

    /// <summary>The standby address of a task and its port from ServerT.</summary>
    public void get_serverip_port(string workname, out string serverip, out string port)
    {
        local l = new local();
        serverip = work_field(workname, "remoteip").Trim();
        port = l.GetFieldValue("select port from ServerT where serverip=@p0", "port", serverip).Trim();
    }

    /// <summary>Fills the servers grid and tree from ServerT.</summary>
    public void Load_dg_tv1(DataGridView dg, TreeView tv)
    {
        local l = new local();
        ArrayList ips = l.GetFieldValueList("select serverip from ServerT order by id", "serverip");
        dg.Rows.Clear();
        tv.Nodes.Clear();
        TreeNode root = tv.Nodes.Add("服务器");
        foreach (object o in ips)
        {
            string ip = o.ToString();
            string port = l.GetFieldValue("select port from ServerT where serverip=@p0", "port", ip);
            string role = l.GetFieldValue("select role from ServerT where serverip=@p0", "role", ip);
            dg.Rows.Add(ip, port, role);
            root.Nodes.Add(ip);
        }
        root.Expand();
    }
}
