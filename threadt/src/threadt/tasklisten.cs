using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace threadt
{
    /// <summary>
    /// The standby server's start: listens on the configured port and hands each connection from
    /// an allowed address to MyTask.Worker on a thread of its own.
    /// </summary>
    public class tasklisten
    {
        public static string tmp_path = ConfigurationManager.AppSettings["tmp_path"] ?? "";
        /// <summary>The addresses of the main programs it serves (setting allow_ip, a comma list); others are closed unheard.</summary>
        public static string[] allow_ip = (ConfigurationManager.AppSettings["allow_ip"] ?? "127.0.0.1").Replace(" ", "").Split(',');

        static void Main(string[] args)
        {
            set_culture();
            if (tmp_path != "") System.IO.Directory.CreateDirectory(tmp_path);
            open_state(System.Windows.Forms.Application.StartupPath + "\\sys_data.mdb");
            TcpListener listener = start(IPAddress.Parse(ConfigurationManager.AppSettings["listen_ip"]), Convert.ToInt32(ConfigurationManager.AppSettings["port"]));
            Public_Function.write_log("listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener start(IPAddress ip, int port)
        {
            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    if (Array.IndexOf(allow_ip, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString()) < 0)
                    {
                        Public_Function.write_log("refused " + client.Client.RemoteEndPoint);
                        client.Close();
                        continue;
                    }
                    new Thread(new ThreadStart(new MyTask(client).Worker)) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return listener;
        }

        /// <summary>The standby's own state (which databases are mirrored from where).</summary>
        public static void open_state(string mdb_file)
        {
            sys_data_class.connnn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdb_file;
            try { new sys_data_class().ENQ("create table dbs_state(dbname varchar(255), ip varchar(50), sync_time varchar(50))"); }
            catch (Exception) { }
        }

        /// <summary>
        /// Both programs write DateTime.Now.ToString() into names and SQL and expect the Chinese
        /// Windows format of their time: yyyy-M-d H:mm:ss.
        /// </summary>
        public static void set_culture()
        {
            CultureInfo c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            c.DateTimeFormat.DateSeparator = "-";
            c.DateTimeFormat.ShortDatePattern = "yyyy-M-d";
            c.DateTimeFormat.LongTimePattern = "H:mm:ss";
            c.DateTimeFormat.ShortTimePattern = "H:mm";
            CultureInfo.DefaultThreadCurrentCulture = c;
            Thread.CurrentThread.CurrentCulture = c;
        }
    }
}
