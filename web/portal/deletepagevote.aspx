<%@ Page Language="C#" Inherits="Portal.Portal.deletepagevote" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>删除</title></head>
<body>
    <form id="form1" runat="server">
        <p>删除此申请？ <asp:Button ID="btn_del" runat="server" Text="删除" OnClick="btn_del_Click" /></p>
    </form>
</body>
</html>
