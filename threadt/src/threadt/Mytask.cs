/*
 * Serves one accepted TCP connection: it reads a single command string, acknowledges it with one
 * byte, carries out the request and closes the connection. Commands are matched by searching for
 * bracketed tags in a chain of separate ifs rather than else-if, so every branch whose tag appears
 * in the string runs. Listing commands reply with one message per item and wait for a one-byte
 * acknowledgement after each, then finish with "[*end*]". Check and state commands reply with a
 * single message. Several commands pass the socket and stream to helper classes that continue the
 * exchange. An exception that reaches Worker is logged, and the connection is closed in either
 * case.
 */
namespace threadt
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using System.Management;
    using System.ServiceProcess;
    using System.Security.Cryptography;

    using threadt.Db_Sync_Class;
    using threadt.File_Sync_Class;
    using threadt.File_Backup_Class;
    using threadt.File_Del_Copy;
    using threadt.Oracle_Class;
    using threadt.Dabase_Class;

    public class MyTask
    {
        /// <summary>
        /// Size passed to get_NS_str and Send_tcpc_Client for every message.
        /// </summary>
        private const int buff_size = 10000;
        private NetworkStream sss;
        private TcpClient nc;
        /// <summary>
        /// One-byte buffer used both to send this side's acknowledgement and to receive the peer's
        /// acknowledgements.
        /// </summary>
        private byte[] buff_back = new byte[1];
        local m_data = new local();
        Public_Function buff_process = new Public_Function();
        threadt.Dabase_Class.Dabase_Class d_c = new threadt.Dabase_Class.Dabase_Class();
        /// <summary>
        /// The stream is taken once here and shared by Worker and by every helper it calls, so the
        /// client must already be connected when this object is built.
        /// </summary>
        public MyTask(TcpClient _nc)
        {
            nc = _nc;
            sss = nc.GetStream();
        }
        public void Worker()
        {
            try
            {
                string rec = buff_process.get_NS_str(sss, buff_size);//读取buff即客户命令
                // Acknowledges receipt of the command before any work starts.
                nc.Client.Send(buff_back);

                //file operation
                if (rec.Trim().IndexOf("[get_driver]") >= 0)
                {
                    // Roots come back as strings such as C:\ and are filtered and described one by
                    // one.
                    string[] drives = Directory.GetLogicalDrives();
                    for (int i = 0; i < drives.Length; i++)
                    {
                        DriveInfo drive = new DriveInfo(drives[i].ToString().Trim());
                        // Skips CD-ROM drives, network drives and any root whose uppercased name
                        // contains 'A', so C:\ passes and A:\ does not.
                        if (drives[i].ToString().Trim().ToUpper().IndexOf("A") < 0 && drive.DriveType.ToString().ToLower().Trim().IndexOf("cdrom") < 0 && drive.DriveType.ToString().ToLower().Trim().IndexOf("network") < 0)
                        {
                            // If a drive's format or sizes can't be read, the drive is skipped: no
                            // message is sent and no acknowledgement is awaited for it.
                            try
                            {
                                String drive_type = "";
                                // Chinese labels are used for removable disks and for all other
                                // local disks.
                                if (drive.DriveType.ToString().ToLower().Trim().IndexOf("removable") >= 0) drive_type = "可移动磁盘";
                                else drive_type = "本地磁盘";

                                String drive_driveformat = drive.DriveFormat.ToString();
                                String drive_space_use = _size((drive.TotalSize - drive.TotalFreeSpace).ToString());
                                String drive_space_free = _size(drive.TotalFreeSpace.ToString());
                                // A reply looks like
                                // C:\[type]<label>[driveformat]NTFS[use_space]20.0G[freespace]80.0G,
                                // with both sizes formatted by _size.
                                string get_driver = drives[i].ToString().Trim() + "[type]" + drive_type + "[driveformat]" + drive_driveformat + "[use_space]" + drive_space_use + "[freespace]" + drive_space_free;
                                buff_process.Send_tcpc_Client(nc, buff_size, get_driver);
                                sss.Read(buff_back, 0, 1);
                            }
                            catch
                            { }
                        }
                    }
                    // The end marker is sent even when every drive was skipped.
                    buff_process.Send_tcpc_Client(nc, buff_size, "[*end*]");
                }
                if (rec.Trim().IndexOf("[get_path_dir]") >= 0)
                {
                    // The path is the whole command minus the tag and is not trimmed, so any
                    // surrounding whitespace stays in it.
                    string path_dir = rec.Replace("[get_path_dir]", "");
                    string[] tmp_dir = Directory.GetDirectories(path_dir);
                    for (int i = 0; i < tmp_dir.Length; i++)
                    {
                        string tmp_dir_str = tmp_dir[i].ToString().Trim();
                        try
                        {
                            // A subfolder that has subfolders of its own gets the [exists_dir_o]
                            // suffix; a subfolder that can't be listed is dropped without a
                            // message.
                            if (Directory.GetDirectories(tmp_dir_str).Length > 0)
                            {
                                tmp_dir_str += "[exists_dir_o]";
                            }
                            buff_process.Send_tcpc_Client(nc, buff_size, tmp_dir_str.Trim());
                            sss.Read(buff_back, 0, 1);
                        }
                        catch
                        {
                        }
                    }
                    buff_process.Send_tcpc_Client(nc, buff_size, "[*end*]");
                }

                if (rec.Trim().IndexOf("[get_path_file]") >= 0)
                {
                    string path_file = rec.Replace("[get_path_file]", "");
                    // If GetDirectories above or GetFiles here throws, the outer catch ends the
                    // command and no [*end*] is sent.
                    string[] tmp_file = Directory.GetFiles(path_file);
                    for (int i = 0; i < tmp_file.Length; i++)
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, tmp_file[i].ToString().Trim());
                        sss.Read(buff_back, 0, 1);
                    }
                    buff_process.Send_tcpc_Client(nc, buff_size, "[*end*]");
                }


                #region  db
                //db operation
                //----------------------------------------db function-----------------------------------
                #region MS数据库操作 
                if (rec.Trim().IndexOf("[get_mssql_database]") >= 0)
                {
                    ArrayList dbs_all_tmp = new ArrayList();
                    local localdb = new local();
                    // Database names are read from sysdatabases in name order.
                    ArrayList system_value_list = localdb.GetMasterFieldValueList("SELECT name FROM sysdatabases ORDER BY name", "name");
                    for (int i = 0; i < system_value_list.Count; i++)
                    {
                        String dbs_name = system_value_list[i].ToString().Trim();
                        // Names are excluded by substring, so tempdb, master, msdb, model, pubs,
                        // northwind, rcafe and any name that contains one of them, such as
                        // mymodel, are not reported.
                        if (dbs_name.ToLower().IndexOf("tempdb") < 0 && dbs_name.ToLower().IndexOf("master") < 0 && dbs_name.ToLower().IndexOf("msdb") < 0 && dbs_name.ToLower().IndexOf("model") < 0 && dbs_name.ToLower().IndexOf("pubs") < 0 && dbs_name.ToLower().IndexOf("northwind") < 0 && dbs_name.ToLower().IndexOf("rcafe") < 0)
                        {
                            dbs_all_tmp.Add(system_value_list[i].ToString().Trim());
                        }
                    }
                    // The filtered names are collected first, then sent one per message, each
                    // followed by a wait for an acknowledgement.
                    for (int i = 0; i < dbs_all_tmp.Count; i++)
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, dbs_all_tmp[i].ToString().Trim());
                        sss.Read(buff_back, 0, 1);
                    }
                    buff_process.Send_tcpc_Client(nc, buff_size, "[*end*]");
                }
                if (rec.Trim().IndexOf("[get_full_mssql_database]") >= 0)
                {
                    // Expects mdf[]ldf[get_full_mssql_database]; for
                    // a.mdf[]a.ldf[get_full_mssql_database] the names are a.mdf and a.ldf. Without
                    // [] Substring throws and the outer catch ends the command.
                    string mdf_name = rec.Trim().Substring(0, rec.Trim().IndexOf("[]"));
                    string ldf_name = rec.Trim().Substring(rec.Trim().IndexOf("[]") + 2, (rec.Trim().IndexOf("[get_full_mssql_database]") - rec.Trim().IndexOf("[]") - 2));
                    // The number selects the get_dbs_file mode: modes 1 and 2 receive file names,
                    // while modes 3 and 4 below receive empty strings.
                    d_c.get_dbs_file(nc, sss, 1, mdf_name, ldf_name);
                }
                if (rec.Trim().IndexOf("[get_cre_mssql_database]") >= 0)
                {
                    string mdf_name = rec.Trim().Substring(0, rec.Trim().IndexOf("[]"));
                    string ldf_name = rec.Trim().Substring(rec.Trim().IndexOf("[]") + 2, (rec.Trim().IndexOf("[get_cre_mssql_database]") - rec.Trim().IndexOf("[]") - 2));
                    d_c.get_dbs_file(nc, sss, 2, mdf_name, ldf_name);
                }
                if (rec.Trim().IndexOf("[get_full_mssql_backup_db]") >= 0)
                {
                    d_c.get_dbs_file(nc, sss, 3, "", "");
                }
                if (rec.Trim().IndexOf("[get_cre_mssql_backup_db]") >= 0)
                {
                    d_c.get_dbs_file(nc, sss, 4, "", "");
                }
                if (rec.Trim().IndexOf("[restore_sync_db]") >= 0)
                {
                    string mdf_name = rec.Trim().Substring(0, rec.Trim().IndexOf("[]"));
                    string ldf_name = rec.Trim().Substring(rec.Trim().IndexOf("[]") + 2, (rec.Trim().IndexOf("[restore_sync_db]") - rec.Trim().IndexOf("[]") - 2));
                    // 17 is the length of [restore_sync_db], so the text after the tag is passed
                    // as the first argument, together with the two names parsed above.
                    d_c.restore_sync_db(rec.Trim().Substring(rec.Trim().IndexOf("[restore_sync_db]") + 17), mdf_name, ldf_name);
                }
                #endregion
                //----------------------------------------db function-----------------------------------
                #region 同步数据库函数
                if (rec.Trim().IndexOf("[Db_sync_restore][_dbs]") >= 0)
                {
                    // 23 is the length of [Db_sync_restore][_dbs], so this tag must begin the
                    // untrimmed command; the list runs up to [local_path].
                    string _dbs = rec.Substring(23, (rec.IndexOf("[local_path]") - 23));
                    _dbs = _dbs.Replace("[*]", "*");
                    ArrayList src_dbs_list = new ArrayList();
                    string dbs_name = "";
                    // Each name is closed by a '*': a[*]b[*] yields a and b, and any text after
                    // the last '*' is dropped, so the list must end with [*].
                    for (int i = 0; i < _dbs.Length; i++)
                    {
                        if (_dbs.Substring(i, 1) == "*")
                        {
                            src_dbs_list.Add(dbs_name);
                            dbs_name = "";
                        }
                        else
                            dbs_name += _dbs.Substring(i, 1);
                    }
                    // 12 is the length of [local_path]; the rest of the command is the destination
                    // root that DataBase_Sync_Send puts into the remote paths.
                    string _destination = rec.Substring(rec.IndexOf("[local_path]") + 12);
                    Db_Sync_Class.Db_Sync_Class class_k = new Db_Sync_Class.Db_Sync_Class();
                    class_k.DataBase_Sync_Send(nc, sss, src_dbs_list, _destination);
                }
                #endregion
                #region 同步文件夹函数
                if (rec.Trim().IndexOf("[file_sync_oper]") >= 0)
                {
                    File_Sync_Class.File_Sync_Class class_f = new File_Sync_Class.File_Sync_Class();
                    class_f.file_Sync_oper(rec.Replace("[file_sync_oper]", ""), nc, sss);
                }
                if (rec.Trim().IndexOf("[file_sync_restore][_source]") >= 0)
                {
                    // 28 is the length of [file_sync_restore][_source] and 6 is the length of
                    // [_des], so this tag must begin the untrimmed command.
                    string _source = rec.Substring(28, (rec.IndexOf("[_des]") - 28));
                    string _destination = rec.Substring(rec.IndexOf("[_des]") + 6);
                    File_Sync_Class.File_Sync_Class class_f = new File_Sync_Class.File_Sync_Class();

                    // The source is passed both as the folder and as its root, and DirSearch runs
                    // before the final File_Sync_Send call, which carries [*end*] and "dir".
                    class_f.DirSearch(_source, nc, sss, _source, _destination);
                    class_f.File_Sync_Send(nc, sss, _source, _destination, "[*end*]", "dir");
                }
                #endregion
                //---------------------------------------文件备份-----------------------------------
                #region 文件备份
                if (rec.Trim().IndexOf("[file_backup]") >= 0)
                {
                    string rec_file_backup_info = rec.Trim().Replace("[file_backup]", "").Trim();
                    // The inner tag selects a restore; otherwise the remaining text goes to
                    // filebackup_oper.
                    if (rec_file_backup_info.Trim().IndexOf("[file_backup_restore]") >= 0)
                    {
                        File_Backup_Class.File_Backup_Class class_r = new File_Backup_Class.File_Backup_Class();
                        class_r.filebackup_restorefile(rec_file_backup_info.Trim().Replace("[file_backup_restore]", "").Trim(), nc, sss);
                    }
                    else
                    {
                        File_Backup_Class.File_Backup_Class class_b = new File_Backup_Class.File_Backup_Class();
                        class_b.filebackup_oper(rec_file_backup_info.Trim(), nc, sss);
                    }

                }
                #endregion
                //---------------------------------------文件清除-----------------------------------
                #region 文件清除
                if (rec.Trim().IndexOf("[file_del_info]") >= 0)
                {
                    string rec_file_del_info = rec.Trim().Replace("[file_del_info]", "");
                    File_Oper_Class class_r = new File_Oper_Class();
                    // Nothing is sent back for this command.
                    class_r.file_clear_oper(rec_file_del_info);
                }
                #endregion
                //--------------------------------------文件复制-------------------------------------
                #region 文件复制
                if (rec.Trim().IndexOf("[file_copy_info]") >= 0)
                {
                    // Receives the whole trimmed command with its tag. An import command doesn't
                    // reach here, because [file_copy_info_import] has _import where this tag has
                    // its closing bracket.
                    File_Oper_Class class_r = new File_Oper_Class();
                    class_r.file_copy_oper(rec.Trim());
                }
                #endregion
                //--------------------------------------文件导入-------------------------------------
                #region 文件导入
                if (rec.Trim().IndexOf("[file_copy_info_import]") >= 0)
                {
                    File_Oper_Class class_r = new File_Oper_Class();
                    class_r.file_copy_import(rec.Trim());
                }
                #endregion
                //-----------------------------------------oracle数据库部份---------------------------
                #region oracle_create_dir
                if (rec.Trim().IndexOf("[oracle_create_dir]") >= 0)
                {
                    // 19 is the length of [oracle_create_dir], so this tag must begin the trimmed
                    // command.
                    string path = rec.Trim().Substring(19);
                    Oracle_Class.Oracle_Class class_u = new Oracle_Class.Oracle_Class();
                    class_u.createdir(path);
                }
                #endregion

                #region oracle_backup
                if (rec.Trim().IndexOf("[oracle_backup]") >= 0)
                {
                    Oracle_Class.Oracle_Class class_u = new Oracle_Class.Oracle_Class();
                    // 15 is the length of [oracle_backup]; the rest of the command is passed as
                    // the flag.
                    string flag = rec.Trim().Substring(15);
                    class_u.get_dbs_file(nc, sss, flag);
                }
                #endregion
                #endregion

                #region sync_dbs_record_state

                if (rec.Trim().IndexOf("[set_dbs_remote_state]") >= 0)
                {
                    string instr = rec.Trim().Replace("[set_dbs_remote_state]", "");
                    // Expects dbs[*]ip; without [*] Substring throws and the command ends with no
                    // reply.
                    string dbs = instr.Substring(0, instr.IndexOf("[*]"));
                    string ip = instr.Substring(instr.IndexOf("[*]") + 3);
                    Dabase_Class.Dabase_Class class_dbs = new Dabase_Class.Dabase_Class();
                    class_dbs.set_sync_dbs_state(dbs, ip);
                    // Replies ok once set_sync_dbs_state returns; no acknowledgement is awaited.
                    buff_process.Send_tcpc_Client(nc, buff_size, "ok");
                }
                if (rec.Trim().IndexOf("[get_dbs_remote_state]") >= 0)
                {
                    string instr = rec.Trim().Replace("[get_dbs_remote_state]", "");
                    string dbs = instr.Substring(0, instr.IndexOf("[*]"));
                    string ip = instr.Substring(instr.IndexOf("[*]") + 3);
                    Dabase_Class.Dabase_Class class_dbs = new Dabase_Class.Dabase_Class();
                    string check_result = class_dbs.get_sync_dbs_state(dbs, ip);

                    buff_process.Send_tcpc_Client(nc, buff_size, check_result);
                }
                #endregion

                #region 备份恢复前，需要进行的一系列检测

                if (rec.Trim().IndexOf("[Dir_exist_check]") >= 0)
                {
                    string dir = rec.Trim().Replace("[Dir_exist_check]", "").Trim();
                    if (Directory.Exists(dir))
                    {
                        // Existence checks reply with the literal strings true or false.
                        buff_process.Send_tcpc_Client(nc, buff_size, "true");
                    }
                    else
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, "false");
                    }
                }


                if (rec.Trim().IndexOf("[File_exist_check]") >= 0)
                {
                    string file_path = rec.Trim().Replace("[File_exist_check]", "").Trim();
                    if (File.Exists(file_path))
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, "true");
                    }
                    else
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, "false");
                    }
                }


                if (rec.Trim().IndexOf("[Get_File_Md5]") >= 0)
                {
                    string file_path = rec.Trim().Replace("[Get_File_Md5]", "").Trim();
                    if (File.Exists(file_path))
                    {
                        // If the file can't be opened after the existence check, Get_FileMD5
                        // returns an empty string, and that is sent instead of false.
                        buff_process.Send_tcpc_Client(nc, buff_size, Get_FileMD5(file_path));
                    }
                    else
                    {
                        buff_process.Send_tcpc_Client(nc, buff_size, "false");
                    }
                }


                //清空目录
                if (rec.Trim().IndexOf("[dir_clear_info]") >= 0)
                {
                    // Expects [dir_clear_info]dir[***]source: dir is the text before [***], and
                    // source_info is the trimmed text after it.
                    string dir = rec.Trim().Replace("[dir_clear_info]", "");
                    string source_info = rec.Trim().Substring(rec.Trim().IndexOf("[***]") + 5);
                    dir = dir.Substring(0, dir.IndexOf("[***]"));

                    File_Oper_Class class_r = new File_Oper_Class();
                    class_r.Clear_Dir(dir, source_info.Trim());
                }

                #endregion

            }
            catch (Exception ex)
            { Public_Function.write_log(ex.Message); }
            // Runs after success or after a logged exception, so each connection handles exactly
            // one received command string.
            nc.Close();
        }

        #region md5
        /// <summary>
        /// Hashes the file with MD5 while allowing other readers, and returns the 16 bytes as 32
        /// uppercase hex digits without dashes (9E-10-… becomes 9E10…); any failure returns an
        /// empty string.
        /// </summary>
        public string Get_FileMD5(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    byte[] data = md5.ComputeHash(fs);
                    string encrypt = BitConverter.ToString(data);
                    encrypt = encrypt.Replace("-", "");
                    return encrypt;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 容量转化
        public static string _size(String s)
        {
            double db = System.Convert.ToDouble(s);
            double d = 0;
            d = db / 1024;
            String lvalue = db.ToString("0.0") + "B";
            if (d >= 1 && d < 1024)
                lvalue = d.ToString("0.0") + "K";
            d = db / 1024 / 1024;
            if (d >= 1 && d < 1024)
                lvalue = d.ToString("0.0") + "M";
            d = db / 1024 / 1024 / 1024;
            if (d >= 1 && d < 1024)
                lvalue = d.ToString("0.0") + "G";
            d = db / 1024 / 1024 / 1024 / 1024;
            if (d >= 1 && d < 1024)
                lvalue = d.ToString("0") + "T";
            return lvalue;
        }
        #endregion
    }
}
