/*
 * Binds a grid through a SqlDataSource whose @toid parameter is set to the signed-in user's id
 * before each select, so the query is scoped by that id.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

namespace Portal.Portal
{
    public class appform_mymsg_lists : Basepage
    {
        protected global::Portal.UserControls.Menu Menu1;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;

        private bool isall =false;
        private bool _isfull = false;
        private bool _isread = false;
        protected void Page_Load(object sender, EventArgs e)
        {
 
        }
        protected void SqlDataSource1_Selecting(object sender, SqlDataSourceSelectingEventArgs e)
        {
            // Runs on every select, including those caused by paging or sorting, so the id always
            // comes from the current user rather than the page.
            e.Command.Parameters["@toid"].Value = UserHelper.GetUserId;
        }

    }
}
