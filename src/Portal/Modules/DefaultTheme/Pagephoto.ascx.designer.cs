namespace Portal.Modules
{
    public partial class Pagephoto
    {
        protected global::System.Web.UI.WebControls.DataList dl_photo;
        protected global::System.Web.UI.WebControls.Label lbl_pagesize;
        protected global::System.Web.UI.WebControls.HiddenField hf_pagesize;
    }
}
