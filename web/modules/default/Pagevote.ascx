<%@ Control Language="C#" Inherits="Portal.Modules.Pagevote" %>
<asp:HiddenField ID="hf_pagesize" runat="server" Value="10" />
<asp:Repeater ID="rpt_list" runat="server" OnItemDataBound="rpt_list_ItemDataBound">
    <HeaderTemplate><ul class="m_vote"></HeaderTemplate>
    <ItemTemplate>
        <li><%# HttpUtility.HtmlEncode(Eval("orderno")) %> <%# HttpUtility.HtmlEncode(Eval("title")) %> <%# HttpUtility.HtmlEncode(Eval("username")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %>
            <asp:Panel ID="pnl_audit" runat="server" style="display:inline">
                <%# Eval("auditstatus").ToString() == "-1" ? "已拒绝" : Eval("ispass").ToString() == "1" ? "已通过" : Eval("ispass").ToString() == "-2" ? "审核中" : "未审核" %>
                <a href='<%# ResolveUrl("~/portal/appform_auditpeople.aspx?id=" + Eval("id") + "&treeid=" + Eval("treeid")) %>' target="_blank">送审</a>
                <a href='<%# ResolveUrl("~/portal/audit/auditlogs.aspx?id=" + Eval("id")) %>' target="_blank">审批记录</a>
            </asp:Panel>
            <span id="pnl_edit" runat="server"><%# cedit ? "<a href=\"" + ResolveUrl("~/portal/deletepagevote.aspx?id=" + Eval("id") + "&treeid=" + Eval("treeid")) + "\" target=\"_blank\">删除</a>" : "" %></span></li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<asp:Label ID="lbl_pagesize" runat="server" />
