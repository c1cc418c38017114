using System;
using System.IO;
using System.Net.Sockets;

namespace threadt.Dabase_Class
{
    /// <summary>
    /// The standby's side of the database jobs: receives mirror and backup files, restores the
    /// mirrors into this server's SQL Server, and keeps which databases are mirrored from where.
    /// </summary>
    public class Dabase_Class
    {
        private byte[] buff_back = new byte[1];
        private const int buff_size = 10000;
        private Public_Function buff_process = new Public_Function();

        public static void write_log(string info)
        {
            Public_Function.write_log(info);
        }

        /// <summary>
        /// Receives one file (name, ack, size, ack, data, ack). flag 1: a full mirror "db.qm",
        /// restored over db with its two logical files moved beside it, left restoring; flag 2: a
        /// differential "dbz.qm", restored over it, left restoring; flags 3 and 4: a backup set,
        /// only kept. The connection closes (in MyTask) once the restore is done.
        /// </summary>
        public void get_dbs_file(TcpClient nc, NetworkStream sss, int flag, string mdf_name, string ldf_name)
        {
            string file_name = "";
            try
            {
                file_name = buff_process.get_NS_str(sss, buff_size).Trim();
                nc.Client.Send(buff_back);
                string dir = Path.GetDirectoryName(file_name);
                if (dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
                long file_size = Convert.ToInt64(buff_process.get_NS_str(sss, buff_size).Trim());
                nc.Client.Send(buff_back);
                using (FileStream fs = new FileStream(file_name, FileMode.Create, FileAccess.Write))
                {
                    byte[] buff = new byte[buff_size];
                    long count = 0;
                    while (count < file_size)
                    {
                        int readsize = sss.Read(buff, 0, buff_size);
                        if (readsize <= 0) break;
                        fs.Write(buff, 0, readsize);
                        count += readsize;
                    }
                }
                if (file_size > 0) nc.Client.Send(buff_back);
            }
            catch (Exception e)
            {
                write_log("ES001:" + e.Message);
                return;
            }
            try
            {
                string dir = Path.GetDirectoryName(file_name);
                string name = Path.GetFileName(file_name);
                local m_data = new local();
                if (flag == 1)
                {
                    string db = name.Substring(0, name.Length - ".qm".Length);
                    m_data.ENQCC("RESTORE DATABASE " + quoted(db) + " FROM DISK='" + text(file_name) + "' WITH MOVE '" + text(mdf_name) + "' TO '" + text(dir + "\\" + db + ".mdf")
                        + "', MOVE '" + text(ldf_name) + "' TO '" + text(dir + "\\" + db + "_log.ldf") + "', NORECOVERY, REPLACE");
                    write_log("restored full mirror " + file_name);
                }
                if (flag == 2)
                {
                    string db = name.Substring(0, name.Length - "z.qm".Length);
                    m_data.ENQCC("RESTORE DATABASE " + quoted(db) + " FROM DISK='" + text(file_name) + "' WITH NORECOVERY");
                    write_log("restored differential " + file_name);
                }
            }
            catch (Exception e)
            {
                write_log("ES002:" + e.Message);
            }
        }

        /// <summary>Brings the mirror named by its differential file "dbz.qm" online.</summary>
        public void restore_sync_db(string path, string mdf_name, string ldf_name)
        {
            try
            {
                string name = Path.GetFileName(path.Trim());
                string db = name.Substring(0, name.Length - "z.qm".Length);
                new local().ENQCC("RESTORE DATABASE " + quoted(db) + " WITH RECOVERY");
                write_log("brought online " + db);
            }
            catch (Exception e)
            {
                write_log("ES003:" + e.Message);
            }
        }

        /// <summary>Records that each database of the comma list is mirrored from ip, with the time.</summary>
        public void set_sync_dbs_state(string dbs, string ip)
        {
            sys_data_class state = new sys_data_class();
            foreach (string db in dbs.Split(','))
            {
                if (db.Trim() == "") continue;
                state.ENQ("delete from dbs_state where dbname=? and ip=?", db.Trim(), ip.Trim());
                state.ENQ("insert into dbs_state(dbname,ip,sync_time) values(?,?,?)", db.Trim(), ip.Trim(), DateTime.Now.ToString());
            }
        }

        /// <summary>"1" when every database of the comma list has a record from ip, else "0".</summary>
        public string get_sync_dbs_state(string dbs, string ip)
        {
            sys_data_class state = new sys_data_class();
            foreach (string db in dbs.Split(','))
            {
                if (db.Trim() == "") continue;
                if (state.GetFieldValue("select dbname from dbs_state where dbname=? and ip=?", "dbname", db.Trim(), ip.Trim()) == "")
                    return "0";
            }
            return "1";
        }

        private static string quoted(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string text(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
