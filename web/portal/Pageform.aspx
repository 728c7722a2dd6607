<%@ Page Language="C#" Inherits="Portal.Portal.PageForm" ValidateRequest="false" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Portal.WebForms" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>添加表单</title></head>
<body>
    <form id="form1" runat="server">
        <p>标题 <asp:TextBox ID="title" runat="server" Width="400" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="title" ErrorMessage="请输入标题" /></p>
        <p>标题图片地址 <asp:TextBox ID="titleimg" runat="server" Width="400" /></p>
        <dc:HtmlEdit ID="contents" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="保存" OnClick="UpdateBtn_Click" /> <asp:Button ID="Button2" runat="server" Text="取消" OnClick="CancelBtn_Click" CausesValidation="false" />
    </form>
</body>
</html>
