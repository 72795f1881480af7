// Stand-in for DotNetNuke 4's module and portal API: the module base controls, the tab module
// settings kept in the database, and the portal of the current request.
namespace DotNetNuke.Entities.Modules
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Web.UI;
    using DotNetNuke.Data;
    using DotNetNuke.Services.Search;

    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int TabModuleID { get; set; }
        public int PortalID { get; set; }
    }

    public interface IPortable
    {
        string ExportModule(int ModuleID);
        void ImportModule(int ModuleID, string Content, string Version, int UserID);
    }

    public interface ISearchable
    {
        SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo);
    }

    public class PortalModuleBase : UserControl
    {
        public ModuleInfo ModuleConfiguration { get; set; }

        public int PortalId
        {
            get { return ModuleConfiguration.PortalID; }
        }

        public int TabModuleId
        {
            get { return ModuleConfiguration.TabModuleID; }
        }
    }

    public class ModuleSettingsBase : PortalModuleBase
    {
        private Hashtable objTabModuleSettings;

        public Hashtable TabModuleSettings
        {
            get
            {
                if (objTabModuleSettings == null)
                    objTabModuleSettings = new ModuleController().GetTabModuleSettings(TabModuleId);
                return objTabModuleSettings;
            }
        }

        public virtual void LoadSettings()
        {
        }

        public virtual void UpdateSettings()
        {
        }
    }

    public class ModuleController
    {
        public Hashtable GetTabModuleSettings(int TabModuleId)
        {
            Hashtable objSettings = new Hashtable();
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT settingname, settingvalue FROM tabmodulesettings WHERE tabmoduleid = @p0", TabModuleId))
            {
                while (dr.Read())
                    objSettings[dr.GetString(0)] = dr.GetString(1);
            }
            return objSettings;
        }

        public void UpdateTabModuleSetting(int TabModuleId, string SettingName, string SettingValue)
        {
            DataProvider.Instance().ExecuteNonQuery(
                "INSERT INTO tabmodulesettings (tabmoduleid, settingname, settingvalue) VALUES (@p0, @p1, @p2) " +
                "ON CONFLICT (tabmoduleid, settingname) DO UPDATE SET settingvalue = excluded.settingvalue",
                TabModuleId, SettingName, SettingValue);
        }
    }
}

namespace DotNetNuke.Services.Search
{
    using System.Collections;

    public class SearchItemInfoCollection : CollectionBase
    {
    }
}

namespace DotNetNuke.Entities.Portals
{
    using System.Data;
    using System.Web;
    using DotNetNuke.Data;

    public class PortalSettings
    {
        public int PortalId { get; set; }
        public int AdministratorRoleId { get; set; }
        public int TimeZoneOffset { get; set; }
    }

    public class PortalController
    {
        /// <summary>The portal that the page put in the request.</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            return (PortalSettings)HttpContext.Current.Items["PortalSettings"];
        }

        /// <summary>The site's portal (the one with the lowest id), for the page to put in the request.</summary>
        internal static PortalSettings LoadPortalSettings()
        {
            // Takes the portal with the lowest id for every request, whereas DotNetNuke finds the
            // portal from the alias of the request.
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT portalid, administratorroleid, timezoneoffset FROM portals ORDER BY portalid LIMIT 1"))
            {
                dr.Read();
                return new PortalSettings { PortalId = dr.GetInt32(0), AdministratorRoleId = dr.GetInt32(1), TimeZoneOffset = dr.GetInt32(2) };
            }
        }
    }
}
