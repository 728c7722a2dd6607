<%@ Page Language="C#" Inherits="Portal.Portal.EditMyCustom" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>我的链接</title></head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" DataKeyNames="id" AutoGenerateColumns="false"
            OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowUpdated="GridView1_RowUpdated">
            <Columns>
                <asp:CommandField ShowEditButton="true" />
                <asp:BoundField DataField="name" HeaderText="名称" />
                <asp:BoundField DataField="url" HeaderText="地址" />
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>"
            SelectCommand="select id, name, url from portal_mycustom where myid=@myid order by id" OnSelecting="SqlDataSource1_Selecting"
            UpdateCommand="update portal_mycustom set name=@name, url=@url where id=@id" OnUpdating="SqlDataSource1_Updating">
            <SelectParameters><asp:Parameter Name="myid" Type="Int32" /></SelectParameters>
        </asp:SqlDataSource>
        <asp:Label ID="lbl_t" runat="server" Visible="false" />
    </form>
</body>
</html>
