/*
 * Creates a new forum topic or edits an existing one, depending on whether the query string has an
 * id. Page_Load sends users without an id to the login page and loads permissions on every
 * request. On first load it sets the button text and, when editing, fills the form through
 * RestorePost. btnSend_Click checks permission and ownership again, works out the topic type,
 * builds the style string from the font controls and saves through ForumsHelper. It then clears
 * the cached forum menu entry and redirects to the board list.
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
    //using Forums.Controls;
    using global::Portal.BLL;

    public class Forums_newspost : Basepage
    {
        protected System.Web.UI.WebControls.Label lb_nav;
        protected System.Web.UI.WebControls.Label lbl_username;
        protected System.Web.UI.WebControls.DropDownList ddl_topictype;
        protected System.Web.UI.WebControls.TextBox txt_title;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.CheckBox bold;
        protected System.Web.UI.WebControls.CheckBox italic;
        protected System.Web.UI.WebControls.CheckBox underline;
        protected System.Web.UI.WebControls.DropDownList color;
        protected System.Web.UI.WebControls.TextBox size;
        protected Zalvatro.Web.Forums.Controls.HeartImgControl HeartImgControl1;
        protected Dotnet.Controls.HtmlEdit he_contents;
        protected System.Web.UI.WebControls.Button btnSend;
        public int smallid = 0;
        public int uid = 0;
        public string uname = "";
        /// <summary>
        /// Zero means a new topic; a positive value is the topic to edit.
        /// </summary>
        public int id = 0;
        public bool isboard = false;
        /// <summary>
        /// Copied from MayWriteForum on every request that passes the login check, so btnSend_Click
        /// can read it on postback.
        /// </summary>
        public bool canpost = false;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Both ids are optional here and stay 0 when absent.
            if (Request.QueryString["smallid"] != null)
            {
                smallid = int.Parse(Request.QueryString["smallid"]);
            }
            if (Request.QueryString["id"] != null)
            {
                id = int.Parse(Request.QueryString["id"]);
            }
            uid = UserHelper.GetUserId;
            // A user id of zero or less is sent to the login page before any permission or form
            // setup.
            if (uid <= 0)
            {
                Helper.Result(this, "请先登录", "../login.aspx");
                return;
            }
            uname = UserHelper.GetUserName;
            PageSecurity pagesec = PortalHelper.GetPageSecurity();
            isboard = pagesec.IsBoard;
            canpost = pagesec.MayWriteForum;
            if (!Page.IsPostBack)
            {
                // Without write permission a message is shown, the send button is disabled and the
                // form is left empty.
                if (canpost == false)
                {
                    Helper.Result(this, "您无权发帖");
                    btnSend.Enabled = false;
                    return;
                }
                // Only board members may pick the topic type. For others btnSend_Click ignores the
                // list and works out the type itself.
                if (isboard)
                {
                    ddl_topictype.Enabled = true;
                }
                else
                {
                    ddl_topictype.Enabled = false;
                }
                ForumsHelper.SetPath(smallid, 0, lb_nav);
                lbl_username.Text = uname;
                if (id > 0)
                {
                    btnSend.Text = "更新话题";
                    this.RestorePost(id, uid);
                }
                else
                {
                    btnSend.Text = "发布话题";
                }


            }
        }

        /// <summary>
        /// Fills the form from a stored topic. Board members can load any topic; others only one
        /// whose senderid equals uid. With no match, Helper.Result is called with a redirect to
        /// forums.aspx and the fields are then set to empty strings.
        /// </summary>
        protected void RestorePost(int id, int uid)
        {
            string posttype = "";
            string title = "";
            string contents = "";
            string style = "";
            string mysql = "";
            if (isboard)
            {
                mysql = " select * from portal_forums_post where id=" + id;
            }
            else
            {
                mysql = " select * from portal_forums_post where id=" + id + " and senderid=" + uid;
            }
            string hearttype = "";
            SqlDataReader dr = DBHelper.Instance.ExeDataReader(mysql);
            dr.Read();
            if (dr.HasRows)
            {
                posttype = dr["posttype"].ToString();
                title = dr["title"].ToString();
                contents = dr["contents"].ToString();
                style = dr["style"].ToString();
                hearttype = dr["hearttype"].ToString();
                dr.Close();
            }
            else
            {
                dr.Close();
                Helper.Result(this, "无权操作", "forums.aspx");
            }

            txt_title.Text = title;

            he_contents.Text = contents;

            // The saved style string is handed to NewsHelper.RestoreFontStyle with the font
            // controls; btnSend_Click builds that string from the same controls with
            // NewsHelper.FontStyle.
            NewsHelper.RestoreFontStyle(bold, italic, underline, color, size, style);
            // FindByValue returns null when posttype is not in the list; the empty catch swallows
            // the resulting exception and leaves the current selection.
            try
            {
                ddl_topictype.Items.FindByValue(posttype).Selected = true;
            }
            catch
            {
            }
        }

        protected void btnSend_Click(object sender, System.EventArgs e)
        {
            // New topics need only canpost. Edits by non-board users also need a topic with this
            // id whose senderid is the current uid.
            if (!canpost || (id > 0 && !isboard && DBHelper.Instance.ExeScalar(" select id from portal_forums_post where id=" + id + " and senderid=" + uid) == null))
            {
                Helper.Result(this, "无权操作");
                return;
            }
            // Board members' choice comes from the drop-down. For everyone else a new topic gets
            // type 0 and an edit keeps the stored posttype, so editing a topic stored as type 2
            // saves 2 again. The selected value is parsed first, so it must be numeric even when
            // the list is disabled.
            int typetopost = int.Parse(ddl_topictype.SelectedItem.Value);
            if (!isboard)
            {
                typetopost = id > 0 ? Convert.ToInt32(DBHelper.Instance.ExeScalar(" select posttype from portal_forums_post where id=" + id)) : 0;
            }
            string style = NewsHelper.FontStyle(bold, italic, underline, color, size);

            string hearttype = HeartImgControl1.GetHeartImg;

            string posttitle = txt_title.Text;

            string postcontents = he_contents.Text;
            if (id > 0)
            {
                ForumsHelper.Forums_UpdatePost(typetopost, hearttype, posttitle, postcontents, id, style);
                // The v_forums_menu cache entry is dropped after every save so it is not served
                // from before the change.
                Cache.Remove("v_forums_menu");
                HttpContext.Current.Response.Redirect("Forums_List.aspx?smallid=" + smallid);

            }
            else
            {
                ForumsHelper.Forums_NewPost(typetopost, hearttype, posttitle, postcontents, smallid, uid, uname, style);
                Cache.Remove("v_forums_menu");

                HttpContext.Current.Response.Redirect("Forums_List.aspx?smallid=" + smallid);
            }

        }
    }
}
