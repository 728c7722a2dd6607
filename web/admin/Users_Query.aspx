<%@ Page Language="C#" MasterPageFile="Admin.master" Inherits="Vote.Admin.Users_Query" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:ListBox ID="lb_lists" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lb_lists_SelectedIndexChanged" Rows="10" />
    <p>共 <asp:Literal ID="lt_number" runat="server" /> 人</p>
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" />
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>" OnSelected="SqlDataSource1_Selected" />
</asp:Content>
