namespace Portal.Portal
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// 在页面增加/编辑HTML文本控件 (~/portal/PageContents.aspx, also linked as pagecontents.aspx): with mid and treeid a new
    /// portal_pagescontents block of the module on the tree page, with id that block changed or deleted (isdeleted).
    /// </summary>
    public class PageContents : AdminWritePage
    {
        protected System.Web.UI.WebControls.TextBox title;
        protected System.Web.UI.WebControls.CheckBox isshowtitle;
        protected Dotnet.Controls.HtmlEdit contents;
        protected System.Web.UI.WebControls.TextBox orderid;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.WebControls.Button Button3;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                Reback();
                Button3.Visible = Request.QueryString["id"] != null;
                if (Request.QueryString["id"] != null)
                {
                    DataSet ds = DBHelper.Instance.ExeDataSet(" select * from portal_pagescontents where id=" + int.Parse(Request.QueryString["id"]));
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr = ds.Tables[0].Rows[0];
                        title.Text = dr["title"].ToString();
                        isshowtitle.Checked = dr["isshowtitle"].ToString() == "1";
                        contents.Text = dr["contents"].ToString();
                        orderid.Text = dr["orderid"].ToString();
                    }
                }
            }
        }

        public void UpdateBtn_Click(object sender, System.EventArgs e)
        {
            if (!Page.IsValid) return;
            SqlParameter[] ps = new SqlParameter[] { new SqlParameter("@title", title.Text), new SqlParameter("@contents", contents.Text), new SqlParameter("@isshowtitle", isshowtitle.Checked ? 1 : 0), new SqlParameter("@orderid", int.Parse(orderid.Text)) };
            if (Request.QueryString["id"] != null)
            {
                DBHelper.Instance.ExeNonquery(" update portal_pagescontents set title=@title, contents=@contents, isshowtitle=@isshowtitle, orderid=@orderid where id=" + int.Parse(Request.QueryString["id"]), ps);
            }
            else
            {
                DBHelper.Instance.ExeNonquery(" insert into portal_pagescontents (moduleid, treeid, title, contents, isshowtitle, orderid) values (" + int.Parse(Request.QueryString["mid"]) + "," + int.Parse(Request.QueryString["treeid"]) + ", @title, @contents, @isshowtitle, @orderid)", ps);
            }
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

        public void DeleteBtn_Click(object sender, System.EventArgs e)
        {
            DBHelper.Instance.ExeNonquery(" update portal_pagescontents set isdeleted=1 where id=" + int.Parse(Request.QueryString["id"]));
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

        public void CancelBtn_Click(object sender, System.EventArgs e)
        {
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }
    }
}
