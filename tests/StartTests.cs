/*
 * Drives the running forum through a browser helper and checks three things: the home page, the
 * admin login and logout, and the trial start date stored in the database. All tests share one
 * Site fixture through an xUnit collection, so they use the same host and database. Each test
 * opens and disposes its own browser, so login state does not carry from one test to the next.
 */
using Xunit;

namespace Syvivik.Tests;

/// <summary>The forum runs in its host on MariaDB; its home page, the login, the trial licence.</summary>
[Collection(SiteCollection.Name)]
public class StartTests(Site site)
{
    [Fact]
    public void ForumHomeOpens_WithNameSmartMenuAndLoginBlock()
    {
        using var b = site.NewBrowser();
        var page = b.Get();
        Assert.True(page.Status == 200, page + "\n" + site.Tail("fastcgi.log"));
        Assert.Contains("<span class=\"Discussions1-header-pageTitle\">Discussions</span>", page.Html);
        Assert.True(page.HasId("Discussions1-divMenu") && page.HasId("Discussions1-trMenu-0"), "no Smart menu:\n" + page);
        Assert.True(page.ShowsLoginBlock(), "no login block:\n" + page);
        Assert.Equal("password", page.Form.Find(Steps.Password).Type);
        // The view state is base64, so decoding it as UTF-8 lets the test search it as plain text
        // for a password key.
        var state = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(page.Form["__VIEWSTATE"]));
        Assert.DoesNotContain("Pwd=", state); // the connection string (and SMTP password) are not readable in the page
    }

    [Fact]
    public void AdminLogsIn_WrongPasswordIsRefused_LogoutReturnsLoginBlock()
    {
        using var b = site.NewBrowser();
        // The refused attempt runs first in the same browser, so the admin/admin login below
        // follows a failure in that session.
        var refused = b.Login("admin", "wrong");
        Assert.False(refused.IsLoggedIn());
        Assert.Contains(Steps.LoginFailed, refused.Text);
        // The regex ties the error text to the login error element, not just to any place in the
        // page.
        Assert.Matches("class=\"Discussions1-user-loginErrorMessage\"[^>]*>" + Steps.LoginFailed, refused.Html);

        var home = b.Login("admin", "admin");
        Assert.True(home.IsLoggedIn(), "no logout button after admin/admin:\n" + home);
        Assert.False(home.ShowsLoginBlock());
        Assert.Contains("admin", home.Text);
        // A fresh GET shows that the session kept the login, beyond the response to the login
        // itself.
        Assert.True(b.Get().IsLoggedIn(), "the login did not last to the next request");

        var after = b.Logout();
        Assert.True(after.ShowsLoginBlock(), "no login block after logout:\n" + after);
        Assert.False(b.Get().IsLoggedIn());
    }

    [Fact]
    public void FreshInstall_ShowsTheForum_AndStoresTheTrialStart()
    {
        using var b = site.NewBrowser();
        var page = b.Get();
        Assert.DoesNotContain("Trial License have expired", page.Text);
        Assert.True(page.HasId("Discussions1-divMenu"), page.ToString());
        var started = site.Sql("SELECT COALESCE(Started, '') FROM Syvivik_Discussions_Configure");
        Assert.NotEqual("", started);
        // Started is decrypted and must parse exactly as yyyy-MM-dd; any other form makes
        // ParseExact throw and fails the test.
        var day = DateTime.ParseExact(Trial.Decrypt(started), "yyyy-MM-dd", null);
        Assert.InRange(day, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1)); // today (a run may span midnight)
        // Exactly one configuration row must exist, so loading pages did not insert a second one.
        Assert.Equal("1", site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Configure"));
    }
}
