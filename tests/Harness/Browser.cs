using System.Net;
using System.Text.RegularExpressions;

namespace Syvivik.Tests;

/// <summary>
/// A user's browser without script: HTTP with a cookie jar, redirects followed, WebForms posted back the way a
/// browser posts them (all named fields with their current values, the hidden __VIEWSTATE etc., the clicked button).
/// </summary>
public sealed class Browser : IDisposable
{
    /// <summary>
    /// One client per browser, so its cookie jar, and with it the site's session, lasts across all
    /// requests.
    /// </summary>
    readonly HttpClient _http;
    public Site Site { get; }
    public CookieContainer Cookies { get; } = new();
    /// <summary>The page last loaded.</summary>
    public Page Page { get; private set; }

    public Browser(Site site)
    {
        Site = site;
        // The handler follows redirects, so after a post-redirect-get the returned Page is the
        // target page and not the 302.
        _http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true })
        { BaseAddress = new Uri(site.Url), Timeout = TimeSpan.FromSeconds(120) };
    }

    /// <summary>GET a page ("" = the forum home, "Comments.aspx", "?ml-d-did=3", or an absolute URL).</summary>
    public Page Get(string url = "") => Send(new HttpRequestMessage(HttpMethod.Get, url));

    /// <summary>
    /// Posts the current page's form back, as a click on <paramref name="button"/> (a field hint, see Form.Find;
    /// null = no button, e.g. with __EVENTTARGET in <paramref name="fields"/>). Fields are given by hint or name.
    /// Files: field hint => (file name, content).
    /// </summary>
    public Page Post(string button, IDictionary<string, string> fields = null,
        IDictionary<string, (string Name, byte[] Data)> files = null)
    {
        // The form comes from the page last loaded, so a Post must come after a Get or Post that
        // returned that form.
        var form = Page.Form ?? throw new InvalidOperationException("no form on " + Page.Url);
        var values = form.Values();
        foreach (var (hint, value) in fields ?? new Dictionary<string, string>())
        {
            // A hint that matches no field is used as the raw name. This is how __EVENTTARGET or a
            // hidden field that script would add gets posted.
            var name = form.TryFind(hint)?.Name ?? hint;
            // The given value replaces every earlier one of that name, so a set field is posted
            // exactly once.
            values.RemoveAll(v => v.Key == name);
            values.Add(new(name, value));
        }
        if (button != null)
        {
            var b = form.Find(button);
            // An image button posts its click point as name.x and name.y and not its value; any
            // point counts as a click.
            if (b.Type == "image") { values.Add(new(b.Name + ".x", "1")); values.Add(new(b.Name + ".y", "1")); }
            else values.Add(new(b.Name, b.Value ?? ""));
        }
        HttpContent content;
        if (form.Multipart)
        {
            var mp = new MultipartFormDataContent();
            foreach (var (k, v) in values)
            {
                // A null value, such as a submit without value, goes as an empty part.
                var part = new StringContent(v ?? "");
                part.Headers.ContentType = null; // as browsers send plain fields
                mp.Add(part, k);
            }
            // Files go only into a multipart body, as a browser sends them.
            foreach (var (hint, file) in files ?? new Dictionary<string, (string, byte[])>())
            {
                var data = new ByteArrayContent(file.Data);
                // Find throws for an unknown hint, so a mistyped file field fails the test and is
                // not left out silently.
                data.Headers.ContentType = new("application/octet-stream");
                mp.Add(data, form.Find(hint).Name, file.Name);
            }
            content = mp;
        }
        else content = new FormUrlEncodedContent(values);
        // The action is resolved against the current URL; an empty action posts back to the page
        // itself, query included.
        return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Page.Url, form.Action)) { Content = content });
    }

    /// <summary>A __doPostBack(target, argument) as a link button's script would do it.</summary>
    public Page PostBack(string target, string argument = "", IDictionary<string, string> fields = null)
    {
        // The given fields are copied first and the two event fields set after, so these win over
        // the same keys in fields.
        var all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>())
        { ["__EVENTTARGET"] = target, ["__EVENTARGUMENT"] = argument };
        // No button is added, so the server takes the event target as the cause of the postback.
        return Post(null, all);
    }

    /// <summary>Follows a link of the current page whose text (tags stripped) or title/alt holds <paramref name="text"/>.</summary>
    public Page Click(string text) => Get(Page.Link(text));

    Page Send(HttpRequestMessage request)
    {
        // Synchronous send; the body is read before the response is disposed.
        using var response = _http.Send(request);
        var html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        // The request URI after redirects is the final one, so Url is where the redirects ended. A
        // non-2xx status does not throw, so tests can look at error pages.
        return Page = new Page(response.RequestMessage!.RequestUri!, (int)response.StatusCode, html);
    }

    public void Dispose() => _http.Dispose();
}

/// <summary>A loaded page: its URL, status, HTML, text and first form.</summary>
public sealed class Page
{
    public Uri Url { get; }
    public int Status { get; }
    public string Html { get; }
    public Form Form { get; }

    public Page(Uri url, int status, string html)
    {
        (Url, Status, Html) = (url, status, html);
        // Only the first form is parsed: the lazy match ends at the first </form>, so later forms
        // are not seen.
        var m = Regex.Match(html, @"<form\b([^>]*)>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (m.Success) Form = new Form(Html5.Attributes(m.Groups[1].Value), m.Groups[2].Value);
    }

    /// <summary>The visible text: no tags, no script/style, entities decoded, white space collapsed.</summary>
    public string Text => Html5.Text(Html);

    /// <summary>True when the page has an element with this id (e.g. "Discussions1-divMenu").</summary>
    public bool HasId(string id) => Regex.IsMatch(Html, $@"\bid\s*=\s*[""']{Regex.Escape(id)}[""']");

    /// <summary>href of the first link whose text, title or img alt holds <paramref name="text"/>.</summary>
    public string Link(string text)
    {
        // Links are tried in page order and the first hit wins; the match is case-sensitive.
        foreach (Match a in Regex.Matches(Html, @"<a\b([^>]*)>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            var attrs = Html5.Attributes(a.Groups[1].Value);
            var inner = a.Groups[2].Value;
            // Catches the alt or title of an image inside the link (double-quoted only), for links
            // that have no text.
            var alts = Regex.Matches(inner, @"\b(?:alt|title)\s*=\s*""([^""]*)""").Select(x => x.Groups[1].Value);
            if (attrs.TryGetValue("href", out var href) &&
                (Html5.Text(inner).Contains(text) || attrs.GetValueOrDefault("title", "").Contains(text) || alts.Any(x => x.Contains(text))))
                return WebUtility.HtmlDecode(href);
        }
        throw new KeyNotFoundException($"no link \"{text}\" on {Url}");
    }

    public override string ToString() => $"{Status} {Url}\n{Text}";
}

/// <summary>One field of a form: input, select or textarea.</summary>
public sealed record Field(string Tag, string Type, string Name, string Value, bool Checked, IReadOnlyDictionary<string, string> Attrs)
{
    public string Id => Attrs.GetValueOrDefault("id");
    public bool Disabled => Attrs.ContainsKey("disabled");
    /// <summary>For a select: (value, text, selected) of each option.</summary>
    public List<(string Value, string Text, bool Selected)> Options { get; init; } = new();

    /// <summary>Matches a hint: the name, the name's end after '_' or '$', the id, the alt text, or a css class ending in it.</summary>
    public bool Matches(string hint) =>
        Name == hint || Name != null && (Name.EndsWith("_" + hint) || Name.EndsWith("$" + hint)) || Id == hint
        || Attrs.GetValueOrDefault("alt") == hint || Attrs.GetValueOrDefault("value") == hint && Type is "submit" or "button"
        || Attrs.GetValueOrDefault("class", "").Split(' ').Any(c => c.Length > 0 && c.EndsWith(hint));
}

/// <summary>A parsed form: its fields in page order and what a browser would post.</summary>
public sealed class Form
{
    public string Action { get; }
    public bool Multipart { get; }
    public List<Field> Fields { get; } = new();

    public Form(Dictionary<string, string> attrs, string body)
    {
        Action = WebUtility.HtmlDecode(attrs.GetValueOrDefault("action", ""));
        Multipart = attrs.GetValueOrDefault("enctype", "").Contains("multipart");
        // Comments are removed first so that fields commented out in the markup are not posted.
        var rx = new Regex(@"<(input)\b([^>]*)>|<(select)\b([^>]*)>(.*?)</select>|<(textarea)\b([^>]*)>(.*?)</textarea>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        foreach (Match m in rx.Matches(Html5.NoComments(body)))
        {
            if (m.Groups[1].Success)
            {
                var a = Html5.Attributes(m.Groups[2].Value);
                var type = a.GetValueOrDefault("type", "text").ToLowerInvariant();
                // Defaults as in browsers: a checkbox or radio without value posts "on". A submit
                // or image without value gets null, which Post sends as "". Every other input gets
                // "".
                var value = a.GetValueOrDefault("value") ?? (type is "checkbox" or "radio" ? "on" : type is "image" or "submit" ? null : "");
                Fields.Add(new Field("input", type, a.GetValueOrDefault("name"), value, a.ContainsKey("checked"), a));
            }
            else if (m.Groups[3].Success)
            {
                var a = Html5.Attributes(m.Groups[4].Value);
                // An option runs to the next option, an </optgroup or the end of the select,
                // because </option> may be left out. Html5.Text strips any closing tag from its
                // text.
                var options = Regex.Matches(m.Groups[5].Value, @"<option\b([^>]*)>(.*?)(?=<option\b|</optgroup|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                    .Select(o => (A: Html5.Attributes(o.Groups[1].Value), T: Html5.Text(o.Groups[2].Value)))
                    .Select(o => (o.A.GetValueOrDefault("value") ?? o.T, o.T, o.A.ContainsKey("selected"))).ToList();
                // The first selected option, else the first option, as a browser shows a single
                // select; null when there are no options.
                var chosen = options.Where(o => o.Item3).Select(o => o.Item1).FirstOrDefault() ?? options.Select(o => o.Item1).FirstOrDefault();
                Fields.Add(new Field("select", "select", a.GetValueOrDefault("name"), chosen, false, a) { Options = options });
            }
            else
            {
                var a = Html5.Attributes(m.Groups[7].Value);
                // One newline right after <textarea> is not part of the value, as in HTML parsing.
                var text = WebUtility.HtmlDecode(Regex.Replace(m.Groups[8].Value, @"^\r?\n", ""));
                Fields.Add(new Field("textarea", "textarea", a.GetValueOrDefault("name"), text, false, a));
            }
        }
    }

    /// <summary>
    /// Fields without a name are never found, since they cannot be posted; the first match in page
    /// order wins.
    /// </summary>
    public Field TryFind(string hint) => Fields.FirstOrDefault(f => f.Name != null && f.Matches(hint));

    /// <summary>The field a hint names (see Field.Matches); throws with the list of fields when there is none.</summary>
    public Field Find(string hint) => TryFind(hint) ?? throw new KeyNotFoundException(
        $"no field \"{hint}\" in the form; fields: " + string.Join(", ", Fields.Select(f => $"{f.Type}:{f.Name}#{f.Id}.{f.Attrs.GetValueOrDefault("class")}")));

    /// <summary>The value of the field a hint names.</summary>
    public string this[string hint] => Find(hint).Value;

    /// <summary>What a browser posts without a click: named, enabled fields; checked boxes only; no buttons or files.</summary>
    public List<KeyValuePair<string, string>> Values() => Fields
        .Where(f => !string.IsNullOrEmpty(f.Name) && !f.Disabled && f.Type is not ("submit" or "image" or "button" or "reset" or "file"))
        .Where(f => f.Type is not ("checkbox" or "radio") || f.Checked)
        .Where(f => f.Tag != "select" || f.Value != null)
        .Select(f => new KeyValuePair<string, string>(f.Name, f.Value)).ToList();
}

static class Html5
{
    /// <summary>
    /// A name, then an optional value in double, single or no quotes. A bare name such as "checked"
    /// or "disabled" gets "".
    /// </summary>
    static readonly Regex Attr = new(@"([^\s=/>""']+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");

    /// <summary>Attributes of a tag, names lower-cased, values decoded; the first of a repeated name wins (as in browsers).</summary>
    public static Dictionary<string, string> Attributes(string tag)
    {
        var d = new Dictionary<string, string>();
        foreach (Match m in Attr.Matches(tag))
        {
            var v = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : "";
            d.TryAdd(m.Groups[1].Value.ToLowerInvariant(), WebUtility.HtmlDecode(v));
        }
        return d;
    }

    public static string NoComments(string html) => Regex.Replace(html, "<!--.*?-->", "", RegexOptions.Singleline);

    public static string Text(string html)
    {
        // Script and style go with their content; \1 makes the close tag match the open one.
        var s = Regex.Replace(NoComments(html), @"<(script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        // Tags become a space so that words on both sides stay apart.
        s = Regex.Replace(s, "<[^>]*>", " ");
        // Entities are decoded after the tags are gone, so an encoded "&lt;b&gt;" stays in the
        // text as "<b>".
        return Regex.Replace(WebUtility.HtmlDecode(s), @"\s+", " ").Trim();
    }
}
