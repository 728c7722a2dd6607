/*
 * Lists applications that are waiting on, or were already handled by, the current user. Bind
 * selects items whose audit log entries address the user's id with isprocess 1 when the query
 * value s is 'isprocess', and with isprocess 0 otherwise. It excludes deleted items, orders them
 * newest first and shows the row count. Binding happens in PreRender and again when the pager
 * changes page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
namespace Portal.Portal.audit
{
    public class waitaudit : Basepage
    {
        protected global::Portal.UserControls.Menu Menu1;
        protected ListView lv_lists;
        protected Label lbl_total;
        protected DataPager DataPager1;

        private bool _isprocess = false;
        private bool _isfull = false;
        private string sql = "";
        private int uid = 0;
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The user id is set here, before Bind, because the query embeds it.
            uid = UserHelper.GetUserId;
            Bind();
        }
        public void Bind()
        {
            string sql = "";
            if (Request.QueryString["s"] =="isprocess")
            {
                _isprocess = true;
                sql = @"   
SELECT   *  from  v_pagevote where 
( id in 
( select itemid from Portal_page_audit_log where   toid=" + uid + " and isprocess=1  ))  and ( isdelete=0 )  order by createdate desc  ";
            
            }
            else
            {
                _isprocess = false;
                sql = @"   
select * from  v_pagevote where 
( id in 
( select itemid from portal_page_audit_log where   toid=" + uid + " and isprocess=0  ))  and ( isdelete=0 ) order by createdate desc  ";
            }
            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            // The total is the count of the whole result, not the size of the current page.
            lbl_total.Text = ds.Tables[0].Rows.Count.ToString();
            lv_lists.DataSource = ds;
            lv_lists.DataBind();

        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
        }
        protected void lv_lists_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
        {
            // The pager's new position is set before rebinding, so the ListView shows the
            // requested page.
            DataPager1.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
            Bind();
        }
    }
}
