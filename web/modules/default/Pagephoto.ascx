<%@ Control Language="C#" Inherits="Portal.Modules.Pagephoto" %>
<asp:HiddenField ID="hf_pagesize" runat="server" Value="12" />
<asp:DataList ID="dl_photo" runat="server" RepeatColumns="4" OnItemDataBound="dl_photo_ItemDataBound">
    <ItemTemplate>
        <a href='<%# ResolveUrl("~/portal/imgholder.aspx?id=" + Eval("id") + "&treeid=" + Request.QueryString["treeid"]) %>'><img src='<%# ResolveUrl("~/portal/binn.ashx?types=s&id=" + Eval("id")) %>' alt="" /></a>
        <div><%# HttpUtility.HtmlEncode(Eval("filename")) %> <%# HttpUtility.HtmlEncode(Eval("username")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div>
        <asp:Panel ID="pnl_audit" runat="server">
            <%# Eval("ispass").ToString() == "1" ? "已通过" : Eval("ispass").ToString() == "-2" ? "审核中" : "未审核" %>
            <a href='<%# ResolveUrl("~/portal/appform_auditpeople.aspx?id=" + Eval("id") + "&treeid=" + Request.QueryString["treeid"]) %>' target="_blank">送审</a>
        </asp:Panel>
    </ItemTemplate>
</asp:DataList>
<asp:Label ID="lbl_pagesize" runat="server" />
