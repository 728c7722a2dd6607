<%@ Page Language="C#" MasterPageFile="Admin.master" Inherits="Vote.Admin.Users_Lists" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    部门 <asp:DropDownList ID="ddl_dept" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="">全部</asp:ListItem></asp:DropDownList>
    姓名 <asp:TextBox ID="txtsearchname" runat="server" /> <asp:Button ID="btn_search" runat="server" Text="搜索" />
    <asp:LinkButton ID="btn_del" runat="server" Text="删除选中" OnClick="btn_del_Click" OnClientClick="return ids() && confirm('删除选中用户？');" />
    <a href="#" onclick="if(ids())location='Users_SetRight.aspx?uids='+document.getElementById('hf_ids').value;return false;">设置选中用户的角色</a>
    <asp:LinkButton ID="btn_export" runat="server" Text="导出Excel" OnClick="btn_export_Click" />
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
        <Columns>
            <asp:TemplateField><ItemTemplate><input type="checkbox" name="cb" value="<%# Eval("uid") %>" /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="username" HeaderText="登录名" />
            <asp:BoundField DataField="displayname" HeaderText="显示名" />
            <asp:BoundField DataField="department" HeaderText="部门" />
            <asp:BoundField DataField="email" HeaderText="邮件" />
            <asp:HyperLinkField DataNavigateUrlFields="uid" DataNavigateUrlFormatString="Users_EditUser.aspx?id={0}" Text="编辑" />
            <asp:HyperLinkField DataNavigateUrlFields="uid" DataNavigateUrlFormatString="Users_SetRight.aspx?id={0}" Text="角色" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>"
        SelectCommand="select uid, username, displayname, department, email from users_users where (@name='' or username+displayname like N'%'+@name+'%') and (@dept='' or department=@dept) order by uid desc">
        <SelectParameters>
            <asp:ControlParameter Name="name" ControlID="txtsearchname" PropertyName="Text" ConvertEmptyStringToNull="false" />
            <asp:ControlParameter Name="dept" ControlID="ddl_dept" PropertyName="SelectedValue" ConvertEmptyStringToNull="false" />
        </SelectParameters>
    </asp:SqlDataSource>
    <p>批量添加用户</p>
    <table id="Table1" runat="server">
        <tr><td>登录名</td><td>密码</td><td>显示名</td><td>部门</td><td>邮件</td><td>电话</td><td>工号</td></tr>
    </table>
    <asp:Button ID="btn_addbatch" runat="server" Text="批量添加" OnClick="btn_addbatch_Click" />
</asp:Content>
