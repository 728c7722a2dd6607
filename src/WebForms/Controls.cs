using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

// Namespaces the first commit's pages import and take nothing from.
namespace Portal.Code { }
namespace PageControls { }
namespace Zalvatro.Entity { }
namespace Zalvatro.BLL { }
namespace Zalvatro.Web.TreeLoad { }
namespace Zalvatro.ETE { }

namespace Portal.BLL
{
    /// <summary>A module of a tab (a portal_modules row), loaded by portal/default.aspx into its panel.</summary>
    public class ModuleControl : UserControl
    {
        public int ModuleId;
        public int TabId;
        public string PanelName = "contentPanel";

        public void InitModule(string moduleId)
        {
            ModuleId = int.Parse(moduleId);
            DataView module = TabHelper.GetModulesById(ModuleId);
            if (module.Count > 0)
            {
                TabId = Convert.ToInt32(module[0]["tabid"]);
                PanelName = module[0]["panelname"].ToString();
            }
        }
    }
}

namespace Portal.Modules
{
    /// <summary>The documents of a tree page (portal_pagedoc), each opened through portal/binn.ashx (~/modules/default/Pagedoc.ascx).</summary>
    public class Pagedoc : UserControl
    {
        protected Repeater rpt_list;

        public void InitData(int moduleId, string treeid, bool canWrite)
        {
            rpt_list.DataSource = DBHelper.Instance.ExeDataSet(" select id, guid, filename, length, username, createdate from portal_pagedoc where mid=" + moduleId + " and treeid=" + int.Parse(treeid) + " and isdelete=0 order by id desc");
            rpt_list.DataBind();
        }
    }

    /// <summary>The forms of a tree page (portal_pageform): title, title image and content (~/modules/default/Pageform.ascx).</summary>
    public class Pageform : UserControl
    {
        protected Repeater rpt_list;

        public void InitData(int moduleId, string treeid, bool canWrite)
        {
            rpt_list.DataSource = DBHelper.Instance.ExeDataSet(" select id, title, titleimg, contents from portal_pageform where mid=" + moduleId + " and treeid=" + int.Parse(treeid) + " and isdelete=0 order by id desc");
            rpt_list.DataBind();
        }
    }
}

namespace SiteUtils
{
    /// <summary>
    /// Pages a bound collection: DataSourcePaged is its page (PageSize rows) named by the query string (QueryStringKey);
    /// renders the links to the pages.
    /// </summary>
    public class CollectionPager : WebControl
    {
        public object DataSource;
        public Control BindToControl;
        public int PageSize = 10;
        public string QueryStringKey = "page";

        public PagedDataSource DataSourcePaged
        {
            get
            {
                int page;
                int.TryParse(Page.Request.QueryString[QueryStringKey], out page);
                PagedDataSource paged = new PagedDataSource { DataSource = (IEnumerable)DataSource, AllowPaging = true, PageSize = PageSize };
                paged.CurrentPageIndex = Math.Min(Math.Max(page, 1), Math.Max(paged.PageCount, 1)) - 1;
                return paged;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            PagedDataSource paged = DataSource == null ? null : DataSourcePaged;
            if (paged == null || paged.PageCount <= 1)
            {
                return;
            }
            var query = HttpUtility.ParseQueryString(Page.Request.Url.Query);
            writer.Write("<div class=\"pager\">");
            for (int i = 1; i <= paged.PageCount; i++)
            {
                query[QueryStringKey] = i.ToString();
                writer.Write(i == paged.CurrentPageIndex + 1 ? "<b>" + i + "</b> " : "<a href=\"?" + HttpUtility.HtmlAttributeEncode(query.ToString()) + "\">" + i + "</a> ");
            }
            writer.Write("</div>");
        }
    }
}

namespace Dotnet.Controls
{
    /// <summary>An HTML editor in its plainest form: a text area whose Text is the HTML.</summary>
    public class HtmlEdit : TextBox
    {
        public HtmlEdit()
        {
            TextMode = TextBoxMode.MultiLine;
            Rows = 15;
            Width = Unit.Percentage(100);
        }
    }
}

namespace Zalvatro.Controls
{
    /// <summary>Picks items of a list (check boxes): DataField names the column shown and kept; SelectedItems are the picked values.</summary>
    public class ListPicker : CheckBoxList
    {
        private string[] selected = new string[0];

        public string DataField
        {
            get { return DataTextField; }
            set { DataTextField = DataValueField = value; }
        }

        public string[] SelectedItems
        {
            get { return Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value).ToArray(); }
            set { selected = value; Select(); }
        }

        protected override void OnDataBound(EventArgs e)
        {
            base.OnDataBound(e);
            Select();
        }

        private void Select()
        {
            foreach (ListItem item in Items)
            {
                item.Selected = selected.Contains(item.Value);
            }
        }
    }
}

namespace Zalvatro.Web.Forums.Controls
{
    /// <summary>The mood ("heart") of a forum topic; GetHeartImg is the picked one's value (1-6).</summary>
    public class HeartImgControl : RadioButtonList
    {
        public HeartImgControl()
        {
            RepeatDirection = RepeatDirection.Horizontal;
            string[] moods = { "微笑", "大笑", "惊讶", "疑问", "难过", "生气" };
            for (int i = 0; i < moods.Length; i++)
            {
                Items.Add(new ListItem(moods[i], (i + 1).ToString()) { Selected = i == 0 });
            }
        }

        public string GetHeartImg
        {
            get { return SelectedValue; }
        }
    }
}

namespace Zalvatro.Web.Portal
{
    /// <summary>The title bar of the module it sits in: the module's name (portal_modules.modulename).</summary>
    public class ModuleTitle : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            Control module = Parent;
            while (module != null && !(module is global::Portal.BLL.ModuleControl))
            {
                module = module.Parent;
            }
            DataView row = module == null ? null : TabHelper.GetModulesById(((global::Portal.BLL.ModuleControl)module).ModuleId);
            writer.Write("<div class=\"m_title\">" + (row != null && row.Count > 0 ? HttpUtility.HtmlEncode(row[0]["modulename"]) : "") + "</div>");
        }
    }
}

namespace Zalvatro.Web.UserControls
{
    /// <summary>The guest message board's settings (portal_messageconfig): needs audit, asks a security code, HTML content.</summary>
    public class PItemsControl : CompositeControl
    {
        private readonly string[] items = { "needaudit", "usesecuritycode", "usehtmlcode" };

        protected override void CreateChildControls()
        {
            string[] texts = { "留言需要审核", "使用验证码", "使用HTML编辑器" };
            for (int i = 0; i < items.Length; i++)
            {
                Controls.Add(new CheckBox { ID = items[i], Text = texts[i] });
                Controls.Add(new LiteralControl("<br />"));
            }
            Button save = new Button { ID = "btn_save", Text = "保存" };
            save.Click += (s, e) =>
            {
                string values = string.Join(",", items.Select(i => ((CheckBox)FindControl(i)).Checked ? "1" : "0"));
                DBHelper.Instance.ExeNonquery(" delete from portal_messageconfig; insert into portal_messageconfig(" + string.Join(",", items) + ") values(" + values + ")");
                Helper.Result(Page, "保存成功");
            };
            Controls.Add(save);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
            {
                EnsureChildControls();
                DataTable config = DBHelper.Instance.ExeDataSet(" select top 1 " + string.Join(",", items) + " from portal_messageconfig").Tables[0];
                foreach (string item in items)
                {
                    ((CheckBox)FindControl(item)).Checked = config.Rows.Count > 0 && config.Rows[0][item].ToString() == "1";
                }
            }
        }
    }
}

namespace Portal.UserControls
{
    /// <summary>The application forms' menu: all forms, my messages, waiting for my audit, audited by me.</summary>
    public class Menu : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<ul class=\"menu\"><li><a href=\"appform_all_list.aspx\">全部申请</a></li><li><a href=\"appform_mymsg_lists.aspx\">我的消息</a></li>" +
                "<li><a href=\"appform_waitingaudit.aspx\">等待我审批</a></li><li><a href=\"appform_waitingaudit.aspx?s=isprocess\">我已审批</a></li></ul>");
        }
    }

    /// <summary>The security settings' menu of a tree page: its read / write / design rights (roletype) and their inheritance.</summary>
    public class TabSecMenu : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            string[] types = { "read", "write", "design" }, texts = { "浏览权限", "编辑权限", "设计权限" };
            writer.Write("<ul class=\"menu\">");
            for (int i = 0; i < types.Length; i++)
            {
                string text = Page.Request.QueryString["roletype"] == types[i] ? "<b>" + texts[i] + "</b>" : texts[i];
                writer.Write("<li><a href=\"InheritSet.aspx?tabid=" + HttpUtility.UrlEncode(Page.Request.QueryString["tabid"]) + "&amp;roletype=" + types[i] + "\">" + text + "</a></li>");
            }
            writer.Write("</ul>");
        }
    }
}
