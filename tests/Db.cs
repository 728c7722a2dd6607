using System.Configuration;
using System.Data.SqlClient;

namespace Portal.Tests
{
    /// <summary>
    /// The site's database (through the SQL Server stand-in), for putting rows in and reading them back.
    /// </summary>
    public static class Db
    {
        public static object Scalar(string sql, params object[] args)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Entity"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Inserts a row and gives back its identity.</summary>
        public static int Insert(string sql, params object[] args)
        {
            return System.Convert.ToInt32(Scalar(sql + "; select scope_identity()", args));
        }
    }
}
