<%@ Page Language="C#" Inherits="Portal.Portal.jobdetail" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <div class="breadcrumb"><asp:Label ID="lb_breadcrumb" runat="server" /></div>
    <asp:FormView ID="fv_detail" runat="server">
        <ItemTemplate>
            <h2><%# HttpUtility.HtmlEncode(Eval("jobtitle")) %></h2>
            <div class="property"><%# HttpUtility.HtmlEncode(Eval("department")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div>
            <div class="contents"><%# Eval("contents") %></div>
        </ItemTemplate>
    </asp:FormView>
</asp:Content>
