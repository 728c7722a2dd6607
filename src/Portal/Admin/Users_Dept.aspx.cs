/*
 * Maintains the users_dept table. It adds an entry with a name and an order value, deletes entries
 * whose ids are posted as a comma-separated list, and saves the order values edited in each grid
 * row. Every write goes through DBHelper.Instance.ExeNonquery. Adding and deleting then redirect
 * to the same URL so the grid reloads, while saving the order reports through
 * Helper.ResultRefresh.
 */
namespace Vote.Admin
{
    using System;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class Users_Dept : Page
    {
        protected Button btn_add;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;
        protected LinkButton lb_delete;
        protected LinkButton lb_update_order;
        protected RequiredFieldValidator RequiredFieldValidator1;
        /// <summary>
        /// Shared buffer for the SQL each handler builds; every handler assigns it before use.
        /// </summary>
        private string sql = "";
        protected TextBox txt_catname;
        protected TextBox txt_orderid;

        protected void btn_add_Click(object sender, EventArgs e)
        {
            // Both text box values are sent as parameters, so their text never becomes part of the
            // SQL itself.
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@catname", this.txt_catname.Text), new SqlParameter("@orderid", this.txt_orderid.Text) };
            this.sql = " insert into users_dept (catname,orderid) values(@catname,@orderid) ";
            DBHelper.Instance.ExeNonquery(this.sql, commandParameters);
            // Redirecting to the same URL reloads the page with a GET, so a browser refresh does
            // not repeat the insert.
            base.Response.Redirect(base.Request.Url.PathAndQuery);
        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            // hf_ids carries the checked ids as one comma-separated string, for example "3,7,12".
            string ids = base.Request["hf_ids"];
            // The ids are pasted straight into the IN clause, so the list is used only when every
            // part is an integer; a null or empty value does nothing.
            if (!IsIdList(ids))
            {
                return;
            }
            this.sql = " delete from users_dept where id in (" + ids + ")";
            DBHelper.Instance.ExeNonquery(this.sql);
            base.Response.Redirect(base.Request.Url.PathAndQuery);
        }

        protected void lb_update_order_Click(object sender, EventArgs e)
        {
            this.sql = "";
            string idText = "";
            string orderText = "";
            foreach (GridViewRow row in this.GridView1.Rows)
            {
                idText = ((HiddenField) row.FindControl("hf_id")).Value;
                orderText = ((TextBox) row.FindControl("txt_orderid")).Text;
                int id;
                int order;
                // A row whose hidden id or order text is not an integer is skipped. Each other row
                // adds one update, so two valid rows give two statements sent in one batch.
                if (!int.TryParse(idText, out id) || !int.TryParse(orderText, out order))
                {
                    continue;
                }
                this.sql = this.sql + " update users_dept set orderid=" + order + " where id=" + id + "; ";
            }
            // When no row qualified, nothing is executed and no message is shown.
            if (this.sql != "")
            {
                DBHelper.Instance.ExeNonquery(this.sql);
                Helper.ResultRefresh(this, "更新成功");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True only for a non-empty string whose comma-separated parts all pass int.TryParse, so
        /// "4,5" passes while "4,,5" or "4;5" fails.
        /// </summary>
        private static bool IsIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return false;
            }
            foreach (string id in ids.Split(','))
            {
                int number;
                if (!int.TryParse(id, out number))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
