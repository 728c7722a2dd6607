<%@ Control Language="C#" Inherits="Portal.Modules.PageHtml" %>
<asp:Panel ID="pnl_holder" runat="server" />
