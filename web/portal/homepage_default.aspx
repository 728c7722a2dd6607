<%@ Page Language="C#" Inherits="Portal.Portal.homepage_default" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <h3>最新文档</h3>
    <asp:Repeater ID="rpt_pagedoc" runat="server">
        <ItemTemplate><div><a href='binn.ashx?id=<%# Eval("id") %>&guid=<%# Eval("guid") %>'><%# HttpUtility.HtmlEncode(Eval("filename")) %></a> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div></ItemTemplate>
    </asp:Repeater>
    <h3>公告</h3>
    <asp:Repeater ID="rpt_announce" runat="server">
        <ItemTemplate><div><a href='Announce.aspx?itemid=<%# Eval("itemid") %>&tabid=<%# Eval("tabid") %>&announcecat=<%# Eval("catid") %>'><%# HttpUtility.HtmlEncode(Eval("title")) %></a> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div></ItemTemplate>
    </asp:Repeater>
    <h3>招聘</h3>
    <asp:Repeater ID="rpt_job" runat="server">
        <ItemTemplate><div><a href='jobdetail.aspx?itemid=<%# Eval("itemid") %>&tabid=<%# Eval("tabid") %>&jobcat=<%# Eval("catid") %>'><%# HttpUtility.HtmlEncode(Eval("jobtitle")) %></a> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div></ItemTemplate>
    </asp:Repeater>
</asp:Content>
