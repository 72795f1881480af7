<%@ Control Language="C#" AutoEventWireup="false" Inherits="BriviZo.DNN.Modules.UserManager.Settings" %>
<table>
<tr><td><asp:CheckBox ID="cbAllRolesEnabled" runat="server" Text="All roles offered for assignment" /></td></tr>
<tr><td><asp:CheckBox ID="cbAllUsersEnabled" runat="server" Text="List all users" /></td></tr>
<tr><td><asp:CheckBox ID="cbDisableAdministrators" runat="server" Text="Hide administrators" /></td></tr>
<tr><td><asp:CheckBox ID="cbAllowAdd" runat="server" Text="Allow adding users" /></td></tr>
<tr><td><asp:CheckBox ID="cbAllowEdit" runat="server" Text="Allow editing users" /></td></tr>
<tr><td><asp:CheckBox ID="cbAllowDelete" runat="server" Text="Allow deleting users" /></td></tr>
</table>
<asp:DataGrid ID="grdMainGrid" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundColumn DataField="roleid" HeaderText="Id" />
    <asp:BoundColumn DataField="rolename" HeaderText="Role" />
    <asp:TemplateColumn HeaderText="Offered for assignment">
      <ItemTemplate><asp:CheckBox ID="cbRoleEnabled" runat="server" /></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Its users listed">
      <ItemTemplate><asp:CheckBox ID="cbUserEnabled" runat="server" /></ItemTemplate>
    </asp:TemplateColumn>
    <asp:BoundColumn DataField="oldroleenabled" Visible="false" />
    <asp:BoundColumn DataField="olduserenabled" Visible="false" />
  </Columns>
</asp:DataGrid>
