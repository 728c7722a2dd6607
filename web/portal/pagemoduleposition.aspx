<%@ Page Language="C#" Inherits="Portal.Portal.PageModulePosition" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>设置编辑模块位置</title></head>
<body>
    <form id="form1" runat="server">
        <p>位置 <asp:DropDownList ID="panelname" runat="server"><asp:ListItem Value="leftPanel">左栏</asp:ListItem><asp:ListItem Value="contentPanel">中栏</asp:ListItem><asp:ListItem Value="rightPanel">右栏</asp:ListItem></asp:DropDownList>
            排序 <asp:TextBox ID="orderid" runat="server" Width="40" /></p>
        <asp:Button ID="Button1" runat="server" Text="保存" OnClick="UpdateBtn_Click" /> <asp:Button ID="Button2" runat="server" Text="取消" OnClick="CancelBtn_Click" />
    </form>
</body>
</html>
