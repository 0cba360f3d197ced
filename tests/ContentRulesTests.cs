/*
 * Drives the forum through logged-in and guest browser sessions, then checks both the rendered
 * pages and the database rows read back with site.Sql. Users are created once through the static
 * _users field and shared by every test in the class. AddDiscussion seeds discussions straight
 * into the database, so those tests skip the forms and the access checks. Tests that change the
 * Configure row put the listed columns back to NULL in a finally block, because later tests expect
 * those defaults. PostNoRedirect and Query read a redirect's target without following it, and
 * MailsTo polls the mails because they go out asynchronously.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Syvivik.Tests;

/// <summary>Polls, subscriptions and their mails, the Smart menu home page, sharing to Facebook;
/// then the Access rules (src/Discussions.AccessLicenseDatabase.cs) and the captcha as guests, users, moderators and admins see them.</summary>
[Collection(SiteCollection.Name)]
public class ContentRulesTests(Site site)
{
    /// <summary>
    /// Static, so it outlives the per-test instance of the class: the first test that reads Users
    /// inserts the four rows, and every later test in the run reuses them.
    /// </summary>
    static string[] _users;
    /// <summary>Standard, standard, moderator, standard; password "pw", mail nickname@mail.example.</summary>
    string[] Users => _users ??= new[] { AddUser(3), AddUser(3), AddUser(2), AddUser(3) };

    /// <summary>
    /// Inserts an approved user with password "pw". The type goes straight into UserTypeID; Users
    /// passes 3 for a standard user and 2 for a moderator.
    /// </summary>
    string AddUser(int type)
    {
        // A name such as "rulesa1b2c3". The random suffix keeps rows from earlier runs from
        // clashing, and it also makes the mail address unique for MailsTo's "X-RcptTo: {user}@"
        // match.
        var name = "rules" + Guid.NewGuid().ToString("N")[..6];
        site.Sql($"INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, Email, IsApproved) VALUES ({type}, '{name}', 'pw', '{name}@mail.example', 1)");
        return name;
    }

    /// <summary>
    /// Null gives a guest browser with no login, and "admin" uses the admin login. Any other name
    /// logs in with "pw" and fails the test, reporting that name, if the login does not hold. The
    /// caller owns the returned browser and must dispose it.
    /// </summary>
    Browser As(string user)
    {
        var b = site.NewBrowser();
        if (user == "admin") b.LoginAsAdmin();
        else if (user != null) Assert.True(b.Login(user, "pw").IsLoggedIn(), user);
        return b;
    }

    (string Did, string Pid) AddDiscussion(string categoryId, string title)
    {
        // Sends one batch. It inserts the discussion and keeps its id in @d, inserts the starting
        // post as user 1 with IsDiscussionStart set, then selects both ids. The row comes back
        // tab-separated, e.g. "57\t203" gives ("57", "203"). The second LAST_INSERT_ID is the
        // post's id because the post was the last insert.
        var ids = site.Sql($"INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Title) VALUES ({categoryId}, '{title}');"
            + "SET @d = LAST_INSERT_ID();"
            + $"INSERT INTO Syvivik_Discussions_Posts (DiscussionID, CategoryID, UserID, Body, Timestamp, IsDiscussionStart) VALUES (@d, {categoryId}, 1, '<p>start</p>', NOW(), 1);"
            + "SELECT @d, LAST_INSERT_ID();").Split('\t');
        return (ids[0], ids[1]);
    }

    /// <summary>
    /// Has no WHERE clause, so it sets the columns on every row of the Configure table.
    /// </summary>
    string Config(string set) => site.Sql("UPDATE Syvivik_Discussions_Configure SET " + set);

    /// <summary>
    /// Each access, captcha and guest-vote column is set to NULL. The default-config expectations
    /// in AccessRules and Captcha rest on these NULLs, so each test that changes one of them writes
    /// this back in finally.
    /// </summary>
    const string Defaults = "RootCategoriesCanBeAddedBy = NULL, CategoriesCanBeAddedBy = NULL, RootDiscussionsCanBeAddedBy = NULL, "
        + "RepliesCanBeAddedBy = NULL, RepliesCanBeEditedBy = NULL, RepliesCanBeDeletedBy = NULL, CaptchaIsOnFor = NULL, GuestCanVote = NULL";

    /// <summary>The name of the first field in the row tr{row} (trTitle, trFacebook of the add pages).</summary>
    static string FieldIn(Page p, string row) => Regex.Match(p.Html, $"<tr id=\"{row}\">.*?name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>The radio (name, value) of the poll answer with this text.</summary>
    static KeyValuePair<string, string> Answer(Page p, string text)
    {
        // The \2 back-reference makes the label's for attribute equal the radio's value, so only
        // the label that belongs to that radio matches. The text goes into the pattern unescaped,
        // so the tests use plain answer words. If nothing matches, both strings are empty.
        var m = Regex.Match(p.Html, $"name=\"(pollAnswers\\d+)\" value=\"(rbtAnswer\\d+_\\d+)\" /><label for=\"\\2\">{text}</label>");
        return new(m.Groups[1].Value, m.Groups[2].Value);
    }

    /// <summary>Browser.Post without following the redirect: returns its Location.</summary>
    static Uri PostNoRedirect(Browser b, string button, Dictionary<string, string> fields)
    {
        // Rebuilds what Browser.Post would send. Each key is mapped to the form field's full name
        // through TryFind, falling back to the key as given. The form's other current values are
        // kept, the overrides are added, and the pressed button's name and value come last so the
        // server knows which action ran.
        var form = b.Page.Form;
        var set = fields.ToDictionary(f => form.TryFind(f.Key)?.Name ?? f.Key, f => f.Value);
        var content = new MultipartFormDataContent();
        foreach (var (k, v) in form.Values().Where(v => !set.ContainsKey(v.Key)).Concat(set).Append(new(form.Find(button).Name, form.Find(button).Value)))
        { var part = new StringContent(v ?? ""); part.Headers.ContentType = null; content.Add(part, k); }
        // Shares the browser's cookie container so the request stays in the same logged-in
        // session. With AllowAutoRedirect off, the 302 and its Location stay readable.
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = b.Cookies, AllowAutoRedirect = false });
        using var response = http.Send(new HttpRequestMessage(HttpMethod.Post, new Uri(b.Page.Url, form.Action)) { Content = content });
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        return response.Headers.Location;
    }

    /// <summary>A query value, decoded until it no longer changes (the control encodes some twice or more).</summary>
    static string Query(Uri location, string key)
    {
        // ParseQueryString has already decoded once; the loop keeps decoding until a pass changes
        // nothing, e.g. "Look%2520here" becomes "Look%20here", then "Look here", then stays.
        var s = HttpUtility.ParseQueryString(location.Query)[key];
        for (string d; (d = WebUtility.UrlDecode(s)) != s; s = d) { }
        return s;
    }

    [Fact]
    public void Poll_WithTwoQuestions_IsVotedOnce_AndShowsItsResults()
    {
        using var admin = As("admin");
        // ml-d-anp=1 opens the add-poll form.
        var page = admin.Get("?ml-d-anp=1");
        Assert.Matches("_tbAddNewPollBody\"[^>]*style=\"width:100%;", page.Html);
        // Field names pair a question number with an answer number, e.g. tbAnswer2_1 is the first
        // answer of question 2.
        var poll = admin.Post("Save", new Dictionary<string, string>
        {
            [FieldIn(page, "trTitle")] = "Poll rules", ["tbAddNewPollBody"] = "<p>Pick</p>",
            ["tbPollQuestion1"] = "Colour?", ["tbAnswer1_1"] = "Red", ["tbAnswer1_2"] = "Blue",
            ["tbPollQuestion2"] = "Size?", ["tbAnswer2_1"] = "Small", ["tbAnswer2_2"] = "Large",
        });
        // Saving redirects to the new discussion, whose id is read from the query.
        var did = Regex.Match(poll.Url.Query, @"ml-d-did=(\d+)").Groups[1].Value;
        var pid = site.Sql($"SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did} AND IsPoll = 1 AND IsDiscussionStart = 1");
        // Rows come back joined by "\n" and columns by "\t"; this checks that both questions and
        // their answers keep the order they were entered in.
        Assert.Equal("Colour?\tRed,Blue\nSize?\tSmall,Large", site.Sql("SELECT q.Title, GROUP_CONCAT(a.Title ORDER BY a.SortOrder) FROM Syvivik_Discussions_Poll_Questions q "
            + $"JOIN Syvivik_Discussions_Poll_Answers a ON a.QuestionID = q.ID WHERE q.PostID = {pid} GROUP BY q.ID ORDER BY q.SortOrder"));

        using var user = As(Users[0]);
        page = user.Get($"?ml-d-did={did}");
        // Voting returns the results straight away. One voter out of one gives 100% to each chosen
        // answer and 0% to the others.
        var results = user.Post("Submit Vote", new Dictionary<string, string>(new[] { Answer(page, "Blue"), Answer(page, "Large") }));
        Assert.Contains("1. Colour? Red 0% (0 out of 1) Blue 100% (1 out of 1) 2. Size? Small 0% (0 out of 1) Large 100% (1 out of 1)", results.Text);

        // Both the notice on the page and a forced second post are refused. The stored rows remain
        // the first choices, one per question.
        page = user.Get($"?ml-d-did={did}");
        Assert.Contains("You have already voted on this poll, you can only vote once", page.Text);
        var again = user.Post("Submit Vote", new Dictionary<string, string>(new[] { Answer(page, "Red"), Answer(page, "Small") }));
        Assert.Contains("You have already voted on this poll, you can only vote once.", again.Text);
        Assert.Equal("Blue\nLarge", site.Sql("SELECT a.Title FROM Syvivik_Discussions_Poll_QuestionAnswer v JOIN Syvivik_Discussions_Poll_Answers a ON a.ID = v.AnswerID "
            + $"WHERE v.PostID = {pid} ORDER BY v.QuestionID"));

        using var other = As(Users[1]);
        // A second user who has not voted opens the poll and presses View to see the same totals
        // without adding a vote.
        other.Get($"?ml-d-did={did}");
        Assert.Contains("Blue 100% (1 out of 1)", other.Post("View").Text); // results without voting
    }

    [Fact]
    public void PollRules_FormErrors_EachQuestionAnswered_GuestsVoteOnlyWhenAllowed()
    {
        using var admin = As("admin");
        var page = admin.Get("?ml-d-anp=1");
        var title = FieldIn(page, "trTitle");
        // With no question at all the save is refused first; with one question but a single answer
        // it is refused again.
        var failed = admin.Post("Save", new Dictionary<string, string> { [title] = "Bad poll rules", ["tbAddNewPollBody"] = "<p>x</p>" });
        Assert.Contains("Please add at least 1 question", failed.Text);
        failed = admin.Post("Save", new Dictionary<string, string>
        { [title] = "Bad poll rules", ["tbAddNewPollBody"] = "<p>x</p>", ["tbPollQuestion1"] = "One?", ["tbAnswer1_1"] = "Only" });
        Assert.Contains("Each question must have at least 2 answers", failed.Text);
        // The rejected form is rebuilt through a script call that reloads the question and answers
        // already typed.
        Assert.Contains("ml.Discussions.poll_loadQuestion(\"One?\", [\"Only\"]);", failed.Html); // the form is built again
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Discussions WHERE Title = 'Bad poll rules'"));

        var did = Regex.Match(admin.Post("Save", new Dictionary<string, string>
        {
            [title] = "Rules poll rules", ["tbAddNewPollBody"] = "<p>x</p>", ["tbPollQuestion1"] = "A?", ["tbAnswer1_1"] = "A1", ["tbAnswer1_2"] = "A2",
            ["tbPollQuestion2"] = "B?", ["tbAnswer2_1"] = "B1", ["tbAnswer2_2"] = "B2",
        }).Url.Query, @"ml-d-did=(\d+)").Groups[1].Value;
        // Counts vote rows on every post of the discussion; each vote adds one row per question
        // answered.
        var votes = $"SELECT COUNT(*) FROM Syvivik_Discussions_Poll_QuestionAnswer v JOIN Syvivik_Discussions_Posts p ON p.ID = v.PostID WHERE p.DiscussionID = {did}";

        using var user = As(Users[0]);
        page = user.Get($"?ml-d-did={did}");
        // Answering one of the two questions is refused, so this user's vote adds no rows.
        Assert.Contains("Please answer each question", user.Post("Submit Vote", new Dictionary<string, string>(new[] { Answer(page, "A1") })).Text);

        // A guest sees the login notice on the page and is refused on posting, and the count stays
        // 0.
        using var guest = As(null);
        page = guest.Get($"?ml-d-did={did}");
        Assert.Contains("You need to login to vote", page.Text);
        var answers = new Dictionary<string, string>(new[] { Answer(page, "A2"), Answer(page, "B1") });
        Assert.Contains("You need to log in to vote", guest.Post("Submit Vote", answers).Text);
        Assert.Equal("0", site.Sql(votes));
        try
        {
            // With GuestCanVote on, the guest's vote is accepted and the second one in the same
            // session is refused. "2" is the one accepted vote: one row for A2 and one for B1.
            Config("GuestCanVote = 1");
            guest.Get($"?ml-d-did={did}");
            Assert.Contains("A2 100% (1 out of 1)", guest.Post("Submit Vote", answers).Text);
            guest.Get($"?ml-d-did={did}");
            Assert.Contains("you can only vote once.", guest.Post("Submit Vote", answers).Text); // once per session
            Assert.Equal("2", site.Sql(votes));
        }
        finally { Config(Defaults); }
    }

    /// <summary>
    /// Sends the GET that the page's toggleNotify script makes. Each call flips the user's
    /// subscription: the first subscribes and the next unsubscribes, as the tests show. A null user
    /// gets the guest's error text.
    /// </summary>
    string Subscribe(string user, string did)
    {
        using var b = As(user);
        return b.Get($"?ml-d-did={did}&ml-d-notify={did}").Html; // the script's ajax call (toggleNotify)
    }

    /// <summary>
    /// Opens the reply form under the parent post, saves the body wrapped in &lt;p&gt;, and asserts
    /// that the resulting page shows it.
    /// </summary>
    void Reply(Browser b, string did, string parent, string body)
    {
        b.Get($"?ml-d-did={did}&ml-d-anr=1&ml-d-ppid={parent}");
        Assert.Contains(body, b.Post("Save", new Dictionary<string, string> { ["tbAddNewReplyBody"] = $"<p>{body}</p>" }).Text);
    }

    /// <summary>The mails to a user about a discussion, once there are <paramref name="count"/> (0: after a second; they go out async).</summary>
    List<string> MailsTo(string user, string title, int count)
    {
        // A count of 0 waits one second and then returns whatever has arrived; callers use this to
        // show that no mail came.
        if (count == 0) Thread.Sleep(1000);
        // Otherwise polls up to 150 times at 200 ms, about 30 seconds, until enough mails match
        // the recipient and the title. After a timeout it returns fewer, and the caller's Single
        // or Count check fails.
        for (var i = 0; i < 150 && site.Mails().Count(m => m.Contains($"X-RcptTo: {user}@") && m.Contains(title)) < count; i++) Thread.Sleep(200);
        return site.Mails().Where(m => m.Contains($"X-RcptTo: {user}@") && m.Contains(title)).ToList();
    }

    [Fact]
    public void Subscribers_GetAMail_WhenSomeoneElseReplies()
    {
        // The title carries HTML tags and a random suffix. The tags check how the mail encodes it,
        // and the suffix keeps mails from other tests out of the match.
        var title = "Subscribed <b>" + Guid.NewGuid().ToString("N")[..6] + "</b>";
        var (did, pid) = AddDiscussion("0", title);
        var (ann, bob, mod) = (Users[0], Users[1], Users[2]);
        foreach (var u in new[] { ann, bob, mod })
            Assert.StartsWith($"You are now subscribed to '{title}'.", Subscribe(u, did));
        // One Notifications row per subscriber.
        Assert.Equal("3", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Notifications WHERE DiscussionID = {did}"));
        using (var b = As(ann))
            Assert.Matches($"<input name type=\"checkbox\" checked=\"checked\" [^>]*toggleNotify\\(&#39;Discussions1&#39;, {did}\\)", b.Get($"?ml-d-did={did}").Html);

        using var replier = As(mod);
        // The moderator replies. The two other subscribers each get exactly one mail whose link
        // text is the HTML-encoded title.
        Reply(replier, did, pid, "news for subscribers");
        foreach (var u in new[] { ann, bob })
        {
            var mail = MailsTo(u, title, 1).Single();
            Assert.Contains($"Subject: Discussions - new reply to {title}", mail);
            Assert.Contains($"Default.aspx?ml-d-did={did}\">{WebUtility.HtmlEncode(title)}</a>", mail); // text in the mail's HTML
        }
        // The moderator is subscribed too, but no mail goes to the one who replied.
        Assert.Empty(MailsTo(mod, title, 0)); // not to the replier
    }

    [Fact]
    public void SubscriptionRules_GuestsCannot_ASecondClickCancels_TheSubjectStays_AReplyToAGuestCounts()
    {
        var title = "NR" + Guid.NewGuid().ToString("N")[..6];
        var (ann, bob, mod, author) = (Users[0], Users[1], Users[2], Users[3]);
        // Turns on the author's own setting for mails about replies to their own posts.
        site.Sql($"UPDATE Syvivik_Discussions_DUser SET NotifyOnReplyToOwnPosts = 1 WHERE Nickname = '{author}'");
        var (did, pid) = AddDiscussion("0", title);
        // Gives the starting post to the author and inserts a guest reply under it (UserID -1,
        // nickname Guest). The last insert's id is returned as the guest post.
        var guestPost = site.Sql($"UPDATE Syvivik_Discussions_Posts SET UserID = (SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = '{author}') WHERE ID = {pid};"
            + $"INSERT INTO Syvivik_Discussions_Posts (PID, DiscussionID, CategoryID, UserID, Nickname, Body, Timestamp) VALUES ({pid}, {did}, 0, -1, 'Guest', '<p>guest</p>', NOW());"
            + "SELECT LAST_INSERT_ID();");
        Assert.Equal("ERROR:You are not logged in", Subscribe(null, did));
        Subscribe(ann, did);
        Subscribe(bob, did);
        // Bob's second call cancels his subscription, so he should get no mail below.
        Assert.StartsWith($"You are now unsubscribed from '{title}'.", Subscribe(bob, did));

        using var replier = As(mod);
        Reply(replier, did, pid, "to the author");
        // A reply to the author's post sends the author the "reply to you" subject.
        Assert.Contains($"Subject: Discussions - there is a reply to you in the {title} discussion", MailsTo(author, title, 1).Single());
        Reply(replier, did, guestPost, "to the guest");
        // Ann gets one mail for the reply to the author and one for the reply to the guest. Both
        // use the subscribers' subject, not the author's.
        var mails = MailsTo(ann, title, 2);
        Assert.Equal(2, mails.Count);
        Assert.All(mails, m => Assert.Contains($"Subject: Discussions - new reply to {title}", m)); // not the author's subject
        Assert.Empty(MailsTo(bob, title, 0));
    }

    [Fact]
    public void AdminEditsTheSmartMenuHomePage_AndTheHomePaneShowsIt()
    {
        using var admin = As("admin");
        using var user = As(Users[0]);
        try
        {
            // A standard user has no edit link, so Link throws, and opening the URL directly sends
            // the user back home.
            Assert.Throws<KeyNotFoundException>(() => user.Get().Link("Edit Smart Menu Home page"));
            Assert.DoesNotContain("ml-d-aesmh", user.Get("?ml-d-aesmh=1").Url.Query); // sent back home
            var page = admin.Click("Edit Smart Menu Home page");
            Assert.Contains("Edit Smart Menu Home page", page.Text);
            // The form's only textarea holds the home page HTML.
            var home = admin.Post("Save", new Dictionary<string, string>
            { [page.Form.Fields.Single(f => f.Tag == "textarea").Name] = "<h2>Welcome to rules</h2>" });
            Assert.Contains("<td><h2>Welcome to rules</h2></td>", home.Html); // back on the home pane
            // The HTML is stored exactly as entered; finally clears it so other tests see no
            // custom home pane.
            Assert.Equal("<h2>Welcome to rules</h2>", site.Sql("SELECT SmartMenuHomePage FROM Syvivik_Discussions_Configure"));
        }
        finally { site.Sql("UPDATE Syvivik_Discussions_Configure SET SmartMenuHomePage = NULL"); }
    }

    [Fact]
    public void ShareToFacebook_RedirectsToTheSharePage_OrToFacebooksAuthorizeWithAnAppID()
    {
        using var admin = As("admin");
        // ml-d-and=1 opens the add-discussion form; ticking the trFacebook checkbox makes saving
        // redirect to a share page.
        var page = admin.Get("?ml-d-and=1");
        var to = PostNoRedirect(admin, "Save", new Dictionary<string, string>
        { [FieldIn(page, "trTitle")] = "Shared rules", ["tbAddNewDiscussionBody"] = "<p>Look <b>here</b></p>", [FieldIn(page, "trFacebook")] = "on" });
        // The saved ids are looked up by the unique body, since the redirect does not lead to the
        // discussion.
        var ids = site.Sql("SELECT DiscussionID, ID FROM Syvivik_Discussions_Posts WHERE Body = '<p>Look <b>here</b></p>'").Split('\t');
        var (did, pid) = (ids[0], ids[1]);
        Assert.Equal("http://syvivik.example/discussions/support/facebook.aspx", to.GetLeftPart(UriPartial.Path));
        // The caption is the title and the message is the body with its tags removed: "<p>Look
        // <b>here</b></p>" becomes "Look here".
        Assert.Equal(("Shared rules", "Look here"), (Query(to, "fbCaption"), Query(to, "fbMessage")));
        // The shared link points at the post through ml-d-mpids, and the calling-page URL points
        // at the discussion.
        Assert.Equal($"{site.Url}Default.aspx?ml-d-did={did}&ml-d-mpids={pid}", Query(to, "fbLink"));
        Assert.Equal($"{site.Url}Default.aspx?ml-d-did={did}", Query(to, "urlClientCallingPage"));

        using var user = As(Users[2]);
        page = user.Get($"?ml-d-did={did}&ml-d-anr=1");
        // A reply shares its own body, but the caption is still the discussion's title.
        to = PostNoRedirect(user, "Save", new Dictionary<string, string> { ["tbAddNewReplyBody"] = "<p>Shared reply</p>", [FieldIn(page, "trFacebook")] = "on" });
        var reply = site.Sql($"SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did} AND Body = '<p>Shared reply</p>'");
        Assert.Equal(("Shared rules", "Shared reply"), (Query(to, "fbCaption"), Query(to, "fbMessage")));
        Assert.Equal($"{site.Url}Default.aspx?ml-d-did={did}&ml-d-mpids={reply}", Query(to, "fbLink"));

        using var own = site.NewBrowser(); // example/FacebookApp.aspx: the same forum with mlFacebookAppID/Secret set
        own.LoginAsAdmin("FacebookApp.aspx");
        page = own.Get("FacebookApp.aspx?ml-d-anp=1");
        to = PostNoRedirect(own, "Save", new Dictionary<string, string>
        {
            [FieldIn(page, "trTitle")] = "Shared poll rules", ["tbAddNewPollBody"] = "<p>Vote</p>", [FieldIn(page, "trFacebook")] = "on",
            ["tbPollQuestion1"] = "Q?", ["tbAnswer1_1"] = "Yes", ["tbAnswer1_2"] = "No",
        });
        // On the page with an app id set, sharing goes to the authorize URL instead, and
        // redirect_uri points back to the new discussion on that page.
        did = site.Sql("SELECT ID FROM Syvivik_Discussions_Discussions WHERE Title = 'Shared poll rules'");
        Assert.Equal("https://graph.facebook.com/oauth/authorize", to.GetLeftPart(UriPartial.Path));
        Assert.Equal(("123456789", "publish_stream"), (Query(to, "client_id"), Query(to, "scope")));
        Assert.Equal($"{site.Url}FacebookApp.aspx?ml-d-did={did}", Query(to, "redirect_uri"));
    }

    /// <summary>The actions a page offers: the header's New Category/Discussion/Poll/Reply links, the posts' edit/delete links.</summary>
    static string Actions(Page p) => string.Join(" ",
        new[] { ("anc", "New Category"), ("and", "New Discussion"), ("anp", "New Poll"), ("anr", "New Reply") }
            .Where(a => Regex.IsMatch(p.Html, $"<a href=\"[^\"]*ml-d-{a.Item1}=1[^\"]*\"><img title=\"{a.Item2}\"")).Select(a => a.Item1)
            .Concat(new[] { "edit", "delete" }.Where(c => p.Html.Contains($"class=\"Discussions1-post-{c}Link\""))));

    /// <summary>For guest, user, moderator, admin: the actions on the home, a category's and a discussion's page.</summary>
    void AssertActions(string cid, string did, params string[] expected)
    {
        // The roles in order are guest, standard user, moderator and admin; expected[i] is the row
        // for who[i].
        var who = new[] { null, Users[0], Users[2], "admin" };
        for (var i = 0; i < who.Length; i++)
        {
            using var b = As(who[i]);
            // Each page's actions are joined with "|" in the order home, category, discussion. For
            // example, "|anc and anp|anr" means nothing on home, three add links in the category
            // and a reply link in the discussion. The role prefix names the failing role in the
            // assert message.
            Assert.Equal((who[i] ?? "guest") + ": " + expected[i],
                (who[i] ?? "guest") + ": " + string.Join("|", new[] { "", $"?ml-d-cid={cid}", $"?ml-d-did={did}" }.Select(u => Actions(b.Get(u)))));
        }
    }

    [Fact]
    public void AccessRules_DefaultConfig_AndAfterTheConfigRowsChange()
    {
        // The category is added straight into the database under the root (PID 0).
        var cid = site.Sql("INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, 'Access rules'); SELECT LAST_INSERT_ID();");
        var (did, _) = AddDiscussion(cid, "Access topic rules");
        // At the defaults only admins add at the root, while users, moderators and admins add in a
        // category. The edit and delete links start at moderators.
        AssertActions(cid, did,
            "||",
            "|anc and anp|anr",
            "|anc and anp|anr edit delete",
            "anc and anp|anc and anp|anr edit delete");
        using (var guest = As(null))
            Assert.Contains("You don't have access to add a discussion", guest.Get("?ml-d-and=1").Text);
        try
        {
            // Each rule moves to a different level, so the expected rows below show every column
            // taking effect.
            Config("RootDiscussionsCanBeAddedBy = 'Guests', RootCategoriesCanBeAddedBy = 'Moderators', CategoriesCanBeAddedBy = 'Admins', "
                + "RepliesCanBeAddedBy = 'Moderators', RepliesCanBeEditedBy = 'LoggedInUsers', RepliesCanBeDeletedBy = 'Admins'");
            // For example, guests now get "and anp" on home because root discussions are open to
            // guests. Users can edit but not reply, since replies need moderators.
            AssertActions(cid, did,
                "and anp||",
                "and anp|and anp|edit",
                "anc and anp|and anp|anr edit",
                "anc and anp|anc and anp|anr edit delete");
            using var guest = As(null);
            Assert.Contains("Add Discussion", guest.Get("?ml-d-and=1").Text);
            using var user = As(Users[0]);
            // The user asking for the reply form gets the login message, even while logged in.
            Assert.Contains("Please login to reply", user.Get($"?ml-d-did={did}&ml-d-anr=1").Text);
        }
        finally { Config(Defaults); }
    }

    [Fact]
    public void Captcha_IsAskedUpToTheLevelCaptchaIsOnFor_AndAWrongAnswerSavesNothing()
    {
        var (did, _) = AddDiscussion("0", "Captcha topic rules");
        var reply = $"?ml-d-did={did}&ml-d-anr=1";
        // The browsers are guest, standard user, moderator and admin. They are not in a using, so
        // finally disposes them.
        var browsers = new[] { null, Users[0], Users[2], "admin" }.Select(As).ToList();
        try
        {
            // At the default level, a logged-in user is asked. A wrong answer is refused and
            // nothing is stored.
            browsers[1].Get(reply); // the user, by default (LoggedInUsers) asked
            var failed = browsers[1].Post("Save", new Dictionary<string, string> { ["tbAddNewReplyBody"] = "<p>no captcha rules</p>", ["answer"] = "WRONG" });
            Assert.Contains("Please try captcha again", failed.Text);
            Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM Syvivik_Discussions_Posts WHERE Body = '<p>no captcha rules</p>'"));
            // Lets guests reply, so every role gets the reply form and the captcha check covers
            // all four.
            Config("RepliesCanBeAddedBy = 'Guests'"); // so that the guest gets the reply form too
            foreach (var (level, expected) in new[] { ("'Never'", "----"), ("'Guests'", "G---"), ("'LoggedInUsers'", "GU--"), ("'Moderators'", "GUM-"), ("'Admins'", "GUMA") })
            {
                Config("CaptchaIsOnFor = " + level);
                // Position i is "GUMA"[i] if that role's form shows the captcha image and '-' if
                // not. For example, 'LoggedInUsers' gives "GU--": guests and users are asked,
                // moderators and admins are not.
                var seen = string.Concat(browsers.Select((b, i) => b.Get(reply).Html.Contains("alt=\"captcha\"") ? "GUMA"[i] : '-'));
                Assert.Equal(level + " " + expected, level + " " + seen);
            }
        }
        finally
        {
            // Restores the NULL defaults changed above.
            Config(Defaults);
            browsers.ForEach(b => b.Dispose());
        }
    }
}
