<%@ Page Language="C#" Inherits="Portal.Portal.PageContents" ValidateRequest="false" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Portal.WebForms" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>HTML文本控件</title></head>
<body>
    <form id="form1" runat="server">
        <p>标题 <asp:TextBox ID="title" runat="server" Width="400" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="title" ErrorMessage="请输入标题" />
            <asp:CheckBox ID="isshowtitle" runat="server" Text="显示标题" Checked="true" /> 排序 <asp:TextBox ID="orderid" runat="server" Text="0" Width="40" /></p>
        <dc:HtmlEdit ID="contents" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="保存" OnClick="UpdateBtn_Click" /> <asp:Button ID="Button3" runat="server" Text="删除" OnClick="DeleteBtn_Click" CausesValidation="false" OnClientClick="return confirm('删除这个HTML文本控件？');" /> <asp:Button ID="Button2" runat="server" Text="取消" OnClick="CancelBtn_Click" CausesValidation="false" />
    </form>
</body>
</html>
