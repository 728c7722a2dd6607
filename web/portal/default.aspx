<%@ Page Language="C#" Inherits="Portal.Portal.Default" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:Panel ID="pnl" runat="server">
        <table class="portal"><tr valign="top">
            <td id="leftPanel" runat="server"></td>
            <td id="contentPanel" runat="server"></td>
            <td id="rightPanel" runat="server"></td>
        </tr></table>
    </asp:Panel>
</asp:Content>
