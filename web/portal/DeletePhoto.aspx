<%@ Page Language="C#" Inherits="Portal.Portal.DeletePhoto" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>图片管理</title></head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" OnRowDataBound="GridView1_RowDataBound">
            <Columns>
                <asp:TemplateField HeaderText="编号"><ItemTemplate><asp:CheckBox ID="CheckBox1" runat="server" Text='<%# Eval("itemid") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="图片"><ItemTemplate><img src='<%# Eval("imageurl") %>' height="60" alt="" /> <%# HttpUtility.HtmlEncode(Eval("title")) %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="默认"><ItemTemplate><asp:Label ID="lbl_istop" runat="server" /><asp:Label ID="lbl_group" runat="server" Text='<%# Eval("groupid") %>' Visible="false" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="排序"><ItemTemplate><asp:TextBox ID="projOrderId" runat="server" Text='<%# Eval("orderid") %>' Columns="4" /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>"
            SelectCommand="select itemid, groupid, title, imageurl, orderid, istop from portal_photoes where groupid=@groupid order by orderid, itemid">
            <SelectParameters><asp:QueryStringParameter Name="groupid" QueryStringField="groupid" Type="Int32" /></SelectParameters>
        </asp:SqlDataSource>
        <asp:Button ID="Button2" runat="server" Text="删除选中" OnClick="Button2_Click" OnClientClick="return confirm('确定删除？');" />
        <asp:Button ID="Button1" runat="server" Text="保存排序" OnClick="projorder_Click" />
        <asp:Button ID="Button3" runat="server" Text="设为默认" OnClick="updatedefault_Click" />
    </form>
</body>
</html>
