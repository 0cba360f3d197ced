/*
 * Drives the forum's admin configuration, edit-discussion and search pages over HTTP. Each test
 * seeds its rows straight into the database with site.Sql, then uses a browser from
 * site.NewBrowser to get pages and post forms. Field names are looked up on each fetched page
 * instead of being written into the test. Results are checked both in the returned page and in the
 * tables. The configuration test resets its setting in a finally block, so other tests on the same
 * site see the default again.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Syvivik.Tests;

/// <summary>The admin configuration (acp), edit discussion (aed) and search (st) pages.</summary>
[Collection(SiteCollection.Name)]
public class AdminPagesTests(Site site)
{
    /// <summary>Adds a discussion (and its first post) to a category; returns (discussion id, post id).</summary>
    (string Did, string Pid) AddDiscussion(string categoryId, string title, string body)
    {
        // The batch keeps the new discussion's id in @d so the start post (IsDiscussionStart 1)
        // can point to it. The final SELECT returns both ids as one tab-separated row, e.g.
        // "12\t40" gives ("12", "40").
        var ids = site.Sql($"INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Title, Status) VALUES ({categoryId}, '{title}', 'Open');"
            + "SET @d = LAST_INSERT_ID();"
            + $"INSERT INTO Syvivik_Discussions_Posts (DiscussionID, CategoryID, UserID, Body, Timestamp, IsDiscussionStart) VALUES (@d, {categoryId}, 1, '{body}', NOW(), 1);"
            + "SELECT @d, LAST_INSERT_ID();").Split('\t');
        return (ids[0], ids[1]);
    }

    /// <summary>
    /// A category with PID 0, returned as the id text that LAST_INSERT_ID gives.
    /// </summary>
    string AddCategory(string title) =>
        site.Sql($"INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, '{title}'); SELECT LAST_INSERT_ID();");

    /// <summary>The name of the (ctlNN) field in the configuration row tr{row}.</summary>
    static string FieldIn(Page p, string row) => Regex.Match(p.Html, $"<tr id=\"tr{row}\">.*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// Sets who may reply through the configuration form, then checks from a guest session whether
    /// the reply form appears.
    /// </summary>
    [Fact]
    public void AdminConfig_RepliesByAdminsOnly_GuestGetsNoReplyForm()
    {
        var (did, _) = AddDiscussion("0", "Config topic", "config");
        using var admin = site.NewBrowser();
        using var guest = site.NewBrowser();
        admin.LoginAsAdmin();
        void SetRepliesBy(string who)
        {
            // The configuration page is fetched before each save because the field's generated
            // name is read from it.
            var page = admin.Get("?ml-d-acp=1");
            var after = admin.Post("btnAdminConfigSave", new Dictionary<string, string> { [FieldIn(page, "RepliesCanBeAddedBy")] = who });
            // A successful save redirects away from the configuration page, so ml-d-acp disappears
            // from the query.
            Assert.DoesNotContain("ml-d-acp", after.Url.Query);
            Assert.Equal(who, admin.Get("?ml-d-acp=1").Form[FieldIn(admin.Page, "RepliesCanBeAddedBy")]);
        }
        try
        {
            Assert.Equal("", guest.Get("?ml-d-acp=1").Url.Query); // guests are sent back to the forum
            SetRepliesBy("Guests");
            Assert.Contains("add-new-reply", guest.Get($"?ml-d-did={did}&ml-d-anr=1").Html);
            SetRepliesBy("Admins");
            // The choice must also be stored in the database, not only shown back in the form.
            Assert.Equal("Admins", site.Sql("SELECT RepliesCanBeAddedBy FROM Syvivik_Discussions_Configure"));
            var page = guest.Get($"?ml-d-did={did}&ml-d-anr=1");
            Assert.DoesNotContain("add-new-reply", page.Html);
            Assert.Contains("Please login to reply", page.Text);
        }
        finally { site.Sql("UPDATE Syvivik_Discussions_Configure SET RepliesCanBeAddedBy = NULL"); } // the default (Comments mode: guests)
    }

    /// <summary>
    /// Moves a discussion between two fresh categories and closes it, after first checking that an
    /// empty title is refused.
    /// </summary>
    [Fact]
    public void EditDiscussion_MovesItToAnotherCategory_AndClosesIt()
    {
        var (from, to) = (AddCategory("Edit from"), AddCategory("Edit to"));
        var (did, _) = AddDiscussion(from, "Edit me", "edit");
        using var admin = site.NewBrowser();
        admin.LoginAsAdmin();
        var page = admin.Get($"?ml-d-cid={from}&ml-d-aed={did}");
        var title = FieldIn(page, "Title");
        Assert.Equal("Edit me", page.Form[title]);
        Assert.Equal(from, page.Form.Fields.Single(f => f.Name == "category" && f.Checked).Value);

        // The refused save stays on the edit page, so the Status field name is taken from this
        // response for the next post.
        var failed = admin.Post("Save", new Dictionary<string, string> { [title] = "" });
        Assert.Contains("Title cannot be empty", failed.Text);

        var saved = admin.Post("Save", new Dictionary<string, string>
        { [title] = "Edited", [FieldIn(failed, "Status")] = "Closed", ["category"] = to });
        Assert.DoesNotContain("ml-d-aed", saved.Url.Query);
        Assert.Equal($"{to}\tEdited\tClosed", site.Sql($"SELECT CategoryID, Title, Status FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));
        // DISTINCT yields a single value only if every post of the discussion was moved along with
        // the discussion.
        Assert.Equal(to, site.Sql($"SELECT DISTINCT CategoryID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}"));
    }

    [Fact]
    public void Search_FindsThePostByAWordOfItsBody_AndAnEmptySearchAsksForText()
    {
        // The random suffix makes the word match only the post written in this run.
        var word = "zq" + Guid.NewGuid().ToString("N")[..8];
        var (did, hit) = AddDiscussion("0", "Search topic", $"<p>Here is {word} &amp; more</p>");
        var (_, miss) = AddDiscussion("0", "Other topic", "<p>Nothing to see</p>");
        using var b = site.NewBrowser();
        b.Get();
        // The trailing space in the search text must not stop the match.
        var found = b.Post("Search", new Dictionary<string, string> { ["-search-textbox-frontpage"] = word + " " });
        Assert.True(found.HasId("trSearchResult" + hit), found.ToString());
        Assert.False(found.HasId("trSearchResult" + miss));
        Assert.Contains($"-search-result-item-highlight\">{word}</span>", found.Html);
        // The result links to the discussion and marks the matching post through ml-d-mpids.
        Assert.Equal($"/Default.aspx?ml-d-did={did}&ml-d-mpids={hit}", found.Link("Search topic"));

        // An empty search sent from the search page returns a normal page with a prompt and no
        // result rows.
        var empty = b.Post("Search", new Dictionary<string, string> { ["-search-textbox-searchpage"] = "" });
        Assert.Equal(200, empty.Status);
        Assert.Contains("Please enter a text to search for", empty.Text);
        Assert.DoesNotContain("trSearchResult", empty.Html);
    }
}
