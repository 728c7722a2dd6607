<%@ Page Language="C#" Inherits="Portal.Portal.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>登录</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>用户名 <asp:TextBox ID="txt_username" runat="server" /></p>
        <p>密码 <asp:TextBox ID="txt_password" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btn_login" runat="server" Text="登录" OnClick="btn_login_Click" /> <asp:Label ID="lbl_msg" runat="server" ForeColor="Red" /></p>
    </form>
</body>
</html>
