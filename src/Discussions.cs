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
				if (oRes != null)
					iCurrentCategoryID = (int) oRes;
			}

			// Checking whether we are located at the root
			if (iCurrentCategoryID == 0 && Params.DiscussionID == 0)
			{
				// Current position is the root, thus we display the root title and stedying on the current page
				Label lbl = new Label();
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
				hyl.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + strSmartBookmark;

				HtmlTableCell cel = new HtmlTableCell();
				row.Cells.Add(cel);
				cel.Controls.Add(hyl);
			}

			// Adding the parent crumbs
			ArrayList alParents = new ArrayList();
			while (iCurrentCategoryID > 0)
			{
				DataRow drTmp = dtcHierarchy.Rows.Find(iCurrentCategoryID);
				alParents.Add(drTmp);
				iCurrentCategoryID = (int) drTmp["PID"];
			}

			// Running through each parent and adding this to the bread crumb
			for (int i = alParents.Count - 1; i >= 0; i--)
			{
				DataRow drCurrent = (DataRow) alParents[i];


				// Adding the splitter between crumbs.
				HtmlTableCell selSplitter = new HtmlTableCell();
				row.Cells.Add(selSplitter);
				selSplitter.Attributes.Add("class", mlCssClasses.Breadcrumb.Splitter);	// IE7 fix
				Label lblSplitter = new Label();
				selSplitter.Controls.Add(lblSplitter);
				lblSplitter.CssClass = mlCssClasses.Breadcrumb.Splitter;
				lblSplitter.Text = "&nbsp;>&nbsp;";

				// Adding the content for this crumb
				HtmlTableCell cel = new HtmlTableCell();
				row.Cells.Add(cel);
				cel.Attributes.Add("class", mlCssClasses.Breadcrumb.ParentCrumb);	// IE7 fix

				if (mlForumLayout == ForumLayoutEnum.Standard)
				{
					if (i == 0 && Params.DiscussionID == 0)
					{
						// This is the last cell in the bread crumb - and we are viewing a category so we display the category.
						Label lbl = new Label();
						lbl.CssClass = mlCssClasses.Breadcrumb.CurrentCrumb;
						lbl.Text = (string) drCurrent["Title"];
						cel.Controls.Add(lbl);
					}
					else
					{
						// This is not the last cell in the bread crumb - so we display this as a hyperlink
						HyperLink hyl = new HyperLink();
						hyl.CssClass = mlCssClasses.Breadcrumb.ParentCrumb;
						hyl.Text = (string) drCurrent["Title"];
						hyl.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + "?ml-d-cid=" + (int)drCurrent["ID"] + strSmartBookmark;
						cel.Controls.Add(hyl);
					}
				}
				else if (mlForumLayout == ForumLayoutEnum.Smart)
				{
					// For the new style forum layout names appear not hyper linked
					Label lbl = new Label();
					lbl.CssClass = mlCssClasses.Breadcrumb.ParentCrumb;
					lbl.Text = (string) drCurrent["Title"];
					cel.Controls.Add(lbl);
				}
			}

			// We are viewing a discussion - so we should add the title as a part of the bread crumb
			if (Params.DiscussionID > 0)
			{
				// Adding the splitter between crumbs.
				HtmlTableCell selSplitter = new HtmlTableCell();
				row.Cells.Add(selSplitter);
				Label lblSplitter = new Label();
				selSplitter.Controls.Add(lblSplitter);
				lblSplitter.CssClass = mlCssClasses.Breadcrumb.Splitter;
				lblSplitter.Text = "&nbsp;>&nbsp;";

				String strDiscussionTitle = (string) dbCommand.ExecuteScalar("SELeCT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + Params.DiscussionID);

				Label lblDiscussion = new Label();
				lblDiscussion.CssClass = mlCssClasses.Breadcrumb.CurrentCrumb;
				lblDiscussion.Text = strDiscussionTitle;

				HtmlTableCell selTitle = new HtmlTableCell();
				row.Cells.Add(selTitle);
				selTitle.Controls.Add(lblDiscussion);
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
			String strCurrentURL = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];

			QueryString.FromCurrent();
			QueryString b = QueryString.FromCurrent();
			b.Clean(mlQueryStringPrefix);

			foreach (DataRowView ctrDiscussion in pdvDiscussions)
			{
				DataRow drDiscussion = ctrDiscussion.Row;
				// Getting the discussion variables
				int iDiscussionID = (int) drDiscussion["ID"];
				int iCategoryID = drDiscussion.IsNull("CategoryID") ? 0 : (int) drDiscussion["CategoryID"];
				bool bIsPoll = !drDiscussion.IsNull("IsPoll") && (bool)drDiscussion["IsPoll"];
				String strTitle = drDiscussion.IsNull("Title") ? "no title" : (String) drDiscussion["Title"];
				String strbyDate = (!drDiscussion.IsNull("MemberNickname")) ? (string) drDiscussion["MemberNickname"] :
								   (!drDiscussion.IsNull("Nickname")) ? (string) drDiscussion["Nickname"] :
								   "anonymous";
				String strDisplayName = !drDiscussion.IsNull("Timestamp") ? ((DateTime) drDiscussion["Timestamp"]).ToString("dd/MM/yyyy") : "";
				String strCreatedBy = "<br />by " + strbyDate + " " + strDisplayName;

				int iViewCount = drDiscussion.IsNull("ViewCount") ? 0 : (int) drDiscussion["ViewCount"];
				int iPostCount = drDiscussion.IsNull("PostCount") ? 0 : (int) drDiscussion["PostCount"];
				int iReplyCount = iPostCount == 0 ? 0 : iPostCount - 1;

				// Getting the information for the last activity
				string strNicknameLastReply = drDiscussion.IsNull("LastReplyNickname") ? "" : (String) drDiscussion["LastReplyNickname"];
				DateTime dtDateLastReply = drDiscussion.IsNull("LastReplyTimestamp") ? DateTime.MinValue : (DateTime) drDiscussion["LastReplyTimestamp"];
				string strDateLastReply = dtDateLastReply == DateTime.MinValue ? "" : dtDateLastReply.ToString("dd/MM/yyyy - hh:mm");

				bool bStickey = !drDiscussion.IsNull("Sticky") && (bool)drDiscussion["Sticky"];
				int iNewReplyCount = drDiscussion.IsNull("NewReplyCount") ? 0 : (int) drDiscussion["NewReplyCount"];
				bool bIsSubscribing = !drDiscussion.IsNull("IsSubscribing") && (bool) drDiscussion["IsSubscribing"];
				// Getting the status for the discussion. Use this to decice what icon to use.
				string strStatus = drDiscussion.IsNull("Status") ? "Open" : (string) drDiscussion["Status"];

				// Write the image element, it can either be a hot topic, a poll or a regular topic.
				Image img = new Image();
				int iHotTopicReplyCount = drDiscussion.IsNull("HotTopicReplyCount") ? 0 : (int) drDiscussion["HotTopicReplyCount"];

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
				hylDelete.Attributes.Add("onclick", "ml.Discussions.deleteDiscussion('" + ClientBaseID + "', " + iDiscussionID + "); return false;");

				// The stick hyper link
				HyperLink hylStick = new HyperLink();
				hylStick.CssClass = mlCssClasses.Post.StickLink;
				hylStick.Text = (bStickey ? "unstick" : "stick");
				hylStick.NavigateUrl = "http://";	// Do not use # as NavigateUrl - else we can't use event.PreventDefault()
				hylStick.Attributes.Add("onclick", "ml.Discussions.stickDiscussion('" + ClientBaseID + "', " + iDiscussionID + "); return false;");

				// The edit hyper link
				HyperLink hylEdit = new HyperLink();
				hylEdit.CssClass = mlCssClasses.Post.EditLink;
				hylEdit.Text = "edit";

				QueryString qsEdit = QueryString.FromCurrent();
				qsEdit.Add(mlQueryStringPrefix + "aed", iDiscussionID.ToString());
				hylEdit.NavigateUrl = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsolutePath + qsEdit.ToString();
			
				// Adding the options to the option area
				if (bCanDelete || bCanEdit || bCanStick)
				{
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
				lblLastActivity.Text = (strNicknameLastReply != "" ? strDateLastReply + "<br />By&nbsp;" + strNicknameLastReply : strDateLastReply);

				// Adding the discussion ID to the hyperlink
				b.Add(mlQueryStringPrefix + "did", iDiscussionID.ToString());

				// The hyperlink for the discussion topic is created
				LiteralControl lclTitle = new LiteralControl(strTitle);

				// Adding the hyperlink for the title
				HyperLink hybTitle = new HyperLink();
				hybTitle.Controls.Add(lclTitle);
				hybTitle.NavigateUrl = strCurrentURL + b.ToString();
			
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
		private void WriteHeader(HtmlTextWriter writer)
		{
		}
		#endregion

		#region [ WriteStandardForumMenu ]
		private void WriteStandardForumMenu(HtmlTextWriter writer)
		{
			// We need to write the head to the table for top settings
			WriteHeader(writer);

			String strCurrentURL = ((System.Web.UI.Page) HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];

			QueryString b = QueryString.FromCurrent();
			b.Clean(mlQueryStringPrefix);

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
					b.Add(mlQueryStringPrefix + "cid", iCategoryID.ToString());

					// Getting the information for the last activity
					DateTime dtDateLastReply = drCategory.IsNull("DateLastReply") ? DateTime.MinValue : (DateTime) drCategory["DateLastReply"];
					string strDateLastReply = dtDateLastReply == DateTime.MinValue ? "" : dtDateLastReply.ToString("dd/MM/yyyy - hh:mm");
					string strNicknameLastReply = drCategory.IsNull("NicknameLastReply") ? "" : (String) drCategory["NicknameLastReply"];
					string strCaption = drCategory.IsNull("Title") ? "No Title" : (String) drCategory["Title"];
					int iNewReplyCount = drCategory.IsNull("NewReplyCount") ? 0 : (int) drCategory["NewReplyCount"];

					if (strDateLastReply != "" && strNicknameLastReply != "")
						strDateLastReply += "<br />" + strNicknameLastReply;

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
					hybDisplayName.NavigateUrl = strCurrentURL + b.ToString();

					LiteralControl lclDisplayName = new LiteralControl(strCaption);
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
