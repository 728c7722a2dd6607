<%@ Application Inherits="Portal.MvcApplication" Language="C#" %>
