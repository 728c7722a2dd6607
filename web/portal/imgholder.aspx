<%@ Page Language="C#" Inherits="Portal.Portal.imgholder" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>图片</title></head>
<body>
    <form id="form1" runat="server">
        <p><img src='binn.ashx?types=o&id=<%= int.Parse(Request.QueryString["id"]) %>' alt="" /></p>
        <p>上一张：<asp:Label ID="lb_prev" runat="server" /> 下一张：<asp:Label ID="lb_next" runat="server" /></p>
        <script>var nav = '<asp:Literal ID="lt_prev" runat="server" />&<asp:Literal ID="lt_next" runat="server" />';</script>
    </form>
</body>
</html>
