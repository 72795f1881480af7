/*
 * Lists the users of the current DotNetNuke portal in a paged, sortable grid, filtered by first
 * letter and free-text search, and lets an editor add, edit, delete, activate and reset the
 * password of users and change their role memberships. Listing data comes from SQL text built here
 * and run through the data provider, using table names that RefreshTablesNames prefixes on every
 * request before any query runs. Hidden text boxes (invUserID, invEditPageNumber, invSortField)
 * carry the selected user, edit page and sort order across postbacks. Tab module settings decide
 * which actions are shown and which users appear. Each handler either redraws the letter list and
 * grid through DrawLetters and DrawUsers, or swaps to the edit panel through DrawEditPages.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Resources;
using System.Security.Cryptography;
using System.Collections;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Data;
using DotNetNuke.Common.Utilities;
using Microsoft.ScalableHosting.Security;

namespace BriviZo.DNN.Modules.UserManager {
	/// <summary>
	/// Web Forms user control that serves as the module's view; list and edit panels share one
	/// control, and only one of them is visible at a time.
	/// </summary>
	public abstract class UserManager : PortalModuleBase, IPortable, ISearchable
	{

    /// <summary>
    /// Read once when the control is constructed; the SQL filters and SaveUser use it, while other
    /// calls use the base class PortalId.
    /// </summary>
    int intCurrentPortalID = PortalController.GetCurrentPortalSettings().PortalId;

    #region Tables

    /// <summary>
    /// Bare table names, replaced on each load by RefreshTablesNames with the provider's object
    /// qualifier prepended.
    /// </summary>
    string tblRoles      = "roles";
    string tblUserRoles  = "userroles";
    string tblUsers      = "users";
    string tblUserPortals      = "userportals";

    #endregion

    #region Controls
	
  protected System.Web.UI.WebControls.Panel pnlUsersList;
	protected System.Web.UI.WebControls.DataGrid grdUsersList;
  protected System.Web.UI.WebControls.Label lblError;
	protected System.Web.UI.WebControls.DataList lstLetters;
	protected System.Web.UI.WebControls.Label lblSearch;
	protected System.Web.UI.WebControls.TextBox tbSearch;
	protected System.Web.UI.WebControls.Label lblSearchType;
	protected System.Web.UI.WebControls.DropDownList ddlSearchField;
	protected System.Web.UI.WebControls.LinkButton btnSearch;
  /// <summary>
  /// Hidden box holding the grid's DataView sort expression so the chosen order survives postbacks;
  /// empty means the query's own order.
  /// </summary>
  protected System.Web.UI.WebControls.TextBox invSortField;
	protected System.Web.UI.WebControls.Label lblLetters;
	protected System.Web.UI.WebControls.LinkButton btnDisplayAll;
	protected System.Web.UI.WebControls.LinkButton btnAddUser;
	protected System.Web.UI.WebControls.Label lblUsersPerPage;
	protected System.Web.UI.WebControls.DropDownList ddlPageSize;
	protected System.Web.UI.WebControls.Label lblEmail;
	protected System.Web.UI.WebControls.Label lblLogin;
	protected System.Web.UI.WebControls.Label lblPassword;
	protected System.Web.UI.WebControls.CheckBoxList cblRoles;
	protected System.Web.UI.WebControls.Label lblrpm ;
	protected System.Web.UI.WebControls.Label lblugk ;
	protected System.Web.UI.WebControls.Label lblimsregion;
    protected System.Web.UI.WebControls.Label lblPanelno;
	protected System.Web.UI.WebControls.Label lblostwest;

	protected System.Web.UI.WebControls.TextBox tbPanelno;
	protected System.Web.UI.WebControls.TextBox tbrpm;
	protected System.Web.UI.WebControls.DropDownList ddlostwest;
	protected System.Web.UI.WebControls.DropDownList ddlimsregion;
	protected System.Web.UI.WebControls.DropDownList ddlugk;
	protected System.Web.UI.WebControls.TextBox tbEmail;
	protected System.Web.UI.WebControls.TextBox tbLogin;
	protected System.Web.UI.WebControls.TextBox tbPassword;
	protected System.Web.UI.WebControls.RequiredFieldValidator vldFirstName;
	protected System.Web.UI.WebControls.RequiredFieldValidator vldLastName;
	protected System.Web.UI.WebControls.RegularExpressionValidator vldEmail;
	protected System.Web.UI.WebControls.RequiredFieldValidator vldLogin;
	protected System.Web.UI.WebControls.Panel pnlEditUserPages;
	protected System.Web.UI.WebControls.Panel pnlEditPages;
	protected System.Web.UI.WebControls.Panel pnlEditUser;
	protected System.Web.UI.WebControls.LinkButton btnSettings;
	/// <summary>
	/// Hidden box with the user being edited; "0" means a new user, and both EditUser and SaveUser
	/// test for it.
	/// </summary>
	protected System.Web.UI.WebControls.TextBox invUserID;
	/// <summary>
	/// Hidden box naming the edit page; only "0" (the user form) is handled by DrawEditPages and
	/// btnSaveChanges_Click.
	/// </summary>
	protected System.Web.UI.WebControls.TextBox invEditPageNumber;
	protected System.Web.UI.WebControls.Panel pnlEditParamsPage;
	protected System.Web.UI.WebControls.Button btnCancel;
	protected System.Web.UI.WebControls.Button btnSaveChanges;
	protected System.Web.UI.WebControls.Button resetPassword;
	protected System.Web.UI.WebControls.CheckBox cbActivated;
	
	#endregion

    #region Events

	/// <summary>
	/// Handlers must be wired in InitializeComponent before base.OnInit so that postback events and
	/// Load reach this control.
	/// </summary>
	override protected void OnInit( EventArgs e )
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit( e );
	}

		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() 
	{    
		this.ddlSearchField.SelectedIndexChanged += new System.EventHandler(this.ddlSearchField_SelectedIndexChanged);
		this.btnAddUser.Click += new System.EventHandler(this.btnAddUser_Click);
		this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
		this.btnDisplayAll.Click += new System.EventHandler(this.btnDisplayAll_Click);
    this.lstLetters.ItemCommand += new System.Web.UI.WebControls.DataListCommandEventHandler(this.lstLetters_ItemCommand);
		this.lstLetters.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(this.lstLetters_ItemDataBound);
		this.ddlPageSize.SelectedIndexChanged += new System.EventHandler(this.ddlPageSize_SelectedIndexChanged);
    this.grdUsersList.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grdUsersList_ItemCommand);
    this.grdUsersList.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grdUsersList_PageIndexChanged);
    this.grdUsersList.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grdUsersList_SortCommand);
    this.grdUsersList.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grdUsersList_ItemDataBound);
		this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
		this.btnSaveChanges.Click += new System.EventHandler(this.btnSaveChanges_Click);
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
    this.Load += new System.EventHandler(this.Page_Load);
		this.resetPassword.Click += new System.EventHandler(this.resetPassword_Click);
  }

		#endregion

		#region Roles

    /// <summary>
    /// Binds every portal role to the checkbox list; the value is the numeric RoleID, which
    /// SaveUser parses with int.Parse, and the text is the role name, which DrawUserInfo matches
    /// against. Rebinding clears all checks.
    /// </summary>
    private void BindRolesList()
    {
cblRoles.DataSource =  (new DotNetNuke.Security.Roles.RoleController().GetPortalRoles(PortalId));
      cblRoles.DataTextField = "RoleName";
      cblRoles.DataValueField = "RoleID";
      cblRoles.DataBind();
    }

    #endregion

    #region Page_Load

    /// <summary>
    /// Works out the real table names from the default data provider's objectQualifier attribute.
    /// For example "dnn" becomes "dnn_users", "dnn_" first becomes "dnn__" and the Replace
    /// collapses it back to "dnn_users", and an empty qualifier leaves "users".
    /// </summary>
    private void RefreshTablesNames()
    {
            ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            Provider objProvider =((Provider)(providerConfiguration.Providers[providerConfiguration.DefaultProvider]));
            string strObjectQualifier = objProvider.Attributes["objectQualifier"];
            if (strObjectQualifier.Trim() != "")
            {
                strObjectQualifier += "_";
                strObjectQualifier = strObjectQualifier.Replace("__", "_");
            }

        tblRoles      = strObjectQualifier +  "roles";
        tblUserRoles  = strObjectQualifier +  "userroles";
        tblUsers      = strObjectQualifier +  "users";
        tblUserPortals  = strObjectQualifier +  "userportals";

    }

		/// <summary>
		/// Table names are refreshed on every request, postbacks included, because the fields are
		/// not kept in view state; the letter list and grid are only bound on the first request,
		/// and later requests rely on handlers to redraw.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
        RefreshTablesNames();

				if (!Page.IsPostBack)
				{
					DrawLetters();
					DrawUsers();
				}
			}
			catch ( Exception exc )
			{
					// Any failure while loading is handed to the DotNetNuke module exception
					// handler instead of ending the page.
					Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		#endregion
    #region ExportImport

    public string ExportModule(int ModuleID)
    {
        return null;
    }

    public void ImportModule(int ModuleID, string Content, string Version, int UserID)
    {
    }

    #endregion

    public SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo)
    {
        return null;
        
    }

    #region Letters

/// <summary>
/// Runs raw SQL and copies the reader into a new DataTable. Columns are added by name only, so all
/// of them are string columns and later sorting compares text. Returns null if the reader cannot be
/// queried or any step throws; in that case the message goes to lblError.
/// </summary>
private DataTable ExecSQL(string strQuery)
{
    try
    {
        IDataReader objDataReader  = DataProvider.Instance().ExecuteSQL(strQuery);

        bool isClosed;
        try
        {
           // Reading IsClosed is only a probe: if the provider handed back no usable reader, the
           // property access throws and the method returns null before building a table.
           isClosed = objDataReader.IsClosed; 
        }
        catch 
        {
           return null;
        }

        DataTable objDataTable = new DataTable();
        
        // Field names are kept in reading order so each name can be paired with the ordinal passed
        // to GetValue in the row loop.
        ArrayList objFieldArray = new ArrayList();

        for ( int i=0; i<=objDataReader.FieldCount-1; i++ )
        {
            string strName = objDataReader.GetName(i);
            objFieldArray.Add(strName);
            objDataTable.Columns.Add(strName);
        }

        while (objDataReader.Read())
        {
            DataRow objDataRow = objDataTable.NewRow();

            int i=0;
            foreach ( string strName in objFieldArray )
            {
                objDataRow[strName] = objDataReader.GetValue(i);
                i++;
            }
            objDataTable.Rows.Add(objDataRow);

        }

        // The reader is closed only after every row has been read.
        objDataReader.Close();

        return objDataTable;
    }
    catch ( Exception exc )
    {
        lblError.Text = exc.Message;
    }
    return null;

}

/// <summary>
/// Rebinds the first-letter list; errors go to lblError so the rest of the page still renders.
/// </summary>
public void DrawLetters()
{
    try
    {
    lstLetters.DataSource = GetLettersTable();
    lstLetters.DataBind(); 
    }
    catch ( Exception exc )
    {
        lblError.Text = "DrawLetters()|" + exc.Message;
    }

}

/// <summary>
/// Builds the distinct first characters of the column picked in ddlSearchField for users who belong
/// to the current portal, sorted, as a one-column table named letter.
/// </summary>
private DataTable GetLettersTable()
{

    string strField = ddlSearchField.SelectedValue;
    
    String strQuery;

    strQuery  = " SELECT DISTINCT LEFT(" + strField +",1) letter "; 

    strQuery += " FROM " + tblUsers + " u ";

          //User portal
            strQuery += " WHERE (u.userid in " ;
            strQuery += " (SELECT up.userid " ;
            strQuery += " FROM " + tblUserPortals;
            strQuery += " up ";
            strQuery += " WHERE up.portalid=" + intCurrentPortalID;
            // The "(1=1)" term lets later filters always be added with a leading " and ".
            strQuery += "))  and (1=1) ";

            strQuery += " ORDER BY letter ";

    return ExecSQL(strQuery);
}

  	/// <summary>
  	/// The selected item uses a different template whose link is btnSelectedLetter; GetUsersTable
  	/// later reads that link's text to filter. Each link shows the first column of its row, the
  	/// letter.
  	/// </summary>
  	private void lstLetters_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
    {
        switch (e.Item.ItemType)
		{
			case ListItemType.SelectedItem :
                LinkButton btnSelectedLetter = (LinkButton)e.Item.FindControl("btnSelectedLetter");
				if (btnSelectedLetter != null)
				{
					btnSelectedLetter.Text = ((DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString(); 
				}
				break;

			default:
                LinkButton btnLetter = (LinkButton)e.Item.FindControl("btnLetter");
				if (btnLetter != null)
				{
					btnLetter.Text = ((DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString(); 
				}
				break;
			}

		}

		/// <summary>
		/// Marks the clicked letter as selected, then rebinds the letters so the selected template
		/// is used and the grid is filtered by it.
		/// </summary>
		private void lstLetters_ItemCommand(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			lstLetters.SelectedIndex = e.Item.ItemIndex;
			DrawLetters();
			DrawUsers();
		}

    #endregion

    #region Users

    /// <summary>
    /// Shows the list panel and binds the grid to the filtered users, then shows or hides the add
    /// button and the edit and delete columns from module settings. If anything throws, including a
    /// null table from GetUsersTable, it binds an empty table with the grid's expected columns so
    /// the page still renders.
    /// </summary>
    public void DrawUsers()
    {
        try
            {
                  pnlEditUser.Visible = false;
                  pnlEditPages.Visible = false;
                  pnlUsersList.Visible = true;
                  
                  DataTable dt = GetUsersTable();
                  // Clamps the page index after filters change. For example, 23 rows at page size
                  // 10 give 2 pages plus 1 for the remainder, so 3 pages; a current index of 4 is
                  // past that and is reset to 0. No rows gives 0 pages, so the index is always
                  // reset.
                  int intPageCount = dt.Rows.Count / grdUsersList.PageSize;
                  if ((dt.Rows.Count % grdUsersList.PageSize) > 0)
                      intPageCount += 1;
                  if (intPageCount < (grdUsersList.CurrentPageIndex + 1))
                      grdUsersList.CurrentPageIndex = 0;

                  
                  grdUsersList.DataSource =  dt.DefaultView;
                  grdUsersList.DataBind();




                  ModuleController objModules = new ModuleController();
                   Hashtable hstConfig = objModules.GetTabModuleSettings(ModuleConfiguration.TabModuleID);        
                   //Возможности
                   string bolAddUsers = (string)hstConfig["allowaddusers"];
                   string bolEditUsers = (string)hstConfig["alloweditusers"];
                   string bolDeleteUsers = (string)hstConfig["allowdeleteusers"];

                  

                  // Missing settings default to adding and editing allowed and deleting hidden;
                  // any setting text other than true or false makes Convert.ToBoolean throw into
                  // the fallback.
                  if (bolAddUsers == null) bolAddUsers = "true";
                  if (bolEditUsers == null) bolEditUsers = "true";
                  if (bolDeleteUsers == null) bolDeleteUsers = "false";

                   btnAddUser.Visible = Convert.ToBoolean(bolAddUsers);

                  
                  // Columns 7 and 8 are grid columns at fixed positions, shown according to the
                  // edit and delete settings.
                  grdUsersList.Columns[7].Visible = Convert.ToBoolean(bolEditUsers);
                  grdUsersList.Columns[8].Visible = Convert.ToBoolean(bolDeleteUsers);
                  
            }
            catch ( Exception exc )
            {
              try
              {
                DataTable objDataTable = new DataTable();
                objDataTable.Columns.Add("userid");
                objDataTable.Columns.Add("fullname");
                objDataTable.Columns.Add("username");
                objDataTable.Columns.Add("panelno");
                objDataTable.Columns.Add("ostwest");
                objDataTable.Columns.Add("imsregion");
                objDataTable.Columns.Add("ugk");
                objDataTable.Columns.Add("rolesid");
                objDataTable.Columns.Add("rolesname");
                objDataTable.Columns.Add("activated");
  
                grdUsersList.DataSource =  objDataTable;
                grdUsersList.DataBind();
              }
              catch{}
                lblError.Text += "DrawUsers()|" + exc.Message;
            }
    }

    /// <summary>
    /// Builds and runs the user query for the current portal, adds letter, search, role and
    /// administrator filters, then fills in extra per-user columns and applies the saved sort.
    /// Returns null if any step throws, and DrawUsers handles that.
    /// </summary>
    public DataTable GetUsersTable ()
    {
        try
            {
                  String strQuery;
            
                strQuery  = " SELECT ";
                strQuery += " userid, ";
                // Example: last name "Smith  " and first name "Anna" give fullname "Smith, Anna".
                strQuery += " RTRIM(lastname)+', '+RTRIM(firstname) fullname, ";
                strQuery += " username, ";
                strQuery += " firstname, ";
                strQuery += " lastname ";
                strQuery += " FROM " + tblUsers + " u ";

          //User portal
            strQuery += " WHERE (u.userid in " ;
            strQuery += " (SELECT up.userid " ;
            strQuery += " FROM " + tblUserPortals;
            strQuery += " up ";
            strQuery += " WHERE up.portalid=" + intCurrentPortalID;
            strQuery += "))  and (1=1) ";

            if (lstLetters.SelectedIndex != -1 && lstLetters.SelectedItem != null) //Букву выбрали
            {
                LinkButton lnkSelectedLetter = (LinkButton)lstLetters.SelectedItem.FindControl("btnSelectedLetter");
                // Prefix match on the chosen column; for letter "A" this adds LIKE 'A%'. Single
                // quotes are doubled so the letter stays inside the literal.
                strQuery += " and (u." + ddlSearchField.SelectedValue + " LIKE '" + lnkSelectedLetter.Text.Replace("'", "''") +"%')";
            }    

            if (tbSearch.Text != "") //Строку задали
            {
                // Substring match; searching "ann" adds LIKE '%ann%' on the same column used for
                // the letters.
                strQuery += " and (u." + ddlSearchField.SelectedValue + " LIKE '%" + tbSearch.Text.Replace("'", "''") +"%')";
            }

                  ModuleController objModules = new ModuleController();
                   Hashtable hstConfig = objModules.GetTabModuleSettings(ModuleConfiguration.TabModuleID);        
                   //Показывать всех пользователей
                   string bolShowAllUsers = (string) hstConfig["allusersenabled"];
                   if (bolShowAllUsers == null) bolShowAllUsers = "true";
  
                   //или только из заданных ролей
                   string strRolesEnabled = (string) hstConfig["usersenabled"];
                   if (strRolesEnabled == null) strRolesEnabled = "-1";
                    if (!Convert.ToBoolean(bolShowAllUsers))
                    {
                        // The roles setting is followed directly by "-1", so a stored value such
                        // as "3,5," becomes "roleid in (3,5,-1)". Applied only when the all-users
                        // setting is false.
                        strQuery += " and (userid in (SELECT userid FROM " + tblUserRoles + " WHERE (roleid in (" + strRolesEnabled + "-1))))";
                    }

                   //включая администраторов?
                   string bolHideAdmins = (string) hstConfig["disableadministrators"];
                   if (bolHideAdmins == null) bolHideAdmins = "true";
                    if (Convert.ToBoolean(bolHideAdmins))
                    {
                        // Unless the setting is false, members of the portal's administrator role
                        // are removed from the list; this is the default.
                        strQuery += " and (userid not in (SELECT userid FROM " + tblUserRoles + " WHERE (roleid=" + PortalController.GetCurrentPortalSettings().AdministratorRoleId + ")))";
                    }
                  DataTable dt = ExecSQL(strQuery);

                  // These columns do not come from SQL; the loop below fills them for each row.
                  dt.Columns.Add("panelno");
                  dt.Columns.Add("rolesid");
                  dt.Columns.Add("rolesname");
                  dt.Columns.Add("activated");
    
              strQuery  = "SELECT";
              strQuery += "	ur.userid userid,";
              strQuery += "  ur.roleid roleid,";
              strQuery += "  (SELECT r.rolename FROM " + tblRoles + " r WHERE r.roleid=ur.roleid) rolename ";
              strQuery += " FROM " + tblUserRoles + " ur";
              // The query ends at "userid=" on purpose: each row's id is appended inside the loop
              // to fetch that user's roles.
              strQuery += " WHERE userid=";

                  // Runs one user lookup and one roles query per listed user. If any lookup or
                  // query fails, the whole method returns null.
                  foreach (DataRow row in dt.Rows)
                  {
                      UserController objUserController = new UserController(); 
                      UserInfo objUser = objUserController.GetUser(PortalId, Convert.ToInt32(row["userid"].ToString()));
                      row["activated"] = objUser.Membership.Approved;
                      
                      string strRolesID = "";
                      string strRolesName = "";

                      DataTable dtRoles = ExecSQL(strQuery + row["userid"].ToString());

                      foreach (DataRow rowRole in dtRoles.Rows)
                      {

                      strRolesID += rowRole["roleid"] + "~";
                      strRolesName += rowRole["rolename"] + "~";
                      }

                        // Role ids and names are joined with "~" and then turned into commas, so
                        // roles 3 and 5 give "3,5," with a trailing comma.
                        row["rolesid"] =strRolesID.Replace("~",",");
              
                        row["rolesname"] =  strRolesName.Replace("~",",");
                        // The panelno grid column is taken from the profile's Street field.
                        row["panelno"] =  objUser.Profile.Street;


                  }

                // DataView sort syntax, for example "username" or "username DESC"; the grid binds
                // to DefaultView, so the order takes effect there.
                dt.DefaultView.Sort = invSortField.Text;


               return dt;
            }
            catch ( Exception exc )
            {
                lblError.Text += "GetUsersTable()|" + exc.Message;
                return null;
            }
    
    }

    /// <summary>
    /// Stores the clicked column's sort expression in the hidden box and rebinds; GetUsersTable
    /// applies it.
    /// </summary>
    private void grdUsersList_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
    {
        invSortField.Text = e.SortExpression;
        DrawUsers();
    }

    /// <summary>
    /// Runs for every grid item. Header and pager items lack these controls, so the null checks
    /// skip them.
    /// </summary>
    private void grdUsersList_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
        //Добавляем обработчик диалогового окна
        LinkButton btnDelete = (LinkButton)e.Item.FindControl("btnDelete");
        if (btnDelete != null)
        {
            // A client-side confirm that returns false cancels the delete postback.
            btnDelete.Attributes.Add("OnClick", "return confirm('Are You Sure?')");
        }
        CheckBox cbActivated = (CheckBox)e.Item.FindControl("cbActivated");
        if (cbActivated != null)
        {
            // Cell 9 holds the row's activated value as text, "True" or "False", which is parsed
            // back to drive the checkbox.
            cbActivated.Checked = Convert.ToBoolean(e.Item.Cells[9].Text);
        }
    }

    /// <summary>
    /// Stores the new page index and rebinds; DrawUsers clamps it if the filtered list is shorter.
    /// </summary>
    private void grdUsersList_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
    {
         grdUsersList.CurrentPageIndex = e.NewPageIndex;
         DrawUsers();
    }

    /// <summary>
    /// The dropdown value must be a whole number, and it becomes the grid's page size before
    /// rebinding.
    /// </summary>
    private void ddlPageSize_SelectedIndexChanged(object sender, System.EventArgs e)
    {
          grdUsersList.PageSize = Convert.ToInt32(ddlPageSize.SelectedValue);
          DrawUsers();
    }

		/// <summary>
		/// Dispatches on the ID of the control that raised the command. Cell 0 of the row holds the
		/// user id for both edit and delete; other commands do nothing here.
		/// </summary>
		private void grdUsersList_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{

		    
            switch (((System.Web.UI.Control)e.CommandSource).ID)
			{
				case "btnEdit" :
					  invEditPageNumber.Text = "0"; 
                      invUserID.Text = e.Item.Cells[0].Text;
                      DrawEditPages();
					  break;
				case "btnDelete" :
                      DeleteUser(e.Item.Cells[0].Text);
                      DrawUsers();
					break;

				default:
					break;
			}
	}

    #endregion

    #region Controls Actions

    /// <summary>
    /// Deletes the user from the current portal using the id text taken from the grid.
    /// </summary>
    private void DeleteUser(string strUserID)
    {
        UserController objUsers = new UserController();
        objUsers.DeleteUser(PortalController.GetCurrentPortalSettings().PortalId, Convert.ToInt32(strUserID));

    }

  		/// <summary>
  		/// Opens the edit form for a new user: user id "0" tells EditUser to clear the form and
  		/// SaveUser to create the user.
  		/// </summary>
  		private void btnAddUser_Click(object sender, System.EventArgs e)
    {
      invEditPageNumber.Text = "0"; 
      invUserID.Text = "0";
      DrawEditPages();
    }

		/// <summary>
		/// Assigns a generated password to the user in invUserID, saves it, and redraws the form,
		/// which shows the new password in tbPassword.
		/// </summary>
		private void resetPassword_Click(object sender, System.EventArgs e)
    {
            UserController objUsers = new UserController();
            UserInfo objUser = objUsers.GetUser(PortalId, Convert.ToInt32(invUserID.Text));
            objUser.Membership.Password = UserController.GeneratePassword();
            objUsers.UpdateUser(objUser);
            DrawEditPages();
    }

  	private void btnSearch_Click(object sender, System.EventArgs e)
	{
		DrawUsers();
	}

   	/// <summary>
   	/// Changing the search column changes both the available letters and the filter column, so both
   	/// are rebound.
   	/// </summary>
   	private void ddlSearchField_SelectedIndexChanged(object sender, System.EventArgs e)
	{
      DrawLetters();
      DrawUsers();
	}

  /// <summary>
  /// Clears the search text, letter selection and sort, then rebinds everything to show all portal
  /// users.
  /// </summary>
  private void btnDisplayAll_Click(object sender, System.EventArgs e)
	{
		tbSearch.Text = "";
		lstLetters.SelectedIndex = -1; 
      invSortField.Text = "";
      DrawLetters();
      DrawUsers();
	}



    #endregion
    #region User Editing

        /// <summary>
        /// Fills the user form. Roles are bound first so DrawUserInfo can check the user's roles. A
        /// new user gets an empty form with a preset login text, and an existing user's login is
        /// locked because SaveUser finds the user by login name to update roles.
        /// </summary>
        private void EditUser()
        {
            try
            {
            int intUserID = Convert.ToInt32( invUserID.Text);
            BindRolesList();
            btnCancel.Text = "Zurück zur Benutzerliste";

		    if (intUserID == 0) //Новый пользователь
		    {
                    tbEmail.Text = "";
                    tbLogin.Text = "IMS";
                    tbPassword.Text = "";
                    tbrpm.Text = "";
                    tbPanelno.Text = "";


                    cblRoles.Visible = true; 
                    resetPassword.Visible = false;

                    lblPassword.Visible = true;

                    cbActivated.Checked = false;

                    tbLogin.Enabled = true;
                    
                    btnSaveChanges.Text = "Benutzer erstellen";
                }
            else
                {
                    resetPassword.Text = "Passwort zurücksetzen"; 
                    resetPassword.Visible = true;

                    DrawUserInfo(intUserID);

                    tbLogin.Enabled = false;
                    
                    btnSaveChanges.Text = "Benutzer speichern";
            }
            }
            catch ( Exception exc )
            {
                lblError.Text += "EditUser|" + exc.Message;
            }
        }

        /// <summary>
        /// Loads an existing user into the form and checks the role boxes whose text matches the
        /// user's role names. If no user is found, it returns to the list with an error.
        /// </summary>
        private void DrawUserInfo(int intUserID)
        {
        try
            {
   
                UserController objUserController = new UserController();
          UserInfo objUser = objUserController.GetUser(PortalId, intUserID);
          if ( objUser == null)
            {
              lblError.Text = "User search error";
              DrawUsers();
              DrawLetters();
              return;
            }  

          
          tbEmail.Text = objUser.Membership.Email;
          tbLogin.Text = objUser.Username;
          tbPassword.Visible = true; tbPassword.Text = objUser.Membership.Password;
          cbActivated.Checked = objUser.Membership.Approved;

        
                DotNetNuke.Security.Roles.RoleController objRole = new DotNetNuke.Security.Roles.RoleController();
                // Matching is by role name against the items' text, not by id; items were just
                // rebound, so only matches end up checked.
                foreach (string s in objRole.GetPortalRolesByUser(intUserID, this.PortalId))
                {
                    foreach (ListItem item in this.cblRoles.Items)
                    {
                        if (item.Text == s)
                        {
                            item.Selected = true;
                        }
                    }

                }
              }
              catch ( Exception exc )
              {
                lblError.Text += "DrawUserInfo|" + exc.Message;
              }

        }

		/// <summary>
		/// Switches to the edit view and shows the page named in invEditPageNumber; only "0", the
		/// user form, is drawn, and any other value leaves the edit area empty.
		/// </summary>
		private void DrawEditPages()
		{
            try
            {
                      pnlEditUser.Visible = false;
                      pnlUsersList.Visible = false;
                      pnlEditPages.Visible = true;
                      btnSettings.CssClass = "Normal"; 
                      // Client confirm before the settings link reloads the form and drops unsaved
                      // input.
                      btnSettings.Attributes.Add("OnClick", "return confirm('Continue? All unsaved changes will lost.')");

					switch (invEditPageNumber.Text)
					{
                        case "0":
                            btnSettings.CssClass = "Head"; 
						    pnlEditUser.Visible = true;
                            EditUser();
						    break;

					}
                    }
                    catch ( Exception exc )
                    {
                     lblError.Text += "DrawEditPages|" + exc.Message;
                    }
		}

        /// <summary>
        /// Leaves the edit view without saving by rebinding the list.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DrawUsers();
        }

        
		/// <summary>
		/// Saves the edit page named in invEditPageNumber; only "0" does anything.
		/// </summary>
		private void btnSaveChanges_Click(object sender, System.EventArgs e)
        {
            switch (invEditPageNumber.Text)
			{ 
				case "0" :
					SaveUser();
					break;

            }
        }
        private void ShowAddUserError (int intError)
        { 
        
        }

		/// <summary>
		/// Builds a fresh UserInfo from the form fields, creates or updates the user depending on
		/// invUserID, then brings each role in the list in line with its checkbox and returns to
		/// the list. Nothing runs unless the page validators pass.
		/// </summary>
		private void SaveUser()
        {
            if ( !Page.IsValid ) return;
            try
            {

               UserController objUsers = new UserController();

               UserInfo objUser = new UserInfo();

               objUser.Username		= tbLogin.Text;

                 tbrpm.Text = "";
                 tbPanelno.Text = "";

               //Все кроме пароля
               objUser.Membership.Email = tbEmail.Text;
               objUser.Membership.Approved = cbActivated.Checked;

               
               // A blank password field is replaced by a generated password.
               objUser.Membership.Password = tbPassword.Text != "" ? tbPassword.Text : UserController.GeneratePassword();
               objUser.Membership.Username = tbLogin.Text;
               objUser.PortalID = intCurrentPortalID;


			   if (invUserID.Text == "0") 
               {
                   // CreateUser takes the user by ref; any status other than Success shows the
                   // status and stops before roles are touched.
                   MembershipCreateStatus objStatus = UserController.CreateUser(ref objUser);
                   if (objStatus != MembershipCreateStatus.Success)
                   {
                       lblError.Text = "Add user error:" + objStatus.ToString();
                       return;
                   }

// The login is trimmed so the role loop's lookup by username uses the trimmed name.
tbLogin.Text=tbLogin.Text.Trim();
            }
                 else
                   {
                    // Update path: the id from the hidden box marks which stored user the new
                    // UserInfo replaces.
                    objUser.UserID = Convert.ToInt32(invUserID.Text);
                    objUsers.UpdateUser(objUser); 
                   }


                lblError.Text = "";


                   DotNetNuke.Security.Roles.RoleController objRole = new DotNetNuke.Security.Roles.RoleController();
                   foreach (ListItem li in this.cblRoles.Items)
                       {
                           try
                           {
                             // The user is looked up again by login name so the id is known for a
                             // just-created user too.
                             UserInfo objUserInfo = new UserController().GetUserByUsername(PortalId , tbLogin.Text);
                             if (li.Selected == true)
                             {
                              // A checked role is added only if the user lacks it, with the
                              // library's null date as the expiry; an unchecked role is removed
                              // only if the user has it.
                              if (objRole.GetUserRole(PortalId, objUserInfo.UserID, int.Parse(li.Value)) == null)
                                  objRole.AddUserRole(PortalId, objUserInfo.UserID, int.Parse(li.Value), Null.NullDate);
                             }
                             else if (li.Selected == false)
                             {
                                 if (objRole.GetUserRole(PortalId, objUserInfo.UserID, int.Parse(li.Value)) != null)
                                     objRole.DeleteUserRole(PortalId, objUserInfo.UserID, int.Parse(li.Value));
                             }
                           }
                           catch (Exception) { }

                       }


              DrawUsers();
              }
              catch ( Exception exc )
              {
              lblError.Text += "btnSaveChanges_Click|" + exc.Message;
              }
        }

     private void EditRoles()
    {
         ModuleController objModules = new ModuleController();
         Hashtable hstConfig = objModules.GetTabModuleSettings(ModuleConfiguration.TabModuleID);        
         string strQuery;
                strQuery  = " SELECT";
                strQuery += "	r.roleid roleid,";
                strQuery += "	r.rolename rolename,";
                strQuery += "	(SELECT count(*) FROM " + tblUserRoles + " ur WHERE (r.roleid=ur.roleid) and (userid=" +  invUserID.Text + ")) ischecked ";
                strQuery += " FROM " + tblRoles +  " r ";
                strQuery += " WHERE (portalid=" + intCurrentPortalID+ ") ";
              //0 Доступные роли для отображения

                string bolUseAllRoles = (string)hstConfig["allrolesenabled"];
                string strRoles = (string)hstConfig["rolesenabled"];

                if (bolUseAllRoles == null) bolUseAllRoles = "false";
                if (strRoles == null) strRoles = "-1";

                if (!Convert.ToBoolean(bolUseAllRoles))
                {
                    strQuery += " and (roleid in (" + strRoles + "-1))";
                }

}

    /// <summary>
    /// Reloads user form "0" for the current invUserID, which discards edits; the confirm attached
    /// in DrawEditPages guards this.
    /// </summary>
    private void btnSettings_Click(object sender, System.EventArgs e)
    {
      invEditPageNumber.Text = "0";
	  DrawEditPages(); 
    }  

		#endregion


	}
}
