namespace Portal.Portal
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>设置编辑模块位置 (~/portal/pagemoduleposition.aspx): the panel of portal/default.aspx the module sits in, and its order.</summary>
    public class PageModulePosition : AdminWritePage
    {
        protected System.Web.UI.WebControls.DropDownList panelname;
        protected System.Web.UI.WebControls.TextBox orderid;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                Reback();
                DataView dv = TabHelper.GetModulesById(int.Parse(Request.QueryString["mid"]));
                if (dv.Count > 0)
                {
                    panelname.SelectedValue = dv[0]["panelname"].ToString();
                    orderid.Text = dv[0]["orderid"].ToString();
                }
            }
        }

        public void UpdateBtn_Click(object sender, System.EventArgs e)
        {
            DBHelper.Instance.ExeNonquery(" update portal_modules set panelname='" + panelname.SelectedValue.Replace("'", "''") + "', orderid=" + int.Parse(orderid.Text) + " where moduleid=" + int.Parse(Request.QueryString["mid"]));
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

        public void CancelBtn_Click(object sender, System.EventArgs e)
        {
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }
    }
}
