using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// The portal's SQL Server access: raw T-SQL on the connection string "Entity" of Web.config.
/// </summary>
public class DBHelper
{
    public static readonly DBHelper Instance = new DBHelper();

    private SqlCommand Command(string sql, SqlParameter[] ps)
    {
        SqlCommand cmd = new SqlCommand(sql, new SqlConnection(ConfigurationManager.ConnectionStrings["Entity"].ConnectionString));
        if (ps != null)
        {
            cmd.Parameters.AddRange(ps);
        }
        cmd.Connection.Open();
        return cmd;
    }

    /// <summary>Every result set of the batch, in order: Tables[0], Tables[1], ...</summary>
    public DataSet ExeDataSet(string sql)
    {
        DataSet ds = new DataSet();
        using (SqlCommand cmd = Command(sql, null))
        using (cmd.Connection)
        {
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }

    public int ExeNonquery(string sql)
    {
        return ExeNonquery(sql, null);
    }

    public int ExeNonquery(string sql, SqlParameter[] ps)
    {
        using (SqlCommand cmd = Command(sql, ps))
        using (cmd.Connection)
        {
            return cmd.ExecuteNonQuery();
        }
    }

    public object ExeScalar(string sql)
    {
        using (SqlCommand cmd = Command(sql, null))
        using (cmd.Connection)
        {
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>The reader closes its connection when the caller closes it.</summary>
    public SqlDataReader ExeDataReader(string sql)
    {
        SqlCommand cmd = Command(sql, null);
        try
        {
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch
        {
            cmd.Connection.Close();
            throw;
        }
    }
}
