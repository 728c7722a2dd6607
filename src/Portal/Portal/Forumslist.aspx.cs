/*
 * Lists the topics of one forum board. Page_Load turns away users without read permission on every
 * request. On first load it shows the breadcrumb and the board's moderator names, reads the parent
 * board id and calls Bind. Bind asks ForumsHelper.GetPostList for four tables, sorted by the
 * query-string field and direction when given. It binds the first three to the pinned-topic
 * repeaters and pages the fourth. btn_order_Click turns the sort drop-downs into those query
 * values by redirecting.
 */
namespace Zalvatro.Web.Portal
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using SiteUtils;
    using global::Portal.BLL;

    public class Forumslist : Basepage
    {
        protected System.Web.UI.WebControls.Label lbl_nav;
        protected System.Web.UI.WebControls.Label lbl_boardnames;
        protected System.Web.UI.WebControls.DropDownList ddl_field;
        protected System.Web.UI.WebControls.DropDownList ddl_isdesc;
        protected System.Web.UI.WebControls.Button btn_order;
        protected System.Web.UI.WebControls.Repeater rpt_toplists3;
        protected System.Web.UI.WebControls.Repeater rpt_toplists2;
        protected System.Web.UI.WebControls.Repeater rpt_toplists1;
        protected System.Web.UI.WebControls.Repeater rpt_list;
        protected CollectionPager cp;
        public int smallid = 0;
        /// <summary>
        /// Parent board id taken from the board row; it stays 0 when GetSmallMenuById returns no
        /// rows.
        /// </summary>
        public int bigid = 0;
        public bool isboard = false;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // int.Parse throws when smallid is missing or not a number.
            smallid = int.Parse(Request.QueryString["smallid"]);
            PageSecurity pagesec = PortalHelper.GetPageSecurity();

            if (pagesec.MayReadForum == false)
            {
                Helper.Result(this, "无权访问", "forums.aspx"); return;
            }
            isboard = pagesec.IsBoard;
            if (!Page.IsPostBack)
            {
                ForumsHelper.SetPath(smallid, 0, lbl_nav);

                DataView dvf = ForumsHelper.GetSmallMenuById(smallid);
                if (dvf.Count > 0)
                {
                    DataRowView drv = dvf[0];
                    string ids = drv["borderids"].ToString();
                    string names = drv["bordernames"].ToString();

                    bigid = int.Parse(drv["bigid"].ToString());

                    // An empty or null moderator name list shows a placeholder instead.
                    if (string.IsNullOrEmpty(names))
                    {
                        lbl_boardnames.Text = "*空缺中*";
                    }
                    else
                    {

                        lbl_boardnames.Text = names;
                    }
                }
                Bind(smallid, bigid);
            }
        }

        public void Bind(int smallid, int bigid)
        {
            DataSet posts = new DataSet();
            // field and ascdesc come from the URL built by btn_order_Click. An ascdesc of "1" maps
            // to true and anything else to false.
            if (Request.QueryString["field"] != null)
            {
                string fld = Request.QueryString["field"];
                bool ascdesc = Request.QueryString["ascdesc"] == "1" ? true : false;
                // Field values longer than 20 characters are cut to their first 18, so a
                // 25-character value keeps 18 characters, while 19 or 20 characters pass
                // unchanged.
                if (fld.Length > 20)
                {
                    fld = fld.Substring(0, 18);
                }
                posts = ForumsHelper.GetPostList(smallid, bigid, fld, ascdesc);
            }
            else
            {
                posts = ForumsHelper.GetPostList(smallid, bigid);
            }
            // The table order is fixed: tables 0, 1 and 2 feed rpt_toplists3, rpt_toplists2 and
            // rpt_toplists1, and table 3 is the paged main list.
            rpt_toplists3.DataSource = posts.Tables[0];
            rpt_toplists3.DataBind();
            rpt_toplists2.DataSource = posts.Tables[1];
            rpt_toplists2.DataBind();
            rpt_toplists1.DataSource = posts.Tables[2];
            rpt_toplists1.DataBind();
            Helper.PagedList(cp, rpt_list, posts.Tables[3].DefaultView);
        }

        protected void rpt_lists_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
        }

        /// <summary>
        /// Returns the new-folder icon when the time falls within the last 24 hours of the server
        /// clock, otherwise the old one. For example, a post from 23 hours ago is new and one from
        /// 25 hours ago is old. A null or unparsable time throws.
        /// </summary>
        public string IsNew(object time)
        {
            string imgurl = "folder_old.gif";
            DateTime now = DateTime.Now;
            DateTime dt = DateTime.Parse(time.ToString());
            if (dt >= now.AddDays(-1))
            {
                imgurl = "folder_new.gif";
            }
            return imgurl;
        }

        protected void btn_order_Click(object sender, System.EventArgs e)
        {
            // Redirects instead of rebinding, so the sort stays in the query string where Bind
            // reads it back on later requests.
            string url = "Forums_List.aspx?smallid=" + smallid;
            string field = ddl_field.SelectedItem.Value;
            string ascdesc = ddl_isdesc.SelectedItem.Value;
            url += "&field=" + field;
            url += "&ascdesc=" + ascdesc;

            Response.Redirect(url);

        }

    }

}
