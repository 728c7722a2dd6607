<%@ Page Language="C#" Inherits="Portal.Portal.home_pic" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>图片</title></head>
<body>
    <form id="form1" runat="server">
        <marquee scrollamount="3" onmouseover="this.stop()" onmouseout="this.start()">
            <asp:Repeater ID="rpt_lists" runat="server">
                <ItemTemplate><img src='<%# Eval("titleimg") %>' height="120" alt="" title='<%# HttpUtility.HtmlAttributeEncode(Eval("title").ToString()) %>' /></ItemTemplate>
            </asp:Repeater>
        </marquee>
    </form>
</body>
</html>
