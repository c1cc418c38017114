/*
 * Uploads and downloads single files over FTP. Each call builds one request through request(),
 * which sets binary, passive mode and no keep-alive, and uses the port from ftp_port. Upload logs
 * any failure and returns false. Download instead puts the exception message in status.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

/// <summary>Uploads and downloads files on a standby's FTP server (port: setting ftp_port).</summary>
public class FtpUpDown
{
    /// <summary>
    /// Read once, when the class is first used. A missing setting gives "21".
    /// </summary>
    public static string ftp_port = ConfigurationManager.AppSettings["ftp_port"] ?? "21";
    private string ftp_ip, ftp_user, ftp_psw;

    public FtpUpDown(string ip, string user, string psw)
    {
        ftp_ip = ip;
        ftp_user = user;
        ftp_psw = psw;
    }

    private FtpWebRequest request(string ip, string remote_path, string method)
    {
        string path = remote_path.Replace('\\', '/').Trim('/');
        FtpWebRequest r = (FtpWebRequest)WebRequest.Create("ftp://" + ip + ":" + ftp_port + "/" + path);
        r.Credentials = new NetworkCredential(ftp_user, ftp_psw);
        r.Method = method;
        r.UseBinary = true;
        r.UsePassive = true;
        r.KeepAlive = false;
        return r;
    }

    /// <summary>Puts the local file into the remote folder; false when the server refuses.</summary>
    public bool Upload(string localfile, string remotefolder, string ip)
    {
        try
        {
            // Uses the ip passed in, not the constructor's. Folder "x\y\" with local file
            // "C:\d\f.bak" gives "x/y/f.bak".
            FtpWebRequest r = request(ip, remotefolder.Replace('\\', '/').TrimEnd('/') + "/" + Path.GetFileName(localfile), WebRequestMethods.Ftp.UploadFile);
            byte[] data = File.ReadAllBytes(localfile);
            using (Stream s = r.GetRequestStream()) s.Write(data, 0, data.Length);
            // The upload completes only once the response is fetched.
            r.GetResponse().Close();
            return true;
        }
        catch (Exception e)
        {
            DbHelper.write_log("FTP upload: " + e.Message);
            return false;
        }
    }

    /// <summary>Fetches the remote file into the local folder; status "下载成功" when it did.</summary>
    public void Download(string localfolder, string remotefile, out string status)
    {
        try
        {
            // Uses the constructor's ip.
            FtpWebRequest r = request(ftp_ip, remotefile, WebRequestMethods.Ftp.DownloadFile);
            // FileMode.Create overwrites a local file of the same name.
            using (WebResponse response = r.GetResponse())
            using (Stream s = response.GetResponseStream())
            using (FileStream fs = new FileStream(Path.Combine(localfolder, Path.GetFileName(remotefile.Replace('\\', '/'))), FileMode.Create))
                s.CopyTo(fs);
            status = "下载成功";
        }
        catch (Exception e)
        {
            status = e.Message;
        }
    }
}
