/*
 * Handles the postback button clicks of the discussions control: saving a new poll or reply,
 * editing a post, searching, logging in and out, saving a profile, and cancelling these forms.
 * Most handlers read the current query string through Discussions.QueryString.FromCurrent and
 * check form input by marking validators invalid, which makes Page.IsValid fail. They then write
 * through the shared dbCommand and redirect to the same path with a form's key removed, such as
 * anp, anr, aep, uepp or acp under mlQueryStringPrefix. The poll and reply saves store
 * "discussionID,postID" in session under an AlreadySaved key, and a save or cancel that finds that
 * key reuses those IDs instead of inserting again. When smart bookmarks are on, redirects append a
 * "#" anchor built from ClientBaseID.
 */
using System;
using System.Data;
 
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web.SessionState;
using System.Collections.Generic;
using System.Collections;

namespace Syvivik
{
    public partial class Discussions : System.Web.UI.WebControls.WebControl
    {
        /// <summary>
        /// Saves a new poll: one discussion row, one starting post flagged IsPoll, then question
        /// rows and their answer rows, linked through IDs read back after each insert. It then
        /// swaps the "anp" key for "did" in the query string so the redirect opens the new
        /// discussion. If the session already holds "discussionID,postID" from an earlier save,
        /// nothing is inserted and those IDs are reused for the redirect.
        /// </summary>
        protected void _btnAddNewPollSave_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            // A missing or non-numeric "cid" leaves intCategoryID at 0, because TryParse writes 0
            // on failure.
            string categoryIdStr = qs[mlQueryStringPrefix + "cid"];
            int intCategoryID = 0;
            int.TryParse(categoryIdStr, out intCategoryID);

            int intDiscussionID = 0;
            int intPostID = 0;

            // The stored value has the form "discussionID,postID", for example "17,240", which
            // gives discussion 17 and post 240.
            if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] != null)
            {
                string[] str_ids = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"].ToString().Split(',');

                intDiscussionID = int.Parse(str_ids[0]);
                intPostID = int.Parse(str_ids[1]);

                // Swapping "anp" for "did" makes the redirect show the saved discussion instead of
                // the new-poll form.
                qs.Remove(mlQueryStringPrefix + "anp");
                qs.Add(mlQueryStringPrefix + "did", intDiscussionID.ToString());
            }
            else
            {
                string strPollTitle = _tbAddNewPollTitle.Text.Trim();
                // The HTML body is what gets stored, while the plain-text form is only used for
                // the emptiness check below, so markup with no visible text counts as empty.
                string strPollBody = _tbAddNewPollBody.mlHtml;
                string strPollBodyText = _tbAddNewPollBody.mlHtmlToText();
                bool blnPostOnFacebook = _chkAddNewPollFacebook.Checked;

                #region Validate

                // Each failed check only marks its validator invalid. The checks run in full, and
                // they are all judged together through Page.IsValid further down.
                if (strPollTitle == "")
                {
                    _valAddNewPollTitle.IsValid = false;
                    _valAddNewPollTitle.ErrorMessage = "Title cannot be empty";
                }

                if (strPollBodyText == "")
                {
                    _valAddNewPollBody.IsValid = false;
                    _valAddNewPollBody.ErrorMessage = "Body cannot be empty";
                }

                // The captcha is checked only when Access.CaptchaNeeded says this user and config
                // need one.
                if (Discussions.Access.CaptchaNeeded(dUser, mlConfig) &&
                        !_ccAddNewPollCaptcha.mlValidate())
                {
                    _valAddNewPollCaptcha.IsValid = false;
                    _valAddNewPollCaptcha.ErrorMessage = "Please try captcha again";
                }

                #endregion

                #region Get Questions

                ArrayList questions = new ArrayList();

                // Question inputs are found by form key. A key such as "tbPollQuestion3" gives
                // question ID "3", and questions whose trimmed text is blank are dropped.
                foreach (string key in ((System.Web.UI.Page)HttpContext.Current.Handler).Request.Form.Keys)
                {
                    if (key.Contains("tbPollQuestion"))
                    {
                        string questionID = key.Substring("tbPollQuestion".Length);
                        string questionText = HttpContext.Current.Request.Form[key];

                        if (questionText.Trim() != "")
                        {
                            PollQuestion pq = new PollQuestion(questionID, questionText.Trim());
                            questions.Add(pq);
                        }
                    }
                }

                foreach (PollQuestion question in questions)
                {
                    // Answers for question "3" come from keys such as "tbAnswer3_2", giving answer
                    // ID "2". The trailing underscore keeps question "3" from picking up the
                    // answers of question "31".
                    foreach (string key in
                                ((System.Web.UI.Page)HttpContext.Current.Handler).Request.Form.Keys)
                    {
                        if (key.Contains("tbAnswer" + question.questionID + "_"))
                        {
                            string answerID = key.Substring(("tbAnswer" + question.questionID + "_").Length);
                            string answerText = HttpContext.Current.Request.Form[key];

                            if (answerText.Trim() != "")
                            {
                                question.AddAnswer(answerID, answerText.Trim());
                            }
                        }

                    }

                    // Answers are counted after blank ones are dropped, so a question with one
                    // filled answer and one blank answer fails here. If several questions fail,
                    // they all write the same message.
                    if (question.answers.Count < 2)
                    {
                        _valAddNewPollPoll.IsValid = false;
                        _valAddNewPollPoll.ErrorMessage = "Each question must have at least 2 answers";
                    }
                }

                if (questions.Count == 0)
                {
                    _valAddNewPollPoll.IsValid = false;
                    _valAddNewPollPoll.ErrorMessage = "Please add at least 1 question";
                }

                #endregion

                // On failure the entered questions are handed to RecreatePollClientside before
                // returning, so the page can rebuild the dynamic poll inputs that were posted.
                if (!Page.IsValid)
                {
                    RecreatePollClientside(questions);
                    return;
                }

                #region Save Post

                // The GUIDs let each insert find its own new row again by UniqueIdent, because the
                // SQL run here does not return the generated ID.
                Guid guidDiscussionUniqueIdent = System.Guid.NewGuid();
                Guid guidPostUniqueIdent = System.Guid.NewGuid();

                dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", strPollTitle));
                dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Discussions (CategoryID, UniqueIdent, Title) VALUES (" + 
                    intCategoryID + ", '" + guidDiscussionUniqueIdent.ToString() + "', @Title)");
                // Parameters are cleared so that @Title is not carried into the post insert. The
                // post's parameters stay in place, so @UniqueIdent can be reused by the SELECT
                // that follows that insert.
                dbCommand.Parameters.Clear();

                intDiscussionID = (int)(dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE UniqueIdent = '" + 
                    guidDiscussionUniqueIdent.ToString() + "'"));

                // The server-side time function differs by engine: NOW() on MySQL and GETDATE() on
                // every other configured database.
                string timestamp = mlDatabaseEnum == Discussions.DatabaseEnum.MySQL ? "NOW()" : "GETDATE()";

                dbCommand.Parameters.Add(new DBCommand.Parameter("@UserID", dUser.UserID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@Body", strPollBody));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@Email", DBNull.Value));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", intCategoryID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionID", intDiscussionID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@UniqueIdent", guidPostUniqueIdent.ToString()));
                // The starting post gets PID 0, meaning it has no parent, together with IsPoll = 1
                // and IsDiscussionStart = 1. Email is stored as database NULL.
                dbCommand.ExecuteNonQuery("INSERT INTO Syvivik_Discussions_Posts (PID, BODY, IsPoll, Timestamp, UserID, Email, IsDiscussionStart, CategoryID, DiscussionID, UniqueIdent) VALUES (0, @Body, 1, " +
                                    timestamp + ", @UserID, @Email, 1, @CategoryID, @DiscussionID, @UniqueIdent)");

                intPostID = (int)(dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Posts WHERE UniqueIdent = @UniqueIdent"));

                // SortOrder follows the order of the form keys and starts at 1. Three questions
                // get 1, 2 and 3, and each question's answers are numbered from 1 in the same way.
                int s = 0;
                foreach (PollQuestion question in questions)
                {
                    s++;

                    Guid guidPollQuestionUniqueIdent = System.Guid.NewGuid();

                    // Parameters are cleared on each pass because the collection still holds the
                    // previous question's or answer's values.
                    dbCommand.Parameters.Clear();
                    dbCommand.Parameters.Add(new DBCommand.Parameter("@PostID", intPostID));
                    dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", question.questionText));
                    dbCommand.Parameters.Add(new DBCommand.Parameter("@SortOrder", s));
                    dbCommand.Parameters.Add(new DBCommand.Parameter("@UniqueIdent", guidPollQuestionUniqueIdent.ToString()));

                    string commandStr = "INSERT INTO Syvivik_Discussions_Poll_Questions (PostID, Title, SortOrder, UniqueIdent) " +
                        "VALUES (@PostID, @Title, @SortOrder, @UniqueIdent)";

                    dbCommand.ExecuteNonQuery(commandStr);

                    int intPollQuestionID = (int)(dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Poll_Questions" +
                        " WHERE UniqueIdent = '" + guidPollQuestionUniqueIdent.ToString() + "'"));

                    int j = 0;
                    foreach (PollQuestion.Answer answer in question.answers)
                    {
                        j++;

                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@QuestionID", intPollQuestionID));
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", answer.answerText));
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@SortOrder", j));

                        string str = "INSERT INTO Syvivik_Discussions_Poll_Answers (QuestionID, Title, SortOrder) VALUES (@QuestionID, @Title, @SortOrder)";

                        dbCommand.ExecuteNonQuery(str);
                    }
                }

                dbCommand.End();

                #endregion

                qs.Remove(mlQueryStringPrefix + "anp");
                qs.Add(mlQueryStringPrefix + "did", intDiscussionID.ToString());

                // Recording the IDs here means a later submit that finds this key skips the
                // inserts. The key is removed again below when control reaches the redirect.
                HttpContext.Current.Session[mlQueryStringPrefix + "AddNewDiscussionAlreadySaved"] = intDiscussionID + "," + intPostID;

                if (blnPostOnFacebook)
                {
                    // Without a configured Facebook app ID and secret, the built-in app path is
                    // taken. Otherwise the callback URL and post ID are kept in session before
                    // Facebook_AuthorizeApplication is called.
                    if (string.IsNullOrEmpty(mlFacebookAppID) ||
                            string.IsNullOrEmpty(mlFacebookAppSecret))
                    {
                        UseBuiltinFacebookApp(intPostID, qs);
                    }
                    else
                    {
                        // The callback is the current absolute URL without its query, followed by
                        // the updated query string that now holds "did".
                        string urlCallback = HttpContext.Current.Request.Url.AbsoluteUri.Split('?')[0] + qs.ToString();

                        HttpContext.Current.Session[mlQueryStringPrefix + "facebook_urlCallback"] = urlCallback;
                        HttpContext.Current.Session[mlQueryStringPrefix + "facebook_postID"] = intPostID;

                        Facebook_AuthorizeApplication();
                    }
                }
            }

            HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewDiscussionAlreadySaved");
            string urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark);
        }

        /// <summary>
        /// Closes the reply form by dropping "anr" from the query string. If a reply was saved
        /// earlier in the session, it also notifies users about that reply.
        /// </summary>
        private void _btnAddNewReplyCancel_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            int intDiscussionID = 0;
            int intPostID = 0;

            // This key is present only when a reply was saved and its IDs were stored by the reply
            // save handler.
            if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewReplyAlreadySaved"] != null)
            {
                string[] str_ids = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewReplyAlreadySaved"].ToString().Split(',');
                intDiscussionID = int.Parse(str_ids[0]);
                intPostID = int.Parse(str_ids[1]);
                HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewReplyAlreadySaved");
            }

            qs.Remove(mlQueryStringPrefix + "anr");

            string urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            string url = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark;
            // Passing false lets the response continue after the redirect is set, so NotifyUsers
            // below still runs within this request.
            HttpContext.Current.Response.Redirect(url, false);

            // A discussion ID of 0 means no saved reply was found in session, so there is nothing
            // to notify about.
            if (intDiscussionID != 0)
            {
                NotifyUsers(intDiscussionID, intPostID);
            }
        }

        /// <summary>
        /// Saves a reply to a post or a discussion, then redirects and notifies users. In Forum
        /// mode the IDs come from the query string. In Comments mode the discussion is found by
        /// mlPageIdent and is created on the first comment. A stored "discussionID,postID" in
        /// session skips the insert but still leads to the redirect and the notification.
        /// </summary>
        private void _btnAddNewReplySave_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            int intCategoryID = 0;
            int intDiscussionID = 0;
            int intParentPostID = 0;
            int intPostID = 0;

            if (HttpContext.Current.Session[mlQueryStringPrefix + "AddNewReplyAlreadySaved"] != null)
            {
                string[] str_ids = HttpContext.Current.Session[mlQueryStringPrefix + "AddNewReplyAlreadySaved"].ToString().Split(',');
                // The stored reply is reused, so only the reply-form keys are dropped from the
                // query string before the redirect.
                qs.Remove(mlQueryStringPrefix + "ppid");
                qs.Remove(mlQueryStringPrefix + "anr");

                intDiscussionID = int.Parse(str_ids[0]);
                intPostID = int.Parse(str_ids[1]);
            }
            else
            {
                // This stays false except when this reply creates the page's discussion in
                // Comments mode; the post is then saved with IsDiscussionStart set.
                bool blnStartDiscussion = false;

                string strReplyBody = _tbAddNewReplyBody.mlHtml;
                string strReplyBodyText = _tbAddNewReplyBody.mlHtmlToText();

                if (strReplyBodyText == "")
                {
                    _valAddNewReplyBody.IsValid = false;
                    _valAddNewReplyBody.ErrorMessage = "Body cannot be empty";
                }

                // The nickname typed on the form is saved with the post together with
                // dUser.UserID.
                string strUnregisteredUserNickname = _tbAddNewReplyUsername.Text.Trim();

                bool blnAddNewReplyFacebook = _chkAddNewReplyFacebook.Checked;

                if (Discussions.Access.CaptchaNeeded(dUser, mlConfig) &&
                        !_ccAddNewReplyCaptcha.mlValidate())
                {
                    _valAddNewReplyCaptcha.IsValid = false;
                    _valAddNewReplyCaptcha.ErrorMessage = "Please try captcha again";
                }

                #region Get IDs depending on Mode

                // In Forum mode, "cid", "did" and "ppid" come from the query string, and any value
                // that is missing or not numeric becomes 0.
                if (mlMode == ModeEnum.Forum)
                {
                    string str_cid = qs[mlQueryStringPrefix + "cid"];
                    int.TryParse(str_cid, out intCategoryID);

                    string str_did = qs[mlQueryStringPrefix + "did"];
                    int.TryParse(str_did, out intDiscussionID);

                    string str_ppid = qs[mlQueryStringPrefix + "ppid"];
                    int.TryParse(str_ppid, out intParentPostID);

                    // When no category is given in the query string, it is looked up from the
                    // discussion row. A "did" of 0 makes this query look up ID 0.
                    if (intCategoryID == 0)
                    {
                        intCategoryID = (int)dbCommand.ExecuteScalar("SELECT CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = " +
                            intDiscussionID);
                    }
                }
                else if (mlMode == ModeEnum.Comments)
                {
                    // In Comments mode, the page identifier is what ties a page to its single
                    // discussion row.
                    string strPageIdent = mlPageIdent;

                    dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", strPageIdent));

                    object objDiscussionID = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = @PageIdent");

                    // The discussion is created only when none exists for this page and the form
                    // is valid, so a rejected comment leaves no empty discussion behind.
                    if (objDiscussionID == null && Page.IsValid)
                    {
                        blnStartDiscussion = true;

                        string strUniqueIdent = System.Guid.NewGuid().ToString();

                        // The title comes from the physical file name up to its first dot.
                        // "news.aspx" gives "news", and "a.b.aspx" gives "a".
                        FileInfo aspxFile = new FileInfo(HttpContext.Current.Server.MapPath(HttpContext.Current.Request.Url.AbsolutePath));
                        string strTitle = aspxFile.Name;
                        if (strTitle.IndexOf('.') != -1)
                        {
                            strTitle = strTitle.Substring(0, strTitle.IndexOf('.'));
                        }

                        // Comment discussions are stored with CategoryID -1. The @PageIdent
                        // parameter added above is still in the collection and is used by both
                        // this insert and the lookup after it.
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", -1));
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@UniqueIdent", strUniqueIdent));
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", strTitle));

                        string str = "INSERT INTO Syvivik_Discussions_Discussions (CategoryID, Sticky, UniqueIdent, PageIdent, Title) " +
                            "VALUES (@CategoryID, 0, @UniqueIdent, @PageIdent, @Title)";

                        dbCommand.ExecuteNonQuery(str);

                        objDiscussionID = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = @PageIdent");
                    }

                    if (objDiscussionID != null)
                    {
                        intDiscussionID = (int)objDiscussionID;
                    }

                    // Convert.ToInt32 is used here instead of a cast, so a null result gives 0
                    // rather than an exception.
                    intCategoryID = Convert.ToInt32(dbCommand.ExecuteScalar("SELECT CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = " +
                        intDiscussionID));

                    dbCommand.End();

                    // In Comments mode, the parent post ID comes from a posted form field instead
                    // of the query string. A missing or invalid value gives 0, which makes the
                    // reply a top-level post.
                    string str_ppid = HttpContext.Current.Request.Form[mlQueryStringPrefix + "parentPostID"];
                    int.TryParse(str_ppid, out intParentPostID);
                }

                #endregion

                // On failure no post is written. When smart bookmarks are on, a startup script
                // scrolls back to the add-new-reply anchor so the validation messages are in view.
                if (!Page.IsValid)
                {
                    qs[mlQueryStringPrefix + "ppid"] = intParentPostID.ToString();

                    if (mlEnableSmartBookmarks.Value)
                    {
                        ((System.Web.UI.Page)HttpContext.Current.Handler).ClientScript.RegisterStartupScript(
                            this.GetType(), mlQueryStringPrefix + "Syvivik_Discussions_ScrollToBookmark",
                            "ml.Discussions.scrollToBookmark(\"" + ClientBaseID + "\", \"" + ClientBaseID + "add-new-reply\");", true);
                    }

                    return;
                }

                // As with the poll, this GUID is how the new post's ID is found again after the
                // insert.
                string strPostUniqueIdent = System.Guid.NewGuid().ToString();

                dbCommand.Parameters.Add(new DBCommand.Parameter("@PID", intParentPostID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@IsPoll", false));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@Body", strReplyBody));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@IsDiscussionStart", blnStartDiscussion));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", intCategoryID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionID", intDiscussionID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@Nickname", strUnregisteredUserNickname));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@UserID", dUser.UserID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@UniqueIdent", strPostUniqueIdent));

                string timestamp = mlDatabaseEnum == Discussions.DatabaseEnum.MySQL ? "NOW()" : "GETDATE()";

                string commandStr = "INSERT INTO Syvivik_Discussions_Posts (PID, IsPoll, Body, Timestamp, UserID, IsDiscussionStart, CategoryID, Nickname, DiscussionID, UniqueIdent)";
                commandStr += " VALUES(@PID, @IsPoll, @Body, " + timestamp + ", @UserID, @IsDiscussionStart, @CategoryID, @Nickname, @DiscussionID, @UniqueIdent)";

                dbCommand.ExecuteNonQuery(commandStr);

                intPostID = (int)dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Posts WHERE UniqueIdent = '" + strPostUniqueIdent + "'");

                dbCommand.End();

                qs.Remove(mlQueryStringPrefix + "ppid");
                qs.Remove(mlQueryStringPrefix + "anr");

                // Recording the IDs makes a repeated submit take the already-saved path. The key
                // is removed again below when control reaches it.
                HttpContext.Current.Session[mlQueryStringPrefix + "AddNewReplyAlreadySaved"] = intDiscussionID + "," + intPostID;

                if (blnAddNewReplyFacebook)
                {
                    if (string.IsNullOrEmpty(mlFacebookAppID) ||
                            string.IsNullOrEmpty(mlFacebookAppSecret))
                    {
                        UseBuiltinFacebookApp(intPostID, qs);
                    }
                    else
                    {
                        string urlCallback = HttpContext.Current.Request.Url.AbsoluteUri.Split('?')[0] + qs.ToString();

                        HttpContext.Current.Session[mlQueryStringPrefix + "facebook_urlCallback"] = urlCallback;
                        HttpContext.Current.Session[mlQueryStringPrefix + "facebook_postID"] = intPostID;

                        Facebook_AuthorizeApplication();
                    }
                }
            }

            HttpContext.Current.Session.Remove(mlQueryStringPrefix + "AddNewReplyAlreadySaved");

            string urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            string url = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark;
            // With false, the response is not ended, so NotifyUsers runs after the redirect has
            // been set.
            HttpContext.Current.Response.Redirect(url, false);

            NotifyUsers(intDiscussionID, intPostID);
        }

        /// <summary>
        /// Replaces the body of the post whose ID is in "aep". If GetPost finds no row, nothing is
        /// updated and the handler just leaves edit mode through the redirect.
        /// </summary>
        private void _btnEditPostSave_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            string strEdit = qs[mlQueryStringPrefix + "aep"];
            int intPostID = 0;
            // A missing or non-numeric "aep" gives post ID 0, and that ID is passed to GetPost.
            int.TryParse(strEdit, out intPostID);

            DataTable dtPost = GetPost(intPostID);
            if (dtPost.Rows.Count > 0)
            {
                string strPostBody = _tbEditPostBody.mlHtml;
                string strPostBodyText = _tbEditPostBody.mlHtmlToText();

                if (strPostBodyText == "")
                {
                    _valEditPostBody.IsValid = false;
                    _valEditPostBody.ErrorMessage = "Body cannot be empty";
                }

                // Returning here keeps "aep" in the query string, so the edit form stays open with
                // its error message.
                if (!Page.IsValid)
                {
                    return;
                }

                dbCommand.Parameters.Add(new DBCommand.Parameter("@ID", intPostID));
                dbCommand.Parameters.Add(new DBCommand.Parameter("@Body", strPostBody));
                dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Posts SET Body = @Body WHERE ID = @ID");
                dbCommand.End();
            }

            // Removing "aep" ends edit mode on the next page load.
            qs.Remove(mlQueryStringPrefix + "aep");
            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark);
        }

        /// <summary>
        /// Leaves edit mode without saving by dropping "aep" and redirecting.
        /// </summary>
        private void _btnEditPostCancel_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            qs.Remove(mlQueryStringPrefix + "aep");

            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark);
        }

        /// <summary>
        /// Passes the trimmed search text to the next request as the URL-encoded "st" query value.
        /// The true argument ends the response at the redirect.
        /// </summary>
        private void _ibtnSearch_Click(Object sender, ImageClickEventArgs e)
        {
            String strSearchText = _tbSearch.Text.Trim();
            String strEncodedSearchText = HttpContext.Current.Server.UrlEncode(strSearchText);

            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();
            qs.Add(mlQueryStringPrefix + "st", strEncodedSearchText);

            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark, true);
        }

        /// <summary>
        /// Logs out by clearing the session user. Before that, it rewrites the remember cookie: the
        /// nickname is kept if RememberUsername is set, and the stored password is blanked if
        /// RememberPassword is set, with a 7-day expiry in both cases.
        /// </summary>
        private void _ibtnLogout_Click(Object sender, ImageClickEventArgs e)
        {
            if (dUser.RememberUsername)
            {
                HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"]["Username"] = dUser.Nickname;
                HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"].Expires = DateTime.Now.AddDays(7);
            }

            if (dUser.RememberPassword)
            {
                HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"]["Password"] = "";
                HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"].Expires = DateTime.Now.AddDays(7);
            }

            // Setting the session entry to null is what logs the user out on the next request.
            HttpContext.Current.Session[mlQueryStringPrefix + "DUser"] = null;

            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "login-controls" : "";
            // Only the part of RawUrl before any "#" is kept, so the bookmark is not appended
            // twice.
            String url = HttpContext.Current.Request.RawUrl.Split('#')[0] + urlBookmark;
            HttpContext.Current.Response.Redirect(url);
        }

        /// <summary>
        /// Calls dUser.Login, which returns an empty string on success and an error message
        /// otherwise. On failure the message is shown and nothing is redirected. On success the
        /// remember cookies are written and the page reloads at the login-controls anchor.
        /// </summary>
        private void _ibtnLogin_Click(Object sender, ImageClickEventArgs e)
        {
            String strUsername = _tbUsername.Text.Trim();
            String strPassword = _tbPassword.Text.Trim();

            String strErrorMessage = dUser.Login(strUsername, strPassword);

            if (strErrorMessage != "")
            {
                _lblErrorMessageLogin.Text = strErrorMessage;
                _lblErrorMessageLogin.Visible = true;

                if (mlEnableSmartBookmarks.Value)
                {
                    ((System.Web.UI.Page)HttpContext.Current.Handler).ClientScript.RegisterStartupScript(
                            this.GetType(), mlQueryStringPrefix + "Syvivik_Discussions_ScrollToBookmark",
                            "setTimeout(function () { ml.Discussions.scrollToBookmark(\"" + ClientBaseID +
                            "\", \"" + ClientBaseID + "login-controls\"); }, 500);", true);
                }
            }
            else
            {
                if (dUser.RememberUsername)
                {
                    HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"]["Username"] = dUser.Nickname;
                    HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"].Expires = DateTime.Now.AddDays(7);
                }

                if (dUser.RememberPassword)
                {
                    // The password is passed through Utils.Protect before it is written to the
                    // cookie.
                    HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"]["Password"] = Utils.Protect(dUser.Password);
                    HttpContext.Current.Response.Cookies[mlQueryStringPrefix + "Discussions"].Expires = DateTime.Now.AddDays(7);
                }

                String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "login-controls" : "";
                String url = HttpContext.Current.Request.RawUrl.Split('#')[0] + urlBookmark;
                HttpContext.Current.Response.Redirect(url);
            }
        }
        
        /// <summary>
        /// Validates the profile form, copies the values onto dUser, saves it, then logs in again
        /// with the new credentials. If a nickpic was uploaded, the user's earlier nickpic files
        /// are deleted, the new file is saved under a new name, and that name is written to the
        /// user row.
        /// </summary>
        private void _btnProfileSave_Click(Object sender, EventArgs e)
        {
            String strUsername = _tbProfileUsername.Text.Trim();
            String strPassword = _tbProfilePassword.Text.Trim();
            String strPasswordControl = _tbProfilePasswordControl.Text.Trim();
            String strEmail = _tbProfileEmail.Text.Trim();
            Boolean blnNotifyOnReplyToOwnPosts = _chkProfileNotifyOnReplyToOwnPosts.Checked;
            Boolean blnNotifyOnReceivePersonalMessage = _chkProfileNotifyOnReceivePersonalMessage.Checked;
            Boolean blnRememberUsername = _chkProfileRememberUsername.Checked;
            Boolean blnRememberPassword = _chkProfileRememberPassword.Checked;
            String strSignature = _tbProfileSignature.mlHtml;

            #region Validate

            if (strUsername == "")
            {
                _valProfileUsername.IsValid = false;
                _valProfileUsername.ErrorMessage = "username cannot be empty";
            }
            else
            {
                // This check runs only when the username is not empty, so an empty username shows
                // only the "cannot be empty" message.
                if (dUser.UsernameAlreadyExists(strUsername))
                {
                    _valProfileUsername.IsValid = false;
                    _valProfileUsername.ErrorMessage = "Username / Nickname already exists, please select another Username";
                }
            }

            if (strPassword != strPasswordControl)
            {
                _valProfilePassword.IsValid = false;
                _valProfilePassword.ErrorMessage = "The 2 passwords are not identical";
            }
            else
            {
                // An empty password is rejected only for a user who is not logged in. A logged-in
                // user who leaves both boxes empty keeps the current password, as handled below.
                if (!dUser.IsLoggedIn && strPassword == "")
                {
                    _valProfilePassword.IsValid = false;
                    _valProfilePassword.ErrorMessage = "Password cannot be empty";
                }
            }

            if (_fuProfileNickpic.HasFile)
            {
                // The limit is 51200 bytes, which is 50 × 1024, or 50 KB.
                if (_fuProfileNickpic.PostedFile.ContentLength > 51200)
                {
                    _valProfileNickpic.IsValid = false;
                    _valProfileNickpic.ErrorMessage = "Nickpic can be maximum 50 KB";
                }
            }

            if (_fuProfileNickpic.HasFile)
            {
                String strFilename = _fuProfileNickpic.FileName;
                // The extension is the lower-cased text after the last dot. "me.PNG" gives "png",
                // and a name with no dot gives "", which is rejected.
                String strExtension = strFilename.LastIndexOf('.') == -1 ? "" : strFilename.Substring(strFilename.LastIndexOf('.') + 1).ToLower();
                if ((strExtension != "jpg") && (strExtension != "gif") && (strExtension != "png"))
                {
                    _valProfileNickpic.IsValid = false;
                    _valProfileNickpic.ErrorMessage = "ERROR Nickpic MUST be either JPG, GIF or PNG file";
                }
            }

            // When validation fails, the profile is not saved. With smart bookmarks on, the page
            // scrolls to the register anchor after 500 ms.
            if (!((System.Web.UI.Page)HttpContext.Current.Handler).IsValid)
            {
                if (mlEnableSmartBookmarks.Value)
                {
                    ((System.Web.UI.Page)HttpContext.Current.Handler).ClientScript.RegisterStartupScript(
                            this.GetType(), mlQueryStringPrefix + "Syvivik_Discussions_ScrollToBookmark",
                            "setTimeout(function () { ml.Discussions.scrollToBookmark(\"" + ClientBaseID +
                            "\", \"" + ClientBaseID + "register\"); }, 500);", true);
                }

                return;
            }

            #endregion

            dUser.Nickname = strUsername;
            // An empty password here means "no change", so dUser.Password keeps its current value.
            if (strPassword != "")
            {
                dUser.Password = strPassword;
            }

            dUser.Email = strEmail;
            dUser.NotifyOnReplyToOwnPosts = blnNotifyOnReplyToOwnPosts;
            dUser.NotifyOnReceivePersonalMessage = blnNotifyOnReceivePersonalMessage;
            dUser.RememberUsername = blnRememberUsername;
            dUser.RememberPassword = blnRememberPassword;
            dUser.Signature = strSignature;

            dUser.Save();

            // Logging in again after Save refreshes the session user with the new username and
            // password.
            dUser.Login(strUsername, strPassword);
            if (_fuProfileNickpic.HasFile)
            {
                string strNickpicFolderPath = Discussions.Folders.GetNickpicFolderPath(mlNickpicFolderUrl);

                // Earlier pictures are deleted by prefix: for user 42 this is every file whose
                // path starts with the folder path, a separator and "42_". Only one nickpic per
                // user is kept.
                string[] existingFiles = Directory.GetFiles(strNickpicFolderPath);
                foreach (string existingFile in existingFiles)
                {
                    if (existingFile.StartsWith(strNickpicFolderPath + Path.DirectorySeparatorChar + dUser.UserID + "_"))
                    {
                        File.Delete(existingFile);
                    }
                }

                String strFilename = _fuProfileNickpic.FileName;

                // The new name joins the user ID, "_nickpic_", a stamp from the current time and
                // the lower-cased extension, so each upload gets a new file name.
                String strNickpic = dUser.UserID + "_nickpic_" + DateTime.Now.ToString("yyyYMMddhhmmss") + "." + strFilename.Substring(strFilename.LastIndexOf('.') + 1).ToLower();

                String strFullpath = strNickpicFolderPath + Path.DirectorySeparatorChar + strNickpic;

                _fuProfileNickpic.SaveAs(strFullpath);

                dUser.Nickpic = strNickpic;

                dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_DUser SET Nickpic = '" + strNickpic + "' WHERE ID = " + dUser.UserID);
                dbCommand.End();
            }

            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            // Removing "uepp" closes the profile form on the redirected page.
            qs.Remove(mlQueryStringPrefix + "uepp");

            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "login-controls" : "";

            String url = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark;
            HttpContext.Current.Response.Redirect(url);
        }

        /// <summary>
        /// Closes the profile form without saving by dropping "uepp" and redirecting to the
        /// login-controls anchor.
        /// </summary>
        private void _btnProfileCancel_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();

            qs.Remove(mlQueryStringPrefix + "uepp");

            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "login-controls" : "";
            
            string url = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark;
            HttpContext.Current.Response.Redirect(url);
        }
        
        /// <summary>
        /// Closes the admin configuration form without saving by dropping "acp" and redirecting to
        /// the top anchor.
        /// </summary>
        private void _btnAdminConfigCancel_Click(Object sender, EventArgs e)
        {
            Discussions.QueryString qs = Discussions.QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix + "acp");
            String urlBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlBookmark);
        }
    }
}
