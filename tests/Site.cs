using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A page of a site as a browser holds it: its HTML and its form, posted back as a browser does.</summary>
public class Site
{
    static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true });
    public readonly string Url;
    public string Html = "";
    Dictionary<string, string> fields = new Dictionary<string, string>();

    Site(string url) { Url = url; }

    public static Site Open(string site, string query) =>
        new Site((Environment.GetEnvironmentVariable("SITE" + site) ?? "http://127.0.0.1:8" + site + "/") + "Default.aspx?" + query).Load(Http.GetAsync);

    /// <summary>Clears the saved settings of a module instance, so that it is fresh.</summary>
    public static void ResetSettings(string site, int mid) => Sql(site, "DELETE FROM tabmodulesettings WHERE tabmoduleid = " + mid);

/// <summary>Saves the Settings page with these options and the role ids ticked in each column.</summary>
    public static Site SaveSettings(int mid, bool allUsers = true, bool hideAdmins = true, bool add = true, bool edit = true, bool delete = false,
        int[] offered = null, int[] listed = null)
    {
        ResetSettings("001", mid);
        var page = Open("001", $"mid={mid}&ctl=Settings")
            .Check("cbAllUsersEnabled", allUsers).Check("cbDisableAdministrators", hideAdmins)
            .Check("cbAllowAdd", add).Check("cbAllowEdit", edit).Check("cbAllowDelete", delete);
        foreach (int id in new[] { 1, 2, 3, 13 })
        {
            page.Check(page.InRow(id.ToString(), "cbRoleEnabled"), offered?.Contains(id) == true);
            page.Check(page.InRow(id.ToString(), "cbUserEnabled"), listed?.Contains(id) == true);
        }
        return page.PostBack("cmdUpdate");
    }

    public static string Sql(string site, string sql)
    {
        var psi = new ProcessStartInfo("psql", $"-h localhost -U dnn -d brivizo_{site} -tAc \"{sql}\"") { RedirectStandardOutput = true };
        psi.Environment["PGPASSWORD"] = "dnn";
        using var p = Process.Start(psi)!;
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }

    Site Load(Func<string, System.Threading.Tasks.Task<HttpResponseMessage>> send)
    {
        var response = send(Url).Result;
        string raw = response.Content.ReadAsStringAsync().Result; // its input tags, whose values may hold '>' (quoted) or '&quot;'
        Html = WebUtility.HtmlDecode(raw);
        Assert.True(response.IsSuccessStatusCode, Html);
        fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(raw, @"<input\b(?:[^>""]|""[^""]*"")*>"))
        {
            var a = Attributes(input.Value);
            if (!a.ContainsKey("name") || a.ContainsKey("disabled")) continue;
            string type = a.GetValueOrDefault("type", "text");
            if (type == "checkbox") { if (a.ContainsKey("checked")) fields[a["name"]] = a.GetValueOrDefault("value", "on"); }
            else if (type != "submit" && type != "image") fields[a["name"]] = a.GetValueOrDefault("value", "");
        }
        foreach (Match select in Regex.Matches(Html, @"<select name=""([^""]*)""[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, @"<option (selected=""selected"" )?value=""([^""]*)""");
            var chosen = options.FirstOrDefault(o => o.Groups[1].Success) ?? options.FirstOrDefault();
            if (chosen != null) fields[select.Groups[1].Value] = chosen.Groups[2].Value;
        }
        return this;
    }

    static Dictionary<string, string> Attributes(string tag) =>
        Regex.Matches(tag, @"([\w:-]+)=""([^""]*)""").GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));

    static string Name(string id) => id.StartsWith("module$") || id == "cmdUpdate" ? id : "module$" + id;

    public Site Set(string id, string value) { fields[Name(id)] = value; return this; }

    /// <summary>Ticks a check box (its value goes with the form) or clears it.</summary>
    public Site Check(string id, bool on)
    {
        if (!on) fields.Remove(Name(id));
        else fields[Name(id)] = Attributes(Regex.Match(Html, $@"<input[^>]*name=""{Regex.Escape(Name(id))}""[^>]*>").Value).GetValueOrDefault("value", "on");
        return this;
    }

    public string Value(string id) => fields.GetValueOrDefault(Name(id));

    public bool Checked(string id) => fields.ContainsKey(Name(id));

    /// <summary>A submit button: its name and text go with the form.</summary>
    public Site Click(string id) =>
        Post(Name(id), Attributes(Regex.Match(Html, $@"<input[^>]*name=""{Regex.Escape(Name(id))}""[^>]*>").Value).GetValueOrDefault("value", ""));

    /// <summary>An image button: its click position goes with the form.</summary>
    public Site ClickImage(string name) => Post(name + ".x", "1", name + ".y", "1");

    /// <summary>A link button, an auto post back list: __doPostBack(target).</summary>
    public Site PostBack(string target) => Post("__EVENTTARGET", Name(target));

    Site Post(params string[] extra)
    {
        var form = new Dictionary<string, string>(fields) { ["__EVENTTARGET"] = "" };
        for (int i = 0; i < extra.Length; i += 2) form[extra[i]] = extra[i + 1];
        string action = Attributes(Regex.Match(Html, @"<form\b[^>]*>").Value)["action"];
        return new Site(new Uri(new Uri(Url), action).ToString()).Load(u => Http.PostAsync(u, new FormUrlEncodedContent(form)));
    }

    /// <summary>The user list searched for a login.</summary>
    public Site Find(string login) => Set("ddlSearchField", "username").Set("tbSearch", login).PostBack("btnSearch");

    /// <summary>A user of the list opened for editing.</summary>
    public Site Edit(string login) { var page = Find(login); return page.PostBack(page.InRow(login, "btnEdit")); }

    /// <summary>The list sorted by login, ten a page, page 2 holding others, more at 20 a page.</summary>
    public static void SortPageAndPageSize(Site view)
    {
        var page = view.PostBack("grdUsersList$ctl01$ctl02");
        var logins = page.Column(2);
        Assert.Equal(10, logins.Count);
        Assert.Equal(logins.OrderBy(l => l, StringComparer.OrdinalIgnoreCase), logins);
        Assert.DoesNotContain(page.PostBack(page.Link("2")).Column(2)[0], logins);
        Assert.True(page.Set("ddlPageSize", "20").PostBack("ddlPageSize").Column(2).Count > 10);
    }

    /// <summary>The grid row (tr) whose cell holds exactly this text, or null.</summary>
    public string Row(string cellText) =>
        Regex.Matches(Html, @"<tr>(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Select(m => m.Value)
            .FirstOrDefault(r => r.Contains("<td>" + cellText + "</td>"));

    /// <summary>The name of a control in the grid row holding this text: a link's post back target or an input's name.</summary>
    public string InRow(string cellText, string id) =>
        Regex.Match(Row(cellText) ?? "", $@"(module\$\w+\$ctl\d+\${id})\b").Groups[1].Value;

    /// <summary>The texts of one column of the user grid, in order.</summary>
    public List<string> Column(int index) =>
        Regex.Matches(Html, @"<tr>\s*(<td>.*?)</tr>", RegexOptions.Singleline).Select(r => Regex.Matches(r.Groups[1].Value, @"<td[^>]*>(.*?)</td>", RegexOptions.Singleline))
            .Where(c => c.Count > Math.Max(index, 1) && !c[0].Value.Contains("__doPostBack")).Select(c => c[index].Groups[1].Value).ToList();

    /// <summary>The post back target of the link with this text (a letter, a page number).</summary>
    public string Link(string text) => Regex.Match(Html, @"__doPostBack\('([^']*)',''\)"">" + Regex.Escape(text) + "</a>").Groups[1].Value;

    /// <summary>The name of the check box (of a CheckBoxList) labelled with this text.</summary>
    public string Option(string label) =>
        Regex.Match(Html, @"name=""([^""]*)""[^>]*/><label for=""[^""]*"">" + Regex.Escape(label) + "</label>").Groups[1].Value;

    /// <summary>Whether a validator shows its message.</summary>
    public bool Refused(string validator) => Regex.IsMatch(Html, $@"id=""module_{validator}""(?![^>]*hidden)[^>]*>");

    public string Error => Regex.Match(Html, @"id=""module_lblError""[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;
}
