/*
 * Shows the full audit trail for one item in a grid, oldest first. The id query value must be an
 * integer or int.Parse throws. The filter uses the item id only, not the tree id.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Portal.Portal.audit
{
    public class auditlogs : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected GridView gv_logs;

        protected void Page_Load(object sender, EventArgs e)
        {
            string sql = " select  *   from  portal_page_audit_log  where itemid=" + int.Parse(Request.QueryString ["id"]) + " order by createdate asc  ";
            gv_logs.DataSource  =DBHelper.Instance.ExeDataSet(sql);
            gv_logs.DataBind();
        }
    }
}
