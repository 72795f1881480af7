<%@ Page Language="C#" Inherits="DotNetNuke.Framework.ModuleHostPage" %>
<%-- Stand-in for DotNetNuke 4's page: the module's control, and its actions. --%>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>Module</title></head>
<body>
<form id="Form" runat="server">
<asp:PlaceHolder ID="ContentPane" runat="server" />
<p>
<asp:HyperLink ID="lnkSettings" runat="server" Text="Settings" />
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" />
<asp:HyperLink ID="lnkCancel" runat="server" Text="Cancel" />
</p>
</form>
</body>
</html>
