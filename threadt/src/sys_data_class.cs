/*
 * Wraps one OleDb connection built from the static connection string when each instance is
 * created. Every query method closes and reopens that connection, runs one command, and closes it
 * again, so calls never share an open connection. ENQ and GetFieldValue bind positional
 * parameters; results come back as lowercased strings.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

public class sys_data_class
{
    OleDbDataReader dr;
    OleDbDataAdapter da;
    DataSet ds;
    OleDbCommand cmd;

    /// <summary>
    /// Must be assigned before any instance is constructed, because the conn initializer reads it
    /// once per construction; later changes do not reach existing instances.
    /// </summary>
    public static string connnn = "";                    //.............此句很关键
    OleDbConnection conn = new OleDbConnection(connnn);

    public sys_data_class()
    {
    }

    public void ConnClose()
    {
        conn.Close();
    }

    public void ConnOpen()
    {
        conn.Open();
    }

    public int ENQ(string sql, params object[] values)
    {
        conn.Close();
        conn.Open();
        cmd = new OleDbCommand(sql, conn);
        // OleDb ignores parameter names, so values bind to the "?" marks strictly in the order
        // passed.
        foreach (object v in values) cmd.Parameters.AddWithValue("?", v);
        // A timeout of 0 makes the command wait without limit.
        cmd.CommandTimeout = 0;
        int i = cmd.ExecuteNonQuery();
        conn.Close();
        return (i);
    }

    public string GetFieldValue(string Sql, string Field, params object[] values)
    {
        conn.Close();
        conn.Open();
        string Result = "";
        cmd = new OleDbCommand(Sql, conn);
        foreach (object v in values) cmd.Parameters.AddWithValue("?", v);
        dr = cmd.ExecuteReader();
        // Only the first row is read; with no rows the result stays "".
        if (dr.Read())
        {
            Result = dr[Field].ToString().ToLower();
        }
        conn.Close();
        return (Result);
    }

    public System.Collections.ArrayList GetFieldValueList(string Sql, string Field)
    {
        conn.Close();
        conn.Open();
        System.Collections.ArrayList Result = new System.Collections.ArrayList();
        // No parameters are bound here, so Sql must be complete text.
        dr = new OleDbCommand(Sql, conn).ExecuteReader();
        while (dr.Read())
        {
            Result.Add(dr[Field].ToString().ToLower());
        }
        conn.Close();
        return (Result);
    }
}
