<%@ Page Language="C#" Inherits="Portal.Portal.InheritSet" %>
<%@ Register TagPrefix="uc" Namespace="Portal.UserControls" Assembly="Portal.WebForms" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>权限继承</title></head>
<body>
    <form id="form1" runat="server">
        <uc:TabSecMenu ID="TabSecMenu1" runat="server" />
        <asp:HiddenField ID="hf_menuid" runat="server" />
        <p><asp:CheckBox ID="CheckBox1" runat="server" Text="继承标签的权限" /></p>
        <asp:Button ID="btn_ok" runat="server" Text="确定" OnClick="Button1_Click" />
    </form>
</body>
</html>
