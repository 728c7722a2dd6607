<%@ Page Language="C#" MasterPageFile="Admin.master" Inherits="Vote.Admin.Users_Dept" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
        <Columns>
            <asp:TemplateField><ItemTemplate><input type="checkbox" name="cb" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateField>
            <asp:HyperLinkField DataTextField="catname" DataNavigateUrlFields="catname" DataNavigateUrlFormatString="Users_Query.aspx?t=dept&name={0}" HeaderText="部门" />
            <asp:TemplateField HeaderText="排序"><ItemTemplate><asp:HiddenField ID="hf_id" runat="server" Value='<%# Eval("id") %>' /><asp:TextBox ID="txt_orderid" runat="server" Text='<%# Eval("orderid") %>' Width="40" /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>" SelectCommand="select id, catname, orderid from users_dept order by orderid, id" />
    <asp:LinkButton ID="lb_delete" runat="server" Text="删除选中" OnClick="lb_delete_Click" CausesValidation="false" OnClientClick="return ids() && confirm('删除选中部门？');" />
    <asp:LinkButton ID="lb_update_order" runat="server" Text="保存排序" OnClick="lb_update_order_Click" CausesValidation="false" />
    <p>部门 <asp:TextBox ID="txt_catname" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_catname" Text="*" />
        排序 <asp:TextBox ID="txt_orderid" runat="server" Text="0" Width="40" /> <asp:Button ID="btn_add" runat="server" Text="添加" OnClick="btn_add_Click" /></p>
</asp:Content>
