/*
 * Backs up each named SQL Server database to a temporary file, streams that file to the connected
 * peer, then deletes it. For each database the exchange runs in this order: a header carrying the
 * remote path and the logical data and log file names, a one-byte acknowledgement, the byte
 * length, another acknowledgement, the raw bytes in chunks, and one more acknowledgement if the
 * file wasn't empty. A failure on one database is logged and the loop moves on to the next. The
 * end marker is sent once the loop finishes.
 */
namespace threadt.Db_Sync_Class
{
    using System;
    using System.Collections;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using threadt.Dabase_Class;
    public class Db_Sync_Class
    {
        /// <summary>
        /// One-byte buffer reused for every acknowledgement read from the peer; its contents are
        /// never inspected here.
        /// </summary>
        private byte[] buff_back = new byte[1];
        /// <summary>
        /// Message size handed to Send_tcpc_Client, and also the chunk size for file data.
        /// </summary>
        private const int buff_size = 10000;
        Public_Function buff_process = new Public_Function();
        public Db_Sync_Class()
        { }

        public void DataBase_Sync_Send(TcpClient nc, NetworkStream sss, ArrayList DataBase_list, string _des)
        {
            for (int i = 0; i < DataBase_list.Count; i++)
            {
                FileStream fs = null;
                try
                {
                    #region 备份数据库


                    local m_data = new local();
                    // Bracket-quotes the name with any ']' doubled, so a]b becomes [a]]b]; the
                    // backup path literal on the next line doubles single quotes in the same way.
                    string dbs_quoted = "[" + DataBase_list[i].ToString().Trim().Replace("]", "]]") + "]";
                    m_data.ENQCC("backup database " + dbs_quoted + " to disk='" + (tasklisten.tmp_path + "\\" + DataBase_list[i].ToString().Trim() + ".bk").Replace("'", "''") + "'");
                    // Logical file names are looked up in the database's own sysfiles, matching
                    // rows whose physical filename contains 'mdf' or 'ldf'.
                    String dbs_mdf = m_data.GetMasterFieldValue("SELECT name FROM " + dbs_quoted + ".dbo.sysfiles WHERE (CHARINDEX('mdf', filename) > 0)", "name").Trim();
                    String dbs_ldf = m_data.GetMasterFieldValue("SELECT name FROM " + dbs_quoted + ".dbo.sysfiles WHERE (CHARINDEX('ldf', filename) > 0)", "name").Trim();
                    #endregion
                    String source_new = tasklisten.tmp_path + "\\";
                    string backup_file = tasklisten.tmp_path + "\\" + DataBase_list[i].ToString().Trim() + ".bk";
                    // Swaps the temp directory prefix for _des; because backup_file is lowercased
                    // first, the whole remote path arrives in lowercase.
                    string r_path = backup_file.ToLower().Trim().Replace(source_new.ToLower().Trim(), _des);
                    //--------------------传送数据库文件---------------------
                    BinaryReader r;
                    fs = new FileStream(backup_file, FileMode.Open, FileAccess.Read);
                    r = new BinaryReader(fs);
                    r.BaseStream.Seek(0, SeekOrigin.Begin);

                    if (nc.Client.Connected == true)
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, r_path + "[mdf]" + dbs_mdf + "[ldf]" + dbs_ldf);
                    }
                    // Blocks until the peer acknowledges the header before the length is sent.
                    sss.Read(buff_back, 0, 1);
                    //我们必须获得用户要传送的文件长度 
                    Int64 length;
                    length = fs.Length;
                    if (nc.Client.Connected == true)
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, length.ToString().Trim());
                    }
                    sss.Read(buff_back, 0, 1);

                    Int64 n = 0;
                    int len_read = buff_size;
                    byte[] bbuff = new byte[buff_size];
                    if (length > 0)
                    {
                        // Reading stops after the first chunk shorter than 10000 bytes. A
                        // 25000-byte file goes as 10000, 10000 and 5000 bytes, while a 20000-byte
                        // file ends with a zero-byte read and an empty send.
                        while (len_read >= buff_size)
                        {
                            len_read = r.Read(bbuff, 0, bbuff.Length);
                            byte[] bbuff_real = new byte[len_read];
                            System.Array.Copy(bbuff, 0, bbuff_real, 0, len_read);
                            //发送服务器
                            if (nc.Client.Connected == true)
                            {
                                nc.Client.Send(bbuff_real);
                                n++;
                            }
                        }
                        // One acknowledgement covers the whole file, not each chunk.
                        sss.Read(buff_back, 0, 1);
                    }

                    fs.Close();
                    r.Close();
                    try
                    {
                        // Deletion failures are ignored so that the next database still runs.
                        System.IO.File.Delete(backup_file);
                    }
                    catch
                    {

                    }
                }
                catch (Exception e)
                {
                    // The normal close was skipped, so the stream is closed here; the backup file
                    // stays on disk.
                    threadt.Dabase_Class.Dabase_Class.write_log("ES010:" + e.Message.ToString());
                    if (fs != null) fs.Close();
                }
            }
            if (nc.Client.Connected == true)
            {
                buff_process.Send_tcpc_Client(nc, buff_size, "[*end*]");
            }
        }
    }

}
