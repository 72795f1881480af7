// Stand-in for DotNetNuke 4's common helpers: Globals, Null, lists, time zones and the module
// exception handler. Lists and time zones come from the lists table.
namespace DotNetNuke.Common
{
    using System.Web;

    public class Globals
    {
        /// <summary>The view page of the current module.</summary>
        public static string NavigateURL()
        {
            return "Default.aspx?mid=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["mid"]);
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    using System;

    public class Null
    {
        public static DateTime NullDate
        {
            get { return DateTime.MinValue; }
        }
    }
}

namespace DotNetNuke.Common.Lists
{
    using System.Collections;
    using System.Data;
    using DotNetNuke.Data;

    public class ListEntryInfo
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }

    public class ListController
    {
        /// <summary>The entries of a list (all, or the one with that value) under a parent key such as "Country.US".</summary>
        public ArrayList GetListEntryInfoCollection(string ListName, string Value, string ParentKey)
        {
            ArrayList arrEntries = new ArrayList();
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT value, text FROM lists WHERE lower(listname) = lower(@p0) AND (@p1 = '' OR value = @p1) AND parentkey = @p2 ORDER BY entryid",
                ListName, Value, ParentKey))
            {
                while (dr.Read())
                    arrEntries.Add(new ListEntryInfo { Value = dr.GetString(0), Text = dr.GetString(1) });
            }
            return arrEntries;
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    using System.Web.UI.WebControls;
    using DotNetNuke.Common.Lists;

    public class Localization
    {
        /// <summary>Time zones: offsets in minutes as values, their names as text.</summary>
        public static void LoadTimeZoneDropDownList(DropDownList TimeZoneList, string Language, string SelectedValue)
        {
            TimeZoneList.Items.Clear();
            foreach (ListEntryInfo objEntry in new ListController().GetListEntryInfoCollection("TimeZone", "", ""))
                TimeZoneList.Items.Add(new ListItem(objEntry.Text, objEntry.Value));
            if (SelectedValue != "")
                TimeZoneList.SelectedValue = SelectedValue;
        }
    }
}

namespace DotNetNuke.Services.Exceptions
{
    using System;
    using System.Web;
    using System.Web.UI;

    public class Exceptions
    {
        /// <summary>Shows the error in place of the module.</summary>
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            ctrl.Controls.Clear();
            ctrl.Controls.Add(new LiteralControl("<div class=\"NormalRed\">" + HttpUtility.HtmlEncode(exc.Message) + "</div>"));
        }
    }
}
