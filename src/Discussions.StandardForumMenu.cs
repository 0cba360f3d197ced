using System;
using System.Web;
using System.Data;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Collections;

namespace Syvivik
{
	#region [ Discussions ]
	public partial class Discussions : WebControl
	{
		#region [ private Methods ]

		#region [ WriteBreadCrumb ]
		/// <summary>
		/// Method writes bread crumb above the forum. It also adds the appropriate QueryString parameters.
		/// </summary>
		private HtmlTable WriteBreadCrumb()
		{
			// When smart bookmarks are on, links end with a fragment pointing at this control's
			// top anchor, so the browser scrolls back to the forum. When off, the string is empty
			// and links carry no fragment.
			String strSmartBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";

			// Adding the table
			HtmlTable tbl = new HtmlTable();
			HtmlTableRow row = new HtmlTableRow();
			tbl.Rows.Add(row);

			// Getting the category hierarchy
			DataTable dtcHierarchy = GetCategoryHierarchy(0);

			// Finding current category ID - this is the crumb we should't refer to.
			int iCurrentCategoryID = 0;
			if (Params.DiscussionID == 0)
			{
				// Current crumb is the category we are currently at
				iCurrentCategoryID = Params.CategoryID;
			}
			else
			{
				// We have ended in a discussion
				// Because we are already in a category, we need to find this category to start the crumb with.
				Object oRes = dbCommand.ExecuteScalar("SELECT CategoryID FROM Syvivik_Discussions_Discussions WHERE ID = " + Params.DiscussionID);
				// When the discussion row is not found the category stays 0. The root is still
				// written as a link, because DiscussionID is not 0.
				if (oRes != null)
					iCurrentCategoryID = (int) oRes;
			}

			// Checking whether we are located at the root
			if (iCurrentCategoryID == 0 && Params.DiscussionID == 0)
			{
				// Current position is the root, thus we display the root title and stedying on the current page
				Label lbl = new Label();
				// At the root the forum name is plain text, since it is the current page.
				lbl.CssClass = mlCssClasses.Breadcrumb.RootCrumb;
				lbl.Text = mlForumName;

				HtmlTableCell cel = new HtmlTableCell();
				row.Cells.Add(cel);
				cel.Controls.Add(lbl);
			}
			else
			{
				// We are in a category and we need to add a hyperlink back to the root of the site.
				HyperLink hyl = new HyperLink();
				hyl.Text = mlForumName;
				hyl.CssClass = mlCssClasses.Breadcrumb.RootCrumb;
				// AbsolutePath drops the whole query string, so this link returns to the forum
				// root with no category, discussion or other parameter.
				hyl.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + strSmartBookmark;

				HtmlTableCell cel = new HtmlTableCell();
				row.Cells.Add(cel);
				cel.Controls.Add(hyl);
			}

			// Adding the parent crumbs
			ArrayList alParents = new ArrayList();
			// Walks from the current category up through PID until it reaches 0, collecting the
			// current category first. For category 7 with PID 3 and category 3 with PID 0,
			// alParents becomes [7, 3].
			while (iCurrentCategoryID > 0)
			{
				// Rows.Find searches the table's primary key, so the hierarchy table must be keyed
				// on the category ID. A category missing from it ends the walk, keeping only the
				// crumbs found so far.
				DataRow drTmp = dtcHierarchy.Rows.Find(iCurrentCategoryID);
				if (drTmp == null) break;
				alParents.Add(drTmp);
				iCurrentCategoryID = (int) drTmp["PID"];
			}

			// Running through each parent and adding this to the bread crumb
			for (int i = alParents.Count - 1; i >= 0; i--)
			{
				DataRow drCurrent = (DataRow) alParents[i];


				// Adding the splitter between crumbs.
				HtmlTableCell celSplitter = new HtmlTableCell();
				row.Cells.Add(celSplitter);
				celSplitter.Attributes.Add("class", mlCssClasses.Breadcrumb.Splitter);	// IE7 fix
				Label lblSplitter = new Label();
				celSplitter.Controls.Add(lblSplitter);
				lblSplitter.CssClass = mlCssClasses.Breadcrumb.Splitter;
				lblSplitter.Text = "&nbsp;>&nbsp;";

				// Adding the content for this crumb
				HtmlTableCell cel = new HtmlTableCell();
				row.Cells.Add(cel);
				cel.Attributes.Add("class", mlCssClasses.Breadcrumb.ParentCrumb);	// IE7 fix

				if (mlForumLayout == ForumLayoutEnum.Standard)
				{
					// The current category is plain text only when a category is being viewed.
					// Inside a discussion it stays a link, because the discussion title becomes
					// the last crumb.
					if (i == 0 && Params.DiscussionID == 0)
					{
						// This is the last cell in the bread crumb - and we are viewing a category so we display the category.
						Label lbl = new Label();
						lbl.CssClass = mlCssClasses.Breadcrumb.CurrentCrumb;
						// Label and HyperLink text is rendered as is, so titles from the database
						// are encoded before being set.
						lbl.Text = HttpUtility.HtmlEncode((string) drCurrent["Title"]);
						cel.Controls.Add(lbl);
					}
					else
					{
						// This is not the last cell in the bread crumb - so we display this as a hyperlink
						HyperLink hyl = new HyperLink();
						hyl.CssClass = mlCssClasses.Breadcrumb.ParentCrumb;
						hyl.Text = HttpUtility.HtmlEncode((string) drCurrent["Title"]);
						// Only the category key is carried; every other query parameter of the
						// current page is dropped.
						hyl.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + "?ml-d-cid=" + (int)drCurrent["ID"] + strSmartBookmark;
						cel.Controls.Add(hyl);
					}
				}
				else if (mlForumLayout == ForumLayoutEnum.Smart)
				{
					// For the new style forum layout names appear not hyper linked
					Label lbl = new Label();
					lbl.CssClass = mlCssClasses.Breadcrumb.ParentCrumb;
					lbl.Text = HttpUtility.HtmlEncode((string) drCurrent["Title"]);
					cel.Controls.Add(lbl);
				}
			}

			// We are viewing a discussion - so we should add the title as a part of the bread crumb
			if (Params.DiscussionID > 0)
			{
				// Adding the splitter between crumbs.
				HtmlTableCell celSplitter = new HtmlTableCell();
				row.Cells.Add(celSplitter);
				Label lblSplitter = new Label();
				celSplitter.Controls.Add(lblSplitter);
				lblSplitter.CssClass = mlCssClasses.Breadcrumb.Splitter;
				lblSplitter.Text = "&nbsp;>&nbsp;";

				String strDiscussionTitle = (string) dbCommand.ExecuteScalar("SELECT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + Params.DiscussionID);

				Label lblDiscussion = new Label();
				lblDiscussion.CssClass = mlCssClasses.Breadcrumb.CurrentCrumb;
				lblDiscussion.Text = HttpUtility.HtmlEncode(strDiscussionTitle);

				HtmlTableCell celTitle = new HtmlTableCell();
				row.Cells.Add(celTitle);
				celTitle.Controls.Add(lblDiscussion);
			}

			// return the table
			return tbl;
		}
		#endregion

		#region [ WriteStandardForumMenu_writeDiscussionList ]
		/// <summary>
		/// Writes a list of threaded discussions from Dataview.
		/// </summary>
		private void WriteStandardForumMenu_writeDiscussionList(HtmlTextWriter writer, DataView pdvDiscussions)
		{
			// Everything from the first '?' on is dropped, leaving scheme, host and path. The
			// query string is rebuilt from the cleaned qs.
			String strCurrentURL = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];

			QueryString qs = QueryString.FromCurrent();
			qs.Clean(mlQueryStringPrefix);

			foreach (DataRowView drvDiscussion in pdvDiscussions)
			{
				DataRow drDiscussion = drvDiscussion.Row;
				// Getting the discussion variables
				int iDiscussionID = (int) drDiscussion["ID"];
				int iCategoryID = drDiscussion.IsNull("CategoryID") ? 0 : (int) drDiscussion["CategoryID"];
				bool bIsPoll = !drDiscussion.IsNull("IsPoll") && (bool)drDiscussion["IsPoll"];
				String strTitle = drDiscussion.IsNull("Title") ? "no title" : (String) drDiscussion["Title"];
				String strCreatedByNickname = (!drDiscussion.IsNull("MemberNickname")) ? (string) drDiscussion["MemberNickname"] :
								   (!drDiscussion.IsNull("Nickname")) ? (string) drDiscussion["Nickname"] :
								   "anonymous";
				// In a custom format the '/' is replaced by the current culture's date separator.
				String strCreatedDate = !drDiscussion.IsNull("Timestamp") ? ((DateTime) drDiscussion["Timestamp"]).ToString("dd/MM/yyyy") : "";
				// Label.Text is written out without encoding, so the nickname is encoded here
				// while the line break stays markup.
				String strCreatedBy = "<br />by " + HttpUtility.HtmlEncode(strCreatedByNickname) + " " + strCreatedDate;

				int iViewCount = drDiscussion.IsNull("ViewCount") ? 0 : (int) drDiscussion["ViewCount"];
				int iPostCount = drDiscussion.IsNull("PostCount") ? 0 : (int) drDiscussion["PostCount"];
				// The first post opens the discussion, so replies are posts minus one. 5 posts
				// give 4 replies, and 0 posts stay 0 rather than -1.
				int iReplyCount = iPostCount == 0 ? 0 : iPostCount - 1;

				// Getting the information for the last activity
				string strNicknameLastReply = drDiscussion.IsNull("LastReplyNickname") ? "" : (String) drDiscussion["LastReplyNickname"];
				DateTime dtDateLastReply = drDiscussion.IsNull("LastReplyTimestamp") ? DateTime.MinValue : (DateTime) drDiscussion["LastReplyTimestamp"];
				// DateTime.MinValue marks a missing reply date and renders as an empty string.
				string strDateLastReply = dtDateLastReply == DateTime.MinValue ? "" : dtDateLastReply.ToString("dd/MM/yyyy - HH:mm");

				bool bSticky = !drDiscussion.IsNull("Sticky") && (bool)drDiscussion["Sticky"];
				int iNewReplyCount = drDiscussion.IsNull("NewReplyCount") ? 0 : (int) drDiscussion["NewReplyCount"];
				bool bIsSubscribing = !drDiscussion.IsNull("IsSubscribing") && (bool) drDiscussion["IsSubscribing"];
				// Getting the status for the discussion. Use this to decice what icon to use.
				string strStatus = drDiscussion.IsNull("Status") ? "Open" : (string) drDiscussion["Status"];

				// Write the image element, it can either be a hot topic, a poll or a regular topic.
				Image img = new Image();
				int iHotTopicReplyCount = drDiscussion.IsNull("HotTopicReplyCount") ? 0 : (int) drDiscussion["HotTopicReplyCount"];

				// Closed takes precedence over hot. A topic is hot when its count reaches the
				// configured threshold: with a threshold of 10, a count of 10 is hot and 9 is not.
				// A null count reads as 0.
				if (strStatus == "Closed")
				{
					img.ImageUrl = bIsPoll ? mlImageUrls.Menu.MarkPollClosed : mlImageUrls.Menu.MarkDefaultClosed;
				}
				else if (iHotTopicReplyCount >= mlConfig.HotTopicReplyCount)
				{
					img.ImageUrl = bIsPoll ? mlImageUrls.Menu.MarkPollHot : mlImageUrls.Menu.MarkDefaultHot;
				}
				else
				{
					img.ImageUrl = bIsPoll ? mlImageUrls.Menu.MarkPoll : mlImageUrls.Menu.MarkDefault;
				}

				// Getting the extra options the user has
				PlaceHolder phOptions = new PlaceHolder();

				// Access options, the variable categoryIsUndefined is used to show the rights of the actions for the discussion
				bool categoryIsUndefined = ( iCategoryID == 0 );

				bool bCanDelete = Access.DiscussionCanDelete(dUser, mlConfig, categoryIsUndefined);
				bool bCanEdit = Access.DiscussionCanEdit(dUser, mlConfig, categoryIsUndefined);
				bool bCanStick = Access.DiscussionCanStick(dUser, mlConfig, categoryIsUndefined);

				HyperLink hylDelete = new HyperLink();
				hylDelete.CssClass = mlCssClasses.Post.DeleteLink;
				hylDelete.Text = "delete";
				hylDelete.NavigateUrl = "http://";	// Do not use # as NavigateUrl - else we can't use event.PreventDefault()
				// Returning false keeps the browser from following the placeholder URL.
				hylDelete.Attributes.Add("onclick", "ml.Discussions.deleteDiscussion('" + ClientBaseID + "', " + iDiscussionID + "); return false;");

				// The stick hyper link
				HyperLink hylStick = new HyperLink();
				hylStick.CssClass = mlCssClasses.Post.StickLink;
				hylStick.Text = (bSticky ? "unstick" : "stick");
				hylStick.NavigateUrl = "http://";	// Do not use # as NavigateUrl - else we can't use event.PreventDefault()
				hylStick.Attributes.Add("onclick", "ml.Discussions.stickDiscussion('" + ClientBaseID + "', " + iDiscussionID + "); return false;");

				// The edit hyper link
				HyperLink hylEdit = new HyperLink();
				hylEdit.CssClass = mlCssClasses.Post.EditLink;
				hylEdit.Text = "edit";

				// Built from the uncleaned current query string, so the edit link keeps the page's
				// parameters and adds the edit key. The title links, by contrast, start from the
				// cleaned qs.
				QueryString qsEdit = QueryString.FromCurrent();
				qsEdit.Add(mlQueryStringPrefix + "aed", iDiscussionID.ToString());
				hylEdit.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + qsEdit.ToString();
			
				// Adding the options to the option area
				if (bCanDelete || bCanEdit || bCanStick)
				{
					// The options start on a new line. Stick and edit each carry a leading space,
					// so without delete the line starts with one.
					phOptions.Controls.Add(new LiteralControl("<br />"));

					// Adding the delete link
					if (bCanDelete)
						phOptions.Controls.Add(hylDelete);


					// Adding the stick link
					if (bCanStick)
					{
						phOptions.Controls.Add(new LiteralControl("&nbsp;"));
						phOptions.Controls.Add(hylStick);
					}

					// Adding the edit link to the control
					if (bCanEdit)
					{
						phOptions.Controls.Add(new LiteralControl("&nbsp;"));
						phOptions.Controls.Add(hylEdit);
					}
				}
				else
				{
					// Hiding the option area - absolutly no reason to show this to somebody who cannot edit at all.
					phOptions.Visible = false;
				}

				// Adding the created by label
				Label lblCreatedBy = new Label();
				lblCreatedBy.CssClass = mlCssClasses.Menu.CreatedBy;
				lblCreatedBy.Text = strCreatedBy;
			
				// Adding last activity
				Label lblLastActivity = new Label();
				lblLastActivity.CssClass = mlCssClasses.Menu.LastActivity;
				// The "By" line appears only when a nickname exists.
				lblLastActivity.Text = (strNicknameLastReply != "" ? strDateLastReply + "<br />By&nbsp;" + HttpUtility.HtmlEncode(strNicknameLastReply) : strDateLastReply);

				// Adding the discussion ID to the hyperlink
				qs.Add(mlQueryStringPrefix + "did", iDiscussionID.ToString());

				// The hyperlink for the discussion topic is created
				LiteralControl lclTitle = new LiteralControl(HttpUtility.HtmlEncode(strTitle));

				// Adding the hyperlink for the title
				HyperLink hybTitle = new HyperLink();
				hybTitle.Controls.Add(lclTitle);
				hybTitle.NavigateUrl = strCurrentURL + qs.ToString();
			
				// Adding a new star if have unseen replies
				if (dUser.IsLoggedIn && iNewReplyCount > 0)
				{
					Image imgReplies = new Image();
					imgReplies.ImageUrl = mlImageUrls.ForumActions.HaveNewReplies;
					imgReplies.Style.Add(HtmlTextWriterStyle.MarginLeft, "3px");
					imgReplies.ToolTip = "Discussion have new replies since last logon";
					hybTitle.Controls.Add(imgReplies);
				}

				// Adding the check box that can be used to aid notify settings
				CheckBox chkNotify = new CheckBox();
				if (dUser.IsLoggedIn)
				{
					if (bIsSubscribing)
					{
						chkNotify.ToolTip = "You are notified by email each time a new post is added to this discussion, clear checkbox to cancel notifications for this discussion.";
						chkNotify.Checked = true;
					}
					else
					{
						chkNotify.ToolTip = "Select checkbox to be emailed a notification each time a new post is added to this discussion.";
					}

					chkNotify.Attributes.Add("onclick", "ml.Discussions.toggleNotify('" + ClientBaseID + "'," + iDiscussionID + ")");
				}
				else
				{
					// Anonymous users get a disabled checkbox with no onclick handler, so nothing
					// is toggled for them.
					chkNotify.Attributes.Add("disabled", "disabled");
					chkNotify.ToolTip = "You need to be logged in to specify your notifications";
				}

				// Writing the actual discussion
				writer.Write("<tr class=\"" + mlCssClasses.Menu.StandardListItemRow + "\">");
				writer.Write("<td align=\"center\" class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
				img.RenderControl(writer);
				writer.Write("</td>");

				writer.Write("<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
				hybTitle.RenderControl(writer);
				lblCreatedBy.RenderControl(writer);
				phOptions.RenderControl(writer);
				writer.Write("</td>");

				// A view count of 0 leaves the cell blank, while the replies cell always shows a
				// number.
				writer.Write("<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">" + (iViewCount > 0 ? iViewCount.ToString() : "") + "</td>");
				writer.Write("<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">" + iReplyCount.ToString()	+ "</td>");

				writer.Write("<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
				lblLastActivity.RenderControl(writer);
				writer.Write("</td>");

				writer.Write("<td align=\"center\" class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
				chkNotify.RenderControl(writer);
				writer.Write("</td>");

				writer.Write("</tr>");
			}
		}
		#endregion

		#region [ WriteHeader ]
		/// <summary>
		/// Method writes the header above the forum: logo, title, user links, search, login controls, bread crumb and the forum actions.
		/// </summary>
		private void WriteHeader(HtmlTextWriter writer)
		{
			// The header is written once per page
			if (_headerWritten)
				return;
			// The flag is set before anything is written, so later calls return at once while it
			// stays set.
			_headerWritten = true;

			String strSmartBookmark = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";

			writer.Write("<div class=\"" + ClientBaseID + "-divHeader\">");
			writer.Write("<table width=\"100%\" cellspacing=\"0\" border=\"0\" cellpadding=\"0\">");
			writer.Write("<tr id=\"trHeaderTop\">");
			writer.Write("<td class=\"" + mlCssClasses.Header.RowTop + "\">");
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
			writer.Write("<tr>");

			// Logo
			writer.Write("<td width=\"100\">");
			if (mlLogoDisplay)
			{
				Image imgLogo = new Image();
				imgLogo.ImageUrl = mlImageUrls.Miscellaneous.DiscussionsLogo;
				imgLogo.CssClass = mlCssClasses.Header.LogoImage;
				HyperLink hylLogo = new HyperLink();
				hylLogo.CssClass = mlCssClasses.Header.LogoLink;
				hylLogo.NavigateUrl = mlLogoNavigateUrl;
				hylLogo.Controls.Add(imgLogo);
				hylLogo.RenderControl(writer);
			}
			writer.Write("</td>");

			// Forum title and the home link
			writer.Write("<td align=\"middle\">");
			Label lblTitle = new Label();
			lblTitle.Text = HttpUtility.HtmlEncode(mlForumName);
			lblTitle.CssClass = mlCssClasses.Header.PageTitle;
			lblTitle.RenderControl(writer);
			writer.Write("<br />");
			QueryString qsHome = QueryString.FromCurrent();
			qsHome.Clean(mlQueryStringPrefix);
			Image imgHome = new Image();
			imgHome.ImageUrl = mlImageUrls.Header.HomeLink;
			HyperLink hylHome = new HyperLink();
			hylHome.CssClass = mlCssClasses.Header.HomeLink;
			hylHome.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsHome.ToString() + strSmartBookmark;
			hylHome.Controls.Add(imgHome);
			hylHome.Controls.Add(new LiteralControl("&nbsp;Home"));
			hylHome.RenderControl(writer);
			writer.Write("</td>");

			// Search and the links to the user pages
			writer.Write("<td align=\"right\" style=\"white-space:nowrap;\">");
			// The search page renders the search box itself (a control rendered twice would post its value twice)
			if (Params.HaveSearchText != true)
			{
				_tbSearch.CssClass = mlCssClasses.Search.SearchTextbox_frontPage;
				_tbSearch.RenderControl(writer);
				WriteHeader_renderImageButton(writer, _ibtnSearch, mlImageUrls.Miscellaneous.SearchButton, mlImageUrls.Miscellaneous.SearchButton_hover, "Search");
			}
			if (dUser.IsLoggedIn)
			{
				writer.Write("<br />");
				int iNewMessageCount = 0;
				// Counts unread messages. Each row's Viewed must be non-null for the cast.
				foreach (DataRow drMessage in GetPersonalMessages(dUser.UserID).Rows)
				{
					if (!(bool) drMessage["Viewed"])
						iNewMessageCount++;
				}
				HyperLink hylMessages = WriteHeader_getPageLink("pml", mlImageUrls.PersonalMessages.PersonalMessagesIcon, null, "Personal Messages", strSmartBookmark);
				hylMessages.CssClass = mlCssClasses.User.PersonalMessagesLink;
				hylMessages.Controls.Add(new LiteralControl("&nbsp;Messages (" + iNewMessageCount + " new)"));
				hylMessages.RenderControl(writer);
				writer.Write("&nbsp;");
				WriteHeader_getPageLink("uepp", mlImageUrls.User.ProfileEdit, mlImageUrls.User.ProfileEdit_hover, "Edit Profile", strSmartBookmark).RenderControl(writer);
				WriteHeader_getPageLink("ulp", mlImageUrls.Header.UserList, mlImageUrls.Header.UserList_hover, "User List", strSmartBookmark).RenderControl(writer);
				if (dUser.IsAdmin)
				{
					WriteHeader_getPageLink("acp", mlImageUrls.Header.AdminConfig, mlImageUrls.Header.AdminConfig_hover, "Configuration", strSmartBookmark).RenderControl(writer);
					WriteHeader_getPageLink("hpcl", mlImageUrls.Header.HandlePageComments, mlImageUrls.Header.HandlePageComments_hover, "Page Comments", strSmartBookmark).RenderControl(writer);
				}
			}
			writer.Write("</td>");
			writer.Write("</tr>");
			writer.Write("</table>");
			writer.Write("</td>");
			writer.Write("</tr>");

			// Login controls
			if (mlIncludeLoginControls == true)
			{
				writer.Write("<tr>");
				writer.Write("<td class=\"" + mlCssClasses.User.LoginControlsRow + "\">");
				writer.Write("<a name=\"" + ClientBaseID + "login-controls\"></a>");
				if (dUser.IsLoggedIn)
				{
					Label lblWelcome = new Label();
					lblWelcome.CssClass = mlCssClasses.User.LoginControlsWelcomeLabel;
					lblWelcome.Text = "Welcome&nbsp;";
					lblWelcome.RenderControl(writer);
					Label lblNickname = new Label();
					lblNickname.CssClass = mlCssClasses.User.LoginControlsWelcomeNickname;
					lblNickname.Text = HttpUtility.HtmlEncode(dUser.Nickname);
					lblNickname.RenderControl(writer);
					writer.Write("&nbsp;");
					WriteHeader_renderImageButton(writer, _ibtnLogout, mlImageUrls.User.LogoutButton, mlImageUrls.User.LogoutButton_hover, "Logout");
				}
				else
				{
					// The stored username is filled in only on the first request and only into an
					// empty box, so a value typed before a postback is never replaced.
					if (!Page.IsPostBack && HttpContext.Current.Request.Cookies[mlQueryStringPrefix + "Discussions"] != null && _tbUsername.Text == "")
						_tbUsername.Text = HttpContext.Current.Request.Cookies[mlQueryStringPrefix + "Discussions"]["Username"];
					writer.Write("Username:&nbsp;");
					_tbUsername.CssClass = mlCssClasses.User.LoginControlsUsernameTextbox;
					_tbUsername.RenderControl(writer);
					writer.Write("&nbsp;Password:&nbsp;");
					_tbPassword.CssClass = mlCssClasses.User.LoginControlsPasswordTextbox;
					_tbPassword.RenderControl(writer);
					writer.Write("&nbsp;");
					WriteHeader_renderImageButton(writer, _ibtnLogin, mlImageUrls.User.LoginButton, mlImageUrls.User.LoginButton_hover, "Login");
					writer.Write("&nbsp;");
					// Uses the same page key as Edit Profile, but jumps to the register anchor
					// instead of the smart bookmark.
					HyperLink hylRegister = WriteHeader_getPageLink("uepp", null, null, "Register", "#" + ClientBaseID + "register");
					hylRegister.Text = "Register";
					hylRegister.CssClass = mlCssClasses.User.LoginControlsRegisterLink;
					hylRegister.RenderControl(writer);
					writer.Write("&nbsp;");
					_lblErrorMessageLogin.CssClass = mlCssClasses.User.LoginErrorMessage;
					_lblErrorMessageLogin.RenderControl(writer);
				}
				writer.Write("</td>");
				writer.Write("</tr>");
			}

			// Bread crumb and the forum actions
			if (mlMode == ModeEnum.Forum)
			{
				writer.Write("<tr id=\"trHeaderBottom\">");
				writer.Write("<td  colspan=\"3\" class=\"" + mlCssClasses.Header.RowBottom + "\">");
				writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");
				writer.Write("<td>");
				WriteBreadCrumb().RenderControl(writer);
				writer.Write("</td>");
				writer.Write("<td align=\"right\" style=\"white-space:nowrap;\">");
				// A category page offers new category, discussion and poll; a discussion page
				// offers only a reply. bIsRoot tells the rights checks whether the page is the
				// root.
				if (Params.DiscussionID == 0)
				{
					bool bIsRoot = Params.CategoryID == 0;
					WriteHeader_writeForumAction(writer, "anc", Access.CategoryCanAdd(dUser, mlConfig, bIsRoot), mlImageUrls.ForumActions.NewCategory, mlImageUrls.ForumActions.NewCategory_hover, mlImageUrls.ForumActions.NewCategory_disabled, "New Category", strSmartBookmark);
					WriteHeader_writeForumAction(writer, "and", Access.DiscussionCanAdd(dUser, mlConfig, bIsRoot), mlImageUrls.ForumActions.NewDiscussion, mlImageUrls.ForumActions.NewDiscussion_hover, mlImageUrls.ForumActions.NewDiscussion_disabled, "New Discussion", strSmartBookmark);
					// New Poll is governed by the same right as New Discussion.
					WriteHeader_writeForumAction(writer, "anp", Access.DiscussionCanAdd(dUser, mlConfig, bIsRoot), mlImageUrls.ForumActions.NewPoll, mlImageUrls.ForumActions.NewPoll_hover, mlImageUrls.ForumActions.NewPoll_disabled, "New Poll", strSmartBookmark);
				}
				else
				{
					WriteHeader_writeForumAction(writer, "anr", Access.ReplyCanAdd(dUser, mlConfig), mlImageUrls.ForumActions.NewPost, mlImageUrls.ForumActions.NewPost_hover, mlImageUrls.ForumActions.NewPost_disabled, "New Reply", strSmartBookmark);
				}
				writer.Write("</td>");
				writer.Write("</tr></table>");
				writer.Write("</td>");
				writer.Write("</tr>");
			}
			writer.Write("</table>");
			writer.Write("</div>");
		}

		/// <summary>
		/// Renders one of the image buttons (search, login, logout) with its hover image.
		/// </summary>
		private void WriteHeader_renderImageButton(HtmlTextWriter writer, ImageButton pButton, String pImageUrl, String pImageUrl_hover, String pAlternateText)
		{
			pButton.ImageUrl = pImageUrl;
			pButton.ImageAlign = ImageAlign.AbsMiddle;
			pButton.AlternateText = pAlternateText;
			pButton.Attributes["onmouseover"] = "this.src='" + pImageUrl_hover + "'";
			pButton.Attributes["onmouseout"] = "this.src='" + pImageUrl + "'";
			pButton.RenderControl(writer);
		}

		/// <summary>
		/// Returns a link from the header to one of the user pages: the other pages of the header are left, the current place is kept.
		/// </summary>
		private HyperLink WriteHeader_getPageLink(String pPageKey, String pImageUrl, String pImageUrl_hover, String pToolTip, String pBookmark)
		{
			QueryString qs = QueryString.FromCurrent();
			// Clears every user-page key so only one such page is requested at a time. Other
			// parameters stay, so the user keeps the current place.
			foreach (String strKey in new String[] { "st", "pmw", "pmr", "pml", "pmd", "upp", "ulp", "uepp", "acp", "hpce", "hpcl" })
				qs.Remove(mlQueryStringPrefix + strKey);
			qs.Add(mlQueryStringPrefix + pPageKey, "1");

			HyperLink hyl = new HyperLink();
			hyl.ToolTip = pToolTip;
			hyl.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + pBookmark;
			// With no image the link has no content of its own, so the caller must set Text, as
			// the Register link does.
			if (pImageUrl != null)
			{
				Image img = new Image();
				img.ImageUrl = pImageUrl;
				img.ImageAlign = ImageAlign.AbsMiddle;
				if (pImageUrl_hover != null)
				{
					img.Attributes.Add("onmouseover", "this.src='" + pImageUrl_hover + "'");
					img.Attributes.Add("onmouseout", "this.src='" + pImageUrl + "'");
				}
				hyl.Controls.Add(img);
			}
			return hyl;
		}

		/// <summary>
		/// Writes one of the forum actions (new category, discussion, poll or reply) as a link, or as a disabled image when the user may not.
		/// </summary>
		private void WriteHeader_writeForumAction(HtmlTextWriter writer, String pActionKey, bool pCanDo, String pImageUrl, String pImageUrl_hover, String pImageUrl_disabled, String pToolTip, String pBookmark)
		{
			Image img = new Image();
			img.ToolTip = pToolTip;
			if (pCanDo)
			{
				QueryString qs = QueryString.FromCurrent();
				qs.Add(mlQueryStringPrefix + pActionKey, "1");
				img.ImageUrl = pImageUrl;
				img.Attributes.Add("onmouseover", "this.src='" + pImageUrl_hover + "'");
				img.Attributes.Add("onmouseout", "this.src='" + pImageUrl + "'");
				HyperLink hyl = new HyperLink();
				hyl.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + pBookmark;
				hyl.Controls.Add(img);
				hyl.RenderControl(writer);
			}
			else
			{
				img.ImageUrl = pImageUrl_disabled;
				img.RenderControl(writer);
			}
			// A space follows every action, enabled or disabled, so the icons keep the same
			// spacing.
			writer.Write("&nbsp;");
		}
		#endregion

		#region [ WriteStandardForumMenu ]
		/// <summary>
		/// Writes the header, then one table holding sticky discussions, then subcategories, then
		/// the other discussions. Each block and its header row is skipped when it has no rows; the
		/// table is closed in every case.
		/// </summary>
		private void WriteStandardForumMenu(HtmlTextWriter writer)
		{
			// We need to write the head to the table for top settings
			WriteHeader(writer);

			String strCurrentURL = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];

			QueryString qs = QueryString.FromCurrent();
			qs.Clean(mlQueryStringPrefix);

			// Writing as table
			writer.Write("<table id=\"tblCategoryPage\" class=\"" + mlCssClasses.Menu.StandardListTable + "\">");


			// Getting all the categories in the current category
			DataTable dtCategories = GetCategories(Params.CategoryID);

			// Getting all the discussion information
			DataTable dtDiscussions = GetDiscussions(Params.CategoryID);

			// What we need to do is split the above table in three parts: All, Sticky and Non-sticky.
			// Creating three different data views will quickly handle this.
			DataView dvAll = new DataView(dtDiscussions);
			DataView dvSticky = new DataView(dtDiscussions);
			// A null Sticky counts as non-sticky. With values 0, 1 or null, every discussion falls
			// into exactly one of the two views.
			dvSticky.RowFilter = "Sticky = 1";
			DataView dvNonSticky = new DataView(dtDiscussions);
			dvNonSticky.RowFilter = "Sticky = 0 OR Sticky IS NULL";



			// Writing table header for sticky topics
			if (dvSticky.Count > 0)
			{
				Image iconNotify = new Image();
				iconNotify.ImageUrl = mlImageUrls.Menu.Notify;

				writer.Write("<tr id=\"trStickyHeader\" class=\"" + mlCssClasses.Menu.StandardListHeaderRow + "\">");
				writer.Write("\t\t<td align=\"center\" style=\"width:30px;border-left:solid 1px #ccc;\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><img src=\"" + mlImageUrls.Menu.StickyHeader + "\" alt=\"\" /></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Sticky Topics</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Reads</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Replies</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Last Activity</span></td>");
				writer.Write("\t\t<td align=\"center\" style=\"border-right:solid 1px #ccc;\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\">");
				iconNotify.RenderControl(writer);
				writer.Write("</td>");
				writer.Write("</tr>");

				// Write the actual discussions
				WriteStandardForumMenu_writeDiscussionList(writer, dvSticky);
			}

			// Writing table header for all the categories
			if (dtCategories.Rows.Count > 0)
			{
				writer.Write("<tr id=\"trCategoriesHeader\" class=\"" + mlCssClasses.Menu.StandardListHeaderRow + "\">");
				writer.Write("\t\t<td style=\"width:30px;border-left:solid 1px #ccc;\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\">&nbsp;</td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Categories</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Topics</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Replies</span></td>");
				writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Last Activity</span></td>");

				// Only write moderation settings if there is a discussion, else we will have a small header row
				if (dvAll.Count > 0)
					writer.Write("\t\t<td style=\"border-right:solid 1px #ccc;\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\">&nbsp;</td>");

				writer.Write("\t</tr>");


				// Write the categories to the page
				foreach (DataRow drCategory in dtCategories.Rows)
				{
					int iCategoryID = (int) drCategory["ID"];
					int iPID = drCategory.IsNull("PID") ? 0 : (int) drCategory["PID"];
					// As with discussions, qs is shared across rows. The category link is built
					// from it after this row's key is added.
					qs.Add(mlQueryStringPrefix + "cid", iCategoryID.ToString());

					// Getting the information for the last activity
					DateTime dtDateLastReply = drCategory.IsNull("DateLastReply") ? DateTime.MinValue : (DateTime) drCategory["DateLastReply"];
					string strDateLastReply = dtDateLastReply == DateTime.MinValue ? "" : dtDateLastReply.ToString("dd/MM/yyyy - HH:mm");
					string strNicknameLastReply = drCategory.IsNull("NicknameLastReply") ? "" : (String) drCategory["NicknameLastReply"];
					string strCaption = drCategory.IsNull("Title") ? "No Title" : (String) drCategory["Title"];
					int iNewReplyCount = drCategory.IsNull("NewReplyCount") ? 0 : (int) drCategory["NewReplyCount"];

					// The nickname is appended only when there is also a date, so a nickname alone
					// shows nothing.
					if (strDateLastReply != "" && strNicknameLastReply != "")
						strDateLastReply += "<br />" + HttpUtility.HtmlEncode(strNicknameLastReply);

					Image img = new Image();
					img.ImageUrl = mlImageUrls.Menu.Category;

					Label lblReplies = new Label();
                    lblReplies.Text = "";

					Label lblDiscussionCount = new Label();
					lblDiscussionCount.Text = !drCategory.IsNull("DiscussionCount") ? ((int) drCategory["DiscussionCount"]).ToString() : "0";

					Label lblPostCount = new Label();
					lblPostCount.Text = !drCategory.IsNull("PostCount") ? ((int) drCategory["PostCount"]).ToString() : "0";

					Label lblLastActivity = new Label();
					lblLastActivity.CssClass = mlCssClasses.Menu.LastActivity;
					lblLastActivity.Text = strDateLastReply;

					// A null PID is read as 0, so top-level categories are judged by the rights
					// for categories without a parent.
					bool parentIsUndefined = iPID == 0;

					bool bCanDelete = Access.CategoryCanDelete(dUser, mlConfig, parentIsUndefined);
					bool bCanEdit = Access.CategoryCanEdit(dUser, mlConfig, parentIsUndefined);

					// Getting the extra options the user has
					PlaceHolder phOptions = new PlaceHolder();

					HyperLink hylDelete = new HyperLink();
					hylDelete.CssClass = mlCssClasses.Post.DeleteLink;
					hylDelete.Text = "delete";
					hylDelete.NavigateUrl = "http://";	// Do not use # as NavigateUrl - else we can't use event.PreventDefault()
					hylDelete.Attributes.Add("onclick", "ml.Discussions.deleteCategory('" + ClientBaseID + "', " + iCategoryID + "); return false;");

					// The edit hyper link
					HyperLink hylEdit = new HyperLink();
					hylEdit.CssClass = mlCssClasses.Post.EditLink;
					hylEdit.Text = "edit";

					QueryString qsEdit = QueryString.FromCurrent();
					qsEdit.Add(mlQueryStringPrefix + "aec", iCategoryID.ToString());
					hylEdit.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + qsEdit.ToString();

					if (bCanDelete || bCanEdit)
					{
						// Adding the delete link
						if (bCanDelete)
							phOptions.Controls.Add(hylDelete);

						// Adding the edit link to the control
						if (bCanEdit)
						{
							phOptions.Controls.Add(new LiteralControl("&nbsp;"));
							phOptions.Controls.Add(hylEdit);
						}
					}
					else
					{
						// Hiding the option area - absolutly no reason to show this to somebody who cannot edit at all.
						phOptions.Visible = false;
					}


					HyperLink hybDisplayName = new HyperLink();
					hybDisplayName.NavigateUrl = strCurrentURL + qs.ToString();

					LiteralControl lclDisplayName = new LiteralControl(HttpUtility.HtmlEncode(strCaption));
					hybDisplayName.Controls.Add(lclDisplayName);
			
					// Adding a new star if have unseen replies
					if (dUser.IsLoggedIn && iNewReplyCount > 0)
					{
						Image imgReplies = new Image();
						imgReplies.ImageUrl = mlImageUrls.ForumActions.HaveNewReplies;
						imgReplies.Style.Add(HtmlTextWriterStyle.MarginLeft, "3px");
						imgReplies.ToolTip = "Category have new replies since last logon";
						hybDisplayName.Controls.Add(imgReplies);
					}


					// Writing the actual category
					writer.Write("<tr class=\"" + mlCssClasses.Menu.StandardListItemRow + "\">");
					writer.Write("\t\t<td align=\"center\" class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
					img.RenderControl(writer);
					writer.Write("</td>");

					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
					hybDisplayName.RenderControl(writer);
					// The line break is written here, so the category options need no leading one,
					// unlike the discussion options.
					writer.Write("<br />");
					lblReplies.RenderControl(writer);
					phOptions.RenderControl(writer);
					writer.Write("</td>");

					writer.Write("\t<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
					lblDiscussionCount.RenderControl(writer);
					writer.Write("</td>");

					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
					lblPostCount.RenderControl(writer);
					writer.Write("</td>");
					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">");
					lblLastActivity.RenderControl(writer);
					writer.Write("</td>");
					// Same condition as the sixth header cell above; the two must stay in step.
					if (dvAll.Count > 0)
						writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListItemCell + "\">&nbsp;</td>");

					writer.Write("</tr>");
				}
			}


			{
				// Writing table header for non-sticky topics
				if (dvNonSticky.Count > 0)
				{
					Image iconNotify = new Image();
					iconNotify.ImageUrl = mlImageUrls.Menu.Notify;

					writer.Write("<tr id=\"trNonStickyHeader\" class=\"" + mlCssClasses.Menu.StandardListHeaderRow + "\">");
					writer.Write("\t\t<td style=\"width:30px;border-left:solid 1px #ccc;\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\">&nbsp;</td>");
					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Topics</span></td>");
					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Reads</span></td>");
					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Replies</span></td>");
					writer.Write("\t\t<td class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\"><span>Last Activity</span></td>");
					writer.Write("\t\t<td style=\"border-right:solid 1px #ccc;\" align=\"center\" class=\"" + mlCssClasses.Menu.StandardListHeaderCell + "\">");
					iconNotify.RenderControl(writer);
					writer.Write("</td>");
					writer.Write("</tr>");

					// Write the actual discussions
					WriteStandardForumMenu_writeDiscussionList(writer, dvNonSticky);
				}

				// Ending the table
				writer.Write("</table>");
			}
		}
		#endregion

		#endregion
	}
	#endregion
}
