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



            public void GetDataFormDB()
            {

        }
    
    }
}
