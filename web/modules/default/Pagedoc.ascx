<%@ Control Language="C#" Inherits="Portal.Modules.Pagedoc" %>
<asp:Repeater ID="rpt_list" runat="server">
    <HeaderTemplate><ul class="m_doc"></HeaderTemplate>
    <ItemTemplate>
        <li><a href='<%# ResolveUrl("~/portal/binn.ashx?id=" + Eval("id") + "&guid=" + Eval("guid")) %>' target="_blank"><%# HttpUtility.HtmlEncode(Eval("filename")) %></a>
            <%# Eval("length") %> 字节 <%# HttpUtility.HtmlEncode(Eval("username")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
