using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// The client side of the standby's commands (MyTask.Worker): each call opens a connection,
/// sends the command as UTF-32 and reads the one-byte ack before anything else.
/// </summary>
public class Tran_Client
{
    private const int buff_size = 10000;
    private byte[] buff_back = new byte[1] { 1 };

    private TcpClient open(string ip, string port, string command)
    {
        TcpClient nc = new TcpClient();
        nc.NoDelay = true;
        nc.Connect(ip.Trim(), Convert.ToInt32(port.Trim()));
        nc.Client.Send(Encoding.UTF32.GetBytes(command));
        nc.GetStream().Read(buff_back, 0, 1);
        return nc;
    }

    private string read(TcpClient nc)
    {
        byte[] buff = new byte[buff_size];
        int readsize = nc.GetStream().Read(buff, 0, buff_size);
        return Encoding.UTF32.GetString(buff, 0, readsize);
    }

    /// <summary>Sends a file as remote_file (path, ack, size, ack, data, ack) and waits for the standby to finish with it.</summary>
    public bool Send_dbs_file(string local_file, string remote_file, string ip, string port, string command)
    {
        try
        {
            using (FileStream fs = new FileStream(local_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (TcpClient nc = open(ip, port, command))
            {
                NetworkStream sss = nc.GetStream();
                nc.Client.Send(Encoding.UTF32.GetBytes(remote_file));
                sss.Read(buff_back, 0, 1);
                nc.Client.Send(Encoding.UTF32.GetBytes(fs.Length.ToString()));
                sss.Read(buff_back, 0, 1);
                if (fs.Length > 0)
                {
                    byte[] buff = new byte[buff_size];
                    int readsize;
                    while ((readsize = fs.Read(buff, 0, buff_size)) > 0)
                        nc.Client.Send(buff, readsize, SocketFlags.None);
                    if (sss.Read(buff_back, 0, 1) != 1) return false;
                }
                // The standby closes the connection once it has done with the file.
                while (sss.Read(buff_back, 0, 1) > 0) { }
                return true;
            }
        }
        catch (Exception e)
        {
            DbHelper.write_log("Send_dbs_file " + local_file + ": " + e.Message);
            return false;
        }
    }

    /// <summary>A command the standby only carries out: "ok" once it has, "no" when unreachable.</summary>
    public string Send_Test(string ip, string port, string command)
    {
        try
        {
            using (TcpClient nc = open(ip, port, command))
            {
                byte[] buff = new byte[buff_size];
                while (nc.GetStream().Read(buff, 0, buff_size) > 0) { }
            }
            return "ok";
        }
        catch (Exception)
        {
            return "no";
        }
    }

    /// <summary>A command the standby answers: its reply, or "no" when unreachable.</summary>
    public string Send_TXT_Info(string ip, string port, string command)
    {
        return answer(ip, port, command, "no");
    }

    /// <summary>A check the standby answers: its reply, or "false" when unreachable.</summary>
    public string Get_REG(string ip, string port, string command)
    {
        return answer(ip, port, command, "false");
    }

    private string answer(string ip, string port, string command, string unreachable)
    {
        try
        {
            using (TcpClient nc = open(ip, port, command)) return read(nc);
        }
        catch (Exception)
        {
            return unreachable;
        }
    }

    /// <summary>A command the standby answers with a list ([get_driver], [get_path_dir], ...), each item acked, to "[*end*]".</summary>
    public System.Collections.ArrayList Get_List(string ip, string port, string command)
    {
        System.Collections.ArrayList list = new System.Collections.ArrayList();
        using (TcpClient nc = open(ip, port, command))
        {
            while (true)
            {
                string item = read(nc);
                if (item == "[*end*]" || item == "") return list;
                list.Add(item);
                nc.Client.Send(buff_back);
            }
        }
    }
}
