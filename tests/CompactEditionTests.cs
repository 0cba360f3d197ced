using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Syvivik.Tests;

/// <summary>
/// The forum on its default database, the built-in Compact Edition (example/CompactEdition.aspx sets no
/// database). The control copies its embedded Syvivik.Discussions.sdf to _syvivik/Discussions under the site and
/// works on that file through the SqlServerCe stand-in (stubs/SqlServerCe.cs, SQLite underneath).
/// </summary>
[Collection(SiteCollection.Name)]
public class CompactEditionTests(Site site)
{
    const string PageUrl = "CompactEdition.aspx";
    /// <summary>
    /// This is the folder the control copies its database to, under the example site.
    /// </summary>
    static readonly string Folder = Path.Combine(Site.Root, "example", "_syvivik", "Discussions");
    static readonly string DatabaseFile = Path.Combine(Folder, "Syvivik.Discussions.sdf");

    // The file lives in the site's folder, not in the run's state folder: the first test of a run removes what an
    // earlier run left, so the control installs its embedded copy again (admin/admin, no discussions).
    static readonly Lazy<bool> Fresh = new(() =>
    {
        // The SQLite journal goes too, so a leftover one is not taken as belonging to the new
        // file.
        foreach (var f in new[] { DatabaseFile, DatabaseFile + "-journal" })
            if (File.Exists(f)) File.Delete(f);
        return true;
    });

    static string FileText()
    {
        // The site may hold the file open. Without these sharing flags the read would fail.
        using var fs = new FileStream(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var ms = new MemoryStream();
        fs.CopyTo(ms);
        // SQLite stores the text as UTF-8, so the ASCII titles can be found in the decoded bytes.
        return Encoding.UTF8.GetString(ms.ToArray());
    }

    [Fact]
    public void HomeOpens_AndTheControlInstallsItsDatabaseFile()
    {
        _ = Fresh.Value;
        using var b = site.NewBrowser();
        var page = b.Get(PageUrl);
        // The FastCGI log tail explains a server-side failure.
        Assert.True(page.Status == 200, page + "\n" + site.Tail("fastcgi.log"));
        Assert.DoesNotContain("Trial License have expired", page.Text);
        Assert.Contains("<span class=\"Discussions1-header-pageTitle\">Discussions</span>", page.Html);
        Assert.True(page.HasId("Discussions1-divMenu") && page.HasId("Discussions1-trMenu-0"), "no Smart menu:\n" + page);
        Assert.True(page.ShowsLoginBlock(), "no login block:\n" + page);

        Assert.True(File.Exists(DatabaseFile), "no " + DatabaseFile);
        // Every SQLite database file begins with this 16-byte header.
        Assert.StartsWith("SQLite format 3\0", FileText()); // the stand-in's form of an .sdf
    }

    [Fact]
    public void AdminLogsIn_WrongPasswordIsRefused()
    {
        _ = Fresh.Value;
        using var b = site.NewBrowser();
        // A failed login stays on the page, which shows the failure message.
        var refused = b.Login("admin", "wrong", PageUrl);
        Assert.False(refused.IsLoggedIn());
        Assert.Contains(Steps.LoginFailed, refused.Text);

        var home = b.Login("admin", "admin", PageUrl);
        Assert.True(home.IsLoggedIn(), "admin/admin did not log in on the Compact Edition page:\n" + home + "\n" + site.Tail("fastcgi.log"));
        Assert.EndsWith("/" + PageUrl, home.Url.AbsolutePath);
        // A fresh request shows the login was kept in the session, not only on the response to the
        // post.
        Assert.True(b.Get(PageUrl).IsLoggedIn(), "the login did not last to the next request");
    }

    [Fact]
    public void NewDiscussion_AndAReply_AreStoredInTheCompactEditionFile()
    {
        _ = Fresh.Value;
        var id = Guid.NewGuid().ToString("N")[..8];
        string title = "CE topic " + id, body = "CE first post " + id, reply = "CE reply " + id;
        using var b = site.NewBrowser();
        b.LoginAsAdmin(PageUrl);

        var form = b.Click("New Discussion");
        Assert.True(form.Status == 200 && form.Text.Contains("Add Discussion"), form + "\n" + site.Tail("fastcgi.log"));
        // The title box has no id or class of its own: it is the text input in the row with id trTitle.
        var titleField = Regex.Match(form.Html, @"id=""trTitle"".*?<input[^>]*\bname=""([^""]+)""", RegexOptions.Singleline).Groups[1].Value;
        Assert.NotEqual("", titleField);
        var discussion = b.Post("Save", new Dictionary<string, string> { [titleField] = title, ["tbAddNewDiscussionBody"] = body });
        Assert.True(discussion.Status == 200, discussion + "\n" + site.Tail("fastcgi.log"));
        // The save redirects to the new discussion, whose id is in the query.
        var did = Regex.Match(discussion.Url.Query, @"ml-d-did=(\d+)").Groups[1].Value;
        Assert.True(did != "", "no discussion page after saving: " + discussion.Url + "\n" + discussion);
        Assert.Contains(title, discussion.Text);
        Assert.Contains(body, discussion.Text);

        // Reply to the first post: its link carries ml-d-anr=1 and the post id (ml-d-ppid).
        var replyLink = Regex.Match(discussion.Html, @"href=""([^""]*ml-d-anr=1[^""]*ml-d-ppid=\d+[^""]*)""").Groups[1].Value;
        Assert.True(replyLink != "", "no reply link:\n" + discussion);
        // The href is HTML-encoded (&amp;), so it is decoded before it is requested.
        var replyForm = b.Get(System.Net.WebUtility.HtmlDecode(replyLink));
        Assert.NotNull(replyForm.Form?.TryFind("tbAddNewReplyBody"));
        var after = b.Post("Save", new Dictionary<string, string> { ["tbAddNewReplyBody"] = reply });
        Assert.True(after.Status == 200, after + "\n" + site.Tail("fastcgi.log"));
        Assert.Contains("ml-d-did=" + did, after.Url.Query);
        Assert.Contains(body, after.Text);
        Assert.Contains(reply, after.Text);
        // Ordinal positions show the reply shown after the first post.
        Assert.True(after.Text.IndexOf(body, StringComparison.Ordinal) < after.Text.IndexOf(reply, StringComparison.Ordinal),
            "the reply is not after the first post:\n" + after);

        // The home page lists the discussion, and the rows are in the Compact Edition file, not in MariaDB.
        Assert.Contains(title, b.Get(PageUrl).Text);
        var file = FileText();
        // Finding the strings in the raw file shows the rows were written to the Compact Edition
        // file.
        Assert.Contains(title, file);
        Assert.Contains(reply, file);
    }
}
