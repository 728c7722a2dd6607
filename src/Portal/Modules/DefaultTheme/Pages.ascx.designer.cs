namespace Zalvatro.Web.Modules
{
    public partial class Pages
    {
        protected global::System.Web.UI.WebControls.HiddenField hf_mid;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl moduleblock;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl moduleblocktitle;
        protected global::Zalvatro.Web.Portal.ModuleTitle Title1;
        protected global::System.Web.UI.WebControls.Label lbl_pagetitle;
        protected global::System.Web.UI.WebControls.Literal lt_tree;
        protected global::System.Web.UI.WebControls.Literal lbl_currentpath;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink0;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink2;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink3;
        protected global::System.Web.UI.WebControls.HyperLink HyperLink4;
        protected global::System.Web.UI.WebControls.Label lbl_uploaddoc;
        protected global::System.Web.UI.WebControls.Label lbl_uploadpic;
        protected global::System.Web.UI.WebControls.Label lbl_html;
        protected global::System.Web.UI.WebControls.Label lbl_pageform;
        protected global::System.Web.UI.WebControls.PlaceHolder ph_conctolhold;
        protected global::System.Web.UI.WebControls.Panel pnl_status;
    }
}
