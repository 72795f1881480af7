<%@ Control Language="C#" AutoEventWireup="false" Inherits="BriviZo.DNN.Modules.UserManager.UserManager" %>
<asp:Label ID="lblError" runat="server" CssClass="NormalRed" EnableViewState="false" />
<asp:TextBox ID="invSortField" runat="server" Visible="false" />
<asp:TextBox ID="invUserID" runat="server" Visible="false" />
<asp:TextBox ID="invEditPageNumber" runat="server" Visible="false" />
<asp:Panel ID="pnlUsersList" runat="server">
  <p>
    <asp:Label ID="lblSearch" runat="server" Text="Search:" />
    <asp:TextBox ID="tbSearch" runat="server" />
    <asp:Label ID="lblSearchType" runat="server" Text="in" />
    <asp:DropDownList ID="ddlSearchField" runat="server" AutoPostBack="true">
      <asp:ListItem Value="username" Text="Login" />
      <asp:ListItem Value="lastname" Text="Last name" />
      <asp:ListItem Value="firstname" Text="First name" />
      <asp:ListItem Value="email" Text="E-mail" />
    </asp:DropDownList>
    <asp:LinkButton ID="btnSearch" runat="server" Text="Search" />
    <asp:LinkButton ID="btnDisplayAll" runat="server" Text="Display all" />
    <asp:LinkButton ID="btnAddUser" runat="server" Text="Add user" />
  </p>
  <asp:Label ID="lblLetters" runat="server" Text="Letters:" />
  <asp:DataList ID="lstLetters" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
    <ItemTemplate><asp:LinkButton ID="btnLetter" runat="server" /></ItemTemplate>
    <SelectedItemTemplate><b><asp:LinkButton ID="btnSelectedLetter" runat="server" /></b></SelectedItemTemplate>
  </asp:DataList>
  <asp:DataGrid ID="grdUsersList" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PageSize="10">
    <PagerStyle Mode="NumericPages" />
    <Columns>
      <asp:BoundColumn DataField="userid" HeaderText="Id" SortExpression="userid" />
      <asp:BoundColumn DataField="fullname" HeaderText="Name" SortExpression="fullname" />
      <asp:BoundColumn DataField="username" HeaderText="Login" SortExpression="username" />
      <asp:BoundColumn DataField="panelno" HeaderText="Panel no" SortExpression="panelno" />
      <asp:BoundColumn DataField="rolesname" HeaderText="Roles" SortExpression="rolesname" />
      <asp:BoundColumn DataField="rolesid" Visible="false" />
      <asp:TemplateColumn HeaderText="Activated">
        <ItemTemplate><asp:CheckBox ID="cbActivated" runat="server" Enabled="false" /></ItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn>
        <ItemTemplate><asp:LinkButton ID="btnEdit" runat="server" Text="Edit" /></ItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn>
        <ItemTemplate><asp:LinkButton ID="btnDelete" runat="server" Text="Delete" /></ItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="activated" Visible="false" />
    </Columns>
  </asp:DataGrid>
  <asp:Label ID="lblUsersPerPage" runat="server" Text="Users per page:" />
  <asp:DropDownList ID="ddlPageSize" runat="server" AutoPostBack="true">
    <asp:ListItem Value="10" /><asp:ListItem Value="20" /><asp:ListItem Value="50" />
  </asp:DropDownList>
</asp:Panel>
<asp:Panel ID="pnlEditPages" runat="server" Visible="false">
  <asp:LinkButton ID="btnSettings" runat="server" Text="User" CausesValidation="false" />
  <asp:Panel ID="pnlEditUser" runat="server">
    <table>
      <tr><td><asp:Label ID="lblLogin" runat="server" Text="Login" /></td>
        <td><asp:TextBox ID="tbLogin" runat="server" />
          <asp:RequiredFieldValidator ID="vldLogin" runat="server" ControlToValidate="tbLogin" ErrorMessage="Login is required" /></td></tr>
      <tr><td><asp:Label ID="lblEmail" runat="server" Text="E-mail" /></td>
        <td><asp:TextBox ID="tbEmail" runat="server" />
          <asp:RegularExpressionValidator ID="vldEmail" runat="server" ControlToValidate="tbEmail" ErrorMessage="Invalid e-mail" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></td></tr>
      <tr><td><asp:Label ID="lblPassword" runat="server" Text="Password" /></td>
        <td><asp:TextBox ID="tbPassword" runat="server" /></td></tr>
      <tr><td>Panel no</td><td><asp:TextBox ID="tbPanelno" runat="server" /></td></tr>
      <tr><td>RPM code</td><td><asp:TextBox ID="tbrpm" runat="server" /></td></tr>
      <tr><td></td><td><asp:CheckBox ID="cbActivated" runat="server" Text="Activated" /></td></tr>
      <tr><td>Roles</td><td><asp:CheckBoxList ID="cblRoles" runat="server" /></td></tr>
    </table>
    <asp:Button ID="btnSaveChanges" runat="server" Text="Save" />
    <asp:Button ID="resetPassword" runat="server" Text="Reset password" CausesValidation="false" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" />
  </asp:Panel>
</asp:Panel>
