<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Forumslist" %>
<%@ Register TagPrefix="su" Namespace="SiteUtils" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
<p><asp:Label ID="lbl_nav" runat="server" /></p>
<p>版主：<asp:Label ID="lbl_boardnames" runat="server" /> <a href="Forums_newspost.aspx?smallid=<%= smallid %>">发表新主题</a>
排序：<asp:DropDownList ID="ddl_field" runat="server"><asp:ListItem Value="lastreplytime">最后回复</asp:ListItem><asp:ListItem Value="createdate">发表时间</asp:ListItem><asp:ListItem Value="title">标题</asp:ListItem><asp:ListItem Value="click">点击</asp:ListItem><asp:ListItem Value="replycount">回复</asp:ListItem></asp:DropDownList>
<asp:DropDownList ID="ddl_isdesc" runat="server"><asp:ListItem Value="0">降序</asp:ListItem><asp:ListItem Value="1">升序</asp:ListItem></asp:DropDownList>
<asp:Button ID="btn_order" runat="server" Text="排序" OnClick="btn_order_Click" /></p>
<table>
<tr><th></th><th>标题</th><th>作者</th><th>回复/点击</th><th>最后回复</th></tr>
<asp:Repeater ID="rpt_toplists3" runat="server"><ItemTemplate><tr><td>[总置顶]</td><%# Row(Container.DataItem) %></tr></ItemTemplate></asp:Repeater>
<asp:Repeater ID="rpt_toplists2" runat="server"><ItemTemplate><tr><td>[区置顶]</td><%# Row(Container.DataItem) %></tr></ItemTemplate></asp:Repeater>
<asp:Repeater ID="rpt_toplists1" runat="server"><ItemTemplate><tr><td>[置顶]</td><%# Row(Container.DataItem) %></tr></ItemTemplate></asp:Repeater>
<asp:Repeater ID="rpt_list" runat="server" OnItemDataBound="rpt_lists_ItemDataBound"><ItemTemplate><tr><td><img src="images/<%# IsNew(Eval("lastreplytime")) %>" /></td><%# Row(Container.DataItem) %></tr></ItemTemplate></asp:Repeater>
</table>
<su:CollectionPager ID="cp" runat="server" />
</asp:Content>
<script runat="server">
string Row(object item)
{
    System.Data.DataRowView r = (System.Data.DataRowView)item;
    return string.Format("<td><a href=\"Forums_details.aspx?id={0}&smallid={1}\" onclick=\"new Image().src='click.aspx?id={0}'\" style=\"{2}\">{3}</a></td><td>{4}</td><td>{5}/{6}</td><td>{7} {8}</td>",
        r["id"], r["smallid"], r["style"], HttpUtility.HtmlEncode(r["title"]), r["sendername"], r["replycount"], r["click"], r["lastreplytime"], r["lastreplyname"]);
}
</script>
