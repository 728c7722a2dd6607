<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Forums" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
<p><asp:Label ID="lb_nav" runat="server" /></p>
<asp:Repeater ID="rpt_bigmenu" runat="server"><ItemTemplate>
<h3><a href="forums.aspx?bigid=<%# Eval("bigid") %>"><%# Eval("bigname") %></a></h3>
<table><asp:Repeater runat="server" DataSource='<%# BindSmallMenu(Eval("bigid")) %>'><ItemTemplate>
<tr><td><a href="Forums_List.aspx?smallid=<%# Eval("smallid") %>"><%# Eval("smallname") %></a><br /><%# Eval("intro") %></td><td>主题：<%# Eval("postcount") %></td><td>版主：<%# Eval("bordernames") %></td></tr>
</ItemTemplate></asp:Repeater></table>
</ItemTemplate></asp:Repeater>
</asp:Content>
