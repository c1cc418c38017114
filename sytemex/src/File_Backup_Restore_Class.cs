using System;
using System.Text;
using System.Net.Sockets;
using System.Management;
using System.IO;

public class File_Backup_Restore_Class
{
    //packet size for buffering sent file content
    private const int buff_size = 10000;
    private long m_totalSize = 1; // size in bytes of the file
    private string myDbname = "";
    private string m_desFileName = ""; // backup file name	
    private byte[] m_buff = new byte[buff_size];
    byte[] backbuff = new byte[1] { 0x01 };


    #region constructor
    public File_Backup_Restore_Class()
    {

    }
    #endregion


    #region restore file
    //source Path is previous full path name with filename,fileInfo is backup file name's path		
    public void restorefile(string sourcefileinfo, string fileinfo,string remoteip,string port)
    {
        TcpClient clientSocket = new TcpClient();
        FileStream fs = null;
        BinaryWriter w = null;

        try //connect with other host
        {

            clientSocket.Client.Connect(remoteip, Convert.ToInt32(port));
            NetworkStream serverStream = clientSocket.GetStream();
            if (clientSocket.Client.Connected)
            {
                byte[] SendingMsg = new byte[buff_size];
                // UTF-32 uses four bytes per character, so "abc" is sent as 12 bytes.
                SendingMsg = System.Text.Encoding.UTF32.GetBytes(sourcefileinfo.Trim());
                clientSocket.Client.Send(SendingMsg);
            }

            //first of all, receiving confirmation
            byte[] rbuffer = new byte[1];
            // This byte is read but its value is never checked.
            serverStream.Read(rbuffer, 0, 1);

            //check file exist or not,if file exist delete this file.	
            if (File.Exists(fileinfo))
            {
                try
                {
                    File.Delete(fileinfo);
                }
                catch
                {
                }
            }
            //make a backupfile with name fileinfo		
            int intRead = buff_size;

            // CreateNew throws if the old file could not be deleted above; the outer catch then
            // logs it.
            fs = new FileStream(fileinfo, FileMode.CreateNew, FileAccess.Write);
            w = new BinaryWriter(fs);

            byte[] buffer = new byte[buff_size];
            // The size arrives as UTF-32 text in a single read, so it must come alone. "2048" is
            // 16 bytes.
            int csize = serverStream.Read(buffer, 0, buff_size);
            byte[] bbuf = new byte[csize];
            Array.Copy(buffer, 0, bbuf, 0, csize);
            string filesizes = Encoding.UTF32.GetString(bbuf);
            // The one-byte acknowledgment tells the sender to start sending the contents.
            clientSocket.Client.Send(backbuff);

            //then receive file content and write to m_stream		
            byte[] m_buff = new byte[buff_size];
            long total_read = 0;
            // A size of zero or less writes an empty file and sends no second acknowledgment.
            // Non-numeric text throws and is logged.
            if (Convert.ToInt64(filesizes.ToString().Trim()) > 0)
            {
                do
                {
                    intRead = serverStream.Read(m_buff, 0, buff_size);
                    if (intRead <= 0)
                    {
                        break;
                    }
                    w.Write(m_buff, 0, intRead);
                    total_read += intRead;
                } while (total_read < Convert.ToInt64(filesizes)); //if End of file not reached
                // until total size of file is read
                clientSocket.Client.Send(backbuff);
            }
            fs.Flush();
            w.Close();
            fs.Close();
            clientSocket.Close();
        }
        catch (Exception ex)
        {
            DbHelper.write_log(ex.Message.ToString());
        }
        finally
        {
            // A failed transfer still releases the partial file and the connection.
            if (w != null) w.Close();
            if (fs != null) fs.Close();
            clientSocket.Close();
        }

    }
    #endregion

}
