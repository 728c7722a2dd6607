/*
 * Admin page that only hosts the PItemsControl2 user control; its load handler adds no logic of
 * its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Zalvatro.Web.Portal
{
    public class MessageConfig :AdminWritePage
    {
        protected Zalvatro.Web.UserControls.PItemsControl PItemsControl2;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
