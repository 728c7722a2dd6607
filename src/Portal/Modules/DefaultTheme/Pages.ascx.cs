/*
 * Drives a tab's page tree. Page_Load resolves the node to show, checks page security, builds the
 * side tree and the breadcrumb, and sets which add and publish links show. It then loads the
 * content control matching the node's types value into ph_conctolhold. InitTree takes the tab's
 * nodes from BuildTree, and InitInfo with the recursive GetTreeNode turns them into nested ul/li
 * markup in strHtml. The node's dot-separated path decides which branches open. InitTree and
 * InitBreadMenu read treeid from the query string themselves, which is why Page_Load redirects to
 * a URL carrying treeid once it finds a default node.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using Newtonsoft.Json;
using Zalvatro.Web.TreeLoad;
using System.Linq;
using Zalvatro.ETE;
using Portal.BLL;
using System.Transactions;
using System.IO;
using System.Web.Configuration;
using Portal.Modules;
namespace Zalvatro.Web.Modules
{
    public partial class Pages : global::Portal.BLL.ModuleControl
    {
        #region 属性
        /// <summary>
        /// Node id to display. It stays 0 when neither the query string nor the tab's first page
        /// supplies one, and then no content control is loaded.
        /// </summary>
        public int treeid = 0;
        /// <summary>
        /// Address of the add-content popup, rebuilt in each content type branch of Page_Load.
        /// </summary>
        public string url = "";
        /// <summary>
        /// Accumulates the side-tree markup. InitInfo appends top-level items here, while
        /// GetTreeNode returns nested lists as separate strings.
        /// </summary>
        public StringBuilder strHtml = new StringBuilder();
        /// <summary>
        /// Every node of the tab as returned by BuildTree. All child filters in the tree methods
        /// run against it.
        /// </summary>
        private DataTable dtOrg = new DataTable();
        /// <summary>
        /// Current node id as text. It is compared with each rendered node id to mark the current
        /// item and stays "0" when treeid is absent.
        /// </summary>
        public string _currentTreeId = "0";
        public string _sql="";
        /// <summary>
        /// path用来保存树的路径(以.分隔),后面跟.号用来判断是否是子节点。
        /// </summary>
        public string path = "";
        public string _tabid = "0";
        public string _mid = "0";
        /// <summary>
        /// Static, so it is initialised once from the request that first touches the class and then
        /// shared. Page_Load appends a trailing slash when one is missing.
        /// </summary>
        public static string apppath = HttpContext.Current.Request.ApplicationPath;
        #endregion

        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            // The module id goes both into hf_mid, rendered with the control, and into _mid.
            _mid = hf_mid.Value = ModuleId.ToString();
            _tabid = Request.QueryString["tabid"];
            
            if(!apppath.EndsWith("/"))
            {
                apppath += "/";
            }

            // An explicit treeid wins. int.Parse throws on a non-numeric value.
            if (Request.QueryString["treeid"] != null)
            {
                treeid=int.Parse(Request.QueryString["treeid"]);
            }
            else
            {
                
                // Outside edit mode, a request without treeid falls back to the tab's first node,
                // ordered by orderid then id. Any failure, including an empty result, leaves
                // treeid at 0.
                if (!PortalHelper.iseditmode)
                {
                    int tabidValue;
                    int.TryParse(_tabid, out tabidValue);
                    string query = "select top 1 id from portal_pages where tabid=" + TabId + " order by orderid asc, id asc  ";
                    try
                    {
                        treeid = int.Parse(DBHelper.Instance.ExeScalar(query).ToString());
                    }
                    catch
                    {
                        treeid = 0;
                    }
                }
                // When a node was found, the browser is redirected to the same page with treeid
                // set and the response ends. The rest of the load then runs on that second
                // request.
                if (treeid != 0)
                {
                    string url = PortalHelper.UpdateQueryStringItem(HttpContext.Current.Request, "treeid", treeid.ToString());
                    Response.Redirect("default.aspx?tabid=" + TabId + "&treeid=" + treeid  , true);
                }
              
            }
            // Response.Redirect with one argument ends the response, so a user without security
            // info never reaches the code below.
            PageSecurity psi = PortalHelper.GetPageSecurity();
            if (psi == null)
            {
                Response.Redirect("../login.aspx");
            }

            bool _mayReadTree = psi.MayReadTree;
            bool _mayWriteTree = psi.MayWriteTree;
            bool _mayDesignTree = psi.MayDesignTree;
            bool _isAdministrator = psi.IsAdministrator;
            bool _isPowerUser = psi.IsPowerUsers;
          
            // The tree and breadcrumb are built before the content branch, on every request that
            // gets this far.
            InitTree();
            InitBreadMenu();
            //设置顶部编辑的添加菜单是否可见
            if (PortalHelper.iseditmode)
            {
                // The design right shows every add link, the publish panel pnl_status and
                // HyperLink0. The write right shows the add links without the publish panel. Lower
                // rights, or leaving edit mode, hide the add links and the panel.
                if (_mayDesignTree)
                {
                    HyperLink1.Visible = true;
                    lbl_uploaddoc.Visible = true;//page doc
                    lbl_html.Visible = true;//page content
                    HyperLink2.Visible = true;
                    lbl_uploadpic.Visible = true;//page content
                    pnl_status.Visible = true;
                    lbl_pageform.Visible = true;
                    HyperLink0.Visible = true;
                }
                else if (_mayWriteTree)
                {
                    HyperLink1.Visible = true;
                    lbl_uploaddoc.Visible = true;//page doc
                    lbl_html.Visible = true;//page content
                    HyperLink2.Visible = true;
                    lbl_uploadpic.Visible = true;//page content
                    lbl_pageform.Visible = true;
                    pnl_status.Visible = false;//隐藏发布菜单
                }
                else
                {
                    HyperLink1.Visible = false;
                    lbl_uploaddoc.Visible = false;
                    lbl_html.Visible = false;//page content
                    HyperLink2.Visible = false;
                    lbl_uploadpic.Visible = false;//page content
                    lbl_pageform.Visible = false;
                    pnl_status.Visible = false;//隐藏发布菜单
                }

            }
            else
            {
                HyperLink1.Visible = false;
                lbl_uploaddoc.Visible = false;
                lbl_pageform.Visible = false;
                lbl_html.Visible = false;//page content
                HyperLink2.Visible = false;
                lbl_uploadpic.Visible = false;//page content
                pnl_status.Visible = false;//隐藏发布菜单
            }
            //如果treeid不等于0,加载页面的模块。
         
            if (treeid>0)
            {
                // string.Concat turns a null scalar into an empty string, so an unknown node
                // matches none of the type branches below.
                string types = string.Concat(DBHelper.Instance.ExeScalar(" select types from portal_pages where id=" + treeid));
                string mpath = "";
                if (types == "pages")
                {
                    // Page content: the add link opens PageContents.aspx in add mode for this
                    // module, node and tab.
                    url = "~/portal/PageContents.aspx?mid=" + ModuleId + "&treeid=" + treeid + "&op=add&tabid=" + TabId + "";
                    lbl_html.Text = "<a href='#' onclick=\"ShowIframeNoScroll('" + this.Page.ResolveUrl(url) + "',850,610,'在页面增加HTML文本控件'); return false;\"   >增加HTML控件</a>   ";
                    
                    this.HyperLink2.NavigateUrl = "~/portal/pagemoduleposition.aspx?mid=" + ModuleId + "&treeid=" + treeid + "&tabid=" + TabId + "";
                    this.HyperLink2.Text = "设置编辑模块位置";
                    // Prefers the control under the current theme's folder and falls back to the
                    // default folder when that file does not exist.
                    mpath = "~/modules/" + this.Page.Theme + "/PageHtml.ascx";
                    if (!File.Exists(Server.MapPath(mpath)))
                    {
                        mpath = "~/modules/default/PageHtml.ascx";
                    }
                    // The child is filled through InitData, with the write right as its last
                    // argument, before it joins ph_conctolhold.
                    global::Portal.Modules.PageHtml PageHtml1 = this.Page.LoadControl(mpath) as global::Portal.Modules.PageHtml;
                    PageHtml1.InitData(ModuleId, treeid.ToString(), _mayWriteTree);
                    ph_conctolhold.Controls.Add(PageHtml1);
                }
                if (types == "pagedoc")
                {
                    // Document pages put their upload link in lbl_uploaddoc and give HyperLink2 an
                    // empty text.
                    url = "~/portal/Pagedoc.aspx?mid=" + ModuleId + "&treeid=" + treeid + "&op=add&tabid=" + TabId + "";
                    lbl_uploaddoc.Text = "<a href='#' onclick=\"ShowIframeNoScroll('" + this.Page.ResolveUrl(url) + "',900,450,'上传文件'); return false;\"   > 上传文件</a>   ";
                    this.HyperLink2.NavigateUrl = "~/portal/pagemoduleposition.aspx?mid="+ModuleId+ "&tabid="+TabId+"";
                    this.HyperLink2.Text =  "";
                    mpath = "~/modules/" + this.Page.Theme + "/Pagedoc.ascx";
                    if (!File.Exists(Server.MapPath(mpath)))
                    {
                        mpath = "~/modules/default/Pagedoc.ascx";
                    }
                    global::Portal.Modules.Pagedoc pagedoc = this.Page.LoadControl(mpath) as global::Portal.Modules.Pagedoc;
                    pagedoc.InitData(ModuleId, treeid.ToString(),_mayWriteTree);
                    ph_conctolhold.Controls.Add(pagedoc);
                }
                if (types == "pageform")
                {
                    url = "~/portal/Pageform.aspx?mid=" + ModuleId + "&treeid=" + treeid + "&op=add&tabid=" + TabId + "";
                    // Form pages reuse lbl_html for their own add link.
                    lbl_html.Text = "<a href='#' onclick=\"ShowIframeNoScroll('" + this.Page.ResolveUrl(url) + "',850,550,'在页面里添加Form表单'); return false;\"   >添加表单</a>   ";
                    mpath = "~/modules/" + this.Page.Theme + "/Pageform.ascx";
                    if (!File.Exists(Server.MapPath(mpath)))
                    {
                        mpath = "~/modules/default/Pageform.ascx";
                    }
                    global::Portal.Modules.Pageform pageform = this.Page.LoadControl(mpath) as global::Portal.Modules.Pageform;
                    pageform.InitData(ModuleId, treeid.ToString(), _mayWriteTree);
                    ph_conctolhold.Controls.Add(pageform);
                }
                // Photo and vote pages load their controls without setting an add link here.
                if (types == "pagephoto")
                {
                    mpath = "~/modules/" + this.Page.Theme + "/Pagephoto.ascx";
                    if (!File.Exists(Server.MapPath(mpath)))
                    {
                        mpath = "~/modules/default/Pagephoto.ascx";
                    }
                    global::Portal.Modules.Pagephoto pagephoto = this.Page.LoadControl(mpath) as global::Portal.Modules.Pagephoto;
                    pagephoto.InitData(ModuleId, treeid.ToString(), _mayWriteTree);
                    ph_conctolhold.Controls.Add(pagephoto);
                }
                if (types == "pagevote")
                {
                    mpath = "~/modules/" + this.Page.Theme + "/Pagevote.ascx";
                    if (!File.Exists(Server.MapPath(mpath)))
                    {
                        mpath = "~/modules/default/Pagevote.ascx";
                    }
                    global::Portal.Modules.Pagevote pagevote = this.Page.LoadControl(mpath) as global::Portal.Modules.Pagevote;
                    pagevote.InitData(ModuleId, treeid.ToString(), _mayWriteTree);
                    ph_conctolhold.Controls.Add(pagevote);
                }

              

            }
            
        }
        #endregion

        #region 树

        /// <summary>
        /// 初始化树状态
        /// </summary>
        public void InitTree()
        {
            // path is loaded only when treeid is present. Otherwise it stays empty and no branch
            // is opened.
            if (!string.IsNullOrEmpty(Request.QueryString["treeid"]))
            {
                _currentTreeId = Request.QueryString["treeid"];
                path = string.Concat(DBHelper.Instance.ExeScalar(" select path from portal_pages where id=" + int.Parse(_currentTreeId)));
    
          
            }
             // tabid is parsed straight from the query string, so a missing or non-numeric tabid
             // throws here.
             dtOrg = BuildTree(int.Parse(Request.QueryString["tabid"]));
             strHtml.Append(" <ul id='slidenews'  class='nav nav-list tree-list'> ");
             InitInfo();
             strHtml.Append("</ul>");
             lt_tree.Text = strHtml.ToString();
        }

        /// <summary>
        /// 初始化树信息
        /// </summary>
        public void InitInfo()
        {
            // A tab with no nodes still gets a single empty li inside the list.
            if (dtOrg.Rows.Count > 0)
            {
                DataView pView = new DataView(dtOrg);
                // Top-level nodes have ParentId 0. Each one's child count decides whether it gets
                // the dropdown style and caret.
                pView.RowFilter = "ParentId=0";
                foreach (DataRowView pRow in pView)
                {
                    int pCount = new DataView(dtOrg) { RowFilter = "parentid=" + pRow["id"] }.Count;

                    // A node lies on the current branch when its id framed by dots appears in
                    // path. For path ".3.17.42.", nodes 3, 17 and 42 open, and 42 also gets
                    // current_left_nav when it is the current id. The dots keep 7 from matching
                    // inside 17.
                    string cnode = pRow["id"].ToString();
                    //如果path包括cnode，表示当前节点在树路径里，那么这个节点要展开；是当前节点时标记成当前节点

                    if (path.Contains("." + cnode + "."))
                    {
                        if (cnode == _currentTreeId)
                        {
                            strHtml.Append(" <li  class='active open current_left_nav' >");
                        }
                        else
                        {
                            strHtml.Append(" <li  class='active open' >");

                        }

                    }
                    else
                    {
                        strHtml.Append(" <li>");

                    }


                    if (pCount > 0)
                    {
                        // Both link variants go to default.aspx with treeid, tabid, types and the
                        // URL-encoded page name. The visible name is HTML-encoded.
                        strHtml.Append("  <a cnode=" + cnode + "   class='dropdown-toggle' href='default.aspx?treeid=" + pRow["id"].ToString() + "&tabid=" + _tabid + @"&types=" + pRow["types"] + @"&node=" + HttpUtility.UrlEncode(pRow["pagename"].ToString()) + @"' >  ▶ " + HttpUtility.HtmlEncode(pRow["pagename"].ToString()) + "");
                        strHtml.Append("<span class='caret p_arrow'></span>");
                    }
                    else
                    {
                        strHtml.Append("    <a cnode=" + cnode + "  href='default.aspx?treeid=" + pRow["id"].ToString() + "&tabid=" + _tabid + @"&types=" + pRow["types"] + @"&node=" + HttpUtility.UrlEncode(pRow["pagename"].ToString()) + @"' >  ▶ " + HttpUtility.HtmlEncode(pRow["pagename"].ToString()) + "");
                    }
                    strHtml.Append("</a>");

                    // Children are rendered inside the same li, before it closes.
                    strHtml.Append(GetTreeNode(pRow["id"].ToString(), dtOrg));
                    strHtml.Append("</li>");
                }
            }
            else
            {
                strHtml.Append("<li>");

                strHtml.Append("</li>");
            }

        }

        /// <summary>
        /// 获取树结构
        /// </summary>
        /// <param name="parentID">父id</param>
        /// <param name="dtNode">数据表</param>
        /// <returns></returns>
        public string GetTreeNode(string parentID, DataTable dtNode)
        {
            StringBuilder strTree = new StringBuilder();
            DataView dvNode = new DataView(dtNode);
            // Selects the children of parentID. With none, nothing is emitted, so leaf nodes get
            // no empty nested ul.
            dvNode.RowFilter = "ParentId = '" + parentID + "'";
            if (dvNode.Count > 0)
            {
                strTree.Append("<ul class='nav nav-list tree-list submenu' >");
                foreach (DataRowView cRow in dvNode)
                {
                    // The grandchild count is taken from dtOrg, while the recursion walks dtNode.
                    // Within this class both are the same table.
                    int count = new DataView(dtOrg) { RowFilter = "parentid=" + cRow["id"] }.Count;
                    string cnode = cRow["id"].ToString();

                    if (path.Contains("." + cnode + "."))
                    {
                        if (cnode == _currentTreeId)
                        {
                            strTree.Append(" <li  class='active open current_left_nav' >");
                        }
                        else
                        {
                            strTree.Append(" <li  class='active open' >");

                        }

                    }
                    else
                    {
                        strTree.Append(" <li   >");

                    }


                    if (count > 0)
                    {
                        strTree.Append("  <a cnode=" + cnode + "   class='dropdown-toggle' href='default.aspx?treeid=" + cRow["id"].ToString() + "&tabid=" + _tabid + @"&types=" + cRow["types"] + @"&node=" + HttpUtility.UrlEncode(cRow["pagename"].ToString()) + @"' >  ▶ " + HttpUtility.HtmlEncode(cRow["pagename"].ToString()) + "");
                        strTree.Append("<span class='caret p_arrow'></span>");
                    }
                    else
                    {
                        strTree.Append("   <a cnode=" + cnode + "  href='default.aspx?treeid=" + cRow["id"].ToString() + "&tabid=" + _tabid + @"&types=" + cRow["types"] + @"&node=" + HttpUtility.UrlEncode(cRow["pagename"].ToString()) + @"' >  ▶ " + HttpUtility.HtmlEncode(cRow["pagename"].ToString()) + "");
                    }
                    strTree.Append("</a>");

                    // Recursion continues one level per generation until a node has no children.
                    strTree.Append(GetTreeNode(cRow["id"].ToString(), dtNode));
                    strTree.Append("</li>");
                }
                strTree.Append("</ul>");
            }
            return strTree.ToString();
        }
        /// <summary>
        /// 获取树信息
        /// </summary>
        /// <param name="tabid">栏目id</param>
        /// <returns></returns>
        public DataTable BuildTree(int tabid)
        {
            // Nodes are read in orderid order for the given tab.
            string sql = "  select id, pagename,parentid,orderid, types from portal_pages where tabid=" + tabid + " order by orderid asc     ";
            // Fetched through Helper.GetCache under a key made from portal_pages_ and the tab id.
            // A null result makes BuildTree return null.
            DataSet ds = Helper.GetCache("portal_pages_"+tabid,sql);
            if (ds != null)
            {
                return ds.Tables[0];
            }
            else
            { return null;}
        }
        #endregion

        public void InitBreadMenu()
        {
            lbl_currentpath.Text = "";

            string sql = "";
            // Both queries run in one batch, so Tables[0] holds the tab name and Tables[1] the
            // tab's first top-level page. A missing tab row makes Rows[0] throw.
            if (string.IsNullOrEmpty(Request.QueryString["treeid"]))
            {
                sql = " select tabname from portal_tabs where tabid=" + _tabid + " ";
                sql += " select top 1 id,types, pagename from  portal_pages where tabid=" + _tabid + " and parentid=0 ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                lbl_currentpath.Text = " <li><a href=../>首页</a></li> ";
                lbl_currentpath.Text += "<li><a href=default.aspx?tabid=" + _tabid + ">" + ds.Tables[0].Rows[0]["tabname"] + "</a></li>";
                if (ds.Tables[1].Rows.Count > 0)
                {
                    lbl_currentpath.Text += "<li>" + HttpUtility.HtmlEncode(ds.Tables[1].Rows[0]["pagename"].ToString()) + "</li> ";
                }
            }
            else
            {
                sql = " select tabname from portal_tabs where tabid=" + _tabid + " ";
                sql += " select top 1 id,types, pagename from  portal_pages where tabid=" + _tabid + " and parentid=0 ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                lbl_currentpath.Text = " <li><a href=../>首页</a></li> ";
                // With treeid present, the tab link is added only when the tab has a top-level
                // page.
                if (ds.Tables[1].Rows.Count > 0)
                {
                    lbl_currentpath.Text += "<li><a href=default.aspx?tabid=" + _tabid + ">" + ds.Tables[0].Rows[0]["tabname"] + "</a></li>";

                }

                // The stored path is dot-separated, such as ".3.17.42.".
                string path = string.Concat(DBHelper.Instance.ExeScalar(" select path from portal_pages where id=" + Request.QueryString["treeid"]));
                // ".3.17.42." becomes ",3,17,42,".
                path = path.Replace(".", ",");
                // Framing with -1 gives "-1,3,17,42,-1", so the leading and trailing commas have
                // values and the IN list below stays valid.
                string treepath = "-1" + path + "-1";
                string currentpath = "";
                // Crumbs come back in ascending id order, not by tree depth.
                DataSet dsd = DBHelper.Instance.ExeDataSet(" select id,pagename,types,tabid  from portal_pages where id in (" + treepath + ") order by id asc ");
                foreach (DataRow pr in dsd.Tables[0].Rows)
                {
                    // Each crumb links through url, followed by that node's treeid, types and
                    // tabid. The page name is HTML-encoded.
                    currentpath += " <li><a href="+this.Page.ResolveUrl(url) + "?treeid="+pr["id"].ToString()+"&types="+pr["types"].ToString()+"&tabid="+pr["tabid"]+">" + HttpUtility.HtmlEncode(pr["pagename"].ToString()) + "</a> </li>  ";
                }
                lbl_currentpath.Text += currentpath;

            }
        }
    }
}
