<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Forums_Reply" ValidateRequest="false" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
<p><asp:Label ID="lb_nav" runat="server" /> &gt; <asp:HyperLink ID="hl_back" runat="server" /></p>
<p>标题：<asp:TextBox ID="txt_title" runat="server" Width="400" /></p>
<dc:HtmlEdit ID="HtmlEdit1" runat="server" />
<p><asp:Button ID="btn_reply" runat="server" Text="回复" OnClick="btn_reply_Click" /> <asp:Button ID="Button2" runat="server" Text="返回" OnClick="Button2_Click" CausesValidation="false" /></p>
</asp:Content>
