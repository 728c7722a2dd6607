using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
namespace Portal.Portal
{
    public class EditMyCustom : System.Web.UI.Page
    {
        protected Label lbl_t;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
            
            if (!Page.IsPostBack)
            {
                int uid= UserHelper.GetUserId;
                // A user id of 0 or less gets no rows created.
                if (uid <=0) return ;
                int intcount = int.Parse ( (DBHelper.Instance.ExeScalar (" select count(*) from portal_mycustom where myid=" + uid)).ToString());
                string sql = "";
                // Example: with 4 existing rows, the loop appends two inserts and runs them in one
                // batch; with 6 or more, sql stays empty and nothing runs.
                while (intcount <6)
                {
                    sql =sql+ "  insert into portal_mycustom (myid,url,name) values('" + uid + "','','') ";
                    intcount = intcount + 1;
                }
                if (sql != "")
                {
                    DBHelper.Instance.ExeNonquery(sql);    
                }
 
            }
        }

        protected void SqlDataSource1_Selecting(object sender, SqlDataSourceSelectingEventArgs e)
        {
            e.Command.Parameters["@myid"].Value = UserHelper.GetUserId;
        }
        protected void SqlDataSource1_Updating(object sender, SqlDataSourceCommandEventArgs e)
        {
            e.Command.Parameters["@url"].Value = lbl_t.Text;
        }
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
        }
        protected void GridView1_RowUpdated(object sender, GridViewUpdatedEventArgs e)
        {
        }

        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // Depends on the url edit TextBox being the first control in the third cell of the
            // edited row.
            string url = ((TextBox)(GridView1.Rows[e.RowIndex].Cells[2].Controls[0])).Text;
            if (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"))
            {
            }
            else
            {
                url = "http://" + url;
            }
            // lbl_t carries the adjusted url from this event to SqlDataSource1_Updating, which
            // runs after it in the same update.
            lbl_t.Text = url;
        }
    }
}
