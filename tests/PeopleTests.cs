/*
 * Registers fresh users through the pages and checks both what is shown and what the database
 * stores. It covers registration and profile edits with avatars, remember-me cookies, the user
 * list and profile, admin changes of user type, and the trial licence. Fields and SaveProfile
 * address the profile inputs, which have no IDs, by their labels. NextVisit copies only the
 * control's cookie into a new browser to act as a return visit. Names get random suffixes so the
 * tests can share one database, and avatar files and the stored start date are cleaned up in
 * finally blocks.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Syvivik.Tests;

/// <summary>
/// Registration and profile (uepp), avatar, remember me, user profile (upp) and list (ulp), the
/// admin's change of a user's type (ajax cut), the trial licence over time (LicenseDaysLeft).
/// </summary>
[Collection(SiteCollection.Name)]
public class PeopleTests(Site site)
{
    /// <summary>
    /// Uploaded avatars are written to this folder, and the tests read and delete files there.
    /// </summary>
    static readonly string Nickpics = Path.Combine(Site.Root, "example", "_syvivik", "Discussions", "Nickpics");
    /// <summary>
    /// These bytes are uploaded as an avatar and compared byte for byte with the stored file.
    /// </summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
    const string Taken = "Username / Nickname already exists, please select another Username";
    const string NoRight = "You do not have access to change the type of this user";
    const string Expired = "Syvivik.Discussions Trial License have expired";

    /// <summary>
    /// Adds six hex characters from a new Guid so names stay unique across runs.
    /// </summary>
    static string NewName(string what) => what + Guid.NewGuid().ToString("N")[..6];
    string UserId(string name) => site.Sql($"SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = '{name}'");
    /// <summary>
    /// Columns come back as text separated by tabs, and an empty string means no such user.
    /// </summary>
    string User(string name, string columns) => site.Sql($"SELECT {columns} FROM Syvivik_Discussions_DUser WHERE Nickname = '{name}'");

    /// <summary>The profile form's fields (they have no IDs) by their label; the second "Password" is "Password2".</summary>
    static Dictionary<string, string> Fields(Page p)
    {
        var d = new Dictionary<string, string>();
        // The label cell is followed by an input cell, and an img may precede the input (the
        // avatar row shows the current picture).
        foreach (Match m in Regex.Matches(p.Html, @"<td align=""right"">([^<]+)</td>\s*<td align=""left"">(?:<img[^>]*>)?<input[^>]*name=""([^""]+)"""))
            d[d.ContainsKey(m.Groups[1].Value) ? m.Groups[1].Value + "2" : m.Groups[1].Value] = m.Groups[2].Value;
        return d;
    }

    /// <summary>Saves the profile page in view: label => value ("" unchecks a box, as the control reads it); "Signature" is the rich text box.</summary>
    static Page SaveProfile(Browser b, Dictionary<string, string> values, (string Name, byte[] Data)? pic = null)
    {
        var f = Fields(b.Page);
        // A label that is not on the form makes f throw a KeyNotFoundException. Signature is
        // posted under its fixed name.
        var post = values.ToDictionary(v => v.Key == "Signature" ? "tbProfileSignature" : f[v.Key], v => v.Value);
        // The file goes under the Nickpic field's name. With no pic, no file is sent.
        return b.Post("Save", post, pic is { } p ? new Dictionary<string, (string, byte[])> { [f["Nickpic"]] = p } : null);
    }

    /// <summary>A guest follows the login block's "Register" link and saves the profile form.</summary>
    static Page Register(Browser b, string name, string password, string password2 = null, string email = "")
    {
        // Starting at the home page makes the login block's Register link available.
        b.Get();
        b.Click("Register");
        // Password2 defaults to the first password, so most callers post matching passwords.
        return SaveProfile(b, new() { ["Username"] = name, ["Password"] = password, ["Password2"] = password2 ?? password, ["Email"] = email });
    }

    /// <summary>The same user's next visit: a new session that has only the control's cookie.</summary>
    Browser NextVisit(Browser b)
    {
        var next = site.NewBrowser();
        foreach (Cookie c in b.Cookies.GetCookies(new Uri(site.Url)))
            if (c.Name == "ml-d-Discussions") next.Cookies.Add(c);
        return next;
    }

    /// <summary>A discussion started by the user with <paramref name="replies"/> replies; returns (discussion id, last post id).</summary>
    (string Did, string Pid) AddDiscussion(string userId, int replies = 0)
    {
        // The shared prefix ends after UserID, and body, time, PID and start flag are appended for
        // each row.
        var post = $"INSERT INTO Syvivik_Discussions_Posts (DiscussionID, CategoryID, UserID, Body, Timestamp, PID, IsDiscussionStart) VALUES (@d, 0, {userId}, ";
        // Every post has PID 0. LAST_INSERT_ID points at the last post inserted, which is the last
        // reply, or the start post when replies is 0. For example, replies: 2 inserts three posts,
        // and Pid is the second reply.
        var ids = site.Sql("INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Title, Status) VALUES (0, 'People topic', 'Open'); SET @d = LAST_INSERT_ID();"
            + post + "'start', NOW(), 0, 1);" + string.Concat(Enumerable.Repeat(post + "'reply', NOW(), 0, 0);", replies))
            + "SELECT @d, LAST_INSERT_ID();").Split('\t');
        return (ids[0], ids[1]);
    }

    [Fact]
    public void GuestRegisters_ThroughTheProfilePage_AndLogsInWithTheNewAccount()
    {
        var name = NewName("reg");
        using var b = site.NewBrowser();
        var home = Register(b, name, "pw1", email: name + "@example.org");
        Assert.True(home.IsLoggedIn(), home.ToString());
        Assert.Contains("Welcome " + name, home.Text);
        // After a successful registration the page leaves the profile form.
        Assert.DoesNotContain("uepp", home.Url.Query);
        // A registered user is type 3, approved, and has the password stored as it was typed.
        Assert.Equal($"3\tpw1\t{name}@example.org\t1", User(name, "UserTypeID, Password, Email, IsApproved"));

        using var again = site.NewBrowser();
        var page = again.Login(name, "pw1");
        Assert.True(page.IsLoggedIn(), page.ToString());
        Assert.Contains("Welcome " + name, page.Text);
    }

    [Fact]
    public void Registration_RefusesATakenNickname_AnEmptyPassword_TwoDifferentPasswords_AndNoName()
    {
        var users = site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_DUser");
        using var b = site.NewBrowser();
        // Every row is a registration that must be refused. The same browser is reused because
        // Register starts each time from the home page.
        foreach (var (name, pw, pw2, message) in new[] {
            ("admin", "x", "x", Taken), (NewName("e"), "", "", "Password cannot be empty"),
            (NewName("d"), "a", "b", "The 2 passwords are not identical"), ("", "a", "a", "username cannot be empty") })
        {
            var page = Register(b, name, pw, pw2);
            Assert.Contains(message, page.Text);
            // A refused registration stays on the profile form.
            Assert.Contains("ml-d-uepp=1", page.Url.Query);
            Assert.False(page.IsLoggedIn());
        }
        Assert.Equal(users, site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_DUser"));
    }

    [Fact]
    public void UserEditsProfile_PasswordEmailSignatureFlagsAndAvatar_ShownBesideTheirPosts()
    {
        var name = NewName("ed");
        using var b = site.NewBrowser();
        Register(b, name, "old");
        var id = UserId(name);
        var edit = b.Click("Edit Profile");
        // The edit form comes prefilled with the username.
        Assert.Equal(name, edit.Form[Fields(edit)["Username"]]);
        var home = SaveProfile(b, new()
        {
            ["Password"] = "new", ["Password2"] = "new", ["Email"] = "ed@example.org", ["Signature"] = $"<b>Sig {name}</b>",
            ["Get notified on reply to own posts"] = "", ["Remember my password"] = "on",
        }, ("me.png", Png));
        Assert.True(home.IsLoggedIn(), home.ToString());
        // The avatar name is read before the try so that the finally block can delete the file.
        var pic = User(name, "Nickpic");
        try
        {
            // NotifyOnReceivePersonalMessage and RememberUsername stay at 1, the values the
            // registration form saved.
            Assert.Equal($"new\ted@example.org\t<b>Sig {name}</b>\t0\t1\t1\t1", User(name,
                "Password, Email, Signature, NotifyOnReplyToOwnPosts, NotifyOnReceivePersonalMessage, RememberUsername, RememberPassword"));
            // The stored name is the user's id, then "_nickpic_", a word, and the upload's
            // extension.
            Assert.Matches($@"^{id}_nickpic_\w+\.png$", pic);
            Assert.Equal(Png, File.ReadAllBytes(Path.Combine(Nickpics, pic)));

            var again = b.Click("Edit Profile");
            Assert.False(again.Form.Find(Fields(again)["Get notified on reply to own posts"]).Checked);
            Assert.True(again.Form.Find(Fields(again)["Remember my password"]).Checked);

            var post = b.Get("?ml-d-did=" + AddDiscussion(id).Did);
            Assert.Contains($"src=\"/_syvivik/Discussions/Nickpics/{pic}\"", post.Html);
            Assert.Contains($"<b>Sig {name}</b>", post.Html);
            // The stored file is served from the site under the same name.
            Assert.Equal(200, b.Get("/_syvivik/Discussions/Nickpics/" + pic).Status);
            using var c = site.NewBrowser();
            Assert.True(c.Login(name, "new").IsLoggedIn());
        }
        finally { if (pic != "") File.Delete(Path.Combine(Nickpics, pic)); }
    }

    [Fact]
    public void ProfileRules_EmptyPasswordKeepsIt_TakenNameRefused_AvatarTypeAndSizeChecked_NewAvatarReplacesOld()
    {
        var name = NewName("pr");
        using var b = site.NewBrowser();
        Register(b, name, "keep");
        var id = UserId(name);
        b.Click("Edit Profile");
        // Three saves that must be refused: a taken name, a file that is not an image, and one
        // byte over 50 KB.
        foreach (var (values, file, message) in new (Dictionary<string, string>, (string, byte[])?, string)[] {
            (new() { ["Username"] = "admin", ["Email"] = "typed@example.org" }, null, Taken),
            (new() { ["Username"] = name }, ("me.txt", Png), "ERROR Nickpic MUST be either JPG, GIF or PNG file"),
            (new() { ["Username"] = name }, ("big.png", new byte[51201]), "Nickpic can be maximum 50 KB") })
        {
            var page = SaveProfile(b, values, file);
            Assert.Contains(message, page.Text);
            Assert.Contains("ml-d-uepp=1", page.Url.Query);
            // The refused page keeps every value that was typed.
            foreach (var (label, value) in values) Assert.Equal(value, page.Form[Fields(page)[label]]); // what was typed stays
        }
        // The user's name and password are unchanged, and no avatar was stored.
        Assert.Equal($"{name}\tkeep\t1", User(name, "Nickname, Password, Nickpic IS NULL"));

        // This save leaves the password field empty, which keeps the old password.
        SaveProfile(b, new() { ["Email"] = "kept@example.org" }, ("a.png", Png));
        Assert.Equal("keep\tkept@example.org", User(name, "Password, Email"));
        b.Click("Edit Profile");
        SaveProfile(b, new(), ("b.gif", Png));
        var pic = User(name, "Nickpic");
        // The stored name follows the upload's extension, even though the bytes are the same PNG.
        Assert.EndsWith(".gif", pic);
        // Exactly one file with the user's id prefix remains, so the new upload replaced the old
        // one.
        Assert.Equal(new[] { pic }, Directory.GetFiles(Nickpics, id + "_*").Select(Path.GetFileName));
        File.Delete(Path.Combine(Nickpics, pic));
    }

    [Fact]
    public void RememberPassword_TheCookieLogsTheUserInOnTheNextVisit()
    {
        var name = NewName("rm");
        using var b = site.NewBrowser();
        Register(b, name, "remembered");
        b.Click("Edit Profile");
        SaveProfile(b, new() { ["Remember my password"] = "on" });
        b.Logout();
        b.Login(name, "remembered");
        // Returns null when the cookie is absent.
        string Cookie(Browser x) => x.Cookies.GetCookies(new Uri(site.Url))["ml-d-Discussions"]?.Value;
        Assert.Contains("Password=", Cookie(b));
        Assert.DoesNotContain("remembered", Cookie(b)); // the password is not readable in the cookie
        using var next = NextVisit(b);
        var page = next.Get();
        Assert.True(page.IsLoggedIn(), page.ToString());
        Assert.Contains("Welcome " + name, page.Text);
        Assert.DoesNotContain("remembered", Cookie(next)); // nor after the login that the cookie made
    }

    [Fact]
    public void Remember_UsernameAloneFillsTheLoginBox_AndALogoutForgetsThePassword()
    {
        var name = NewName("ru");
        using var b = site.NewBrowser();
        Register(b, name, "pw"); // the form's defaults: remember the username, not the password
        b.Logout();
        using (var next = NextVisit(b))
        {
            var page = next.Get();
            Assert.False(page.IsLoggedIn());
            // The username is filled in from the cookie while the user stays logged out.
            Assert.Equal(name, page.Form[Steps.Username]);
        }
        b.Login(name, "pw");
        b.Click("Edit Profile");
        // With the password remembered, a later logout must still leave the next visit logged out,
        // keeping only the username (checked below).
        SaveProfile(b, new() { ["Remember my password"] = "on" });
        b.Logout();
        b.Login(name, "pw");
        b.Logout();
        using (var next = NextVisit(b))
        {
            var page = next.Get();
            Assert.False(page.IsLoggedIn(), page.ToString());
            Assert.Equal(name, page.Form[Steps.Username]);
        }
    }

    [Fact]
    public void UserList_LeadsToAUsersProfile_WithTheirTopicAndReplyCounts()
    {
        var name = NewName("up <i>") + "</i>"; // shown as the text it is
        using var b = site.NewBrowser();
        Register(b, name, "pw");
        var id = UserId(name);
        AddDiscussion(id, replies: 2);
        b.Get("?from=two%20words"); // the host page's own query value is kept as it was
        var list = b.Click("User List");
        // The kept value is re-encoded in the generated link, so the space appears as "+".
        Assert.Contains("from=two+words", list.Url.Query);
        Assert.Contains("User List User Type Nickname Admin admin", list.Text);
        var profile = b.Click(name);
        Assert.EndsWith($"ml-d-upp={id}", profile.Url.Query);
        Assert.Contains($"Nickname {name} User type Standard", profile.Text);
        Assert.Contains("PM " + name, profile.Text);
        // The name with its markup must not appear raw in the HTML.
        Assert.DoesNotContain(name, profile.Html);
        Assert.Contains("Topic count 1 Reply count 2", profile.Text);
    }

    [Fact]
    public void AdminMakesAUserModerator_AndTheUserMayThenDeleteReplies()
    {
        var name = NewName("ut");
        using var user = site.NewBrowser();
        Register(user, name, "pw");
        var id = UserId(name);
        var (_, reply) = AddDiscussion(id, replies: 1);
        // The delete URL answers with the bare message, so it is compared with the whole Html.
        Assert.Equal("You do not have access to delete this post", user.Get("?ml-d-dpid=" + reply).Html);

        using var admin = site.NewBrowser();
        admin.LoginAsAdmin();
        var profile = admin.Get($"?ml-d-ulp=1&ml-d-upp={id}");
        // The script call is checked on decoded HTML so that the encoded quotes compare as plain
        // ones.
        Assert.Contains($"ml.Discussions.ChangeUserType('Discussions1','Moderator',{id})", WebUtility.HtmlDecode(profile.Html));
        // The change call is appended to the profile's query and answers with a bare message.
        Assert.Equal("User have been changed", admin.Get(profile.Url.Query + $"&ml-d-cut=Moderator&ml-d-cut-uid={id}").Html);
        // Type 2 is what a Moderator is stored as.
        Assert.Equal("2", User(name, "UserTypeID"));
        Assert.Contains("User type Moderator", admin.Get(profile.Url.Query).Text);

        using var again = site.NewBrowser(); // the type is read at login
        again.Login(name, "pw");
        Assert.Equal("Post and it's child posts were deleted", again.Get("?ml-d-dpid=" + reply).Html);
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Posts WHERE ID = " + reply));
    }

    [Fact]
    public void UserType_OnlyAnAdminChangesIt_NotTheirOwn_AndAnAdministratorGetsTheAdminPages()
    {
        var name = NewName("ua");
        using var user = site.NewBrowser();
        Register(user, name, "pw");
        var id = UserId(name);
        using var guest = site.NewBrowser();
        // Neither the user acting on themselves nor a guest may change a type.
        Assert.Equal(NoRight, user.Get($"?ml-d-cut=Administrator&ml-d-cut-uid={id}").Html);
        Assert.Equal(NoRight, guest.Get($"?ml-d-cut=Administrator&ml-d-cut-uid={id}").Html);
        Assert.Equal("3", User(name, "UserTypeID"));
        // The profile of a standard user, seen by that user, has no change script.
        Assert.DoesNotContain("ChangeUserType", user.Get($"?ml-d-upp={id}").Html);

        using var admin = site.NewBrowser();
        admin.LoginAsAdmin();
        // The admin opens their own profile, id 1.
        var own = admin.Get("?ml-d-upp=1");
        Assert.Contains("Change to You cannot change your own user type", own.Text);
        Assert.DoesNotContain("ChangeUserType", own.Html);

        // Every call logs in with a fresh browser, because the type is read at login.
        Page LoginAgain() { using var b = site.NewBrowser(); return b.Login(name, "pw"); }
        try
        {
            Assert.Equal("User have been changed", admin.Get($"?ml-d-upp={id}&ml-d-cut=Administrator&ml-d-cut-uid={id}").Html);
            // When the user is already an Administrator, that choice is rendered disabled.
            Assert.Matches(@"disabled=""disabled""[^>]*>Administrator</a>", admin.Get($"?ml-d-upp={id}").Html);
            var home = LoginAgain();
            Assert.Equal("/Default.aspx?ml-d-acp=1", home.Link("Configuration"));
            Assert.Equal("1", User(name, "UserTypeID"));
        }
        finally { admin.Get($"?ml-d-upp={id}&ml-d-cut=Standard&ml-d-cut-uid={id}"); }
        Assert.Equal("3", User(name, "UserTypeID"));
        // Link throws a KeyNotFoundException when the page has no such link, so this checks that
        // Configuration is gone.
        Assert.Throws<KeyNotFoundException>(() => LoginAgain().Link("Configuration"));
    }

    /// <summary>Runs <paramref name="check"/> with each stored start date, with more than three users; restores Started.</summary>
    void WithStarted(IEnumerable<string> values, Action<string, Page> check)
    {
        using var b = site.NewBrowser();
        b.Get(); // a first render stores the start date when there is none (while there are at most three users)
        var started = site.Sql("SELECT COALESCE(Started, '') FROM Syvivik_Discussions_Configure");
        // A start date must be stored before it can be saved and restored.
        Assert.NotEqual("", started);
        // Adds users until there are more than three. For example, with 2 users the loop adds two,
        // ending at 4. These users stay in the database.
        for (var n = int.Parse(site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_DUser")); n <= 3; n++)
            site.Sql($"INSERT INTO Syvivik_Discussions_DUser (Nickname, Password) VALUES ('{NewName("trial")}', 'x')");
        try
        {
            foreach (var value in values)
            {
                // The value is stored exactly as given, including "" and "not-a-date".
                site.Sql($"UPDATE Syvivik_Discussions_Configure SET Started = '{value}'");
                check(value, b.Get());
            }
        }
        finally { site.Sql($"UPDATE Syvivik_Discussions_Configure SET Started = '{started}'"); }
        // Once Started is restored, the page must render normally again.
        Assert.DoesNotContain(Expired, b.Get().Text);
    }

    [Fact]
    public void TrialLicence_PastThirtyDaysFromTheStoredStart_RenderShowsTheExpiredMessage()
    {
        // 31 days before today is past the limit.
        WithStarted([Trial.Encrypt(DateTime.Today.AddDays(-31))], (_, page) =>
        {
            Assert.Equal(200, page.Status);
            Assert.Contains(Expired, page.Text);
            Assert.False(page.HasId("Discussions1-divMenu") || page.ShowsLoginBlock(), page.ToString());
        });
    }

    [Fact]
    public void TrialLicence_DayTwentyNineRuns_DayThirtyAFutureStartNoStartOrAnUnreadableOneHaveExpired()
    {
        // The expected outcome for each stored value: today, 29 days ago and tomorrow still run;
        // 30 days ago, two days ahead, an empty value and an unreadable one count as expired.
        var cases = new Dictionary<string, bool>
        {
            [Trial.Encrypt(DateTime.Today)] = false, [Trial.Encrypt(DateTime.Today.AddDays(-29))] = false,
            [Trial.Encrypt(DateTime.Today.AddDays(1))] = false, [Trial.Encrypt(DateTime.Today.AddDays(-30))] = true,
            [Trial.Encrypt(DateTime.Today.AddDays(2))] = true, [""] = true, ["not-a-date"] = true,
        };
        WithStarted(cases.Keys, (value, page) =>
        {
            Assert.True(cases[value] == page.Text.Contains(Expired), value + ": " + page);
            // The menu div is present exactly when the licence has not expired.
            Assert.Equal(!cases[value], page.HasId("Discussions1-divMenu"));
        });
    }
}
