namespace Portal.Portal
{
    using System;
    using System.Data.SqlClient;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// 上传文件 (~/portal/Pagedoc.aspx): the file becomes a portal_pagedoc row of the module on the tree page, which
    /// Pagedoc.ascx lists and binn.ashx?id=&amp;guid= serves.
    /// </summary>
    public class PageDoc : AdminWritePage
    {
        protected System.Web.UI.WebControls.FileUpload docfile;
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
            HttpPostedFile file = docfile.PostedFile;
            SqlParameter[] ps = new SqlParameter[] { new SqlParameter("@username", UserHelper.GetUserName), new SqlParameter("@guid", Guid.NewGuid().ToString()), new SqlParameter("@filename", Path.GetFileName(file.FileName)),
                new SqlParameter("@contenttype", file.ContentType), new SqlParameter("@length", file.ContentLength), new SqlParameter("@docs", docfile.FileBytes) };
            DBHelper.Instance.ExeNonquery(" insert into portal_pagedoc (treeid, mid, uid, username, guid, filename, contenttype, length, docs) values (" + int.Parse(Request.QueryString["treeid"]) + "," + int.Parse(Request.QueryString["mid"]) + "," + UserHelper.GetUserId + ", @username, @guid, @filename, @contenttype, @length, @docs)", ps);
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

        public void CancelBtn_Click(object sender, System.EventArgs e)
        {
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }
    }
}
