using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// A page only users who may write on the tree page / tab of the request may open (see PageSecurity): others go to
/// the sign-in page, or to accessdeny.aspx when signed in.
/// </summary>
public class AdminWritePage : Page
{
    protected virtual bool MayOpen(PageSecurity ps)
    {
        return ps.MayWriteTree;
    }

    protected override void OnInit(EventArgs e)
    {
        CheckRight();
        base.OnInit(e);
    }

    public void CheckRight()
    {
        if (UserHelper.GetUserId <= 0)
        {
            Response.Redirect("~/login.aspx?ReturnUrl=" + Server.UrlEncode(Request.RawUrl));
        }
        else if (!MayOpen(PortalHelper.GetPageSecurity()))
        {
            Response.Redirect("~/accessdeny.aspx");
        }
    }

    /// <summary>Remembers the page the user came from in ViewState["UrlReferrer"] (default.aspx when none).</summary>
    public void Reback()
    {
        ViewState["UrlReferrer"] = Request.UrlReferrer == null ? "default.aspx" : Request.UrlReferrer.ToString();
    }
}

/// <summary>A page only users who may design the tree page / tab of the request may open.</summary>
public class AdminDesignPage : AdminWritePage
{
    protected override bool MayOpen(PageSecurity ps)
    {
        return ps.MayDesignTree;
    }
}

/// <summary>A page of the user admin: administrators only.</summary>
public class AdmBase : AdminWritePage
{
    protected override bool MayOpen(PageSecurity ps)
    {
        return ps.IsAdministrator;
    }
}

namespace Portal.Portal
{
    /// <summary>
    /// Sign-in to the portal (~/login.aspx): a users_users user name and password (Helper.Encrypt); the site's
    /// forms-authentication cookie, then back to ReturnUrl (the portal's home when none).
    /// </summary>
    public class Login : Page
    {
        protected TextBox txt_username;
        protected TextBox txt_password;
        protected Button btn_login;
        protected Label lbl_msg;

        protected void btn_login_Click(object sender, EventArgs e)
        {
            string username = txt_username.Text.Trim().Replace("'", "''");
            if (DBHelper.Instance.ExeNonquery(" update users_users set lastlogin=getdate() where username=N'" + username + "' and password='" + Helper.Encrypt(txt_password.Text) + "'") <= 0)
            {
                lbl_msg.Text = "用户名或密码错误";
                return;
            }
            FormsAuthentication.SetAuthCookie(txt_username.Text.Trim(), false);
            string url = Request.QueryString["ReturnUrl"];
            Response.Redirect(url != null && url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\") ? url : "~/portal/default.aspx");
        }
    }
}
