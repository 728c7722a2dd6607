<%@ WebHandler Language="C#" Class="Zalvatro.Web.Portal.Yzm" %>
