/*
 * Handles the postbacks of the discussion control's forms: site configuration, the smart menu home
 * page, page-comment discussions, discussions, categories, personal messages and poll votes, each
 * with a matching cancel or view button. Each save handler reads its inputs from server controls,
 * the raw posted form and the query string. On bad input it marks its validators invalid and
 * returns so the form is shown again; otherwise it writes through the shared dbCommand field and
 * redirects. Parameters pile up on dbCommand across calls, so handlers clear them between
 * statements that reuse a name and call End when finished. Each finished handler redirects to the
 * same path with its own query-string key removed (or pvr added), plus an optional anchor.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Data.OleDb;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        #region Control Panel Save/Cancel Buttons Events
        /// <summary>
        /// Saves the admin configuration form. All twenty inputs are written to the configure table
        /// in one UPDATE, and the browser is then redirected without the acp key.
        /// </summary>
        void _btnAdminConfigSave_Click(Object sender, EventArgs e)
        {
            // Response.Redirect with a single argument ends the request, so a non-admin is sent to
            // the bare path and never reaches the update below.
            if (dUser.IsAdmin == false)
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath);
            string rootCategoriesCanBeAddedBy = _ddlRootCategoriesCanBeAddedBy.SelectedValue;
            string categoriesCanBeAddedBy = _ddlCategoriesCanBeAddedBy.SelectedValue;
            string categoriesCanBeEditedBy = _ddlCategoriesCanBeEditedBy.SelectedValue;
            string categoriesCanBeDeletedBy = _ddlCategoriesCanBeDeletedBy.SelectedValue;
            string rootDiscussionsCanBeAddedBy = _ddlRootDiscussionsCanBeAddedBy.SelectedValue;
            string discussionsCanBeAddedBy = _ddlDiscussionsCanBeAddedBy.SelectedValue;
            string discussionsCanBeEditedBy = _ddlDiscussionsCanBeEditedBy.SelectedValue;
            string discussionsCanBeDeletedBy = _ddlDiscussionsCanBeDeletedBy.SelectedValue;
            string discussionsCanBeStickedBy = _ddlDiscussionsCanBeStickedBy.SelectedValue;
            string repliesCanBeAddedBy = _ddlRepliesCanBeAddedBy.SelectedValue;
            string repliesCanBeEditedBy = _ddlRepliesCanBeEditedBy.SelectedValue;
            string repliesCanBeDeletedBy = _ddlRepliesCanBeDeletedBy.SelectedValue;
            string repliesCanBeReportedBy = _ddlRepliesCanBeReportedBy.SelectedValue;
            string captchaIsOnFor = _ddlAdminConfigCaptcha.SelectedValue;
            bool guestCanPM = _chkAdminConfigGuestCanPM.Checked;
            bool guestCanVote = _chkAdminConfigGuestCanVote.Checked;
            string maxUploadFileSizeText = _tbAdminConfigMaxUploadFileSize.Text.Trim();
            string hotTopicReplyCountText = _tbAdminConfigHotTopicReplyCount.Text.Trim();
            string hotTopicDayCountText = _tbAdminConfigHotTopicDayCount.Text.Trim();
            bool facebookIsDefaultSelected = _chkAdminConfigFacebookIsDefaultSelected.Checked;

            // Fallbacks used when a box does not hold a whole number. For example, "abc" keeps 20,
            // and " 25 " (trimmed to "25") gives 25. TryParse also accepts negative numbers such
            // as "-5", and nothing here limits the range.
            int maxUploadFileSize = 20;
            int hotTopicReplyCount = 15;
            int hotTopicDayCount = 30;

            // One scratch variable is shared by the three TryParse calls. Each value is copied out
            // only when its own parse succeeds, so a failed parse never overwrites an earlier
            // result.
            int parsedValue;
            if (Int32.TryParse(maxUploadFileSizeText, out parsedValue))
                maxUploadFileSize = parsedValue;
            if (Int32.TryParse(hotTopicReplyCountText, out parsedValue))
                hotTopicReplyCount = parsedValue;
            if (Int32.TryParse(hotTopicDayCountText, out parsedValue))
                hotTopicDayCount = parsedValue;

            // Parameter names must match the @ placeholders in the SQL built below. They are added
            // to dbCommand before the statement text exists, and the statement then consumes them
            // all.
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RootCategoriesCanBeAddedBy", rootCategoriesCanBeAddedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoriesCanBeAddedBy", categoriesCanBeAddedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoriesCanBeEditedBy", categoriesCanBeEditedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoriesCanBeDeletedBy", categoriesCanBeDeletedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RootDiscussionsCanBeAddedBy", rootDiscussionsCanBeAddedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionsCanBeAddedBy", discussionsCanBeAddedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionsCanBeEditedBy", discussionsCanBeEditedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionsCanBeDeletedBy", discussionsCanBeDeletedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@DiscussionsCanBeStickedBy", discussionsCanBeStickedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RepliesCanBeAddedBy", repliesCanBeAddedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RepliesCanBeEditedBy", repliesCanBeEditedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RepliesCanBeDeletedBy", repliesCanBeDeletedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@RepliesCanBeReportedBy", repliesCanBeReportedBy));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CaptchaIsOnFor", captchaIsOnFor));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@GuestCanPM", guestCanPM));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@GuestCanVote", guestCanVote));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@MaxUploadFileSize", maxUploadFileSize));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@HotTopicReplyCount", hotTopicReplyCount));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@HotTopicDayCount", hotTopicDayCount));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@FacebookIsDefaultSelected", facebookIsDefaultSelected));

            // The statement has no WHERE clause, so every row of the configure table receives
            // these values.
            string sql = "UPDATE Syvivik_Discussions_Configure SET RootCategoriesCanBeAddedBy=@RootCategoriesCanBeAddedBy, CategoriesCanBeAddedBy=@CategoriesCanBeAddedBy, CategoriesCanBeEditedBy=@CategoriesCanBeEditedBy, CategoriesCanBeDeletedBy=@CategoriesCanBeDeletedBy";
            sql = sql + ", RootDiscussionsCanBeAddedBy=@RootDiscussionsCanBeAddedBy, DiscussionsCanBeAddedBy=@DiscussionsCanBeAddedBy, DiscussionsCanBeEditedBy=@DiscussionsCanBeEditedBy, DiscussionsCanBeDeletedBy=@DiscussionsCanBeDeletedBy, DiscussionsCanBeStickedBy=@DiscussionsCanBeStickedBy";
            sql = sql + ", RepliesCanBeAddedBy=@RepliesCanBeAddedBy, RepliesCanBeEditedBy=@RepliesCanBeEditedBy, RepliesCanBeDeletedBy=@RepliesCanBeDeletedBy, RepliesCanBeReportedBy=@RepliesCanBeReportedBy";
            sql = sql + ", CaptchaIsOnFor=@CaptchaIsOnFor, GuestCanPM=@GuestCanPM, GuestCanVote=@GuestCanVote, MaxUploadFileSize=@MaxUploadFileSize, HotTopicReplyCount=@HotTopicReplyCount, HotTopicDayCount=@HotTopicDayCount, FacebookIsDefaultSelected=@FacebookIsDefaultSelected";
            dbCommand.ExecuteNonQuery(sql);
            dbCommand.End();
            // Runs only after ExecuteNonQuery has returned; if the write throws, mlConfig is left
            // as it was.
            mlConfig.SetNull();

            // The current query string is kept apart from the acp key, so the user stays on the
            // same view after saving. The optional fragment scrolls back to this control's top
            // anchor.
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix +"acp");
            // When mlEnableSmartBookmarks is on, the fragment is "#" + ClientBaseID + "top". For
            // example, a ClientBaseID of "d1_" gives "#d1_top"; when it is off, no fragment is
            // added.
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Discards the smart menu home edit. Nothing is written; only the aesmh key is dropped
        /// before redirecting.
        /// </summary>
        void _btnAdminSmartMenuHomeCancel_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix+"aesmh");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }
        /// <summary>
        /// Stores the smart menu home page HTML for admins, then redirects without the aesmh key.
        /// </summary>
        void _btnAdminSmartMenuHomeSave_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            if (dUser.IsAdmin == false)
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath);
            // mlHtml is the editor's HTML, and it is stored as given. This form has no empty check
            // or validator step.
            string body = _tbAdminSmartMenuHomeBody.mlHtml;
            dbCommand.Parameters.Add(new DBCommand.Parameter("@SmartMenuHomePage", body));
            // As with the configuration save, the UPDATE has no WHERE clause and sets the column
            // on every row of the configure table.
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Configure SET SmartMenuHomePage = @SmartMenuHomePage");
            dbCommand.End();
            qs.Remove(mlQueryStringPrefix+"aesmh");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Leaves the page-comments edit form without saving by dropping the hpce key.
        /// </summary>
        void _btnHandlePageCommentsCancel_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix+"hpce");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }
        /// <summary>
        /// Saves the title, PageIdent and category of the discussion whose ID is in the hpce key.
        /// The discussion's posts are moved to the same category.
        /// </summary>
        void _btnHandlePageCommentsSave_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            string discussionIDQueryString = qs[mlQueryStringPrefix+"hpce"];
            int discussionID = 0;
            // A missing or non-numeric hpce value leaves discussionID at 0, and 0 then appears as
            // a literal in the SQL below.
            Int32.TryParse(discussionIDQueryString, out discussionID);
            // The category comes from a raw form field named "category", not from a server
            // control, so it is read from Request.Form. Anything that fails to parse becomes 0.
            string categoryid = Page.Request.Form["category"];
            int categoryID = 0;
            Int32.TryParse(categoryid, out categoryID);
            string title = _tbHandlePageCommentsTitle.Text.Trim();
            string pageIdent = _tbHandlePageCommentsPageIdent.Text.Trim();
            if (title == "")
            {
                _valHandlePageCommentsTitle.IsValid = false;
                _valHandlePageCommentsTitle.ErrorMessage = "Title cannot be empty";
            }
            dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", pageIdent));
            // Looks for another discussion that already uses this PageIdent; the current one is
            // excluded by ID. For example, if discussion 7 keeps its own ident, the query finds no
            // row and the check passes. An empty PageIdent is checked here too, so it clashes with
            // any other discussion whose ident is empty.
            object o = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = @PageIdent AND ID <> " + discussionID);
            // Cleared because @PageIdent is added again for the UPDATE. Without the clear, the
            // collection would hold the name twice.
            dbCommand.Parameters.Clear();
            if (o != null)
            {
                _valHandlePageCommentsPageIdent.IsValid = false;
                _valHandlePageCommentsPageIdent.ErrorMessage = "PageIdent already exist, please select a unique PageIdent";
            }
            // Page.IsValid reflects the validators flagged above. Returning here skips the writes,
            // and the form is rendered again with the messages.
            if (Page.IsValid == false)
            {
                dbCommand.End();
                return;
            }
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", pageIdent));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", categoryID));
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Discussions SET Title = @Title, PageIdent = @PageIdent, CategoryID = @CategoryID WHERE ID = " + discussionID);
            // No Clear is done between the two statements, so this one reuses the @CategoryID
            // parameter added for the first. This keeps every post of the discussion in the
            // discussion's new category.
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Posts SET CategoryID = @CategoryID WHERE DiscussionID = " + discussionID);
            dbCommand.End();
            qs.Remove(mlQueryStringPrefix+"hpce");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Saves a discussion's category, title, PageIdent and status from the aed form. Only
        /// admins may change PageIdent; for everyone else the stored value is written back
        /// unchanged.
        /// </summary>
        void _btnEditDiscussionSave_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            string discussionIDQueryString = qs[mlQueryStringPrefix +"aed"];
            int discussionID = 0;
            Int32.TryParse(discussionIDQueryString, out discussionID);
            string categoryid = Page.Request.Form["category"];
            int categoryID = 0;
            Int32.TryParse(categoryid, out categoryID);
            string title = _tbEditDiscussionTitle.Text.Trim();
            string pageIdent;
            if (dUser.IsAdmin)
            {
                pageIdent = _tbEditDiscussionPageIdent.Text.Trim();
            }
            else
            {
                // COALESCE turns a NULL PageIdent into an empty string, so the cast receives a
                // string rather than DBNull. End is called right away because this query stands
                // alone.
                pageIdent = (string)dbCommand.ExecuteScalar("SELECT COALESCE(PageIdent, '') FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);
                dbCommand.End();
            }
            string status = _ddlEditDiscussionStatus.SelectedValue;
            if(title == "")
            {
                _valEditDiscussionTitle.IsValid = false;
                _valEditDiscussionTitle.ErrorMessage = "Title cannot be empty";
            }
            // Uniqueness is checked only for admins and only for a non-empty ident. Several
            // discussions may therefore share an empty PageIdent, and a non-admin's reloaded value
            // is not checked again.
            if (dUser.IsAdmin && string.IsNullOrEmpty(pageIdent) == false)
            {
                dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", pageIdent));
                object o = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = @PageIdent AND ID <> " + discussionID);
                dbCommand.Parameters.Clear();
                if (o != null)
                {
                    _valEditDiscussionPageIdent.IsValid = false;
                    _valEditDiscussionPageIdent.ErrorMessage = "PageIdent MUST be unique, please choose another PageIdent";
                }
            }
            
            if(Page.IsValid == false)
            {
                dbCommand.End();
                return;
            }
            dbCommand.Parameters.Add(new DBCommand.Parameter("@CategoryID", categoryID));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", pageIdent));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Status", status));
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Discussions SET CategoryID = @CategoryID, Title = @Title, PageIdent = @PageIdent, Status = @Status WHERE ID = " + discussionID);
            // Cleared before the second statement, which takes categoryID as a literal instead of
            // a parameter.
            dbCommand.Parameters.Clear();
            // Moves all posts of the discussion into the chosen category so they match the
            // discussion row.
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Posts SET CategoryID = " + categoryID + " WHERE DiscussionID = " + discussionID);
            dbCommand.End();
            
            qs.Remove(mlQueryStringPrefix +"aed");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Leaves the discussion edit form without saving by dropping the aed key.
        /// </summary>
        void _btnEditDiscussionCancel_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix +"aed");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Saves a category's title, description and parent. The category ID comes from the aec key
        /// and the new parent from the "category" form field.
        /// </summary>
        void _btnEditCategorySave_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            string categoryIDQueryString = qs[mlQueryStringPrefix +"aec"];
            int categoryID = 0;
            Int32.TryParse(categoryIDQueryString, out categoryID);
            string parentCategoryid = Page.Request.Form["category"];
            int parentCategoryID = 0;
            Int32.TryParse(parentCategoryid, out parentCategoryID);
            string title = _tbEditCategoryTitle.Text.Trim();
            string description = _tbEditCategoryDescription.Text.Trim();
            if(title == "")
            {
                _valEditCategoryTitle.IsValid = false;
                _valEditCategoryTitle.ErrorMessage = "Title cannot be empty";
            }
            // A category cannot be its own parent. For example, category 5 with parent 5 is
            // rejected here, and the hierarchy lookup is skipped.
            if(categoryID == parentCategoryID)
            {
                _valEditCategoryInvalidParentCategory.IsValid = false;
                _valEditCategoryInvalidParentCategory.ErrorMessage = "You cannot move a category to be a child of itself";
            }
            else
            {
                // Rejects the move when the chosen parent's ID appears among the rows
                // GetCategoryHierarchy returns for this category. The loop stops at the first
                // match.
                DataTable dtCategory = GetCategoryHierarchy(categoryID);
                foreach(DataRow aRow in dtCategory.Rows)
                {
                    // The cast to int assumes the ID column holds an int. A different numeric type
                    // in the DataTable would throw an InvalidCastException here.
                    if((int)aRow["ID"] == parentCategoryID)
                    {
                        _valEditCategoryInvalidParentCategory.IsValid = false;
                        _valEditCategoryInvalidParentCategory.ErrorMessage = "You cannot move a category to a child of itself";
                        break;
                    }
                }
            }
            if (Page.IsValid == false)
                return;
            // Unlike the discussion handlers, the ID is passed as a parameter here instead of
            // being appended to the SQL text.
            dbCommand.Parameters.Add(new DBCommand.Parameter("@ID", categoryID));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@PID", parentCategoryID));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Description", description));
            dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Categories SET PID = @PID, Title = @Title, Description = @Description WHERE ID = @ID");
            dbCommand.End();

            qs.Remove(mlQueryStringPrefix+"aec");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Leaves the category edit form without saving by dropping the aec key.
        /// </summary>
        void _btnEditCategoryCancel_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix +"aec");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        /// <summary>
        /// Sends a personal message to the user whose ID is in the pmw key. The target is then
        /// emailed if they chose to be notified and have an address.
        /// </summary>
        void _btnPMSave_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            string userIDquery = qs[mlQueryStringPrefix + "pmw"];
            int userID = 0;
            Int32.TryParse(userIDquery, out userID);
            string title = _tbPMTitle.Text.Trim();
            string body = _tbPMBody.mlHtml;
            // Emptiness is tested on the plain-text form of the body rather than on the HTML, so
            // the body must contain text, not only markup, to pass.
            string plainTextMessage = _tbPMBody.mlHtmlToText();
            if (title == "")
            {
                _valPMWriteTitle.IsValid = false;
                _valPMWriteTitle.ErrorMessage = "Title cannot be empty";
            }
            if (plainTextMessage == "")
            {
                _valPMWriteBody.IsValid = false;
                _valPMWriteBody.ErrorMessage = "Message cannot be empty";
            }
            if (Page.IsValid == false)
                return;
            // The timestamp is produced by the database, and the function name is chosen by
            // database type: MySQL uses NOW(), everything else GETDATE().
            string now = (mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()";
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Title", title));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@Body", body));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@TargetUserID", userID));
            dbCommand.Parameters.Add(new DBCommand.Parameter("@SourceUserID", dUser.UserID));
            string sql = "INSERT INTO Syvivik_Discussions_PersonalMessages (Title, Body, TargetUserID, SourceUserID, Timestamp, Viewed)";
            // New messages are stored with Viewed set to 0.
            sql = sql + " VALUES (@Title, @Body, @TargetUserID, @SourceUserID, " + now + ", 0)";
            dbCommand.ExecuteNonQuery(sql);
            dbCommand.End();
            {
                // The notification runs only after the message row has been written and dbCommand
                // ended, so the message is saved even if sending the email fails.
                DUser targetUser = DUser.GetUserByID(this, userID);
                if (targetUser.NotifyOnReceivePersonalMessage && (string.IsNullOrEmpty(targetUser.Email) == false))
                {
                    string forumUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.Url.AbsolutePath;
                    string logoImage = "<img src=\"" + mlImageUrls.Miscellaneous.DiscussionsLogo + "\" align=\"absmiddle\" height=\"24\">";

                    // Falls back to a fixed word when the sender has no nickname. The same value
                    // is used in the subject and the body.
                    string fromWho = (string.IsNullOrEmpty(dUser.Nickname)) ? "uknown" : dUser.Nickname;

                    string subject = mlForumName + " - there is a new personal message to you from " + fromWho;
                    string message = "<table>";
                    // The nickname, title and sender are HTML-encoded because they are
                    // user-supplied and placed inside an HTML email.
                    message = message + "<tr><td>Dear " + HttpUtility.HtmlEncode(targetUser.Nickname) + "</td></tr>";
                    message += "<tr><td>&nbsp;</td></tr>";
                    message = message + "<tr><td>There is a new personal message to you titled : \"<b>" + HttpUtility.HtmlEncode(title) + "</b>\" from <b>" + HttpUtility.HtmlEncode(fromWho) + "</b> on " + logoImage + " <a href=\"" + forumUrl + "\">" + mlForumName + " Forum</a>.</td></tr>";
                    message += "<tr><td>&nbsp;</td></tr>";
                    message += "<tr><td>&nbsp;</td></tr>";
                    message += "<tr><td>";
                    message += "<span style=\"color:#666;font-size:10px;\">";
                    message = message + "You are currently subscribing to be notified upon receiving a personal message in the " + mlForumName + " Forum.";
                    message = message + "<br>If you wish to stop being notified upon receiving a personal message, just follow the above link, login to the " + mlForumName + " forum and go to your profile and untick being notified upon receiving personal messages.";
                    message += "</span>";
                    message += "</td></tr>";
                    message += "</table>";
                    // The message is built as an HTML table with a small footer that explains how
                    // to unsubscribe through the profile.
                    mlEmail.SendEmail(targetUser.Email, subject, message, true, true); 
                }
            }
            qs.Remove(mlQueryStringPrefix+"pmw");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }

        void _btnPMCancel_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Remove(mlQueryStringPrefix+"pmw");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }
        #endregion
        /// <summary>
        /// Adds pvr=1 to the current query string and redirects. No vote is recorded.
        /// </summary>
        void _btnPollView_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            qs.Add(mlQueryStringPrefix + "pvr", "1");
            string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
            HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
        }
        /// <summary>
        /// Records poll votes for the discussion named by the did key. It collects the chosen
        /// answers from the posted form, validates them, inserts one row per chosen answer, and
        /// then redirects with pvr=1.
        /// </summary>
        void _btnPollVote_Click(Object sender, EventArgs e)
        {
            QueryString qs = QueryString.FromCurrent();
            string idQuery = qs[mlQueryStringPrefix + "did"];
            int DiscussionID;
            Int32.TryParse(idQuery, out DiscussionID);
            // The poll is attached to the discussion's starting post. ExecuteScalar must return an
            // int; if no starting post is found, the cast throws.
            int PostID = (int)dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = " + DiscussionID + " AND IsDiscussionStart = 1");
            List<PollQuestion> PQs = new List<PollQuestion>();
            // Every form key containing "pollAnswers" is read. Its value is expected in the form
            // "rbtAnswer" + questionID + "_" + answerID.
            foreach(string key in HttpContext.Current.Request.Form.Keys){
                if(key.IndexOf("pollAnswers") != -1){
                    string formElementContents = HttpContext.Current.Request.Form[key];
                    // For example, "rbtAnswer12_34" gives questionID "12" (the text between the
                    // prefix and the first underscore) and answerID "34" (everything after it).
                    string questionID = formElementContents.Substring("rbtAnswer".Length, formElementContents.IndexOf("_") - "rbtAnswer".Length);
                    string answerID = formElementContents.Substring(formElementContents.IndexOf("_") + 1);
                    PollQuestion pollQuestion = null;
                    // Answers are grouped by question ID. Several keys for the same question add
                    // several answers to one PollQuestion instead of creating duplicates.
                    foreach(PollQuestion pq in PQs){
                        if(pq.questionID == questionID){
                            pollQuestion = pq;
                        }
                    }
                    if(pollQuestion == null){
                        pollQuestion = new PollQuestion(questionID, "");
                        PQs.Add(pollQuestion);
                    }
                    PollQuestion.Answer newAnswer = new PollQuestion.Answer(answerID, "");
                    newAnswer.isChosen = true;
                    pollQuestion.answers.Add(newAnswer);
                }
            }
            // Guests may vote only when GuestCanVote is set. Otherwise the answer checks below are
            // skipped, and only the login message is shown.
            if(dUser.IsLoggedIn == false && mlConfig.GuestCanVote.Value == false){
                _valPollAnswers.IsValid = false;
                _valPollAnswers.ErrorMessage = "You need to log in to vote";
            }else{
                if(PQs.Count < 1)
                {
                    _valPollAnswers.IsValid = false;
                    _valPollAnswers.ErrorMessage = "Please answer each question";
                }else{
                    // The earlier-vote check uses only the first collected question's ID, on the
                    // basis that one vote covers every question of the poll.
                    if(PollUserHaveAlreadyVoted(dUser, int.Parse(PQs[0].questionID)))
                    {
                        _valPollAnswers.IsValid = false;
                        _valPollAnswers.ErrorMessage = "You have already voted on this poll, you can only vote once.";
                    }
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for
                    // COUNT.
                    int numberOfQuestions = System.Convert.ToInt32(dbCommand.ExecuteScalar("SELECT COUNT(ID) FROM Syvivik_Discussions_Poll_Questions WHERE PostID = " + PostID));
                    // Fewer answered questions than stored questions means the poll is incomplete.
                    // For example, 3 questions with 2 answered fails.
                    if(numberOfQuestions > PQs.Count){
                        _valPollAnswers.IsValid = false;
                        _valPollAnswers.ErrorMessage = "Please answer each question";
                    }
                }
            }
            if(Page.IsValid == false){
                dbCommand.End();
                return;
            }
            foreach(PollQuestion thePQ in PQs){
                int thisQId = int.Parse(thePQ.questionID);
                foreach(PollQuestion.Answer thisAnswer in thePQ.answers){
                    if(thisAnswer.isChosen){
                        int thisAId = int.Parse(thisAnswer.answerID);
                        // The timestamp function is chosen per database type, as in the personal
                        // message insert.
                        string now = (mlDatabaseEnum == DatabaseEnum.MySQL) ? "NOW()" : "GETDATE()";
                        string sql = "INSERT INTO Syvivik_Discussions_Poll_QuestionAnswer (PostID, SessionID, QuestionID, AnswerID, UserID, Timestamp)";
                               sql = sql + " VALUES (" + PostID + ", @SessionID, " + thisQId + ", " + thisAId + ", " + dUser.UserID + ", " + now + ")";
                        // The session ID is passed as a parameter and cleared after each row,
                        // because the next iteration adds @SessionID again.
                        dbCommand.Parameters.Add(new DBCommand.Parameter("@SessionID", HttpContext.Current.Session.SessionID));
                        dbCommand.ExecuteNonQuery(sql);
                        dbCommand.Parameters.Clear();
                    }
                }
            }
            dbCommand.End();
            // After voting, the redirect carries the same pvr flag that the view button adds.
            qs.Add(mlQueryStringPrefix+"pvr", "1");
            {
                string topLink = (mlEnableSmartBookmarks.Value) ? "#" + ClientBaseID + "top" : "";
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + topLink);
            }
        }
    }
}
