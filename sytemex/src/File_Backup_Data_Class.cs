  /*
   * Runs SQL text against an OLE DB source whose connection string is set at construction. Each
   * public method opens its own connection, runs one statement and closes the connection in a
   * finally block. No connection outlives a call, and calls need no particular order. The query
   * methods return one named field, either from the first row or from every row.
   */
  using System;
using System.Collections;

using System.Data.OleDb;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;

using Microsoft.Win32;
using System.Security.Cryptography;

using System.Net.NetworkInformation;

using System.Management;
using System.ServiceProcess;


public class File_Backup_Data_Class
{
    OleDbDataReader dr;
    OleDbDataAdapter da;
    DataSet ds;
    OleDbCommand cmd;

    string connnn = "";

    public File_Backup_Data_Class(string _conn)
    {
        connnn = _conn;
    }

    public int ExecuteCommand(string sql)
    {

        OleDbConnection CN = new OleDbConnection(connnn);
        CN.Close();
        CN.Open();
        try
        {
            cmd = new OleDbCommand(sql, CN);
            // Zero removes the time limit, so long statements wait until they finish; the returned
            // value is the affected-row count.
            cmd.CommandTimeout = 0;
            return cmd.ExecuteNonQuery();
        }
        finally
        {
            CN.Close();
        }
    }

    public string GetFieldValue(string Sql, string Field)
    {

        OleDbConnection CN = new OleDbConnection(connnn);
        CN.Close();
        CN.Open();

        String Data = "";
        try
        {
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(Sql, CN);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();

            // Only the first row is read; with no rows the empty string is returned.
            if (dr.Read() == true)
            {
                // Values come back as stored: the queued paths keep their case, which a
                // case-sensitive file system needs.
                Data = dr[Field].ToString();
            }
        }
        finally
        {
            CN.Close();
        }

        return Data;
    }

    public ArrayList GetFieldValueList(string Sql, string Field)
    {
        OleDbConnection CN = new OleDbConnection(connnn);
        CN.Close();
        CN.Open();

        ArrayList Data = new ArrayList();
        try
        {
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(Sql, CN);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();

            while (dr.Read() == true)
            {
                // Unlike GetFieldValue, values are lowercased; no rows gives an empty list.
                Data.Add(dr[Field].ToString().ToLower());
            }
        }
        finally
        {
            CN.Close();
        }

        return Data;
    }
}
