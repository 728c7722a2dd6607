/*
 * Declares controls for a category name, page counts and a DataList; Page_Load is empty, so
 * nothing in this class fills them.
 */
namespace Portal.Portal
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using SiteUtils;

    public class Lists : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal catname;
        protected System.Web.UI.WebControls.Literal totalpage;
        protected System.Web.UI.WebControls.Label pagesize;
        protected System.Web.UI.WebControls.Literal Literal1;
        protected System.Web.UI.WebControls.DataList newslist;
        protected System.Web.UI.WebControls.Literal Literal2;

        protected void Page_Load(object sender, System.EventArgs e)
        {


        }
    }
}
