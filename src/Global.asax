<%@ Application Inherits="sign_load.MvcApplication" Language="C#" %>
