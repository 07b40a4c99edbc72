<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebApplication1.Stata.Membership" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Membership</title>
</head>
<body>
    <form id="form1" runat="server">
    <div>
        <asp:Label ID="Label2" runat="server" Text="Name" AssociatedControlID="txtName" />
        <asp:TextBox ID="txtName" runat="server" /><br />
        <asp:Label ID="Label1" runat="server" Text="Password" AssociatedControlID="txtPass" />
        <asp:TextBox ID="txtPass" runat="server" TextMode="Password" /><br />
        <asp:Button ID="Button1" runat="server" Text="Button" />
        <asp:Button ID="Button2" runat="server" Text="Button" />
    </div>
    </form>
</body>
</html>
