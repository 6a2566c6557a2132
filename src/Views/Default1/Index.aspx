<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<html>
<head><title>首页</title></head>
<body>
    <%= Html.ActionLink("测试", "DoTest") %>
    <%= Html.ActionLink("退出", "LognOut") %>
</body>
</html>
