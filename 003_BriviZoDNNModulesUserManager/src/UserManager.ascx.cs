/*
 * Provides a portal user manager that lists the current portal's users in a paged, sortable grid
 * and edits, creates or deletes a single user with their roles and a handful of profile
 * properties. The list is built from raw SQL against the portal's users, userportals, userroles
 * and roles tables, which ExecSQL copies into DataTables. Each row is then enriched through
 * UserController and RoleController lookups. Three text boxes carry the sort expression, the
 * edited user id and the edit page number between postbacks, and the first-letter list must be
 * rebound before the user query reads the selected letter. Saving writes the user through
 * UserController and syncs the role check boxes afterwards by username.
 */
namespace BriviZo.DNN.Modules.UserManager
{
  using System;
  using System.Configuration;
  using System.Data;
  using System.Data.SqlClient;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Collections;
  using DotNetNuke;
  using DotNetNuke.Data;
  using DotNetNuke.Entities;
  using DotNetNuke.Entities.Users;
  using DotNetNuke.Entities.Modules;
  using DotNetNuke.Entities.Portals;
  using DotNetNuke.Security.Roles;
  using DotNetNuke.Framework.Providers; 
  using DotNetNuke.Services.Exceptions;
  using DotNetNuke.Services.Search;

  
  public abstract class UserManager : DotNetNuke.Entities.Modules.PortalModuleBase, IPortable, ISearchable
  {
    /// <summary>
    /// Default table names, used until RefreshTablesNames prefixes them with the configured object
    /// qualifier on each load.
    /// </summary>
    string tblRoles = "roles";
    string tblUserRoles = "userroles";
    string tblUsers="users";
    string tblUserPortals = "userportals";
    /// <summary>
    /// Read once when the control instance is constructed, from the current request's portal
    /// settings, and spliced into every portal filter in the SQL.
    /// </summary>
    int intCurrentPortalID = PortalController.GetCurrentPortalSettings().PortalId;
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
        /// Holds the grid's current sort expression across postbacks; an empty value leaves the
        /// DefaultView unsorted.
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
         protected System.Web.UI.WebControls.Label lblrpm;
        protected System.Web.UI.WebControls.Label lblugk;
                protected System.Web.UI.WebControls.Label lblimsregion;
        protected System.Web.UI.WebControls.Label lblPanelno;
        protected System.Web.UI.WebControls.Label lblostwest;

       protected System.Web.UI.WebControls.TextBox tbPanelno;
        protected System.Web.UI.WebControls.TextBox tbrpm;
        protected System.Web.UI.WebControls.DropDownList ddlostwest ;
        protected System.Web.UI.WebControls.DropDownList ddlimsregion ;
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
        /// Id of the user being edited; "0" means a new user is being created.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox invUserID;
        /// <summary>
        /// Edit page selector; only "0", the user details page, is handled by DrawEditPages and
        /// btnSaveChanges_Click.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox invEditPageNumber;
        protected System.Web.UI.WebControls.Panel pnlEditParamsPage;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Button btnSaveChanges;
        protected System.Web.UI.WebControls.Button btnResetPassword;
        protected System.Web.UI.WebControls.Button btnGenUsername;
        protected System.Web.UI.WebControls.Label lblRoles;
        protected System.Web.UI.WebControls.CheckBox cbActivated;
        protected System.Web.UI.WebControls.Image im;
        protected System.Web.UI.WebControls.Image imAddUser;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button3;
         


    /// <summary>
    /// Handlers are wired before the base OnInit runs, so the Load handler and the control events
    /// are already attached when the page raises them.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    #region Web Form Designer generated code
    /// <summary>
    /// Attaches every list, grid and button event to its handler; Page_Load is hooked here rather
    /// than by auto-wiring.
    /// </summary>
    private void InitializeComponent() {    
      this.ddlSearchField.SelectedIndexChanged += new System.EventHandler(this.ddlSearchField_SelectedIndexChanged);
      this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
      this.btnDisplayAll.Click += new System.EventHandler(this.btnDisplayAll_Click);
      this.lstLetters.ItemCommand += new System.Web.UI.WebControls.DataListCommandEventHandler(this.lstLetters_ItemCommand);
      this.lstLetters.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(this.lstLetters_ItemDataBound);
      this.ddlPageSize.SelectedIndexChanged += new System.EventHandler(this.ddlPageSize_SelectedIndexChanged);
      this.grdUsersList.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grdUsersList_ItemCommand);
      this.grdUsersList.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grdUsersList_PageIndexChanged);
      this.grdUsersList.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grdUsersList_SortCommand);
      this.grdUsersList.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grdUsersList_ItemDataBound);
      this.btnAddUser.Click += new System.EventHandler(this.btnAddUser_Click);
      this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
      this.btnResetPassword.Click += new System.EventHandler(this.btnResetPassword_Click);
      this.btnGenUsername.Click += new System.EventHandler(this.btnGenUsername_Click);
      this.btnSaveChanges.Click += new System.EventHandler(this.btnSaveChanges_Click);
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion
    /// <summary>
    /// Fills the role check boxes with the portal's roles, showing RoleName and keeping RoleID as
    /// the value; rebinding clears any previous check marks, so selections must be applied after
    /// this call.
    /// </summary>
    private void BindRolesList()
    {
      
      this.cblRoles.DataSource = (new DotNetNuke.Security.Roles.RoleController().GetPortalRoles(PortalId));
      this.cblRoles.DataTextField = "RoleName";
      this.cblRoles.DataValueField = "RoleID";
      this.cblRoles.DataBind();
    }

      //Refreshes the table names based on the Objectqualifier from the web.config
      private void RefreshTablesNames()
      {
          // Reads the objectQualifier attribute of the default data provider; a missing attribute
          // makes Trim throw, which surfaces through Page_Load's module load exception handling.
          ProviderConfiguration objProviders = ProviderConfiguration.GetProviderConfiguration("data");

          //Read the attributes for this provider
          Provider objProvider = ((Provider)(objProviders.Providers[objProviders.DefaultProvider]));

          //Get Provider Configuration Values
          string strTableQualifier = objProvider.Attributes["objectQualifier"];
          if (strTableQualifier.Trim() != "")
          {
              // Example: qualifier "dnn" becomes "dnn_" and tables become "dnn_users"; a qualifier
              // that already ends in "_" would become "dnn__", which the Replace collapses back to
              // "dnn_".
              strTableQualifier = strTableQualifier + "_";
              strTableQualifier = strTableQualifier.Replace("__", "_");
          }

          tblRoles = strTableQualifier + "roles";
          tblUserRoles = strTableQualifier + "userroles";
          tblUsers = strTableQualifier + "users";
          tblUserPortals = strTableQualifier + "userportals";
          
      }
    private void Page_Load(object sender, System.EventArgs e)
    {
    
      try{
        // Runs on every request, postbacks included, because the names live in instance fields
        // that are not kept between requests, and the event handlers that fire after Load depend
        // on them.
        RefreshTablesNames();
        // Only the first request binds the lists; on postbacks the controls restore themselves and
        // the event handlers redraw as needed.
        if (!Page.IsPostBack){
          DrawLetters();
          DrawUsers();
        }
      }
      catch(Exception exc)
      {
        // Any failure during load is handed to DNN's module load exception handling instead of
        // breaking the page.
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
      }
    }
    #region "Interface Implementations"

    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The ExportModule implements the IPortable Interface, which is used by DotNetNuke
    /// to export modules.  This interface is only required if the module works with
    /// content that would be used elsewhere in the portal.
    /// </summary>
    /// <remarks>
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public string ExportModule(int ModuleID)
    {
      // Returns null, so nothing is exported for this module.
      return null;
    }

    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The ImportModule implements the IPortable Interface, which is used by DotNetNuke
    /// to import modules.  This interface is only required if the module works with
    /// content that would be used elsewhere in the portal.
    /// </summary>
    /// <remarks>
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public void ImportModule(int ModuleID, string Content, string Version, int UserID)
    {
    }

    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The GetSearchItems implements the ISearchable Interface, which is used by DotNetNuke
    /// to exectue the Search Module.   This interface is only required if the module works with
    /// content that should be used for searching elsewhere in the portal.
    /// </summary>
    /// <remarks>
    /// </remarks>
    /// -----------------------------------------------------------------------------
    public SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo)
    {
      // Returns null, so the module contributes no search items.
      return null;
    }

    #endregion

    /// <summary>
    /// Runs a raw SQL string through the DNN data provider and copies the reader into a DataTable;
    /// on any exception it writes the message to lblError and returns null, which callers must
    /// expect.
    /// </summary>
    private DataTable ExecSQL(string strQuery)
    {
      try{
        IDataReader objReader=DataProvider.Instance().ExecuteSQL(strQuery);
        //return null if the reader is not usable
        try{
         
         // Reading IsClosed acts as a probe: if touching the reader throws, for example because no
         // reader was returned, the method returns null without building a table.
         if (objReader.IsClosed){}
        }
        catch{return null;}
        
        //create VS like datatable object from IDataReader
        DataTable dt=new DataTable();
        ArrayList fieldNames=new ArrayList();
        for(int i=0;i<objReader.FieldCount;i++){
            string strFieldName=objReader.GetName(i);
            fieldNames.Add(strFieldName);
            // Columns are added by name only, so every column is typed as string and values are
            // stored as text; sorting the view therefore compares text. A duplicate field name
            // throws here and ends in the null return.
            dt.Columns.Add(strFieldName); 
        }
        while(objReader.Read()){
            DataRow dr=dt.NewRow();
            int j=0;
            foreach(string strFieldName in fieldNames){
                // Values are copied by ordinal in the same order the names were collected, so
                // fieldNames and the reader columns stay aligned.
                dr[strFieldName]=objReader.GetValue(j);
                j++;
            }
            dt.Rows.Add(dr);
        }
        objReader.Close();
        
        return dt;
      }catch(Exception ex){
        lblError.Text=ex.Message;
      }
      return null;
    }

    /// <summary>
    /// Binds the first-letter list; a null table from ExecSQL simply binds nothing.
    /// </summary>
    public void DrawLetters()
    {
      try{
        //Bind to data
        this.lstLetters.DataSource = GetLettersTable();
        this.lstLetters.DataBind();
      }catch(Exception ex){
        lblError.Text="DrawLetters()|"+ex.Message;
      }
    }
    private DataTable GetLettersTable()
    {
      // The letters come from whichever column the search drop-down currently names, so changing
      // that field requires rebinding this list.
      string strSearchCol=QuoteColumnName(ddlSearchField.SelectedValue);
      // Returns each distinct first character of that column for users attached to the current
      // portal, ordered alphabetically, one row per letter.
      string strQuery=" SELECT DISTINCT LEFT("+strSearchCol+",1) letter "+
        " FROM "+this.tblUsers+" u "+" WHERE (u.userid in "+
        " (SELECT up.userid "+
        " FROM "+tblUserPortals+" up "+" WHERE up.portalid="+intCurrentPortalID+")) "+ 
        " and (1=1) ";
      strQuery+= " ORDER BY letter ";
      return ExecSQL(strQuery);
    }
    private static string QuoteColumnName(string strColumn)
    {
      // Wraps a column name in brackets and doubles any closing bracket, e.g. "user]name" becomes
      // "[user]]name]"; null yields "[]".
      return "[" + (strColumn ?? "").Replace("]", "]]") + "]";
    }
    private void lstLetters_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
    {
      // The selected item uses a different template, so its link button is found under
      // btnSelectedLetter; all other items use btnLetter. Either way the button text is the letter
      // in the row's first column.
      switch (e.Item.ItemType)
      {
        case ListItemType.SelectedItem :
          LinkButton lnkItemSel = (LinkButton) e.Item.FindControl("btnSelectedLetter");
          if (lnkItemSel!=null){
            lnkItemSel.Text=((System.Data.DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString();
          }
          break;
        default :
          LinkButton lnkItem = (LinkButton) e.Item.FindControl("btnLetter");
          if (lnkItem!=null){
            lnkItem.Text=((System.Data.DataRowView)e.Item.DataItem).Row.ItemArray[0].ToString();
          }
          break;
      }
    }
    private void lstLetters_ItemCommand(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
    {
      // Rebinding the letters after setting SelectedIndex renders the chosen item with its
      // selected template, which must happen before DrawUsers reads btnSelectedLetter from it.
      lstLetters.SelectedIndex = e.Item.ItemIndex;
      DrawLetters();
      DrawUsers();
    }
    /// <summary>
    /// Shows the list panel, hides the edit panels and rebinds the grid from GetUsersTable's view
    /// so the stored sort applies.
    /// </summary>
    public void DrawUsers()
    {
      try{ 
        pnlEditUser.Visible = false;
        pnlEditPages.Visible=false;
        pnlUsersList.Visible=true;
        DataTable dt=GetUsersTable();
        // Computes the page count by ceiling division, e.g. 23 rows at page size 10 gives 2 pages
        // plus 1 for the remainder, 3 in all. If the current index points past that, such as index
        // 4 for 5 > 3 pages, it resets to the first page so the grid does not fail to bind.
        int nrOfPages=dt.Rows.Count/grdUsersList.PageSize ;
        if (dt.Rows.Count%grdUsersList.PageSize>0)
          nrOfPages+=1;
        if (nrOfPages<grdUsersList.CurrentPageIndex+1){
          grdUsersList.CurrentPageIndex=0;
        }
          grdUsersList.DataSource = dt.DefaultView;
        grdUsersList.DataBind ();
      }catch(Exception ex){
        // When building the table fails, for example because GetUsersTable returned null, an empty
        // table with the grid's expected column names is bound so the grid still renders, and the
        // original error is shown.
        try{
          DataTable dt=new DataTable();
          dt.Columns.Add("userid");
          dt.Columns.Add("fullname");
          dt.Columns.Add("username");
          dt.Columns.Add("panelno");
          dt.Columns.Add("ostwest");
          dt.Columns.Add("imsregion");
          dt.Columns.Add("ugk");
          dt.Columns.Add("rpmcode");
          dt.Columns.Add("rolesid");
          dt.Columns.Add("rolesname");
          dt.Columns.Add("activated");
          grdUsersList.DataSource = dt;
          grdUsersList.DataBind();
        }catch{}
        lblError.Text="DrawUsers()|"+ex.Message;
      }
    }
    public DataTable GetUsersTable()
    {
      try{
        
        // Selects users attached to the current portal with a "Last, First" display name; the
        // constant "1=1" condition lets each later filter be appended with a leading "and".
        string strQuery=" SELECT userid, "+
          " RTRIM(lastname)+', '+RTRIM(firstname) fullname, "+
          " username, "+
          " firstname, "+
          " lastname "+
          " FROM "+this.tblUsers+" u "+
          " WHERE (u.userid in "+
          " (SELECT up.userid "+
          " FROM "+tblUserPortals+" up "+" WHERE up.portalid="+intCurrentPortalID+")) "+ 
          " and (1=1) ";
        //Set letter based filtering
        if (lstLetters.SelectedIndex!=-1 && lstLetters.SelectedItem!=null){
          // Relies on DrawLetters having rebound the list with the selected template; the letter
          // filter is a prefix match, e.g. "A" becomes LIKE 'A%'.
          LinkButton lnkItemSel = (LinkButton) lstLetters.SelectedItem.FindControl("btnSelectedLetter");
          strQuery+=" and (u."+QuoteColumnName(ddlSearchField.SelectedValue)+" LIKE '"+lnkItemSel.Text.Replace("'","''")+"%')";
        }
        if (tbSearch.Text!=""){
          // The search box adds a substring match on the same column; single quotes are doubled,
          // so "O'Neil" is sent as 'O''Neil'.
          strQuery+=" and (u."+QuoteColumnName(ddlSearchField.SelectedValue)+" LIKE '%"+tbSearch.Text.Replace("'","''")+"%')";
        }
        
        
        //Module settings
        ModuleController objModules = new ModuleController();
        // Settings are read per tab module; absent values default to listing all users and to
        // excluding administrators.
        Hashtable moduleSettings = objModules.GetTabModuleSettings(ModuleConfiguration.TabModuleID);
        string allUsersEnabled=(string)moduleSettings["allusersenabled"];
        string usersRolesEnabled=(string)moduleSettings["usersenabled"];
        
        if (allUsersEnabled==null) allUsersEnabled="true";
        if (usersRolesEnabled==null) usersRolesEnabled="-1";
        
        
        //All users mode
        if (!Convert.ToBoolean(allUsersEnabled)){
          // The usersenabled text is placed directly before "-1", so a stored value such as "3,5,"
          // yields "roleid in (3,5,-1)". A settings value that is not "true" or "false" makes
          // Convert.ToBoolean throw, and the method returns null.
          strQuery+=" and (userid in (SELECT userid "+
            "FROM "+tblUserRoles+" "+
            "WHERE (roleid in ("+usersRolesEnabled+"-1))))";
        }
        
        //Disable Administrators
        string administratorsDisabled=(string)moduleSettings["disableadministrators"];
        if (administratorsDisabled==null) administratorsDisabled="true";
        if (Convert.ToBoolean(administratorsDisabled)){
          // Removes every user who holds the portal's administrator role from the list.
          strQuery+=" and (userid not in (SELECT userid "+
            "FROM "+tblUserRoles+" "+
            "WHERE (roleid="+PortalController.GetCurrentPortalSettings().AdministratorRoleId+")))";
        }
        

        
        
        //Execute the query
        DataTable dt=ExecSQL(strQuery);
        
        // Columns the SQL does not return are added empty and filled per row below; their names
        // must match the grid's bound fields.
        dt.Columns.Add("panelno");
        dt.Columns.Add("ostwest");
        dt.Columns.Add("imsregion");
        dt.Columns.Add("ugk");
        dt.Columns.Add("rpmcode");
        dt.Columns.Add("rolesid");
        dt.Columns.Add("rolesname");
        dt.Columns.Add("activated");
        // Role query prefix; the user id is appended per row to fetch that user's role ids and
        // names.
        string strQueryRoles="SELECT	ur.userid userid,  "+
          "ur.roleid roleid,  "+
          "(SELECT r.rolename FROM "+tblRoles+
          " r WHERE r.roleid=ur.roleid) rolename "+
          " FROM "+tblUserRoles+
          " ur "+
          " WHERE userid=";

        foreach(DataRow dr in dt.Rows){
          // A user id the controller cannot resolve yields null and throws out to the outer catch,
          // so the whole table is lost, not only that row.
          UserInfo objU=new UserController().GetUser(PortalId,int.Parse(dr["userid"].ToString()));
          dr["activated"]=objU.Membership.Approved;

          string strRolesID="";
          string strRolesName="";
          DataTable dtRoles=ExecSQL(strQueryRoles+dr["userid"].ToString());
          foreach(DataRow drRole in dtRoles.Rows){
            // Roles are joined with "~" and then turned into commas, e.g. roles 1 and 4 become
            // "1,4," with a trailing comma.
            strRolesID+=drRole["roleid"] + "~";
            strRolesName+=drRole["rolename"] + "~";
          }
          dr["rolesid"]=strRolesID.Replace("~",",");
          dr["rolesname"]=strRolesName.Replace("~",",");
          
          // Profile reads have their own catch: a failure writes the exception to lblError and
          // leaves this row's profile columns empty while the loop continues with the next user.
          try{
            UserInfo objU2 = new UserController().GetUser(PortalId,objU.UserID);
            dr["panelno"]=objU2.Profile.ProfileProperties.GetByName("PanelNo").PropertyValue;
            // Only "W" and "O" are translated to "West" and "Ost"; any other stored value leaves
            // the column empty.
            if (objU2.Profile.ProfileProperties.GetByName("OstWest").PropertyValue == "W"){dr["ostwest"]="West";}else if (objU2.Profile.ProfileProperties.GetByName("OstWest").PropertyValue == "O"){dr["ostwest"]="Ost"; }
            dr["imsregion"]=objU2.Profile.ProfileProperties.GetByName("IMSRegion").PropertyValue;
            dr["ugk"]=objU2.Profile.ProfileProperties.GetByName("UGK").PropertyValue;
            dr["rpmcode"]=objU2.Profile.ProfileProperties.GetByName("RPMCode").PropertyValue;
          }
          catch (Exception exp)
                {
                    lblError.Text = exp.ToString();
                }
        }
        //sort the table
        dt.DefaultView.Sort =invSortField.Text;
        return dt;
      }catch(Exception ex){

          lblError.Text="GetUsersTable()|"+ex.Message;
        }
      return null;
    }
    private void grdUsersList_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
    {
        // Stores the clicked column's sort expression so it survives later postbacks, then
        // rebuilds the list with it.
        invSortField.Text = e.SortExpression;
        DrawUsers();
    }
    private void grdUsersList_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
      ImageButton btnDelete= (ImageButton) e.Item.FindControl("btnDelete");
      if (btnDelete !=null){
        // Adds a browser confirmation to the delete button; returning false from confirm stops the
        // postback.
        btnDelete.Attributes.Add("OnClick","return confirm('Sind Sie sicher?')");
      }
      CheckBox cbAct= (CheckBox) e.Item.FindControl("cbActivated");
      if (cbAct !=null){
        // Reads the activated flag from cell 13 of the row, so that cell must keep holding the
        // activated text; Convert.ToBoolean throws on anything other than a boolean string.
        cbAct.Checked=Convert.ToBoolean(e.Item.Cells[13].Text);
      }
    }
    private void grdUsersList_PageIndexChanged(object source, DataGridPageChangedEventArgs e) 
    {
      // The grid only reports the new page; the data is requeried and rebound by DrawUsers.
      grdUsersList.CurrentPageIndex = e.NewPageIndex ;
      DrawUsers();
    }
    private void ddlPageSize_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Changing the page size goes through DrawUsers, which resets the page index when it falls
      // beyond the new page count.
      grdUsersList.PageSize=Convert.ToInt32(ddlPageSize.SelectedValue);
      DrawUsers();
    }

    private void grdUsersList_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
    {
      // Dispatches on the ID of the control that raised the command; cell 0 of the row holds the
      // user id.
      switch (((System.Web.UI.Control)e.CommandSource).ID)
      {
        case "btnEdit": //Edit
          invEditPageNumber.Text="0";
          invUserID.Text=e.Item.Cells[0].Text;
          DrawEditPages();
          break;
        case "btnDelete": //Delete
          DeleteUser(e.Item.Cells[0].Text);
          DrawUsers();
          break;
      }
    }
    private void DeleteUser(string strUserID)
    {
      UserController objUserController = new UserController();
      // Deletes through DNN's UserController for the current portal; a non-numeric id makes
      // int.Parse throw out of the handler.
      objUserController.DeleteUser(this.PortalId, int.Parse(strUserID));
    }
    private void btnAddUser_Click(object sender, System.EventArgs e)
    {
      invEditPageNumber.Text="0";
      // A user id of "0" tells EditUser to prepare a blank form for a new user.
      invUserID.Text="0";
      DrawEditPages();
    }
    private void btnResetPassword_Click(object sender, System.EventArgs e)
    {
      //Reset pasword
      try{

          // Looks the user up by the login box's text, assigns a random 8-digit password and
          // redraws the edit page; any error, such as a name that finds no user, is shown with its
          // stack trace.
          UserInfo objU = UserController.GetUserByName(PortalId,this.tbLogin.Text);
          objU.Membership.Password = RandomNumberGenerator(10000000, 99999999).ToString();
          UserController.UpdateUser(PortalId,objU);
          DrawEditPages();
      }catch(Exception ex){
          lblError.Text=ex.Message + "<br>" + ex.StackTrace;
      }
    }
    private void btnGenUsername_Click(object sender, System.EventArgs e)
    {
      //Generate username
        this.tbLogin.Text = "IMS" + RandomNumberGenerator(10000, 99999).ToString();
    }
    private void btnSearch_Click(object sender, System.EventArgs e)
    {
        DrawUsers();
    }
    private void ddlSearchField_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        DrawLetters();
        DrawUsers();
    }
    private void btnDisplayAll_Click(object sender, System.EventArgs e)
    {
        // Clears the search text, the letter selection and the sort before redrawing letters and
        // users.
        this.tbSearch.Text="";
        this.lstLetters.SelectedIndex=-1;
        this.invSortField.Text="";
        DrawLetters();
        DrawUsers();
    }

    private void EditUser()
    {
        lblRoles.Text = "Zugehörigkeit";
      btnCancel.Text="Zurück zur Benutzerliste";
      try
      {
        
        // Invalid id text makes Convert.ToInt32 throw, and the form is left with only the error
        // message.
        Int32 iUserID = System.Convert.ToInt32(invUserID.Text);
        //Bind Roles
        BindRolesList();
        // A new user gets an empty email, a generated login, a random 8-digit password and an
        // editable login box; an existing user's login is locked and the reset button is offered
        // instead.
        if (iUserID == 0)
        {
          tbEmail.Text = "";
            tbLogin.Text = "IMS" + RandomNumberGenerator(10000, 99999).ToString();
            tbPassword.Text = RandomNumberGenerator(10000000, 99999999).ToString();
            this.tbrpm.Text = "";
            this.tbPanelno.Text = "";
          cblRoles.Visible=true;
          btnResetPassword.Visible=false;
            btnGenUsername.Visible = true;
            lblPassword.Visible = true;
            cbActivated.Checked = false;
            tbLogin.Enabled=true;
          btnSaveChanges.Text="Benutzer erstellen";
          btnGenUsername.Text="Neuen Namen generieren";
        }
        else
        {
          btnResetPassword.Text="Passwort zurücksetzen";
          btnResetPassword.Visible=true;
          btnGenUsername.Visible=false;
          // BindRolesList has already run above, so DrawUserInfo can check the user's roles on a
          // freshly cleared list.
          DrawUserInfo(iUserID);
          tbLogin.Enabled = false;
          btnSaveChanges.Text="Benutzer speichern";
        }
      }catch(Exception ex){
        lblError.Text="EditUser|"+ex.Message;
      }
    }
    private void DrawUserInfo(Int32 intUserID)
    {
      try{ 
        UserController objUserController = new UserController();
        //Read User Properties
        UserInfo objUser = objUserController.GetUser(PortalId, intUserID);
        
        //No user found
        if (objUser == null)
        {
          // An unknown id returns to the user list with an error message instead of showing an
          // empty form.
          lblError.Text="User search error";
          DrawUsers();
          DrawLetters();
          return;
        }
        tbEmail.Text=objUser.Membership.Email;
        tbLogin.Text=objUser.Username;
        tbPassword.Visible=true;
        // Fetches the stored password with an empty password answer and shows it in the form.
        tbPassword.Text =UserController.GetPassword(ref objUser,"");
        cbActivated.Checked=objUser.Membership.Approved;

        //Read User Properties
        
        UserController uc = new UserController();
        UserInfo objUser2 = uc.GetUser(PortalId,intUserID);

        tbPanelno.Text=objUser2.Profile.ProfileProperties.GetByName("PanelNo").PropertyValue;
        tbrpm.Text=objUser2.Profile.ProfileProperties.GetByName("RPMCode").PropertyValue;
        // Setting SelectedValue to a value missing from a drop-down throws, which skips the
        // remaining fields and the role check marks and shows the error.
        ddlostwest.SelectedValue=objUser2.Profile.ProfileProperties.GetByName("OstWest").PropertyValue;
        ddlimsregion.SelectedValue=objUser2.Profile.ProfileProperties.GetByName("IMSRegion").PropertyValue;
        ddlugk.SelectedValue=objUser2.Profile.ProfileProperties.GetByName("UGK").PropertyValue;
        
        RoleController objRoleController = new RoleController();
        // Roles come back as names, so check boxes are matched by their text rather than by role
        // id.
        foreach (string strUserRole in objRoleController.GetRolesByUser(intUserID,PortalId))
        {
          foreach (ListItem liRole in this.cblRoles.Items)
          {
            if (liRole.Text==strUserRole)
            {
              liRole.Selected =true;
            }
          }
        }
      }catch(Exception ex){
        lblError.Text="DrawUserInfo|"+ex.Message;  
      }    
    }
    private void DrawEditPages()
    {
      try
      {
        // Hides the list and the user details, then reveals only the panel for the current edit
        // page number; any value other than "0" leaves the details hidden.
        pnlEditUser.Visible = false ;
        pnlUsersList.Visible=false;
        pnlEditPages.Visible = true ;
        btnSettings.CssClass="Normal";
        
        //Set the edit page visible and enabled properties
        switch (invEditPageNumber.Text)
               {
            case "0":
              // The settings button's CSS class marks the active edit page.
              btnSettings.CssClass="Head";
              pnlEditUser.Visible = true ;
              EditUser();
              break;
               }
      }catch(Exception ex){
        lblError.Text="DrawEditPages|"+ex.Message;
      }
    }
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      DrawUsers();
    }
    private void btnSaveChanges_Click(object sender, System.EventArgs e)
    {
      switch (invEditPageNumber.Text)
      {
        case "0":
          SaveUser();
          break;   
      }
    }
    private int RandomNumberGenerator(int minValue, int maxValue)
    {
        // An empty or inverted range returns minValue instead of dividing by zero.
        if (maxValue <= minValue) return minValue;

        // create a new cryptographic random source
        System.Security.Cryptography.RNGCryptoServiceProvider rndObj = new System.Security.Cryptography.RNGCryptoServiceProvider();
        byte[] rndBytes = new byte[4];
        rndObj.GetBytes(rndBytes);

        // generate a random number between the minimum (inclusive) and maximum (exclusive) values
        long range = (long)maxValue - minValue;
        // Four random bytes form an unsigned 32-bit value reduced modulo the range; the long
        // arithmetic keeps wide ranges from overflowing. Example: 10000 to 99999 gives range
        // 89999, so results run from 10000 to 99998 because maxValue is exclusive.
        long rndOffset = BitConverter.ToUInt32(rndBytes, 0) % range;
        return (int)(minValue + rndOffset);
    }
    private void SaveUser()
    {
      //if no page is valid exit proc
     if (!this.Page.IsValid) return;
      try{
        //Save User modifications
        UserInfo objUser=new UserInfo();
        objUser.Username=tbLogin.Text;
        objUser.Membership.Email=tbEmail.Text;
        objUser.Membership.Approved=cbActivated.Checked;
        objUser.Membership.Password=tbPassword.Text;
        objUser.Membership.Username=tbLogin.Text;
        objUser.PortalID=intCurrentPortalID;

        objUser.Profile.ProfileProperties.GetByName("PanelNo").PropertyValue=tbPanelno.Text;
        objUser.Profile.ProfileProperties.GetByName("RPMCode").PropertyValue=tbrpm.Text;
        objUser.Profile.ProfileProperties.GetByName("OstWest").PropertyValue = ddlostwest.SelectedValue;
        objUser.Profile.ProfileProperties.GetByName("IMSRegion").PropertyValue = ddlimsregion.SelectedValue;
        objUser.Profile.ProfileProperties.GetByName("UGK").PropertyValue = ddlugk.SelectedValue;
        
        
        //new User
        if (invUserID.Text == "0")
        {
            try {
                // GetUserByName finding no user leads to a null reference here, which the catch
                // below treats as a free username and creates the user.
                Int32 iUserId = UserController.GetUserByName(PortalId, this.tbLogin.Text).UserID;
                if (iUserId > -1 )
                {
                  lblError.Text="Username exestiert bereits";
                }
                else
                {
                    UserController.CreateUser(ref objUser);
                    Int32 iTempUserId = UserController.GetUserByName(PortalId, objUser.Username).UserID;
                  // Roles are applied after creation and looked up by username, because the new
                  // user's id only exists once the user has been created.
                  updateRoles(tbLogin.Text);
                  lblError.Text="";
                  DrawUsers();
                }
            }
            catch(Exception){
              //If the user lookup fails, the user does not exist yet
              UserController.CreateUser(ref objUser);
              Int32 iTempUserId = UserController.GetUserByName(PortalId, objUser.Username).UserID;

              updateRoles(tbLogin.Text);
              lblError.Text="";
              DrawUsers();
            }
        }
        else
        {
          //Update User
          objUser.UserID = Convert.ToInt32(invUserID.Text);
          UserController.UpdateUser(PortalId, objUser);

          updateRoles(objUser.Username);
          lblError.Text="";
          DrawUsers();
        }
      }catch(Exception ex){
        lblError.Text="btnSaveChanges_Click|"+ex.Message;
      }
    }
    private void updateRoles(string UserName){
      //Update Users Roles
      RoleController    objRoleController = new RoleController();
      // Syncs each role check box with the stored memberships: checked roles missing from the user
      // are added with Null.NullDate as the date argument, unchecked roles the user holds are
      // removed, and roles already matching are left alone.
      foreach (ListItem liRole in this.cblRoles.Items)
      {
        try{
          // The user is looked up again for each role; a lookup or role failure records the
          // message and moves on to the next check box, so lblError shows only the last error.
          UserInfo objUser = UserController.GetUserByName(PortalId, UserName);

          if (liRole.Selected)
          {    
            if (objRoleController.GetUserRole(PortalId, objUser.UserID, int.Parse(liRole.Value)) == null)
            {
              objRoleController.AddUserRole(PortalId, objUser.UserID, int.Parse(liRole.Value), DotNetNuke.Common.Utilities.Null.NullDate);
            }
          }
          else
          {

            if (objRoleController.GetUserRole(PortalId, objUser.UserID, int.Parse(liRole.Value)) != null)
            {
              objRoleController.DeleteUserRole(PortalId, objUser.UserID, int.Parse(liRole.Value));
            }
          
          }
        }catch(Exception ex){
          lblError.Text="btnSaveChanges_Click|"+ex.Message;
        }
      }
    }
    private void btnSettings_Click(object sender, System.EventArgs e)
    {
      // Returns to the user details page of the edit view for the user already held in invUserID.
      invEditPageNumber.Text="0";
      DrawEditPages();
    }
  }
}
