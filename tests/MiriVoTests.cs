/*
 * Drives the user list module at mid=2 of site 001 through HTTP post backs and checks the results
 * in the returned HTML and, through psql, in the database. Each test starts from View, which
 * deletes the module's saved settings before opening the page, so settings saved by another test
 * do not carry over. SaveSettings also resets first. Steps are chained: Set, Check and PostBack
 * each return the Site that the next step works on. Tests run one at a time because they share one
 * site and its data.
 */
using Xunit;

/// <summary>001, the MiriVo view (mid=2), through the site.</summary>
public class MiriVoTests
{
    const string Site001 = "001";

    /// <summary>
    /// The settings are cleared before the page is fetched, so the returned page reflects the
    /// module without the settings another test saved.
    /// </summary>
    static Site View() { Site.ResetSettings(Site001, 2); return Site.Open(Site001, "mid=2"); }

    /// <summary>
    /// Opens the add-user form and fills every required field; the login also forms the e-mail, so
    /// each login gets its own address. Nothing is posted until the caller posts back. An empty
    /// password leaves both password and confirmation empty.
    /// </summary>
    static Site NewUser(string login, string password = "pw1") => View().PostBack("btnAddUser")
        .Set("tbFirstName", "Olga").Set("tbLastName", "Quinn").Set("tbEmail", login + "@example.org").Set("tbLogin", login)
        .Set("tbPassword", password).Set("tbConfirmation", password);

    [Fact]
    public void ListShowsUsersWithFullNamesAndRolesButNotTheAdministrator()
    {
        var page = View();
        // Row matches a cell exactly, so the name cell is last name, comma, first name, and each
        // role in the roles cell is followed by a comma.
        Assert.Contains("Registered Users,Editors,", page.Row("Doe, John"));
        Assert.Contains("checked", page.Row("Doe, John"));
        // The administrator has no row at all, so Row returns null.
        Assert.Null(page.Row("admin"));
    }

    [Fact]
    public void LettersSearchAndDisplayAll()
    {
        var page = View();
        // Link gives the post back target of the letter's anchor, and Column(2) is the login
        // column.
        Assert.Equal(new[] { "msmith" }, page.PostBack(page.Link("m")).Column(2));
        // Changing the search field posts back and redraws the letter links, here in upper case.
        page = page.Set("ddlSearchField", "firstname").PostBack("ddlSearchField");
        Assert.Contains(">M</a>", page.Html);
        // The search now runs on first name.
        page = page.Set("tbSearch", "Pet").PostBack("btnSearch");
        Assert.Equal(new[] { "pbrown" }, page.Column(2));
        // Display all drops the filter, so more than one login comes back.
        Assert.True(page.PostBack("btnDisplayAll").Column(2).Count > 1);
    }

    [Fact]
    public void SortPageAndPageSize() => Site.SortPageAndPageSize(View());

    [Fact] // every field saved, the region list following the country
    public void AddUserWithAllFields()
    {
        var form = NewUser("oquinn");
        // Before a country is picked, the region list already offers New York.
        Assert.Contains("New York", form.Html);
        form = form.Set("ddlCountries", "FR").PostBack("ddlCountries");
        // A country without regions drops the region list, so its field name vanishes from the
        // HTML.
        Assert.DoesNotContain("module$ddlRegions", form.Html);
        // The region is set only after the country post back, which redraws the region options.
        form = form.Set("ddlCountries", "DE").PostBack("ddlCountries").Set("ddlRegions", "BY")
            .Set("tbTelephone", "111").Set("tbCell", "222").Set("tbFax", "333").Set("tbStreet", "Hauptstr. 1")
            .Set("tbUnit", "4b").Set("tbPostalCode", "80331").Set("ddlTimeZones", "120").Check("cbActivated", true)
            .Set("tbPassword", "pw1").Set("tbConfirmation", "pw1"); // password boxes come back empty after a post back
        var list = form.PostBack("btnSaveChanges");
        Assert.Equal("", list.Error);
        Assert.Contains("checked", list.Find("oquinn").Row("Quinn, Olga"));
        // Profile values are joined in a fixed property order, skipping the names, and the stored
        // password is appended. The posted codes DE and BY come back as Germany and Bayern.
        Assert.Equal("Germany|Bayern|111|222|333|Hauptstr. 1|4b|80331|120|pw1", Site.Sql(Site001,
            "SELECT string_agg(propertyvalue, '|' ORDER BY array_position(ARRAY['Country','Region','Telephone','Cell','Fax','Street','Unit','PostalCode','TimeZone'], propertyname)) || '|' || password " +
            "FROM userprofile p JOIN users u USING (userid) WHERE username = 'oquinn' AND propertyname NOT IN ('FirstName','LastName') GROUP BY password"));
    }

    [Fact] // validators refuse empty names and login, a bad e-mail, a confirmation that differs; the add-user error named from its status
    public void AddUserRefusals()
    {
        // One post back trips every validator at once.
        var form = NewUser("").Set("tbFirstName", "").Set("tbLastName", "").Set("tbEmail", "not-an-email").Set("tbConfirmation", "other")
            .PostBack("btnSaveChanges");
        // The validator's name is the assert message, so a failure says which one refused.
        foreach (var validator in new[] { "vldFirstName", "vldLastName", "vldLogin", "vldEmail", "vldConfirmation" })
            Assert.True(form.Refused(validator), validator);
        // Every field is valid here, so the refusal comes from the add status, not a validator.
        Assert.Equal("Add user error:DuplicateUserName", NewUser("jdoe").PostBack("btnSaveChanges").Error);
        Assert.Equal("Add user error:InvalidPassword", NewUser("onopass", "").PostBack("btnSaveChanges").Error);
    }

    [Fact] // each field drawn back as saved, a new password set
    public void EditUserAndChangeThePassword()
    {
        // Edit searches for the login and follows the edit link in its row.
        var form = View().Edit("bmiller");
        Assert.Equal("Ben", form.Value("tbFirstName"));
        Assert.Equal("Miller", form.Value("tbLastName"));
        form = form.Set("tbLastName", "Millar").Set("tbTelephone", "555").Set("ddlCountries", "DE").PostBack("ddlCountries").Set("ddlRegions", "BE").Set("ddlTimeZones", "-300")
            .Set("tbPassword", "secret9").Set("tbConfirmation", "secret9").PostBack("btnSaveChanges");
        Assert.Equal("", form.Error);
        Assert.Equal("secret9", Site.Sql(Site001, "SELECT password FROM users WHERE username = 'bmiller'"));
        // Reopening reads the saved user, not the posted form.
        form = form.Edit("bmiller");
        Assert.Equal("Millar", form.Value("tbLastName"));
        Assert.Equal("555", form.Value("tbTelephone"));
        Assert.Equal("DE|BE|-300", form.Value("ddlCountries") + "|" + form.Value("ddlRegions") + "|" + form.Value("ddlTimeZones"));
    }

    [Fact] // only the offered roles, ticks saved and shown again, unticking removes; a new user has no roles page
    public void RolesPageOfAnExistingUser()
    {
        // A user not yet saved has no roles button.
        Assert.DoesNotContain("btnRoles", View().PostBack("btnAddUser").Html);
        // Only role ids 3 and 13 are offered; the roles page shows them as Editors and
        // Translators.
        var page = Site.SaveSettings(2, offered: new[] { 3, 13 });
        var roles = page.Edit("cwilson").PostBack("btnRoles");
        Assert.Equal(new[] { "Role", "Editors", "Translators" }, roles.Column(0)); // its header, then the offered roles
        // InRow gives the name of the check box in the Editors row.
        var list = roles.Check(roles.InRow("Editors", "cbChecked"), true).PostBack("btnSaveChanges");
        Assert.Contains("Registered Users,Editors,", list.Find("cwilson").Row("cwilson"));
        roles = list.Edit("cwilson").PostBack("btnRoles");
        Assert.True(roles.Checked(roles.InRow("Editors", "cbChecked")));
        list = roles.Check(roles.InRow("Editors", "cbChecked"), false).PostBack("btnSaveChanges");
        // Unticking leaves only Registered Users in the roles cell.
        Assert.Contains("<td>Registered Users,</td>", list.Find("cwilson").Row("cwilson"));
    }

    [Fact]
    public void DeleteUserOnceTheSettingsAllowIt()
    {
        // With delete not allowed, the row has no delete control, so InRow yields an empty string.
        Assert.Equal("", View().Find("dmoore").InRow("dmoore", "btnDelete"));
        // Add and edit stay on and delete is turned on.
        var page = Site.SaveSettings(2, delete: true).Find("dmoore");
        page = page.PostBack(page.InRow("dmoore", "btnDelete"));
        Assert.Equal("0", Site.Sql(Site001, "SELECT count(*) FROM users WHERE username = 'dmoore'"));
        Assert.Null(page.Row("dmoore"));
    }
}
