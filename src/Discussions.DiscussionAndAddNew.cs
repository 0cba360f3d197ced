/*
 * Renders the HTML for one view of the Discussions control: the post list of a discussion, or an
 * input form for a new discussion, poll or category. Each Write method writes straight to the
 * HtmlTextWriter, mixing literal table markup with server controls drawn through RenderControl, so
 * the page order is exactly the call order. The post list finds a discussion ID from the request
 * parameters in forum mode, or from the page identifier in comments mode. It then loads that
 * discussion's posts and, for each row, builds edit, delete, vote, report and reply links whose
 * presence follows the Access checks and the mlConfig post flags. The form methods check Access
 * first and write a red message instead of the form when access is denied. The inputs, validators
 * and buttons they draw are class fields that are rendered here but not created here.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;

namespace Syvivik
{
    #region Discussions Control
    public partial class Discussions : WebControl
    {
        #region Write Methods
        /// <summary>
        /// Writes every post of one discussion as nested tables. It resolves the discussion ID, may
        /// write the Smart Menu home page, loads and optionally reorders the posts, then writes one
        /// outer table row per post, and finally updates the discussion view count. selfAnchor is
        /// appended to every generated URL: with smart bookmarks on and a ClientBaseID of "d1" it
        /// is "#d1top", otherwise it is empty and the links carry no fragment.
        /// </summary>
        private void WriteDiscussion(HtmlTextWriter writer)
        {
            // Write Edit Smart Menu Home Page link if Smart Menu is selected
            string selfAnchor = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
            // Zero means no discussion. It stays zero in any mode other than Forum or Comments,
            // and in Comments mode when no row matches the page identifier.
            int discussionID = 0;
            if (mlMode == ModeEnum.Forum)
                discussionID = Params.DiscussionID;
            else if (mlMode == ModeEnum.Comments)
            {
                // Doubling each single quote keeps the page identifier a valid quoted SQL literal,
                // so it cannot end the string early; for example, it's becomes it''s. A null
                // mlPageIdent is treated as an empty string.
                string pageIdent = (mlPageIdent ?? "").Replace("'", "''");
                // The query is expected to return at most one ID. A null scalar means the page has
                // no discussion yet, which leaves discussionID at 0 so the method returns below.
                object scalar = dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Discussions WHERE PageIdent = '" + pageIdent + "'");
                dbCommand.End();
                if (scalar != null)
                    discussionID = (int) scalar;
            }
            // This is the only case in which a zero ID does not return: in forum mode with the
            // Smart layout, the configured home page HTML is written instead. Control then
            // continues below with discussionID still 0.
            if ((mlMode == ModeEnum.Forum) && (mlForumLayout == ForumLayoutEnum.Smart) && (discussionID == 0))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                // Only admins get the floating edit button. It links back to the current page with
                // the prefixed "aesmh" key set to "1".
                if (dUser.IsAdmin)
                {
                    QueryString adminQs = QueryString.FromCurrent();
                    adminQs.Add(mlQueryStringPrefix + "aesmh", "1");
                    Image imgEditButton = new Image();
                    imgEditButton.ImageUrl = mlImageUrls.Miscellaneous.HomepageEditButton;
                    // The mouseover and mouseout handlers swap the image source between the normal
                    // and hover button images.
                    imgEditButton.Attributes.Add("onmouseover", "this.src='" + mlImageUrls.Miscellaneous.HomepageEditButton_hover + "'");
                    imgEditButton.Attributes.Add("onmouseout", "this.src='" + mlImageUrls.Miscellaneous.HomepageEditButton + "'");
                    HyperLink hplEditButton = new HyperLink();
                    hplEditButton.Controls.Add(imgEditButton);
                    hplEditButton.ToolTip = "Edit Smart Menu Home page";
                    hplEditButton.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + adminQs.ToString() + selfAnchor;
                    // Absolute positioning 10px from the right pulls the button out of the table
                    // flow, so it floats over the home page content instead of taking up a row of
                    // its own.
                    hplEditButton.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                    hplEditButton.Style.Add("right", "10px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    hplEditButton.RenderControl(writer);
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }
                Literal litSmartMenuHomePage = new Literal();
                // COALESCE turns a null SmartMenuHomePage into an empty string, so the cast to
                // string does not receive DBNull. The stored HTML is written as is through the
                // Literal.
                litSmartMenuHomePage.Text = (string) dbCommand.ExecuteScalar("SELECT COALESCE(SmartMenuHomePage, '') FROM Syvivik_Discussions_Configure");
                dbCommand.End();
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                litSmartMenuHomePage.RenderControl(writer);
                writer.RenderEndTag();
                writer.RenderEndTag();
                // This closes the Table opened at the start of the Smart Menu block.
                writer.RenderEndTag();
            }
            else if (discussionID == 0)
                return;

            DataTable dt = GetPosts(discussionID);
            // In the Hierarchy layout, the table is passed by ref with the ID, PID and Timestamp
            // column names, so dt may be replaced by a reordered table. Only this layout reads the
            // Level column below.
            if (mlDiscussionLayout == DiscussionLayoutEnum.Hierarchy)
                Utils.OrderDataTableRecursive(ref dt, "ID", "PID", "Timestamp");

            // The three permissions are worked out once for the current user, not per post. As a
            // result, edit and delete links appear on every post or on none.
            bool replyCanDelete = Access.ReplyCanDelete(dUser, mlConfig);
            bool replyCanEdit = Access.ReplyCanEdit(dUser, mlConfig);
            bool replyCanAdd = Access.ReplyCanAdd(dUser, mlConfig);

            // Get discussion status
            string discussionStatus = (string) dbCommand.ExecuteScalar("SELECT COALESCE(Status, '') FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID) ;

            // The outer table wraps all posts. Each post adds one row holding its own
            // tblPostContainer table, so that id repeats once per post.
            writer.Write(@"<table id=""tblDiscussion"" width=""100%"" border=""0"" cellpadding=""0"" cellspacing=""0"">");
            foreach (DataRow row in dt.Rows)
            {
                int id = (int) row["ID"];
                // A DBNull flag counts as false. Null UserID and vote counts become 0, and a null
                // timestamp becomes DateTime.MinValue, which is shown later as "unknown".
                bool isPoll = (!row.IsNull("IsPoll")) && (((bool) row["IsPoll"]) == true);
                bool isDiscussionStart = (!row.IsNull("IsDiscussionStart")) && (((bool) row["IsDiscussionStart"]) == true);
                int userID = row.IsNull("UserID") ? 0 : (int) row["UserID"];
                string nickname = row.IsNull("Nickname") ? "" : (string) row["Nickname"];
                int votesUp = row.IsNull("VotesUp") ? 0 : (int) row["VotesUp"];
                int votesDown = row.IsNull("VotesDown") ? 0 : (int) row["VotesDown"];
                DateTime timestamp = row.IsNull("Timestamp") ? DateTime.MinValue : (DateTime) row["Timestamp"];
                string body = row.IsNull("Body") ? "" : (string) row["Body"];
                string signature = row.IsNull("Signature") ? "" : (string) row["Signature"];
                // Level is read only in the Hierarchy layout. In every other layout it is 0, which
                // makes the indent below 0px.
                int level = (mlDiscussionLayout == DiscussionLayoutEnum.Hierarchy) ? (row.IsNull("Level") ? 0 : (int) row["Level"]) : 0; 

                // Edit & Delete
                PlaceHolder plhControls = new PlaceHolder();
                HyperLink hplEdit = new HyperLink();
                hplEdit.CssClass = mlCssClasses.Post.EditLink;
                hplEdit.Text = "edit";
                // The edit link keeps the current query string and adds the prefixed "aep" key set
                // to this post's ID. For post 42 the key's value is "42".
                QueryString qsEditBegin = QueryString.FromCurrent();
                qsEditBegin.Add(mlQueryStringPrefix + "aep", id.ToString());
                hplEdit.NavigateUrl = ((Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + qsEditBegin.ToString() + selfAnchor;
                HyperLink hplDelete = new HyperLink();
                hplDelete.CssClass = mlCssClasses.Post.DeleteLink;
                hplDelete.Text = "delete";
                hplDelete.NavigateUrl = "http://";
                hplDelete.Attributes.Add("onclick", "ml.Discussions.deletePost('" + ClientBaseID + "', " + id + "); return false;");
                // The placeholder gets only the links the user may use. If neither edit nor delete
                // is allowed, it is hidden, and a hidden placeholder renders nothing.
                if (replyCanDelete || replyCanEdit)
                {
                    if (replyCanEdit)
                        plhControls.Controls.Add(hplEdit);
                    if (replyCanDelete)
                    {
                        // The non-breaking space goes only before the delete link. When editing is
                        // not allowed, the delete link therefore starts with a space.
                        plhControls.Controls.Add(new LiteralControl("&nbsp;"));
                        plhControls.Controls.Add(hplDelete);
                    }
                }
                else
                {
                    plhControls.Visible = false;
                }

                // Create / Init Voting Controls
                Image imgVoteUpDown = new Image();
                Label lblVotingResult = new Label();
                // This positive class is a default only: both branches of the vote check below
                // overwrite it.
                lblVotingResult.CssClass = mlCssClasses.Post.VoteResultPositive;
                HyperLink hplVotingVoteUp = new HyperLink();
                hplVotingVoteUp.CssClass = mlCssClasses.Post.VoteUpLink;
                HyperLink hplVotingVoteDown = new HyperLink();
                hplVotingVoteDown.CssClass = mlCssClasses.Post.VoteDownLink;
                HyperLink hplReportLink = new HyperLink();
                hplReportLink.CssClass = mlCssClasses.Post.ReportLink;
                HyperLink hplReplyLink = new HyperLink();
                hplReplyLink.CssClass = mlCssClasses.Post.ReplyLink;
                Label lblTimestamp = new Label();
                lblTimestamp.CssClass = mlCssClasses.Post.Timestamp;

                // Pupulate Voting Controls
                int votesDiff = votesUp - votesDown;
                // The score is the up votes minus the down votes. With 5 up and 2 down the label
                // reads "+3" beside the up image with the positive class. With 1 up and 4 down it
                // reads "-3" beside the down image with the negative class. A tie reads "0" and
                // counts as positive.
                if (votesDiff >= 0)
                {
                    imgVoteUpDown.ImageUrl = mlImageUrls.Discussion.VoteUp;
                    lblVotingResult.Text = votesDiff == 0 ? "0" : "+" + votesDiff;
                    lblVotingResult.CssClass = mlCssClasses.Post.VoteResultPositive;
                }
                else
                {
                    imgVoteUpDown.ImageUrl = mlImageUrls.Discussion.VoteDown;
                    lblVotingResult.Text = "" + votesDiff;
                    lblVotingResult.CssClass = mlCssClasses.Post.VoteResultNegative;
                }
                // Both vote links call the same client function with this post's ID. The third
                // argument is 1 for an up vote and 0 for a down vote, and returning false cancels
                // the placeholder href.
                hplVotingVoteUp.Attributes.Add("onclick", "ml.Discussions.vote('" + ClientBaseID + "', " + id + ",1); return false;");
                hplVotingVoteDown.Attributes.Add("onclick", "ml.Discussions.vote('" + ClientBaseID + "', " + id + ",0); return false;");
                hplVotingVoteUp.NavigateUrl = "http://";
                hplVotingVoteDown.NavigateUrl = "http://";
                hplVotingVoteUp.Text = "[+]";
                hplVotingVoteDown.Text = "[-]";
                hplVotingVoteUp.ToolTip = "Vote Up";
                hplVotingVoteDown.ToolTip = "Vote Down";

                // Report Post Controls
                hplReportLink.NavigateUrl = "http://";
                // Reporting runs client-side, like delete and vote, with a placeholder URL and a
                // cancelled click.
                hplReportLink.Attributes.Add("onclick","ml.Discussions.reportPost('" + ClientBaseID + "', " + id + "); return false;");
                hplReportLink.Text = "report";

                // Reply Post Controls
                QueryString qsReplyLink = QueryString.FromCurrent();
                if (mlMode == ModeEnum.Forum)
                {
                    // The Closed status is checked before the reply permission, so even users
                    // allowed to reply get a disabled link in a closed discussion. The match is
                    // exact, and a null status arrives here as an empty string, which counts as
                    // open.
                    if (discussionStatus == "Closed")
                    {
                        hplReplyLink.NavigateUrl = "";
                        hplReplyLink.Attributes.Add("disabled", "disabled");
                        hplReplyLink.Text = "reply disabled";
                        hplReplyLink.ToolTip = "Discussion is closed";
                    }
                    else if (replyCanAdd)
                    {
                        qsReplyLink.Clean(mlQueryStringPrefix);
                        qsReplyLink.Add(mlQueryStringPrefix + "did", Params.DiscussionID.ToString());
                        qsReplyLink.Add(mlQueryStringPrefix + "anr", "1");
                        // The reply URL takes the discussion from Params.DiscussionID, which in
                        // forum mode is the same value discussionID took above. The prefixed
                        // "ppid" key carries the post being replied to.
                        qsReplyLink.Add(mlQueryStringPrefix + "ppid", id.ToString());
                        hplReplyLink.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsReplyLink.ToString() + selfAnchor;
                        hplReplyLink.Text = "reply";
                        hplReplyLink.ToolTip = "Write a reply to this post";
                    }
                    else
                    {
                        // Users without reply rights still see a "reply" link, but clicking it
                        // only shows an alert and cancels navigation.
                        hplReplyLink.NavigateUrl = "http://";
                        hplReplyLink.Attributes.Add("onclick", "alert('You need to login to reply');return false;");
                        hplReplyLink.Text = "reply";
                        hplReplyLink.ToolTip = "You need to login to reply";
                    }
                }
                else if (mlMode == ModeEnum.Comments)
                {
                    // In comments mode, replying stays on the page through the client-side
                    // replyToComment call, and no query string is built. In modes other than Forum
                    // and Comments, the reply link is left with no URL or text.
                    hplReplyLink.NavigateUrl = "http://";
                    if (replyCanAdd)
                    {
                        hplReplyLink.Attributes.Add("onclick", "ml.Discussions.replyToComment('" + ClientBaseID + "'," + id + "); return false;");
                        hplReplyLink.Text = "reply";
                        hplReplyLink.ToolTip = "Write a reply to this post";
                    }
                    else
                    {
                        hplReplyLink.Attributes.Add("onclick", "alert('You need to login to reply');return false;");
                        hplReplyLink.Text = "reply";
                        hplReplyLink.ToolTip = "You need to login to reply";
                    }
                }

                // Poulate Time Stamp
                lblTimestamp.Text = timestamp == DateTime.MinValue ? "unknown" : timestamp.ToString(mlDateTimeFormat);

                // These flags only hide controls that are already built. The surrounding table
                // cells are still written below, so the row layout stays the same whether a
                // control is shown or not.
                if ((bool) mlConfig.Posts.IncludeVoting == false)
                {
                    hplVotingVoteUp.Visible = false;
                    hplVotingVoteDown.Visible = false;
                    imgVoteUpDown.Visible = false;
                    lblVotingResult.Visible = false;
                }
                if (mlConfig.Posts.IncludeReporting == false)
                {
                    hplReportLink.Visible = false;
                }
                if (mlConfig.Posts.IncludeReplying == false)
                {
                    hplReplyLink.Visible = false;
                }
                if (mlConfig.Posts.IncludeTimestamp == false)
                {
                    lblTimestamp.Visible = false;
                }

                // Each nesting level shifts the post right by mlHierarchyIndent pixels. Level 2
                // with an indent of 20 gives padding-left:40px.
                int hierarchyIndent = (mlDiscussionLayout == DiscussionLayoutEnum.Hierarchy) ? level * mlHierarchyIndent : 0; 

                writer.Write(@"<tr>");
                // Each post cell gets the id ClientBaseID + "-post-" + post ID, for example
                // "d1-post-42", so client script can find a single post.
                writer.Write(
@"	<td id=""" + ClientBaseID + @"-post-" + id + @""" runat=""server"" align=""left"" style=""padding-top:5px;padding-left:" + hierarchyIndent + @"px;"">");
                writer.Write(
                    @"		<table id=""tblPostContainer"" width=""100%"" border=""0"" cellpadding=""0"" cellspacing=""0"" style=""border-top:dotted 1px #666;"">");

                writer.Write(@"			<tr>");
                writer.Write(@"				<td rowspan=""2"" id=""tdUserInfo"" width=""150"" valign=""top"" align=""center"">");
                // The left user column is built from the row's UserID and Nickname. The ID is 0
                // when the row has no user.
                DUser.GetUserInfoAsHtml(this, userID, true, nickname).RenderControl(writer);
                writer.Write(
                    @"				</td>");
                writer.Write(
                    @"				<td id=""tdPost"" valign=""top"">");
                writer.Write(
                    @"					<table width=""100%"" cellpadding=""0"" cellspacing=""0"">");
                writer.Write(
                    @"						<tr>");
                writer.Write(
                    @"							<td valign=""middle"">");
                plhControls.RenderControl(writer);
                writer.Write(
                    @"</td>");
                writer.Write(
                    @"							<td align=""right"">");
                writer.Write(
                    @"								<table cellpadding=""0"" cellspacing=""0"">");
                writer.Write(
                    @"									<tr>");
                writer.Write(
                    @"										<td valign=""bottom"">");  imgVoteUpDown.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"										<td valign=""bottom"">");  lblVotingResult.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"										<td valign=""middle"">&nbsp;");  hplVotingVoteUp.RenderControl(writer); writer.Write(@"</td>");   
                writer.Write(
                    @"										<td valign=""middle"">&nbsp;");  hplVotingVoteDown.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"										<td valign=""middle"">&nbsp;&nbsp;");  hplReportLink.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"										<td valign=""middle"">&nbsp;");  hplReplyLink.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"										<td valign=""middle"">&nbsp;");  lblTimestamp.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(
                    @"									</tr>");
                writer.Write(
                    @"								</table>");
                writer.Write(
                    @"							</td>");
                writer.Write(
                    @"						</tr>");
                writer.Write(
                    @"						<tr>");
                writer.Write(
                    @"							<td colspan=""2"" style=""padding-top:8px;"">");
                // The Threads layout quotes the post's ancestors above its body. GetParentPosts is
                // given the whole post table together with this post's ID.
                if (mlDiscussionLayout == DiscussionLayoutEnum.Threads)
                {
                    // Parent post
                    DataTable parentPosts = GetParentPosts(dt, id);
                    if (parentPosts.Rows.Count > 0)
                    {
                        string parentPostsMarkup = "";
                        // First, one opening div is written per parent row. The loop below then
                        // closes them one at a time while walking the rows from last to first.
                        // With two rows, the output is div, div, row 1 content, close, row 0
                        // content, close, so the last row sits innermost.
                        foreach (DataRow pr in parentPosts.Rows)
                            parentPostsMarkup += @"<div class=""" + mlCssClasses.Post.ThreadsParentPostContainer + @""">";
                        for (int i = parentPosts.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow parentPost = parentPosts.Rows[i];
                            string realNickname = parentPost.IsNull("RealNickname") ? "" : (string) parentPost["RealNickname"];
                            string nicknameP = parentPost.IsNull("Nickname") ? "" : ((string) parentPost["Nickname"]).Trim();
                            // The name shown falls back from RealNickname, to the trimmed
                            // Nickname, to "Anonymous". Only empty values trigger the fallback,
                            // and the chosen name is HTML-encoded.
                            string username = realNickname != "" ? realNickname : nicknameP != "" ? nicknameP : "Anonymous";
                            string bodyParentPost = parentPost.IsNull("Body") ? "" : (string) parentPost["Body"];
                            parentPostsMarkup = parentPostsMarkup +
                                    @"<span class=""" + mlCssClasses.Post.ThreadsParentPostUsername + @""">" + HttpUtility.HtmlEncode(username) + @"</span>" +
                                    @"<div class=""" + mlCssClasses.Post.ThreadsParentPostBodyText + @""">" + bodyParentPost + @"</div>" +
                                    @"</div>";
                        }
                        writer.Write(parentPostsMarkup);
                    }
                }
                // The post body is written after any quoted parents and before any poll controls.
                writer.Write(body);


                // Poll controls appear only on the post that both is a poll and starts the
                // discussion; other poll rows show just their body. If the current query string
                // has the prefixed "pvr" key set to "1", the results are shown, otherwise the
                // voting form.
                if (isPoll)
                {
                    if (isDiscussionStart)
                    {
                        QueryString qs = QueryString.FromCurrent();
                        string pollResults = qs[mlQueryStringPrefix + "pvr"];
                        if (pollResults == "1")
                        {
                            GetPollResultMarkup(id).RenderControl(writer);
                        }
                        else
                        {
                            // The summary, vote button and view button are single shared fields,
                            // so they are drawn again for each poll post that reaches this branch.
                            // Visible is forced on before rendering.
                            _valPollSummary.Visible = true;
                            _valPollSummary.RenderControl(writer);
                            GetPollVoteMarkup(id).RenderControl(writer);
                            writer.Write("<br />");
                            _btnPollVote.RenderControl(writer);
                            writer.Write("&nbsp;");
                            _btnPollView.RenderControl(writer);
                        }
                        
                    }
                }

                writer.Write(
@"							</td>");
                writer.Write(
@"						</tr>");
                writer.Write(
@"					</table>");
                writer.Write(
@"				</td>");
                writer.Write(
@"			</tr>");
                writer.Write(
@"			<tr>");
                // Only the cast configuration flag decides whether the signature is shown. When it
                // is off, an empty cell still fills the post's second row so the table keeps its
                // shape.
                if ((bool) mlConfig.Posts.IncludeSignature == true)
                {
                    writer.Write(
@"				<td id=""tdSignature"" valign=""bottom"" style=""border-top:0;"">");
                    writer.Write(
@"					<div class=""" + mlCssClasses.Post.SignatureContainer + @""">");
                    writer.Write(signature);
                    writer.Write(
@"					</div>");
                    writer.Write(
@"				</td>");

                }
                else
                {
                    writer.Write(
@"<td></td>");
                }
                writer.Write(
@"			</tr>");
                writer.Write(@"		</table>");
                writer.Write(@"	</td>");
                writer.Write(@"</tr>");
            }  
            writer.Write(@"</table>");

            // This line is reached only when no early return happened, so a comments page with no
            // stored discussion never counts a view.
            dUser.ViewCount.Discussion.Update(discussionID);
        }

        /// <summary>
        /// Writes the new-discussion form: a header, a validation summary, title and body inputs
        /// with their validators, a Facebook checkbox, an optional captcha, and save and cancel
        /// buttons. The permission check passes whether the current category is the main one, which
        /// is when Params.CategoryID is 0.
        /// </summary>
        private void WriteAddNewDiscussion(HtmlTextWriter writer)
        {
            bool isMainCategory = Params.CategoryID == 0;

            // On denial, only the red message is written and none of the form fields are rendered.
            if (Access.DiscussionCanAdd(dUser, mlConfig, isMainCategory) == false)
            {
                writer.Write(@"<span style=""color:Red;"">You don't have access to add a discussion</span>");
                return;
            }

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"">");
            writer.Write(@"<tr id=""trHeader"" class=""" + mlCssClasses.Header.RowBottom + @""">");
            writer.Write(@"<td id=""tdHeaderText"" align=""Center"">");
            Label lblTextAddNewDiscussion = new Label();
            lblTextAddNewDiscussion.Text = "Add Discussion";
            lblTextAddNewDiscussion.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblTextAddNewDiscussion.RenderControl(writer);
            writer.Write(@"</td>");
            writer.Write(@"</tr>");
            writer.Write(@"</table>");
       
            // The summary is made visible right before it is drawn, so it shows whenever this form
            // is rendered.
            _valAddNewDiscussionSummary.Visible = true;
            _valAddNewDiscussionSummary.RenderControl(writer);

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"" border=""0"">");
            writer.Write(@"	<tr id=""trTitle"">");
            writer.Write(@"		<td align=""right"">Title:&nbsp;"); _valAddNewDiscussionTitle.RenderControl(writer); writer.Write(@"</td>");
            // The input width is set to 100% on every render, just before the control is drawn, so
            // it fills its 99% cell.
            writer.Write(@"		<td width=""99%"">" ); _tbAddNewDiscussionTitle.Width = new Unit(100, UnitType.Percentage); _tbAddNewDiscussionTitle.RenderControl(writer); writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trBody"">");
            writer.Write(@"		<td align=""right"">Body:&nbsp;"); _valAddNewDiscussionBody.RenderControl(writer); writer.Write(@"</td>");
            writer.Write(@"		<td width=""99%"">"); _tbAddNewDiscussionBody.Width = new Unit(100, UnitType.Percentage); _tbAddNewDiscussionBody.RenderControl(writer); writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trFacebook"">");
            writer.Write(@"		<td align=""right"">Facebook:&nbsp;</td>"); 
            writer.Write(@"		<td width=""99%"">");
            // The checkbox state is reset from the configured default on every render. The drawn
            // form therefore always shows that default.
            _chkAddNewDiscussionFacebook.Checked = (bool) mlConfig.FacebookIsDefaultSelected;
            _chkAddNewDiscussionFacebook.RenderControl(writer); 
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");

            // The captcha row and its validator are written only when Access says this user needs
            // a captcha. When they are not rendered, they are not part of the page.
            if (Access.CaptchaNeeded(dUser, mlConfig))
            {
                writer.Write(@"	<tr id=""trCaptcha"">");
                writer.Write(@"		<td align=""right"">Captcha:&nbsp;"); _valAddNewDiscussionCaptcha.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(@"		<td width=""99%"">"); _ccAddNewDiscussionCaptcha.RenderControl(writer); writer.Write(@"		</td>");
                writer.Write(@"	</tr>");
            }
            writer.Write(@"	<tr id=""trSaveCancel"">");
            writer.Write(@"		<td align=""right"">&nbsp;</td>");
            writer.Write(@"		<td width=""99%"">");
            _btnAddNewDiscussionSave.RenderControl(writer); writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;"); _btnAddNewDiscussionCancel.RenderControl(writer);
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"</table>");
        }
        /// <summary>
        /// Writes the new-poll form. It has the same permission check and layout as the discussion
        /// form, plus a question area between the title and the body.
        /// </summary>
        private void WriteAddNewPoll(HtmlTextWriter writer)
        {
            bool isMainCategory = Params.CategoryID == 0;

            if (Access.DiscussionCanAdd(dUser, mlConfig, isMainCategory) == false)
            {
                writer.Write(@"<span style=""color:Red;"">You don't have access to add a poll</span>");
                return;
            }

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"">");
            writer.Write(@"<tr id=""trHeader"" class=""" + mlCssClasses.Header.RowBottom + @""">");
            writer.Write(@"<td id=""tdHeaderText"" align=""Center"">");
            Label lblTextAddNewPoll = new Label();
            lblTextAddNewPoll.Text = "Add Poll";
            lblTextAddNewPoll.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblTextAddNewPoll.RenderControl(writer);
            writer.Write(@"</td>");
            writer.Write(@"</tr>");
            writer.Write(@"</table>");

            _valAddNewPollSummary.Visible = true;
            _valAddNewPollSummary.RenderControl(writer);

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"" border=""0"">");
            writer.Write(@"	<tr id=""trTitle"">");
            writer.Write(@"		<td align=""right"">Title:&nbsp;"); _valAddNewPollTitle.RenderControl(writer); writer.Write(@"</td>");
            writer.Write(@"		<td width=""99%"">"); _tbAddNewPollTitle.Width = new Unit(100, UnitType.Percentage); _tbAddNewPollTitle.RenderControl(writer); writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trPoll"">");
            writer.Write(@"		<td align=""right"">&nbsp;"); _valAddNewPollPoll.RenderControl(writer); writer.Write(@"</td>");
            writer.Write(@"		<td width=""99%"">");
            // The server writes tblPollQuestion empty. Questions are added in the browser each
            // time the button calls poll_addQuestion, and the validator rendered beside them is
            // the only server control in this row.
            writer.Write(@"			<table id=""tblPollQuestion""></table><input type=""button"" value=""Add Question"" onclick=""ml.Discussions.poll_addQuestion()"" />");
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trBody"">");
            writer.Write(@"		<td align=""right"">Body:&nbsp;"); _valAddNewPollBody.RenderControl(writer); writer.Write(@"</td>");
            writer.Write(@"		<td width=""99%"">"); _tbAddNewPollBody.Width = new Unit(100, UnitType.Percentage); _tbAddNewPollBody.RenderControl(writer); writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trFacebook"">");
            writer.Write(@"		<td align=""right"">Facebook:&nbsp;</td>");
            writer.Write(@"		<td width=""99%"">");
            _chkAddNewPollFacebook.Checked = (bool) mlConfig.FacebookIsDefaultSelected;
            _chkAddNewPollFacebook.RenderControl(writer);
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");

            if (Access.CaptchaNeeded(dUser, mlConfig))
            {
                writer.Write(@"	<tr id=""trCaptcha"">");
                writer.Write(@"		<td align=""right"">Captcha:&nbsp;"); _valAddNewPollCaptcha.RenderControl(writer); writer.Write(@"</td>");
                writer.Write(@"		<td width=""99%"">"); _ccAddNewPollCaptcha.RenderControl(writer); writer.Write(@"		</td>");
                writer.Write(@"	</tr>");
            }

            writer.Write(@"	<tr id=""trSaveCancel"">");
            writer.Write(@"		<td align=""right"">&nbsp;</td>");
            writer.Write(@"		<td width=""99%"">");
            _btnAddNewPollSave.RenderControl(writer); writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;"); _btnAddNewPollCancel.RenderControl(writer);
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"</table>");
        }

        /// <summary>
        /// Writes the new-category form. It uses its own CategoryCanAdd permission and has only
        /// title and description inputs, with no Facebook or captcha rows.
        /// </summary>
        private void WriteAddNewCategory(HtmlTextWriter writer)
        {
            bool isMainCategory = Params.CategoryID == 0;

            if (Access.CategoryCanAdd(dUser, mlConfig, isMainCategory) == false)
            {
                writer.Write(@"<span style=""color:Red;"">You don't have access to add new category</span>");
                return;
            }

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"">");
            writer.Write(@"<tr id=""trHeader"" class=""" + mlCssClasses.Header.RowBottom + @""">");
            writer.Write(@"<td id=""tdHeaderText"" align=""Center"">");
            Label lblTextAddNewCategory = new Label();
            lblTextAddNewCategory.Text = "Add Category";
            lblTextAddNewCategory.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblTextAddNewCategory.RenderControl(writer);
            writer.Write(@"</td>");
            writer.Write(@"</tr>");
            writer.Write(@"</table>");

            _valAddNewCategorySummary.Visible = true;
            _valAddNewCategorySummary.RenderControl(writer);

            writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"" border=""0"">");
            writer.Write(@"	<tr id=""trTitle"">");
            writer.Write(@"		<td align=""right"">Title:&nbsp;"); _valAddNewCategoryTitle.RenderControl(writer); writer.Write(@"</td>");
            writer.Write(@"		<td width=""99%"">"); _tbAddNewCategoryTitle.Width = new Unit(100, UnitType.Percentage); _tbAddNewCategoryTitle.RenderControl(writer); writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trDescription"">");
            writer.Write(@"		<td align=""right"">Description&nbsp;</td>");
            writer.Write(@"		<td width=""99%"">"); 
            // The description box is made multiline, full width and 150 pixels tall each time the
            // form is rendered, right before it is drawn.
            _tbAddNewCategoryDescription.TextMode = TextBoxMode.MultiLine;
            _tbAddNewCategoryDescription.Width = new Unit(100, UnitType.Percentage);
            _tbAddNewCategoryDescription.Height = new Unit(150, UnitType.Pixel);
            _tbAddNewCategoryDescription.RenderControl(writer); 
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"	<tr id=""trSaveCancel"">");
            writer.Write(@"		<td align=""right"">&nbsp;</td>");
            writer.Write(@"		<td width=""99%"">");
            _btnAddNewCategorySave.RenderControl(writer); writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;"); _btnAddNewCategoryCancel.RenderControl(writer);
            writer.Write(@"		</td>");
            writer.Write(@"	</tr>");
            writer.Write(@"</table>");
        }
        #endregion

    }
    #endregion
}
