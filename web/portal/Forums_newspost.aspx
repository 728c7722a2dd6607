<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Forums_newspost" ValidateRequest="false" %>
<%@ Register TagPrefix="fc" Namespace="Zalvatro.Web.Forums.Controls" Assembly="Portal.WebForms" %>
<%@ Register TagPrefix="dc" Namespace="Dotnet.Controls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
<p><asp:Label ID="lb_nav" runat="server" /></p>
<p>发帖人：<asp:Label ID="lbl_username" runat="server" /></p>
<p>类型：<asp:DropDownList ID="ddl_topictype" runat="server"><asp:ListItem Value="0">普通</asp:ListItem><asp:ListItem Value="1">版块置顶</asp:ListItem><asp:ListItem Value="2">分区置顶</asp:ListItem><asp:ListItem Value="3">总置顶</asp:ListItem></asp:DropDownList></p>
<p>标题：<asp:TextBox ID="txt_title" runat="server" Width="400" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txt_title" ErrorMessage="请输入标题" /></p>
<p>样式：<asp:CheckBox ID="bold" runat="server" Text="粗体" /><asp:CheckBox ID="italic" runat="server" Text="斜体" /><asp:CheckBox ID="underline" runat="server" Text="下划线" />
颜色<asp:DropDownList ID="color" runat="server"><asp:ListItem Value="">默认</asp:ListItem><asp:ListItem Value="red">红</asp:ListItem><asp:ListItem Value="blue">蓝</asp:ListItem><asp:ListItem Value="green">绿</asp:ListItem></asp:DropDownList>
字号<asp:TextBox ID="size" runat="server" Width="40" />px</p>
<p>心情：<fc:HeartImgControl ID="HeartImgControl1" runat="server" /></p>
<dc:HtmlEdit ID="he_contents" runat="server" />
<p><asp:Button ID="btnSend" runat="server" OnClick="btnSend_Click" /></p>
</asp:Content>
<script runat="server">
// Mono writes no disabled attribute for a disabled list: the topic type stays the board masters'.
protected override void OnPreRender(EventArgs e)
{
    base.OnPreRender(e);
    if (!ddl_topictype.Enabled) ddl_topictype.Attributes["disabled"] = "disabled";
}
</script>
