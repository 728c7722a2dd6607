<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Newsdetail" %>
<%@ Register TagPrefix="su" Namespace="SiteUtils" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <div class="breadcrumb"><asp:Label ID="lb_breadcrumb" runat="server" /></div>
    <h2><asp:Label ID="lbl_title" runat="server" /></h2>
    <asp:FormView ID="fv_property" runat="server">
        <ItemTemplate><div class="property"><%# HttpUtility.HtmlEncode(Eval("catname")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %> 点击：<%# Eval("click") %></div></ItemTemplate>
    </asp:FormView>
    <asp:Repeater ID="rpt_detail" runat="server">
        <ItemTemplate><div class="contents"><%# Eval("contents") %></div></ItemTemplate>
    </asp:Repeater>
    <su:CollectionPager ID="cp" runat="server" PageSize="1" />
</asp:Content>
