/*
 * Shows one news item from v_news. An item with a url redirects there. Any other item puts its
 * title in the page and label, its fields in a FormView, and its body text in a paged repeater.
 * GetNewsContents supplies that body as one row for the main contents followed by one row per
 * extra page.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace Zalvatro.Web.Portal
{
    public class Newsdetail : Basepage
    {
        protected Label lb_breadcrumb;
        protected Label lbl_title;
        protected FormView fv_property;
        protected Repeater rpt_detail;
        protected SiteUtils.CollectionPager cp;

        protected void Page_Load(object sender, EventArgs e)
        {

            // All three query values must be integers, otherwise int.Parse throws before the
            // query.
            int itemid = int.Parse(Request.QueryString["id"]);
            int mid = int.Parse(Request.QueryString["moduleid"]);
            int tabid = int.Parse(Request.QueryString["tabid"]);
            DataSet ds_detail = DBHelper.Instance.ExeDataSet(" select * from v_news  where itemid=" + itemid );
            if (ds_detail.Tables[0].Rows.Count > 0)
            {
                string url = ds_detail.Tables[0].Rows[0]["url"].ToString();
                // A non-empty url makes the item a link, and the page ends at the redirect.
                if (url != "")
                {
                    Response.Redirect(url);
                    return;
                }
                Page.Title = lbl_title.Text = ds_detail.Tables[0].Rows[0]["title"].ToString();
            }
            fv_property.DataSource = ds_detail;
            fv_property.DataBind();
            DataSet ds_content = GetNewsContents(itemid);

            Helper.PagedList(cp, rpt_detail, ds_content);
            lb_breadcrumb.Text = PortalHelper.BuildLevel3Nav(Request.QueryString["tabid"], Request.QueryString["newscat"], "news");
        }


        public static DataSet GetNewsContents(int newsid)
        {
            // The main contents come first, then portal_newspages rows by ascending pageindex. TOP
            // 100 PERCENT is what lets SQL Server accept ORDER BY inside the derived table.
            string sql = @"
select contents from portal_news where itemid=" + newsid + @"
union all 
select contents from ( select top 100 percent pagecontents as contents from portal_newspages where newsid="+newsid+@" order by pageindex asc ) as T";

            return DBHelper.Instance.ExeDataSet(sql);
                      
        }
    }
}
