<%@ Page Language="C#" Inherits="Portal.Portal.audit.Audit" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>审批</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><a href="audit/auditlogs.aspx?id=<%= itemid %>">审批记录</a></p>
        <asp:RadioButtonList ID="rbl_audit" runat="server" RepeatDirection="Horizontal"><asp:ListItem Value="1">同意</asp:ListItem><asp:ListItem Value="-1">拒绝</asp:ListItem></asp:RadioButtonList>
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="rbl_audit" Text="请选择审批项" />
        <p>留言 <asp:TextBox ID="txt_notes" runat="server" TextMode="MultiLine" /></p>
        <asp:HiddenField ID="hf_logid" runat="server" /><asp:HiddenField ID="hf_appuid" runat="server" /><asp:HiddenField ID="hf_appemail" runat="server" />
        <p><asp:CheckBox ID="cb_sendmail" runat="server" Text="邮件通知申请人" Checked="true" />
            <asp:Button ID="btn_submit" runat="server" Text="审批完成" CommandArgument="finished" OnClick="Button1_Click" />
            <asp:Button ID="btn_submit_2" runat="server" Text="提交下一审批人" OnClick="Button1_Click" /></p>
    </form>
</body>
</html>
