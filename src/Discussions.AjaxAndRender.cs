/*
 * Handles the control's AJAX actions, its page rendering and its add-category, add-discussion and
 * add-poll button handlers. Each aj_ method first gates on login, admin role, configuration or an
 * Access check, runs SQL through the shared dbCommand, and returns a message string. Render hands
 * all markup to GenerateHtml, which picks one page from the Params flags in a fixed order, and
 * then registers a startup script that calls ml.Discussions.initialize with client settings. The
 * click handlers read the current query string, save or cancel, and redirect back to the same
 * path. The session key AddNewDiscussionAlreadySaved holds "did,pid" between a discussion save and
 * its redirect.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Web;

namespace Syvivik
{
public partial class Discussions: WebControl
{   
    /// <summary>
    /// A row in Syvivik_Discussions_Notifications for this user and discussion means subscribed, so
    /// each call flips the state: it inserts when no row exists and deletes when one does. Calling
    /// it twice restores the starting state. A guest gets the "ERROR:" text before any query runs.
    /// </summary>
    private string aj_UpdateUserNotification(int pDiscussionID)
    {
        string retVal = "";

        if (!dUser.IsLoggedIn)
        {
            retVal = "ERROR:You are not logged in";
            return retVal;
        }

        // The title is read before the toggle so that both result messages can name the
        // discussion.
        string disctitle = (string)dbCommand.ExecuteScalar("SELECT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID);

        // Check if already subscribed
        var o = dbCommand.ExecuteScalar("SELECT UserID FROM Syvivik_Discussions_Notifications WHERE UserID = " + dUser.UserID + " AND DiscussionID = " + pDiscussionID);
        // A null scalar means no matching row, so this call subscribes. Any returned UserID means
        // the user is already subscribed, so this call unsubscribes.
        if (o == null)
        {
            dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Notifications (UserID, DiscussionID) VALUES (" + dUser.UserID + "," + pDiscussionID + ")");
            retVal += "You are now subscribed to '"+disctitle+"'.\n\nYou will receive an email each time a new post is added (except then added by yourself)";
        }
        else
        {
            dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Notifications WHERE UserID = " + dUser.UserID + " AND DiscussionID = " + pDiscussionID);
            retVal += "You are now unsubscribed from '" + disctitle + "'.\n\nYou will no longer receive email then new posts are added";
        }

        dbCommand.End();

        return retVal;
    }
    /// <summary>
    /// Access.CategoryCanDelete takes a top-level flag, so that flag is computed first. Then every
    /// category returned by GetCategoryHierarchy is handled in row order: its discussions are
    /// removed through DeleteDiscussion, and after them the category row itself.
    /// </summary>
    private string aj_DeleteCategory(int pCategoryID)
    {
        // COALESCE turns a NULL PID into 0, so a NULL parent and a 0 parent both count as top
        // level. For example, PID 7 gives isTopLevel false.
        bool isTopLevel = (0 == Convert.ToInt32(dbCommand.ExecuteScalar("SELECT COALESCE(PID, 0) FROM Syvivik_Discussions_Categories WHERE ID = " + pCategoryID)));
        dbCommand.End();
            
        if (!Access.CategoryCanDelete(dUser, mlConfig, isTopLevel)) { return "You do not have access to delete this category"; }

        DataTable hierarchy = GetCategoryHierarchy(pCategoryID);
        foreach (DataRow row in hierarchy.Rows)
        {
            // Each hierarchy row must carry an int ID column, or the cast fails.
            int CategoryID = (int)row["ID"];

            // delete all discussions
	        DataTable dt = dbCommand.FillDataTable("SELECT ID FROM Syvivik_Discussions_Discussions WHERE CategoryID = " + CategoryID);
            // Discussions are deleted before their category row, so the category is removed only
            // after the discussions found by this query are gone.
            foreach (DataRow row2 in dt.Rows)
            {
                int DiscussionID = (int)row2["ID"];
                DeleteDiscussion(DiscussionID);
            }

            // delete category
            dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Categories WHERE ID = " + CategoryID);
        }

        dbCommand.End();

        return "Category deleted";
    }
    /// <summary>
    /// A discussion counts as top level when its CategoryID is NULL or 0. That flag is what
    /// Access.DiscussionCanDelete receives. The actual removal is done by DeleteDiscussion.
    /// </summary>
    private string aj_DeleteDiscussion(int pDiscussionID)
    {
        bool isTopLevel = (0 == Convert.ToInt32(dbCommand.ExecuteScalar("SELECT COALESCE(CategoryID, 0) FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID)));
        dbCommand.End();

        if (!Access.DiscussionCanDelete(dUser, mlConfig, isTopLevel)) { return "You do not have access to delete this post"; }

        DeleteDiscussion(pDiscussionID);

        return "Discussion have been deleted";
    }
    /// <summary>
    /// Sticky is toggled. A stored 1 becomes 0. Any other value, including NULL (read as 0 through
    /// COALESCE), becomes 1. Success returns an empty string; only the denial path returns text.
    /// </summary>
    private string aj_StickDiscussion(int pDiscussionID)
    {
        bool isTopLevel = (0 == Convert.ToInt32(dbCommand.ExecuteScalar("SELECT COALESCE(CategoryID, 0) FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID)));
        dbCommand.End();

        if (!Access.DiscussionCanStick(dUser, mlConfig, isTopLevel)) { return "You do not have access to stick this post"; }

        // For example, Sticky NULL reads as 0, so the else branch sets it to 1. A second call then
        // reads 1 and clears it.
        int sticky = Convert.ToInt32(dbCommand.ExecuteScalar("SELECT COALESCE(Sticky, 0) FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID));
	    if (sticky == 1)
	    {
		    dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Discussions SET Sticky = 0 WHERE ID = " + pDiscussionID);
	    }
        else
        {
		    dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Discussions SET Sticky = 1 WHERE ID = " + pDiscussionID);
        }


        dbCommand.End();

        return "";
    }
    /// <summary>
    /// Only the Access.ReplyCanDelete check gates this method. Every row that GetPostHierarchy
    /// returns is deleted by ID, one statement per row.
    /// </summary>
    private string aj_DeletePost(int pPostIDToDelete)
    {
        // Want to be deleted?
        if (!Access.ReplyCanDelete(dUser, mlConfig)) { return "You do not have access to delete this post"; }

        // Get hierarchy
        DataTable dt = GetPostHierarchy(pPostIDToDelete);

        // Walk threw childs and delete them (start from the bottom)
        for (int i = dt.Rows.Count - 1; i >= 0; i--)
        {
            // The loop runs from the last row to the first. When the table lists parents before
            // children, each child row is deleted before its parent.
            DataRow row = dt.Rows[i];
            int ID = (int)row["ID"];

            // Delete the child post
            dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Posts WHERE ID = " + ID);
        }

        dbCommand.End();

        return "Post and it's child posts were deleted";
    }
    /// <summary>
    /// One user can report a post once: an existing (PostID, UserID) row in
    /// Syvivik_Discussions_Reported blocks a second report. The denial text depends on
    /// configuration. When reporting is limited to logged-in users, it asks the user to log in
    /// instead of refusing outright.
    /// </summary>
    private string aj_ReportPost(int pPostID)
    {
        string returnText = "";

        if (!Access.ReplyCanReport(dUser, mlConfig))
        {
            if (mlConfig.RepliesCanBeReportedBy == RepliesCanBeReportedByEnum.LoggedInUsers)
            {
                returnText = "You need to login before reporting a post.";
            }
            else
            {
                returnText ="You do not have access to report";
            }

            return returnText;
        }

        // Check if already reported
        var o = dbCommand.ExecuteScalar("SELECT PostID FROM Syvivik_Discussions_Reported WHERE PostID = " + pPostID + " AND UserID = " + dUser.UserID);
        if (o != null)
        {
            // dbCommand has already run the scalar lookup, so End is called on this early return
            // as well.
            dbCommand.End();
            returnText = "You have already reported this post, you can only report the same post once.";
            return returnText;
        }

        // New report
        string datetime = ((mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()");
        // The timestamp is written as a SQL function, NOW() on MySQL and GETDATE() otherwise. The
        // database clock fills it, not the web server's.
        dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Reported (PostID, UserID, Timestamp) VALUES (" + pPostID + ", " + dUser.UserID + ", " + datetime + ")");

        dbCommand.End();

        returnText += "System have been notified.";

        return returnText;
    }
    /// <summary>
    /// Votes take one of two paths. With GuestCanVote off, only logged-in users get past the first
    /// check, and the database enforces no voting on one's own post and one vote per post. With
    /// GuestCanVote on, every caller, logged in or not, is limited through a session list instead.
    /// pUpDown is stored as given.
    /// </summary>
    private string aj_VotePost(int pPostID, int pUpDown)
    {
        string returnText = "";

        // Check if guests can vote
        if (!mlConfig.GuestCanVote.Value && !dUser.IsLoggedIn)
        {
            returnText = "You need to login to vote";
            return returnText;
        }

        // The first check has already returned for guests when GuestCanVote is off. So this branch
        // means a logged-in user with guest voting off, and the else branch runs only when
        // GuestCanVote is on.
        if (!mlConfig.GuestCanVote.Value && dUser.IsLoggedIn)
        {
            // Check if not own post
            var o = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID + " AND UserID = " + dUser.UserID);
            // End is called before each early return because the scalar queries have already used
            // dbCommand.
            if (o != null) { dbCommand.End(); returnText = "You cannot vote your own post"; return returnText; }

            // Check if already voted
            var existingVote = dbCommand.ExecuteScalar("SELECT PostID FROM Syvivik_Discussions_Votes WHERE PostID = " + pPostID + " AND UserID = " + dUser.UserID);
            if (existingVote != null) { dbCommand.End(); returnText = "You have already voted this post, you can only vote each post once"; return returnText; }
        }
        else
        {
            // Use session instead
            if (HttpContext.Current.Session[mlQueryStringPrefix + "Discussions-PostsVoted"] == null) { HttpContext.Current.Session[mlQueryStringPrefix + "Discussions-PostsVoted"] = new List<int>(); }
            // The list is created on the first vote in the session. Its key carries
            // mlQueryStringPrefix, so controls with different prefixes keep separate lists. For
            // example, voting on post 12 twice adds 12 the first time and returns the refusal the
            // second. The ID is added before the insert below runs.
            if (((List<int>)HttpContext.Current.Session[mlQueryStringPrefix + "Discussions-PostsVoted"]).Contains(pPostID)) { returnText = "You have already voted this post, you can only vote each post once"; return returnText; }
            ((List<int>)HttpContext.Current.Session[mlQueryStringPrefix + "Discussions-PostsVoted"]).Add(pPostID);
        }


        // New vote
        string datetime = ((mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()");
        // Both paths record dUser.UserID with the vote, whatever that value is for a guest.
        dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Votes (PostID, UpDown, UserID, Timestamp) VALUES (" + pPostID + ", " + pUpDown + ", " + dUser.UserID + ", " + datetime + ")");

        dbCommand.End();

        returnText = "Your vote have been accepted, please refresh the page if you want to see the result";

        return returnText;
    }
    /// <summary>
    /// Only admins pass. The name maps to an ID: "Administrator" gives 1, "Moderator" gives 2, and
    /// any other string, including a misspelling, gives 3.
    /// </summary>
    private string aj_ChangeUserType(string pUserType, int pUserID)
    {
        // Check user
        if (!dUser.IsAdmin) { return "You do not have access to change the type of this user"; }

        int userTypeID = (pUserType == "Administrator") ? 1 : (pUserType == "Moderator") ? 2 : 3;
        dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_DUser SET UserTypeID = " + userTypeID + " WHERE ID = " + pUserID);
        dbCommand.End();

        return "User have been changed";
    }

    /// <summary>
    /// WebControl.Render writes the outer element through RenderBeginTag and RenderEndTag. With
    /// both left empty, no wrapper element is emitted and GenerateHtml supplies the container div.
    /// </summary>
    public override void RenderBeginTag(HtmlTextWriter writer)
    {
        // Leave blank
    }
    public override void RenderEndTag(HtmlTextWriter writer)
    {
        // Leave blank
    }
    /// <summary>
    /// The three overrides leave base.Render with nothing to write, so all markup comes from
    /// GenerateHtml. Design mode renders nothing. An expired license renders only a message and
    /// registers no script.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
        #region Base rendering call
        // Base rendering call
        base.Render(writer);
        #endregion

        // At design time
        if (DesignMode)
        {
            return;
        }

        #region Check license
        // When LicenseDaysLeft equals 0, only the expiry text is written, and neither HTML nor
        // script follows.
        if (LicenseDaysLeft == 0)
        {
            writer.Write("Syvivik.Discussions Trial License have expired");
            return;
        }
        #endregion

        // Generate Html
        GenerateHtml(writer);

        // Register Javascript initialization
        string jsInitCall = "ml.Discussions.initialize(";

        // The finished call reads ml.Discussions.initialize("<ClientBaseID>", {...}); with every
        // option given as a quoted string. For example, Forum mode yields "Mode":"Forum", and
        // AutoCollapseLevel is sent as text, not as a number.
        jsInitCall += "\"" + ClientBaseID + "\"";
        jsInitCall += ", {";

        jsInitCall += "\"imageUrlMenuToggleClosed\":\"" + mlImageUrls.Menu.ToggleClosed + "\"";
        jsInitCall += ",\"imageUrlMenuToggleOpen\":\"" + mlImageUrls.Menu.ToggleOpen + "\"";
        jsInitCall += ",\"QueryStringPrefix\":\"" + mlQueryStringPrefix + "\"";
        jsInitCall += ",\"cssEmphasizePost\":\"" + mlCssClasses.Post.EmphasizePost + "\"";
        jsInitCall += ",\"Mode\":\"" + (mlMode == ModeEnum.Forum ? "Forum" : "Comments") + "\"";
        jsInitCall += ",\"AutoCollapseLevel\":\"" + mlSmartForumAutoCollapseLevel + "\"";

        jsInitCall += "}";
        jsInitCall += ");";

        StringBuilder jsBuilder = new StringBuilder(jsInitCall);

        if (mlMode == ModeEnum.Comments)
        {
            // In Comments mode, a failed reply body or captcha validation appends a replyToComment
            // call carrying Params.ParentPostID. The client is then told which parent post the
            // rejected reply belonged to.
            if (!this._valAddNewReplyBody.IsValid || !this._valAddNewReplyCaptcha.IsValid)
            {
                jsBuilder.Append("ml.Discussions.replyToComment('" + ClientBaseID + "'," + Params.ParentPostID + ");");
            }
        }
        // The key combines mlQueryStringPrefix and ClientBaseID, so each control instance
        // registers its own script. ClientScript keeps only one script for a given type and key.
        // The true argument wraps the code in script tags.
        Page.ClientScript.RegisterStartupScript(typeof(Discussions), mlQueryStringPrefix + "jsInitialization" + ClientBaseID, jsBuilder.ToString(), true);
    }
    /// <summary>
    /// Writes the stylesheet, the top bookmark and, in Comments mode, a hidden parentPostID field.
    /// Then it opens one container div holding exactly one page. The first matching Params flag
    /// wins, so the order of this chain decides what shows when several flags are set.
    /// </summary>
    private void GenerateHtml(HtmlTextWriter writer)
    {
        // Stylesheet and the bookmark every redirect returns to
        writer.Write(GetStylesheet());
        // The click handlers redirect to "#" + ClientBaseID + "top" when mlEnableSmartBookmarks is
        // true, and this anchor is their target.
        writer.Write("<a name=\"" + ClientBaseID + "top\"></a>");
        if (mlMode == ModeEnum.Comments)
        {
            // The field always starts at 0 and its name carries mlQueryStringPrefix.
            writer.Write("<input type=\"hidden\" name=\"" + mlQueryStringPrefix + "parentPostID\" value=\"0\" />");
        }

        writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Container);
        // Any width of -1 or below leaves the width unset. For example, 600 gives style
        // width:600px.
        if (mlDiscussionsWidth > -1)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, mlDiscussionsWidth + "px");
        }
        // This div is closed by the RenderEndTag at the end of the method, whichever branch ran.
        writer.RenderBeginTag(HtmlTextWriterTag.Div);

        // These pages write their own header bar and close one table more than they open
        string selfHeadedPageTable = "<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr><td>";

        if (Params.HaveSearchText == true)
        {
            WriteHeader(writer);
            WriteSearchPage(writer);
        }
        else if (Params.PMWrite)
        {
            WriteHeader(writer);
            WritePersonalMessagesWrite(writer);
        }
        else if (Params.PMRead)
        {
            writer.Write(selfHeadedPageTable);
            WritePersonalMessagesRead(writer);
        }
        else if (Params.PMList)
        {
            writer.Write(selfHeadedPageTable);
            WritePersonalMessagesList(writer);
        }
        else if (Params.UserProfilePage)
        {
            writer.Write(selfHeadedPageTable);
            WriteUserProfilePage(writer);
        }
        else if (Params.UserListPage)
        {
            writer.Write(selfHeadedPageTable);
            WriteUserListPage(writer);
        }
        else if (Params.UserEditProfilePage)
        {
            WriteHeader(writer);
            WriteUserEditProfilePage(writer);
        }
        else if (Params.AdminConfigPage)
        {
            WriteHeader(writer);
            WriteAdminConfigPage(writer);
        }
        else if (Params.HandlePageCommentsEdit == true)
        {
            WriteHeader(writer);
            WriteHandlePageCommentsEdit(writer);
        }
        else if (Params.HandlePageCommentsList)
        {
            writer.Write(selfHeadedPageTable);
            WriteHandlePageCommentsList(writer);
        }
        else if (mlMode == ModeEnum.Forum && mlForumLayout == ForumLayoutEnum.Smart)
        {
            // Smart layout: the menu stays beside every content page
            WriteHeader(writer);
            // Three cells: the smart menu, a spacer styled by mlCssClasses.Split, and the content
            // div.
            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr><td valign=\"top\">");
            WriteSmartForumMenu(writer);
            writer.Write("</td><td class=\"" + mlCssClasses.Split + "\">&nbsp;</td><td valign=\"top\">");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ClientBaseID + "-divDiscussion");
            if (mlDiscussionWidth > -1)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, mlDiscussionWidth + "px");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            GenerateHtml_writeContentPage(writer);
            writer.RenderEndTag();
            writer.Write("</td></tr></table>");
        }
        else
        {
            // In Comments mode the header appears only when mlIncludeLoginControls is true. Forum
            // mode always gets it.
            if (mlMode == ModeEnum.Forum || mlIncludeLoginControls == true)
            {
                WriteHeader(writer);
            }
            GenerateHtml_writeContentPage(writer);
        }

        writer.RenderEndTag();
    }

    /// <summary>
    /// Chooses the content page by the first matching flag: admin edit pages come first, then the
    /// add forms. Comments mode shows the discussion followed by the reply form. Forum mode shows a
    /// discussion under the smart layout or when DiscussionID &gt; 0, and otherwise the standard
    /// menu. For example, Forum mode, standard layout, DiscussionID 0 and no flags gives
    /// WriteStandardForumMenu.
    /// </summary>
    private void GenerateHtml_writeContentPage(HtmlTextWriter writer)
    {
        if (Params.AdminEditSmartMenuHome == true)
        {
            WriteAdminEditSmartMenuHome(writer);
        }
        else if (Params.AdminEditPost)
        {
            WriteAdminEditPost(writer);
        }
        else if (Params.AdminEditDiscussion)
        {
            WriteAdminEditDiscussion(writer);
        }
        else if (Params.AdminEditCategory)
        {
            WriteAdminEditCategory(writer);
        }
        else if (Params.AddNewCategory)
        {
            WriteAddNewCategory(writer);
        }
        else if (Params.AddNewDiscussion)
        {
            WriteAddNewDiscussion(writer);
        }
        else if (Params.AddNewPoll)
        {
            WriteAddNewPoll(writer);
        }
        else if (Params.AddNewReply)
        {
            WriteAddNewReply(writer);
        }
        else if (mlMode == ModeEnum.Comments)
        {
            WriteDiscussion(writer);
            WriteAddNewReply(writer);
        }
        else if (mlForumLayout == ForumLayoutEnum.Smart || Params.DiscussionID > 0)
        {
            WriteDiscussion(writer);
        }
        else
        {
            WriteStandardForumMenu(writer);
        }
    }
    protected override void RenderContents(HtmlTextWriter output)
    {
        // Rendering of Syvivik.Discussions will be done when getting called from Render()
        // Leave blank
    }

    /// <summary>
    /// Removes only the "anc" key, so the other query values survive the redirect.
    /// Response.Redirect with one argument ends the current response.
    /// </summary>
    void _btnAddNewCategoryCancel_Click(object sender, EventArgs e)
    {
        QueryString qs = QueryString.FromCurrent();
        qs.Remove(mlQueryStringPrefix + "anc");

        string goBackAnchor = ((mlEnableSmartBookmarks == true) ? "#" + ClientBaseID + "top" : "");
        HttpContext.Current.Response.Redirect(Page.Request.Url.AbsolutePath + qs.ToString() + goBackAnchor);
    }
    /// <summary>
    /// A missing or non-numeric cid makes TryParse leave 0, so the new category gets PID 0 and is
    /// top level. New categories get SortOrder 0.
    /// </summary>
    void _btnAddNewCategorySave_Click(object sender, EventArgs e)
    {
        // Get current cid (what cateory we are going to add a category into)
        QueryString qs = QueryString.FromCurrent();
        string cidString = qs[mlQueryStringPrefix + "cid"];
        int cid = 0; int.TryParse(cidString, out cid);

        // Get data
        string title = _tbAddNewCategoryTitle.Text.Trim();
        string desc = _tbAddNewCategoryDescription.Text.Trim();

        // Marking this validator invalid makes Page.IsValid false on the next line. The method
        // returns, and the form re-renders with the message instead of saving.
        if (title == "") { this._valAddNewCategoryTitle.IsValid = false; this._valAddNewCategoryTitle.ErrorMessage = "Title cannot be empty"; }
        if (!Page.IsValid) { return; }

        // Save to database
        string datetime = ((mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()");
        // User-entered values go in as parameters; only the timestamp function is concatenated
        // into the SQL.
        dbCommand.Parameters.Add(new DBCommand.Parameter("@PID", cid));
        dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
        dbCommand.Parameters.Add(new DBCommand.Parameter("@Description", desc));
        dbCommand.Parameters.Add(new DBCommand.Parameter("@UserID", dUser.UserID));
        dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Categories (PID, Title, Description, AddedByUserID, Timestamp, SortOrder) VALUES (@PID, @Title, @Description, @UserID, " + datetime + ", 0)");
        dbCommand.End();

        // Refresh page
        qs.Remove(mlQueryStringPrefix + "anc");
        string goBackAnchor = ((mlEnableSmartBookmarks == true) ? "#" + ClientBaseID + "top" : "");
        HttpContext.Current.Response.Redirect(Page.Request.Url.AbsolutePath + qs.ToString() + goBackAnchor);
    }

    /// <summary>
    /// If a save marker exists it is dropped, so a later save inserts a fresh discussion. Nothing
    /// here deletes rows that were already saved.
    /// </summary>
    void _btnAddNewDiscussionCancel_Click(object sender, EventArgs e)
    {
        QueryString qs = QueryString.FromCurrent();
        qs.Remove(mlQueryStringPrefix + "and");

        if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] != null)
        {
            string[] parts = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"].ToString().Split(',');
            int discID = Int32.Parse(parts[0]);
            int postID = Int32.Parse(parts[1]);

            // Just forget it was added
            HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewDiscussionAlreadySaved");
        }

        string goBackAnchor = ((mlEnableSmartBookmarks == true) ? "#" + ClientBaseID + "top" : "");
        HttpContext.Current.Response.Redirect(Page.Request.Url.AbsolutePath + qs.ToString() + goBackAnchor);
    }
    /// <summary>
    /// A save marker in session means an earlier run already inserted the discussion, so this run
    /// only redirects to it. Otherwise the method validates, inserts the discussion, inserts its
    /// starter post, stores the marker, optionally starts Facebook sharing, then clears the marker
    /// and redirects with did added.
    /// </summary>
    void _btnAddNewDiscussionSave_Click(object sender, EventArgs e)
    {
        // Get current cid (what category we are going to add a discussion into)
        QueryString qs = QueryString.FromCurrent();
        string cidString = qs[mlQueryStringPrefix + "cid"];
        int cid = 0; int.TryParse(cidString, out cid);

        int did = 0;
        int pid = 0;

        #region Add new discussion (save to database)
        // Already saved?
        if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] != null)
        {
            string[] parts = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"].ToString().Split(',');
            // For example, the marker "15,230" gives did 15 and pid 230, and the redirect carries
            // did=15.
            did = Int32.Parse(parts[0]);
            pid = Int32.Parse(parts[1]);

            qs.Remove(mlQueryStringPrefix + "and");
            qs.Add(mlQueryStringPrefix + "did", did.ToString());
        }
        else
        {
            // Get data
            string title = _tbAddNewDiscussionTitle.Text.Trim();
            string body = _tbAddNewDiscussionBody.mlHtml;
            string body_text = _tbAddNewDiscussionBody.mlHtmlToText();
            bool facebook = _chkAddNewDiscussionFacebook.Checked;

            // Validation
            if (title == "") { this._valAddNewDiscussionTitle.IsValid = false; this._valAddNewDiscussionTitle.ErrorMessage = "Title cannot be empty"; }
            if (body_text == "") { this._valAddNewDiscussionBody.IsValid = false; this._valAddNewDiscussionBody.ErrorMessage = "Body cannot be empty"; }
            // The captcha is checked only when Access.CaptchaNeeded says this user needs it.
            if ((Access.CaptchaNeeded(dUser, mlConfig)) && (!_ccAddNewDiscussionCaptcha.mlValidate())) { this._valAddNewDiscussionCaptcha.IsValid = false; this._valAddNewDiscussionCaptcha.ErrorMessage = "Please try captcha again"; }
            if (!Page.IsValid) { return; }

            // Add new discussion
            Guid DiscussionUniqueIdent = Guid.NewGuid();
            Guid PostUniqueIdent = Guid.NewGuid();

            dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
            dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Discussions (CategoryID, UniqueIdent, Title) VALUES (" + cid + ", '" + DiscussionUniqueIdent + "', @Title)");
            did = (int)dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE UniqueIdent = '" + DiscussionUniqueIdent + "'");

            // Add new discussion starter post
            string datetime = ((mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()");
            dbCommand.Parameters.Add(new DBCommand.Parameter("@UserID", dUser.UserID));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Body", body));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Email", DBNull.Value));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", cid));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionID", did));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@UniqueIdent", PostUniqueIdent.ToString()));
            // PID 0 and IsDiscussionStart 1 mark this row as the discussion's first post. Email is
            // stored as NULL.
            dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Posts (PID, BODY, Timestamp, UserID, Email, IsDiscussionStart, CategoryID, DiscussionID, UniqueIdent) VALUES (0, @Body, " + datetime + ", @UserID, @Email, 1, @CategoryID, @DiscussionID, @UniqueIdent)");

            pid = (int)dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Posts WHERE UniqueIdent = @UniqueIdent");
            dbCommand.End();

            // Create new url for redirect use
            qs.Remove(mlQueryStringPrefix + "and");
            qs.Add(mlQueryStringPrefix + "did", did.ToString());

            // The marker is written only after both inserts, as "discussionID,postID".
            HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] = did + "," + pid;

            // Facebook
            if (facebook)
            {
                // If either the app ID or the secret is empty, the built-in app is used. Otherwise
                // the callback URL (the page URL without its query, plus the new query string) and
                // the post ID are stored in session before authorization starts.
                if (String.IsNullOrEmpty(mlFacebookAppID) || String.IsNullOrEmpty(mlFacebookAppSecret))
                {
                    UseBuiltinFacebookApp(pid, qs);
                }
                else
                {
                    // use own fb app
                    string urlPage = HttpContext.Current.Request.Url.AbsoluteUri.Split('?')[0];
                    string urlCallback = urlPage + qs.ToString();
                    HttpContext.Current.Session[mlQueryStringPrefix + "facebook_urlCallback"] = urlCallback;
                    HttpContext.Current.Session[mlQueryStringPrefix + "facebook_postID"] = pid;

                    Facebook_AuthorizeApplication();
                }
            }
        }
        #endregion

        // On reaching this line the marker is cleared, so a later form submission inserts again.
        HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewDiscussionAlreadySaved");

        string goBackAnchor = ((mlEnableSmartBookmarks == true) ? "#" + ClientBaseID + "top" : "");
        HttpContext.Current.Response.Redirect(Page.Request.Url.AbsolutePath + qs.ToString() + goBackAnchor, true);
    }

    /// <summary>
    /// Mirrors the discussion cancel but removes "anp". Both cancels share the same marker key, so
    /// either one clears a pending discussion marker.
    /// </summary>
    void _btnAddNewPollCancel_Click(object sender, EventArgs e)
    {
        QueryString qs = QueryString.FromCurrent();
        qs.Remove(mlQueryStringPrefix + "anp");

        if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] != null)
        {
            string[] parts = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"].ToString().Split(',');
            int discID = Int32.Parse(parts[0]);
            int postID = Int32.Parse(parts[1]);

            // Just forget it was added
            HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewDiscussionAlreadySaved");
        }

        string goBackAnchor = ((mlEnableSmartBookmarks == true) ? "#" + ClientBaseID + "top" : "");
        HttpContext.Current.Response.Redirect(Page.Request.Url.AbsolutePath + qs.ToString() + goBackAnchor);
    }
    /// <summary>
    /// An empty list registers one call with an empty question and two empty answers. Otherwise
    /// each question gets its own script, keyed loadPollQuestion1, loadPollQuestion2 and so on so
    /// that no key repeats. For example, "Color?" with answers Red and Blue gives
    /// ml.Discussions.poll_loadQuestion("Color?", ["Red","Blue"]);
    /// </summary>
    void RecreatePollClientside(ArrayList pPollQuestions)
    {
        if (pPollQuestions.Count == 0)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), mlQueryStringPrefix + "startpoll", "ml.Discussions.poll_loadQuestion(\"\", [\"\",\"\"]);", true);
        }
        else
        {
            int ii = 1;
            foreach (PollQuestion q in pPollQuestions)
            {
                string funcName = mlQueryStringPrefix + "loadPollQuestion" + (ii++);
                string answ = "";

                foreach (PollQuestion.Answer a in q.answers)
                {
                    // The comma goes only before the second and later answers, so one answer
                    // produces ["Red"].
                    if (answ != "") { answ += ","; }
                    answ += "\"" + HttpUtility.JavaScriptStringEncode(a.answerText) + "\"";
                }
                answ = "[" + answ + "]";

                string jsCall = "ml.Discussions.poll_loadQuestion(\""+HttpUtility.JavaScriptStringEncode(q.questionText)+"\", "+answ+");";

                Page.ClientScript.RegisterStartupScript(this.GetType(), funcName, jsCall, true);
            }
        }
    }
}
}
