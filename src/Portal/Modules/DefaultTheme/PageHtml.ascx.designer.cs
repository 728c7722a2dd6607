namespace Portal.Modules
{
    public partial class PageHtml
    {
        protected global::System.Web.UI.WebControls.Panel pnl_holder;
    }
}
