<%@ Page Language="C#" Inherits="Portal.Portal.Forums_op" %>
<script runat="server">
// Mono writes no disabled attribute for a disabled list: the top type stays the board masters'.
protected override void OnPreRender(EventArgs e)
{
    base.OnPreRender(e);
    if (!ddl_posttype.Enabled) ddl_posttype.Attributes["disabled"] = "disabled";
}
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>论坛操作</title></head>
<body>
<form id="form1" runat="server">
<asp:Panel ID="pnl_del" runat="server" Visible="false">确定删除该主题及其回复？ <asp:Button ID="btn_del" runat="server" Text="删除" OnClick="btn_del_Click" /></asp:Panel>
<asp:Panel ID="pnl_lock" runat="server" Visible="false">确定锁定该主题？ <asp:Button ID="btn_lock" runat="server" Text="锁定" OnClick="btn_lock_Click" /></asp:Panel>
<asp:Panel ID="pnl_top" runat="server" Visible="false">置顶类型：<asp:DropDownList ID="ddl_posttype" runat="server"><asp:ListItem Value="0">普通</asp:ListItem><asp:ListItem Value="1">版块置顶</asp:ListItem><asp:ListItem Value="2">分区置顶</asp:ListItem><asp:ListItem Value="3">总置顶</asp:ListItem></asp:DropDownList> <asp:Button ID="btn_top" runat="server" Text="确定" OnClick="btn_top_Click" /></asp:Panel>
<asp:Panel ID="pnl_delreply" runat="server" Visible="false">确定删除该回复？ <asp:Button ID="btn_delreply" runat="server" Text="删除" OnClick="btn_delreply_Click" /></asp:Panel>
</form>
</body>
</html>
