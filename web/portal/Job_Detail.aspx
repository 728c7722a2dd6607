<%@ Page Language="C#" Inherits="Portal.Portal.Job_Detail" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <div class="breadcrumb"><asp:Literal ID="lt_bc" runat="server" /></div>
    <ul class="nav"><asp:Repeater ID="rpt_job_nav" runat="server">
        <ItemTemplate><li><a href='default.aspx?tabid=<%# _tabid %>&jobcat=<%# Eval("catid") %>'><%# HttpUtility.HtmlEncode(Eval("catname")) %></a></li></ItemTemplate>
    </asp:Repeater></ul>
    <h2><asp:Label ID="lbl_title" runat="server" /></h2>
    <asp:Label ID="lbl_pagetitle" runat="server" />
    <asp:FormView ID="fv_detail" runat="server">
        <ItemTemplate>
            <div class="property"><%# HttpUtility.HtmlEncode(Eval("department")) %> <%# Eval("createdate", "{0:yyyy-MM-dd}") %></div>
            <div class="contents"><%# Eval("contents") %></div>
        </ItemTemplate>
    </asp:FormView>
</asp:Content>
