/*
 * Holds the settings, lazy defaults and data plumbing of the Discussions web control, plus the
 * e-mails sent after a post is saved. Most public properties simply store a value. Some fill in a
 * default the first time they are read, from the current request, the session or mlMode. The
 * dbCommand property is created on first use from mlDatabaseEnum and mlConnectionString, so both
 * must be set before any database access. On SQL Server and MySQL it also builds the schema from
 * embedded scripts when the tables are missing. NotifyUsers reads through dbCommand, calls End
 * once its queries are done, and then only builds and sends mail.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Syvivik
{
    #region HTML EXAMPLES
    /// <example>
    /// Make sure that you have added the Syvivik.Discussions to the controls-collection in your web.config file before trying the examples
    /// <code>
    /// &lt;configuration&gt;
    ///   &lt;system.web&gt;
    ///     &lt;pages&gt;
    ///       &lt;controls&gt;
    ///         &lt;add tagPrefix="Syvivik" namespace="Syvivik" assembly="Syvivik.Discussions" /&gt;
    ///       &lt;/controls&gt;
    ///     &lt;/pages&gt;
    ///   &lt;/system.web&gt;
    /// &lt;/configuration&gt;
    /// </code>
    /// </example>
    #endregion

    public partial class Discussions : WebControl
    {
        #region PROPERTIES

        /// <summary>
        /// Notify discussion subscribers, after the initial post creation or a reply
        /// </summary>
        /// <param name="pDiscussionID">The ID of the discussion</param>
        /// <param name="pPostID">The ID of the post. 
        /// Use this ID to find out the properties of the subscriber that could send the information</param>
        private void NotifyUsers(
            int pDiscussionID,
            int pPostID
        ) {
            // All four queries run before End is called below. The IDs are integers, so they are
            // concatenated straight into the SQL text.
            string myDiscussionTitle = (string) dbCommand.ExecuteScalar(
                "SELECT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID
            );
            // Subscribers are the users linked to this discussion through the notifications table.
            // Users without a matching user row never appear, because the join is an inner join.
            DataTable subscribersDataTable = dbCommand.FillDataTable(
                "SELECT u.* FROM Syvivik_Discussions_DUser AS u" +
                " INNER JOIN Syvivik_Discussions_Notifications AS n ON u.ID = n.UserID" +
                " WHERE n.DiscussionID = " + pDiscussionID);

            // COALESCE turns a post with no author into 0. Convert.ToInt32 accepts whatever
            // numeric type the provider returns for the scalar.
            int myPostUserID = Convert.ToInt32(dbCommand.ExecuteScalar(
                "SELECT COALESCE(UserID, 0) FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID));

            // A PID of 0 (or NULL, coalesced to 0) marks a top-level post. Any other value is the
            // ID of the post being replied to.
            int parentPostID = Convert.ToInt32(dbCommand.ExecuteScalar(
                "SELECT COALESCE(PID, 0) FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID
            ));

            // Holds the user whose post was answered. For a top-level post that is the discussion
            // starter; otherwise it is the author of the parent post.
            DataRow initialPostUser;

            // Example: post 17 with PID 12 loads the author of post 12, while a top-level post
            // loads the author of the row flagged IsDiscussionStart.
            if (parentPostID == 0) {
                // The RIGHT JOIN keeps the post row even when no user matches its UserID. The user
                // columns then come back null, which the IsNull checks further down turn into 0 or
                // empty values.
                initialPostUser = dbCommand.FillDataRow(
                    "SELECT u.* FROM Syvivik_Discussions_DUser AS u" +
                    " RIGHT JOIN Syvivik_Discussions_Posts AS p ON u.ID = p.UserID" +
                    " WHERE p.DiscussionID = " + pDiscussionID +
                    " AND p.IsDiscussionStart = 1");
            } else {
                initialPostUser = dbCommand.FillDataRow(
                    "SELECT u.* FROM Syvivik_Discussions_DUser AS u" +
                    " RIGHT JOIN Syvivik_Discussions_Posts AS p ON u.ID = p.UserID" +
                    " WHERE p.ID = " + parentPostID);
            }

            // After this call the method only builds strings and sends e-mails. Any query added
            // later must go above this point.
            dbCommand.End();

            #region NOTIFY REPLY TO THE USERS' POST

            // The subscriber loop is nested inside this block. If no initial-post row is found,
            // neither the post owner nor any subscriber is notified.
            if (initialPostUser != null) {
                string subject = mlForumName + " - new reply to " + myDiscussionTitle;
                string forumUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.Url.AbsolutePath;
                string discussionUrl = forumUrl + "?ml-d-did=" + pDiscussionID;
                string logoImg = "<img src=\"" + mlImageUrls.Miscellaneous.DiscussionsLogo + "\" align=\"absmiddle\" height=\"24\">";
                // Each column falls back to a neutral value. A missing ID becomes 0, meaning there
                // is no user to write to, and a null notification flag counts as false.
                int userID = initialPostUser.IsNull("ID") ? 0 : (int) initialPostUser["ID"];
                string email = initialPostUser.IsNull("Email") ? "" : (string) initialPostUser["Email"];
                string nickname = initialPostUser.IsNull("Nickname") ? "" : (string) initialPostUser["Nickname"];
                bool notifyOnReplyToOwnPosts = !initialPostUser.IsNull("NotifyOnReplyToOwnPosts") && (bool) initialPostUser["NotifyOnReplyToOwnPosts"];

                if (userID != 0) {
                    // The owner of the answered post gets a personal mail only if they opted in
                    // and did not write the reply themselves. Example: user 4 replying to their
                    // own post gives userID == myPostUserID, so nothing is sent here.
                    if (notifyOnReplyToOwnPosts && userID != myPostUserID) {

                        // Set different subject
                        string subjectToYou = mlForumName + " - there is a reply to you in the " + myDiscussionTitle + " discussion";

                        // The nickname and the discussion title are HtmlEncoded before they go
                        // into the markup. mlForumName and the URLs are inserted as they are.
                        string body = "<table>";
                        body = body + "<tr><td>Dear " + HttpUtility.HtmlEncode(nickname) + "</td></tr>";
                        body += "<tr><td>&nbsp;</td></tr>";
                        body += "<tr><td>There is a reply to one of your posts in the <a href=\"" + discussionUrl + "\">" + HttpUtility.HtmlEncode(myDiscussionTitle) + "</a> discussion on " + logoImg + " <a href=\"" + forumUrl + "\">" + mlForumName + " Forum</a></td></tr>";
                        body += "<tr><td>&nbsp;</td></tr>";
                        body += "<tr><td>&nbsp;</td></tr>";
                        body += "<tr><td>";
                        body += "<span style=\"color:#666;font-size:10px;\">";
                        body = body + "You are currently subscribing to <b>" + HttpUtility.HtmlEncode(myDiscussionTitle) + "</b> discussion on " + mlForumName + " Forum.";
                        body += "<br>If you wish to unsubscribe from this discussion, just follow the above link - you can manage all your subscribtions directly on the forum menu";
                        body += "</span>";
                        body += "</td></tr>";
                        body += "</table>";

                        // Send the notification
                        mlEmail.SendEmail(email, subjectToYou, body, true, true);
                    }
                }

                // Notify subscribers
                foreach (DataRow dataRow in subscribersDataTable.Rows) {
                    // The ID is cast without a null check. The rows come from the inner join on
                    // u.ID, so the column is filled.
                    int subscriberUserID = (int) dataRow["ID"];

                    // The author of the new post is never notified about it, even when subscribed.
                    if (subscriberUserID != myPostUserID) {

                        // Make sure the original poster doesn't get the email twice
                        if (!(subscriberUserID == userID && notifyOnReplyToOwnPosts)) {
                            // A missing nickname is shown as "[Unknown]". A missing e-mail becomes
                            // empty and is skipped by the check below.
                            string subscriberNickname = dataRow.IsNull("Nickname") ? "[Unknown]" : (string) dataRow["Nickname"];
                            string subscriberEmail = dataRow.IsNull("Email") ? "" : (string) dataRow["Email"];

                            // Subscribers with no stored address are passed over silently, and the
                            // loop carries on with the next row.
                            if (subscriberEmail != "") {

                                // Prepare the body
                                string body = "<table>";
                                // Unlike the personal mail above, this uses the shared subject and
                                // a generic "new reply" wording.
                                body = body + "<tr><td>Dear " + HttpUtility.HtmlEncode(subscriberNickname) + "</td></tr>";
                                body += "<tr><td>&nbsp;</td></tr>";
                                body += "<tr><td>There is a new reply to <a href=\"" + discussionUrl + "\">" + HttpUtility.HtmlEncode(myDiscussionTitle) + "</a> on " + logoImg + " <a href=\"" + forumUrl + "\">" + mlForumName + " Forum</a></td></tr>";
                                body += "<tr><td>&nbsp;</td></tr>";
                                body += "<tr><td>&nbsp;</td></tr>";
                                body += "<tr><td>";
                                body += "<span style=\"color:#666;font-size:10px;\">";
                                body = body + "You are currently subscribing to <b>" + HttpUtility.HtmlEncode(myDiscussionTitle) + "</b> discussion on " + mlForumName + " Forum.";
                                body += "<br>If you wish to unsubscribe from this discussion, just follow the above link - you can manage all your subscribtions directly on the forum menu";
                                body += "</span>";
                                body += "</td></tr>";
                                body += "</table>";

                                // Send the body
                                mlEmail.SendEmail(subscriberEmail, subject, body, true, true);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        #endregion

        #region USER PROPERTIES

        /// <summary>
        /// The forum user is kept in the session under mlQueryStringPrefix + "DUser". A new DUser
        /// is created on first read, so the getter does not return null even after null is
        /// assigned. Controls with different prefixes keep separate users in one session. Changing
        /// the prefix mid-session starts a fresh user.
        /// </summary>
        DUser dUser {
            get {
                if (HttpContext.Current.Session[mlQueryStringPrefix + "DUser"] == null) {
                    HttpContext.Current.Session[mlQueryStringPrefix + "DUser"] = new DUser();
                }
                return (DUser) HttpContext.Current.Session[mlQueryStringPrefix + "DUser"];
            }
            set {
                HttpContext.Current.Session[mlQueryStringPrefix + "DUser"] = value;
            }
        }

        #endregion

        #region DATA CLASS PROPERTIES

        /// <summary>
        /// The command is cached per control instance after its first creation. It is built from
        /// mlDatabaseEnum and mlConnectionString as they stand at that moment; later changes to
        /// either are not picked up.
        /// </summary>
        DBCommand dbCommand {
            get {
                if (_dbCommand == null) {
                    _dbCommand = new DBCommand(mlDatabaseEnum, mlConnectionString);

                    #region CREATE TABLES IF THEY DONT EXISTS

                    // Only SQL Server and MySQL get the schema check. Any other database type
                    // skips the block, and the command is returned as created.
                    if (mlDatabaseEnum == DatabaseEnum.SqlServer) {
                        System.Collections.Generic.IEnumerable<string> batches;
                        // The presence of the Categories table is taken as proof the whole schema
                        // exists. The IF EXISTS form returns the literal 1 or 0, so a direct int
                        // cast fits.
                        int tableCount = (int) _dbCommand.ExecuteScalar("IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE Table_Name = 'Syvivik_Discussions_Categories') SELECT 1 ELSE SELECT 0");
                        if (tableCount == 0) {
                            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                            System.IO.Stream stream = asm.GetManifestResourceStream("Syvivik._datastore.CreateDiscussionsTables_SqlServer.sql");
                            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                            string sql = sr.ReadToEnd();
                            sr.Close();

                            // Execute SQL batches separated by GO
                            batches = System.Text.RegularExpressions.Regex.Split(sql, "^\\s*GO\\s*$", (System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                            // The Multiline regex splits the script on lines holding only GO, in
                            // any case, with surrounding whitespace. Example: "A\nGO\nB\nGO\n"
                            // yields "A", "B" and a blank tail. The Trim check keeps the blank
                            // tail from being sent.
                            foreach (string batch in batches) {
                                if (batch.Trim() != "")
                                    _dbCommand.ExecuteNonQuery(batch);
                            }
                            // End is reached only on the path that created tables. When the schema
                            // already exists, the command is returned without it.
                            _dbCommand.End();
                        }
                    } else if (mlDatabaseEnum == DatabaseEnum.MySQL) {
                        // COUNT(*) may come back as a 64-bit value on MySQL, hence Convert.ToInt32
                        // rather than a cast.
                        int tableCount = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE Table_Name = 'Syvivik_Discussions_Categories'"));
                        if (tableCount == 0) {
                            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                            System.IO.Stream stream = asm.GetManifestResourceStream("Syvivik._datastore.CreateDiscussionsTables_MySQL.sql");
                            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
                            string sql = sr.ReadToEnd();
                            sr.Close();

                            // Execute SQL batches separated by GO
                            System.Collections.Generic.IEnumerable<string> batches = System.Text.RegularExpressions.Regex.Split(sql, "^\\s*GO\\s*$", (System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                            foreach (string batch in batches) {
                                if (batch.Trim() != "")
                                    _dbCommand.ExecuteNonQuery(batch);
                            }
                            
                            #region INSERT DEFAULT DATA IN MYSQL

                            // Each seed row is inserted only when its own check finds it absent,
                            // so rerunning the block adds no duplicates. Configure gets one row
                            // with a NULL SmartMenuHomePage.
                            int autoIncrementID = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT COUNT(*) FROM Syvivik_Discussions_Configure"));
                            if (autoIncrementID == 0) {
                                _dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Configure (SmartMenuHomePage) VALUES (NULL)");
                            }

                            // The three user types are inserted with fixed IDs 1, 2 and 3. The
                            // user insert below depends on type 1 existing.
                            autoIncrementID = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT COUNT(*) FROM Syvivik_Discussions_DUser_Type WHERE Title = 'Admin'"));
                            if (autoIncrementID == 0) {
                                _dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (1, 'Admin')");
                            }

                            autoIncrementID = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT COUNT(*) FROM Syvivik_Discussions_DUser_Type WHERE Title = 'Moderator'"));
                            if (autoIncrementID == 0) {
                                _dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (2, 'Moderator')");
                            }

                            autoIncrementID = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT COUNT(*) FROM Syvivik_Discussions_DUser_Type WHERE Title = 'Standard'"));
                            if (autoIncrementID == 0) {
                                _dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (3, 'Standard')");
                            }

                            // When no user has type 1, ExecuteScalar yields no value and
                            // Convert.ToInt32 turns null into 0. That triggers the insert of the
                            // first administrator account.
                            autoIncrementID = Convert.ToInt32(_dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_DUser WHERE UserTypeID = 1"));
                            if (autoIncrementID == 0) {
                                _dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, IsApproved) VALUES (1, 'admin', 'admin', 1)");
                            }

                            #endregion

                            _dbCommand.End();
                        }
                    }

                    #endregion
                }

                return _dbCommand;
            }
        }

        #endregion

        #region CONSTRUCTOR PROPERTIES

        #region PRIVATE

        private string PageUrl {
            get {
                if (_pageUrl == null) {
                    _pageUrl = ((Page) HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];
                }
                return _pageUrl;
            }
        }

        #endregion

        #region PUBLIC

        /// <summary>
        /// Set this to enumerator defining what database are you using
        /// </summary>
        public DatabaseEnum mlDatabaseEnum {
            get {
                return _databaseEnum;
            }
            set {
                _databaseEnum = value;
            }
        }

        /// <summary>
        /// Collection of settings pointing to a database, you have two choice when setting the connection string, you can either enter your own database or use the built in compact edition
        /// </summary>
        public string mlConnectionString {
            get {

                // With no connection string set, the getter falls back to a compact database file.
                // It sits in the folder resolved from mlBuiltInCompactEditionFolderUrl, and
                // reading the getter can touch the disk. Set this property before dbCommand is
                // first used to point at another database.
                if (_connectionString == null) {
                    
                    // Built-in Compact Edition
                    string dfName = "Syvivik.Discussions.sdf";
                    string filePath = System.IO.Path.Combine(Syvivik.Discussions.Folders.GetBuiltInCompactEditionFolderPath(mlBuiltInCompactEditionFolderUrl), dfName);
                    // The string is cached before the file is checked. Later reads return it
                    // without repeating the existence check or the copy.
                    _connectionString = @"Data Source=" + filePath + "; Persist Security Info=False;";
                    // Install the file
                    if (!System.IO.File.Exists(filePath)) {
                        System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                        System.IO.Stream stream = asm.GetManifestResourceStream("Syvivik._datastore." + dfName);
                        System.IO.FileStream fs = System.IO.File.OpenWrite(filePath);
                        // The embedded file is copied in 8192-byte chunks until Read returns 0.
                        // Example: a 20000-byte resource is written as 8192, 8192 and 3616 bytes.
                        byte[] buffer = new byte[8192]; //8 Ko
                        int nbBytesRead;
                        while ((nbBytesRead = stream.Read(buffer, 0, buffer.Length)) > 0) {
                            fs.Write(buffer, 0, nbBytesRead);
                        }
                        fs.Close();
                    }
                }

                return _connectionString;
            }
            set {
                _connectionString = value;
            }
        }

        /// <summary>
        /// Forum name
        /// </summary>
        public string mlForumName {
            get {
                return _forumName;
            }
            set {
                _forumName = value;
            }
        }

        public string mlLogoNavigateUrl {
            get {

                if (_logoNavigateUrl == null) {
                    // Defaults to the current page path without host or query string, and is
                    // cached after the first read.
                    _logoNavigateUrl = ((Page) HttpContext.Current.Handler).Request.Url.AbsolutePath;
                }

                return _logoNavigateUrl;
            }
            set {
                _logoNavigateUrl = value;
            }
        }

        public bool mlLogoDisplay {
            get {
                return _logoDisplay;
            }
            set {
                _logoDisplay = value;
            }
        }

        /// <summary>
        /// Width of the discussions area
        /// </summary>
        public int mlDiscussionsWidth {
            get {
                // A plain stored value with no default beyond the field's own initial value.
                return _discussionsWidth;
            }
            set {
                _discussionsWidth = value;
            }
        }

        /// <summary>
        /// The mode defines what you want to do: Forum mode or Comments mode
        /// </summary>
        public ModeEnum mlMode {
            get {
                // Other defaults read this value: mlIncludeLoginControls, mlEnableSmartBookmarks
                // and mlFocusLoginControlsBeforeLogin all branch on it.
                return _mode;
            }
            set {
                _mode = value;
            }
        }

        /// <summary>
        /// In Forum mode, you can choose from a list of pre made layouts
        /// </summary>
        public ForumLayoutEnum mlForumLayout {
            get {
                return _forumLayout;
            }
            set {
                _forumLayout = value;
            }
        }

        /// <summary>
        /// A pageIdent is a unique identifier of the discussions
        /// If the pageIdent is not set, the page path relative to the application is used
        /// </summary>
        public string mlPageIdent {
            get {
                // Set the default page url as ident
                if (string.IsNullOrEmpty(_pageIdent)) {
                    // An unset or empty ident becomes the request path minus the application path.
                    // Example: application "/shop" and path "/shop/news/item.aspx" give
                    // "/news/item.aspx". For a root application "/", "/item.aspx" gives
                    // "item.aspx" with no leading slash.
                    string path = System.Web.HttpContext.Current.Request.Url.AbsolutePath;
                    string appPath = System.Web.HttpContext.Current.Request.ApplicationPath;
                    _pageIdent = path.Substring(appPath.Length);
                }
                return _pageIdent;
            }
            set {
                _pageIdent = value;
            }
        }

        /// <summary>
        /// Discussion layout
        /// </summary>
        public DiscussionLayoutEnum mlDiscussionLayout {
            get {
                return _discussionLayout;
            }
            set {
                _discussionLayout = value;
            }
        }

        /// <summary>
        /// Use this to change the indentation each child post has from the parent post
        /// </summary>
        public int mlHierarchyIndent {
            get {
                return _hierarchyIndent;
            }
            set {
                _hierarchyIndent = value;
            }
        }

        /// <summary>
        /// Include login controls - by default true in Forum mode, false in Comments mode
        /// </summary>
        public bool? mlIncludeLoginControls {
            get {
                // The default is written into the field on first read, so changing mlMode
                // afterwards no longer affects it. The two bool? properties further down, by
                // contrast, recompute their default on every read.
                if (_includeLoginControls == null) {
                    _includeLoginControls = mlMode == ModeEnum.Forum;
                }
                return _includeLoginControls;
            }
            set {
                _includeLoginControls = value;
            }
        }

        /// <summary>
        /// Change this to change the width of the smart menu
        /// </summary>
        public int mlSmartForumMenuWidth {
            get {
                return _smartForumMenuWidth;
            }
            set {
                _smartForumMenuWidth = value;
            }
        }

        /// <summary>
        /// Allows you to set the auto collapse level.
        /// </summary>
        public int mlSmartForumAutoCollapseLevel {
            get {
                return _smartForumAutoCollapseLevel;
            }
            set {
                _smartForumAutoCollapseLevel = value;
            }
        }

        /// <summary>
        /// Change this to change the width of each discussion
        /// </summary>
        public int mlDiscussionWidth {
            get {
                return _discussionWidth;
            }
            set {
                _discussionWidth = value;
            }
        }

        /// <summary>
        /// Change this to change the width of the nickpic
        /// </summary>
        public int mlNickpicWidth {
            get {
                return _nickpicWidth;
            }
            set {
                _nickpicWidth = value;
            }
        }

        /// <summary>
        /// Something like "_syvivik/Discussions/Nickpics"
        /// The website must be allowed to write and create folders in that area
        /// </summary>
        public string mlNickpicFolderUrl {
            get {
                // Only null triggers the default path. An empty string set by the caller is kept
                // as it is.
                if (_nickpicFolderUrl == null) {
                    _nickpicFolderUrl = "_syvivik/Discussions/Nickpics";
                }
                return _nickpicFolderUrl;
            }
            set {
                _nickpicFolderUrl = value;
            }
        }

        /// <summary>
        /// Something like "_syvivik/Discussions"
        /// The website must be allowed to write and create folders in that area
        /// </summary>
        public string mlBuiltInCompactEditionFolderUrl {
            get {
                // This folder also decides where the built-in compact database file is placed by
                // mlConnectionString.
                if (_builtInCompactEditionFolderUrl == null) {
                    _builtInCompactEditionFolderUrl = "_syvivik/Discussions";
                }
                return _builtInCompactEditionFolderUrl;
            }
            set {
                _builtInCompactEditionFolderUrl = value;
            }
        }

        /// <summary>
        /// Datetime format used to display dates
        /// The default value is dd-MMM-yyyy HH:mm
        /// </summary>
        public string mlDateTimeFormat {
            get {
                // Only null triggers the default. The format string itself is not checked here.
                if (_datetimeFormat == null) {
                    _datetimeFormat = "dd-MMM-yyyy HH:mm";
                }
                return _datetimeFormat;
            }
            set {
                _datetimeFormat = value;
            }
        }
        

        /// <summary>
        /// Maximum body length to search
        /// </summary>
        public int mlSearchMaximumBodyLength {
            get {
                return _searchMaximumBodyLength;
            }
            set {
                _searchMaximumBodyLength = value;
            }
        }
        
        /// <summary>
        /// Stored as given, with no default. Both Facebook values stay null until set.
        /// </summary>
        public string mlFacebookAppID {
            get {
                return _facebookAppID;
            }
            set {
                _facebookAppID = value;
            }
        }
        public string mlFacebookAppSecret {
            get {
                return _facebookAppSecret;
            }
            set {
                _facebookAppSecret = value;
            }
        }

        /// <summary>
        /// Prefix of the parameters added to URLs - by default "ml-d-"
        /// </summary>
        public string mlQueryStringPrefix {
            get {
                // Besides URL parameters, this prefix forms the session key of dUser. Setting it
                // after a user has been stored switches to a different session entry.
                if (_querystringPrefix == null) {
                    _querystringPrefix = "ml-d-";
                }
                return _querystringPrefix;
            }
            set {
                _querystringPrefix = value;
            }
        }
        
        /// <summary>
        /// Allows to disable smart bookmarks. By default enabled in the Comment Mode, and disabled in the Forum mode.
        /// </summary>
        public bool? mlEnableSmartBookmarks {
            get {
                if (_enableSmartBookmarks == null) {
                    // The default is returned without being stored. Until a value is assigned, the
                    // result follows the current mlMode on each read.
                    return mlMode == ModeEnum.Comments;
                }
                return _enableSmartBookmarks;
            }
            set {
                _enableSmartBookmarks = value;
            }
        }

        /// <summary>
        /// By default true in the Forum mode, false in the Comments mode.
        /// </summary>
        public bool? mlFocusLoginControlsBeforeLogin {
            get {
                if (_focusLoginControlsBeforeLogin == null) {
                    // Like mlEnableSmartBookmarks, the mode-based default is recomputed on each
                    // read while the field is null.
                    return mlMode == ModeEnum.Forum;
                }
                return _focusLoginControlsBeforeLogin;
            }
            set {
                _focusLoginControlsBeforeLogin = value;
            }
        }
        
        #endregion

        #endregion        

    }
}
