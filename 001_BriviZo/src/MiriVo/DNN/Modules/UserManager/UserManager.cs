/*
 * Lists the users of the current portal in a paged, sortable grid, filtered by first letter and
 * search text, and edits one user's profile, membership and role assignments. Page_Load works out
 * the table names from the data provider's object qualifier, then binds the letter list and the
 * user grid on the first request. Later postbacks go through the event handlers wired in
 * InitializeComponent, and most of them end by redrawing the list or the edit pages. Listing and
 * role queries are built as SQL strings and run through ExecSQL, which copies the reader into a
 * DataTable. Saves go through UserController and RoleController. The text boxes invUserID (0 means
 * a new user), invEditPageNumber ("0" for settings, "1" for roles) and invSortField carry state
 * between postbacks. Tab-module settings decide which users, roles and buttons are shown.
 */
namespace MiriVo.DNN.Modules.UserManager

{
using System;
using System.Data;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using System.Web;
using System.Web.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.ScalableHosting.Security;
using DotNetNuke.Common.Lists;
using DotNetNuke.Framework.Providers;


/// <summary>
///		Summary description for UserManager.
/// </summary>
public abstract class UserManager : DotNetNuke.Entities.Modules.PortalModuleBase, DotNetNuke.Entities.Modules.IPortable, DotNetNuke.Entities.Modules.ISearchable
{
    #region Overrides

        /// <summary>
        /// Read when the control instance is created, from the portal settings of the current
        /// request. The listing, role and save code uses it to tie users and roles to this portal.
        /// </summary>
        private int intCurrentPortalID = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings().PortalId;

        /// <summary>
        /// Unqualified defaults. RefreshTablesNames overwrites all four on each load, before any
        /// query is built.
        /// </summary>
        private string tblRoles = "roles";
        private string tblUserRoles = "userroles";
        private string tblUsers = "users";
        private string tblUserPortals = "userportals";
    
	#endregion

    #region Initialization

    protected System.Web.UI.WebControls.Panel pnlUsersList;
    protected System.Web.UI.WebControls.DataGrid grdUsersList;

    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.DataList lstLetters;
    protected System.Web.UI.WebControls.Label lblSearch;
    protected System.Web.UI.WebControls.TextBox tbSearch;
    protected System.Web.UI.WebControls.Label lblSearchType;
    protected System.Web.UI.WebControls.DropDownList ddlSearchField;
    protected System.Web.UI.WebControls.LinkButton btnSearch;
    protected System.Web.UI.WebControls.TextBox invSortField;
    protected System.Web.UI.WebControls.Label lblLetters;
    protected System.Web.UI.WebControls.LinkButton btnDisplayAll;
    protected System.Web.UI.WebControls.LinkButton btnAddUser;
    protected System.Web.UI.WebControls.Label lblUsersPerPage;
    protected System.Web.UI.WebControls.DropDownList ddlPageSize;
    protected System.Web.UI.WebControls.Label lblFirstName;
    protected System.Web.UI.WebControls.Label lblLastName;
    protected System.Web.UI.WebControls.Label lblEmail;
    protected System.Web.UI.WebControls.Label lblLogin;
    protected System.Web.UI.WebControls.Label lblConfirmation;
    protected System.Web.UI.WebControls.Label lblPassword;
    protected System.Web.UI.WebControls.Label lblTelephone;
    protected System.Web.UI.WebControls.Label lblStreet;
    protected System.Web.UI.WebControls.Label lblUnit;
    protected System.Web.UI.WebControls.Label lblCountry;
    protected System.Web.UI.WebControls.Label lblRegion;
    protected System.Web.UI.WebControls.Label lblPostalCode;
    protected System.Web.UI.WebControls.Label lblTimeZone;

    protected System.Web.UI.WebControls.TextBox tbFirstName;
    protected System.Web.UI.WebControls.TextBox tbLastName;
    protected System.Web.UI.WebControls.TextBox tbEmail;
    protected System.Web.UI.WebControls.TextBox tbLogin;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.TextBox tbConfirmation;
    protected System.Web.UI.WebControls.TextBox tbTelephone;
    protected System.Web.UI.WebControls.TextBox tbStreet;
    protected System.Web.UI.WebControls.TextBox tbUnit;
    protected System.Web.UI.WebControls.TextBox tbRegion;
    protected System.Web.UI.WebControls.TextBox tbPostalCode;
    protected System.Web.UI.WebControls.RequiredFieldValidator vldFirstName;
    protected System.Web.UI.WebControls.RequiredFieldValidator vldLastName;
    protected System.Web.UI.WebControls.RegularExpressionValidator vldEmail;
    protected System.Web.UI.WebControls.RequiredFieldValidator vldLogin;
    protected System.Web.UI.WebControls.CompareValidator vldConfirmation;
    protected System.Web.UI.WebControls.DropDownList ddlCountries;
    protected System.Web.UI.WebControls.Panel pnlEditUserPages;
    protected System.Web.UI.WebControls.Panel pnlEditPages;
    protected System.Web.UI.WebControls.Panel pnlEditUser;
    protected System.Web.UI.WebControls.LinkButton btnSettings;
    protected System.Web.UI.WebControls.LinkButton btnRoles;
    protected System.Web.UI.WebControls.TextBox invUserID;
    protected System.Web.UI.WebControls.TextBox invEditPageNumber;
    protected System.Web.UI.WebControls.DropDownList ddlTimeZones;
    protected System.Web.UI.WebControls.DropDownList ddlRegions;

    protected System.Web.UI.WebControls.Panel pnlEditParamsPage;

    protected System.Web.UI.WebControls.Panel pnlEditRolesPage;
    protected System.Web.UI.WebControls.Panel pnlEditRoles;
    protected System.Web.UI.WebControls.LinkButton btnCancel;
    protected System.Web.UI.WebControls.LinkButton btnSaveChanges;
    protected System.Web.UI.WebControls.DataGrid grdRoles;
    protected System.Web.UI.WebControls.CheckBox cbActivated;
    protected System.Web.UI.WebControls.Label lblCell;
    protected System.Web.UI.WebControls.TextBox tbCell;
    protected System.Web.UI.WebControls.Label lblFax;
    protected System.Web.UI.WebControls.TextBox tbFax;

    /// <summary>
    /// InitializeComponent has to run before base.OnInit. That way Page_Load is attached before the
    /// Load event fires.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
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
      this.lstLetters.ItemCommand += new DataListCommandEventHandler(this.lstLetters_ItemCommand);
      this.lstLetters.ItemDataBound += new DataListItemEventHandler(this.lstLetters_ItemDataBound);
      this.ddlPageSize.SelectedIndexChanged += new System.EventHandler(this.ddlPageSize_SelectedIndexChanged);
      this.grdUsersList.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grdUsersList_ItemCommand);
      this.grdUsersList.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grdUsersList_PageIndexChanged);
      this.grdUsersList.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grdUsersList_SortCommand);
      this.grdUsersList.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grdUsersList_ItemDataBound);
      this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
      this.btnRoles.Click += new System.EventHandler(this.btnRoles_Click);
      this.btnSaveChanges.Click += new System.EventHandler(this.btnSaveChanges_Click);
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      this.ddlCountries.SelectedIndexChanged += new System.EventHandler(this.ddlCountries_SelectedIndexChanged);
      this.grdRoles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grdRoles_ItemDataBound);
      this.Load += new System.EventHandler(this.Page_Load);

	}
	#endregion

    #region Base methods
    /// <summary>
    /// Prefixes the four table names with the default data provider's objectQualifier attribute.
    /// For example, "dnn" becomes "dnn_" and gives "dnn_users". A qualifier that already ends in
    /// "_" would become "dnn__", which the Replace folds back to "dnn_". A blank qualifier leaves
    /// the names unprefixed.
    /// </summary>
    private void RefreshTablesNames()
    {
        ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
        Provider objProvider = ((Provider)(providerConfiguration.Providers[providerConfiguration.DefaultProvider]));

        string objectQualifier = objProvider.Attributes["objectQualifier"];

        if (objectQualifier.Trim() != "") {
            objectQualifier += "_";
            objectQualifier = objectQualifier.Replace("__", "_");
        }

        tblRoles = objectQualifier + "roles";
        tblUserRoles = objectQualifier + "userroles";
        tblUsers = objectQualifier + "users";
        tblUserPortals = objectQualifier + "userportals";
    }
    /// <summary>
    /// Runs on every request, postbacks included, because each request builds a new instance with
    /// the default table names. Initial binding happens only on the first request. On later
    /// requests the controls keep their posted state and the event handlers redraw.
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
        catch (Exception ex)
        {
            Exceptions.ProcessModuleLoadException(this, ex);
        }
    }
    #endregion

    #region EXEC SQL
    /// <summary>
    /// Copies the reader into a new DataTable and returns it. It returns null either when the
    /// reader cannot be used or when any step throws; in the second case the exception message is
    /// written to lblError.
    /// </summary>
    private DataTable ExecSQL(string strQuery)
    {
        try
        {
            IDataReader objReader = DotNetNuke.Data.DataProvider.Instance().ExecuteSQL(strQuery);

            // Probing IsClosed detects a null reader: the NullReferenceException is caught and the
            // method returns null without reading anything.
            try
            {
                bool isClosed = objReader.IsClosed;

            }
            catch
            {
                return null;
            }

            // Columns added by name alone are string typed, so every value lands as text. Later
            // code therefore compares cell text, for example "0" for ischecked.
            DataTable objDataTable = new DataTable();
            ArrayList fields=new ArrayList();
            int i;

            // Column order follows the reader's ordinals. Two result columns with the same name
            // make Columns.Add throw, which the outer catch turns into a null result.
            for( i=0;i<=(objReader.FieldCount-1);i++)
            {
                string fieldName= objReader.GetName(i);
                fields.Add(fieldName);
                objDataTable.Columns.Add(fieldName);
            }

            while(objReader.Read())
            {
                DataRow objDataRow = objDataTable.NewRow();
                int j=0;

                // j advances in step with the fields list, so each value is read from the same
                // ordinal its column was created from.
                foreach(string fieldName in fields)
                {
                    objDataRow[fieldName] = objReader.GetValue(j);
                    j=j+1;
                }
                
                objDataTable.Rows.Add(objDataRow);
            }

            // The reader is closed only on this success path.
            objReader.Close();

            return objDataTable;
        }
        catch( Exception ex)
        {
            lblError.Text = ex.Message;
        }

        return null;
    }
    #endregion

    #region Letters

    /// <summary>
    /// Rebinds the letter list from the current search field. A failure replaces lblError's text
    /// instead of adding to it.
    /// </summary>
    public void DrawLetters()
    {
        try
        {
            lstLetters.DataSource=GetLettersTable();
            lstLetters.DataBind();
        }
        catch( Exception ex)
        {
            lblError.Text = "DrawLetters()|" + ex.Message;
        }

    }

    /// <summary>
    /// Selects the distinct first characters of the chosen search column for users who belong to
    /// this portal. For example, last names Adams, Baker and Brown give the rows A and B, in that
    /// order.
    /// </summary>
    private DataTable GetLettersTable()
    {
        // The dropdown value is placed straight into the SQL as the column name. The same value is
        // used as the column in the user filters.
        string fieldname = this.ddlSearchField.SelectedValue;
        string letters_query=
            " SELECT DISTINCT LEFT(" + fieldname  + ",1) letter " +
            " FROM " + tblUsers + " u " +
            " WHERE (u.userid in " +
            " (SELECT up.userid " +
            " FROM " + tblUserPortals + " up " +
            " WHERE up.portalid=" + intCurrentPortalID  + ")) " +
            " and (1=1) " +
            "";

        letters_query = letters_query + " ORDER BY letter ";

        return ExecSQL(letters_query);
    }
    
    /// <summary>
    /// The selected item's template has btnSelectedLetter, and other items have btnLetter. Each
    /// button is given the letter from the first column of its bound row.
    /// </summary>
    private void lstLetters_ItemDataBound(object sender, DataListItemEventArgs e)
    {
        switch(e.Item.ItemType)
        {
            case ListItemType.SelectedItem:
            {
                LinkButton btnSelectedLetter = (LinkButton)e.Item.FindControl("btnSelectedLetter");

                if(btnSelectedLetter != null)
                       btnSelectedLetter.Text = ((DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString(); 
        
                break;                
            }

            default:
            {
                LinkButton btnLetter = (LinkButton) e.Item.FindControl("btnLetter");

                if(btnLetter != null)
                       btnLetter.Text = ((DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString(); 
        
                break;
            }
        }
    }

    /// <summary>
    /// Rebinding the letters after setting SelectedIndex makes the selected template render for
    /// that item. DrawUsers must come afterwards, because GetUsersTable reads the letter from that
    /// item's btnSelectedLetter.
    /// </summary>
    private void lstLetters_ItemCommand(object source, DataListCommandEventArgs e)
    {
        lstLetters.SelectedIndex = e.Item.ItemIndex;
        DrawLetters();
        DrawUsers();
    }

    #endregion

    #region Users List

    /// <summary>
    /// Shows the list panel and hides the edit panels. It then binds the grid and applies the add,
    /// edit and delete visibility settings.
    /// </summary>
    public void DrawUsers()
    {
        try
        {
            pnlEditUser.Visible = false;
            pnlEditRoles.Visible = false;
            pnlEditPages.Visible = false;
            pnlUsersList.Visible = true;

            // If GetUsersTable returns null, reading dt.Rows throws. The catch below then binds an
            // empty table.
            DataTable dt = GetUsersTable();

            // Page count is rounded up. For example, 25 rows at 10 per page give 2 with a
            // remainder of 5, so 3 pages. If the current index points past the last page after
            // filtering, it is reset to 0, because a DataGrid rejects an out-of-range page index
            // when it binds.
            int i = dt.Rows.Count / grdUsersList.PageSize;

            if (dt.Rows.Count % grdUsersList.PageSize > 0)
                i++;

            if (i < (grdUsersList.CurrentPageIndex + 1))
                grdUsersList.CurrentPageIndex = 0;


            grdUsersList.DataSource = dt.DefaultView;
            grdUsersList.DataBind();

            ModuleController objModules = new ModuleController();
            System.Collections.Hashtable objSettings = objModules.GetTabModuleSettings(this.ModuleConfiguration.TabModuleID);

            // Missing settings default to add and edit allowed and delete hidden.
            // Convert.ToBoolean throws on any text other than true or false, which sends control
            // to the catch branch.
            string allowaddusers = (string) objSettings["allowaddusers"];
            string alloweditusers = (string) objSettings["alloweditusers"];
            string allowdeleteusers = (string) objSettings["allowdeleteusers"];

            if(allowaddusers == null)
                allowaddusers = "true";
            if(alloweditusers == null)
                alloweditusers = "true";
            if(allowdeleteusers == null)
                allowdeleteusers = "false";

            btnAddUser.Visible = Convert.ToBoolean(allowaddusers);
            // Columns 6 and 7 of the grid are shown or hidden by the edit and delete settings.
            grdUsersList.Columns[6].Visible = Convert.ToBoolean(alloweditusers);
            grdUsersList.Columns[7].Visible = Convert.ToBoolean(allowdeleteusers);
        }

        catch(Exception ex)
        {
            // Binds an empty table with the grid's expected column names so the page can still
            // render. Errors here are ignored, and the original message is added to lblError.
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("userid");
                dt.Columns.Add("fullname");
                dt.Columns.Add("username");
                dt.Columns.Add("rolesid");
                dt.Columns.Add("rolesname");
                dt.Columns.Add("activated");
                grdUsersList.DataSource = dt;
                grdUsersList.DataBind();
            }
            catch
            {
            }
            lblError.Text = lblError.Text + "DrawUsers()|" + ex.Message;
        }
    }

    /// <summary>
    /// Builds and runs the user query, adds the activation and role columns row by row, and applies
    /// the current sort. On any failure it returns null, with the message added to lblError.
    /// </summary>
    public  DataTable GetUsersTable()
    {
        string strQuery;

        try
        {
            // fullname is built as "Last, First" after trimming trailing spaces, for example
            // "Baker, Ann".
            strQuery=
            " SELECT userid, " +
            " RTRIM(lastname)+', '+RTRIM(firstname) fullname, " +
            " username, " +
            " firstname, " +
            " lastname " +
            " FROM " + tblUsers + " u " +
            " WHERE (u.userid in " +
            " (SELECT up.userid " +
            " FROM " + tblUserPortals + " up " +
            " WHERE up.portalid=" + intCurrentPortalID + ")) " +
            " and (1=1) " +
            "";

            // The letter filter is a prefix match on the chosen column, for example LIKE 'B%'.
            // Single quotes in the letter are doubled.
            if(lstLetters.SelectedIndex != -1 && lstLetters.SelectedItem != null)
            {
                LinkButton btnSelectedLetter = (LinkButton) lstLetters.SelectedItem.FindControl("btnSelectedLetter");
                
                strQuery = strQuery + " and (u." + ddlSearchField.SelectedValue + " LIKE '" + btnSelectedLetter.Text.Replace("'", "''") + "%')";
            }

            // The search text is a substring match on the same column. It is combined with the
            // letter filter using AND, so both must hold.
            if(tbSearch.Text != "")
            {
                strQuery = strQuery + " and (u." + ddlSearchField.SelectedValue + " LIKE '%" + tbSearch.Text.Replace("'", "''") + "%')";
            }

            //Include or exclude all users
            ModuleController objModules = new ModuleController();
            System.Collections.Hashtable objSettings = objModules.GetTabModuleSettings(this.ModuleConfiguration.TabModuleID);

            // Missing settings default to listing all users and to an allowed-roles value of "-1".
            string allusersenabled = (string) objSettings["allusersenabled"];
            string usersenabled = (string) objSettings["usersenabled"];

            if(allusersenabled == null)
                allusersenabled = "true";
            if(usersenabled == null)
                usersenabled = "-1";

            // When listing all users is turned off, only users holding one of the allowed roles
            // are kept. The stored list is followed directly by "-1". For example, "3,5," gives
            // "roleid in (3,5,-1)".
            if(Convert.ToBoolean(allusersenabled) == false)
                strQuery = strQuery + " and (userid in (SELECT userid FROM " + tblUserRoles + " WHERE (roleid in (" + usersenabled + "-1))))";

            // Defaults to true, so members of the portal's administrator role are left out unless
            // the setting says false.
            string disableadministrators = (string) objSettings["disableadministrators"]; //disableadministrators
            if(disableadministrators == null)
                disableadministrators = "true";


            if(Convert.ToBoolean(disableadministrators) == true)
                strQuery = strQuery + " and (userid not in (SELECT userid FROM " + tblUserRoles + " WHERE (roleid=" + PortalController.GetCurrentPortalSettings().AdministratorRoleId + ")))";

            // A null result makes Columns.Add throw, so a failed query yields null from this
            // method.
            DataTable dt = ExecSQL(strQuery);
            // These three columns do not come from SQL. The loop below fills them in for each
            // user.
            dt.Columns.Add("rolesid");
            dt.Columns.Add("rolesname");
            dt.Columns.Add("activated");

            //form rolesid rolesname


            string roles_query="SELECT" +
            "	ur.userid userid," +
            "  ur.roleid roleid," +
            "  (SELECT r.rolename FROM " + tblRoles + " r WHERE r.roleid=ur.roleid) rolename" +
            "  FROM " + tblUserRoles + " ur" +
            "  WHERE userid=";

            // Each listed user costs a UserController lookup and one more SQL query. If GetUser
            // returns null, the exception aborts the whole table.
            foreach(DataRow dr in dt.Rows)
            {
                //active
                DotNetNuke.Entities.Users.UserController uc = new UserController();
                DotNetNuke.Entities.Users.UserInfo ui = uc.GetUser(PortalController.GetCurrentPortalSettings().PortalId, Convert.ToInt32(dr["userid"].ToString()));
                dr["activated"] = ui.Membership.Approved;

                string rolesid = "";
                string rolesname="";

                DataTable dt_roles = ExecSQL(roles_query + dr["userid"].ToString());
                foreach(DataRow dr_role in dt_roles.Rows)
                {
                    // Roles are joined with a trailing separator. For example, roles 3 and 7 named
                    // Editors and Members give "3,7," and "Editors,Members,".
                    rolesid = rolesid + dr_role["roleid"] + "~";
                    rolesname = rolesname + dr_role["rolename"] + "~";
                }
                dr["rolesid"] = rolesid.Replace("~", ",");
                dr["rolesname"] = rolesname.Replace("~", ",");
            }



            // invSortField holds the last header sort expression. An empty string leaves the view
            // unsorted.
            dt.DefaultView.Sort = invSortField.Text;
            return dt;
        }
        catch(Exception ex)
        {
            lblError.Text = lblError.Text + "GetUsersTable()|" + ex.Message;
        }

        return null;
    }

    /// <summary>
    /// Keeping the sort in invSortField lets later redraws for paging, filtering and page size keep
    /// the same order.
    /// </summary>
    private void grdUsersList_SortCommand(object source, DataGridSortCommandEventArgs e)
    {
        invSortField.Text = e.SortExpression;
        DrawUsers();
    }

    /// <summary>
    /// Adds a browser confirm dialog to each delete button. It also sets the row's checkbox from
    /// cell 8, whose text must parse as a boolean, such as True or False.
    /// </summary>
    private void grdUsersList_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        LinkButton del = (LinkButton)e.Item.FindControl("btnDelete");
        if(del != null)
            del.Attributes.Add("OnClick", "return confirm('Are You Sure?')");
        
        CheckBox cb = (CheckBox)e.Item.FindControl("cbActivated");
        if(cb != null)
            cb.Checked = Convert.ToBoolean(e.Item.Cells[8].Text);
    }

    /// <summary>
    /// Only the page index changes here. DrawUsers rebuilds the data, because the grid's data
    /// source is not kept across postbacks.
    /// </summary>
    private void grdUsersList_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
    {
        grdUsersList.CurrentPageIndex = e.NewPageIndex;
        DrawUsers();
    }

    /// <summary>
    /// A new page size can leave the current page past the end. DrawUsers resets the index to 0 in
    /// that case.
    /// </summary>
    private void ddlPageSize_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        grdUsersList.PageSize = Convert.ToInt32(ddlPageSize.SelectedValue);
        DrawUsers();
    }

    /// <summary>
    /// Dispatches on the ID of the control that raised the command. Cell 0 of the row holds the
    /// user id.
    /// </summary>
    private void grdUsersList_ItemCommand(object source, DataGridCommandEventArgs e)
    {
            switch (((Control)e.CommandSource).ID)
            {
                case "btnEdit":
                    {
                        // Edit always opens the settings page ("0") for the chosen user.
                        invEditPageNumber.Text = "0";
                        invUserID.Text = e.Item.Cells[0].Text;
                        DrawEditPages();
                        break;
                    }
                case "btnDelete":
                    {
                        DeleteUser(e.Item.Cells[0].Text);
                        DrawUsers();
                        break;
                    }
                case "":
                    {
                        break;
                    }

            }

    }

    /// <summary>
    /// Deletes through UserController for the portal of the current request.
    /// </summary>
    private void DeleteUser(string strUserID)
    {
        UserController uc = new UserController();
        uc.DeleteUser(PortalController.GetCurrentPortalSettings().PortalId, Convert.ToInt32(strUserID));
    }
    #endregion

    #region Search
    /// <summary>
    /// A user id of "0" makes the edit pages show an empty form, hide the roles tab and create a
    /// new user on save.
    /// </summary>
    private void btnAddUser_Click(object sender, System.EventArgs e)
    {
        invEditPageNumber.Text = "0";
        invUserID.Text = "0";
        DrawEditPages();
    }

    private void btnSearch_Click(object sender, System.EventArgs e)
    {
        DrawUsers();
    }

    /// <summary>
    /// A different search column can have a different set of first letters, so the letter list is
    /// rebuilt before the users.
    /// </summary>
    private void ddlSearchField_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        DrawLetters();
        DrawUsers();
    }

    /// <summary>
    /// Clears the search text, the letter selection and the sort before redrawing, so the full
    /// portal list is shown in its natural order.
    /// </summary>
    private void btnDisplayAll_Click(object sender, System.EventArgs e)
    {
        tbSearch.Text = "";
        lstLetters.SelectedIndex=-1;
        invSortField.Text = "";
        DrawLetters();
        DrawUsers();
    }
    #endregion

    #region Edit User

    /// <summary>
    /// The country and time-zone lists are filled first so that the code below can select values in
    /// them. A new user gets a blank form with the portal's time zone and an editable login. An
    /// existing user's login is locked.
    /// </summary>
    private void EditUser()
    {
        try
        {
            int intUserID = Convert.ToInt32(invUserID.Text);
            FillCountries();
            FillTimeZones();

            if(intUserID==0)
            {
                tbFirstName.Text = "";
                tbLastName.Text = "";
                tbEmail.Text = "";
                tbLogin.Text = "";
                tbPassword.Text = "";
                tbConfirmation.Text = "";
                tbTelephone.Text = "";
                tbStreet.Text = "";
                tbUnit.Text = "";
                tbRegion.Text = ""; ddlRegions.SelectedIndex = -1;
                tbPostalCode.Text = "";
                lblPassword.Visible = true;
                lblConfirmation.Visible = true;
                cbActivated.Checked = false;
                // Setting a SelectedValue that is not in the list throws. The catch below reports
                // it in lblError.
                ddlTimeZones.SelectedValue = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings().TimeZoneOffset.ToString();
                tbLogin.Enabled = true;
            }
            else
            {
                DrawUserInfo(intUserID);
                tbLogin.Enabled = false;
            }   

        }
        catch(Exception ex)
        {
            lblError.Text = lblError.Text + "EditUser|" + ex.Message;
        }
    }

    /// <summary>
    /// Loads the user and copies profile and membership fields into the form. If the user is not
    /// found, it shows an error and returns to the list.
    /// </summary>
    private void DrawUserInfo(int intUserID)
    {
        try
        {

            UserController uc = new UserController();
            UserInfo ui = uc.GetUser(PortalController.GetCurrentPortalSettings().PortalId, intUserID);
            if(ui==null)
            {
                lblError.Text = "User search error";
                DrawUsers();
                DrawLetters();
                return;
            }
            tbFirstName.Text = ui.FirstName;
            tbLastName.Text = ui.LastName;
            tbEmail.Text = ui.Membership.Email;
            tbLogin.Text = ui.Username;
            tbPassword.Visible = true;
            tbConfirmation.Visible = true;
            tbTelephone.Text = ui.Profile.Telephone;
            tbCell.Text = ui.Profile.Cell;
            tbFax.Text = ui.Profile.Fax;
            tbStreet.Text = ui.Profile.Street;
            tbUnit.Text = ui.Profile.Unit;
            tbPostalCode.Text = ui.Profile.PostalCode;
            cbActivated.Checked = ui.Membership.Approved;


            try
            {
                // FindByText returns null for a country not in the list. The resulting exception
                // is ignored, and the selection set by FillCountries stays.
                ddlCountries.SelectedValue = ddlCountries.Items.FindByText(ui.Profile.Country).Value;
            }
            catch{}

            // Regions are reloaded after the country is chosen so that they belong to that
            // country.
            FillRegions();
            try
            {
                // With real region entries (more than the placeholder), the stored region is
                // selected by text. Otherwise it goes into the free-text box. A region not in the
                // list is silently skipped.
                if(ddlRegions.Items.Count>1)
                    ddlRegions.Items.FindByText(ui.Profile.Region).Selected = true;
                else
                    tbRegion.Text = ui.Profile.Region;
            }
            catch{}

            

            try
            {
                ddlTimeZones.SelectedValue = ui.Profile.TimeZone.ToString();
            }

            catch(Exception ex)
            {
                lblError.Text = "DrawUserInfo()|" + ex.Message; 
            }



        }
        catch(Exception ex)
        {
            lblError.Text = lblError.Text + "DrawUserInfo|" + ex.Message;
        }
    }


    /// <summary>
    /// Rebuilds the country list from the "country" list entries, with a blank-valued "&lt;Not
    /// specified&gt;" first. It selects "US" and then loads that country's regions. If "US" is not
    /// in the list, SelectedValue throws, and FillRegions is skipped.
    /// </summary>
    private void FillCountries()
    {
        try
        {
            ddlCountries.Items.Clear();
            ListController objListController = new ListController();
            ListItem li = new ListItem("<Not specified>", "");
            ddlCountries.Items.Add(li);
            foreach (ListEntryInfo objEntry in objListController.GetListEntryInfoCollection("country", "", ""))
            {
                li = new ListItem(objEntry.Text, objEntry.Value);
                ddlCountries.Items.Add(li);
            }
            ddlCountries.SelectedValue = "US";

            FillRegions();


       }
        catch(Exception ex)
        {
            lblError.Text = "FillCountries()|" + ex.Message;
        }

    }

    /// <summary>
    /// Loads the time zones and selects the eighth entry. For a new user EditUser then replaces it
    /// with the portal offset, and for an existing user DrawUserInfo replaces it with the user's
    /// zone.
    /// </summary>
    private void FillTimeZones()
    {

        Localization.LoadTimeZoneDropDownList(ddlTimeZones, "EN", "");
        ddlTimeZones.SelectedIndex = 7;
    }

    /// <summary>
    /// Loads the regions whose parent key is "Country." plus the selected country's value. If only
    /// the placeholder is present, for example for a country without a region list, the free-text
    /// box is shown instead of the dropdown.
    /// </summary>
    private void FillRegions()
    {

        try
        {
            ddlRegions.Items.Clear();
            ListController objListController = new ListController();
            ListItem li = new ListItem("<Not specified>", "");
            ddlRegions.Items.Add(li);
            foreach (ListEntryInfo objEntry in objListController.GetListEntryInfoCollection("Region", "", "Country." + ddlCountries.SelectedItem.Value))
            {
                li = new ListItem(objEntry.Text, objEntry.Value);
                ddlRegions.Items.Add(li);
            }

            if(ddlRegions.Items.Count == 1)
            {
                ddlRegions.Visible = false;
                tbRegion.Visible = true;
            }
            else
            {
                ddlRegions.Visible = true;
                tbRegion.Visible = false;
            }

       }
        catch(Exception ex)
        {
            lblError.Text = ex.Message;
        }

    }
    #endregion Edit user

    #region Edit Pages

    /// <summary>
    /// Hides the list and shows the edit panel for the page in invEditPageNumber. The roles tab
    /// appears only for an existing user. The active tab gets the "Head" class. A page number other
    /// than "0" or "1" leaves both edit panels hidden.
    /// </summary>
    private void DrawEditPages()
    {
        try
        {
            pnlEditUser.Visible = false;
            pnlEditRoles.Visible = false;
            pnlUsersList.Visible = false;
            pnlEditPages.Visible = true;
            pnlEditRolesPage.Visible = !(invUserID.Text=="0");

            btnSettings.CssClass = "Normal";
            btnRoles.CssClass = "Normal";

            // Switching tabs rebuilds the form from stored data, so the browser asks before
            // discarding typed changes.
            btnRoles.Attributes.Add("OnClick", "return confirm('Continue? All unsaved changes will lost.')");
            btnSettings.Attributes.Add("OnClick", "return confirm('Continue? All unsaved changes will lost.')");

            switch(invEditPageNumber.Text)
            {
                case "0":
                    {
                        btnSettings.CssClass = "Head";
                        pnlEditUser.Visible = true;
                        EditUser();
                        break;
                    }
                case "1":
                    {
                        btnRoles.CssClass = "Head";
                        pnlEditRoles.Visible = true;
                        EditRoles();
                        break;
                    }
            }

        }
        catch(Exception ex)
        {
            lblError.Text = lblError.Text + "DrawEditPages|" + ex.Message;
        }

    }
    #endregion

    #region Edit/Save user

    /// <summary>
    /// Keeps the regions in step with the newly picked country.
    /// </summary>
    private void ddlCountries_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        FillRegions();
    }
    #endregion

    #region Save Button

    /// <summary>
    /// Returns to the list without saving. The edit form's values are dropped.
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
        DrawUsers();
    }

    /// <summary>
    /// Saves only the page that is currently shown, as recorded in invEditPageNumber.
    /// </summary>
    private void btnSaveChanges_Click(object sender, System.EventArgs e)
    {

        switch(invEditPageNumber.Text)
        {
            case "0":
            {
                SaveUser();
                break;
            }
            case "1":
            {
                SaveRoles();
                break;
            }
        }



    }

    /// <summary>
    /// AddUser reports failure as a value of zero or less. Negating it and casting to
    /// MembershipCreateStatus shows the status name. For example, -3 is shown as the name of status
    /// 3.
    /// </summary>
    private void ShowAddUserError(int intError)
    {
        MembershipCreateStatus er = (MembershipCreateStatus)(intError*-1);
        lblError.Text = "Add user error:" + er.ToString();
    }

    /// <summary>
    /// Stops if any validator failed. A new user is built from fresh objects. An existing user is
    /// loaded and changed in place.
    /// </summary>
    private void SaveUser()
    {
        if(!Page.IsValid)
            return;

        try
        {

            UserController uc = new UserController();
            UserInfo ui = new UserInfo();
            UserMembership um = new UserMembership();
            UserProfile up = new UserProfile();

            if(invUserID.Text != "0")
            {
                ui = uc.GetUser(intCurrentPortalID, Convert.ToInt32(invUserID.Text));
                um = ui.Membership;
                up = ui.Profile;
            }

            
            ui.FirstName = tbFirstName.Text;
            // FullName is stored as "Last First", with no comma, unlike the list's fullname
            // column.
            ui.FullName = tbLastName.Text + " " + tbFirstName.Text;
            ui.LastName = tbLastName.Text;
            ui.Username = tbLogin.Text;

            try
            {
                // Stores the country's display text rather than its code.
                up.Country = ddlCountries.SelectedItem.Text;
            }
            catch{}
            
            up.FirstName = tbFirstName.Text;
            up.LastName = tbLastName.Text;
            up.PostalCode = tbPostalCode.Text;

            try
            {
                // A non-empty region text box wins. Otherwise the dropdown's selected text is
                // used.
                if(tbRegion.Text=="")
                    up.Region = ddlRegions.SelectedItem.Text;
                else
                    up.Region = tbRegion.Text;

            }
            catch{}

            up.Street = tbStreet.Text;
            up.Telephone = tbTelephone.Text;
            up.Cell = tbCell.Text;
            up.Fax = tbFax.Text;
            // A non-numeric time-zone value throws here, and the outer catch reports it.
            up.TimeZone = Convert.ToInt32(ddlTimeZones.SelectedValue);
            up.Unit = tbUnit.Text;

            ui.Profile = up;

            um.Email = tbEmail.Text;
            um.Approved = cbActivated.Checked;

            // A new user gets the typed password. For an existing user, the password changes only
            // when one was typed. SetPassword is given the stored password first, and a failure
            // stops the save before UpdateUser is called.
            if(invUserID.Text == "0")
                um.Password = tbPassword.Text;
            else
                if(tbPassword.Text != "")
                {
                    if(!uc.SetPassword(ui, ui.Membership.Password, tbPassword.Text))
                    {
                        lblError.Text = "New password set error.";
                        return;
                    }
                    um.Password = tbPassword.Text;
                }
            um.Username = tbLogin.Text;

            ui.Membership = um;
            ui.PortalID = intCurrentPortalID;

            //save
            if(invUserID.Text == "0")
            {
                // Any result of zero or less is treated as failure and shown through
                // ShowAddUserError. The form then stays open.
                int intError = uc.AddUser(ui, true);
                if (intError<=0)
                {
                    ShowAddUserError(intError);
                    return;
                }
            }
            else
                uc.UpdateUser(ui);


            // The error label is cleared and the list is shown only after a save that did not
            // fail.
            lblError.Text = "";
            DrawUsers();

            

        }
        catch(Exception ex)
        {
            lblError.Text = lblError.Text + "btnSaveChanges_Click|" + ex.Message;
        }
    }
    #endregion

    #region Roles page
    /// <summary>
    /// Lists this portal's roles, with ischecked set to how many times the edited user holds each
    /// role. Unless the all-roles setting is true (it defaults to false), only the allowed role ids
    /// are listed. For example, "3,5," gives "roleid in (3,5,-1)".
    /// </summary>
    private void EditRoles()
    {
        ModuleController objModules = new ModuleController();
        System.Collections.Hashtable objSettings = objModules.GetTabModuleSettings(this.ModuleConfiguration.TabModuleID);

        int intEditUserID;
        // If the text does not parse, TryParse leaves the id at 0.
        int.TryParse(invUserID.Text, out intEditUserID);

        string strQuery =
        " SELECT" +
        "	r.roleid roleid, " +
        "	r.rolename rolename, " +
        "	(SELECT count(*) FROM " + tblUserRoles + " ur WHERE (r.roleid=ur.roleid) and (userid=" + intEditUserID.ToString() + ")) ischecked" +
        "  FROM " + tblRoles + " r" +
        "  WHERE (portalid=" + intCurrentPortalID.ToString() + ") ";

        string allrolesenabled = (string) objSettings["allrolesenabled"];
        string rolesenabled = (string) objSettings["rolesenabled"];

        if(allrolesenabled == null)
            allrolesenabled = "false";
        if(rolesenabled == null)
            rolesenabled = "-1";

        if(Convert.ToBoolean(allrolesenabled) == false)
            strQuery = strQuery + " and (roleid in (" + rolesenabled + "-1))";


        // Roles are ordered by name. Because ExecSQL returns string columns, the count reaches the
        // grid as text such as "0" or "1".
        DataTable dt = ExecSQL(strQuery + " ORDER BY rolename");
        grdRoles.DataSource = dt;
        grdRoles.DataBind();
    }

    private void btnRoles_Click(object sender, System.EventArgs e)
    {
        invEditPageNumber.Text = "1";
        DrawEditPages();
    }

    /// <summary>
    /// Compares each row's stored count in cell 2 with its checkbox and changes only the rows that
    /// differ. Cell 0 holds the role id. Added roles expire 365 days from today. Afterwards the
    /// list is shown again.
    /// </summary>
    private void SaveRoles()
    {
        RoleController rc = new RoleController();

        int intUserID = Convert.ToInt32(invUserID.Text);

        foreach(DataGridItem Item in grdRoles.Items)
        {
            bool isCheckedInDB = !(Item.Cells[2].Text=="0");
            CheckBox chk = (CheckBox)Item.FindControl("cbChecked");
            bool isChecked = false;
            if(chk != null)
                isChecked = chk.Checked;

            if(isCheckedInDB != isChecked)
            {

                if(isChecked)
                    rc.AddUserRole(intCurrentPortalID, intUserID, Convert.ToInt32(Item.Cells[0].Text), DateTime.Today.AddDays(365));
                else
                    rc.DeleteUserRole(intCurrentPortalID, intUserID, Convert.ToInt32(Item.Cells[0].Text));
            }

        }

        DrawUsers();
    }


    /// <summary>
    /// Header and footer rows have no checkbox and are skipped. Any count other than "0" starts the
    /// box checked.
    /// </summary>
    private void grdRoles_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        CheckBox cb = (CheckBox)e.Item.FindControl("cbChecked");
        if(cb == null)
            return;

        cb.Checked = !(e.Item.Cells[2].Text=="0");
    }
    #endregion

    #region Settings page
    /// <summary>
    /// Goes back to the settings page, which EditUser refills from stored data.
    /// </summary>
    private void btnSettings_Click(object sender, System.EventArgs e)
    {
        invEditPageNumber.Text = "0";
        DrawEditPages();
    }
    #endregion

    #region IPortable Members

        public string ExportModule(int ModuleID)
        {
            return null;
        }

        public void ImportModule(int ModuleID, string Content, string Version, int UserID)
        {
        }

        #endregion

        #region ISearchable Members

        public DotNetNuke.Services.Search.SearchItemInfoCollection GetSearchItems(DotNetNuke.Entities.Modules.ModuleInfo ModInfo)
        {
            return null;
        }

        #endregion
}
}
