/*
 * Shows and saves the inherit flag of one portal page row, chosen by the tabid query value, as a
 * checkbox. First load reads the flag and ticks the box only when it reads "1"; Button1_Click
 * writes 1 or 0 back. The roletype query value is copied into hf_menuid on every request.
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
    using global::Portal.UserControls;

    public class InheritSet : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected TabSecMenu TabSecMenu1;
        protected System.Web.UI.WebControls.CheckBox CheckBox1;
        protected System.Web.UI.WebControls.Button btn_ok;
        protected System.Web.UI.WebControls.HiddenField hf_menuid;
        protected void Page_Load(object sender, EventArgs e)
        {
            hf_menuid.Value = Request.QueryString["roletype"];
            if (!Page.IsPostBack)
            {
                // int.Parse throws when tabid is missing, and calling ToString on the scalar
                // throws when no page row has that id.
                string inherit = DBHelper.Instance.ExeScalar(" select inherit from portal_pages where id=" + int.Parse(Request.QueryString["tabid"])).ToString();
                if (inherit == "1")
                {
                    CheckBox1.Checked = true;
                }
                else
                {
                    CheckBox1.Checked= false;
                }
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string inherit = CheckBox1.Checked == true ? "1" : "0";
            string sql = " update portal_pages set  inherit=" + inherit + " where id=" + int.Parse(Request.QueryString["tabid"]);
            DBHelper.Instance.ExeNonquery(sql);
        }
    }
}
