<%@ Control Language="C#" Inherits="Zalvatro.Web.Modules.Pages" %>
<%@ Register TagPrefix="zw" Namespace="Zalvatro.Web.Portal" Assembly="Portal.WebForms" %>
<script runat="server">
    protected void Page_PreRender(object sender, EventArgs e)
    {
        HyperLink0.NavigateUrl = "~/portal/moduleblocksetting.aspx?mid=" + ModuleId + "&tabid=" + TabId;
        HyperLink1.NavigateUrl = "~/portal/default.aspx?tabid=" + TabId + "&treeid=" + treeid;
        HyperLink3.NavigateUrl = "~/portal/InheritSet.aspx?roletype=read&tabid=" + treeid;
        HyperLink4.NavigateUrl = HyperLink1.NavigateUrl + "&editmode=1";
    }
</script>
<script>function ShowIframeNoScroll(url, w, h, title) { window.open(url, '_blank', 'width=' + w + ',height=' + h); }</script>
<asp:HiddenField ID="hf_mid" runat="server" />
<div id="moduleblock" runat="server" class="moduleblock">
    <div id="moduleblocktitle" runat="server"><zw:ModuleTitle ID="Title1" runat="server" /> <asp:Label ID="lbl_pagetitle" runat="server" /></div>
    <table><tr valign="top">
        <td class="tree"><asp:Literal ID="lt_tree" runat="server" /></td>
        <td>
            <ul class="breadcrumb"><asp:Literal ID="lbl_currentpath" runat="server" /></ul>
            <div class="editbar">
                <asp:HyperLink ID="HyperLink4" runat="server" Text="编辑模式" />
                <asp:HyperLink ID="HyperLink1" runat="server" Text="浏览模式" />
                <asp:Label ID="lbl_html" runat="server" /><asp:Label ID="lbl_uploaddoc" runat="server" /><asp:Label ID="lbl_uploadpic" runat="server" /><asp:Label ID="lbl_pageform" runat="server" />
                <asp:HyperLink ID="HyperLink2" runat="server" />
                <asp:HyperLink ID="HyperLink0" runat="server" Text="模块设置" Visible="false" />
                <asp:Panel ID="pnl_status" runat="server" style="display:inline"><asp:HyperLink ID="HyperLink3" runat="server" Text="权限设置" /></asp:Panel>
            </div>
            <asp:PlaceHolder ID="ph_conctolhold" runat="server" />
        </td>
    </tr></table>
</div>
