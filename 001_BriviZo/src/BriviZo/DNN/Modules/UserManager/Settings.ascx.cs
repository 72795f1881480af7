namespace BriviZo.DNN.Modules.UserManager
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Security.Cryptography;

    using DotNetNuke.Common;
    using DotNetNuke.Entities;
    using DotNetNuke.Security.Roles;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Services.Exceptions;

	/// <summary>Purpose: Settings
	/// 
	/// Description:
	/// ------------
	/// 
	///	The settings portion of the module allows roles to be entered.
	///	The private assembly can then access the settings to ouput the users
	/// that belong to those roles.
	/// </summary>
	public abstract class Settings: ModuleSettingsBase
	{
		#region Controls

		protected System.Web.UI.WebControls.Panel pnlRolesToAssign;
		protected System.Web.UI.WebControls.Label lblAvailableRoles;
		protected System.Web.UI.WebControls.CheckBox cbAllRolesEnabled;
		protected System.Web.UI.WebControls.CheckBox cbAllUsersEnabled;
		protected System.Web.UI.WebControls.DataGrid grdMainGrid;
		protected System.Web.UI.WebControls.CheckBox cbDisableAdministrators;
		protected System.Web.UI.WebControls.CheckBox cbAllowDelete;
		protected System.Web.UI.WebControls.CheckBox cbAllowAdd;
		protected System.Web.UI.WebControls.CheckBox cbAllowEdit;
		protected System.Web.UI.WebControls.Panel pnlRolesToView;

		#endregion

		#region Overriden Methods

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
            grdMainGrid.ItemDataBound += new DataGridItemEventHandler(grdMainGrid_ItemDataBound);
		}
		/// <summary>
		/// LoadSettings loads the settings from persistant storage
		/// </summary>
		public override void LoadSettings()
		{
			try
			{
				// The grid is only filled on first load. On postback the checkbox states must come
				// from view state, or rebinding would overwrite the administrator's choices before
				// SaveChanges reads them.
				if (!(Page.IsPostBack))
				{
					FillRoles();
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>
		/// UpdateSettings saves the modified settings to the configuration system
		/// </summary>
		public override void UpdateSettings()
		{
			try
			{
				SaveChanges();
                // Redirecting with endResponse true raises a ThreadAbortException. The catch below
                // routes it through the module exception handler, although the settings have
                // already been saved by then.
                Response.Redirect(Globals.NavigateURL(), true);
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Fill and define the table with rolevalues and databind myself.
		/// </summary>
		private void FillRoles()
		{
			// Let's make a new datatable.
			DataTable dt = new DataTable("roles");
			// define the columns.
			dt.Columns.Add("roleid");
			dt.Columns.Add("rolename");
			dt.Columns.Add("oldroleenabled");
			dt.Columns.Add("olduserenabled");

			// read the settings.
			string strRolesEnabled = (string)TabModuleSettings["rolesenabled"];
			string strUsersEnabled = (string)TabModuleSettings["usersenabled"];
			string strAllRolesEnabled = (string)TabModuleSettings["allrolesenabled"];
			string strAllUsersEnabled = (string)TabModuleSettings["allusersenabled"];
			string strDisableAdministrators = (string)TabModuleSettings["disableadministrators"];
			string strAllowAddUsers = (string)TabModuleSettings["allowaddusers"];
			string strAllowEditUsers = (string)TabModuleSettings["alloweditusers"];
			string strAllowDeleteUsers = (string)TabModuleSettings["allowdeleteusers"];

			// Missing settings fall back to what the views use ("true", but "false" for deleting users
			// and for all roles), so that Convert.ToBoolean does not throw. Stored values are assumed
			// to be the "True" or "False" produced by bool.ToString in SaveChanges.
			if (strAllowAddUsers == null)
				strAllowAddUsers = "true";
			if (strAllowEditUsers == null)
				strAllowEditUsers = "true";
			if (strAllowDeleteUsers == null)
				strAllowDeleteUsers = "false";
			// An empty list matches no role, so on a fresh module every role starts unchecked.
			if (strRolesEnabled == null)
				strRolesEnabled = "";
			if (strUsersEnabled == null)
				strUsersEnabled = "";
			if (strAllRolesEnabled == null)
				strAllRolesEnabled = "false";
			if (strAllUsersEnabled == null)
				strAllUsersEnabled = "true";
			if (strDisableAdministrators == null)
				strDisableAdministrators = "true";

			// and fill the checkboxes.
			cbAllRolesEnabled.Checked = Convert.ToBoolean(strAllRolesEnabled);
			cbAllUsersEnabled.Checked = Convert.ToBoolean(strAllUsersEnabled);
			cbDisableAdministrators.Checked = Convert.ToBoolean(strDisableAdministrators);
			cbAllowAdd.Checked = Convert.ToBoolean(strAllowAddUsers);
			cbAllowEdit.Checked = Convert.ToBoolean(strAllowEditUsers);
			cbAllowDelete.Checked = Convert.ToBoolean(strAllowDeleteUsers);
            
			// now read the roles and reset the values according to the setting that has been read
			RoleController objRoleAPI = new RoleController();
			// Roles come from the current portal only, so ids saved for another portal never
			// appear here.
			foreach(RoleInfo objRole in objRoleAPI.GetPortalRoles(PortalController.GetCurrentPortalSettings().PortalId))
			{
				DataRow dr = dt.NewRow();
				dr["roleid"] = objRole.RoleID;
				dr["rolename"] = objRole.RoleName;
				// Both columns start as true and are cleared when the id is absent from the saved
				// list.
				dr["oldroleenabled"] = true;
				dr["olduserenabled"] = true;

				// Saved lists are wrapped in commas (for example "-1,3,7,"), so a search for ",3,"
				// cannot match inside ",13,". The leading "-1," supplies the first comma, so every
				// saved id is bracketed on both sides.
				if (strRolesEnabled.IndexOf("," + objRole.RoleID.ToString() + ",") == -1)
				{
					dr["oldroleenabled"] = false;
				}

				if (strUsersEnabled.IndexOf("," + objRole.RoleID.ToString() + ",") == -1)
				{
					dr["olduserenabled"] = false;
				}
				dt.Rows.Add(dr);
			}

			// ok, add it to the datasource and bind it.
			grdMainGrid.DataSource = dt;
			grdMainGrid.DataBind();
		}

		/// <summary>
		/// Set the values of the checkboxes when the item is bound.
		/// </summary>
		private void grdMainGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
		{
			CheckBox cbRoleEnabled = (CheckBox)e.Item.FindControl("cbRoleEnabled");
			CheckBox cbUserEnabled = (CheckBox)e.Item.FindControl("cbUserEnabled");

			if (cbRoleEnabled != null)
			{
				// Cells[4] and Cells[5] are expected to render the oldroleenabled and
				// olduserenabled columns as "True" or "False". Reordering the grid columns in the
				// markup breaks this, and Convert.ToBoolean throws on any other text.
				cbRoleEnabled.Checked = Convert.ToBoolean(e.Item.Cells[4].Text);
			}

			if (cbUserEnabled != null)
			{
				cbUserEnabled.Checked = Convert.ToBoolean(e.Item.Cells[5].Text);
			}
		}

		/// <summary>
		/// Saves the settings in persistant storage.
		/// </summary>
		private void SaveChanges()
		{
			ModuleController objModule = new ModuleController();
			// The "-1," prefix gives the first role id a leading comma for the ",id," search in
			// FillRoles. With nothing checked the saved value is just "-1,".
			string strRolesEnabled = "-1,";
			string strUsersEnabled = "-1,";
			CheckBox cbRoleEnabled;
			CheckBox cbUserEnabled;
			
			// step through all the items and get the role that is (in)active
			foreach(DataGridItem item in grdMainGrid.Items)
			{
				// find the control.
				cbRoleEnabled = (CheckBox)item.FindControl("cbRoleEnabled");
				cbUserEnabled = (CheckBox)item.FindControl("cbUserEnabled");

				if (cbRoleEnabled != null)
				{
					if (cbRoleEnabled.Checked)
						strRolesEnabled = strRolesEnabled + item.Cells[0].Text + ",";
				}

				if (cbUserEnabled != null)
				{
					if (cbUserEnabled.Checked)
						strUsersEnabled = strUsersEnabled + item.Cells[0].Text + ",";
				}
			}

			// Update rolesettings.
			objModule.UpdateTabModuleSetting(TabModuleId, "rolesenabled", strRolesEnabled);
			objModule.UpdateTabModuleSetting(TabModuleId, "usersenabled", strUsersEnabled);

			// and save the general settings.
			objModule.UpdateTabModuleSetting(TabModuleId, "allrolesenabled", cbAllRolesEnabled.Checked.ToString());
			objModule.UpdateTabModuleSetting(TabModuleId, "allusersenabled", cbAllUsersEnabled.Checked.ToString());
			objModule.UpdateTabModuleSetting(TabModuleId, "disableadministrators", cbDisableAdministrators.Checked.ToString());
			objModule.UpdateTabModuleSetting(TabModuleId, "alloweditusers", cbAllowEdit.Checked.ToString());
			objModule.UpdateTabModuleSetting(TabModuleId, "allowaddusers", cbAllowAdd.Checked.ToString());
			objModule.UpdateTabModuleSetting(TabModuleId, "allowdeleteusers", cbAllowDelete.Checked.ToString());
		}
		#endregion
	}
}
