<%@ Page Language="C#" Inherits="Portal.Portal.Weather" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>天气</title></head>
<body>
    <form id="form1" runat="server">
        <div id="weather"></div>
        <script>var w = jsData.weatherinfo; document.getElementById('weather').innerHTML = w.city + ' ' + w.temp + '℃ ' + w.WD + w.WS + ' 湿度' + w.SD;</script>
    </form>
</body>
</html>
