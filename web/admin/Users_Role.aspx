<%@ Page Language="C#" MasterPageFile="Admin.master" Inherits="Vote.Admin.Users_Role" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:GridView ID="RoleList" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
        <Columns>
            <asp:TemplateField><ItemTemplate><input type="checkbox" name="cb" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateField>
            <asp:HyperLinkField DataTextField="rolename" DataNavigateUrlFields="rolename" DataNavigateUrlFormatString="Users_Query.aspx?t=role&name={0}" HeaderText="角色" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>" SelectCommand="select id, rolename from users_roles order by id" />
    <asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" CausesValidation="false" OnClientClick="return ids() && confirm('删除选中角色？');" />
    <p>角色 <asp:TextBox ID="txt_catname" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_catname" Text="*" />
        <asp:Button ID="btn_add" runat="server" Text="添加" OnClick="btn_add_Click" /></p>
</asp:Content>
