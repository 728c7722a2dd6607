/*
 * Shows one forum topic with its replies and a quick-reply box. Page_Load reads the topic id, the
 * board id and an optional showuid filter on every request, including postbacks, and then calls
 * Bind. Bind runs one batch of two queries: the topic joined to its author's user row, then the
 * replies joined to each replier's row. From the author and board status it decides which edit and
 * pin controls appear, it disables replying on a locked topic, and it pages the replies through
 * cp1 and cp2. The quick-reply handler relies on the button state and title label that Bind has
 * just set.
 */
namespace Zalvatro.Web.Portal
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using System.Web.Mail;
    using SiteUtils;
    using global::Portal.BLL;
    using Dotnet.Controls;
    using global::Portal.Code;
    using System.Data.SqlClient;

    public class Forums_details : Basepage
    {
        protected System.Web.UI.WebControls.Label lbl_nav;
        protected System.Web.UI.WebControls.Label lb_detail;
        protected CollectionPager cp1;
        protected System.Web.UI.WebControls.Label lbl_title;
        protected System.Web.UI.WebControls.FormView fv_details;
        protected System.Web.UI.WebControls.Repeater rpt_reply;
        protected CollectionPager cp2;
        protected System.Web.UI.WebControls.TextBox txt_quickreply;
        protected System.Web.UI.WebControls.Button btn_reply;
        protected System.Web.UI.WebControls.HyperLink hl_advreply;
        public int smallid = 0;
        public int id = 0;
        /// <summary>
        /// When greater than zero, only replies written by that user id are listed.
        /// </summary>
        public int showuid = 0;
        public bool canread = false;
        public bool canwrite = false;
        public bool candesign = false;
        public bool isboard = false;
        public int myid = 0;
        /// <summary>
        /// Set by Bind when the viewer wrote the topic or is a board member.
        /// </summary>
        public bool canedit = false;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // myid is compared as text with the author's uid in Bind and as a number with each
            // replier's uid in rpt_reply_ItemDataBound.
            myid = UserHelper.GetUserId;
            PageSecurity pagesec = PortalHelper.GetPageSecurity();
            isboard = pagesec.IsBoard;
            id = int.Parse(Request.QueryString["id"]);
            smallid = int.Parse(Request.QueryString["smallid"]);
            if (Request.QueryString["showuid"] != null)
            {
                showuid = int.Parse(Request.QueryString["showuid"]);
            }
            ForumsHelper.SetPath(smallid, 0, lbl_nav);
            // Bind runs on every request, so on a quick-reply postback the lock state is read
            // fresh before Button1_Click checks btn_reply.Enabled.
            Bind(id);
        }

        public void Bind(int topicid)
        {
            // Two SELECTs in one string give two result tables: Tables[0] is the topic with author
            // details and Tables[1] holds the replies. The left joins keep a post even when its
            // author has no users_users row, leaving those columns null.
            string mysql = @"

 select P.*,sex,office,avtor,tel,email,staffcode,uid
,forumpostcount,forumreplycount,forumpostcount+forumreplycount as forumcount
from 
(select * from portal_forums_post where id=" + topicid + @" ) as P
 left join users_users on
P.senderid=users_users.uid




select R.*,sex,office,avtor,tel,email,staffcode
,uid ,forumpostcount,forumreplycount,forumpostcount+forumreplycount as forumcount
from 
(select * from portal_forums_reply where postid=" + topicid + @" ) as R
 left join users_users on
R.replyuid=users_users.uid

";

            // The filter is appended to the end of the batch, so it applies only to the reply
            // query; for example, showuid=7 keeps only replies whose replyuid is 7.
            if (showuid > 0)
            {
                mysql += " where R.replyuid=" + showuid;
            }

            DataSet ds = DBHelper.Instance.ExeDataSet(mysql);
            fv_details.DataSource = ds.Tables[0];

            fv_details.DataBind();

            // With no topic row the page shows a deleted-topic message and stops, because the code
            // below reads Rows[0].
            if (ds.Tables[0].Rows.Count <= 0)
            {
                Helper.Result(this, "主题已经被删除");
                return;
            }
            // The author match compares strings; a null uid from the left join becomes an empty
            // string and never matches a user id. FindControl expects the FormView template to
            // contain controls with these ids.
            if ((myid.ToString() == ds.Tables[0].Rows[0]["uid"].ToString()) || isboard)
            {
                canedit = true;
                fv_details.FindControl("caneditthetopic").Visible = true;
            }
            else
            {
                fv_details.FindControl("caneditthetopic").Visible = false;
            }

            // Only board members see the pin controls.
            if (isboard)
            {
                fv_details.FindControl("cantoptopic").Visible = true;
            }
            else
            {
                fv_details.FindControl("cantoptopic").Visible = false;
            }
            // The same encoded title goes to both labels; Button1_Click decodes lb_detail.Text to
            // recover the plain title.
            lbl_title.Text = lb_detail.Text = HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["title"].ToString());
            bool islock = ds.Tables[0].Rows[0]["islock"].ToString() == "1" ? true : false;
            // A locked topic disables both the quick-reply button and the advanced-reply link.
            // Otherwise the link points at Forums_Reply for this topic and board.
            if (islock == true)
            {
                btn_reply.Enabled = false;
                btn_reply.Text = "主题已经锁定";
                hl_advreply.Enabled = false;
            }
            else
            {
                hl_advreply.NavigateUrl = "Forums_Reply.aspx?id=" + id + "&smallid=" + smallid;
            }

            // cp1 pages the replies into rpt_reply, and cp2 shares the same data source so a
            // second pager shows the same pages.
            Helper.PagedList(cp1, rpt_reply, ds.Tables[1].DefaultView);
            cp2.DataSource = this.cp1.DataSource;

        }

        /// <summary>
        /// Quick reply. It needs a user id above zero and an enabled reply button, which Bind has
        /// just set from the lock flag. The reply is saved with an empty title.
        /// </summary>
        protected void Button1_Click(object sender, System.EventArgs e)
        {
            if (UserHelper.GetUserId <= 0)
            {
                Helper.Result(this, "请先登录");
                return;
            }
            if (!btn_reply.Enabled)
            {
                Helper.Result(this, "主题已经锁定");
                return;
            }
            int uid = UserHelper.GetUserId;
            string uname = UserHelper.GetUserName;

            ForumsHelper.Forums_ReplyPost("", this.txt_quickreply.Text, id, smallid, uid, uname, DateTime.Now, HttpUtility.HtmlDecode(lb_detail.Text));
            Response.Redirect("Forums_List.aspx?smallid=" + smallid);

        }

        protected void rpt_reply_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows are skipped; only data rows get action links.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Label lbl_op = e.Item.FindControl("lbl_op") as Label;
                DataRowView drv = e.Item.DataItem as DataRowView;
                // Edit and delete links appear only for the reply's author or a board member.
                // replyuid is read with int.Parse, so a null in that column would throw.
                if (myid == int.Parse(drv["replyuid"].ToString()) || isboard)
                {
                    lbl_op.Text = " <a href='Forums_Reply.aspx?smallid=" + smallid + "&replyid=" + drv["replyid"] + "&id=" + id + "' >编辑</a> &nbsp;&nbsp;";
                    // The delete link passes the reply id as id with op=delreply, which Forums_op
                    // reads as a reply id.
                    lbl_op.Text += " <a href='Forums_op.aspx?op=delreply&smallid=" + smallid + "&id=" + drv["replyid"] + "' target=_blank >删除</a> &nbsp;&nbsp;";
                }
            }
        }
    }
}
