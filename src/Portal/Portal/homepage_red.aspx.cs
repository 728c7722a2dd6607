/*
 * Declares a page class with no members of its own; everything it does comes from Basepage.
 */
namespace Portal.Portal
{
    using System.Web;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using System.Data.SqlClient;

    using SiteUtils;

    using global::Portal.UserControls;


    public class homepage_red : Basepage
    {
    }
}
