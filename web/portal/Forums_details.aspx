<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.Forums_details" %>
<%@ Register TagPrefix="su" Namespace="SiteUtils" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
<p><asp:Label ID="lbl_nav" runat="server" /> &gt; <asp:Label ID="lb_detail" runat="server" /></p>
<h2><asp:Label ID="lbl_title" runat="server" /></h2>
<asp:FormView ID="fv_details" runat="server"><ItemTemplate>
<table><tr><td valign="top"><b><%# Eval("sendername") %></b><br /><img src="<%# Eval("avtor") %>" alt="" /><br />性别：<%# Eval("sex") %><br />办公室：<%# Eval("office") %><br />电话：<%# Eval("tel") %><br />邮件：<%# Eval("email") %><br />工号：<%# Eval("staffcode") %><br />发帖：<%# Eval("forumcount") %></td>
<td valign="top"><div style="<%# Eval("style") %>"><%# HttpUtility.HtmlEncode(Eval("title")) %></div><%# Eval("createdate") %> <a href="Forums_details.aspx?id=<%# id %>&smallid=<%# smallid %>&showuid=<%# Eval("senderid") %>">只看该作者</a>
<asp:PlaceHolder ID="caneditthetopic" runat="server"><a href="Forums_newspost.aspx?smallid=<%# smallid %>&id=<%# id %>">编辑</a> <a href="Forums_op.aspx?op=del&id=<%# id %>&smallid=<%# smallid %>&senderid=<%# Eval("senderid") %>" target="_blank">删除</a> <a href="Forums_op.aspx?op=lock&id=<%# id %>&smallid=<%# smallid %>" target="_blank">锁定</a></asp:PlaceHolder>
<asp:PlaceHolder ID="cantoptopic" runat="server"><a href="Forums_op.aspx?op=top&id=<%# id %>&smallid=<%# smallid %>" target="_blank">置顶</a></asp:PlaceHolder>
<div><%# Eval("contents") %></div></td></tr></table>
</ItemTemplate></asp:FormView>
<su:CollectionPager ID="cp1" runat="server" />
<asp:Repeater ID="rpt_reply" runat="server" OnItemDataBound="rpt_reply_ItemDataBound"><ItemTemplate>
<table><tr><td valign="top"><b><%# Eval("replyname") %></b><br />发帖：<%# Eval("forumcount") %></td>
<td valign="top"><b><%# HttpUtility.HtmlEncode(Eval("title")) %></b> <%# Eval("createdate") %> <a href="Forums_details.aspx?id=<%# id %>&smallid=<%# smallid %>&showuid=<%# Eval("replyuid") %>">只看该作者</a> <asp:Label ID="lbl_op" runat="server" />
<div><%# Eval("contents") %></div></td></tr></table>
</ItemTemplate></asp:Repeater>
<su:CollectionPager ID="cp2" runat="server" />
<p><asp:TextBox ID="txt_quickreply" runat="server" TextMode="MultiLine" Rows="5" Width="100%" /><br />
<asp:Button ID="btn_reply" runat="server" Text="快速回复" OnClick="Button1_Click" /> <asp:HyperLink ID="hl_advreply" runat="server" Text="高级回复" /></p>
</asp:Content>
