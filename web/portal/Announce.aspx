<%@ Page Language="C#" Inherits="Portal.Portal.Announce" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <div class="breadcrumb"><asp:Label ID="lb_breadcrumb" runat="server" /></div>
    <asp:FormView ID="FormView1" runat="server">
        <ItemTemplate>
            <h2><%# HttpUtility.HtmlEncode(Eval("title")) %></h2>
            <div class="property"><%# HttpUtility.HtmlEncode(Eval("releasedepartment")) %> <%# HttpUtility.HtmlEncode(Eval("username")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div>
            <div class="contents"><%# Eval("detail") %></div>
        </ItemTemplate>
    </asp:FormView>
</asp:Content>
