<%@ Page Title="Register" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="WebApplication1.Account.Register" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:CreateUserWizard ID="RegisterUser" runat="server" RequireEmail="false" OnCreatedUser="RegisterUser_CreatedUser">
        <WizardSteps>
            <asp:CreateUserWizardStep ID="RegisterUserWizardStep" runat="server" />
            <asp:CompleteWizardStep runat="server" />
        </WizardSteps>
    </asp:CreateUserWizard>
</asp:Content>
