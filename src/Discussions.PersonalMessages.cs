/*
 * Renders the personal-message views of the Discussions control: a read view for one message
 * addressed to the current user, and a compose form addressed to another user. Each view reads a
 * numeric ID from the query string under mlQueryStringPrefix, queries the database through the
 * shared dbCommand and calls dbCommand.End. It then writes table markup straight to the
 * HtmlTextWriter, rendering child controls in place between the raw strings. The read view also
 * flags the message as viewed and builds links that rewrite the current query string: pmr is
 * swapped for pmw in the reply link, and for pml=1 in the back link.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Configuration;
using System.Xml.Serialization;


namespace Syvivik
{
	public partial class Discussions : WebControl
	{
		#region Personal messages

		/// <summary>
		/// The message is looked up by the pmr ID together with the current dUser as its target, so
		/// an ID belonging to another user's message returns no row and the page shows
		/// placeholders.
		/// </summary>
		private void WritePersonalMessagesRead(HtmlTextWriter writer)
		{
			string urlTopID = mlEnableSmartBookmarks.Value ? "#" + ClientBaseID + "top" : "";
			string pmr = ((Page)HttpContext.Current.Handler).Request.QueryString[mlQueryStringPrefix + "pmr"];
			int pmrId = 0;
			// A missing or non-numeric pmr leaves pmrId at 0, because TryParse writes 0 on
			// failure.
			int.TryParse(pmr, out pmrId);
			string sql = "";
			sql += @"SELECT pm.*, u.ID AS SourceUserID, u.Nickname AS SourceNickname, u.Nickpic AS SourceNickpic";
			sql += @" FROM Syvivik_Discussions_PersonalMessages AS pm";
			// LEFT JOIN keeps the message even without a matching sender row; the Source* columns
			// are then null and take the defaults below.
			sql += @" LEFT JOIN Syvivik_Discussions_DUser AS u on pm.SourceUserID = u.ID";
			sql += @" WHERE pm.ID = " + pmrId + " AND pm.TargetUserID = " + dUser.UserID;
			DataTable data = dbCommand.FillDataTable(sql);
			// With no match, NewRow supplies an empty row that has the table's columns, so every
			// IsNull check is true and the fallbacks ("No Name", "No Title", "No Message",
			// DateTime.MinValue) are used instead of an exception.
			DataRow row = data.Rows.Count > 0 ? data.Rows[0] : data.NewRow();
			int sourceUserId = row.IsNull("SourceUserID") ? 0 : (int)row["SourceUserID"];
			string sourceNickpic = row.IsNull("SourceNickpic") ? "" : (string)row["SourceNickpic"];
			string sourceNickname = row.IsNull("SourceNickname") ? "No Name" : (string)row["SourceNickname"];
			DateTime timestamp = row.IsNull("Timestamp") ? DateTime.MinValue : (DateTime)row["Timestamp"];
			string title = row.IsNull("Title") ? "No Title" : (string)row["Title"];
			string body = row.IsNull("Body") ? "No Message" : (string)row["Body"];
			// get post count
			string sqlStarts = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts WHERE UserID = " + sourceUserId + " AND IsDiscussionStart = 1";
			// Thread starts and replies are counted by the sender's UserID; when there is no
			// sender, sourceUserId is 0.
			string sqlReplies = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts WHERE UserID = " + sourceUserId + " AND NOT IsDiscussionStart = 1";
			int countStarts = Convert.ToInt32(dbCommand.ExecuteScalar(sqlStarts));
			int countReplies = Convert.ToInt32(dbCommand.ExecuteScalar(sqlReplies));
			// set message as viewed
			dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_PersonalMessages SET Viewed = 1 WHERE ID = " + pmrId + " AND TargetUserID = " + dUser.UserID);
			// All database work for this view happens before this call; the rendering below uses
			// only the locals read above.
			dbCommand.End();
			// get user info image for left
			Image imgSourceUser = new Image();
			Label lblSourceNickname = new Label();
			Label lblTimestamp = new Label();
			Literal ltlBody = new Literal();
			HyperLink hlSendPersonalMessage = new HyperLink();
			// An empty nickpic falls back to the default user image; otherwise the file name is
			// joined to the nickpic folder URL with a slash.
			imgSourceUser.ImageUrl = sourceNickpic == "" ? mlImageUrls.Miscellaneous.DefaultUser : Discussions.Folders.GetNickpicFolderUrl(mlNickpicFolderUrl) + "/" + sourceNickpic;
			lblSourceNickname.Text = HttpUtility.HtmlEncode(sourceNickname);
			lblTimestamp.Text = timestamp.ToString(mlDateTimeFormat);
			ltlBody.Text = body;
			hlSendPersonalMessage.Text = "PM " + HttpUtility.HtmlEncode(sourceNickname);
			// Reply link: a copy of the current query string with pmr removed and pmw set to the
			// sender's ID, so a page showing message 7 from user 12 links to the same path with
			// pmw=12; the top anchor is appended only when smart bookmarks are on.
			QueryString qs = QueryString.FromCurrent();
			qs.Remove(mlQueryStringPrefix + "pmr");
			qs.Add(mlQueryStringPrefix + "pmw", sourceUserId.ToString());
			hlSendPersonalMessage.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qs.ToString() + urlTopID;
			//---------------------------
			//         HTML
			//---------------------------
			writer.Write(@"<table width=""100%"" cellspacing=""0"" border=""0"" cellpadding=""0"">");
			// topbar
			writer.Write(@"<tr id=""trHeaderTop"">");
			writer.Write(@"<td class=""" + mlCssClasses.Header.RowTop + @""">");
			// topbar - left back
			writer.Write(@"<table width=""100%"" cellpadding=""0"" cellspacing=""0"" border=""0"">");
			writer.Write(@"<tr>");
			writer.Write(@"<td width=""100"">");
			Image img = new Image();
			img.ImageUrl = mlImageUrls.Miscellaneous.BackButton;
			// The two handlers swap the image between the normal and hover back-button URLs on
			// mouse over and out.
			img.Attributes.Add("onmouseover", "this.src='" + mlImageUrls.Miscellaneous.BackButton_hover + "'");
			img.Attributes.Add("onmouseout", "this.src='" + mlImageUrls.Miscellaneous.BackButton + "'");
			HyperLink back = new HyperLink();
			back.Controls.Add(img);
			// A fresh copy is taken because the earlier qs already carries pmw; the back link
			// instead replaces pmr with pml=1.
			qs = QueryString.FromCurrent();
			qs.Remove(mlQueryStringPrefix + "pmr");
			qs.Add(mlQueryStringPrefix + "pml", "1");
			back.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qs.ToString() + urlTopID;
			back.RenderControl(writer);
			writer.Write(@"</td>");
			// topbar - middle
			writer.Write(@"<td align=""middle"">");
			Label lblTitle = new Label();
			lblTitle.Text = "Personal Message";
			lblTitle.CssClass = mlCssClasses.Header.PageTitle;
			lblTitle.RenderControl(writer);
			writer.Write(@"</td>");
			// topbar - right blank
			writer.Write(@"<td width=""100"">&nbsp;</td>");
			writer.Write(@"</tr>");
			writer.Write(@"</table>");
			writer.Write(@"</td>");
			writer.Write(@"</tr>");
			// topbar link - title
			writer.Write(@"<tr id=""trHeaderBottom"">");
			writer.Write(@"<td  colspan=""3"" class=""" + mlCssClasses.Header.RowBottom + @""">");
			writer.Write(@"<table width=""100%"" cellpadding=""0"" cellspacing=""0"" border=""0""><tr>");
			writer.Write(@"<td align=""center"">");
			Label lblPMTitle = new Label();
			// Title and nickname text are HTML-encoded before being placed in Labels.
			lblPMTitle.Text = HttpUtility.HtmlEncode(title);
			lblPMTitle.RenderControl(writer);
			writer.Write(@"</td>");
			writer.Write(@"</tr></table>");
			writer.Write(@"</td>");
			writer.Write(@"</tr>");
			writer.Write(@"</table></td></tr>");
			writer.Write(@"</table>");
			// left postbits
			writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"" border=""0"">");
			// spacer
			writer.Write(@"<tr id=""trSpacer""><td colspan=""2"" style=""height:3px""></td></tr>");
			writer.Write(@"<tr id=""trSourceAndMessage"">");
			writer.Write(@"	<td id=""tdSource"" align=""center"" valign=""top"" width=""150"">");
			// The left column shows the sender's info block from DUser.GetUserInfoAsHtml for
			// sourceUserId, which is 0 when the sender is unknown.
			DUser.GetUserInfoAsHtml(this, sourceUserId, true).RenderControl(writer);
			writer.Write(@"	</td>");
			writer.Write(@"	<td id=""tdMessage"" valign=""top"">");
			writer.Write(@"		<table width=""100%"" border=""0"" cellpadding=""0"" cellspacing=""0"">");
			writer.Write(@"			<tr><td>From ");
			lblSourceNickname.RenderControl(writer);
			writer.Write(@"			</td><td align=""right"">");
			lblTimestamp.RenderControl(writer);
			writer.Write(@"			</td></tr>");
			writer.Write(@"			<tr><td colspan=""2"" style=""height:3px;""></td></tr>");
			writer.Write(@"			<tr><td colspan=""2"">");
			ltlBody.RenderControl(writer);
			writer.Write(@"			</td></tr>");
			writer.Write(@"		</table>");
			writer.Write(@"	</td>");
			writer.Write(@"</tr>");
			writer.Write(@"</table>");
		}
		/// <summary>
		/// Renders the compose form for the user whose ID is in pmw; only the recipient's nickname
		/// is read from the database, and the form fields are existing control fields rendered in
		/// place.
		/// </summary>
		private void WritePersonalMessagesWrite(HtmlTextWriter writer)
		{
			string pmw = ((Page)HttpContext.Current.Handler).Request.QueryString[mlQueryStringPrefix + "pmw"];
			int pmwId = 0;
			// As in the read view, a missing or invalid pmw gives ID 0.
			int.TryParse(pmw, out pmwId);
			string sql = "SELECT * FROM Syvivik_Discussions_DUser WHERE ID = " + pmwId;
			DataTable data = dbCommand.FillDataTable(sql);
			dbCommand.End();
			// An unknown recipient produces an empty row, so the header reads "No Name" and the
			// form still renders.
			DataRow row = data.Rows.Count > 0 ? data.Rows[0] : data.NewRow();
			string nickname = row.IsNull("Nickname") ? "No Name" : (string)row["Nickname"];
			Label lblNickname = new Label();
			lblNickname.Text = HttpUtility.HtmlEncode(nickname);
			writer.Write(@"<table width=""100%"" cellpadding=""4"" cellspacing=""0"" border=""0"">");
			writer.Write(@"	<tr id=""trHeader"" class=""" + mlCssClasses.Header.RowBottom + @""">");
			writer.Write(@"		<td></td>");
			writer.Write(@"		<td>Send personal message to ");
			lblNickname.RenderControl(writer);
			writer.Write(@"		</td>");
			writer.Write(@"	</tr>");
			writer.Write(@"	<tr id=""trSourceAndMessage"">");
			writer.Write(@"		<td id=""tdSource"" valign=""top"">");
			// The recipient's info block fills the left column, with false passed here where the
			// read view passes true.
			DUser.GetUserInfoAsHtml(this, pmwId, false).RenderControl(writer);
			writer.Write(@"		</td>");
			writer.Write(@"		<td id=""tdMessage"" valign=""top"">");
			// The validation summary is made visible before rendering, so any validation messages
			// appear above the fields.
			_valPMWriteSummary.Visible = true;
			_valPMWriteSummary.RenderControl(writer);
			writer.Write(@"			<table width=""100"">");
			writer.Write(@"				<tr><td>Title</td></tr>");
			writer.Write(@"				<tr><td>");
			_tbPMTitle.RenderControl(writer);
			_valPMWriteTitle.RenderControl(writer);
			writer.Write(@"</td></tr>");
			writer.Write(@"				<tr><td>");
			// The body validator is rendered before its text box, unlike the title validator,
			// which follows _tbPMTitle.
			_valPMWriteBody.RenderControl(writer);
			_tbPMBody.RenderControl(writer);
			writer.Write(@"</td></tr>");
			writer.Write(@"				<tr><td><table width=""100%""><tr>");
			writer.Write(@"					<td align=""left"">");
			_btnPMSave.RenderControl(writer);
			writer.Write(@"</td>");
			writer.Write(@"					<td align=""right"">");
			_btnPMCancel.RenderControl(writer);
			writer.Write(@"</td>");
			writer.Write(@"				</tr></table></td></tr>");
			writer.Write(@"			</table>");
			writer.Write(@"		</td>");
			writer.Write(@"	</tr>");
			writer.Write(@"</table>");
		}

		#endregion Personal messages
	}
}
