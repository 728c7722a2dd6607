/*
 * Shows the forum category menu. The top-level categories for an optional bigid query value are
 * bound to a repeater, and the navigation label is set for the same id. BindSmallMenu returns the
 * sub-categories for one category, using the power-user flag that is read once on the first
 * request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Zalvatro.Entity;
using Zalvatro.BLL;
using Portal.BLL;
namespace Zalvatro.Web.Portal
{
    /// <summary>
    /// Forums 的摘要说明
    /// </summary>
    public class Forums : Basepage
    {
        public string xmlpath = "~/app_data/discuz.xml";
        private int bigid = 0;
        /// <summary>
        /// Set only inside the !IsPostBack branch, so on postbacks it stays false when
        /// BindSmallMenu is called.
        /// </summary>
        public bool ispoweruser =false;
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["bigid"] != null)
            {
                // Without a bigid query value it stays 0, and 0 is passed to both the menu query
                // and the navigation path.
                bigid = int.Parse(Request.QueryString["bigid"]);
            }
            if (!Page.IsPostBack)
            {
                PageSecurity ps =PortalHelper.GetPageSecurity ();
                if (ps.IsPowerUsers) {
                    ispoweruser=true;
                }
                BindBigMenu();
                ForumsHelper.SetPath(0, bigid, lb_nav);


            }
        }
        protected System.Web.UI.WebControls.Label lb_nav;
        protected System.Web.UI.WebControls.Repeater rpt_bigmenu;
        /// <summary>
        /// 绑定大类菜单
        /// </summary>
        public void BindBigMenu()
        {
 
            DataView bigMenus = ForumsHelper.GetBigMenuById(bigid);
            rpt_bigmenu.DataSource = bigMenus;
            rpt_bigmenu.DataBind();
        }
        /// <summary>
        /// 返回小类信息
        /// </summary>
        /// <param name="bigid"></param>
        /// <returns></returns>
        public DataView BindSmallMenu(object bigid)
        {
           // The unboxing cast needs a boxed int; any other type, such as a long or a string,
           // throws InvalidCastException.
           return ForumsHelper.GetSmallMenuByBigId((int)bigid,ispoweruser);
            
        }
    }
}
