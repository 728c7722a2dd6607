<%@ Page Language="C#" Inherits="Portal.Portal.click" %>
