/*
 * Lists the newest portal_pageform entries of one tree node for a home-page picture scroller. The
 * node and the row count come from the query string, and the result is cached for five minutes.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Portal.BLL;
using Zalvatro.Web;

namespace Portal.Portal
{
    public class home_pic : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Repeater rpt_lists;

        /// <summary>
        /// Defaults used when treeid or count is absent or not an integer. Only values that parse
        /// as int replace them, so the SQL receives integer text only.
        /// </summary>
        string treeid = "9";
        string count = "6";
        protected void Page_Load(object sender, EventArgs e)
        {
            string cachekey = "home_scrool_pic";
            int parsedValue;
            if (Request.QueryString["treeid"] != null)
            {
                if (int.TryParse(Request.QueryString["treeid"], out parsedValue))
                {
                    treeid = parsedValue.ToString();
                }

            }
            if (Request.QueryString["count"] != null)
            {
                if (int.TryParse(Request.QueryString["count"], out parsedValue))
                {
                    count = parsedValue.ToString();
                }

            }
            string sql = " select top " + count + " id,treeid,mid,titleimg,title  from portal_pageform where treeid=" + treeid + " and isdelete=0 order by id desc ";

            // The key appends the full SQL, so each treeid and count pair is cached separately.
            // For example, treeid=12&count=4 caches "select top 4 ... where treeid=12 ..." on its
            // own, for five minutes from insertion with no sliding renewal.
            DataSet ds_list = Cache[cachekey + sql] as DataSet;
            if (ds_list == null)
            {
                ds_list = DBHelper.Instance.ExeDataSet(sql);
                Cache.Insert(cachekey + sql, ds_list, null, DateTime.Now.AddMinutes(5), System.Web.Caching.Cache.NoSlidingExpiration);
            }

            rpt_lists.DataSource = ds_list;
            rpt_lists.DataBind();

        }
    }
}
