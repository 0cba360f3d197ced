/*
 * Each test seeds its categories, discussions and posts with site.Sql, opens its own Chromium and
 * clicks through the forum. It answers confirm and alert dialogs with Accept, and waits for
 * reloads or saves with Until. It then checks the database and ends with NoScriptErrors, so a
 * console error fails the test. Chromium owns a chromedriver process and a temporary profile that
 * Dispose releases, which is why every test holds it with using.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Xunit;

namespace Syvivik.Tests;

/// <summary>
/// The client script ml.Discussions (src/_scripts/Discussions.js) in Debian's chromium, headless, through the
/// example site: the jobs only a browser runs (Smart menu branches, subscribing, deleting a post, the poll editor,
/// replying to a comment). The data they need is put in with Site.Sql; names are unique so runs do not meet.
/// </summary>
[Collection(SiteCollection.Name)]
public class BrowserTests(Site site)
{
    /// <summary>
    /// Eight hex digits of a new GUID are appended, e.g. "Top 3f2a9c01", so titles and bodies can
    /// be found again by exact text.
    /// </summary>
    static string Unique(string what) => what + " " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The insert and LAST_INSERT_ID run in one call, so the id returned is that of the row just
    /// inserted.
    /// </summary>
    string Id(string sql) => site.Sql(sql + "; SELECT LAST_INSERT_ID();");

    /// <summary>
    /// Lets a test poll the database until a row saved through the browser shows up.
    /// </summary>
    string Found(string sql) => site.Sql(sql) is var s && s != "" ? s : null; // null keeps Until waiting

    /// <summary>
    /// Inserts a discussion and its start post (parent 0, IsDiscussionStart 1), and returns the
    /// discussion id.
    /// </summary>
    string Discussion(int categoryId, string title)
    {
        var did = Id($"INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Title, Status) VALUES ({categoryId}, '{title}', 'Open')");
        Post(did, categoryId, 0, "Start of " + title, 1);
        return did;
    }

    /// <summary>
    /// Every post is written as user 1 with nickname admin. pid is the parent post id, 0 for none,
    /// and the new post's id is returned.
    /// </summary>
    string Post(string did, int categoryId, int pid, string body, int start = 0) =>
        Id("INSERT INTO Syvivik_Discussions_Posts (PID, DiscussionID, CategoryID, UserID, Nickname, Body, Timestamp, IsDiscussionStart) " +
           $"VALUES ({pid}, {did}, {categoryId}, 1, 'admin', '{body}', NOW(), {start})");

    /// <summary>
    /// A top category holding a sub category holding a discussion gives the menu a second-level
    /// branch to open and close.
    /// </summary>
    [Fact]
    public void SmartMenuBranch_OpensAndCloses_ScriptLoadsBeforeTheStartupScripts()
    {
        var top = Id($"INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, '{Unique("Top")}')");
        var sub = Id($"INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES ({top}, '{Unique("Sub")}')");
        var did = Discussion(int.Parse(sub), Unique("Branch"));
        using var c = new Chromium(site);
        c.Open("");
        // the web resource is a <script src> ahead of the inline script that calls initialize
        Assert.Equal(true, c.Js("var s = [].slice.call(document.scripts);" +
            "var inc = s.findIndex(function (e) { return /WebResource\\.axd/.test(e.src); });" +
            "var init = s.findIndex(function (e) { return /ml\\.Discussions\\.initialize\\(/.test(e.text); });" +
            "return inc >= 0 && inc < init && typeof ml.Discussions.ToggleMenuItem === 'function';"));
        // Menu row ids hold the path of ids joined by '-', with a discussion as d{id}. For
        // example, top 5, sub 6 and discussion 9 give "5-6-d9".
        IWebElement Row(string path) => c.Driver.FindElement(By.Id("Discussions1-trMenu-" + path));
        // The toggle's state is read from its image src, so open and closed are told apart only by
        // comparing srcs.
        string Toggle(string id) => c.Driver.FindElement(By.Id("Discussions1-imgToggle-" + id)).GetAttribute("src");
        var (subRow, discRow) = ($"{top}-{sub}", $"{top}-{sub}-d{did}");
        var (open, closed) = (Toggle(top), Toggle(sub)); // level 2 starts collapsed (AutoCollapseLevel 2)
        Assert.NotEqual(open, closed);
        Assert.True(Row(subRow).Displayed);
        Assert.False(Row(discRow).Displayed);

        // Opening the sub branch shows its discussion and switches its icon to the open image.
        c.Driver.FindElement(By.Id("Discussions1-imgToggle-" + sub)).Click();
        Assert.True(Row(discRow).Displayed);
        Assert.Equal(open, Toggle(sub));

        Row(top).FindElement(By.CssSelector("a[onclick*=ToggleMenuItem]")).Click(); // the category title closes its branch
        Assert.False(Row(subRow).Displayed);
        Assert.False(Row(discRow).Displayed);
        // Closing the top branch hides every row under it, including the sub branch's rows, and
        // its icon shows closed.
        Assert.Equal(closed, Toggle(top));
        Assert.Equal(site.Url, c.Driver.Url); // href="" + return false: no navigation

        // Reopening the top branch shows the sub branch's discussion again, because the sub branch
        // was left open.
        c.Driver.FindElement(By.Id("Discussions1-imgToggle-" + top)).Click();
        Assert.True(Row(subRow).Displayed && Row(discRow).Displayed);
        c.NoScriptErrors();
    }

    /// <summary>
    /// A second category is added so the reloaded page still has content to show once the first is
    /// gone.
    /// </summary>
    [Fact]
    public void DeletingTheShownCategoryInTheSmartMenu_LandsOnAWorkingPage()
    {
        var (title, other) = (Unique("Gone"), Unique("Stays"));
        var cid = Id($"INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, '{title}')");
        Id($"INSERT INTO Syvivik_Discussions_Categories (PID, Title) VALUES (0, '{other}')");
        using var c = new Chromium(site);
        c.Login();
        c.Open("Default.aspx?ml-d-cid=" + cid);
        // The delete link sits in the admin overlay that opens from the category title in its menu
        // row.
        c.Driver.FindElement(By.CssSelector($"#Discussions1-trMenu-{cid} a[onclick*=smartMenuCategoryAdminOverlay]")).Click();
        c.Driver.FindElement(By.LinkText("delete")).Click();
        // A confirm comes first and an alert after it; Accept answers each in turn.
        Assert.StartsWith("Delete this category", c.Accept());
        Assert.Equal("Category deleted", c.Accept());
        // The deleted category's menu row disappearing is taken as a sign that the page has
        // reloaded.
        c.Until(d => d.FindElements(By.Id("Discussions1-trMenu-" + cid)).Count == 0); // reloaded
        Assert.Contains(other, c.Driver.PageSource); // the rest of the forum shows
        Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM Syvivik_Discussions_Categories WHERE ID = {cid}"));
        c.NoScriptErrors();
    }

    /// <summary>
    /// Clicks the checkbox in the discussion's menu row (path 0-d{did}) and checks one
    /// Notifications row for the admin user, then clicks again and checks it is gone.
    /// </summary>
    [Fact]
    public void SubscribingInTheSmartMenu_ShowsTheReply_AndStoresTheNotification()
    {
        var title = Unique("Notify");
        var did = Discussion(0, title);
        using var c = new Chromium(site);
        c.Login();
        var box = c.Driver.FindElement(By.CssSelector($"#Discussions1-trMenu-0-d{did} input[type=checkbox]"));
        box.Click();
        Assert.StartsWith($"You are now subscribed to '{title}'.", c.Accept());
        Assert.True(box.Selected);
        var rows = "SELECT COUNT(*) FROM Syvivik_Discussions_Notifications n JOIN Syvivik_Discussions_DUser u ON u.ID = n.UserID " +
                   $"WHERE u.Nickname = 'admin' AND n.DiscussionID = {did}";
        Assert.Equal("1", site.Sql(rows));
        // and off again (which also keeps a checked, nameless box out of the forms the HTTP tests post)
        box.Click();
        Assert.StartsWith($"You are now unsubscribed from '{title}'.", c.Accept());
        Assert.Equal("0", site.Sql(rows));
        c.NoScriptErrors();
    }

    [Fact]
    public void DeletingAPost_RemovesItFromPageAndDatabase()
    {
        var did = Discussion(0, Unique("Delete"));
        var body = Unique("Doomed reply");
        // The reply's parent is the lowest post id of the discussion, which is the start post that
        // Discussion just wrote.
        var pid = Post(did, 0, int.Parse(site.Sql($"SELECT MIN(ID) FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}")), body);
        using var c = new Chromium(site);
        c.Login();
        c.Open($"Default.aspx?ml-d-did={did}");
        var post = By.Id("Discussions1-post-" + pid);
        c.Driver.FindElement(post).FindElement(By.LinkText("delete")).Click();
        Assert.Equal("Delete this post and its replies?", c.Accept());
        Assert.Equal("Post and it's child posts were deleted", c.Accept());
        c.Until(d => d.FindElements(post).Count == 0); // reloaded
        Assert.DoesNotContain(body, c.Driver.PageSource);
        // After the reload the browser is still on the discussion.
        Assert.EndsWith($"ml-d-did={did}", c.Driver.Url);
        // SUM(ID = pid) counts the deleted post (0) and COUNT(*) leaves only the start post (1).
        Assert.Equal("0\t1", site.Sql($"SELECT SUM(ID = {pid}), COUNT(*) FROM Syvivik_Discussions_Posts WHERE DiscussionID = {did}"));
        c.NoScriptErrors();
    }

    [Fact]
    public void PollWithTwoQuestions_IsCreatedThroughTheEditor()
    {
        var title = Unique("Poll");
        using var c = new Chromium(site);
        c.Login();
        // The editor starts with one question; Add Question adds a second row.
        c.Driver.FindElement(By.CssSelector("img[title='New Poll']")).Click(); // header action
        c.Driver.FindElement(By.CssSelector("input[value='Add Question']")).Click(); // the first question is there already
        var questions = c.Driver.FindElements(By.CssSelector("#tblPollQuestion tr"));
        Assert.Equal(2, questions.Count);
        // A new question has a question field and two answer fields. This extra answer gives the
        // second question four inputs, matching ["Size?", "S", "M", "L"].
        questions[1].FindElement(By.CssSelector("input[value='Add Answer']")).Click();
        string[][] poll = [["Colour?", "Red", "Blue"], ["Size?", "S", "M", "L"]];
        for (var q = 0; q < 2; q++)
        {
            var inputs = questions[q].FindElements(By.CssSelector("input[type=text]"));
            Assert.Equal(poll[q].Length, inputs.Count);
            for (var i = 0; i < inputs.Count; i++) inputs[i].SendKeys(poll[q][i]);
        }
        c.Driver.FindElement(By.CssSelector("#trTitle input")).SendKeys(title);
        c.Driver.FindElement(By.CssSelector("#trBody textarea")).SendKeys("Please vote");
        c.Driver.FindElement(By.CssSelector("#trSaveCancel input[value='Save']")).Click();

        // Saving redirects to the new discussion, whose id appears in the URL.
        c.Until(d => d.Url.Contains("ml-d-did="));
        Assert.Contains("Colour?", c.Driver.PageSource);
        // site.Sql returns rows joined by newlines and columns by tabs, here one question and
        // answer pair per row in SortOrder.
        Assert.Equal("Colour?\tRed\nColour?\tBlue\nSize?\tS\nSize?\tM\nSize?\tL", site.Sql(
            "SELECT q.Title, a.Title FROM Syvivik_Discussions_Discussions d JOIN Syvivik_Discussions_Posts p ON p.DiscussionID = d.ID " +
            "JOIN Syvivik_Discussions_Poll_Questions q ON q.PostID = p.ID JOIN Syvivik_Discussions_Poll_Answers a ON a.QuestionID = q.ID " +
            $"WHERE d.Title = '{title}' ORDER BY q.SortOrder, a.SortOrder"));
        c.NoScriptErrors();
    }

    [Fact]
    public void ReplyToAComment_InCommentsMode_LandsUnderIt()
    {
        var (top, answer) = (Unique("Top comment"), Unique("Answer"));
        using var c = new Chromium(site);
        c.Login(); // on the forum page: the session carries over, and admins need no captcha
        c.Open("Comments.aspx");
        // Types into the reply box and saves it. After a reply link is clicked, the same box sits
        // under that post.
        void Write(string body)
        {
            c.Driver.FindElement(By.Id("Comments1_tbAddNewReplyBody")).SendKeys(body);
            c.Driver.FindElement(By.CssSelector("#Comments1divReplyPost input[value='Save']")).Click();
        }
        Write(top);
        // The parent's id is read from the database once the comment has been stored.
        var parent = c.Until(_ => Found($"SELECT ID FROM Syvivik_Discussions_Posts WHERE Body = '{top}'"));

        // The reply link moves the reply box into the post's cell and puts the post id into the
        // hidden ml-d-parentPostID field, as the next two checks confirm.
        c.Driver.FindElement(By.Id("Comments1-post-" + parent)).FindElement(By.LinkText("reply")).Click();
        Assert.Equal("Comments1-post-" + parent, c.Js("return document.getElementById('Comments1divReplyPost').parentNode.id"));
        Assert.Equal(parent, c.Js("return document.getElementsByName('ml-d-parentPostID')[0].value"));
        Write(answer);

        var child = c.Until(_ => Found($"SELECT ID FROM Syvivik_Discussions_Posts WHERE Body = '{answer}' AND PID = {parent}"));
        // Post cell ids in document order, so their positions give the order in which the posts
        // are shown.
        var posts = c.Driver.FindElements(By.CssSelector("td[id^='Comments1-post-']")).Select(e => e.GetAttribute("id")).ToList();
        Assert.Equal(posts.IndexOf("Comments1-post-" + parent) + 1, posts.IndexOf("Comments1-post-" + child)); // shown right under it
        c.NoScriptErrors();
    }

    /// <summary>Debian's chromium through Debian's chromedriver, both named explicitly (nothing is downloaded), headless, fresh profile.</summary>
    sealed class Chromium : IDisposable
    {
        public readonly ChromeDriver Driver;
        readonly Site _site;
        /// <summary>
        /// Each instance gets its own temporary directory as the profile (--user-data-dir), so no
        /// browser state is shared between tests.
        /// </summary>
        readonly DirectoryInfo _profile = Directory.CreateTempSubdirectory("syvivik-chromium-");

        public Chromium(Site site)
        {
            _site = site;
            var service = ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver");
            service.HideCommandPromptWindow = true;
            var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
            options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking",
                "--disable-component-update", "--no-first-run", "--user-data-dir=" + _profile.FullName);
            // Logging every browser console entry is what lets NoScriptErrors read the console.
            options.SetLoggingPreference(LogType.Browser, LogLevel.All);
            // Driver commands that take longer than 60 seconds fail.
            Driver = new ChromeDriver(service, options, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// path is relative to the site root, and "" opens the forum home.
        /// </summary>
        public void Open(string path) => Driver.Navigate().GoToUrl(_site.Url + path);

        public object Js(string script) => Driver.ExecuteScript(script);

        /// <summary>
        /// Polls every 100 ms until the condition returns something other than null or false, and
        /// returns that value. After 20 seconds WebDriverWait throws a timeout.
        /// </summary>
        public T Until<T>(Func<IWebDriver, T> condition) =>
            new WebDriverWait(Driver, TimeSpan.FromSeconds(20)) { PollingInterval = TimeSpan.FromMilliseconds(100) }.Until(condition);

        /// <summary>Waits for an alert() or confirm(), accepts it and returns its text.</summary>
        public string Accept()
        {
            // No dialog open yet makes SwitchTo().Alert() throw; returning null keeps Until
            // polling.
            var alert = Until(d => { try { return d.SwitchTo().Alert(); } catch (NoAlertPresentException) { return null; } });
            // The text is read before accepting, because the dialog is gone afterwards.
            var text = alert.Text;
            alert.Accept();
            return text;
        }

        /// <summary>admin/admin through the forum's login controls; returns on the forum home.</summary>
        public void Login()
        {
            // The login inputs are found by the ending of their class, taken from Steps.
            Open("");
            Driver.FindElement(By.CssSelector($"input[class$='{Steps.Username}']")).SendKeys("admin");
            Driver.FindElement(By.CssSelector($"input[class$='{Steps.Password}']")).SendKeys("admin");
            Driver.FindElement(By.Id("btnLogin")).Click();
            // Login counts as done once the logout button is rendered.
            Until(d => d.FindElements(By.CssSelector($"input[alt='{Steps.LogoutButton}']")).Count > 0);
        }

        /// <summary>No script error in the console since the last look (the site has no favicon: that 404 is not one).</summary>
        public void NoScriptErrors() =>
            Assert.Empty(Driver.Manage().Logs.GetLog(LogType.Browser)
                .Where(e => e.Level == LogLevel.Severe && !e.Message.Contains("favicon.ico")).Select(e => e.Message));

        /// <summary>
        /// Quit ends both the browser and chromedriver. The profile is deleted last; an IOException
        /// from that delete is swallowed so cleanup cannot fail the test.
        /// </summary>
        public void Dispose()
        {
            Driver.Quit();
            Driver.Dispose();
            try { _profile.Delete(true); } catch (IOException) { }
        }
    }
}
