<%@ Control Language="C#" Inherits="Portal.Modules.Pageform" %>
<asp:Repeater ID="rpt_list" runat="server">
    <ItemTemplate>
        <div class="m_form">
            <div class="m_title"><%# HttpUtility.HtmlEncode(Eval("title")) %></div>
            <%# Eval("titleimg").ToString() == "" ? "" : "<img src=\"" + Eval("titleimg") + "\" />" %>
            <div class="m_contents"><%# Eval("contents") %></div>
        </div>
    </ItemTemplate>
</asp:Repeater>
