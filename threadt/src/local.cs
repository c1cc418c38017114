/*
 * Runs SQL Server statements and reads single columns on either the program's database or master.
 * Each call opens its own connection from one of two connection strings, builds a command with
 * positional parameters, runs it and closes the connection. Reads turn each row's named column
 * into a string.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;

/// <summary>
/// The programs' SQL Server access: ENQ and GetFieldValue* on the program's own database,
/// ENQCC and GetMaster* on master. Connection strings are the settings "local" and "master".
/// New SQL passes its values as @p0, @p1, ... through the overloads with values.
/// </summary>
public class local
{
    /// <summary>
    /// Read once when the class is first used; a missing setting leaves an empty string.
    /// </summary>
    public static string conn_str = setting("local");
    public static string master_conn_str = setting("master");

    private static string setting(string name)
    {
        ConnectionStringSettings s = ConfigurationManager.ConnectionStrings[name];
        return s == null ? "" : s.ConnectionString;
    }

    public int ENQ(string sql, params object[] values)
    {
        return execute(conn_str, sql, values);
    }

    public string GetFieldValue(string sql, string field, params object[] values)
    {
        // Stops after the first row; with no rows the result is "", the same as a NULL value,
        // since DBNull prints as "".
        ArrayList list = read(conn_str, sql, field, values, true);
        return list.Count > 0 ? list[0].ToString() : "";
    }

    public ArrayList GetFieldValueList(string sql, string field, params object[] values)
    {
        return read(conn_str, sql, field, values, false);
    }

    public int ENQCC(string sql)
    {
        // Master calls pass no values, so their SQL carries no @p parameters.
        return execute(master_conn_str, sql, null);
    }

    public string GetMasterFieldValue(string sql, string field)
    {
        ArrayList list = read(master_conn_str, sql, field, null, true);
        return list.Count > 0 ? list[0].ToString() : "";
    }

    public ArrayList GetMasterFieldValueList(string sql, string field)
    {
        return read(master_conn_str, sql, field, null, false);
    }

    private static SqlCommand command(SqlConnection conn, string sql, object[] values)
    {
        SqlCommand cmd = new SqlCommand(sql, conn);
        // 0 means no time limit, so long statements such as restores are not cut off.
        cmd.CommandTimeout = 0;
        for (int i = 0; values != null && i < values.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        return cmd;
    }

    private static int execute(string conn_string, string sql, object[] values)
    {
        using (SqlConnection conn = new SqlConnection(conn_string))
        {
            conn.Open();
            // Returns the affected row count from ExecuteNonQuery; the using block closes the
            // connection afterwards.
            return command(conn, sql, values).ExecuteNonQuery();
        }
    }

    private static ArrayList read(string conn_string, string sql, string field, object[] values, bool first)
    {
        ArrayList result = new ArrayList();
        using (SqlConnection conn = new SqlConnection(conn_string))
        {
            conn.Open();
            using (SqlDataReader dr = command(conn, sql, values).ExecuteReader())
            {
                while (dr.Read())
                {
                    // The column is looked up by name in each row, so a name that is not in the
                    // result throws.
                    result.Add(dr[field].ToString());
                    if (first) break;
                }
            }
        }
        return result;
    }
}
