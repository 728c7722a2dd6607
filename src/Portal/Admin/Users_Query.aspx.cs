/*
 * Shows the users of one department or one role, picked from a list box. The t query value chooses
 * the mode. With "dept" the list shows users_dept names and users are filtered by department. Any
 * other value lists users_roles names and filters through users_usersinroles. On the first load
 * the name query value preselects a matching entry, the grid's select command is rebuilt from the
 * current selection on every request, and the data source's Selected event shows the count in
 * lt_number.
 */
namespace Vote.Admin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class Users_Query : Page
    {
        protected GridView GridView1;
        protected ListBox lb_lists;
        protected HtmlForm form1;
        protected SqlDataSource SqlDataSource1;
        protected Literal lt_number;
        private string sql = "";
        private string t = "";
        /// <summary>
        /// Holds the URL-decoded name query value that Page_Load uses to preselect the list.
        /// </summary>
        private string key = "";

        public void InitListBox()
        {
            if (base.Request.QueryString["t"] == "dept")
            {
                // Both queries alias their column as name, so the list binds the same field in
                // either mode.
                this.sql = " select catname as name from users_dept order by orderid asc, name asc  ";
            }
            else
            {
                this.sql = " select rolename  as name from users_roles order by  rolename asc  ";
            }
            DataSet set = DBHelper.Instance.ExeDataSet(this.sql);
            this.lb_lists.DataSource = set;
            this.lb_lists.DataTextField = "name";
            this.lb_lists.DataValueField = "name";
            this.lb_lists.DataBind();
        }

        protected void lb_lists_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.GridView1.DataSource = null;
            if (base.Request.QueryString["t"] == "dept")
            {
                // Single quotes in the selected name are doubled because it sits inside a quoted
                // SQL literal.
                this.SqlDataSource1.SelectCommand = " SELECT Username as 登录名, DisplayName as 显示名,Department as 部门,Email as 邮件  FROM [users_users] where department='" + this.lb_lists.SelectedValue.Replace("'", "''") + "' ";
            }
            else
            {
                this.SqlDataSource1.SelectCommand = " SELECT Username as 登录名, DisplayName as 显示名,Department as 部门,Email as 邮件  FROM [users_users]  where uid in ( select uid from users_usersinroles where rolename='" + this.lb_lists.SelectedValue.Replace("'", "''") + "' ) ";
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.t = base.Request.QueryString["t"];
            this.key = base.Server.UrlDecode(base.Request.QueryString["name"]);
            if (!base.Page.IsPostBack)
            {
                this.InitListBox();
                try
                {
                    // Selects the first item whose value equals key. With no match, nothing is
                    // selected, SelectedValue is "", and the query below then looks for an empty
                    // name.
                    int index = 0;
                    foreach (ListItem item in this.lb_lists.Items)
                    {
                        if (item.Value == this.key)
                        {
                            this.lb_lists.SelectedIndex = index;
                            break;
                        }
                        index++;
                    }
                }
                catch
                {
                }
            }
            // Runs on every request so the data source always has a command built from the current
            // selection.
            if (base.Request.QueryString["t"] == "dept")
            {
                this.SqlDataSource1.SelectCommand = " SELECT Username as 登录名, DisplayName as 显示名,Department as 部门,Email as 邮件  FROM [users_users] where department='" + this.lb_lists.SelectedValue.Replace("'", "''") + "' ";
            }
            else
            {
                this.SqlDataSource1.SelectCommand = " SELECT Username as 登录名, DisplayName as 显示名,Department as 部门,Email as 邮件  FROM [users_users]  where uid in ( select uid from users_usersinroles where rolename='" + this.lb_lists.SelectedValue.Replace("'", "''") + "' ) ";
            }
        }

        protected void SqlDataSource1_Selected(object sender, SqlDataSourceStatusEventArgs e)
        {
            // Shows the count the data source reports after its select.
            this.lt_number.Text = e.AffectedRows.ToString();
        }
    }
}
