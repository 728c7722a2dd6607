<%@ Page Language="C#" Inherits="Vote.Admin.Users_SetRight" %>
<%@ Register TagPrefix="zc" Namespace="Zalvatro.Controls" Assembly="Portal.WebForms" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>设置角色</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>用户 <asp:Label ID="lbl_username" runat="server" /></p>
        <zc:ListPicker ID="ctlRoles" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="更新角色" OnClick="Button1_Click" />
        <asp:Button ID="reset" runat="server" Text="重置角色" OnClick="reset_Click" OnClientClick="return confirm('重置会删除原有角色');" />
    </form>
</body>
</html>
