// Stand-in for the part of DotNetNuke 4 that puts a module on a page: Default.aspx?mid=N shows
// module instance N's view control, &ctl=Settings its settings control with Update and Cancel.
// The controls of each instance are named in the site's web.config (appSettings "ModuleN":
// view control;settings control). Also the grid that the sites put in place of asp:DataGrid, so
// that FindControl stops at a grid item under Mono as it does under ASP.NET.
namespace DotNetNuke.Framework
{
    using System;
    using System.Configuration;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Portals;

    public class ModuleHostPage : Page
    {
        protected PlaceHolder ContentPane;
        protected HyperLink lnkSettings;
        protected LinkButton cmdUpdate;
        protected HyperLink lnkCancel;

        private ModuleSettingsBase objSettingsControl;

        protected override void OnInit(EventArgs e)
        {
            int intModuleId;
            if (!int.TryParse(Request.QueryString["mid"], out intModuleId))
                intModuleId = 1;
            string[] arrControls = ConfigurationManager.AppSettings["Module" + intModuleId].Split(';');
            bool blnSettings = Request.QueryString["ctl"] == "Settings";

            PortalSettings objPortal = PortalController.LoadPortalSettings();
            Context.Items["PortalSettings"] = objPortal;
            PortalModuleBase objModule = (PortalModuleBase)LoadControl(arrControls[blnSettings ? 1 : 0]);
            objModule.ID = "module";
            objModule.ModuleConfiguration = new ModuleInfo { ModuleID = intModuleId, TabModuleID = intModuleId, PortalID = objPortal.PortalId };
            objSettingsControl = objModule as ModuleSettingsBase;

            lnkSettings.Visible = !blnSettings && arrControls.Length > 1;
            lnkSettings.NavigateUrl = "Default.aspx?mid=" + intModuleId + "&ctl=Settings";
            cmdUpdate.Visible = lnkCancel.Visible = blnSettings;
            lnkCancel.NavigateUrl = Globals.NavigateURL();
            cmdUpdate.Click += cmdUpdate_Click;
            ContentPane.Controls.Add(objModule);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (objSettingsControl != null)
                objSettingsControl.LoadSettings();
        }

        private void cmdUpdate_Click(object sender, EventArgs e)
        {
            objSettingsControl.UpdateSettings();
        }
    }
}

namespace DotNetNuke.Framework
{
    using System;
    using System.Web.UI;

    /// <summary>
    /// The sites map asp:DataGrid to this grid (web.config, tagMapping). Mono's FindControl goes on
    /// to the naming containers above when an item does not hold the name; ASP.NET stops at the
    /// item. This grid keeps its items' look-ups to what the grid itself holds.
    /// </summary>
    public class DataGrid : System.Web.UI.WebControls.DataGrid
    {
        protected override Control FindControl(string id, int pathOffset)
        {
            return pathOffset == 0 && id.IndexOf(IdSeparator) < 0 ? FindChild(this, id) : base.FindControl(id, pathOffset);
        }

        private static Control FindChild(Control objParent, string id)
        {
            foreach (Control objChild in objParent.Controls)
            {
                Control objFound = string.Equals(objChild.ID, id, StringComparison.OrdinalIgnoreCase) ? objChild
                    : objChild is INamingContainer ? null : FindChild(objChild, id);
                if (objFound != null)
                    return objFound;
            }
            return null;
        }
    }
}
