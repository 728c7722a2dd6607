<%@ Page Language="C#" Inherits="Zalvatro.Web.Portal.MessageConfig" %>
<%@ Register TagPrefix="zu" Namespace="Zalvatro.Web.UserControls" Assembly="Portal.WebForms" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>留言板设置</title></head>
<body>
    <form id="form1" runat="server"><zu:PItemsControl ID="PItemsControl2" runat="server" /></form>
</body>
</html>
