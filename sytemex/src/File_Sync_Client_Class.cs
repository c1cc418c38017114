using System;
using System.Collections;

/// <summary>Sends a sync or backup task's files and folder changes to the standby.</summary>
public class File_Sync_Client_Class
{
    private Tran_Client tran_client = new Tran_Client();

    /// <summary>"...noset" sends the file as remote_file; any other command is only carried out.</summary>
    public void send_file_info(string local_file, string remote_file, string ip, string port, string command)
    {
        if (command.EndsWith("noset"))
            tran_client.Send_dbs_file(local_file, remote_file, ip, port, command);
        else
            tran_client.Send_Test(ip, port, command);
    }

    public void send_file_info1(string local_file, string ip, string port, string command, string remote_file)
    {
        send_file_info(local_file, remote_file, ip, port, command);
    }

    /// <summary>
    /// The standby path of a local path: remotepath plus the path below the task folder it lies
    /// in, as the full send maps it.
    /// </summary>
    public string replace_str_lt(string path, ArrayList roots, string remotepath)
    {
        foreach (object o in roots)
        {
            string root = o.ToString().Trim();
            if (root != "" && path.ToLower().StartsWith(root.ToLower()))
                return remotepath + path.Substring(root.Length);
        }
        return path;
    }
}
