<%@ Page Language="C#" Inherits="Portal.Portal.audit.waitaudit" %>
<%@ Register TagPrefix="uc" Namespace="Portal.UserControls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <uc:Menu ID="Menu1" runat="server" />
    <p>共 <asp:Label ID="lbl_total" runat="server" /> 条</p>
    <asp:ListView ID="lv_lists" runat="server" OnPagePropertiesChanging="lv_lists_PagePropertiesChanging">
        <LayoutTemplate><table><tr><th>单号</th><th>标题</th><th>申请人</th><th>日期</th><th></th></tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate><tr><td><%# Eval("orderno") %></td><td><%# Eval("title") %></td><td><%# Eval("username") %></td><td><%# Eval("createdate", "{0:yyyy-MM-dd}") %></td>
            <td><a href="appform_Auditing.aspx?id=<%# Eval("id") %>&treeid=<%# Eval("treeid") %>">审批</a> <a href="audit/auditlogs.aspx?id=<%# Eval("id") %>">记录</a></td></tr></ItemTemplate>
    </asp:ListView>
    <asp:DataPager ID="DataPager1" runat="server" PagedControlID="lv_lists" PageSize="20" QueryStringField="page"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
</asp:Content>
