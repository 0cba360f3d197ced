/*
 * Renders three HTML fragments for the discussions web control: a tree-style forum menu of
 * categories and discussions, the add-reply form, and the admin edit-post form. The menu loads
 * every category, reorders the rows, finds the deepest Level to size its column spans, and hands
 * the rows to WriteSmartForumMenu_writeCategory and WriteSmartForumMenu_writeDiscussionList. The
 * reply form checks reply access and the discussion's status in the database, then renders child
 * controls kept in fields (validators, editors, captcha, checkbox, buttons). Forum mode and
 * Comments mode lay those controls out differently. The edit form reads a post id from the query
 * string and preloads the body editor from GetPost. All output goes straight into the given
 * HtmlTextWriter, so each AddAttribute call must come just before the RenderBeginTag it belongs
 * to.
 */
namespace Syvivik {
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.OleDb;
    using System.Net.Mail;
    using System.Web;
    using System.Web.Caching;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    public partial class Discussions : WebControl {
        /// <summary>
        /// Builds the menu as a div holding an outer one-cell table and an inner table (tblMenu):
        /// first a header row, then rows for uncategorized sticky discussions, root categories and
        /// uncategorized non-sticky discussions, in that order.
        /// </summary>
        private void WriteSmartForumMenu(HtmlTextWriter writer) {
            // Starts at 0, so an empty category table still ends with maxLevel 2 after the two
            // increments below.
            int maxLevel = 0;
            DataTable categories = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories");
            GetCategories_setCalculatedColumns(categories);
            // The table is passed by ref and may come back as a different instance, so the primary
            // key and the root view are set up only after this call.
            Utils.OrderDataTableRecursive(ref categories, "ID", "PID", "SortOrder");
            // Setting the key on the final table makes Rows.Find by ID work on the reordered rows
            // that are passed to the category writer.
            categories.PrimaryKey = new DataColumn[] { categories.Columns["ID"] };
            // Root categories are those with PID = 0, shown in SortOrder order; nested categories
            // are reached from these roots.
            DataView rootCategories = new DataView(categories, "PID = 0", "SortOrder", DataViewRowState.CurrentRows);
            DataTable discussions = GetDiscussions();
            foreach (DataRow rCategory in categories.Rows) {
                // A null Level counts as 0, so categories with no level never raise the depth.
                int level = rCategory.IsNull("Level") ? 0 : (int)rCategory["Level"];
                if (level > maxLevel) {
                    maxLevel = level;
                }
            }
            // Turns the deepest zero-based level into a column count; with a deepest Level of 2,
            // maxLevel becomes 3 here and 4 after the next line.
            maxLevel++;
            maxLevel++; // Replies/Topic count 
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientBaseID + "-divMenu");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ClientBaseID + "-divMenu");
            // A width of -1 or less leaves the div without an inline width.
            if (this.mlSmartForumMenuWidth > -1) {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, this.mlSmartForumMenuWidth + "px");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientBaseID + "-tdMenu");
                        writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                        writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "#ffffff");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientBaseID + "-tblMenu");
                            writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
                            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
                            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                            writer.RenderBeginTag(HtmlTextWriterTag.Table);
                            {
                                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientBaseID + "-trMenu-" + 0);
                                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                                {
                                    // The title cell spans the level columns plus two more; with
                                    // maxLevel 4 it spans 6 columns, followed by the topic, reply,
                                    // view, notify and spacer cells.
                                    int colSpan = maxLevel + 2;
                                    writer.AddAttribute(HtmlTextWriterAttribute.Colspan, colSpan.ToString());
                                    writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Menu.TitleColumn);
                                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                    {
                                        HyperLink linkForum = new HyperLink();
                                        linkForum.Text = mlForumName;
                                        // The home link gets the selected style only when no
                                        // discussion is open (DiscussionID 0).
                                        linkForum.CssClass = this.Params.DiscussionID == 0 ? mlCssClasses.Menu.HomeLink_selected : mlCssClasses.Menu.HomeLink;
                                        QueryString qs = QueryString.FromCurrent();
                                        // The query string is cleaned with the control's prefix
                                        // before it is appended to the current path, so the link
                                        // points back to this page.
                                        qs.Clean(mlQueryStringPrefix);
                                        // The current handler is cast to Page, so this throws if
                                        // the control is rendered under a handler that is not a
                                        // Page.
                                        linkForum.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qs.ToString();
                                        linkForum.RenderControl(writer);
                                        // Closes the title cell opened above; the count and notify
                                        // cells that follow are siblings in the same header row.
                                        writer.RenderEndTag();
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Menu.TopicCountColumn);
                                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                        {
                                            Image img = new Image();
                                            img.ImageUrl = mlImageUrls.Menu.TopicCount;
                                            img.ToolTip = "Topic Count";
                                            img.Style.Add(HtmlTextWriterStyle.MarginBottom, "1px");
                                            img.RenderControl(writer);
                                        }
                                        writer.RenderEndTag();
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Menu.ReplyCountColumn);
                                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                        {
                                            Image img = new Image();
                                            img.ImageUrl = mlImageUrls.Menu.ReplyCount;
                                            img.ToolTip = "Reply Count";
                                            img.Style.Add(HtmlTextWriterStyle.MarginBottom, "1px");
                                            img.RenderControl(writer);
                                        }
                                        writer.RenderEndTag();
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Menu.ViewCountColumn);
                                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                        {
                                            Image img = new Image();
                                            img.ImageUrl = mlImageUrls.Menu.ViewCount;
                                            img.ToolTip = "View Count";
                                            img.Style.Add(HtmlTextWriterStyle.MarginBottom, "1px");
                                            img.RenderControl(writer);
                                        }
                                        writer.RenderEndTag();
                                        writer.AddAttribute(HtmlTextWriterAttribute.Class, mlCssClasses.Menu.NotifyColumn);
                                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                        {
                                            Image img = new Image();
                                            img.ImageUrl = mlImageUrls.Menu.Notify;
                                            img.ToolTip = "Notify";
                                            img.Style.Add(HtmlTextWriterStyle.MarginBottom, "1px");
                                            img.RenderControl(writer);
                                        }
                                        writer.RenderEndTag();
                                        // A fixed 24px empty cell ends the header row.
                                        writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "24px");
                                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                                        writer.Write("&nbsp;");
                                        writer.RenderEndTag();
                                    }
                                    // Closes the header row; the rows written by the helpers below
                                    // go into tblMenu after it.
                                    writer.RenderEndTag();

                                    // One list is shared by every root category call, so state
                                    // added during one category's rendering is still there for the
                                    // next.
                                    ArrayList parentIDs = new ArrayList();
                                    {
                                        // Discussions with CategoryID 0 and Sticky set are listed
                                        // before all categories; ISNULL treats a null Sticky as 0,
                                        // so such rows count as non-sticky.
                                        DataView stickyDiscussions = new DataView(discussions, "CategoryID = 0 AND ISNULL(Sticky, 0) = 1", "ID", DataViewRowState.CurrentRows);
                                        // Uncategorized discussions are passed 0, 0 and "0" for
                                        // the numeric and path arguments that the category writer
                                        // would fill.
                                        WriteSmartForumMenu_writeDiscussionList(writer, stickyDiscussions, 0, 0, maxLevel, "0");

                                        foreach (DataRowView rCategory in rootCategories) {
                                            int categoryID = (int)rCategory["ID"];
                                            WriteSmartForumMenu_writeCategory(writer, categories, discussions, categoryID, parentIDs, maxLevel);
                                        }

                                        // Non-sticky uncategorized discussions come after every
                                        // category, so the two filters together cover each
                                        // CategoryID 0 discussion exactly once.
                                        DataView unstickyDiscussions = new DataView(discussions, "CategoryID = 0 AND ISNULL(Sticky, 0) = 0", "ID", DataViewRowState.CurrentRows);
                                        WriteSmartForumMenu_writeDiscussionList(writer, unstickyDiscussions, 0, 0, maxLevel, "0");
                                    }
                                }
                            }
                            // Closes, in order, tblMenu, the menu cell, the outer row, the outer
                            // table and the div.
                            writer.RenderEndTag();
                        }
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes either a message or the reply form, depending on access, mode and discussion
        /// status.
        /// </summary>
        private void WriteAddNewReply(HtmlTextWriter writer) {
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables for the prefixed "did" key.
            string sDiscussionID = HttpContext.Current.Request[mlQueryStringPrefix + "did"];
            int discussionID = 0;
            // An absent or non-numeric id leaves discussionID at 0, which Forum mode reports as a
            // missing discussion.
            Int32.TryParse(sDiscussionID, out discussionID);
            // The access check runs before any database query, so users who may not reply never
            // trigger a lookup.
            if (!Access.ReplyCanAdd(this.dUser, mlConfig)) {
                writer.Write("<span style=\"color:Red;\">Please login to reply</span>");
            }
            else {
                // Named anchor placed ahead of the form so the page can link to it.
                writer.Write("<a name=\"" + ClientBaseID + "add-new-reply\"></a>");
                if (mlMode == ModeEnum.Forum) {
                    if (discussionID == 0) {
                        writer.Write("<span style=\"color:Red;\">Discussion does not exists</span>");
                    }
                    else {
                        // COALESCE turns a null Status into "Open"; ExecuteScalar gives null when
                        // no row matches, which the next check reports. discussionID is an int, so
                        // only digits reach the SQL.
                        object discussionStatus = dbCommand.ExecuteScalar("SELECT COALESCE(Status, 'Open') FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);
                        dbCommand.End();
                        if (discussionStatus == null) {
                            writer.Write("<span style=\"color:Red;\">Discussion does not exists</span>");
                        }
                        else if ((string)discussionStatus == "Closed") {
                            writer.Write("<span style=\"color:Red;\">Discussion is closed</span>");
                        }
                        else {
                            ///////////////////////////////////////////////
                            // Header
                            {
                                writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");

                                writer.Write("<tr id=\"trHeader\" class=\"" + mlCssClasses.Header.RowBottom + "\">");
                                writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
                                {
                                    Label lbText = new Label();
                                    lbText.Text = "Add Reply";
                                    lbText.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
                                    lbText.RenderControl(writer);
                                }
                                writer.Write("</td>");
                                writer.Write("</tr>");

                                writer.Write("</table>");
                            }

                            {
                                // The summary validator is made visible before it renders so it
                                // appears above the form fields.
                                this._valAddNewReplySummary.Visible = true;
                                _valAddNewReplySummary.RenderControl(writer);
                            }
                            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
                            {
                                writer.Write("\t<tr id=\"trBody\">");
                                writer.Write("\t\t<td align=\"right\" style=\"width:100px;\">Body:");
                                _valAddNewReplyBody.RenderControl(writer);
                                writer.Write("</td>");
                                writer.Write("\t\t<td>");
                                _tbAddNewReplyBody.RenderControl(writer);
                                writer.Write("\t\t</td>");
                                writer.Write("\t</tr>");

                                // Anonymous users get a nickname field; logged-in users do not.
                                if (!dUser.IsLoggedIn) {
                                    writer.Write("\t<tr id=\"trNickname\">"
                                        + "\t\t<td align=\"right\" width=\"1\">Nickname:</td>"
                                        + "\t\t<td>");
                                    _tbAddNewReplyUsername.RenderControl(writer);
                                    writer.Write("\t\t</td>");
                                    writer.Write("\t</tr>");
                                }

                                writer.Write("\t<tr id=\"trFacebook\">"
                                    + "\t\t<td align=\"right\" width=\"1%\">Facebook:</td>"
                                    + "\t\t<td width=\"99%\">");
                                // The checkbox is reset to the configured default on every render,
                                // replacing whatever state it held before.
                                _chkAddNewReplyFacebook.Checked = mlConfig.FacebookIsDefaultSelected.Value;
                                _chkAddNewReplyFacebook.RenderControl(writer);
                                writer.Write("\t\t</td>");
                                writer.Write("\t</tr>");

                                // The captcha row and its validator appear only when
                                // Access.CaptchaNeeded says so for this user and configuration.
                                if (Access.CaptchaNeeded(this.dUser, mlConfig)) {
                                    writer.Write("\t<tr>"
                                        + "\t\t<td align=\"right\" width=\"1\">Captcha:");
                                    _valAddNewReplyCaptcha.RenderControl(writer);
                                    writer.Write("</td>"
                                        + "\t\t<td>");
                                    _ccAddNewReplyCaptcha.RenderControl(writer);
                                    writer.Write("\t\t</td>");
                                    writer.Write("\t</tr>");
                                }

                                writer.Write("\t<tr id=\"trSaveCancel\">");
                                writer.Write("\t\t<td align=\"right\">&nbsp;</td>");
                                writer.Write("\t\t<td>");
                                _btnAddNewReplySave.RenderControl(writer);
                                writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
                                _btnAddNewReplyCancel.RenderControl(writer);
                                writer.Write("\t\t</td>");
                                writer.Write("\t</tr>");
                            }
                            writer.Write("</table>");
                        }
                    }
                }
                else if (mlMode == ModeEnum.Comments) {
                    // Comments mode finds the discussion by page identifier instead of id; single
                    // quotes are doubled for the SQL literal, and a null identifier becomes an
                    // empty string.
                    object discussionStatus = dbCommand.ExecuteScalar("SELECT COALESCE(Status, 'Open') FROM Syvivik_Discussions_Discussions WHERE PageIdent = '" + (mlPageIdent ?? "").Replace("'", "''") + "'");
                    dbCommand.End();
                    // When no discussion exists yet for the page the form is still shown; only an
                    // existing Closed discussion blocks it.
                    if (discussionStatus != null && (string)discussionStatus == "Closed") {
                        writer.Write("<span style=\"color:Red;\">Discussion is closed</span>");
                    }
                    else {
						writer.Write("<div id=\"" + ClientBaseID + "divReplyPost\">");
						{
							this._valAddNewReplySummary.Visible = true;
							_valAddNewReplySummary.RenderControl(writer);
						}

						writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
						{
							writer.Write("<tr><td style=\"padding-left:100px;\"><table cellpadding=\"0\" cellspacing=\"2\">");
							{
								writer.Write("<tr id=\"trBody\"><td align=\"left\">");
								this._valAddNewReplyBody.RenderControl(writer);
								// Comments mode sets the editor to 400 by 150; the Forum layout
								// does not set these, so it renders with whatever values the
								// editor already holds.
								_tbAddNewReplyBody.mlWidth = 400;
								_tbAddNewReplyBody.mlHeight = 150;
								this._tbAddNewReplyBody.RenderControl(writer);
								writer.Write("</td></tr>");

								// In this layout the captcha row comes before the nickname row,
								// the reverse of the Forum layout.
								if (Access.CaptchaNeeded(this.dUser, mlConfig)) {
									writer.Write("<tr id=\"trCaptcha\"><td align=\"left\"><table cellpadding=\"0\" cellspacing=\"0\"><tr>");
									writer.Write("\t\t<td>");
									this._ccAddNewReplyCaptcha.RenderControl(writer);
									writer.Write("</td>");
									writer.Write("\t\t<td>&nbsp;Captcha");
									this._valAddNewReplyCaptcha.RenderControl(writer);
									writer.Write("</td>");
									writer.Write("</tr></table></td></tr>");
								}

								if (!this.dUser.IsLoggedIn) {
									writer.Write("<tr id=\"trNickname\"><td align=\"left\"><table cellpadding=\"0\" cellspacing=\"0\"><tr>");
									writer.Write("\t\t<td>");
									this._tbAddNewReplyUsername.RenderControl(writer);
									writer.Write("</td>");
									writer.Write("\t\t<td>&nbsp;Nickname</td>");
									writer.Write("</tr></table></td></tr>");
								}

								writer.Write("\t<tr id=\"trFacebook\"><td align=\"left\"><table cellpadding=\"0\" cellspacing=\"0\"><tr>");
								writer.Write("\t\t<td>");
								// As in Forum mode, the checkbox is reset to the configured
								// default before rendering.
								this._chkAddNewReplyFacebook.Checked = mlConfig.FacebookIsDefaultSelected.Value;
								_chkAddNewReplyFacebook.RenderControl(writer);
								writer.Write("\t\t</td>");
								writer.Write("\t\t<td align=\"left\">Facebook</td>");
								writer.Write("</tr></table></td></tr>");

								writer.Write("\t<tr id=\"trSaveCancel\">");
								writer.Write("\t\t<td align=\"left\">");
								this._btnAddNewReplySave.RenderControl(writer);
								writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
								_btnAddNewReplyCancel.RenderControl(writer);
								writer.Write("\t\t</td>");
								writer.Write("\t</tr>");
							}
							// Closes the inner layout table and the padded cell and row that wrap
							// it.
							writer.Write("</table></td></tr>");
						}
						writer.Write("</table>");

						writer.Write("</div>");
					}
				}
            }
        }

        /// <summary>
        /// Renders the edit form for one post, or a message when the user lacks edit access or the
        /// post cannot be loaded.
        /// </summary>
        private void WriteAdminEditPost(HtmlTextWriter writer) {
            if (!Access.ReplyCanEdit(dUser, mlConfig)) {
                writer.Write("<span style=\"color:Red;\">You don't have access to edit this post</span>");
            }
            else {
                // The header table is written before the post is looked up, so it appears even
                // when the post is not found.
                writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");

                writer.Write("<tr id=\"trHeader\" class=\"" + mlCssClasses.Header.RowBottom + "\">");
                writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
                {
                    Label lbText = new Label();
                    lbText.Text = "Edit Post";
                    lbText.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
                    lbText.RenderControl(writer);
                }
                writer.Write("</td>");
                writer.Write("</tr>");

                writer.Write("</table>");

                // The post id comes from the prefixed "aep" query-string key, read through
                // QueryString rather than the request indexer used for replies.
                QueryString qs = QueryString.FromCurrent();
                string sPostID = qs[mlQueryStringPrefix + "aep"];
                int postID = 0;
                // An absent or non-numeric value leaves postID at 0, which is passed to GetPost as
                // is.
                Int32.TryParse(sPostID, out postID);
                DataTable dt = GetPost(postID);
                // Only the first returned row is used; with no rows the "Cannot find post" message
                // is written instead of the form.
                if (dt.Rows.Count > 0) {
                    DataRow r = dt.Rows[0];
                    // A null Body becomes an empty string so the editor always receives text.
                    string body = r.IsNull("Body") ? "" : (string)r["Body"];

                    {
                        this._valEditPostSummary.Visible = true;
                        this._valEditPostSummary.RenderControl(writer);
                    }
                    writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
                    writer.Write("\t<tr id=\"trBody\">");
                    writer.Write("\t\t<td align=\"right\" style=\"width:100px;\">Body:</td>");
                    writer.Write("\t\t<td>");
                    // The stored HTML is loaded into the editor on each render, so the form always
                    // opens with the post's current body.
                    this._tbEditPostBody.mlHtml = body;
                    this._tbEditPostBody.RenderControl(writer);
                    writer.Write("\t\t</td>");
                    writer.Write("\t</tr>");

                    // Despite its id, this row holds only the save and cancel buttons.
                    writer.Write("\t<tr id=\"trTitle\">");
                    writer.Write("\t\t<td align=\"right\">&nbsp;</td>");
                    writer.Write("\t\t<td>");
                    this._btnEditPostSave.RenderControl(writer);
                    writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
                    this._btnEditPostCancel.RenderControl(writer);
                    writer.Write("\t\t</td>");
                    writer.Write("\t</tr>");
                    writer.Write("</table>");
                }
                else {
                    writer.Write("Cannot find post");
                }
            }
        }
    }
}
