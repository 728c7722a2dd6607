/*
 * Builds a portal tab page by picking a tab id, loading that tab's module rows, and placing each
 * module's user control into a named layout cell. The id comes first from the request parameters,
 * then from route data, then from TabHelper's default tab. For each row, the control path is tried
 * under the current theme's modules folder and falls back to the default folder when that file is
 * absent. Each control is initialised with its module id before it is placed, and a failure in one
 * module writes a message and moves on to the next.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using Portal.BLL;

namespace Portal.Portal
{
    public class Default : Basepage
    {
        protected Panel pnl;
        protected HtmlTableCell leftPanel;
        protected HtmlTableCell contentPanel;
        protected HtmlTableCell rightPanel;

        public int tabId = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Request.Params also searches form, cookie and server variables, so a tabid found
            // there wins over the route value; int.Parse throws on non-numeric input, and this
            // happens outside the per-module try below.
            if (Request.Params["tabid"] != null)
            {
                tabId = int.Parse(Request.Params["tabid"]);
            }
            else
            {
                if (RouteData.Values["tabid"] != null)
                {
                    tabId = int.Parse(RouteData.Values["tabid"].ToString());
                }
                else
                {
                    tabId = TabHelper.GetDefaultTab();
                }

            }

            DataView modules = TabHelper.GetModulesByTabId(tabId);

            if (modules.Count > 0)
            {
                //每条记录都是一个模块，模块是要加载加用户控件
                foreach (DataRowView drv in modules)
                {
                    try
                    {
                        string moduleId = drv["moduleid"].ToString();
                        string source = drv["sourcefile"].ToString();
                        string panelname = drv["panelname"].ToString();
                        string pageurl = "";
                        // Example: theme 'blue' and source 'news.ascx' try
                        // ~/modules/blue/news.ascx first, and use ~/modules/default/news.ascx when
                        // that file does not exist.
                        pageurl = "~/modules/" + this.Page.Theme + "/" + source;
                        if (!File.Exists(Server.MapPath(pageurl)))
                        {
                            pageurl = "~/modules/default/" + source;
                        }
                        ModuleControl portlet = this.Page.LoadControl(pageurl) as ModuleControl;
                        //初始化数据
                        portlet.InitModule(moduleId);
                        // The control's PanelName, read after InitModule has run, picks which cell
                        // inside pnl receives it; a name with no matching cell makes FindControl
                        // return null, and the catch reports the error for that module only.
                        Control cell = pnl.FindControl(portlet.PanelName);
                        cell.Controls.Add(new LiteralControl("<div class=\"block\">"));
                        cell.Controls.Add(portlet);
                        cell.Controls.Add(new LiteralControl("</div>"));
                    }
                    catch (Exception ex)
                    {
                        Response.Write("模块发生错误" + ex.Message);
                    }
                }

            }
        }
    }
}
