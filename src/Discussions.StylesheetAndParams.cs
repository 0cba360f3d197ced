/*
 * Builds the control's scoped stylesheet, parses and rebuilds URL query strings, reads the request
 * parameters that pick the forum view, and creates helper objects on first use. GetStylesheet
 * emits one CSS rule per line, and every selector carries ClientBaseID so the rules apply only to
 * this control's markup. QueryString turns a URL into name/value pairs that can be edited and
 * written back as a query string. ParamsClass reads each request parameter at most once per
 * instance and caches the result, so repeated checks during one request cost nothing. The
 * mlConfig, mlImageUrls and mlEmail accessors create their objects on first access and keep them
 * for the control's lifetime.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        // Main stylesheet for site
        private String GetStylesheet()
        {
            // Every rule is appended after a newline, so the emitted block has one rule per line
            // and the text begins with a line break before the style tag.
            string sep = Environment.NewLine;
            StringBuilder sb = new StringBuilder("");
            // The rules are wrapped in a style element so the result can be written straight into
            // the page markup. It is not a path to a separate CSS file.
            sb.Append("" + sep + "<style type=\"text/css\">");
            // Each class selector is ClientBaseID followed by a suffix. For example, with
            // ClientBaseID "d1" this rule becomes ".d1-divContainer {...}". Markup that renders
            // these elements must build its class names the same way or the rules will not match.
            sb.Append("" + sep + "." + ClientBaseID + "-divContainer {position:relative;width:100%;border:solid 1px #ddd;background-color:#fff;padding:4px;font-size:1em;font-family:Verdana;}");
            sb.Append("" + sep + "." + ClientBaseID + "-divContainer a {text-decoration:underline; color:#0066D1;}");
            sb.Append("" + sep + "." + ClientBaseID + "-divContainer a:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-divMenu {width:350px;border:solid 0px blue;}");
            sb.Append("" + sep + "." + ClientBaseID + "-tdSplit {width:20px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-divHeader {font-family:Tahoma;font-size:11px;border:solid 0px green;}");
            sb.Append("" + sep + "." + ClientBaseID + "-divDiscussion {font-family:Tahoma;border:solid 1px #ff7700}");
            // Rules that start with "#" target an element id (ClientBaseID + "-tblMenu") rather
            // than a class, so they apply only inside the one menu table that carries that id.
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu {font-family:Verdana, Tahoma;font-size:12px;}");
            // The background image URL comes from mlImageUrls, which creates its ImageUrls object
            // on first use. The URL text is inserted unquoted inside url(...), so it must not
            // contain characters that break CSS syntax, such as a closing parenthesis or a space.
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu tr." + ClientBaseID + "-menu-category-l1 {background:url(" + mlImageUrls.Menu.CategoryBackground_l1 + ");color:#666;font-weight:bold;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu tr." + ClientBaseID + "-menu-category-l1 td {padding:1px;border-top:solid 0px #FCA60F;border-bottom:solid 0px #FCA60F;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu tr." + ClientBaseID + "-menu-category-l1 td." + ClientBaseID + "-menu-title {border-left:0px solid #FCA60F;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td {text-align:center;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-indent {width:12px;padding:1px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-toggle {width:12px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-title {text-align:left;}");
            // The "-l1" cells (topics, replies, views) get a filled orange background for
            // first-level category rows. The plain variants below only set the width.
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-topics-l1 {background:#F9AE2D;color:#fff;;width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-replies-l1 {background:#F9AE2D;color:#fff;;width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-views-l1 {background:#F9AE2D;color:#fff;;width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-topics {width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-replies {width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-views {width:24px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu td." + ClientBaseID + "-menu-notify {background:#fdfdd7;width:24px;}");
            // Category links come in an "-l1" form (grey, for top-level rows) and a plain form
            // (green, with a hover fill). The renderer chooses the variant by nesting level.
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu a." + ClientBaseID + "-menu-category-l1 {color:#666;font-weight:bold;text-decoration:none;font-size:14px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu a." + ClientBaseID + "-menu-category {color:#649C80;font-weight:bold;text-decoration:none;font-size:14px;}");
            sb.Append("" + sep + "#" + ClientBaseID + "-tblMenu a." + ClientBaseID + "-menu-category:hover {background-color:#649C80;color:#fff;font-weight:bold;text-decoration:none;}");
            // The "!IMPORTANT" flags stop the container-wide "a" rule above, which underlines
            // links, from overriding the no-underline style on discussion links.
            sb.Append("" + sep + "." + ClientBaseID + "-menu-discussion {color:#649C80;text-decoration:none !IMPORTANT;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-menu-discussion:hover {background:#FCA60F;color:#fff;text-decoration:none !IMPORTANT;}");
            sb.Append("" + sep + "." + ClientBaseID + "-menu-discussion-selected {background:#FCA60F;color:#fff !important;font-weight:bold;text-decoration:none !IMPORTANT;}");
            // The standardList rules style a full-width table with collapsed borders. Only item
            // cells get a border and padding; the header row gets only a background colour.
            sb.Append("" + sep + "table." + ClientBaseID + "-menu-standardList_table {width:100%;border-collapse:collapse;}");
            sb.Append("" + sep + "tr." + ClientBaseID + "-menu-standardList_headerRow {background-color:#E7F1FB;}");
            sb.Append("" + sep + "td." + ClientBaseID + "-menu-standardList_headerCell {}");
            sb.Append("" + sep + "tr." + ClientBaseID + "-menu-standardList_itemRow {}");
            sb.Append("" + sep + "td." + ClientBaseID + "-menu-standardList_itemCell {border:solid 1px #ccc;padding:4px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-menu-createdby {font-family:Verdana;font-size:11px;color:#666;}");
            sb.Append("" + sep + "." + ClientBaseID + "-menu-lastActivity {font-family:Verdana;font-size:11px;color:#666;}");
            sb.Append("" + sep + "." + ClientBaseID + "-menu-smart-itemRow {}");
            // The "-hover" class holds only the highlight colour. Swapping between it and the
            // plain item-row class is what makes a row appear highlighted.
            sb.Append("" + sep + "." + ClientBaseID + "-menu-smart-itemRow-hover {background-color:#FDFDD7;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-logo-image {height:50px;border:0;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-logo-link {margin-left:5px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-home {font-size: 12px; font-weight: bold; color:#50901c;text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-home:hover {text-decoration:underline;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-pageTitle {color:#0684B4;font-weight:bold;font-size:24px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-personalMessagesLink {text-decoration:underline;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-personalMessagesLink:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-personalMessagesLink:visited {}");
            sb.Append("" + sep + "." + ClientBaseID + "-header-rowTop {background-color:#F0F7FF;border:solid 1px #CAEAF9;border-width:1px 1px 0px 1px;padding:2px 2px 2px 2px;}");
            // The breadcrumb bar uses a second image from mlImageUrls as its background. Its fixed
            // 30px height sizes the bar to match that image.
            sb.Append("" + sep + "." + ClientBaseID + "-header-rowBottom {background:url(" + mlImageUrls.Breadcrumb.Background + ");padding:0 5px 0 5px;border:solid 1px #CAEAF9;height:30px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-breadcrumb-rootCrumb {color:#FF00FF;font-weight:bold;font-size:13px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-breadcrumb-rootCrumb {color:#FF00FF;font-weight:bold;font-size:13px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-breadcrumb-parentCrumb {color:#0645AD;font-size:13px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-breadcrumb-currentCrumb {color:#666;font-size:13px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-breadcrumb-splitter {color:black;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-question-cell {padding-top:10px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-question-title {font-weight:bold;font-size:13px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-answer-title {color:blue;margin-left:20px;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-answer-result-text {color:#666;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-answer-result-graphic {background-color:Red;height:20px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-editLink {text-decoration:none;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-editLink:hover {text-decoration:underline;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-stickLink {text-decoration:none;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-stickLink:hover {text-decoration:underline;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-deleteLink {text-decoration:none;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-deleteLink:hover {text-decoration:underline;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-reportLink {text-decoration:none;color:#666;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-reportLink:hover {text-decoration:underline;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-replyLink {text-decoration:none;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-replyLink:hover {text-decoration:underline;}");
            // Vote totals have a positive (blue) and a negative (red) class. The vote links below
            // reuse the same two colours and invert them on hover.
            sb.Append("" + sep + "." + ClientBaseID + "-post-voteResultPositive {color:#0066D1;font-weight:bold;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-voteResultNegative {color:Red;font-weight:bold;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-voteUpLink {text-decoration:none;color:#0066D1;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-voteUpLink:hover {color:white;background-color:#0066D1;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-voteDownLink {text-decoration:none;color:Red;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-post-voteDownLink:hover {color:white;background-color:Red;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-timestamp {color:#666;font-family:Tahoma;font-size:11px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-threadsParentPostContainer {border:solid 1px #999;padding-left:10px;padding-right:20px;background-color:#f7f7f7;margin-bottom:5px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-threadsParentPostUsername {font-weight:bold;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-threadsParentPostBodyText {font-size:12px; color:#666;}");
            sb.Append("" + sep + "." + ClientBaseID + "-post-signatureContainer {font-size:12px;color:#666;border-top:solid 1px #ccc;padding-top:3px;}");
            // This is a td selector, so the yellow highlight only applies when the emphasize class
            // is set on a table cell.
            sb.Append("" + sep + "td." + ClientBaseID + "-post-emphasize {background-color:Yellow;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-row {background-color:#eee;border:solid 1px #aaa;padding:4px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-registerLink {font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-username {font-size:11px;width:80px;height:11px;color:#aaa;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-password {font-size:11px;width:80px;height:11px;color:#aaa;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-welcomeLabel {font-size:12px;color:#666;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-login-welcomeNickname {font-size:14px;color:#DD1E0C;font-weight:bold;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-loggedOutMessage {color:Red;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-loginErrorMessage {color:Red;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-nickpic {width:60px;border:solid 1px #ddd;margin:10px 0 5px 0;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-property-label {font-size:11px; color:#666;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-property-value {font-size:11px; color:#000;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-send-pm-link {text-decoration:underline;font-size:11px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-send-pm-link:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-user-activityMeter {background-color:#FFFF2A;height:10px;border:solid 1px #2A7FFF;}");
            sb.Append("" + sep + "." + ClientBaseID + "-pm-backLink {text-decoration:underline;}");
            sb.Append("" + sep + "." + ClientBaseID + "-pm-backLink:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-pm-titleLink {text-decoration:underline;}");
            sb.Append("" + sep + "." + ClientBaseID + "-pm-titleLink:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-textbox-frontpage {width:82px;color:#aaa;font-size:12px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-textbox-searchpage {width:250px;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-search-result-item-link {font-size:18px;text-decoration:underline;font-family:verdana;}");
            sb.Append("" + sep + "a." + ClientBaseID + "-search-result-item-link:hover {text-decoration:none;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-result-item-writtenBy {color:#aaa;font-size:11px;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-result-item-body {color:#333;font-size:13px;}");
            // The highlight class marks matched words inside search result bodies. The row and
            // row-alternate classes differ only in background, giving striped result lists.
            sb.Append("" + sep + "." + ClientBaseID + "-search-result-item-highlight {background-color:Yellow;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-result-item-row {background-color:#fff;margin-bottom:0px;border:dotted 0px #ccc;}");
            sb.Append("" + sep + "." + ClientBaseID + "-search-result-item-row-alternate {background-color:#f7f7f7;margin-bottom:0px;border:dotted 0px #ccc;}");
            // The closing tag ends the block. A new string is built on every call, so changes to
            // ClientBaseID or to the image URLs show up the next time this runs.
            sb.Append("" + sep + "</style>");
            return sb.ToString();
        }

        /// <summary>
        /// QueryString parameters of a URL
        /// </summary>
        public class QueryString : NameValueCollection
        {
            /// <summary>
            /// Document is the part of the URL before the first '?'. It is read-only from outside
            /// and is set only by FromUrl.
            /// </summary>
            public string Document { get { return document; } }

            /// <summary>
            /// This field stays null for instances built with either constructor. In that case
            /// ToString(true) returns only the query part, because concatenating a null string adds
            /// nothing.
            /// </summary>
            private string document;

            /// <summary>
            /// The parameterless base constructor gives a NameValueCollection with case-insensitive
            /// keys, so "CID" and "cid" refer to the same entry.
            /// </summary>
            public QueryString() : base() { }
            /// <summary>
            /// The copy constructor takes entries from an existing collection, such as
            /// Request.QueryString, but leaves Document null.
            /// </summary>
            public QueryString(NameValueCollection clone) : base(clone) { }

            /// <summary>
            /// Create an instance of QueryString class, based on the parameters of the current page.
            /// </summary>
            public static QueryString FromCurrent()
            {
                // This uses the full absolute URI of the current request, so Document includes the
                // scheme, host and path. It needs a live HttpContext; outside a request,
                // HttpContext.Current is null and the call throws.
                return FromUrl(HttpContext.Current.Request.Url.AbsoluteUri);
            }

            /// <summary>
            /// Create an instance of the QueryString class, based on the parameters of any page.
            /// </summary>
            public static QueryString FromUrl(string url)
            {
                string[] arr = url.Split("?".ToCharArray());
                QueryString ret = new QueryString();
                ret.document = arr[0];
                // A URL with no '?' produces an empty collection that still has Document set.
                if (arr.Length == 1) return ret;

                string[] arr2 = arr[1].Split("&".ToCharArray());
                foreach (string s in arr2)
                {
                    // Each pair is split on '='. Only the first two pieces are used, and values
                    // are URL-decoded while names are kept as written. In the example above,
                    // "st=a%20b" is stored as st = "a b".
                    string[] arrVar = s.Split("=".ToCharArray());
                    // A name with no '=' (for example "print") is stored with an empty string
                    // value, so it still counts as present.
                    if (arrVar.Length > 1)
                        ret.Add(arrVar[0], HttpUtility.UrlDecode(arrVar[1]));
                    else
                        ret.Add(arrVar[0], "");
                }

                return ret;
            }

            /// <summary>
            /// Remove the querystring parameter with the specified name.
            /// </summary>
            public void ClearAllExcept(string except)
            {
                // Wraps the single name in an array so the matching rules are the same as for
                // several names.
                ClearAllExcept(new string[] { except });
            }

            /// <summary>
            /// Remove the querystring parameters with the specified names.
            /// </summary>
            public void ClearAllExcept(string[] except)
            {
                // Despite the method's name, the keys collected here are the ones that match a
                // name in except, and those are the keys removed. Matching ignores case because
                // both sides are lowered. For example, with keys {cid, did, st} and except
                // {"CID"}, only cid is removed.
                ArrayList list = new ArrayList();
                foreach (string key in AllKeys)
                    foreach (string exp in except)
                        if (key.ToLower() == exp.ToLower() && !list.Contains(key))
                            list.Add(key);
                // Removal happens in a second pass over the gathered list. The Contains check
                // stops a key from being listed twice when except holds the same name in different
                // cases.
                foreach (string key in list)
                    Remove(key);
            }

            /// <summary>
            /// Clean all QueryString parameters with a specified prefix.
            /// </summary>
            public void Clean(string pPrefix)
            {
                // Removes every key whose lower-cased form starts with pPrefix. Only the key is
                // lowered, so pPrefix must be given in lower case to match. For example, "Abc"
                // matches nothing, while "abc" removes "ABCx".
                var list = new ArrayList();
                foreach (string key in AllKeys)
                    if (key.ToLower().StartsWith(pPrefix) && !list.Contains(key))
                        list.Add(key);
                foreach (string key in list)
                    Remove(key);
            }

            /// <summary>
            /// Overrides original Add method. An existing element gets its value replaced.
            /// </summary>
            public override void Add(string name, string value)
            {
                // The indexer returns null when the name is absent. A present name, matched
                // case-insensitively, has its value overwritten instead of gaining a second
                // comma-joined value as the base Add would do.
                if (this[name] != null)
                {
                    this[name] = value;
                    return;
                }

                // This branch is reached only when the name is missing or its stored value is
                // null.
                base.Add(name, value);
            }

            public override string ToString()
            {
                // The parameterless form returns only the "?name=value&..." part, without
                // Document.
                return ToString(false);
            }

            public string ToString(bool includeUrl)
            {
                // There is one slot per key. Values are URL-encoded but keys are written as
                // stored, so keys are expected to be URL-safe already.
                string[] arr = new string[this.Count];
                int i = 0;
                foreach (string key in this.AllKeys)
                    arr[i++] = key + "=" + HttpUtility.UrlEncode(this[key]);

                // An empty collection joins to "", and that skips the '?' below, so an empty query
                // string gives "" rather than "?".
                string str = String.Join("&", arr);
                // A '?' is added only when the text does not already start with one, which can
                // only happen if the first key itself begins with '?'.
                if (!String.IsNullOrEmpty(str) && !str.StartsWith("?"))
                    str = "?" + str;

                if (includeUrl)
                    str = this.document + str;

                return str;
            }
        }

        /// <summary>
        /// Contains list of some important parameters needed to run the discussion forum.
        /// Parameters come from URL, or form sent by user.
        /// </summary>
        public class ParamsClass
        {
            /// <summary>
            /// The owning control is kept so that every parameter name can be built from its
            /// mlQueryStringPrefix. This lets several controls on one page use separate parameter
            /// names.
            /// </summary>
            public ParamsClass(Discussions pDiscussions)
            {
                _discussionsRef = pDiscussions;
            }

            private Discussions _discussionsRef;

            /// <summary>
            /// A nullable bool acts as the cache here: null means the query string has not been
            /// read yet. After the first get, the property always returns true or false.
            /// </summary>
            private bool? haveSearchText;
            public bool? HaveSearchText
            {
                get
                {
                    if (!haveSearchText.HasValue)
                        haveSearchText = HttpContext.Current.Request.QueryString[_discussionsRef.mlQueryStringPrefix + "st"] != null;
                    return haveSearchText;
                }
            }

            /// <summary>
            /// The other caching style used in this class: a -1 flag means the bool below has not
            /// been computed, and it is set to 1 once the query string has been read.
            /// </summary>
            private int userProfilePageNull = -1;
            private bool userProfilePage;
            public bool UserProfilePage
            {
                get
                {
                    if (userProfilePageNull < 0)
                    {
                        userProfilePageNull = 1;
                        // Reading through the current handler requires that handler to be a Page.
                        // Under any other handler type the cast throws InvalidCastException. The
                        // properties that use HttpContext.Current.Request directly have no such
                        // requirement.
                        userProfilePage = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "upp"] != null;
                    }
                    return userProfilePage;
                }
            }

            private int userListPageNull = -1;
            private bool userListPage;
            public bool UserListPage
            {
                get
                {
                    if (userListPageNull < 0)
                    {
                        userListPageNull = 1;
                        // The user-list view flag is set by the presence of the prefixed "ulp"
                        // parameter. Its value is ignored.
                        userListPage = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "ulp"] != null;
                    }
                    return userListPage;
                }
            }

            private int userEditProfilePageNull = -1;
            private bool userEditProfilePage;
            public bool UserEditProfilePage
            {
                get
                {
                    if (userEditProfilePageNull < 0)
                    {
                        userEditProfilePageNull = 1;
                        userEditProfilePage = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "uepp"] != null;
                    }
                    return userEditProfilePage;
                }
            }

            private int pmListNull = -1;
            private bool pmList;
            public bool PMList
            {
                get
                {
                    if (pmListNull < 0)
                    {
                        pmListNull = 1;
                        // The three personal-message flags (list, read, write) are independent, so
                        // more than one can be true when several parameters are in the URL.
                        pmList = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "pml"] != null;
                    }
                    return pmList;
                }
            }

            private int pmReadNull = -1;
            private bool pmRead;
            public bool PMRead
            {
                get
                {
                    if (pmReadNull < 0)
                    {
                        pmReadNull = 1;
                        pmRead = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "pmr"] != null;
                    }
                    return pmRead;
                }
            }

            private int pmWriteNull = -1;
            private bool pmWrite;
            public bool PMWrite
            {
                get
                {
                    if (pmWriteNull < 0)
                    {
                        pmWriteNull = 1;
                        pmWrite = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "pmw"] != null;
                    }
                    return pmWrite;
                }
            }

            private int adminConfigPageNull = -1;
            private bool adminConfigPage;
            public bool AdminConfigPage
            {
                get
                {
                    if (adminConfigPageNull < 0)
                    {
                        adminConfigPageNull = 1;
                        // The admin configuration view is selected only by the presence of the
                        // prefixed "acp" parameter, not by any check on the user's role.
                        adminConfigPage = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "acp"] != null;
                    }
                    return adminConfigPage;
                }
            }

            private bool? adminEditSmartMenuHome;
            public bool? AdminEditSmartMenuHome
            {
                get
                {
                    if (!adminEditSmartMenuHome.HasValue)
                        adminEditSmartMenuHome = HttpContext.Current.Request.QueryString[_discussionsRef.mlQueryStringPrefix + "aesmh"] != null;
                    return adminEditSmartMenuHome;
                }
            }

            private int handlePageCommentsListNull = -1;
            private bool handlePageCommentsList;
            public bool HandlePageCommentsList
            {
                get
                {
                    if (handlePageCommentsListNull < 0)
                    {
                        handlePageCommentsListNull = 1;
                        // This property uses an int flag but reads the request directly, unlike
                        // the int-flag properties above, which go through the Page handler.
                        handlePageCommentsList = HttpContext.Current.Request.QueryString[_discussionsRef.mlQueryStringPrefix + "hpcl"] != null;
                    }
                    return handlePageCommentsList;
                }
            }

            private bool? handlePageCommentsEdit;
            public bool? HandlePageCommentsEdit
            {
                get
                {
                    if (!handlePageCommentsEdit.HasValue)
                        handlePageCommentsEdit = HttpContext.Current.Request.QueryString[_discussionsRef.mlQueryStringPrefix + "hpce"] != null;
                    return handlePageCommentsEdit;
                }
            }

            /// <summary>
            /// -1 means "not read yet". Int32.TryParse writes 0 into the field when the value is
            /// missing or not a number, so a failed read is cached as 0.
            /// </summary>
            private int categoryID = -1;
            public int CategoryID
            {
                get
                {
                    // Examples: "cid=12" gives 12. A missing or non-numeric cid gives 0, which is
                    // kept. A literal "cid=-1" parses back to -1, so the query string is read
                    // again on every access.
                    if (categoryID == -1)
                        Int32.TryParse(((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "cid"], out categoryID);
                    return categoryID;
                }
            }

            private int discussionID = -1;
            public int DiscussionID
            {
                get
                {
                    if (discussionID == -1)
                        Int32.TryParse(((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "did"], out discussionID);
                    return discussionID;
                }
            }

            private int parentPostID = -1;
            public int ParentPostID
            {
                get
                {
                    if (parentPostID == -1)
                    {
                        // Where the parent post ID comes from depends on the control's mode: the
                        // query string in Forum mode, or a posted form field in Comments mode. In
                        // any other mode the value stays -1.
                        if (_discussionsRef.mlMode == ModeEnum.Forum)
                            Int32.TryParse(((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "ppid"], out parentPostID);
                        else if (_discussionsRef.mlMode == ModeEnum.Comments)
                        {
                            // In Comments mode the ID arrives as a prefixed form field named
                            // "parentPostID", so it only exists on a postback that submitted that
                            // field.
                            string txt = HttpContext.Current.Request.Form[_discussionsRef.mlQueryStringPrefix + "parentPostID"];
                            // An empty field leaves the value at -1, and the form is read again on
                            // the next access. An absent field is null, which passes this check;
                            // TryParse then fails and the cached value becomes 0.
                            if (txt != "")
                                Int32.TryParse(txt, out parentPostID);
                        }
                    }
                    return parentPostID;
                }
            }

            private int adminEditDiscussionNull = -1;
            private bool adminEditDiscussion;
            public bool AdminEditDiscussion
            {
                get
                {
                    if (adminEditDiscussionNull < 0)
                    {
                        adminEditDiscussionNull = 1;
                        // The admin edit, delete and add flags below follow the same pattern: each
                        // turns on when its prefixed short parameter is present. The property
                        // reads nothing about the user's permissions.
                        adminEditDiscussion = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "aed"] != null;
                    }
                    return adminEditDiscussion;
                }
            }

            private int adminEditCategoryNull = -1;
            private bool adminEditCategory;
            public bool AdminEditCategory
            {
                get
                {
                    if (adminEditCategoryNull < 0)
                    {
                        adminEditCategoryNull = 1;
                        adminEditCategory = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "aec"] != null;
                    }
                    return adminEditCategory;
                }
            }

            private int adminDeleteCategoryNull = -1;
            private bool adminDeleteCategory;
            public bool AdminDeleteCategory
            {
                get
                {
                    if (adminDeleteCategoryNull < 0)
                    {
                        adminDeleteCategoryNull = 1;
                        adminDeleteCategory = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "adc"] != null;
                    }
                    return adminDeleteCategory;
                }
            }

            private int addNewReplyNull = -1;
            private bool addNewReply;
            public bool AddNewReply
            {
                get
                {
                    if (addNewReplyNull < 0)
                    {
                        addNewReplyNull = 1;
                        addNewReply = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "anr"] != null;
                    }
                    return addNewReply;
                }
            }

            private int adminEditPostNull = -1;
            private bool adminEditPost;
            public bool AdminEditPost
            {
                get
                {
                    if (adminEditPostNull < 0)
                    {
                        adminEditPostNull = 1;
                        adminEditPost = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "aep"] != null;
                    }
                    return adminEditPost;
                }
            }

            private int addNewDiscussionNull = -1;
            private bool addNewDiscussion;
            public bool AddNewDiscussion
            {
                get
                {
                    if (addNewDiscussionNull < 0)
                    {
                        addNewDiscussionNull = 1;
                        addNewDiscussion = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "and"] != null;
                    }
                    return addNewDiscussion;
                }
            }

            private int addNewCategoryNull = -1;
            private bool addNewCategory;
            public bool AddNewCategory
            {
                get
                {
                    if (addNewCategoryNull < 0)
                    {
                        addNewCategoryNull = 1;
                        addNewCategory = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "anc"] != null;
                    }
                    return addNewCategory;
                }
            }

            private int addNewPollNull = -1;
            private bool addNewPoll;
            public bool AddNewPoll
            {
                get
                {
                    if (addNewPollNull < 0)
                    {
                        addNewPollNull = 1;
                        // This is the last of the per-request view flags. Each ParamsClass
                        // instance caches the flags for the request it was created in, so a new
                        // request needs a new instance.
                        addNewPoll = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[_discussionsRef.mlQueryStringPrefix + "anp"] != null;
                    }
                    return addNewPoll;
                }
            }
        }


        /// <summary>
        /// The Configure object is created on first access, with this control passed in, and the
        /// same instance is returned on every later access.
        /// </summary>
        public Configure mlConfig
        {
            get
            {
                if (_config == null)
                    _config = new Configure(this);
                return _config;
            }
        }

        /// <summary>
        /// ImageUrls is created lazily and takes no reference to the control. GetStylesheet reaches
        /// it through this property for its background image URLs.
        /// </summary>
        public ImageUrls mlImageUrls
        {
            get
            {
                if (_imageUrls == null)
                    _imageUrls = new ImageUrls();
                return _imageUrls;
            }
        }

        /// <summary>
        /// Get personal messages
        /// </summary>
        private System.Data.DataTable GetPersonalMessages(int pUserID)
        {
            // The columns SourceUserTypeID, SourceNickname and SourceNickpic come from the
            // sender's user row, and are aliased so they do not clash with the message table's own
            // columns.
            string sql = "SELECT pm.*, u.UserTypeID AS SourceUserTypeID, u.Nickname AS SourceNickname, u.Nickpic AS SourceNickpic";
            sql += " FROM Syvivik_Discussions_PersonalMessages AS pm";
            // A LEFT JOIN is used so that messages are still returned when no matching sender row
            // exists; in that case the three sender columns are null.
            sql += " LEFT JOIN Syvivik_Discussions_DUser AS u ON pm.SourceUserID = u.ID";
            // pUserID is an int, so only its decimal digits are written into the SQL text.
            sql += " WHERE pm.TargetUserID = " + pUserID;
            // Newest messages come first. If no messages match, the result is an empty table
            // rather than null, as far as FillDataTable returns what the query yields.
            sql += " ORDER BY Timestamp DESC";

            return dbCommand.FillDataTable(sql);
        }

        /// <summary>
        /// The EmailClass helper is created on first use with a reference to this control and is
        /// reused by every later caller.
        /// </summary>
        public EmailClass mlEmail
        {
            get
            {
                if (_emailClass == null)
                    _emailClass = new EmailClass(this);
                return _emailClass;
            }
        }

    }
}
