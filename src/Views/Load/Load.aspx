<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<html>
<head><title>登录</title></head>
<body>
    <% using (Html.BeginForm("Load", "Load")) { %>
        用户名：<input type="text" name="username" />
        <input type="submit" value="登录" />
    <% } %>
</body>
</html>
