/*
 * Serves both ends of a small TCP file protocol built on one-byte acknowledgements.
 * filebackup_restorefile sends a local file: its length as UTF-32 text, then after the peer's ack
 * the raw bytes in 10000-byte chunks, then it waits for a final ack. filebackup_oper either runs a
 * command encoded in _title ("ren,", "cir,", "rir,") or, when _title is "noset", receives a file
 * as name, ack, size, ack, data, ack. Both methods close the TcpClient when done, and on any
 * exception log a coded message, close the file if open and close the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using threadt.Dabase_Class;

namespace threadt.File_Backup_Class
{
    public class File_Backup_Class
    {
        /// <summary>
        /// One-byte buffer used as the acknowledgement: received into while sending, and sent back
        /// while receiving.
        /// </summary>
        private byte[] buff_back = new byte[1];
        /// <summary>
        /// Chunk size for file data and the largest single read taken for a name or size message.
        /// </summary>
        private const int buff_size = 10000;

        public void filebackup_restorefile(string _title, TcpClient nc, NetworkStream sss)
        {
            FileStream fs = null;
            try
            {
                byte[] buff = new byte[buff_size];
                fs = new FileStream(_title, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(fs);
                r.BaseStream.Seek(0, SeekOrigin.Begin);//将discfile的数据流的当前位置设置为从第i个元素开始
                long file_count = fs.Length;//文件稳定大小，纯数据......................
                int readsize = buff_size;
                //--------------------------------------发送文件大小..........................
                if (nc.Client.Connected)
                {
                    byte[] file_para = new byte[buff_size];
                    // UTF-32 uses four bytes per character, so a length of 12345 goes out as 20
                    // bytes; the array allocated above is replaced here.
                    file_para = Encoding.UTF32.GetBytes(file_count.ToString().Trim());
                    nc.Client.Send(file_para);
                }
                // Blocks until the peer acknowledges the size before any data is sent.
                sss.Read(buff_back, 0, 1);
                //--------------------------------------发送文件数据..........................
                if (file_count > 0)//判断是否为已经更新过的文件
                {
                    while (true)
                    {
                        // A short read marks the end: a 25000-byte file goes as 10000, 10000,
                        // 5000; a 20000-byte file ends with a further read of 0 bytes.
                        readsize = r.Read(buff, 0, buff.Length);//readsize记录实际读取的状态...........
                        byte[] buff_copy = new byte[readsize];
                        Array.Copy(buff, 0, buff_copy, 0, readsize);
                        if (nc.Client.Connected)
                        {
                            nc.Client.Send(buff_copy);
                        }
                        if (readsize < buff_size) break;
                    }
                    // Waits for the peer's ack after the last chunk; zero-length files skip both
                    // the data and this wait.
                    sss.Read(buff_back, 0, 1);
                }
                //--------------------------------------关闭一切打开的文件-----------------------------
                fs.Close();
                r.Close();
                nc.Close();
            }
            catch (System.Exception e)
            {
                Dabase_Class.Dabase_Class.write_log("ES011:" + e.Message.ToString());
                if (fs != null) fs.Close();
                nc.Close();
            }

        }

        public void filebackup_oper(string _title, TcpClient nc, NetworkStream sss)
        {
            FileStream fs = null;
            try
            {
                //对端命令操作进行过滤................
                if (_title.Trim() != "noset")
                {
                    if (_title.Trim().IndexOf("ren,") == 0)
                    {
                        // For "ren,a.txt,b.txt" the source is the text from index 4 to the next
                        // comma ("a.txt") and the target everything after the last comma
                        // ("b.txt").
                        string from_path = _title.Trim().Substring(4, _title.Trim().IndexOf(",", 4) - 4);
                        string to_path = _title.Trim().Substring(_title.Trim().LastIndexOf(",") + 1, _title.Trim().Length - _title.Trim().LastIndexOf(",") - 1);
                        if (File.Exists(from_path.Trim()))
                        {
                            try
                            {
                                // Copies rather than moves, so the source stays; an existing
                                // target throws and is logged as ES012 without stopping the
                                // method.
                                File.Copy(from_path, to_path.Trim());
                            }
                            catch (Exception e) { Dabase_Class.Dabase_Class.write_log("ES012:" + e.Message.ToString()); }
                        }
                    }
                    if (_title.Trim().IndexOf("cir,") == 0)
                    {
                        // Everything after the "cir," prefix is taken as the directory path, and
                        // CreateDirectory also creates any missing parents.
                        string dir = _title.Trim().Replace("cir,", "");
                        Directory.CreateDirectory(dir);
                    }
                    if (_title.Trim().IndexOf("rir,") == 0)
                    {
                        // "rir,src,dst" is split the same way as "ren," and copies the whole
                        // directory tree when the source exists.
                        string path1 = _title.Trim().Substring(4, _title.Trim().IndexOf(",", 4) - 4);
                        string path2 = _title.Trim().Substring(_title.Trim().LastIndexOf(",") + 1, _title.Trim().Length - _title.Trim().LastIndexOf(",") - 1);
                        if (Directory.Exists(path1.Trim()))
                        {//源文件必须存在.......
                            DirectoryInfo sourceInfo = new DirectoryInfo(path1);
                            DirectoryInfo targetInfo = new DirectoryInfo(path2.Trim());
                            CopyDirectory(sourceInfo, targetInfo);
                        }
                    }
                }
                else
                {
                    //--------------------------------获取文件路径并创建之......
                    byte[] para_name = new byte[buff_size];
                    // The name is taken from a single Read and decoded as UTF-32, matching the
                    // sender's encoding.
                    int readsize = sss.Read(para_name, 0, buff_size);
                    byte[] buff_copy = new byte[readsize];
                    Array.Copy(para_name, 0, buff_copy, 0, readsize);
                    string para_file_name = Encoding.UTF32.GetString(buff_copy);
                    // Acknowledges the name so the sender moves on to the size.
                    nc.Client.Send(buff_back);
                    //------------------------------------
                    string filename = para_file_name;
                    // The old file is deleted first because FileMode.CreateNew throws on an
                    // existing file.
                    if (File.Exists(filename)) File.Delete(filename);
                    // Creates any missing parent directories of the received path.
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    //新建............................
                    fs = new FileStream(filename, FileMode.CreateNew, FileAccess.Write);
                    BinaryWriter w = new BinaryWriter(fs);
                    //--------------------------------------------
                    int buff_len = buff_size;
                    //--------------------------------获取文件大小............
                    byte[] buff_para = new byte[buff_size];
                    int readsize1 = sss.Read(buff_para, 0, buff_size);
                    byte[] buff_copy1 = new byte[readsize1];
                    Array.Copy(buff_para, 0, buff_copy1, 0, readsize1);
                    string file_size = Encoding.UTF32.GetString(buff_copy1);
                    nc.Client.Send(buff_back);
                    //--------------------------------开始传送文件数据.........
                    byte[] buff_long = new byte[buff_size];//存储较大数据做操作的容器.................
                    Int64 long_count = 0;
                    // For a size of 0 no data is read and no final ack is sent, leaving an empty
                    // file.
                    if (Convert.ToInt64(file_size.ToString().Trim()) > 0)
                    {//判断是否为已经更新过的文件,长度为零的文件不需读取............
                        while (true)
                        {
                            // Stops when the stream returns 0 or once the byte count reaches the
                            // announced size.
                            buff_len = sss.Read(buff_long, 0, buff_size);
                            if (buff_len <= 0) break;
                            w.Write(buff_long, 0, buff_len);
                            long_count += buff_len;
                            if (long_count >= Convert.ToInt64(file_size)) break;
                        }
                        // Final ack tells the sender all data has arrived.
                        nc.Client.Send(buff_back);
                    }
                    fs.Flush();
                    w.Close();
                    fs.Close();
                }
                nc.Close();
            }
            catch (System.Exception e)
            {
                Dabase_Class.Dabase_Class.write_log("ES012:" + e.Message.ToString());
                if (fs != null) fs.Close();
                nc.Close();
            }
        }

        /// <summary>
        /// Recursively copies files then subdirectories, creating each destination folder on the
        /// way and overwriting files that already exist.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        { //拷贝文件夹和子文件
            if (!destination.Exists)
            {
                destination.Create();
            }
            FileInfo[] files = source.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            }
            DirectoryInfo[] dirs = source.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                string destinationDir = Path.Combine(destination.FullName, dir.Name);
                CopyDirectory(dir, new DirectoryInfo(destinationDir));
            }
        }
    }
}
