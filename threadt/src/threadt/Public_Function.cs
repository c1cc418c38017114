using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace threadt
{
    /// <summary>
    /// Message exchange with the clients: each string travels as UTF-32 bytes, one message per
    /// read, answered by a one-byte ack where the handler waits for one.
    /// </summary>
    public class Public_Function
    {
        private static readonly object log_lock = new object();

        public string get_NS_str(NetworkStream sss, int buff_size)
        {
            byte[] buff = new byte[buff_size];
            int readsize = sss.Read(buff, 0, buff_size);
            return Encoding.UTF32.GetString(buff, 0, readsize);
        }

        public void Send_tcpc_Client(TcpClient nc, int buff_size, string info)
        {
            if (nc.Client.Connected)
                nc.Client.Send(Encoding.UTF32.GetBytes(info));
        }

        public static void write_log(string info)
        {
            try
            {
                lock (log_lock)
                    File.AppendAllText(Application.StartupPath + "\\threadt.log", DateTime.Now.ToString() + " " + info + Environment.NewLine);
            }
            catch { }
        }
    }
}
