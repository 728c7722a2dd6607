<%@ Page Language="C#" Inherits="Portal.Portal.Lists" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>列表</title></head>
<body>
    <h2><asp:Literal ID="catname" runat="server" /></h2>
    <asp:DataList ID="newslist" runat="server" />
    <p><asp:Literal ID="Literal1" runat="server" /> <asp:Literal ID="totalpage" runat="server" /> <asp:Label ID="pagesize" runat="server" /> <asp:Literal ID="Literal2" runat="server" /></p>
</body>
</html>
