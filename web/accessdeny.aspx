<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>无权访问</title>
</head>
<body>
    <p>您无权访问此页面。 <a href="login.aspx">登录</a> <a href="portal/default.aspx">首页</a></p>
</body>
</html>
