<%@ Page Language="C#" Inherits="Portal.Portal.Homepage_default" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <iframe src="home_pic.aspx" width="600" height="160" frameborder="0"></iframe>
    <iframe src="Weather.aspx" width="300" height="160" frameborder="0"></iframe>
</asp:Content>
