<%@ Page Language="C#" Inherits="Portal.Portal.Deletemessage" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>删除留言</title></head>
<body>
    <form id="form1" runat="server"><p>删除这条留言及其回复？</p><asp:Button ID="Button1" runat="server" Text="删除" OnClick="Button1_Click" /></form>
</body>
</html>
