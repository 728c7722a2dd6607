/*
 * Shows one job posting from portal_job with its breadcrumb, and binds nothing when itemid is
 * absent.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace Portal.Portal
{
    public class jobdetail : Basepage
    {
        protected Label lb_breadcrumb;
        protected FormView fv_detail;

        protected void Page_Load(object sender, EventArgs e)
        {

            if (Request.QueryString["itemid"] != null)
            {
                // int.Parse throws on a non-numeric itemid, so only integer text reaches the
                // query.
                fv_detail.DataSource = DBHelper.Instance.ExeDataSet(" select * from portal_job where itemid=" + int.Parse(Request.QueryString["itemid"]));
                fv_detail.DataBind();
                lb_breadcrumb.Text = PortalHelper.BuildLevel3Nav(Request.QueryString["tabid"], Request.QueryString["jobcat"],"job");
            }
        }
    }
}
