/// <summary>Sends the standby a delete, copy or import of stored backup files.</summary>
public class File_Backup_Client_Class
{
    public string send_del_file_info(string ip, string port, string command)
    {
        return new Tran_Client().Send_Test(ip, port, command);
    }
}
