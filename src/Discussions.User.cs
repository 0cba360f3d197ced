/*
 * Renders three views of the discussion control straight to an HtmlTextWriter: the read-only
 * profile of the user named by the "upp" query parameter, the edit form for the signed-in user's
 * own profile, and the signed-in user's list of personal messages. Each view writes its table
 * markup by hand and renders short-lived WebControls inline with RenderControl instead of adding
 * them to the control tree. Links between views copy the current query string, remove the key that
 * selects the current view and add the key for the next, each key prefixed with
 * mlQueryStringPrefix. Queries go through the shared dbCommand, and End is called after each
 * batch. The edit form only fills and renders input controls held in fields of the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik {
	public partial class Discussions : WebControl {
		/// <summary>
		/// Produces HTML for displaying a user's profile
		/// </summary>
		/// <param name="writer">The HtmlTextWriter to use</param>
		private void WriteUserProfilePage(System.Web.UI.HtmlTextWriter writer) {
			// The header is an outer table whose top row holds an inner table of three cells: back
			// link, centered title, and a 100-pixel spacer that balances the 100-pixel back cell
			// so the title stays centered.
			writer.Write("<table width=\"100%\" cellspacing=\"0\" border=\"0\" cellpadding=\"0\">");
			writer.Write("<tr id=\"trHeaderTop\">");

			writer.Write("<td class=\"" + mlCssClasses.Header.RowTop + "\">");
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
			writer.Write("<tr>");
			writer.Write("<td width=\"100\">");
			// back link
			Image imgBack = new Image();
			// The mouseover and mouseout handlers swap the image source between the normal and
			// hover pictures to give a rollover effect.
			imgBack.ImageUrl = this.mlImageUrls.Miscellaneous.BackButton;
			imgBack.Attributes.Add("onmouseover", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton_hover + "'");
			imgBack.Attributes.Add("onmouseout", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton + "'");

			HyperLink hlBack = new HyperLink();
			hlBack.Controls.Add(imgBack);
						
			// The back link keeps the same page and every query parameter except the profile
			// selector "upp".
			QueryString qsUrlBack = QueryString.FromCurrent();
			qsUrlBack.Remove(this.mlQueryStringPrefix + "upp");
			
			String urlTopID = "";
			// With smart bookmarks on, the fragment makes the browser jump to the anchor named
			// ClientBaseID + "top". For example, a ClientBaseID of "d1" gives "#d1top". With them
			// off, urlTopID stays empty and adds nothing. The same suffix is reused on the PM link
			// below.
			if (this.mlEnableSmartBookmarks.Value) {
				urlTopID = "#" + this.ClientBaseID + "top";
			}
			
			// AbsolutePath carries no query, so the query text of qsUrlBack and then the optional
			// fragment are appended to it.
			hlBack.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsUrlBack.ToString() + urlTopID;
			hlBack.RenderControl(writer);
			writer.Write("</td>");

			writer.Write("<td align=\"middle\">");

			Label lblTitle = new Label();
			lblTitle.Text = "User Profile";
			lblTitle.CssClass = this.mlCssClasses.Header.PageTitle;
			lblTitle.RenderControl(writer);
			
			writer.Write("</td>");
			writer.Write("<td width=\"100\">&nbsp;</td>");
			writer.Write("</tr>");
			writer.Write("</table>");
			writer.Write("</td>");
			writer.Write("</tr>");

			writer.Write("<tr id=\"trHeaderBottom\">");
			writer.Write("<td  colspan=\"3\" class=\"" + mlCssClasses.Header.RowBottom + "\">");
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");
			writer.Write("</tr></table>");

			writer.Write("</td>");
			writer.Write("</tr>");
			writer.Write("</table></td></tr>");
			writer.Write("</table>");
			
			// load user info
			QueryString qs = QueryString.FromCurrent();
			// TryParse leaves intUserID at 0 when "upp" is missing or not a number, for example
			// "abc". The parsed int, not the raw string, is what is placed in the SQL text below.
			String sUserID = qs[this.mlQueryStringPrefix + "upp"];
			int intUserID = 0;
			Int32.TryParse(sUserID, out intUserID);
			// Because of the INNER JOIN, a user whose UserTypeID has no matching row in the type
			// table is returned as no row at all, and so is reported as not found.
			DataTable dtResult = this.dbCommand.FillDataTable("SELECT u.*, ut.Title AS UserType FROM Syvivik_Discussions_DUser AS u INNER JOIN Syvivik_Discussions_DUser_Type AS ut ON u.UserTypeID = ut.ID WHERE u.ID = " + intUserID);
			// The row is taken from the filled DataTable before End is called, so it stays usable
			// after the command is finished.
			DataRow drUser = dtResult.Rows.Count > 0 ? dtResult.Rows[0] : null;
			this.dbCommand.End();
			
			if (drUser == null) {
				writer.Write("<span style=\"color:Red;\">User not found</span>");
				// Returning here leaves the header already written, so the page shows the header
				// followed by only this message.
				return;
			}

			// check values
			String Nickpic = drUser.IsNull("Nickpic") ? "" : (String)drUser["Nickpic"];
			// Each database null is replaced by a display default. A null RegisterTime becomes
			// DateTime.MinValue, which is tested again further down to print "unknown".
			String Nickname = drUser.IsNull("Nickname") ? "No Name" : (String)drUser["Nickname"];
			String UserType = drUser.IsNull("UserType") ? "unknown" : (String)drUser["UserType"];
			DateTime RegisterTime = drUser.IsNull("RegisterTime") ? DateTime.MinValue : (DateTime)drUser["RegisterTime"];
			int UserTypeID = drUser.IsNull("UserTypeID") ? 0 : (int)drUser["UserTypeID"];
			// The UserAdmin flag is used only to pick the logo instead of the default picture when
			// the user has no nickpic.
			bool UserAdmin = UserTypeID == 1;
			
			// get counts (in two queries...there's too much SQL noise to do it in one @_@)
			String sqlTopicCount = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts WHERE UserID = " + intUserID + " AND IsDiscussionStart = 1";
			// Topics are posts with IsDiscussionStart = 1, and replies are the remaining posts.
			// Under SQL's three-valued logic, a row whose IsDiscussionStart is NULL satisfies
			// neither condition and is counted in neither total.
			String sqlReplyCount = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts WHERE UserID = " + intUserID + " AND NOT IsDiscussionStart = 1";

			// COUNT always returns one row, so a user with no posts gets 0 for both counts. Both
			// scalars share one dbCommand session, which is closed by the End that follows.
			int TopicCount = Convert.ToInt32(this.dbCommand.ExecuteScalar(sqlTopicCount));
			int ReplyCount = Convert.ToInt32(this.dbCommand.ExecuteScalar(sqlReplyCount));

			this.dbCommand.End();
			
			// controls
			Image imgNickpic = new Image();
			Label lblNickname = new Label();
			Label lblRegisterTime = new Label();
			Label lblTopicCount = new Label();
			Label lblReplyCount = new Label();
			Label lblUserType = new Label();
			HyperLink hlSendPersonalMessage = new HyperLink();

			// set values
			imgNickpic.ImageUrl = String.IsNullOrEmpty(Nickpic) ? UserAdmin ? this.mlImageUrls.Miscellaneous.DiscussionsLogo : this.mlImageUrls.Miscellaneous.DefaultUser : Folders.GetNickpicFolderUrl(this.mlNickpicFolderUrl) + "/" + Nickpic;
			// The nickname and user type are HTML-encoded here because a Label writes its Text
			// into the page without encoding it.
			lblNickname.Text = HttpUtility.HtmlEncode(Nickname);
			// DateTime.MinValue is the marker for a missing time. Any other value prints as year,
			// abbreviated month name and two-digit day.
			lblRegisterTime.Text = RegisterTime == DateTime.MinValue ? "unknown" : RegisterTime.ToString("yyyy-MMM-dd");
			lblTopicCount.Text = TopicCount.ToString();
			lblReplyCount.Text = ReplyCount.ToString();
			lblUserType.Text = HttpUtility.HtmlEncode(UserType);
			
			// create the send personal message link
			QueryString qsSendPM = QueryString.FromCurrent();
			// The PM link keeps the current query, including "upp", drops any "pmr" and adds "pmw"
			// set to the profile's user ID.
			qsSendPM.Remove(this.mlQueryStringPrefix + "pmr");
			qsSendPM.Add(this.mlQueryStringPrefix + "pmw", intUserID.ToString());

			// The Page handler's Request is the same request as HttpContext.Current.Request that
			// the back link uses.
			hlSendPersonalMessage.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qsSendPM.ToString() + urlTopID;
			hlSendPersonalMessage.Text = "PM " + HttpUtility.HtmlEncode(Nickname);
			hlSendPersonalMessage.CssClass = this.mlCssClasses.User.SendPersonalMessageLink;

			// Whether the link shows depends on Access.PMCanWrite for the viewing user, not for
			// the profiled user. A link with Visible false renders nothing.
			hlSendPersonalMessage.Visible = Syvivik.Discussions.Access.PMCanWrite(this.dUser, this.mlConfig);
			
			// up-type links
			HyperLink hlUTStandard = new HyperLink();
			HyperLink hlUTModerator = new HyperLink();
			HyperLink hlUTAdmin = new HyperLink();
			
			// Each type link calls the client-side ChangeUserType with the control's base ID, the
			// type name and the profiled user's ID. The "return false" stops the browser from
			// following the href.
			hlUTStandard.Text = "Standard";
			hlUTStandard.NavigateUrl = "http://";	// use javascript to change this
			hlUTModerator.Text = "Moderator";
			hlUTModerator.NavigateUrl = "http://";	// use javascript to change this
			hlUTAdmin.Text = "Administrator";
			hlUTAdmin.NavigateUrl = "http://";		// use javascript to change this

			hlUTStandard.Attributes.Add("onclick", "ml.Discussions.ChangeUserType('" + this.ClientBaseID + "','Standard'," + intUserID + "); return false;");
			hlUTModerator.Attributes.Add("onclick", "ml.Discussions.ChangeUserType('" + this.ClientBaseID + "','Moderator'," + intUserID + "); return false;");
			hlUTAdmin.Attributes.Add("onclick", "ml.Discussions.ChangeUserType('" + this.ClientBaseID + "','Administrator'," + intUserID + "); return false;");

			// Only the link for the profile's current type is disabled and loses its underline.
			// The type title from the database is compared by exact, case-sensitive match, so a
			// title matching none of the three branches leaves all three links active.
			if (UserType == "Standard") {
				// disable up-Standard link
				hlUTStandard.Attributes.Add("disabled", "disabled");
				// An empty NavigateUrl makes the HyperLink render without an href, so the disabled
				// link cannot be followed.
				hlUTStandard.NavigateUrl = "";
				hlUTStandard.Style.Add(HtmlTextWriterStyle.TextDecoration, "none");
			} else if (UserType == "Moderator") {
				// disable up-Moderator link
				hlUTModerator.Attributes.Add("disabled", "disabled");
				hlUTModerator.NavigateUrl = "";
				hlUTModerator.Style.Add(HtmlTextWriterStyle.TextDecoration, "none");
			} else if (UserType == "Admin") {
				// disable up-Administrator link
				hlUTAdmin.Attributes.Add("disabled", "disabled");
				hlUTAdmin.NavigateUrl = "";
				hlUTAdmin.Style.Add(HtmlTextWriterStyle.TextDecoration, "none");
			}

			// set created placeholder
			PlaceHolder phChangeUserType = new PlaceHolder();
			// The placeholder groups the three links, separated by non-breaking spaces, so they
			// can be rendered as one unit in the admin row.
			phChangeUserType.Controls.Add(hlUTStandard);
			phChangeUserType.Controls.Add(new LiteralControl("&nbsp;"));
			phChangeUserType.Controls.Add(hlUTModerator);
			phChangeUserType.Controls.Add(new LiteralControl("&nbsp;"));
			phChangeUserType.Controls.Add(hlUTAdmin);
			
			// render the part!
			writer.Write("<table cellpadding=\"4\" cellspacing=\"0\">");
			// The profile body has a picture cell on the left and, on the right, a nested
			// two-column table of captions and values, one row per field.
			writer.Write("<tr>");
			writer.Write("<td valign=\"top\">");
			imgNickpic.RenderControl(writer);
			writer.Write("</td>");

			writer.Write("<td valign=\"top\">");
			writer.Write("<table>");
			
			// first set
			writer.Write("<tr><td>Nickname</td><td>");
			lblNickname.RenderControl(writer);
			writer.Write("</td></tr>");

			// second set
			writer.Write("<tr><td>User type</td><td>");
			lblUserType.RenderControl(writer);
			writer.Write("</td></tr>");

			// third set
			writer.Write("<tr><td>Register time</td><td>");
			lblRegisterTime.RenderControl(writer);
			writer.Write("</td></tr>");

			// fourth set
			writer.Write("<tr><td>Topic count</td><td>");
			lblTopicCount.RenderControl(writer);
			writer.Write("</td></tr>");

			// fifth set
			writer.Write("<tr><td>Reply count</td><td>");
			lblReplyCount.RenderControl(writer);
			writer.Write("</td></tr>");

			// sixth set
			writer.Write("<tr><td>&nbsp;</td><td>");
			hlSendPersonalMessage.RenderControl(writer);
			writer.Write("</td></tr>");

			// seventh set
			if (this.dUser.IsAdmin) {
				// The type-change row appears only when the viewer is an admin. On their own
				// profile, an admin sees a notice in place of the links.
				if (intUserID == this.dUser.UserID) {
					writer.Write("<tr><td colspan=\"2\">&nbsp;</td></tr>");
					writer.Write("<tr><td>Change to</td><td><span style=\"color:Red;\">You cannot change your own user type</span></td></tr>");
				} else {
					writer.Write("<tr><td colspan=\"2\">&nbsp;</td></tr>");
					writer.Write("<tr><td>Change to</td><td>");
					phChangeUserType.RenderControl(writer);
					writer.Write("</td></tr>");
				}
			}
			writer.Write("</table>");
			writer.Write("</td>");

			writer.Write("</tr>");
			writer.Write("</table>");
		}
		
		/// <summary>
		/// Produces HTML for the edit profile page
		/// </summary>
		/// <param name="writer">The HtmlTextWriter to use</param>
		private void WriteUserEditProfilePage(System.Web.UI.HtmlTextWriter writer) {
			// a post back that failed its checks keeps what the user entered
			if (!((Page)HttpContext.Current.Handler).IsPostBack) {
				// On the first request, the fields are filled from the signed-in user's stored
				// settings. The signature goes in through the editor's mlHtml property.
				_tbProfileUsername.Text = this.dUser.Nickname;
				_tbProfileEmail.Text = this.dUser.Email;
				_chkProfileNotifyOnReplyToOwnPosts.Checked = this.dUser.NotifyOnReplyToOwnPosts;
				_chkProfileNotifyOnReceivePersonalMessage.Checked = this.dUser.NotifyOnReceivePersonalMessage;
				_chkProfileRememberUsername.Checked = this.dUser.RememberUsername;
				_chkProfileRememberPassword.Checked = this.dUser.RememberPassword;
				_tbProfileSignature.mlHtml = this.dUser.Signature;
			}
			
			// This named anchor, ClientBaseID + "register", lets links jump straight to the form.
			writer.Write("<a name=\"" + this.ClientBaseID + "register\"></a>");
			writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");

			writer.Write("<tr><td colspan=\"2\" align=\"center\" class=\"" + mlCssClasses.Header.RowBottom + "\"><span style=\"font-size:16px;\">Profile</span></td></tr>");

			// validation summary
			if (((Page)HttpContext.Current.Handler).IsPostBack && !((Page)HttpContext.Current.Handler).IsValid) {
				// This branch is reached only on a post back whose validation failed. The && means
				// IsValid is read only when IsPostBack is true. The summary is made visible right
				// before it is rendered.
				writer.Write("<tr><td colspan=\"2\">");
				_valProfileSummary.Visible = true;
				_valProfileSummary.RenderControl(writer);
				writer.Write("</td></tr>");
			}
			
			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Username</td>");
			writer.Write("		<td align=\"left\">");
			_tbProfileUsername.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Password</td>");
			writer.Write("		<td align=\"left\">");
			_tbProfilePassword.RenderControl(writer);
			// The keep-unchanged hint is written only when dUser.IsLoggedIn is true. A visitor who
			// is not signed in sees the two password boxes with no note.
			if (this.dUser.IsLoggedIn) {
				writer.Write("&nbsp;<span style=\"font-size:10px;color:#999;\">(leave password fields empty to keep passwords unchanged)</span>");
			}
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Password</td>");
			writer.Write("		<td align=\"left\">");
			// The second password row renders a separate box, _tbProfilePasswordControl, under the
			// same caption.
			_tbProfilePasswordControl.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Email</td>");
			writer.Write("		<td align=\"left\">");
			_tbProfileEmail.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Nickpic</td>");
			writer.Write("		<td align=\"left\">");
			// The current picture appears beside the upload control only when the user already has
			// a nickpic. Its URL follows the same folder-plus-file rule as the profile page.
			if (!String.IsNullOrEmpty(this.dUser.Nickpic)) {
				Image img = new Image();
				img.ImageUrl = Folders.GetNickpicFolderUrl(this.mlNickpicFolderUrl) + "/" + this.dUser.Nickpic;
				img.CssClass = mlCssClasses.User.Nickpic;
				img.RenderControl(writer);
			}
			_fuProfileNickpic.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Get notified on reply to own posts</td>");
			writer.Write("		<td align=\"left\">");
			_chkProfileNotifyOnReplyToOwnPosts.RenderControl(writer);
			writer.Write("&nbsp;<span style=\"font-size:10px;color:#999;\">(only works if you specify an email address)</span>");
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Get notified on receiving a PM</td>");
			writer.Write("		<td align=\"left\">");
			_chkProfileNotifyOnReceivePersonalMessage.RenderControl(writer);
			writer.Write("&nbsp;<span style=\"font-size:10px;color:#999;\">(only works if you specify an email address)</span>");
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Remember my username</td>");
			writer.Write("		<td align=\"left\">");
			_chkProfileRememberUsername.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">Remember my password</td>");
			writer.Write("		<td align=\"left\">");
			_chkProfileRememberPassword.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\">signature</td>");
			writer.Write("		<td align=\"left\">");
			_tbProfileSignature.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("<tr>");
			writer.Write("		<td align=\"right\" style=\"padding-top:20px;\">&nbsp;</td>");
			writer.Write("		<td align=\"left\">");
			_btnProfileSave.RenderControl(writer);
			writer.Write("			&nbsp;&nbsp;");
			_btnProfileCancel.RenderControl(writer);
			writer.Write("		</td>");
			writer.Write("</tr>");

			writer.Write("</table>");
		}
		
		/// <summary>
		/// Produces HTML for displaying a personal messages
		/// </summary>
		/// <param name="writer">The HtmlTextWriter to use</param>
		private void WritePersonalMessagesList(System.Web.UI.HtmlTextWriter writer) {
			// This fragment suffix is added to the redirect after a delete, the back link and each
			// title link, but not to the delete links.
			String urlTopID = "";
			if (this.mlEnableSmartBookmarks.Value) {
				urlTopID = "#" + this.ClientBaseID + "top";
			}
			
			// check for message delete
			String sPMDelete = ((Page)HttpContext.Current.Handler).Request.QueryString[mlQueryStringPrefix + "pmd"];
			// The delete is handled before any output is written. A non-numeric "pmd" parses to 0.
			// The WHERE clause also requires TargetUserID to equal the signed-in user's ID, so
			// only messages addressed to that user can match.
			if (sPMDelete != null) {
				// delete it!
				int ID = 0;
				Int32.TryParse(sPMDelete, out ID);
				this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_PersonalMessages WHERE ID = " + ID + " AND TargetUserID = " + this.dUser.UserID);
				this.dbCommand.End();
				
				QueryString qsForDelete = QueryString.FromCurrent();
				// The redirect goes back to the same URL without "pmd", so reloading the page does
				// not repeat the delete and the list is built fresh. Response.Redirect with one
				// argument ends the response, so the rest of this method does not run on that
				// request.
				qsForDelete.Remove(this.mlQueryStringPrefix + "pmd");
				
				// update current content
				((Page)HttpContext.Current.Handler).Response.Redirect(((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qsForDelete.ToString() + urlTopID);
			}

			// do the normal page output
			DataTable personalMessages = GetPersonalMessages(this.dUser.UserID);
			// The unread count is taken in a first pass over the rows so it can be shown in the
			// header before the list. Viewed is cast straight to bool, so every row must hold a
			// value there.
			int unviewedMessageCount = 0;

			foreach (DataRow row in personalMessages.Rows) {
				// For example, rows with Viewed values false, true and false give 2, which shows
				// "(2 new messages)". A count of exactly 1 gives "(1 new message)", and 0 gives
				// "(0 new messages)".
				if (!(bool)row["Viewed"]) ++unviewedMessageCount;
			}

			writer.Write("<table width=\"100%\" cellspacing=\"0\" border=\"0\" cellpadding=\"0\">");
			writer.Write("<tr id=\"trHeaderTop\">");

			writer.Write("<td class=\"" + mlCssClasses.Header.RowTop + "\">");
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
			writer.Write("<tr>");
			writer.Write("<td width=\"100\">");

			// back to main
			Image imgBack = new Image();
			imgBack.ImageUrl = this.mlImageUrls.Miscellaneous.BackButton;
			imgBack.Attributes.Add("onmouseover", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton_hover + "'");
			imgBack.Attributes.Add("onmouseout", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton + "'");

			HyperLink hlBack = new HyperLink();
			hlBack.Controls.Add(imgBack);
			// The back link drops the list selector "pml" and keeps the other parameters.
			QueryString qsUrlBack = QueryString.FromCurrent();
			qsUrlBack.Remove(this.mlQueryStringPrefix + "pml");
			hlBack.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsUrlBack.ToString() + urlTopID;
			hlBack.RenderControl(writer);

			writer.Write("</td>");

			writer.Write("<td align=\"middle\">");

			Label lblPersonalMessages = new Label();
			lblPersonalMessages.Text = "Personal Messages";
			lblPersonalMessages.CssClass = this.mlCssClasses.Header.PageTitle;
			lblPersonalMessages.RenderControl(writer);

			writer.Write("</td>");
			writer.Write("<td width=\"100\">&nbsp;</td>");
			writer.Write("</tr>");
			writer.Write("</table>");
			writer.Write("</td>");
			writer.Write("</tr>");

			writer.Write("<tr id=\"trHeaderBottom\">");
			writer.Write("<td  colspan=\"3\" class=\"" + mlCssClasses.Header.RowBottom + "\">");
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\"><tr>");

			writer.Write("<td id=\"tdMessageCount\" align=\"right\">");

			Label lblMessageCount = new Label();
			// The label picks "message" only for a count of exactly 1 and "messages" for every
			// other count, including 0.
			lblMessageCount.Text = "(" + unviewedMessageCount.ToString() + " new " + (unviewedMessageCount == 1 ? "message" : "messages") + ")";
			lblMessageCount.RenderControl(writer);

			writer.Write("</td>");
			writer.Write("</tr></table>");

			writer.Write("</td>");
			writer.Write("</tr>");

			writer.Write("</table></td></tr>");
			writer.Write("</table>");
			
			writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
			writer.Write("<tr id=\"trSpacer\"><td colspan=\"3\" align=\"center\" style=\"height:3px\"></td></tr>");
			
			QueryString qsForLink = QueryString.FromCurrent();
			// qsForLink is built once outside the loop because every delete link uses the same
			// base query and differs only in the appended ID.
			foreach (DataRow row in personalMessages.Rows) {
				// Sender fields may be null: a missing nickname shows as "Anonymous" and a missing
				// picture becomes "". ID, Title, Timestamp and Viewed are cast directly and must
				// be present.
				int UserTypeID = row.IsNull("SourceUserTypeID") ? 0 : (int)row["SourceUserTypeID"];
				bool UserAdmin = UserTypeID == 1;

				String Nickname = row.IsNull("SourceNickname") ? "Anonymous" : (String)row["SourceNickname"];
				String Nickpic = row.IsNull("SourceNickpic") ? "" : (String)row["SourceNickpic"];

				int ID = (int)row["ID"];
				String Title = (String)row["Title"];
				DateTime Timestamp = (DateTime)row["Timestamp"];
				bool Viewed = (bool)row["Viewed"];
				String Body = row.IsNull("Body") ? null : (String)row["Body"];

				// controls
				Image imgNickpic = new Image();
				Label lblFrom = new Label();
				Label lblTimestamp = new Label();
				Image imgStatus = new Image();
				HyperLink hlTitle = new HyperLink();


				// set values
				imgNickpic.ImageUrl = Nickpic == "" ? UserAdmin ? this.mlImageUrls.Miscellaneous.DiscussionsLogo : this.mlImageUrls.Miscellaneous.DefaultUser : Folders.GetNickpicFolderUrl(mlNickpicFolderUrl) + "/" + Nickpic;
				// The picture rule matches the profile page. The test for "" covers null as well,
				// because a null SourceNickpic was already mapped to "".
				imgNickpic.CssClass = mlCssClasses.User.Nickpic;
				lblFrom.Text = HttpUtility.HtmlEncode(Nickname);
				lblTimestamp.Text = Timestamp.ToString("dd-MMM-yyyy HH:mm");

				// link
				hlTitle.Text = HttpUtility.HtmlEncode(Title);
				hlTitle.CssClass = mlCssClasses.PersonalMessages.TitleLink;

				// create the personal message link
				QueryString qsPersonalMessage = QueryString.FromCurrent();
				// The title link swaps "pml" for "pmr" set to this message's ID, which moves from
				// the list to that message.
				qsPersonalMessage.Remove(this.mlQueryStringPrefix + "pml");
				qsPersonalMessage.Add(this.mlQueryStringPrefix + "pmr", ID.ToString());

				hlTitle.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qsPersonalMessage.ToString() + urlTopID;

				// status image
				imgStatus.ImageUrl = Viewed ? this.mlImageUrls.PersonalMessages.PersonalMessagesOld : this.mlImageUrls.PersonalMessages.PersonalMessagesNew;
				
				// delete button
				_hplPMDelete.ToolTip = "Delete";
				// _hplPMDelete is one shared control reused for every row. Its properties are
				// overwritten on each pass and rendered at once, so each row's markup carries its
				// own ID.
				_hplPMDelete.ImageUrl = this.mlImageUrls.PersonalMessages.PersonalMessagesDelete;
				// The delete URL is the base query text followed by "&" and the prefixed "pmd"
				// key. For example, ID 42 adds "&" + prefix + "pmd=42". No fragment is added to
				// it.
				_hplPMDelete.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qsForLink.ToString() + "&" + mlQueryStringPrefix + "pmd=" + ID;
				
				// write the whole thing
				writer.Write("<tr>");
				// Each message takes one outer row. The picture sits on the left, and a nested
				// table to its right holds the sender, time, status icon and delete link on top,
				// with the title link underneath.
				writer.Write("	<td align=\"center\" style=\"border-bottom:dotted 1px #aaa;\">");
				imgNickpic.RenderControl(writer);
				writer.Write("	</td>");
				writer.Write("	<td colspan=\"2\" style=\"border-bottom:dotted 1px #aaa;\">");
				writer.Write("		<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
				writer.Write("			<tr>");
				writer.Write("				<td>");
				writer.Write("From&nbsp;");
				lblFrom.RenderControl(writer);
				writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
				lblTimestamp.RenderControl(writer);
				writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
				imgStatus.RenderControl(writer);
				writer.Write("				</td>");
				writer.Write("				<td align=\"right\" style=\"padding-right:8px\">");
				_hplPMDelete.RenderControl(writer);
				writer.Write("				</td>");
				writer.Write("			</tr>");
				writer.Write("			<tr>");
				writer.Write("				<td colspan=\"2\">");
				hlTitle.RenderControl(writer);
				writer.Write("				</td>");
				writer.Write("			</tr>");
				writer.Write("		</table>");
				writer.Write("	</td>");
				writer.Write("</tr>");
			}
			writer.Write("</table>");
		}
	}
}
