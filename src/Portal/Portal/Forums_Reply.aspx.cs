/*
 * Lets a user write a new reply to a forum topic or edit an existing one. Which of the two happens
 * depends on whether the query string carries a replyid. Page_Load reads the topic id, board id
 * and optional replyid on every request, so these fields are set again on postback before
 * btn_reply_Click runs. On first load it checks write permission, fills the back link from the
 * topic row and, for an edit, preloads the reply through RestoreReply. btn_reply_Click repeats the
 * permission, lock and ownership checks against the database before saving, then redirects to the
 * board list.
 */
namespace Zalvatro.Web.Portal
{
    using System;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using SiteUtils;
    using global::Portal.BLL;
    using Dotnet.Controls;

    public class Forums_Reply : Basepage
    {
        protected System.Web.UI.WebControls.Label lb_nav;
        protected System.Web.UI.WebControls.HyperLink hl_back;
        protected System.Web.UI.WebControls.TextBox txt_title;
        protected Dotnet.Controls.HtmlEdit HtmlEdit1;
        protected System.Web.UI.WebControls.Button btn_reply;
        protected System.Web.UI.WebControls.Button Button2;

        /// <summary>
        /// Topic id from the id query value; together with smallid it is parsed on every request,
        /// including postbacks.
        /// </summary>
        public int topicid = 0;
        public int smallid = 0;
        /// <summary>
        /// Zero means a new reply; a positive value switches the page into edit mode for that reply
        /// row.
        /// </summary>
        public int replyid = 0;
        public int uid = 0;
        public string uname = "";
        /// <summary>
        /// Copied from PageSecurity.IsBoard; board members skip the lock and ownership checks. It
        /// is set only on first load and inside btn_reply_Click, so on other postbacks it keeps its
        /// default false.
        /// </summary>
        public bool isboard = false;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            uid = UserHelper.GetUserId;
            uname = UserHelper.GetUserName;
            // int.Parse throws when id or smallid is missing or not a number; replyid is optional
            // and stays 0 when absent.
            topicid = int.Parse(Request.QueryString["id"]);
            smallid = int.Parse(Request.QueryString["smallid"]);
            if (Request.QueryString["replyid"] != null)
            {
                replyid = int.Parse(Request.QueryString["replyid"]);
            }
            if (!Page.IsPostBack)
            {
                PageSecurity pagesec = PortalHelper.GetPageSecurity();
                isboard = pagesec.IsBoard;
                // Without forum write permission the reply button is disabled and a message is
                // shown; the return skips loading the topic and the reply.
                if (!pagesec.MayWriteForum)
                {
                    btn_reply.Enabled = false;
                    Helper.Result(this, "无法回复帖子");
                    return;
                }

                // The topic row supplies the back-link text, its URL and the lock flag; when no
                // row matches, the back link stays empty.
                SqlDataReader dr = DBHelper.Instance.ExeDataReader(" select id,smallid, title,islock from  portal_forums_post where id=" + topicid);
                dr.Read();
                if (dr.HasRows)
                {
                    // The title is HTML-encoded for display; btn_reply_Click decodes hl_back.Text
                    // again to pass the plain title to Forums_ReplyPost.
                    hl_back.Text = HttpUtility.HtmlEncode(dr["title"].ToString());
                    hl_back.NavigateUrl = "Forums_details.aspx?id=" + dr["id"].ToString() + "&smallid=" + dr["smallid"].ToString();
                    // islock is compared as text, so only a value whose string form is "1" counts
                    // as locked; board members keep the button enabled even then.
                    if (dr["islock"].ToString() == "1")
                    {
                        if (!isboard) // 不是管理员才这样做
                        {
                            btn_reply.Enabled = false;
                            btn_reply.Text = "帖子已经锁定，无法修改/回复，请联系管理员修改或者先解锁";
                        }
                    }
                }
                dr.Close();

                ForumsHelper.SetPath(smallid, 0, lb_nav);


                if (replyid > 0)
                {
                    // Runs after isboard was set above, because RestoreReply uses it to decide
                    // whether to filter by owner.
                    this.RestoreReply(replyid, uid);
                }
            }
        }

        /// <summary>
        /// Loads a reply's title and contents into the form. Board members may load any reply;
        /// others only one whose replyuid equals uid. When no row matches, Helper.Result is called
        /// with a redirect to the topic page, and the title box and editor are then set to empty
        /// strings.
        /// </summary>
        public void RestoreReply(int replyid, int uid)
        {
            string title = "";
            string contents = "";
            string mysql = "";
            if (isboard)
            {
                mysql = " select * from portal_forums_reply where replyid=" + replyid;
            }
            else
            {
                mysql = " select * from portal_forums_reply where replyid=" + replyid + " and replyuid=" + uid;
            }
            SqlDataReader dr = DBHelper.Instance.ExeDataReader(mysql);
            dr.Read();
            if (dr.HasRows)
            {
                title = dr["title"].ToString();
                contents = dr["contents"].ToString();
                dr.Close();
            }
            else
            {
                dr.Close();
                Helper.Result(this, "无权编辑", "Forums_details.aspx?id=" + topicid + "&smallid=" + smallid);
            }
            txt_title.Text = title;
            HtmlEdit1.Text = contents;
        }

        protected void btn_reply_Click(object sender, System.EventArgs e)
        {
            // The checks are made again here on the server rather than trusting the button state
            // set on first load.
            int uid = UserHelper.GetUserId;
            string uname = UserHelper.GetUserName;
            PageSecurity pagesec = PortalHelper.GetPageSecurity();
            isboard = pagesec.IsBoard;
            // Write permission is always required. A non-board user is refused when the topic's
            // islock reads "1", or, when editing, when no reply with this replyid has replyuid
            // equal to the user. string.Concat turns a null scalar into an empty string, so a
            // missing topic counts as unlocked.
            if (!pagesec.MayWriteForum || (!isboard && (string.Concat(DBHelper.Instance.ExeScalar(" select islock from portal_forums_post where id=" + topicid)) == "1"
                || (replyid > 0 && DBHelper.Instance.ExeScalar(" select replyid from portal_forums_reply where replyid=" + replyid + " and replyuid=" + uid) == null))))
            {
                Helper.Result(this, "无权编辑");
                return;
            }
            // A positive replyid updates that reply in place. Otherwise a new reply is stored with
            // the current time and the topic title recovered from the back link.
            if (replyid > 0)
            {

                ForumsHelper.Forums_ReplyPostUpdate(txt_title.Text, HtmlEdit1.Text, replyid);
            }
            else
            {
                ForumsHelper.Forums_ReplyPost(txt_title.Text, HtmlEdit1.Text, topicid, smallid, uid, uname, DateTime.Now, HttpUtility.HtmlDecode(hl_back.Text));
            }
            // Both paths return to the board list for smallid, not to the topic itself.
            Response.Redirect("Forums_List.aspx?smallid=" + smallid);
        }

        protected void Button2_Click(object sender, System.EventArgs e)
        {
            // Leaves without saving; the list URL also carries the topic id.
            Response.Redirect("Forums_List.aspx?smallid=" + smallid + "&id=" + topicid);
        }
    }
}
