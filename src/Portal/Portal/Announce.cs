/*
 * Holds two page classes. Announce shows the portal_announcements row picked by the itemid query
 * value, plus a breadcrumb. Weather writes the text from WeatherHelper.GetWeather into the page as
 * a script variable.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;




namespace Portal.Portal
{
    public class Announce : Basepage
    {
        protected Label lb_breadcrumb;
        protected FormView FormView1;

        protected void Page_Load(object sender, EventArgs e)
        {

            // int.Parse throws when itemid is missing or not a number, so the page fails before
            // any query runs.
            int itemid = int.Parse(Request.QueryString["itemid"]);

            DataSet ds_detail = DBHelper.Instance.ExeDataSet(" select * from portal_announcements where itemid=" + itemid);
            FormView1.DataSource = ds_detail;
            FormView1.DataBind();
            lb_breadcrumb.Text = PortalHelper.BuildLevel3Nav(Request.QueryString["tabid"], Request.QueryString["announcecat"], "announce");
        }
    }
    public class Weather : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

            string weather=WeatherHelper.GetWeather();
           // The weather text follows var jsData= unquoted, so it must already be a valid
           // JavaScript expression such as JSON.
           this.Page.RegisterClientScriptBlock("data", "<script> var jsData=" + weather + "</script>");
        }
    }
}
