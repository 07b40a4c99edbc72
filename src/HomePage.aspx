<%@ Page Title="Home Page" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebApplication1.HomePage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><asp:Label ID="lblH1" runat="server" /></h2>
</asp:Content>
