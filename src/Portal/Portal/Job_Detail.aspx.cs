/*
 * Shows one job posting with a category menu and a breadcrumb. All four query values are required
 * integers and are parsed on every request. The menu and breadcrumb are built only on first load.
 * The job row is queried and bound to fv_detail on every request, and when it exists its jobtitle
 * becomes both the heading and the browser title.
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

    using SiteUtils;
    using global::Portal.BLL;
    using global::Portal.Code;

    public class Job_Detail : Basepage
    {
        protected System.Web.UI.WebControls.Label lbl_pagetitle;
        protected System.Web.UI.WebControls.Repeater rpt_job_nav;
        protected System.Web.UI.WebControls.Literal lt_bc;
        protected System.Web.UI.WebControls.Label lbl_title;
        protected System.Web.UI.WebControls.FormView fv_detail;
        public int _itemid = 0;
        public int _mid = 0;
        public int _tabid = 0;
        public int _jobcatid = 0;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // int.Parse throws if itemid, mid, tabid or jobcatid is missing or not numeric.
            _itemid = int.Parse(Request.QueryString["itemid"]);
            _mid = int.Parse(Request.QueryString["mid"]);
            _tabid = int.Parse(Request.QueryString["tabid"]);
            _jobcatid = int.Parse(Request.QueryString["jobcatid"]);
            if (!Page.IsPostBack)
            {
                rpt_job_nav.DataSource = JobHelper.GetJobCat(_mid);
                rpt_job_nav.DataBind();

                lt_bc.Text = NavHelper.BuildLevel3Nav(_tabid.ToString(), _jobcatid.ToString(), _itemid, "job");
            }




            DataSet itemds = DBHelper.Instance.ExeDataSet(" select * from portal_job where itemid=" + _itemid);

            if (itemds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = itemds.Tables[0].Rows[0];


                Page.Title = lbl_title.Text = dr["jobtitle"].ToString();
            }

            // The whole DataSet is bound, so an unknown itemid binds an empty table and leaves the
            // title unchanged.
            fv_detail.DataSource = itemds;
            fv_detail.DataBind();

        }
    }
}
