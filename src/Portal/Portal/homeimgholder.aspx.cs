/*
 * Shows previous and next links for an image within its tree, filled on first load only.
 * GetPreNextPhoto runs one batch of two queries. The first finds the neighbour with the largest
 * smaller id, the second the one with the smallest larger id, both among non-deleted images with
 * the same treeid. BindPrev and BindNext turn the two result tables into a link label and a
 * literal each, or a placeholder when there is no neighbour.
 */
namespace Portal.Portal
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    using SiteUtils;

    public class imgholder : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lb_prev;
        protected System.Web.UI.WebControls.Label lb_next;
        protected System.Web.UI.WebControls.Literal lt_prev;
        protected System.Web.UI.WebControls.Literal lt_next;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // int.Parse throws when id is missing; treeid is parsed inside GetPreNextPhoto.
                DataSet ds_prenext = GetPreNextPhoto(int.Parse(Request.QueryString["id"]), Request.QueryString["treeid"]);
                this.BindPrev(ds_prenext);
                this.BindNext(ds_prenext);
            }
        }

        public void BindPrev(DataSet ds_prenext)
        {
            if (ds_prenext.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds_prenext.Tables[0].Rows[0];
                // The label gets a link whose visible file name is HTML-encoded; the literal gets
                // the same URL prefixed with left=.
                lb_prev.Text = "<a href=imgholder.aspx?id=" + dr["id"].ToString() + "&treeid=" + dr["treeid"].ToString() + ">";
                lb_prev.Text += HttpUtility.HtmlEncode(dr["filename"].ToString());
                lb_prev.Text += " </a>  ";
                lt_prev.Text = "left=imgholder.aspx?id=" + dr["id"].ToString() + "&treeid=" + dr["treeid"].ToString();

            }
            else
            {
                // With no earlier image the literal is cleared and the label shows placeholder
                // text.
                lt_prev.Text = "";
                lb_prev.Text = "没有了";
            }
        }

        public void BindNext(DataSet ds_prenext)
        {
            if (ds_prenext.Tables[1].Rows.Count > 0)
            {
                DataRow dr = ds_prenext.Tables[1].Rows[0];
                lb_next.Text = "<a href=imgholder.aspx?id=" + dr["id"].ToString() + "&treeid=" + dr["treeid"].ToString() + ">";
                lb_next.Text += HttpUtility.HtmlEncode(dr["filename"].ToString());
                lb_next.Text += " </a>  ";
                // Mirrors BindPrev using Tables[1], with the literal prefixed by right=.
                lt_next.Text = "right=imgholder.aspx?id=" + dr["id"].ToString() + "&treeid=" + dr["treeid"].ToString();
            }
            else
            {
                lb_next.Text = "没有了";
                lt_next.Text = "";
            }
        }

        /// <summary>
        /// Both ids go into the SQL as integers. For example, for id 10 in tree 3 holding images 4,
        /// 8, 12 and 15, Tables[0] holds image 8 and Tables[1] holds image 12. When no neighbour
        /// exists, max or min yields NULL, so the in-subquery matches no row and that table is
        /// empty.
        /// </summary>
        public static DataSet GetPreNextPhoto(int itemid, string catid)
        {
            int treeid = int.Parse(catid);
            string sql_pre = @"  select id,treeid, filename from portal_pageimage where id in (select max(id) from portal_pageimage " +
                               " where id<" + itemid + @" and isdelete=0 " +
                               " and treeid=" + treeid + @")";
            string sql_next = "  select id,treeid, filename from portal_pageimage where id in (select min(id) from portal_pageimage where id>" + itemid +
                               " and   isdelete=0 and treeid=" + treeid + ")";

            return DBHelper.Instance.ExeDataSet(sql_pre + sql_next);
        }
    }
}
