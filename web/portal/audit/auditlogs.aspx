<%@ Page Language="C#" Inherits="Portal.Portal.audit.auditlogs" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>审批记录</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:GridView ID="gv_logs" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField DataField="createdate" HeaderText="时间" />
                <asp:BoundField DataField="username" HeaderText="用户" />
                <asp:BoundField DataField="action" HeaderText="操作" />
                <asp:BoundField DataField="notes" HeaderText="内容" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
