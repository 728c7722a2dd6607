<%@ Page Language="C#" Inherits="Portal.Portal.deletevote" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>删除</title></head>
<body>
    <form id="form1" runat="server">
        <p>删除此投票？ <asp:Button ID="del" runat="server" Text="删除" OnClick="del_Click" /></p>
    </form>
</body>
</html>
