<%@ Page Language="C#" Inherits="Portal.Portal.appform_setread" %>
