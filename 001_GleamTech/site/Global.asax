<%@ Application Inherits="GleamTech.FileVista.Web.Global" Language="C#" %>
