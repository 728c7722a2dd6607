/*
 * Home page that, on the first request only, fills three repeaters with the ten newest public
 * documents, announcements and job postings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


 
namespace Portal.Portal
{
    public class homepage_default : Basepage
    {
        protected Repeater rpt_pagedoc;
        protected Repeater rpt_announce;
        protected Repeater rpt_job;
         
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                
                GetDataFormDB();
            }
        }



            /// <summary>
            /// A document counts as public when the read roles that apply are null or empty. Those
            /// are the tab's readroles when the page inherits, otherwise the page's own.
            /// </summary>
            public void GetDataFormDB()
            {
                //最新文档（所有人可浏览的页面上的）、公告、招聘
                rpt_pagedoc.DataSource = DBHelper.Instance.ExeDataSet(" select top 10 D.id, D.guid, D.filename, D.createdate from portal_pagedoc D join portal_pages P on P.id=D.treeid join portal_tabs T on T.tabid=P.tabid where D.isdelete=0 and isnull(case when P.inherit=1 then T.readroles else P.readroles end,'')='' order by D.id desc");
                rpt_pagedoc.DataBind();
                // Announcements flagged istop sort first, then the newest itemid.
                rpt_announce.DataSource = DBHelper.Instance.ExeDataSet(" select top 10 itemid, tabid, catid, title, createdate from v_Announcements order by istop desc, itemid desc");
                rpt_announce.DataBind();
                // The left join keeps jobs whose module row is missing, with tabid null.
                rpt_job.DataSource = DBHelper.Instance.ExeDataSet(" select top 10 J.itemid, J.catid, J.jobtitle, J.createdate, M.tabid from portal_job J left join portal_modules M on M.moduleid=J.moduleid order by J.itemid desc");
                rpt_job.DataBind();
        }
    
    }
}
