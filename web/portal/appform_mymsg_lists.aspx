<%@ Page Language="C#" Inherits="Portal.Portal.appform_mymsg_lists" %>
<%@ Register TagPrefix="uc" Namespace="Portal.UserControls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <uc:Menu ID="Menu1" runat="server" />
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
        <Columns>
            <asp:BoundField DataField="createdate" HeaderText="时间" />
            <asp:BoundField DataField="username" HeaderText="发送人" />
            <asp:BoundField DataField="action" HeaderText="操作" />
            <asp:BoundField DataField="notes" HeaderText="内容" />
            <asp:TemplateField><ItemTemplate><%# Eval("isread").ToString() == "1" ? "已读" : "<a href=\"appform_setread.aspx?id=" + Eval("id") + "\">设为已读</a>" %>
                <a href="appform_Auditing.aspx?id=<%# Eval("itemid") %>&treeid=<%# Eval("treeid") %>">审批</a></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>" OnSelecting="SqlDataSource1_Selecting"
        SelectCommand="select * from portal_page_audit_log where toid=@toid order by id desc">
        <SelectParameters><asp:Parameter Name="toid" Type="Int32" DefaultValue="0" /></SelectParameters>
    </asp:SqlDataSource>
</asp:Content>
