using Xunit;

namespace Syvivik.Tests;

/// <summary>What users do again and again, written once. The control's own names: see src/Discussions.StandardForumMenu.cs (WriteHeader).</summary>
public static class Steps
{
    // The login controls have no ID of their own (names like ctl30): they are found by css class and alt text.
    public const string Username = "-user-login-username", Password = "-user-login-password";
    public const string LoginButton = "Login", LogoutButton = "Logout";
    public const string LoginFailed = "Nickname or Password not correct"; // Discussions.DUserAndUtils.cs Login()

    /// <summary>Opens <paramref name="url"/> (the forum home by default) and logs in there; returns the page after the redirect.</summary>
    public static Page Login(this Browser b, string user, string password, string url = "")
    {
        b.Get(url);
        // The hints match by css class (fields) and alt text (button) on the form of the page just
        // loaded.
        return b.Post(LoginButton, new Dictionary<string, string> { [Username] = user, [Password] = password });
    }

    public static Page LoginAsAdmin(this Browser b, string url = "")
    {
        var page = b.Login("admin", "admin", url);
        Assert.True(page.IsLoggedIn(), "admin/admin did not log in:\n" + page);
        return page;
    }

    /// <summary>Clicks the logout button of the current page.</summary>
    public static Page Logout(this Browser b) => b.Post(LogoutButton);

    /// <summary>
    /// Logged in means the page offers the logout button.
    /// </summary>
    public static bool IsLoggedIn(this Page p) => p.Form?.TryFind(LogoutButton) != null;
    /// <summary>
    /// A login block needs all three controls.
    /// </summary>
    public static bool ShowsLoginBlock(this Page p) =>
        p.Form?.TryFind(Username) != null && p.Form.TryFind(Password) != null && p.Form.TryFind(LoginButton) != null;
}
