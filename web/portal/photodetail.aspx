<%@ Page Language="C#" Inherits="Portal.Portal.photodetail" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <div class="breadcrumb"><asp:Label ID="lb_breadcrumb" runat="server" /></div>
    <h2><asp:Label ID="lbl_title" runat="server" /></h2>
    <p><asp:Label ID="lbl_desc" runat="server" /></p>
    <asp:Repeater ID="rpt_list" runat="server">
        <ItemTemplate><div><img src='<%# Eval("imageurl") %>' alt="" /><br /><%# HttpUtility.HtmlEncode(Eval("title")) %></div></ItemTemplate>
    </asp:Repeater>
    <p>上一组：<asp:Label ID="lbl_pre" runat="server" /> 下一组：<asp:Label ID="lbl_next" runat="server" /></p>
</asp:Content>
