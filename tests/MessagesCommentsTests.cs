/*
 * Drives the forum control through browser sessions to check personal messages and page comments,
 * while seeding and inspecting rows directly with site.Sql. User, Ann and Bert create the test
 * users idempotently, and AddPm and AddThread insert messages and discussions. WithArticleFree and
 * WithConfig change shared database state inside try/finally and put it back, because every test
 * in the collection uses the same site. Controls without an ID are located through FieldAfter and
 * Href. The tests compare page Text against Html to tell escaped output from raw markup, and they
 * judge redirects by the query string of the final URL.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Syvivik.Tests;

/// <summary>Personal messages (pmw, pml, pmr, pmd) and the Comments mode (Comments.aspx, hpcl, hpce).</summary>
[Collection(SiteCollection.Name)]
public class MessagesCommentsTests(Site site)
{
    /// <summary>
    /// Tests that touch tracks with this ident run inside WithArticleFree, so that at most one
    /// track holds it while they run.
    /// </summary>
    const string Article = "example-article"; // mlPageIdent of example/Comments.aspx
    const string ReplyBody = "Comments1_tbAddNewReplyBody", PmBody = "Discussions1_tbPMBody";

    /// <summary>A standard user (type 3, password "pw"), added once; its id. A page is rendered first, so that the
    /// trial start is stored while there are still few users (with more than three the days count from it).</summary>
    string User(string nick, bool notify)
    {
        // The browser is disposed straight away, because only the side effect of rendering is
        // needed.
        using (var b = site.NewBrowser()) b.Get();
        // The WHERE NOT EXISTS guard means a repeated call adds no second row, and the final
        // SELECT returns the id in either case. The notify flag lands in
        // NotifyOnReceivePersonalMessage.
        return site.Sql("INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, Email, RegisterTime, NotifyOnReceivePersonalMessage, IsApproved)"
            + $" SELECT 3, '{nick}', 'pw', '{nick}@example.test', NOW(), {(notify ? 1 : 0)}, 1 FROM DUAL"
            + $" WHERE NOT EXISTS (SELECT 1 FROM Syvivik_Discussions_DUser WHERE Nickname = '{nick}');"
            + $"SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = '{nick}';");
    }

    /// <summary>
    /// Every read runs User again. Ann gets mail for new personal messages and Bert does not, and
    /// the no-mail test depends on Bert's 0.
    /// </summary>
    string Ann => User("pmann", true);
    string Bert => User("pmbert", false);

    /// <summary>
    /// Viewed is set to 0 so the message counts as new. The body is "&lt;p&gt;body of " plus the
    /// title, which the read test looks for. LAST_INSERT_ID returns the new message's id.
    /// </summary>
    string AddPm(string from, string to, string title) => site.Sql("INSERT INTO Syvivik_Discussions_PersonalMessages (Title, Body, TargetUserID, SourceUserID, Timestamp, Viewed)"
        + $" VALUES ('{title}', '<p>body of {title}</p>', {to}, {from}, NOW(), 0); SELECT LAST_INSERT_ID();");

    /// <summary>A discussion with one post by <paramref name="userId"/>: a comment track when a PageIdent is given; returns its id.</summary>
    string AddThread(string pageIdent, string userId, string body)
    {
        // A null pageIdent yields a forum thread in category 0 with a NULL PageIdent. A given
        // ident yields a comment track in category -1, detached from the forum. For example,
        // AddThread(null, …) picks ("0", "NULL").
        var (cid, ident) = pageIdent == null ? ("0", "NULL") : ("-1", $"'{pageIdent}'");
        // The post is tied to the new discussion through the session variable @d and is flagged as
        // the opening post. The title is "Track " plus the ident, which is the text the Page
        // Comments list test matches.
        return site.Sql($"INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Title, PageIdent, Status) VALUES ({cid}, 'Track {pageIdent}', {ident}, 'Open');"
            + "SET @d = LAST_INSERT_ID();"
            + $"INSERT INTO Syvivik_Discussions_Posts (DiscussionID, CategoryID, UserID, Body, Timestamp, IsDiscussionStart) VALUES (@d, {cid}, {userId}, '{body}', NOW(), 1);"
            + "SELECT @d;");
    }

    /// <summary>Runs <paramref name="test"/> with no track on the article (one that is there is parked and put back after).</summary>
    void WithArticleFree(Action test)
    {
        // The id is read before the rename so that this same row can get the ident back
        // afterwards. An empty result means no track was there.
        var parked = site.Sql($"SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = '{Article}'");
        // Prefixing the row's own ID keeps the renamed idents unique, so the article starts the
        // test with no track.
        site.Sql($"UPDATE Syvivik_Discussions_Discussions SET PageIdent = CONCAT('parked-', ID) WHERE PageIdent = '{Article}'");
        try { test(); }
        finally
        {
            // A track created for the article during the test is moved aside first, so the parked
            // row can take the ident back without two rows sharing it. For example, a new track
            // with ID 57 becomes "was-article-57".
            site.Sql($"UPDATE Syvivik_Discussions_Discussions SET PageIdent = CONCAT('was-article-', ID) WHERE PageIdent = '{Article}'");
            if (parked != "") site.Sql($"UPDATE Syvivik_Discussions_Discussions SET PageIdent = '{Article}' WHERE ID = {parked}");
        }
    }

    /// <summary>Runs <paramref name="test"/> with a Configure column set, then puts the old value back.</summary>
    void WithConfig(string column, string value, Action test)
    {
        // QUOTE turns the stored value into an SQL literal, such as 'Never' with its quotes, and
        // COALESCE turns NULL into the bare word NULL. Either form can be pasted straight into the
        // restoring UPDATE, just as callers pass value as a literal.
        var old = site.Sql($"SELECT COALESCE(QUOTE({column}), 'NULL') FROM Syvivik_Discussions_Configure");
        site.Sql($"UPDATE Syvivik_Discussions_Configure SET {column} = {value}");
        try { test(); }
        finally { site.Sql($"UPDATE Syvivik_Discussions_Configure SET {column} = {old}"); }
    }

    /// <summary>The name of the first field after <paramref name="marker"/> (for controls without an ID).</summary>
    static string FieldAfter(Page p, string marker) =>
        Regex.Match(p.Html, Regex.Escape(marker) + ".*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>The first link whose href ends in <paramref name="end"/> (image links have no text).</summary>
    static string Href(Page p, string end) =>
        WebUtility.HtmlDecode(Regex.Match(p.Html, $@"href=""([^""]*{Regex.Escape(end)})[#""]").Groups[1].Value);

    /// <summary>
    /// Matches both "(3 new messages)" and "(1 new message)". When neither appears, the group is
    /// empty and int.Parse throws a FormatException.
    /// </summary>
    static int NewCount(Page p) => int.Parse(Regex.Match(p.Text, @"\((\d+) new messages?\)").Groups[1].Value);

    /// <summary>
    /// Adds six hex characters from a new Guid so that titles and idents from different runs do not
    /// collide in the shared database.
    /// </summary>
    static string Unique(string s) => s + Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// The Title box has no ID, so its name is taken from the first field after the Title label
    /// row. The form is posted from the browser's current page.
    /// </summary>
    Page WritePm(Browser b, string title, string body) =>
        b.Post("Save", new Dictionary<string, string> { [FieldAfter(b.Page, "<tr><td>Title</td></tr>")] = title, [PmBody] = body });

    // ---- personal messages ----

    [Fact]
    public void PmWrite_FromTheProfile_StoresTheMessage_AndMailsTheReceiver()
    {
        // Reading both properties before logging in makes sure both users exist.
        var (ann, bert) = (Ann, Bert);
        using var b = site.NewBrowser();
        Assert.True(b.Login("pmbert", "pw").IsLoggedIn());
        b.Click("User List");
        Assert.Contains("User Profile", b.Click("pmann").Text);
        Assert.Contains("Send personal message to pmann", b.Click("PM pmann").Text);
        var title = Unique("Hello <b>") + "</b>";
        var after = WritePm(b, title, "<p>See you at noon</p>");
        // The save redirects back to the profile the PM link was on, which carries Ann's id.
        Assert.Equal($"?ml-d-ulp=1&ml-d-upp={ann}", after.Url.Query); // back on the profile it was written from
        // The title is stored with its markup as typed, the body is stored unchanged, and the
        // message starts unread. Columns come back separated by tabs.
        Assert.Equal($"{bert}\t<p>See you at noon</p>\t0", site.Sql($"SELECT SourceUserID, Body, Viewed FROM Syvivik_Discussions_PersonalMessages WHERE TargetUserID = {ann} AND Title = '{title}'"));
        // the title is text in the mail's HTML
        var mail = site.WaitForMail(m => m.Contains("X-RcptTo: pmann@example.test") && m.Contains(WebUtility.HtmlEncode(title)));
        // The mail check matches the HTML-encoded title, so the title must appear as text in the
        // mail.
        Assert.Contains("new personal message to you from pmbert", mail);
    }

    [Fact]
    public void PmList_ShowsTheMessageNew_ReadingMarksItRead()
    {
        var title = Unique("Unread <i>") + "</i>";
        var id = AddPm(Bert, Ann, title);
        using (var bert = site.NewBrowser()) // only the receiver reads it
        {
            bert.Login("pmbert", "pw");
            // Bert asking for a message addressed to Ann gets no body.
            Assert.DoesNotContain("body of", bert.Get("?ml-d-pmr=" + id).Text);
            // The refused read must not mark the message as read.
            Assert.Equal("0", site.Sql($"SELECT Viewed FROM Syvivik_Discussions_PersonalMessages WHERE ID = {id}"));
        }
        using var b = site.NewBrowser();
        var home = b.Login("pmann", "pw");
        var list = b.Click("Personal Messages");
        var unread = NewCount(list);
        // Other tests also leave unread messages for Ann, so only a range is checked here, and the
        // later check is relative to this count.
        Assert.InRange(unread, 1, 99);
        // The count in the header is checked on the page returned by the login.
        Assert.Contains($"Messages ({unread} new)", home.Text); // the header's count
        Assert.Contains("From pmbert", list.Text);
        Assert.Contains(title, list.Text);
        // The raw title must not be in the HTML, meaning the list HTML-encodes it.
        Assert.DoesNotContain(title, list.Html);

        var read = b.Get(Href(list, "ml-d-pmr=" + id));
        Assert.Contains(title, read.Text);
        Assert.Contains(WebUtility.HtmlEncode(title), read.Html); // the label as text
        Assert.Contains("<p>body of " + title + "</p>", read.Html); // the body as the HTML it is
        Assert.Equal("1", site.Sql($"SELECT Viewed FROM Syvivik_Discussions_PersonalMessages WHERE ID = {id}"));
        // Reading one message lowers the count by exactly one. The list link is taken from the
        // read page.
        Assert.Equal(unread - 1, NewCount(b.Get(Href(read, "ml-d-pml=1"))));
    }

    [Fact]
    public void PmDelete_RemovesTheMessageFromListAndDatabase()
    {
        var title = Unique("Delete me ");
        var id = AddPm(Bert, Ann, title);
        using (var bert = site.NewBrowser()) // only the receiver deletes it
        {
            bert.Login("pmbert", "pw");
            // Bert requests the delete URL for Ann's message, and the row must survive it.
            bert.Get("?ml-d-pml=1&ml-d-pmd=" + id);
            Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_PersonalMessages WHERE ID = {id}"));
        }
        using var b = site.NewBrowser();
        b.Login("pmann", "pw");
        Assert.Contains(title, b.Get("?ml-d-pml=1").Text);
        // The delete link redirects back to the bare message list.
        var after = b.Get(Href(b.Page, "ml-d-pmd=" + id));
        Assert.Equal("?ml-d-pml=1", after.Url.Query);
        Assert.DoesNotContain(title, after.Text);
        Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_PersonalMessages WHERE ID = {id}"));
    }

    [Fact]
    public void PmWrite_EmptyTitleOrBodyIsRefused_CancelLeaves_NoMailWithoutTheFlag()
    {
        var (ann, bert) = (Ann, Bert);
        using var b = site.NewBrowser();
        b.Login("pmann", "pw");
        b.Get($"?ml-d-pmw={bert}");
        var count = site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_PersonalMessages");
        // A whitespace title and an empty paragraph both count as empty, and both errors appear at
        // once while the page stays on the write form.
        var refused = WritePm(b, " ", "<p> </p>");
        Assert.Contains("ml-d-pmw=" + bert, refused.Url.Query);
        Assert.Contains("Title cannot be empty", refused.Text);
        Assert.Contains("Message cannot be empty", refused.Text);
        Assert.Equal(count, site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_PersonalMessages"));
        // Cancel leads back to the page with no query at all.
        Assert.Equal("", b.Post("Cancel").Url.Query);

        var title = Unique("No mail ");
        b.Get($"?ml-d-pmw={bert}");
        WritePm(b, title, "<p>quiet</p>");
        Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_PersonalMessages WHERE TargetUserID = {bert} AND Title = '{title}'"));
        using var c = site.NewBrowser(); // a mail that must come after, so the one that must not has had its time
        c.Login("pmbert", "pw");
        c.Get($"?ml-d-pmw={ann}");
        var marker = Unique("Marker ");
        WritePm(c, marker, "<p>mail</p>");
        // Ann has notifications on, so her mail arrives after any mail Bert's message might have
        // caused. Only then is Bert's inbox checked.
        site.WaitForMail(m => m.Contains(marker));
        Assert.DoesNotContain(site.Mails(), m => m.Contains("X-RcptTo: pmbert@"));
    }

    [Fact]
    public void PmGuestRule_GuestCanPMShowsTheUserInfoLink_AndTheGuestsMessageArrives()
    {
        // Bert is read as well, because the user session below logs in as pmbert.
        var (ann, _) = (Ann, Bert);
        // This is a forum thread rather than a comment track, so the post shows Ann's user info
        // with its PM link.
        var did = AddThread(null, ann, "<p>post by ann</p>");
        using var g = site.NewBrowser();
        WithConfig("GuestCanPM", "0", () =>
        {
            Assert.Contains("post by ann", g.Get($"?ml-d-did={did}").Text);
            Assert.DoesNotContain("PM pmann", g.Page.Text);
            using var user = site.NewBrowser();
            Assert.True(user.Login("pmbert", "pw").IsLoggedIn());
            Assert.Contains("PM pmann", user.Get($"?ml-d-did={did}").Text); // logged-in users may always
        });
        WithConfig("GuestCanPM", "1", () =>
        {
            g.Get($"?ml-d-did={did}");
            // The PM link is relative. Resolving it against the page URL shows that it keeps the
            // discussion id and adds pmw.
            Assert.Equal($"?ml-d-did={did}&ml-d-pmw={ann}", new Uri(g.Page.Url, g.Page.Link("PM pmann")).Query);
            g.Click("PM pmann");
            var title = Unique("From a guest ");
            // After a guest sends a message, the page returns to the discussion it came from.
            Assert.Equal($"?ml-d-did={did}", WritePm(g, title, "<p>hi</p>").Url.Query);
            // A guest sender is stored as user -1, and the list shows such a sender as Anonymous.
            Assert.Equal("-1", site.Sql($"SELECT SourceUserID FROM Syvivik_Discussions_PersonalMessages WHERE TargetUserID = {ann} AND Title = '{title}'"));
            using var b = site.NewBrowser();
            b.Login("pmann", "pw");
            Assert.Contains("From Anonymous", b.Get("?ml-d-pml=1").Text);
        });
    }

    // ---- comments ----

    [Fact]
    public void Comments_GuestPostsACommentAfterAFailedTryAndAReplyToIt_TheArticleShowsBoth() => WithArticleFree(() =>
        WithConfig("CaptchaIsOnFor", "'Never'", () =>
        {
            using var g = site.NewBrowser();
            // The guest nickname box has no fixed name, so its name is found after the trNickname
            // row.
            var nick = FieldAfter(g.Get("Comments.aspx"), "<tr id=\"trNickname\">");
            var (comment, reply) = (Unique("First comment "), Unique("A reply "));
            // A body holding only an empty paragraph is refused even though a nickname is given.
            Assert.Contains("Body cannot be empty", g.Post("Save", new Dictionary<string, string> { [ReplyBody] = "<p> </p>", [nick] = "Carla" }).Text);
            Assert.Equal("", site.Sql($"SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = '{Article}'")); // a failed try starts no track
            var after = g.Post("Save", new Dictionary<string, string> { [ReplyBody] = $"<p>{comment}</p>", [nick] = "Carla" });
            Assert.Contains(comment, after.Text);
            // the first comment starts the article's track, outside the forum
            var did = site.Sql($"SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = '{Article}'");
            // A new track is titled "Comments" and is kept out of the forum with category -1.
            Assert.Equal("Comments\t-1", site.Sql($"SELECT Title, CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));
            var row = site.Sql($"SELECT ID, PID, Nickname, UserID, IsDiscussionStart FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}").Split('\t');
            Assert.Equal(["0", "Carla", "-1", "1"], row[1..]); // a guest is user -1
            var first = row[0];

            // the reply link's script (replyToComment) moves the form under the comment and sets the hidden field
            Assert.Contains($"ml.Discussions.replyToComment(&#39;Comments1&#39;,{first})", after.Html);
            // The test sets ml-d-parentPostID itself, the hidden field that replyToComment fills
            // in, using the first comment's id.
            var replied = g.Post("Save", new Dictionary<string, string>
            { [ReplyBody] = $"<p>{reply}</p>", [nick] = "Dan", ["ml-d-parentPostID"] = first });
            Assert.Contains(reply, replied.Text);
            var r = site.Sql($"SELECT ID, PID, DiscussionID FROM Syvivik_Discussions_Posts WHERE Body = '<p>{reply}</p>'").Split('\t');
            // The reply's parent is the first comment, and the reply sits in the same discussion.
            Assert.Equal([first, did], r[1..]);
            // The regex needs a padding of at least 1px, so padding-left:20px matches and
            // padding-left:0px does not.
            Assert.Matches($@"id=""Comments1-post-{r[0]}""[^>]*padding-left:[1-9]\d*px", replied.Html); // indented under its parent
        }));

    [Fact]
    public void Comments_ShowOnlyTheirPagesTrack_EmptyBodyAndWrongCaptchaAreRefused_AClosedTrackHasNoForm()
    {
        // This track sits on another page and must not appear on the article.
        AddThread(Unique("another-page-"), "0", "<p>not for the article</p>");
        // This track is created under a different ident and moved onto the article inside
        // WithArticleFree, so the cleanup moves it aside again.
        var did = AddThread(Unique("to-be-article-"), "0", "<p>on the article</p>");
        // The track holds a single post, which serves as the parent for the refused reply.
        var parent = site.Sql($"SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}");
        using var g = site.NewBrowser();
        WithArticleFree(() =>
        {
            site.Sql($"UPDATE Syvivik_Discussions_Discussions SET PageIdent = '{Article}' WHERE ID = {did}");
            var page = g.Get("Comments.aspx");
            Assert.Contains("on the article", page.Text);
            Assert.DoesNotContain("not for the article", page.Text);
            // The post count is taken before the refused attempts and must be unchanged after
            // them.
            var count = site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Posts");

            WithConfig("CaptchaIsOnFor", "'Never'", () =>
                Assert.Contains("Body cannot be empty", g.Post("Save", new Dictionary<string, string> { [ReplyBody] = "<p> </p>" }).Text));
            WithConfig("CaptchaIsOnFor", "NULL", () => // the default: guests (and standard users) answer a captcha
            {
                g.Get("Comments.aspx");
                // No captcha answer is posted, so the captcha check fails.
                var wrong = g.Post("Save", new Dictionary<string, string> { [ReplyBody] = "<p>a reply</p>", ["ml-d-parentPostID"] = parent });
                Assert.Contains("Please try captcha again", wrong.Text);
                // The page emits the replyToComment call for the parent again, which puts the form
                // back under that comment.
                Assert.Contains($"ml.Discussions.replyToComment('Comments1',{parent});", wrong.Html); // the form goes back under its comment
            });
            Assert.Equal(count, site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Posts"));
            // Once replies are limited to logged-in users, a guest gets no body box at all.
            WithConfig("RepliesCanBeAddedBy", "'LoggedInUsers'", () => // the stored rule holds here too
                Assert.DoesNotContain(ReplyBody, g.Get("Comments.aspx").Html));

            // Closing the track removes the reply form but still shows the track.
            site.Sql($"UPDATE Syvivik_Discussions_Discussions SET Status = 'Closed' WHERE ID = {did}");
            var closed = g.Get("Comments.aspx");
            Assert.Contains("Discussion is closed", closed.Text);
            Assert.DoesNotContain(ReplyBody, closed.Html);
        });
    }

    [Fact]
    public void PageComments_AdminAttachesATrackToTheArticle_ThePageShowsIt() => WithArticleFree(() =>
    {
        // A track on another page with category -1, which the list shows as not attached to the
        // forum.
        var did = AddThread(Unique("other-page-"), "0", "<p>Moved comment body</p>");
        using var admin = site.NewBrowser();
        admin.LoginAsAdmin();
        var list = admin.Click("Page Comments");
        Assert.Contains("Handle Page Comments", list.Text);
        // The list row reads the title ("Track " plus the ident), then the ident, then the
        // attachment state.
        Assert.Matches("Track other-page-[^ ]+ other-page-[^ ]+ Not Attached to Forum", list.Text);
        var edit = admin.Get(Href(list, "ml-d-hpce=" + did));
        // The checked "category" radio holds -1 for a track that is outside the forum.
        Assert.Equal("-1", edit.Form.Fields.Single(f => f.Name == "category" && f.Checked).Value); // detached from the forum
        // Only the PageIdent field is posted, and its name is found after the trPageIdent row.
        var saved = admin.Post("Save", new Dictionary<string, string> { [FieldAfter(edit, "<tr id=\"trPageIdent\">")] = Article });
        // A save returns to the Page Comments list.
        Assert.Equal("?ml-d-hpcl=1", saved.Url.Query);
        Assert.Equal($"{Article}\t-1", site.Sql($"SELECT PageIdent, CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));
        using var g = site.NewBrowser();
        Assert.Contains("Moved comment body", g.Get("Comments.aspx").Text);
    });

    [Fact]
    public void PageComments_OnlyForAdmins_EmptyTitleAndATakenPageIdentAreRefused_CategoryIsSaved()
    {
        var (taken, mine) = (Unique("taken-"), Unique("mine-"));
        AddThread(taken, "0", "<p>x</p>");
        var did = AddThread(mine, "0", "<p>y</p>");
        // A new top-level category. Its id is the value posted for the category radio.
        var cat = site.Sql("INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, 'Comments category'); SELECT LAST_INSERT_ID();");
        // Reading Bert makes sure pmbert exists for the login below.
        _ = Bert;
        using var user = site.NewBrowser();
        Assert.True(user.Login("pmbert", "pw").IsLoggedIn());
        // A standard user asking for the admin pages lands on the page with no query.
        Assert.Equal("", user.Get("?ml-d-hpcl=1").Url.Query);
        Assert.Equal("", user.Get($"?ml-d-hpcl=1&ml-d-hpce={did}").Url.Query);

        using var admin = site.NewBrowser();
        admin.LoginAsAdmin();
        var edit = admin.Get($"?ml-d-hpcl=1&ml-d-hpce={did}");
        var (title, ident) = (FieldAfter(edit, "<tr id=\"trTitle\">"), FieldAfter(edit, "<tr id=\"trPageIdent\">"));
        // A blank title and an ident already held by another track are both reported by a single
        // save.
        var refused = admin.Post("Save", new Dictionary<string, string> { [title] = " ", [ident] = taken });
        Assert.Contains("Title cannot be empty", refused.Text);
        Assert.Contains("PageIdent already exist, please select a unique PageIdent", refused.Text);
        // The refused save leaves the stored ident unchanged.
        Assert.Equal(mine, site.Sql($"SELECT PageIdent FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));

        var saved = admin.Post("Save", new Dictionary<string, string> { [title] = "Renamed", [ident] = mine, ["category"] = cat });
        Assert.Equal("?ml-d-hpcl=1", saved.Url.Query);
        Assert.Contains($"Renamed {mine} Comments category", saved.Text);
        Assert.Equal($"Renamed\t{cat}", site.Sql($"SELECT Title, CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));
        // The posts' CategoryID follows the discussion's. DISTINCT yields one value only when
        // every post has the same category.
        Assert.Equal(cat, site.Sql($"SELECT DISTINCT CategoryID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}"));
        admin.Get($"?ml-d-hpcl=1&ml-d-hpce={did}");
        // Cancel on the edit page leads back to the list.
        Assert.Equal("?ml-d-hpcl=1", admin.Post("Cancel").Url.Query);
    }
}
