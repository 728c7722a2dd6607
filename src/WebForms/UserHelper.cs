/*
 * Resolves the forms-authentication name to its users_users row, looked up at most once per
 * request and kept in HttpContext.Items, and gives its id and names. UsersHelper adds, reads,
 * updates and deletes users and replaces their role rows. User names and role names are put into
 * SQL text with their quotes doubled. The other user fields are passed as SqlParameters that
 * Parameters builds from a comma-separated column list, so the column order and the argument order
 * must match.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

/// <summary>
/// The signed-in user: the users_users row whose username is the forms-authentication name. 0 / "" when nobody is signed in.
/// </summary>
public class UserHelper
{
    private static DataRow User
    {
        get
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
            {
                return null;
            }
            // A missing row is also stored, as null, so the key exists and the name is not queried
            // again within the same request.
            if (!context.Items.Contains("portal_user"))
            {
                DataTable dt = DBHelper.Instance.ExeDataSet(" select uid, username, displayname from users_users where username=N'" + context.User.Identity.Name.Replace("'", "''") + "'").Tables[0];
                context.Items["portal_user"] = dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            return context.Items["portal_user"] as DataRow;
        }
    }

    public static int GetUserId
    {
        // 0 means nobody is signed in or the name has no users_users row; PageSecurity treats uid
        // > 0 as signed in.
        get { return User == null ? 0 : Convert.ToInt32(User["uid"]); }
    }

    /// <summary>The display name (the user name when it has none).</summary>
    public static string GetUserName
    {
        // A displayname that is empty or DBNull (whose ToString gives "") falls back to username,
        // so a row with displayname "" and username "li" gives "li".
        get { return User == null ? "" : (User["displayname"].ToString() == "" ? User["username"].ToString() : User["displayname"].ToString()); }
    }

    public static string GetLoginName
    {
        get { return User == null ? "" : User["username"].ToString(); }
    }
}

/// <summary>The user admin's reads and writes of users_users and their roles (users_usersinroles).</summary>
public class UsersHelper
{
    /// <summary>Adds the user; their id, or 0 when the user name is taken.</summary>
    public static int AddUser(string username, string password, string displayname, string office, string fax, string tel, string email, string department, string avtor, string sex, string title, string staffcode, string intro)
    {
        // Checked before the insert: when the name already exists, nothing is written and 0 is
        // returned.
        if (Convert.ToInt32(DBHelper.Instance.ExeScalar(" select count(*) from users_users where username=N'" + username.Replace("'", "''") + "'")) > 0)
        {
            return 0;
        }
        const string names = "username,password,displayname,office,fax,tel,email,department,avtor,sex,title,staffcode,intro";
        // names.Replace(",", ",@") plus the leading "@" turns "username,password,…,intro" into
        // "@username,@password,…,@intro", which are exactly the parameter names Parameters builds
        // from the same list.
        DBHelper.Instance.ExeNonquery(" insert into users_users(" + names + ",createdate,lastlogin) values(@" + names.Replace(",", ",@") + ",getdate(),getdate())",
            Parameters(names, username, Helper.Encrypt(password), displayname, office, fax, tel, email, department, avtor, sex, title, staffcode, intro));
        // The new uid is read back by user name, which the count check above keeps unique among
        // names inserted here.
        return Convert.ToInt32(DBHelper.Instance.ExeScalar(" select uid from users_users where username=N'" + username.Replace("'", "''") + "'"));
    }

    public static void DeleteUser(int uid)
    {
        // The role rows go first in the same batch, so no users_usersinroles row is left for the
        // removed uid.
        DBHelper.Instance.ExeNonquery(" delete from users_usersinroles where uid=" + uid + "; delete from users_users where uid=" + uid);
    }

    public static DataTable GetUserInfoById(int uid)
    {
        return DBHelper.Instance.ExeDataSet(" select * from users_users where uid=" + uid).Tables[0];
    }

    /// <summary>Updates the user; an empty password leaves the stored one.</summary>
    public static void UpdateUser(int uid, string username, string password, string email, string department, string displayname, string tel, string fax, string office, string title, string staffcode, string avtor, string sex, string intro)
    {
        string names = "username,password,email,department,displayname,tel,fax,office,title,staffcode,avtor,sex,intro";
        // With password "" the @password parameter is dropped, so the SET list below has no
        // password column and the stored one stays.
        SqlParameter[] ps = Parameters(names, username, Helper.Encrypt(password), email, department, displayname, tel, fax, office, title, staffcode, avtor, sex, intro)
            .Where(p => password != "" || p.ParameterName != "@password").ToArray();
        // Substring(1) strips the "@", so each parameter yields a pair such as "email=@email".
        DBHelper.Instance.ExeNonquery(" update users_users set " + string.Join(",", ps.Select(p => p.ParameterName.Substring(1) + "=" + p.ParameterName)) + " where uid=" + uid, ps);
    }

    private static SqlParameter[] Parameters(string names, params string[] values)
    {
        // Pairs the i-th name with the i-th value, and a null value becomes "". A values array
        // shorter than the list throws IndexOutOfRangeException.
        return names.Split(',').Select((n, i) => new SqlParameter("@" + n, values[i] ?? "")).ToArray();
    }

    public static DataTable GetAllRoles()
    {
        return DBHelper.Instance.ExeDataSet(" select id, rolename as RoleName from users_roles order by rolename").Tables[0];
    }

    /// <summary>The user's role names, separated by ';'.</summary>
    public static string GetUserRolesString(int uid)
    {
        // For roles Administrators and PowerUsers this gives "Administrators;PowerUsers", in the
        // order the database returns them.
        return string.Join(";", DBHelper.Instance.ExeDataSet(" select rolename from users_usersinroles where uid=" + uid).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()));
    }

    public static void UpdateUserRoles(int uid, string[] roles)
    {
        // Replaces the whole role set in one batch: all rows are deleted, then one insert runs per
        // non-empty role. An empty array leaves the user with no roles, and a repeated role is
        // inserted twice.
        string sql = " delete from users_usersinroles where uid=" + uid + ";";
        foreach (string role in roles.Where(r => r != ""))
        {
            sql += " insert into users_usersinroles(uid,rolename) values(" + uid + ",N'" + role.Replace("'", "''") + "');";
        }
        DBHelper.Instance.ExeNonquery(sql);
    }
}
