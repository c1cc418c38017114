/*
 * Carries out file jobs described by tagged strings: deleting a path, copying or moving a path to
 * a backup location, importing a backup back, and purging aged backup folders. file_copy_oper and
 * file_copy_import cut a source and a destination out of the string, let createdir build the
 * destination's parent folders, then copy with File.Copy or the recursive CopyDirectory. Clear_Dir
 * walks a backup root and, for each folder old enough, restores its first subfolder through
 * copydir and DirSearch, deletes the paths listed in its delback_tmp.log, deletes the folder, and
 * then has del drop its line from backupdir.log. Most failures are caught and either logged with
 * an ES code or ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using threadt.Dabase_Class;
using System.Windows.Forms;

namespace threadt.File_Del_Copy
{
    public class File_Oper_Class
    {
        private  const Int32 buff_size = 10000;
        private byte[] buff_back = new byte[1] ;
        private Public_Function buff_process = new Public_Function();
        //删除文件
        public void file_clear_oper(string titleinfotemp)
        {

            // The path is checked as a file and then as a folder, and each delete failure is
            // swallowed, so the caller cannot tell whether anything was removed.
            if (File.Exists(titleinfotemp) == true)
            {
                Public_Function.write_log("删除文件:" + titleinfotemp.Trim());
                try
                {
                    File.Delete(titleinfotemp);
                }
                catch { }
                
            }

            if (Directory.Exists(titleinfotemp) == true)
            {

                Public_Function.write_log("删除目录:" + titleinfotemp.Trim());
                try
                {

                    Directory.Delete(titleinfotemp, true);
                }
                catch { }
            }

        }
        //删除文件，并且将该文件复制到需要备份地方
        public void file_copy_oper(string titleinfotemp)
        {
            string titleinfo = titleinfotemp.Replace("[file_copy_info]", "");
            // The string is cut at marker offsets, where 11 and 13 are the lengths of
            // "[dest_path]" and "[keep_backup]". For
            // "C:\a.txt[dest_path]D:\bk\a.txt[keep_backup]2" this gives s_path "C:\a.txt", d_path
            // "D:\bk\a.txt" and keep_backup "2". If a marker is absent, IndexOf returns -1 and
            // Substring throws here, before any try block.
            string s_path = titleinfo.Substring(0, titleinfo.IndexOf("[dest_path]"));
            string d_path = titleinfo.Substring(titleinfo.IndexOf("[dest_path]") + 11, titleinfo.IndexOf("[keep_backup]") - titleinfo.IndexOf("[dest_path]") - 11);
            string keep_backup = titleinfo.Substring(titleinfo.IndexOf("[keep_backup]") + 13);

            //该文件是文件
            if (System.IO.File.Exists(s_path) == true)
            {
                //处理原始目录
                try
                {

                    createdir( d_path);
                    // There is no overwrite flag, so an existing destination file throws and the
                    // catch below ignores it. The source is then kept, because the delete is
                    // reached only after a successful copy.
                    System.IO.File.Copy(s_path, d_path);
                    //备份方式为2需要删除就文件
                    if (keep_backup.Trim() == "2")
                    {
                        try
                        {
                            System.IO.File.Delete(s_path);
                        }
                        catch (Exception ex)
                        {
                            Dabase_Class.Dabase_Class.write_log("ES013:" + ex.Message.ToString());

                        }
                    }

                }
                catch { }
            }
            //该文件是目录
            if (System.IO.Directory.Exists(s_path) == true)
            {
                try
                {
                    // createdir only creates the folders before the last backslash. For a copy,
                    // adding "\test" makes d_path itself exist; a move needs d_path not to exist.
                    createdir(keep_backup.Trim() == "2" ? d_path : d_path + "\\" + "test");
                    //备份方式为2需要删除旧文件
                    if (keep_backup.Trim() == "2")
                    {
                        System.IO.Directory.Move(s_path, d_path);
                    }
                    else
                    {
                        // Any keep_backup value other than "2" copies the tree and leaves the
                        // source in place, overwriting files that already exist at the
                        // destination.
                        DirectoryInfo source = new DirectoryInfo(s_path);
                        DirectoryInfo destination = new DirectoryInfo(d_path);
                        CopyDirectory(source, destination);

                    }
                }
                catch (Exception ex) { Dabase_Class.Dabase_Class.write_log("ES014:" + ex.Message.ToString()); }
            }

        }
        /// <summary>
        /// Mirrors source into destination depth first: it creates the folder if needed, copies its
        /// files with overwrite, then copies each subfolder into a subfolder of the same name.
        /// Files at the destination that the source lacks are left in place.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            if (!destination.Exists)
            {
                destination.Create();
            }
            
            // 拷贝文件
            FileInfo[] files = source.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            }

            // 处理子目录  
            DirectoryInfo[] dirs = source.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                string destinationDir = Path.Combine(destination.FullName, dir.Name);
                // 递归  
                CopyDirectory(dir, new DirectoryInfo(destinationDir));
            }
        }
        //创建目录
        private void createdir(string dir)
        {
            // Paths written with "/" are cut at the same places.
            dir = dir.Replace('/', '\\');
            // Each pass finds the next backslash at or after i, creates the prefix up to it and
            // moves i onto that backslash, so the loop's i++ resumes just past it. For
            // "D:\bk\sub\a.txt" the prefixes are "D:", "D:\bk" and "D:\bk\sub", and the final
            // component is not created. After the last backslash, IndexOf returns -1 and the
            // remaining passes do nothing.
            for (int i = 0; i < dir.Length; i++)
            {
                if ((dir.IndexOf("\\", i)) >= 0)
                {
                    try
                    {
                        string dir_temp = dir.Substring(0, (dir.IndexOf("\\", i)));

                        System.IO.Directory.CreateDirectory(dir_temp);  //肯定创建不了出错所以无需处理
                        i = dir.IndexOf("\\", i);
                    }
                    catch { }

                }
            }
        }
        //导入备份文件
        public void file_copy_import(string titleinfotemp)
        {
            // The layout is the same as in file_copy_oper without a keep_backup part: everything
            // after "[dest_path]" is the destination, and the source is not removed.
            string titleinfo = titleinfotemp.Replace("[file_copy_info_import]", "");
            string s_path = titleinfo.Substring(0, titleinfo.IndexOf("[dest_path]"));
            string d_path = titleinfo.Substring(titleinfo.IndexOf("[dest_path]") + 11);


            //该文件是文件
            if (System.IO.File.Exists(s_path) == true)
            {
                //处理原始目录
                try
                {
                    createdir(d_path);
                    // Unlike the backup copy, this one overwrites, so importing replaces an
                    // existing file.
                    System.IO.File.Copy(s_path, d_path, true);
            

                }
                catch (Exception ex) { Dabase_Class.Dabase_Class.write_log("ES016:" + ex.Message.ToString()); }
            }

            //该文件是目录
            if (System.IO.Directory.Exists(s_path) == true)
            {
                try
                {
                    createdir(d_path + "\\" + "test");
                    DirectoryInfo source = new DirectoryInfo(s_path);
                    DirectoryInfo destination = new DirectoryInfo(d_path);
                    CopyDirectory(source, destination);
                    
                }
                catch { }

            }
        }
        /// <summary>
        /// 根据备份的天数清空目录里的文件
        /// </summary>
        /// <param name="p">目录</param>
        /// <param name="day_count">天数</param>
        public void Clear_Dir(string p, string day_count)
        {
            try
            {
                // An exception not caught inside the loop, such as a non-numeric day_count or an
                // unreadable p, ends the whole scan through the outer catch and leaves later
                // folders unprocessed.
                String[] d = Directory.GetDirectories(p);
                for (int f = 0; f < d.Length; f++)
                {
                    // Only subfolders whose full path contains both ';' and '-' after its first
                    // character count as backups. Everything else under p is left alone.
                    if ((d[f].ToString().IndexOf(";") > 0) && (d[f].ToString().IndexOf("-") > 0))
                    {
                        //判断目录时间
                        DirectoryInfo dir = new DirectoryInfo(d[f].ToString());
                        DateTime dt = dir.CreationTime;
                        DateTime currDT = DateTime.Now;
                        TimeSpan os = currDT.Subtract(dt);
                        // Age is measured in fractional days from the folder's creation time and
                        // compared with day_count converted to an integer. For example, a folder
                        // created 7.5 days ago passes when day_count is "7".
                        double totalDays = os.TotalDays;
                        //判断文件时间
                        if (totalDays >= Convert.ToInt32(day_count))
                        {
                            //先执行成功后执行删除老目录操作

                            String[] g = Directory.GetDirectories(d[f].ToString());
                            if (g.Length>0)
                            {
                                // Only the first subfolder is restored, into p under its own name.
                                // Any other subfolders are deleted along with the backup folder. A
                                // backup folder whose restore failed is kept.
                                string  g_path = Path.GetFileName(g[0].ToString());

                                if (!copydir(g[0].ToString(), p + "\\" + g_path)) continue;

                            }
                            // delback_tmp.log lists one path per line. Each path is deleted as a
                            // folder or a file if it still exists, and a failure on one line does
                            // not stop the rest.
                            if (File.Exists(d[f].ToString() + "\\delback_tmp.log"))
                            {
                                ArrayList reslut = read_log_all(d[f].ToString() + "\\delback_tmp.log");
                                for (int i = 0; i < reslut.Count; i++)
                                {
                                    try
                                    {
                                        if (Directory.Exists(reslut[i].ToString().Trim()))
                                            Directory.Delete(reslut[i].ToString().Trim(), true);
                                        if (File.Exists(reslut[i].ToString().Trim()))
                                            File.Delete(reslut[i].ToString().Trim());

                                    }
                                    catch { }
                                }
                            }
                                       
                            try
                            {
                                Directory.Delete(d[f].ToString(), true);
                            }
                            catch { }
                            // The entry is removed from p\backupdir.log even when the folder
                            // delete above failed.
                            del(d[f].ToString(), p + "\\backupdir.log");
                        }
                    }
 
                }
            }
            catch (Exception) { return; }

        }
        //复制备份情况进行转存
        public bool copydir(string dir1, string dir2)
        {
            // dir2 is created first because DirSearch creates only subfolders and needs a root to
            // copy files into.
            Directory.CreateDirectory(dir2);
            return DirSearch(dir1, dir1, dir2);
        }
        private bool DirSearch(string p, string dir1, string dir2)
        {
            try
            {
                string fString;
                // Each destination path is built by replacing every occurrence of dir1 in the
                // source path with dir2. The two log files are skipped by a substring test on the
                // full path, and existing files are overwritten.
                String[] fFile = Directory.GetFiles(p, "*.*");
                for (int f = 0; f < fFile.Length; f++)
                {
                    fString = fFile[f];
                    if ((fString.IndexOf("backupdir.log") < 0) && (fString.IndexOf("delback_tmp.log") < 0))
                        File.Copy(fString, fString.Replace(dir1, dir2), true);
                }
                String[] d = Directory.GetDirectories(p);
                for (int f = 0; f < d.Length; f++)
                {
                    fString = d[f];
                    if (!Directory.Exists(fString.Replace(dir1, dir2)))
                        Directory.CreateDirectory(fString.Replace(dir1, dir2));
                    // The first failure anywhere below is logged as ES018 and returns false up the
                    // recursion, and files copied before it remain.
                    if (!DirSearch(fString, dir1, dir2)) return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Dabase_Class.Dabase_Class.write_log("ES018:" + ex.Message.ToString());
                return false;
            }
        }
        //移除备份记录
        public static void del(string data, string filename)
        {

            try
            {
                // Rewrites filename through a temporary file in the application folder. Every line
                // that differs from data after trimming is kept, so all matching lines are
                // removed, duplicates included.
                StreamWriter objws = File.CreateText(Application.StartupPath + "\\log_tmp.log");
                try
                {
                    StreamReader objSr1 = File.OpenText(filename.Trim());

                    string stringTemp = null;

                    while ((stringTemp = objSr1.ReadLine()) != null)
                    {
                        if ((data.Trim() != stringTemp.Trim()))
                            objws.WriteLine(stringTemp);

                    }
                    objSr1.Close();
                }
                catch (Exception) { }


                // This runs even when reading failed, and in that case the temp file holds only
                // the lines written before the failure, yet it still replaces filename.
                objws.Flush();
                objws.Close();
                System.IO.File.Copy(Application.StartupPath + "\\log_tmp.log", filename.Trim(), true);
                System.IO.File.Delete(Application.StartupPath + "\\log_tmp.log");

            }
            catch { return; }

        }
        /// <summary>
        /// Returns the file's lines in order, untrimmed. A missing file gives an empty list, and a
        /// read error gives the lines read before it.
        /// </summary>
        public static ArrayList read_log_all(string filename)
        {
            ArrayList resutl = new ArrayList();
            try
            {
                if (File.Exists(filename.Trim()))
                {
                    StreamReader objSr1 = File.OpenText(filename.Trim());
                
                    string stringTemp = null;
                    while ((stringTemp = objSr1.ReadLine()) != null)
                    {
                        resutl.Add(stringTemp);
                    }
                    objSr1.Close();
                }
            }
            catch(Exception) { }
            return resutl;
        }
    }
}
