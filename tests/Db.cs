using System.Configuration;
using System.Linq;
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

        /// <summary>
        /// Puts a meeting in with what every meeting has (an organizer, dates, a type: the exports read them), plus the
        /// columns given, and gives back its id.
        /// </summary>
        public static int Meeting(string columns, params object[] values)
        {
            int organizer = Insert("insert into Participate (Name, Email) values ('Organizer', 'organizer@example.com')");
            var parameters = values.Select((v, i) => "@p" + (i + 1));
            return Insert("insert into Meeting (Organizer, StartDate, EndDate, EnddateUTC, MeetingtypeId, " + columns + ") values (@p0, getdate(), getdate(), getdate(), 1, " +
                string.Join(", ", parameters) + ")", new object[] { organizer }.Concat(values).ToArray());
        }
    }
}
