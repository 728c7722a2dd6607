/*
 * Edits the display settings of one portal module, chosen by the mid query value. On first load it
 * calls Reback, then fills the name, size, CSS and showhand fields from TabHelper.GetModulesById.
 * UpdateBtn_Click writes them back in one UPDATE, calls Helper.Refresh and redirects to the URL
 * held in view state under UrlReferrer. CancelBtn_Click redirects to that URL without saving.
 */
namespace Portal.Portal
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using PageControls;

    using SiteUtils;

    using global::Portal.UserControls;
    using global::Portal.Code;
    using global::Portal.BLL;


    public class ModuleBlockSetting : AdminDesignPage
    {
        protected System.Web.UI.WebControls.TextBox modulename;
        protected System.Web.UI.WebControls.TextBox width;
        protected System.Web.UI.WebControls.TextBox height;
        protected System.Web.UI.WebControls.CheckBox showhand;
        protected System.Web.UI.WebControls.TextBox cssclass;
        protected System.Web.UI.WebControls.TextBox css;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                Reback();
                // When no module row matches, the fields keep their markup defaults.
                DataView dv = TabHelper.GetModulesById(int.Parse(Request.QueryString["mid"]));
                if (dv.Count > 0)
                {
                    DataRowView drv = dv[0];
                    width.Text = drv["width"].ToString();
                    height.Text = drv["height"].ToString();
                    cssclass.Text = drv["cssclass"].ToString();
                    modulename.Text = drv["modulename"].ToString();
                    this.css.Text = drv["css"].ToString();
                    // showhand is stored as 1 or 0 and read back by comparing its text with "1".
                    showhand.Checked = drv["showhand"].ToString() == "1" ? true : false;
                }
            }
        }

        public void UpdateBtn_Click(object sender, System.EventArgs e)
        {
            string showhandValue = showhand.Checked == true ? "1" : "0";

            // Text values have single quotes doubled inside their SQL literals. Width, height and
            // mid go through int.Parse, so a blank or non-numeric box throws before anything is
            // written.
            string mysql = " update portal_modules set modulename='" + modulename.Text.Replace("'", "''") + "',width=" + int.Parse(width.Text) + ", height=" + int.Parse(height.Text) + ", cssclass='" + cssclass.Text.Replace("'", "''") + "', showhand=" + showhandValue + ", css='" + css.Text.Replace("'", "''") + "' where moduleid=" + int.Parse(Request.QueryString["mid"]);

            DBHelper.Instance.ExeNonquery(mysql);
            // The refresh runs after the update and before the redirect, so the changed module
            // settings are in place before control leaves the page.
            Helper.Refresh();
            Response.Redirect((string)ViewState["UrlReferrer"]);

        }

        public void CancelBtn_Click(object sender, System.EventArgs e)
        {
            Response.Redirect((string)ViewState["UrlReferrer"]);
        }

    }
}
