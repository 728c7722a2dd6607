<%@ Page Language="C#" Inherits="Portal.Portal.ModuleBlockSetting" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>模块设置</title></head>
<body>
    <form id="form1" runat="server">
        <p>名称 <asp:TextBox ID="modulename" runat="server" /></p>
        <p>宽度 <asp:TextBox ID="width" runat="server" /> 高度 <asp:TextBox ID="height" runat="server" /></p>
        <p>样式类 <asp:TextBox ID="cssclass" runat="server" /> <asp:CheckBox ID="showhand" runat="server" Text="显示手形" /></p>
        <p>CSS <asp:TextBox ID="css" runat="server" TextMode="MultiLine" /></p>
        <asp:Button ID="Button1" runat="server" Text="保存" OnClick="UpdateBtn_Click" /> <asp:Button ID="Button2" runat="server" Text="取消" OnClick="CancelBtn_Click" />
    </form>
</body>
</html>
