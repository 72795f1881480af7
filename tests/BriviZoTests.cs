/*
 * Drives the 001 site's BriviZo module instance 1 through its rendered pages and checks the
 * results both on the page and with direct SQL against the site's database. BriviZoTests covers
 * the list view: role columns, letter filters, search, sorting and paging, adding, editing and
 * password reset. BriviZoSettingsTests opens the Settings control (ctl=Settings), saves options
 * through Site.SaveSettings and checks that the view honours them and that the Settings page shows
 * them again. Several tests change stored data: they add bnew and btyped, edit etaylor and
 * fanderson, and delete gthomas.
 */
using System.Linq;
using Xunit;

/// <summary>001, the BriviZo view (mid=1) and its Settings, through the site.</summary>
public class BriviZoTests
{
    const string Site001 = "001";

    /// <summary>
    /// Module 1's stored settings are reset before the page opens, so each view test starts from
    /// the fresh defaults rather than from whatever a settings test last saved.
    /// </summary>
    static Site View() { Site.ResetSettings(Site001, 1); return Site.Open(Site001, "mid=1"); }

    [Fact]
    public void ListShowsUsersWithFullNamesAndRolesButNotTheAdministrator()
    {
        var page = View();
        // Rows are found by the displayed "Last, First" name. The roles cell ends each role name
        // with a comma, so the expected text ends with one too.
        Assert.Contains("Registered Users,Editors,", page.Row("Doe, John"));
        Assert.Contains("Registered Users,Translators,", page.Row("Smith, Mary"));
        // There is no admin row because fresh settings tick cbDisableAdministrators;
        // SettingsAreSavedShownAgainAndHonoured shows admin once that option is saved off.
        Assert.Null(page.Row("admin"));
        // "checked" here comes from the activated box; EditUserEmailActivatedAndRoles shows it
        // gone once cbActivated is cleared.
        Assert.Contains("checked", page.Row("jdoe"));
    }

    [Fact]
    public void LettersFilterAndFollowTheSearchField()
    {
        var page = View();
        // Column 2 holds the logins, so after the "j" letter link only jdoe is left.
        page = page.PostBack(page.Link("j"));
        Assert.Equal(new[] { "jdoe" }, page.Column(2));
        // The letter links are built from the chosen field. With lastname an S link appears, and
        // the j link, which came from jdoe, disappears.
        page = page.Set("ddlSearchField", "lastname").PostBack("ddlSearchField");
        Assert.Contains(">S</a>", page.Html);
        Assert.DoesNotContain(">j</a>", page.Html);
    }


    [Fact]
    public void SearchInTheChosenFieldAndDisplayAll()
    {
        // "mit" lies inside "Smith", so the search matches anywhere within the last name, not only
        // at its start.
        var page = View().Set("ddlSearchField", "lastname").Set("tbSearch", "mit").PostBack("btnSearch");
        Assert.Equal(new[] { "msmith" }, page.Column(2));
        page = page.PostBack("btnDisplayAll");
        // Display all both clears the search box and lists every user again.
        Assert.Equal("", page.Value("tbSearch"));
        Assert.True(page.Column(2).Count > 1);
    }

    [Fact]
    public void SortPageAndPageSize() => Site.SortPageAndPageSize(View());

    [Fact]
    public void AddUserWithRolesAndRefuseAnEmptyLogin()
    {
        var form = View().PostBack("btnAddUser");
        // vldLogin refuses the empty login. The count then shows that no users row with an empty
        // name reached the database.
        var refused = form.Set("tbLogin", "").Click("btnSaveChanges");
        Assert.True(refused.Refused("vldLogin"));
        Assert.Equal("0", Site.Sql(Site001, "SELECT count(*) FROM users WHERE username = ''"));
        var list = refused.Set("tbLogin", "bnew").Set("tbEmail", "bnew@example.org").Check("cbActivated", true)
            .Check(form.Option("Editors"), true).Check(form.Option("Translators"), true).Click("btnSaveChanges");
        var row = list.Find("bnew").Row("bnew");
        Assert.Contains("Editors,Translators,", row);
        Assert.Contains("checked", row);
        // No password was typed, so a generated one must have been stored.
        Assert.NotEqual("", Site.Sql(Site001, "SELECT password FROM users WHERE username = 'bnew'"));
        // a typed password is the one stored; an existing login is refused and its roles stay
        View().PostBack("btnAddUser").Set("tbLogin", "btyped").Set("tbPassword", "typed123").Click("btnSaveChanges");
        Assert.Equal("typed123", Site.Sql(Site001, "SELECT password FROM users WHERE username = 'btyped'"));
        form = View().PostBack("btnAddUser");
        var duplicate = form.Set("tbLogin", "msmith").Check(form.Option("Editors"), true).Click("btnSaveChanges");
        // The page shows the name of the refusal status. The later row check shows that the
        // Editors role ticked on the refused form was not given to the existing msmith.
        Assert.Contains("Add user error:DuplicateUserName", duplicate.Html);
        Assert.Contains("Registered Users,Translators,", View().Find("msmith").Row("msmith"));
    }

    [Fact]
    public void EditUserEmailActivatedAndRoles()
    {
        var form = View().Edit("etaylor");
        Assert.Equal("etaylor@example.org", form.Value("tbEmail"));
        // The edit form shows the stored password in plain text in its text box.
        Assert.Equal("taylor123", form.Value("tbPassword"));
        Assert.True(form.Checked(form.Option("Registered Users")));
        var list = form.Set("tbEmail", "emma@example.org").Check("cbActivated", false)
            .Check(form.Option("Registered Users"), false).Check(form.Option("Editors"), true).Click("btnSaveChanges");
        var row = list.Find("etaylor").Row("etaylor");
        // Removing Registered Users and adding Editors leaves exactly "Editors," in the cell. The
        // missing "checked" shows the account is no longer activated.
        Assert.Contains("<td>Editors,</td>", row);
        Assert.DoesNotContain("checked", row);
        Assert.Equal("emma@example.org", View().Edit("etaylor").Value("tbEmail"));
    }

    [Fact]
    public void ResetPasswordShowsANewGeneratedOne()
    {
        var form = View().Edit("fanderson");
        // Reset password fills tbPassword with a new value. Reopening the edit form afterwards
        // shows the same value, so the new password was stored and not only displayed.
        string after = form.Click("resetPassword").Value("tbPassword");
        Assert.False(string.IsNullOrEmpty(after));
        Assert.NotEqual("anderson123", after);
        Assert.Equal(after, View().Edit("fanderson").Value("tbPassword"));
    }
}

public class BriviZoSettingsTests
{
    const string Site001 = "001";

    [Fact]
    public void DeleteUserOnceTheSettingsAllowIt()
    {
        Site.ResetSettings(Site001, 1);
        // An empty result means gthomas's row has no delete button while delete is off, as it is
        // by default.
        Assert.Equal("", Site.Open(Site001, "mid=1").InRow("gthomas", "btnDelete"));
        var page = Site.SaveSettings(1, delete: true);
        page = page.PostBack(page.InRow("gthomas", "btnDelete"));
        Assert.Null(page.Row("gthomas"));
        // The count checks that the row was removed from the users table itself, not just hidden
        // from the grid.
        Assert.Equal("0", Site.Sql(Site001, "SELECT count(*) FROM users WHERE username = 'gthomas'"));
    }

    [Fact] // the Settings control shows the seeded roles and saves each option, which the view honours
    public void SettingsAreSavedShownAgainAndHonoured()
    {
        Site.ResetSettings(Site001, 1);
        var settings = Site.Open(Site001, "mid=1&ctl=Settings");
        foreach (var role in new[] { "Administrators", "Registered Users", "Editors", "Translators" })
            Assert.Contains("<td>" + role + "</td>", settings.Html);
        // Role ids are passed here: offered sets the cbRoleEnabled column, and listed, in the next
        // test, sets cbUserEnabled.
        var view = Site.SaveSettings(1, hideAdmins: false, add: false, edit: false, offered: new[] { 3 });
        Assert.NotNull(view.Row("admin"));
        Assert.DoesNotContain("btnAddUser", view.Html);
        Assert.DoesNotContain("btnEdit", view.Html);
        settings = Site.Open(Site001, "mid=1&ctl=Settings");
        Assert.False(settings.Checked("cbDisableAdministrators") || settings.Checked("cbAllowAdd") || settings.Checked("cbAllowEdit"));
        Assert.True(settings.Checked("cbAllUsersEnabled"));
        // After a reopen, each option saved above is shown again. All users stays on because this
        // save did not change it.
        Assert.True(settings.Checked(settings.InRow("3", "cbRoleEnabled")));
    }

    [Fact] // saved role lists keep ids like 3 and 13 apart; all users off lists only users of ticked roles
    public void UsersListedOnlyFromTickedRolesWhoseIdsStayApart()
    {
        // Only role 13 is saved for listing. Users outside that role, jdoe and pbrown, must be
        // absent.
        var view = Site.SaveSettings(1, allUsers: false, offered: new[] { 13 }, listed: new[] { 13 });
        var logins = view.Column(2);
        Assert.Contains("msmith", logins);
        Assert.DoesNotContain("jdoe", logins);
        Assert.DoesNotContain("pbrown", logins);
        var settings = Site.Open(Site001, "mid=1&ctl=Settings");
        Assert.True(settings.Checked(settings.InRow("13", "cbUserEnabled")) && settings.Checked(settings.InRow("13", "cbRoleEnabled")));
        // Role 3 must stay unticked in both columns even though 13 is saved, so a saved list
        // matched as text would fail here.
        Assert.False(settings.Checked(settings.InRow("3", "cbUserEnabled")) || settings.Checked(settings.InRow("3", "cbRoleEnabled")));
    }

    [Fact] // a fresh module's Settings page shows what the view does, so Update without a change keeps it
    public void FreshSettingsShowWhatTheViewDoes()
    {
        Site.ResetSettings(Site001, 1);
        var settings = Site.Open(Site001, "mid=1&ctl=Settings");
        // The fresh defaults are all users, hide administrators, allow add and allow edit; delete
        // and all roles start off.
        Assert.True(settings.Checked("cbAllUsersEnabled") && settings.Checked("cbDisableAdministrators")
            && settings.Checked("cbAllowAdd") && settings.Checked("cbAllowEdit"));
        Assert.False(settings.Checked("cbAllowDelete") || settings.Checked("cbAllRolesEnabled"));
        // cmdUpdate is the host page's Update button. Posting it unchanged must leave the view as
        // before: add and edit shown, admin hidden.
        var view = settings.PostBack("cmdUpdate");
        Assert.Contains("btnAddUser", view.Html);
        Assert.Contains("btnEdit", view.Html);
        Assert.NotNull(view.Row("Doe, John"));
        Assert.Null(view.Row("admin"));
    }
}
