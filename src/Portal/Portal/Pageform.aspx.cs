namespace Portal.Portal
{
    using System;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// 在页面里添加Form表单 (~/portal/Pageform.aspx): title, title image address and contents become a portal_pageform row
    /// of the module on the tree page, which Pageform.ascx and home_pic.aspx show.
    /// </summary>
    public class PageForm : AdminWritePage
    {
        protected System.Web.UI.WebControls.TextBox title;
        protected System.Web.UI.WebControls.TextBox titleimg;
        protected Dotnet.Controls.HtmlEdit contents;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                Reback();
            }
        }

        public void UpdateBtn_Click(object sender, System.EventArgs e)
        {
            if (!Page.IsValid) return;
            SqlParameter[] ps = new SqlParameter[] { new SqlParameter("@title", title.Text), new SqlParameter("@titleimg", titleimg.Text), new SqlParameter("@contents", contents.Text) };
            DBHelper.Instance.ExeNonquery(" insert into portal_pageform (treeid, mid, uid, title, titleimg, contents) values (" + int.Parse(Request.QueryString["treeid"]) + "," + int.Parse(Request.QueryString["mid"]) + "," + UserHelper.GetUserId + ", @title, @titleimg, @contents)", ps);
            Helper.Refresh();
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

        public void CancelBtn_Click(object sender, System.EventArgs e)
        {
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }
    }
}
