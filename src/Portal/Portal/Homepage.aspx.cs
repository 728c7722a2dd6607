/*
 * Homepage code-behind that inherits Basepage and does nothing of its own when it loads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Portal.Portal
{
    public class Homepage_default : Basepage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

    }
}
