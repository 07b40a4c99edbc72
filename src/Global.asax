<%@ Application Language="C#" Inherits="WebApplication1.Global" %>
