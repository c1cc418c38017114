using System;
using System.IO;
using System.Net.Sockets;

namespace threadt.File_Sync_Class
{
    /// <summary>
    /// The standby's side of a file sync task: keeps its folder a mirror of the task's folders,
    /// and sends a mirrored tree back on restore.
    /// </summary>
    public class File_Sync_Class
    {
        private byte[] buff_back = new byte[1];
        private const int buff_size = 10000;
        private Public_Function buff_process = new Public_Function();

        /// <summary>
        /// noset: receive a file; cir,dir: make a folder (both as a file backup does);
        /// del,path: delete a file or folder; ren,old,new and rir,old,new: move a file or folder.
        /// </summary>
        public void file_Sync_oper(string _title, TcpClient nc, NetworkStream sss)
        {
            string title = _title.Trim();
            if (title == "noset" || title.StartsWith("cir,"))
            {
                new File_Backup_Class.File_Backup_Class().filebackup_oper(title, nc, sss);
                return;
            }
            try
            {
                if (title.StartsWith("del,"))
                    new File_Del_Copy.File_Oper_Class().file_clear_oper(title.Substring(4));
                if (title.StartsWith("ren,") || title.StartsWith("rir,"))
                {
                    string from_path = title.Substring(4, title.IndexOf(",", 4) - 4).Trim();
                    string to_path = title.Substring(title.LastIndexOf(",") + 1).Trim();
                    if (File.Exists(from_path))
                    {
                        if (File.Exists(to_path)) File.Delete(to_path);
                        File.Move(from_path, to_path);
                    }
                    else if (Directory.Exists(from_path))
                    {
                        if (Directory.Exists(to_path)) Directory.Delete(to_path, true);
                        Directory.Move(from_path, to_path);
                    }
                }
            }
            catch (Exception e)
            {
                Public_Function.write_log("ES015:" + e.Message);
            }
            nc.Close();
        }

        /// <summary>Sends every file below p, each under des in place of source.</summary>
        public void DirSearch(string p, TcpClient nc, NetworkStream sss, string source, string des)
        {
            foreach (string f in Directory.GetFiles(p))
                File_Sync_Send(nc, sss, f, des + f.Substring(source.Length), "", "file");
            foreach (string d in Directory.GetDirectories(p))
                DirSearch(d, nc, sss, source, des);
        }

        /// <summary>
        /// kind "file": sends source as the receiver's path des (path, ack, length, ack, data,
        /// ack); otherwise sends the closing text end.
        /// </summary>
        public void File_Sync_Send(TcpClient nc, NetworkStream sss, string source, string des, string end, string kind)
        {
            if (kind != "file")
            {
                buff_process.Send_tcpc_Client(nc, buff_size, end);
                return;
            }
            using (FileStream fs = new FileStream(source, FileMode.Open, FileAccess.Read))
            {
                buff_process.Send_tcpc_Client(nc, buff_size, des);
                sss.Read(buff_back, 0, 1);
                buff_process.Send_tcpc_Client(nc, buff_size, fs.Length.ToString());
                sss.Read(buff_back, 0, 1);
                if (fs.Length > 0)
                {
                    byte[] buff = new byte[buff_size];
                    int readsize;
                    while ((readsize = fs.Read(buff, 0, buff_size)) > 0)
                        nc.Client.Send(buff, readsize, SocketFlags.None);
                    sss.Read(buff_back, 0, 1);
                }
            }
        }
    }
}
