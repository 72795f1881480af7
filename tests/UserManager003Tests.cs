/*
 * Drives the user list module at mid=1 of site 003 over HTTP and checks its pages and, through
 * psql, its users table. Unlike the 001 tests, View resets no module settings before opening. New
 * users get a generated login and password. Roles are edited through a check box list whose boxes
 * Option finds by label. Saves use Click, which sends the save button's name and value instead of
 * an event target.
 */
using System.Linq;
using Xunit;

/// <summary>003, its UserManager view (mid=1 of its own site), through the site.</summary>
public class UserManager003Tests
{
    const string Site003 = "003";

    static Site View() => Site.Open(Site003, "mid=1");

    [Fact] // O and W shown as Ost and West
    public void ListShowsProfilePropertiesRolesAndActivated()
    {
        // A larger page size keeps the rows looked up below on the page shown.
        var page = View().Set("ddlPageSize", "50").PostBack("ddlPageSize");
        // The whole run of cells is compared, so column order counts: a number, the full name, the
        // login, the profile values, then the roles.
        Assert.Contains("<td>2</td><td>Doe, John</td><td>jdoe</td><td>1001</td><td>Ost</td><td>Nord</td><td>A</td><td>R17</td><td>Registered Users,Editors,</td>", page.Row("jdoe"));
        Assert.Contains("<td>West</td>", page.Row("msmith"));
        Assert.Contains("checked", page.Row("jdoe"));
        Assert.Null(page.Row("admin"));
        // An empty error label means the list loaded without error.
        Assert.Equal("", page.Error);
    }

    [Fact]
    public void LettersSearchAndDisplayAll()
    {
        var page = View();
        Assert.Equal(new[] { "pbrown" }, page.PostBack(page.Link("p")).Column(2));
        page = page.Set("ddlSearchField", "lastname").PostBack("ddlSearchField");
        // Other last names may start with B, so Where keeps only pbrown; it must appear exactly
        // once.
        Assert.Equal(new[] { "pbrown" }, page.PostBack(page.Link("B")).Column(2).Where(l => l == "pbrown"));
        // The search runs on last name.
        page = page.Set("tbSearch", "mit").PostBack("btnSearch");
        Assert.Equal(new[] { "msmith" }, page.Column(2));
        Assert.True(page.PostBack("btnDisplayAll").Column(2).Count > 1);
    }

    [Fact]
    public void SortPageAndPageSize() => Site.SortPageAndPageSize(View());

    [Fact] // generated login and password, a new login on request, profile properties and roles saved
    public void AddUserWithGeneratedLoginProfileAndRoles()
    {
        var form = View().PostBack("btnAddUser");
        // A fresh form already holds a generated login and password.
        string login = form.Value("tbLogin"), password = form.Value("tbPassword");
        Assert.Matches("^IMS[0-9]{5}$", login);
        Assert.Matches("^[0-9]{8}$", password);
        // Click sends the generate button's name, and a different login comes back.
        form = form.Click("btnGenUsername");
        Assert.NotEqual(login, form.Value("tbLogin"));
        login = form.Value("tbLogin");
        // Option finds the Translators box of the roles list by its label.
        var list = form.Set("tbEmail", "new@example.org").Set("tbPanelno", "2002").Set("tbrpm", "R9").Set("ddlostwest", "W")
            .Set("ddlimsregion", "Mitte").Set("ddlugk", "B").Check("cbActivated", true).Check(form.Option("Translators"), true)
            .Click("btnSaveChanges");
        Assert.Equal("", list.Error);
        Assert.Contains($"<td>{login}</td><td>2002</td><td>West</td><td>Mitte</td><td>B</td><td>R9</td><td>Translators,</td>", list.Find(login).Row(login));
        // Reopening the user shows the generated password as the one saved.
        Assert.Equal(password, View().Edit(login).Value("tbPassword"));
    }

    [Fact] // an existing login is refused and not saved again
    public void ExistingLoginRefused()
    {
        var page = View().PostBack("btnAddUser").Set("tbLogin", "jdoe").Set("tbEmail", "other@example.org").Click("btnSaveChanges");
        Assert.Equal("Username exestiert bereits", page.Error);
        // Still one jdoe row with its old e-mail, so nothing was overwritten.
        Assert.Equal("1|jdoe@example.org", Site.Sql(Site003, "SELECT count(*) || '|' || max(email) FROM users WHERE username = 'jdoe'"));
    }

    [Fact]
    public void EditUserProfileRolesAndPassword()
    {
        var form = View().Edit("msmith");
        Assert.Contains("<meta charset=\"utf-8\"/>", form.Html); // else a browser guesses and garbles "Süd"
        // Values follow the Fields order; before the edit only the password and W are set.
        Assert.Equal("smith123|||W||", string.Join("|", Fields.Select(form.Value)));
        Assert.True(form.Checked(form.Option("Translators")));
        var list = form.Set("tbPanelno", "1009").Set("tbrpm", "R5").Set("ddlimsregion", "Süd").Set("ddlugk", "C").Set("tbEmail", "mary@example.org")
            .Check(form.Option("Translators"), false).Check(form.Option("Editors"), true).Click("btnSaveChanges");
        Assert.Contains("<td>1009</td><td>West</td><td>Süd</td><td>C</td><td>R5</td><td>Registered Users,Editors,</td>", list.Row("msmith"));
        form = View().Edit("msmith");
        // Reopened from the site, so these are the saved values.
        Assert.Equal("smith123|1009|R5|W|Süd|C", string.Join("|", Fields.Select(form.Value)));
        Assert.Equal("mary@example.org", form.Value("tbEmail"));
    }

    /// <summary>
    /// This order is the order of the joined strings checked in the edit test.
    /// </summary>
    static readonly string[] Fields = { "tbPassword", "tbPanelno", "tbrpm", "ddlostwest", "ddlimsregion", "ddlugk" };

    [Fact] // a user without profile values still opens for editing
    public void UserWithoutProfileValuesOpens()
    {
        // Opening must not fail when a user has no profile values.
        var form = View().Edit("pbrown");
        Assert.Equal("", form.Error);
        Assert.Equal("pbrown@example.org", form.Value("tbEmail"));
        Assert.True(form.Checked(form.Option("Registered Users")));
    }

    [Fact]
    public void ResetPasswordGivesANewOne()
    {
        // The page returned by the reset is dropped; the user is reopened to read the new
        // password.
        View().Edit("kclark").Click("btnResetPassword");
        string password = View().Edit("kclark").Value("tbPassword");
        Assert.Matches("^[0-9]{8}$", password);
        // The form shows the password stored in the database.
        Assert.Equal(password, Site.Sql(Site003, "SELECT password FROM users WHERE username = 'kclark'"));
    }

    [Fact]
    public void DeleteUserWithItsImageButton()
    {
        var page = View().Find("lwright");
        // The delete control is an image button, so ClickImage posts a click position for it.
        page = page.ClickImage(page.InRow("lwright", "btnDelete"));
        Assert.Null(page.Row("lwright"));
        Assert.Equal("0", Site.Sql(Site003, "SELECT count(*) FROM users WHERE username = 'lwright'"));
    }
}
