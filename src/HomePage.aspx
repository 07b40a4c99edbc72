<%@ Page Title="Home Page" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebApplication1.HomePage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
