<%@ Page Language="C#" Inherits="Portal.Portal.auditpeople" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>提交审批</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>审批人（登录名，多个用逗号或分号分隔） <asp:TextBox ID="txt_auditpeople" runat="server" /><asp:HiddenField ID="hf_uid" runat="server" /></p>
        <p>留言 <asp:TextBox ID="txt_comm" runat="server" TextMode="MultiLine" /></p>
        <p><asp:CheckBox ID="cb_sendmail" runat="server" Text="发送邮件" Checked="true" /> <asp:Button ID="btnsubmit" runat="server" Text="提交" OnClick="btnsubmit_Click" /></p>
    </form>
</body>
</html>
