<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.WriteMessage" ValidateRequest="false" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <asp:Panel ID="pnlmessage" runat="server">
        <p>类别 <asp:RadioButtonList ID="lytype" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" /></p>
        <p>姓名 <asp:TextBox ID="username" runat="server" /> 手机 <asp:TextBox ID="mobile" runat="server" /> 邮件 <asp:TextBox ID="email" runat="server" /></p>
        <p>标题 <asp:TextBox ID="title" runat="server" /></p>
        <dc:HtmlEdit ID="content" runat="server" /><asp:TextBox ID="content_2" runat="server" TextMode="MultiLine" Rows="8" Columns="60" />
        <asp:Panel ID="pnlyzm" runat="server">验证码 <input id="VerifyCode" runat="server" type="text" /> <img src="yzm.ashx" alt="验证码" /></asp:Panel>
        <asp:Button ID="Button1" runat="server" Text="提交留言" OnClick="Button1_Click" />
    </asp:Panel>
</asp:Content>
