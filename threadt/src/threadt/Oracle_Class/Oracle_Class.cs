/*
 * Runs a batch script from the application folder and receives a file pushed over TCP with the
 * same handshake as the backup receiver: name, ack, size, ack, data until the size is reached,
 * ack. After a successful receipt it can record a slot name in a flag file beside the path given
 * in flag. createdir creates each ancestor directory of a path one level at a time.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;

namespace threadt.Oracle_Class
{
    public class Oracle_Class
    {
        private byte[] buff_back = new byte[1];
        private const int buff_size = 10000;
        private Public_Function buff_process = new Public_Function();

        public void close_oracle()
        {
            // The script lives in the ex folder under the application's startup directory.
            ex(Application.StartupPath + "\\ex\\close.bat");
        }

        private void ex(string path_file_bat)
        {
            try
            {
                // Process类表示一个正在系统上运行的进程................
                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                cmd.StartInfo.FileName = path_file_bat;
                // Shell execution must be off for the standard streams to be redirected.
                cmd.StartInfo.UseShellExecute = false;// 不使用系统外壳程序启动 
                cmd.StartInfo.RedirectStandardInput = true;//重定向输入 
                cmd.StartInfo.RedirectStandardOutput = true; //重定向标准输出
                cmd.StartInfo.RedirectStandardError = true;//重定向错误输出 
                cmd.StartInfo.CreateNoWindow = true;//不显示窗口
                cmd.Start();
                // Starts asynchronous reads of both redirected streams; with no handlers attached
                // the text is discarded.
                cmd.BeginOutputReadLine();
                cmd.BeginErrorReadLine();
                cmd.WaitForExit(); //等待程序执行完退出进程
                cmd.Close();
            }
            catch (System.Exception e)
            {
                Dabase_Class.Dabase_Class.write_log("ES019:" + e.Message.ToString());
            }
        }

        public void get_dbs_file(TcpClient dbs_nc, NetworkStream dbs_sss, string flag)
        {
            FileStream fs = null;
            try
            {
                //比内存大的文件进行读取................
                //--------------------------------------------首先获取文件名......................
                string para_file_name = buff_process.get_NS_str(dbs_sss, buff_size);
                dbs_nc.Client.Send(buff_back);
                para_file_name = para_file_name.Trim();
                //------------------------------------------删除重名的文件............................
                if (File.Exists(para_file_name)) File.Delete(para_file_name);
                //---------------------------------------------新建文件............................
                fs = new FileStream(para_file_name, FileMode.CreateNew, FileAccess.Write);
                BinaryWriter w = new BinaryWriter(fs);
                //---------------------------------------------获取文件大小-------------------------
                string file_size = buff_process.get_NS_str(dbs_sss, buff_size);
                dbs_nc.Client.Send(buff_back);
                //---------------------------------------------将数据写入文件......................
                byte[] buff_long = new byte[buff_size];
                int readsize = buff_size;
                Int64 long_count = 0;
                // A size of 0 skips both the data loop and the final ack, leaving an empty file.
                if (Convert.ToInt64(file_size.ToString().Trim()) > 0)
                {
                    while (true)
                    {
                        readsize = dbs_sss.Read(buff_long, 0, buff_size);
                        if (readsize <= 0) break;
                        w.Write(buff_long, 0, readsize);
                        long_count += readsize;
                        // Counting received bytes against the announced size ends the loop without
                        // waiting for the peer to close.
                        if (long_count >= Convert.ToInt64(file_size)) break;//当接受完毕时退出................
                    }
                    dbs_nc.Client.Send(buff_back);//反馈消息..................
                }
                //------------------关闭一切打开的文件-----------------------------
                fs.Flush();
                w.Close();
                fs.Close();
                dbs_nc.Close();
                //--------------------------------------锁定灾备数据库刷新状态.........
                if (flag.Trim() != "")
                {
                    // For flag "D:\bak\slot2", slot is "slot2" and "slot2" is written to
                    // "D:\bak\flag"; a flag with no backslash makes Substring(0, -1) throw, which
                    // is logged as ES017 after the file was already saved.
                    string slot = flag.Trim().Substring(flag.Trim().LastIndexOf("\\") + 1);
                    string flag_dir = flag.Trim().Substring(0, flag.Trim().LastIndexOf("\\"));
                    File.WriteAllText(flag_dir + "\\flag", slot);
                }
                //-----------------------------------------------
                Public_Function.write_log("接收到oracle备份集..." + para_file_name.Trim());
            }
            catch (System.Exception e)
            {
                Dabase_Class.Dabase_Class.write_log("ES017:" + e.Message.ToString());
                if (fs != null) fs.Close();
                dbs_nc.Close();
            }

        }

        //--------------------------------------------创建目录，如果没有该目录的话......................
        public void createdir(string dir)
        {
            // For "C:\a\b\c" this creates "C:", "C:\a" and "C:\a\b"; the part after the last
            // backslash is only created when the path ends with one.
            int index = 0;
            while (index < dir.Length)
            {
                // Once no backslash remains past index, the loop just steps to the end; failures
                // for a single level are swallowed.
                if (dir.IndexOf("\\", index) >= 0)
                {
                    try
                    {
                        string sdir = dir.Substring(0, dir.IndexOf("\\", index));
                        if (!Directory.Exists(sdir)) Directory.CreateDirectory(sdir);
                        index = dir.IndexOf("\\", index);
                    }
                    catch { }
                }
                index += 1;
            }
        }

    }
}
