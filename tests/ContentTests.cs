/*
 * Exercises categories, discussions, replies, votes and reports through the forms and the Ajax
 * GETs, then reads the stored rows with site.Sql. Helpers create categories, discussions and
 * replies through the same forms a user fills in, then find the new row's id as the newest one
 * with a matching title or body. Each test makes its own uniquely named category and users, so
 * tests do not see each other's data. Tests that change the Configure row set the changed columns
 * back to NULL in finally.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Syvivik.Tests;

/// <summary>
/// Categories, discussions, replies, votes and reports. Default.aspx: Smart layout, Hierarchy
/// discussions; Standard.aspx: Standard layout, Flat ones. Ajax actions: the GETs Discussions.js sends.
/// </summary>
[Collection(SiteCollection.Name)]
public class ContentTests(Site site)
{
    /// <summary>
    /// For example, "Root a1b2c3"; the random suffix keeps titles distinct across tests and runs.
    /// </summary>
    static string Unique(string s) => s + " " + Guid.NewGuid().ToString("N")[..6];

    /// <summary>The name of the first field in the table row tr#{row} of the page.</summary>
    static string FieldIn(Page p, string row) =>
        Regex.Match(p.Html, $"<tr id=\"{row}\">.*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>
    /// These actions answer with plain text, so the raw body is the result.
    /// </summary>
    static string Ajax(Browser b, string query) => b.Get("?ml-d-" + query).Html;

    /// <summary>
    /// Takes the newest matching row by ID. The SQL must not already end in ORDER BY or LIMIT,
    /// since those are appended.
    /// </summary>
    string Id(string sql) => site.Sql(sql + " ORDER BY ID DESC LIMIT 1");

    /// <summary>
    /// Opens the home page for parent "0", or else the parent's category page, so the New Category
    /// link creates the new category under that parent.
    /// </summary>
    string AddCategory(Browser admin, string parent, string title)
    {
        admin.Get(parent == "0" ? "" : "?ml-d-cid=" + parent);
        var page = admin.Click("New Category");
        admin.Post("Save", new Dictionary<string, string> { [FieldIn(page, "trTitle")] = title, [FieldIn(page, "trDescription")] = "About " + title });
        return Id($"SELECT ID FROM Syvivik_Discussions_Categories WHERE Title = '{title}'");
    }

    (string Did, string Pid) StartDiscussion(Browser b, string cid, string title, string body = "Opening post")
    {
        // Opens the add-discussion form in the category through ml-d-cid plus ml-d-and=1. It then
        // checks that saving redirects to the new discussion and returns its id and the starting
        // post's id.
        var page = b.Get($"?ml-d-cid={cid}&ml-d-and=1");
        var after = b.Post("Save", new Dictionary<string, string> { [FieldIn(page, "trTitle")] = title, ["tbAddNewDiscussionBody"] = body });
        var did = Id($"SELECT ID FROM Syvivik_Discussions_Discussions WHERE Title = '{title}'");
        Assert.EndsWith("ml-d-did=" + did, after.Url.Query);
        return (did, Id($"SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did} AND IsDiscussionStart = 1"));
    }

    /// <summary>
    /// The body is saved as given and found again by exact Body, so a body must be unique within
    /// its discussion.
    /// </summary>
    string Reply(Browser b, string did, string ppid, string body)
    {
        b.Get($"?ml-d-did={did}&ml-d-anr=1&ml-d-ppid={ppid}");
        b.Post("Save", new Dictionary<string, string> { ["tbAddNewReplyBody"] = body });
        return Id($"SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did} AND Body = '{body}'");
    }

    Browser Admin()
    {
        var b = site.NewBrowser();
        b.LoginAsAdmin();
        return b;
    }

    Browser User(int type, out string name)
    {
        // For example, "ua1b2c3", with the space removed. Type 3 is a standard user and 2 a
        // moderator; the user has no mail address.
        name = Unique("u").Replace(" ", "");
        site.Sql($"INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, IsApproved) VALUES ({type}, '{name}', 'pw', 1)");
        var b = site.NewBrowser();
        Assert.True(b.Login(name, "pw").IsLoggedIn());
        return b;
    }

    /// <summary>
    /// Has no WHERE clause, so it sets the columns on every row of the Configure table.
    /// </summary>
    void Config(string set) => site.Sql("UPDATE Syvivik_Discussions_Configure SET " + set);

    /// <summary>
    /// Post ids in the order their cells appear on the page.
    /// </summary>
    static List<string> PostOrder(Page p) => Regex.Matches(p.Html, "<td id=\"Discussions1-post-(\\d+)\"").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// The Smart menu row for the discussion, with id trMenu-{cid}-d{did}, taken up to its first
    /// &lt;/tr&gt;.
    /// </summary>
    static string MenuRow(Page p, string cid, string did) =>
        Regex.Match(p.Html, $"<tr id=\"Discussions1-trMenu-{cid}-d{did}\".*?</tr>", RegexOptions.Singleline).Value;

    [Fact]
    public void AddCategory_RootAndSubCategory_ThroughTheNewCategoryAction()
    {
        using var admin = Admin();
        var rootTitle = Unique("Root");
        var root = AddCategory(admin, "0", rootTitle);
        // A root category has PID 0, the description comes from AddCategory, and the admin's user
        // id is 1.
        Assert.Equal($"0\tAbout {rootTitle}\t1", site.Sql($"SELECT PID, Description, AddedByUserID FROM Syvivik_Discussions_Categories WHERE ID = {root}"));
        var sub = AddCategory(admin, root, Unique("Sub"));
        Assert.Equal(root, site.Sql($"SELECT PID FROM Syvivik_Discussions_Categories WHERE ID = {sub}"));
        // After saving, the browser stays on the parent's page, and the menu shows the
        // sub-category under it.
        Assert.EndsWith("ml-d-cid=" + root, admin.Page.Url.Query);
        Assert.True(admin.Page.HasId($"Discussions1-trMenu-{root}-{sub}"), admin.Page.ToString());

        var empty = admin.Get("?ml-d-anc=1");
        // A title of only whitespace is refused.
        Assert.Contains("Title cannot be empty", admin.Post("Save", new Dictionary<string, string> { [FieldIn(empty, "trTitle")] = " " }).Text);
    }

    [Fact]
    public void EditCategory_TitleDescriptionAndMoveUnderAnother_NotUnderItsOwnChild()
    {
        using var admin = Admin();
        var (a, b) = (AddCategory(admin, "0", Unique("A")), AddCategory(admin, "0", Unique("B")));
        var page = admin.Get($"?ml-d-aec={b}");
        var title = FieldIn(page, "trTitle");
        // The edit form's only textarea is the description.
        var description = page.Form.Fields.Single(f => f.Tag == "textarea").Name;
        var newTitle = Unique("Moved");
        // The "category" field picks the new parent.
        var after = admin.Post("Save", new Dictionary<string, string> { [title] = newTitle, [description] = "New text", ["category"] = a });
        Assert.DoesNotContain("aec", after.Url.Query);
        Assert.Equal($"{a}\t{newTitle}\tNew text", site.Sql($"SELECT PID, Title, Description FROM Syvivik_Discussions_Categories WHERE ID = {b}"));
        Assert.True(after.HasId($"Discussions1-trMenu-{a}-{b}"), after.ToString());

        admin.Get($"?ml-d-aec={a}");
        // B is now A's child, so moving A under B is refused and A's PID stays 0.
        var refused = admin.Post("Save", new Dictionary<string, string> { ["category"] = b });
        Assert.Contains("You cannot move a category to a child of itself", refused.Text);
        Assert.Equal("0", site.Sql($"SELECT PID FROM Syvivik_Discussions_Categories WHERE ID = {a}"));
    }

    [Fact]
    public void DeleteCategory_Ajax_RemovesSubCategoriesAndTheirDiscussions()
    {
        using var admin = Admin();
        var root = AddCategory(admin, "0", Unique("Doomed"));
        var sub = AddCategory(admin, root, Unique("Doomed sub"));
        var (did, _) = StartDiscussion(admin, sub, Unique("Doomed topic"));
        using var guest = site.NewBrowser();
        // A guest is refused. The admin's delete removes the sub-category and the sub-category's
        // discussion along with the root.
        Assert.Equal("You do not have access to delete this category", Ajax(guest, "dcid=" + root));
        Assert.Equal("Category deleted", Ajax(admin, "dcid=" + root));
        Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Categories WHERE ID IN ({root},{sub})"));
        Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}"));
        Assert.False(admin.Get().HasId($"Discussions1-trMenu-{root}"));
    }

    [Fact]
    public void StartDiscussion_ShowsInTheSmartMenuAndTheStandardListing_WithItsViewCount()
    {
        using var admin = Admin();
        var category = Unique("Topics");
        var cid = AddCategory(admin, "0", category);
        admin.Get("?ml-d-cid=" + cid);
        var form = admin.Click("New Discussion");
        // The body box is set to the full width of its cell.
        Assert.Matches("_tbAddNewDiscussionBody\"[^>]*style=\"width:100%;", form.Html); // the body box spans its cell
        var title = Unique("Hello <b>all") + "</b>"; // shown as the text it is
        var shown = admin.Post("Save", new Dictionary<string, string> { [FieldIn(form, "trTitle")] = title, ["tbAddNewDiscussionBody"] = "<p>First words</p>" });
        var did = Id($"SELECT ID FROM Syvivik_Discussions_Discussions WHERE Title = '{title}'");
        Assert.Contains("<p>First words</p>", shown.Html);
        // Both the discussion and its starting post carry the category. The post is by user 1 and
        // flagged as the start.
        Assert.Equal($"{cid}\t{cid}\t1\t1\t<p>First words</p>", site.Sql("SELECT d.CategoryID, p.CategoryID, p.UserID, p.IsDiscussionStart, p.Body FROM Syvivik_Discussions_Discussions d"
            + $" JOIN Syvivik_Discussions_Posts p ON p.DiscussionID = d.ID WHERE d.ID = {did}"));

        using var guest = site.NewBrowser();
        guest.Get("?ml-d-did=" + did);
        // The count of 2 is the page shown after saving plus the guest's visit; the Smart menu row
        // shows the same number.
        Assert.Equal("2", site.Sql($"SELECT ViewCount FROM Syvivik_Discussions_Discussions WHERE ID = {did}"));
        Assert.Matches("class=\"Discussions1-menu-views\">2<", MenuRow(guest.Get(), cid, did));
        var standard = guest.Get("Standard.aspx?ml-d-cid=" + cid);
        // In the Standard listing the title appears HTML-encoded inside the link, followed by the
        // views (2) and replies (0) columns.
        Assert.Matches($"(?s)>{Regex.Escape(System.Net.WebUtility.HtmlEncode(title))}</a>.*?</td><td class=\"[^\"]+\">2</td><td class=\"[^\"]+\">0</td>", standard.Html);
        var view = guest.Get(standard.Link(title));
        Assert.Contains("First words", view.Text);
        Assert.Contains(title, view.Text); // in its bread crumb
        // The page text shows the title, but the raw HTML never holds it unencoded.
        Assert.DoesNotContain(title, view.Html);
        Assert.Matches($"(?s)>{category}</a>.*?<span>1</span></td>", guest.Get("Standard.aspx").Html); // its topic count
    }

    [Fact]
    public void GuestStartsDiscussion_WithTheCaptchaOnlyWhenConfigured()
    {
        var title = Unique("Guest topic");
        try
        {
            // Opens root discussions to guests and asks only guests for the captcha; finally
            // resets both columns to NULL.
            Config("RootDiscussionsCanBeAddedBy = 'Guests', CaptchaIsOnFor = 'Guests'");
            using var guest = site.NewBrowser();
            var page = guest.Get("?ml-d-and=1");
            Assert.Contains("alt=\"captcha\"", page.Html);
            var refused = guest.Post("Save", new Dictionary<string, string>
            { [FieldIn(page, "trTitle")] = title, ["tbAddNewDiscussionBody"] = "body", ["answer"] = "WRONG" });
            // A wrong captcha answer stores nothing.
            Assert.Contains("Please try captcha again", refused.Text);
            Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Discussions WHERE Title = '{title}'"));

            using var admin = Admin();
            Assert.DoesNotContain("alt=\"captcha\"", admin.Get("?ml-d-and=1").Html);

            Config("CaptchaIsOnFor = 'Never'");
            page = guest.Get("?ml-d-and=1");
            // With the captcha off, the form has no answer field and the guest's discussion is
            // saved.
            Assert.Null(page.Form.TryFind("answer"));
            guest.Post("Save", new Dictionary<string, string> { [FieldIn(page, "trTitle")] = title, ["tbAddNewDiscussionBody"] = "by a guest" });
            Assert.Contains(title, guest.Page.Text);
            // It lands at the root (CategoryID 0), and its post has UserID -1, the guest.
            Assert.Equal("0\t-1", site.Sql("SELECT d.CategoryID, p.UserID FROM Syvivik_Discussions_Discussions d JOIN Syvivik_Discussions_Posts p ON p.DiscussionID = d.ID"
                + $" WHERE d.Title = '{title}'"));
        }
        finally { Config("RootDiscussionsCanBeAddedBy = NULL, CaptchaIsOnFor = NULL"); }
    }

    [Fact]
    public void StickUnstickAndDeleteDiscussion_Ajax_StuckOnesAreListedFirst()
    {
        using var admin = Admin();
        var cid = AddCategory(admin, "0", Unique("Sticky"));
        var (first, second) = (Unique("First"), Unique("Second"));
        var (a, _) = StartDiscussion(admin, cid, first);
        var (b, _) = StartDiscussion(admin, cid, second);
        // True when the second discussion appears earlier in the HTML than the first.
        bool SecondFirst(Page p) => p.Html.IndexOf(second) < p.Html.IndexOf(first);
        Assert.False(SecondFirst(admin.Get()));

        // sdid toggles the discussion's Sticky flag and answers with an empty body. The first call
        // sticks it and the second unsticks it.
        Assert.Equal("", Ajax(admin, "sdid=" + b));
        Assert.Equal("1", site.Sql($"SELECT Sticky FROM Syvivik_Discussions_Discussions WHERE ID = {b}"));
        Assert.True(SecondFirst(admin.Get()), "the stuck discussion is not first in the Smart menu");
        var standard = admin.Get("Standard.aspx?ml-d-cid=" + cid);
        // The Standard listing puts the stuck discussion first under a Sticky Topics heading.
        Assert.True(SecondFirst(standard) && standard.Text.Contains("Sticky Topics"), standard.ToString());

        Assert.Equal("", Ajax(admin, "sdid=" + b));
        Assert.Equal("0", site.Sql($"SELECT Sticky FROM Syvivik_Discussions_Discussions WHERE ID = {b}"));
        Assert.False(SecondFirst(admin.Get()));

        // Deleting a discussion also removes its posts.
        Assert.Equal("Discussion have been deleted", Ajax(admin, "ddid=" + a));
        Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Posts WHERE DiscussionID = {a}"));
        Assert.DoesNotContain(first, admin.Get().Html);
    }

    [Fact]
    public void ReplyToAPostAndToAReply_HierarchyOnDefault_FlatOnStandard()
    {
        using var admin = Admin();
        var nick = Unique("Jo <i>B") + "</i>"; // a moderator, whose nickname is shown as the text it is
        // A moderator (type 2) whose nickname contains HTML.
        site.Sql($"INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, IsApproved) VALUES (2, '{nick}', 'pw', 1)");
        using var jo = site.NewBrowser();
        Assert.True(jo.Login(nick, "pw").IsLoggedIn());
        var cid = AddCategory(admin, "0", Unique("Talk"));
        var (did, start) = StartDiscussion(jo, cid, Unique("Thread"));
        var page = admin.Get("?ml-d-did=" + did);
        // Each post's reply link carries the discussion and the parent post id.
        Assert.Contains($"href=\"/Default.aspx?ml-d-did={did}&amp;ml-d-anr=1&amp;ml-d-ppid={start}\"", page.Html); // the post's reply link
        var a = Reply(admin, did, start, "<p>Reply A</p>");
        Assert.EndsWith("ml-d-did=" + did, admin.Page.Url.Query);
        var b = Reply(admin, did, start, "<p>Reply B</p>");
        var c = Reply(jo, did, a, "<p>Reply C to A</p>");
        // A and B hang under the starting post, and C hangs under A.
        Assert.Equal($"{start},{start},{a}", site.Sql($"SELECT GROUP_CONCAT(PID ORDER BY ID) FROM Syvivik_Discussions_Posts WHERE ID IN ({a},{b},{c})"));
        // distinct times, so the order does not rest on posts saved in the same second
        site.Sql($"UPDATE Syvivik_Discussions_Posts SET Timestamp = NOW() - INTERVAL (100000 - ID) SECOND WHERE DiscussionID = {did}");

        var hierarchy = admin.Get("?ml-d-did=" + did);
        // Hierarchy puts each reply after its parent, so C follows A before B, and C is indented.
        Assert.Equal(new[] { start, a, c, b }, PostOrder(hierarchy));
        Assert.Contains($"id=\"Discussions1-post-{c}\" runat=\"server\" align=\"left\" style=\"padding-top:5px;padding-left:120px;\"", hierarchy.Html);
        var flat = admin.Get("Standard.aspx?ml-d-did=" + did);
        // Flat lists posts by time with no indent.
        Assert.Equal(new[] { start, a, b, c }, PostOrder(flat));
        Assert.DoesNotContain("padding-left:60px", flat.Html);
        Assert.DoesNotContain(nick, hierarchy.Html + flat.Html); // beside the posts
        var listing = admin.Get("Standard.aspx?ml-d-cid=" + cid);
        // The listing shows the starter and the last poster, who is C's author; the nickname is
        // encoded in the HTML each time.
        Assert.Contains($"by {nick}", listing.Text); // started by
        Assert.Contains($"By {nick}", listing.Text); // last activity: reply C
        Assert.DoesNotContain(nick, listing.Html);
    }

    [Fact]
    public void AdminEditsAPost()
    {
        using var admin = Admin();
        var (did, pid) = StartDiscussion(admin, AddCategory(admin, "0", Unique("Edits")), Unique("Typo"), "<p>Teh text</p>");
        var edit = $"/Default.aspx?ml-d-did={did}&ml-d-aep={pid}";
        // The edit link is /Default.aspx with ml-d-did and ml-d-aep, written with &amp; in the
        // HTML.
        Assert.Contains($"href=\"{edit.Replace("&", "&amp;")}\"", admin.Get("?ml-d-did=" + did).Html); // the post's edit link
        var form = admin.Get(edit);
        // The form opens with the stored body. Saving leaves the edit page and stores the new
        // body.
        Assert.Equal("<p>Teh text</p>", form.Form["tbEditPostBody"]);
        var after = admin.Post("Save", new Dictionary<string, string> { ["tbEditPostBody"] = "<p>The text</p>" });
        Assert.DoesNotContain("aep", after.Url.Query);
        Assert.Contains("<p>The text</p>", after.Html);
        Assert.Equal("<p>The text</p>", site.Sql($"SELECT Body FROM Syvivik_Discussions_Posts WHERE ID = {pid}"));
    }

    [Fact]
    public void DeletePost_Ajax_RemovesItsRepliesButNotItsSiblings()
    {
        using var admin = Admin();
        var (did, start) = StartDiscussion(admin, AddCategory(admin, "0", Unique("Prune")), Unique("Branches"));
        var a = Reply(admin, did, start, "branch");
        var a1 = Reply(admin, did, a, "twig");
        Reply(admin, did, a1, "leaf");
        var b = Reply(admin, did, start, "sibling");
        using var user = User(3, out _);
        // A standard user is refused. The admin's delete removes A, its reply and that reply's
        // reply, but not B.
        Assert.Equal("You do not have access to delete this post", Ajax(user, "dpid=" + a));
        Assert.Equal("Post and it's child posts were deleted", Ajax(admin, "dpid=" + a));
        Assert.Equal($"{start},{b}", site.Sql($"SELECT GROUP_CONCAT(ID ORDER BY ID) FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}"));
        Assert.Equal(new[] { start, b }, PostOrder(admin.Get("?ml-d-did=" + did)));
    }

    [Fact]
    public void VoteUpAndDown_AndReport_ShowOnThePostAndInTheDatabase()
    {
        using var admin = Admin();
        var (did, start) = StartDiscussion(admin, AddCategory(admin, "0", Unique("Votes")), Unique("Poll me"));
        var reply = Reply(admin, did, start, "second post");
        using var user = User(3, out var name);
        const string Accepted = "Your vote have been accepted, please refresh the page if you want to see the result";
        // votepost_updown=1 is an up vote and 0 a down vote; a second vote on the same post is
        // refused.
        Assert.Equal(Accepted, Ajax(user, $"votepost_postid={start}&ml-d-votepost_updown=1"));
        Assert.Equal(Accepted, Ajax(user, $"votepost_postid={reply}&ml-d-votepost_updown=0"));
        Assert.Equal("You have already voted this post, you can only vote each post once", Ajax(user, $"votepost_postid={reply}&ml-d-votepost_updown=1"));
        var uid = site.Sql($"SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = '{name}'");
        Assert.Equal($"{start}\t1\t{uid}\n{reply}\t0\t{uid}", site.Sql($"SELECT PostID, UpDown, UserID FROM Syvivik_Discussions_Votes WHERE PostID IN ({start},{reply}) ORDER BY PostID"));
        var page = user.Get("?ml-d-did=" + did);
        // The starting post shows +1 and the reply shows -1.
        Assert.Contains("class=\"Discussions1-post-voteResultPositive\">+1</span>", page.Html);
        Assert.Contains("class=\"Discussions1-post-voteResultNegative\">-1</span>", page.Html);

        // A post can be reported once per user, and the report stores the reporter's id.
        Assert.Equal("System have been notified.", Ajax(user, "report=" + reply));
        Assert.Equal("You have already reported this post, you can only report the same post once.", Ajax(user, "report=" + reply));
        Assert.Equal(uid, site.Sql($"SELECT UserID FROM Syvivik_Discussions_Reported WHERE PostID = {reply}"));
    }

    [Fact]
    public void VoteRules_GuestsOnlyWhenAllowed_OncePerSession_NeverOnOwnPost()
    {
        using var admin = Admin();
        var (_, pid) = StartDiscussion(admin, AddCategory(admin, "0", Unique("Guest votes")), Unique("Vote rules"));
        var votes = $"SELECT COUNT(*) FROM Syvivik_Discussions_Votes WHERE PostID = {pid} AND UserID = -1";
        using var guest = site.NewBrowser();
        using var other = site.NewBrowser();
        Assert.Equal("You need to login to vote", Ajax(guest, $"votepost_postid={pid}&ml-d-votepost_updown=1"));
        // The admin started the discussion, so the vote on it is refused as a vote on one's own
        // post.
        Assert.Equal("You cannot vote your own post", Ajax(admin, $"votepost_postid={pid}&ml-d-votepost_updown=1"));
        Assert.Equal("You need to login before reporting a post.", Ajax(guest, "report=" + pid));
        try
        {
            // With GuestCanVote on, each guest session votes once. The second browser is a new
            // session, so its vote counts too, giving 2 rows with UserID -1.
            Config("GuestCanVote = 1");
            Assert.StartsWith("Your vote have been accepted", Ajax(guest, $"votepost_postid={pid}&ml-d-votepost_updown=1"));
            Assert.StartsWith("You have already voted", Ajax(guest, $"votepost_postid={pid}&ml-d-votepost_updown=0"));
            Assert.StartsWith("Your vote have been accepted", Ajax(other, $"votepost_postid={pid}&ml-d-votepost_updown=1"));
            Assert.Equal("2", site.Sql(votes));
        }
        finally { Config("GuestCanVote = NULL"); }
    }

    [Fact]
    public void HotTopicMark_ByReplyCountWithinTheDayCount()
    {
        using var admin = Admin();
        var cid = AddCategory(admin, "0", Unique("Hot"));
        var (hot, start) = StartDiscussion(admin, cid, Unique("Busy"));
        var (cold, _) = StartDiscussion(admin, cid, Unique("Quiet"));
        var reply = Reply(admin, did: hot, ppid: start, body: "heat");
        // The first image in the discussion's menu row; a hot discussion gets a different icon.
        string Mark(Page p, string did) => Regex.Match(MenuRow(p, cid, did), "<img src=\"([^\"]+)\"").Groups[1].Value;
        bool MarkedHot() { var p = admin.Get(); return Mark(p, hot) != Mark(p, cold); }
        try
        {
            Assert.False(MarkedHot(), "hot at 1 reply with the default of 15");
            // One reply within 30 days is now enough to make a discussion hot.
            Config("HotTopicReplyCount = 1, HotTopicDayCount = 30");
            Assert.True(MarkedHot());
            var standard = admin.Get("Standard.aspx?ml-d-cid=" + cid).Html;
            // The Standard listing also gives the busy and the quiet discussion different icons.
            Assert.NotEqual(Regex.Match(standard, "<img src=\"([^\"]+)\"[^>]*/></td><td[^>]*><a[^>]*>Busy").Groups[1].Value,
                Regex.Match(standard, "<img src=\"([^\"]+)\"[^>]*/></td><td[^>]*><a[^>]*>Quiet").Groups[1].Value);
            // Moving the only reply 31 days back puts it outside the 30-day window, so the mark
            // goes away.
            site.Sql($"UPDATE Syvivik_Discussions_Posts SET Timestamp = NOW() - INTERVAL 31 DAY WHERE ID = {reply}");
            Assert.False(MarkedHot(), "a reply older than HotTopicDayCount still counts");
        }
        finally { Config("HotTopicReplyCount = NULL, HotTopicDayCount = NULL"); }
    }

    [Fact]
    public void AccessRules_GuestsUsersAndModerators()
    {
        using var admin = Admin();
        var root = AddCategory(admin, "0", Unique("Rules"));
        var sub = AddCategory(admin, root, Unique("Rules sub"));
        var (did, _) = StartDiscussion(admin, sub, Unique("Ruled"));
        using var guest = site.NewBrowser();
        // A guest can neither add, reply nor stick here.
        Assert.Contains("You don't have access to add a discussion", guest.Get($"?ml-d-cid={sub}&ml-d-and=1").Text);
        Assert.Contains("Please login to reply", guest.Get($"?ml-d-did={did}&ml-d-anr=1").Text);
        Assert.Equal("You do not have access to stick this post", Ajax(guest, "sdid=" + did));

        // users add discussions in sub-categories (root: admins only), with the captcha; they may not delete
        using var user = User(3, out _);
        // At the root the user is refused, and in the sub-category the form carries the captcha.
        Assert.Contains("You don't have access to add a discussion", user.Get("?ml-d-and=1").Text);
        Assert.Contains("alt=\"captcha\"", user.Get($"?ml-d-cid={sub}&ml-d-and=1").Html);
        Assert.Equal("You do not have access to delete this post", Ajax(user, "ddid=" + did));
        Assert.Contains("You don't have access to edit this category", user.Get("?ml-d-aec=" + sub).Text);

        // moderators: no captcha; they stick, and edit sub-categories (the Smart menu's edit link carries only aec)
        using var moderator = User(2, out _);
        // A moderator is not asked for the captcha and can edit the sub-category but not the root.
        // The empty answer means the stick was accepted.
        Assert.DoesNotContain("alt=\"captcha\"", moderator.Get($"?ml-d-cid={sub}&ml-d-and=1").Html);
        Assert.Contains("Edit Category", moderator.Get("?ml-d-aec=" + sub).Text);
        Assert.Contains("You don't have access to edit this category", moderator.Get("?ml-d-aec=" + root).Text);
        Assert.Equal("", Ajax(moderator, "sdid=" + did));
    }
}
