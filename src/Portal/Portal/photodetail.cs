/*
 * Photo group detail page. Page_Load first builds previous and next links from
 * PhotoHelper.GetPreNextPhoto, then loads the group through PhotoHelper.GetGroupPhoto. It takes
 * the title and description from the first row, or redirects when that row has a url, then binds
 * every row to the repeater and builds the breadcrumb last. The itemid, mid, tabid and photocat
 * query values each pass through int.Parse, so all four must be integers.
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
using Portal.BLL;

namespace Portal.Portal
{
    public class photodetail : Basepage
    {
        protected Label lb_breadcrumb;
        protected Label lbl_pre;
        protected Label lbl_next;
        protected Label lbl_title;
        protected Label lbl_desc;
        protected Repeater rpt_list;


        protected void Page_Load(object sender, EventArgs e)
        {
            BuildMenu();//构造侧边导航
            int itemid = int.Parse(Request.QueryString["itemid"]);//当前文章ID
            DataSet ds_detail = PhotoHelper.GetGroupPhoto(itemid);
            if (ds_detail.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds_detail.Tables[0].Rows[0];
                lbl_title.Text = dr["title"].ToString();

                lbl_desc.Text = dr["description"].ToString();
                //跳转
                if (dr["url"].ToString() != "")
                {
                    // Response.Redirect ends the response by default, so a linked group never
                    // reaches the binding below.
                    Response.Redirect(dr["url"].ToString());
                }
            }
            rpt_list.DataSource = ds_detail;
            rpt_list.DataBind();
            BuildBreadCrumb();


        }


        public void BuildMenu()
        {
            int itemid = int.Parse(Request.QueryString["itemid"]);//当前文章ID
            DataSet ds_module = DBHelper.Instance.ExeDataSet("select * from portal_photocategory where moduleid=" + int.Parse(Request.QueryString["mid"]));

            string photocat = Request.QueryString["photocat"];//当前所属新闻类别
            string cat_parentid = "";
            string tabid = Request.QueryString["tabid"];//当前标签id

            // BindPrev reads the previous item from the first table of this DataSet, and BindNext
            // reads the next item from the second.
            DataSet ds_prenext = PhotoHelper.GetPreNextPhoto(itemid, photocat);

            //上一航
            BindPrev(ds_prenext);

            //下一航
            BindNext(ds_prenext);
        }

        public void BindPrev(DataSet ds_prenext)
        {
            if (ds_prenext.Tables[0].Rows.Count > 0)
            {

                DataRow dr = ds_prenext.Tables[0].Rows[0];

                // The link carries tabid, mid, itemid and photocat from the neighbour row, so the
                // target page gets every query value it parses.
                lbl_pre.Text = " <a href=photodetail.aspx?tabid=" + dr["tabid"].ToString() + "&mid=" + dr["moduleid"].ToString() + "&itemid=" + dr["itemid"].ToString() + "&photocat=" + dr["catid"].ToString() + ">";
                lbl_pre.Text += dr["title"].ToString();
                lbl_pre.Text += " </a>  ";
            }
            else
            {
                // With no neighbour row, the label shows 没有了 instead of a link.
                lbl_pre.Text = "没有了";
            }
        }


        public void BindNext(DataSet ds_prenext)
        {
            if (ds_prenext.Tables[1].Rows.Count > 0)
            {


                DataRow dr = ds_prenext.Tables[1].Rows[0];

                lbl_next.Text = "<a href=photodetail.aspx?tabid=" + dr["tabid"].ToString() + "&mid=" + dr["moduleid"].ToString() + "&itemid=" + dr["itemid"].ToString() + "&photocat=" + dr["catid"].ToString() + ">";
                lbl_next.Text += dr["title"].ToString();
                lbl_next.Text += " </a>  ";
            }
            else
            {
                lbl_next.Text = "没有了";
            }

        }

        /// <summary>
        /// 绑定面包屑航
        /// </summary>
        public void BuildBreadCrumb()
        {
            string tabid = Request.QueryString["tabid"];
            string newscat = Request.QueryString["photocat"];
            // Both ids go through int.Parse, and the batch returns two tables: the tab name, then
            // the category name.
            string sql = " select tabname from portal_tabs where tabid=" + int.Parse(tabid) + ";   select catname from portal_photocategory where catid=" + int.Parse(newscat);
            string cachekey = "newdetail_breadcrumb_" + tabid + "_" + newscat;
            // The result is looked up under a key built from the raw tabid and photocat strings.
            DataSet ds = Helper.GetCache(cachekey, sql) as DataSet;
            // Each table must hold a row, otherwise Rows[0] throws for an unknown tab or category.
            string tabname = ds.Tables[0].Rows[0][0].ToString();
            string catname = ds.Tables[1].Rows[0][0].ToString();
            // {0} is tabid, {1} the tab name, {2} the category id and {3} its name, giving home,
            // tab and category links in that order.
            string tpl = " <a href=../>首页</a>  &nbsp;>&nbsp;  <a href=default.aspx?tabid={0}>{1}</a>  &nbsp;>&nbsp;  <a href=default.aspx?tabid={0}&newscat={2}>{3}</a>";
            lb_breadcrumb.Text = string.Format(tpl, tabid, tabname, newscat, catname);
        }

    }
}
