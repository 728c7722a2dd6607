<%@ Page Language="C#" Inherits="Portal.Portal.PageDoc" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>上传文件</title></head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <p>文件 <asp:FileUpload ID="docfile" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="docfile" ErrorMessage="请选择文件" /></p>
        <asp:Button ID="Button1" runat="server" Text="上传" OnClick="UpdateBtn_Click" /> <asp:Button ID="Button2" runat="server" Text="取消" OnClick="CancelBtn_Click" CausesValidation="false" />
    </form>
</body>
</html>
