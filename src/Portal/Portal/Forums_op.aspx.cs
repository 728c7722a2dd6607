/*
 * Carries out moderation actions on forum posts: deleting or locking a topic, setting its type, or
 * deleting a reply. Page_Load reads id, smallid and senderid and shows the panel that matches the
 * op query value. The button in that panel then does the work on postback. Deleting and locking a
 * topic need a board member or the topic's sender, and setting the type needs a board member. For
 * reply deletion, the SQL itself limits non-board users to their own replies.
 */
namespace Portal.Portal
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using SiteUtils;
    using global::Portal.BLL;

    public class Forums_op : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Panel pnl_del;
        protected System.Web.UI.WebControls.Button btn_del;
        protected System.Web.UI.WebControls.Panel pnl_lock;
        protected System.Web.UI.WebControls.Button btn_lock;
        protected System.Web.UI.WebControls.Panel pnl_top;
        protected System.Web.UI.WebControls.DropDownList ddl_posttype;
        protected System.Web.UI.WebControls.Button btn_top;
        protected System.Web.UI.WebControls.Panel pnl_delreply;
        protected System.Web.UI.WebControls.Button btn_delreply;
        public int smallid = 0;
        public int senderid = 0;
        /// <summary>
        /// Topic id for del, lock and top; for delreply it holds a reply id, as the link built in
        /// Forums_details passes it.
        /// </summary>
        public int id = 0;
        public bool isboard = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["id"] != null)
            {
                id = int.Parse(Request.QueryString["id"]);
            }
            if (Request.QueryString["smallid"] != null)
            {
                smallid = int.Parse(Request.QueryString["smallid"]);
            }
            if (Request.QueryString["senderid"] != null)
            {
                senderid = int.Parse(Request.QueryString["senderid"]);
            }
            // Each op value shows at most one panel; a missing or unknown op shows none.
            if (Request.QueryString["op"] == "del")
            {
                pnl_del.Visible = true;
            }
            if (Request.QueryString["op"] == "lock")
            {
                pnl_lock.Visible = true;
            }
            if (Request.QueryString["op"] == "top")
            {
                pnl_top.Visible = true;
            }
            if (Request.QueryString["op"] == "delreply")
            {
                pnl_delreply.Visible = true;
            }
            PageSecurity pagesec = PortalHelper.GetPageSecurity();
            // When no security object is returned, one is built from smallid with zeros for its
            // other arguments, so IsBoard can be read without a null check.
            if (pagesec == null)
            {
                pagesec = new PageSecurity(0, 0, smallid, 0, 0, 0);
            }
            isboard = pagesec.IsBoard;
            if (isboard)
            {
                ddl_posttype.Enabled = true;
            }
            else
            {
                ddl_posttype.Enabled = false;
            }
        }


        // 版主或发帖者本人才能删除、锁定主题
        private bool MayEditTopic()
        {
            // Board members pass at once. Otherwise the topic must exist with senderid equal to
            // the current user id; a null scalar means it does not.
            return isboard || DBHelper.Instance.ExeScalar(" select id from portal_forums_post where id=" + id + " and senderid=" + UserHelper.GetUserId) != null;
        }

        protected void btn_del_Click(object sender, EventArgs e)
        {
            if (!MayEditTopic())
            {
                Helper.Result(this, "无权操作");
                return;
            }
            // senderid is passed on exactly as read from the query string.
            ForumsHelper.Forums_DelPost(id, smallid, senderid);
        }

        protected void btn_lock_Click(object sender, EventArgs e)
        {
            if (!MayEditTopic())
            {
                Helper.Result(this, "无权操作");
                return;
            }
            ForumsHelper.Forums_LockPost(id);
        }

        protected void btn_top_Click(object sender, EventArgs e)
        {
            if (!isboard)
            {
                Helper.Result(this, "无权操作");
                return;
            }
            // The new type is parsed from the selected drop-down value; only board members reach
            // this update.
            DBHelper.Instance.ExeNonquery(" update portal_forums_post set posttype=" + int.Parse(ddl_posttype.SelectedItem.Value) + " where id=" + id);
        }

        protected void btn_delreply_Click(object sender, EventArgs e)
        {
            string sql = "";
            if (isboard)
            {// 管理员直接删除

                sql = "delete from portal_forums_reply where replyid=" + id;
            }
            else
            {// 非管理员 发帖者自己删除回复

                // With the user id in the WHERE clause, deleting someone else's reply matches zero
                // rows and gives no message.
                sql = "delete from portal_forums_reply where replyid=" + id + " and replyuid=" + UserHelper.GetUserId;
            }
            DBHelper.Instance.ExeNonquery(sql);
        }
    }
}
