<%@ Application Codebehind="Global.asax.cs" Inherits="RalviNix.MvcApplication" Language="C#" %>
