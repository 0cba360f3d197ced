using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        /// <summary>
        /// Edit form for one category, chosen by the "aec" query key. The parent lookup runs first
        /// because the access check needs to know whether the category is a root one before
        /// anything else is written.
        /// </summary>
        private void WriteAdminEditCategory(HtmlTextWriter writer)
        {
            QueryString qs = QueryString.FromCurrent();
            string sCategoryID = qs[this.mlQueryStringPrefix + "aec"];
            int iCategoryID = 0;
            // TryParse leaves iCategoryID at 0 when the key is missing or not a number, e.g. "abc"
            // gives 0, so both queries below always receive an integer.
            int.TryParse(sCategoryID, out iCategoryID);

            // COALESCE turns a null PID into 0, and a null result from ExecuteScalar is also
            // mapped to 0 on the next line, so "no parent" and "no value" both count as root.
            object oParentCategoryID = this.dbCommand.ExecuteScalar("SELECT COALESCE(PID, 0) FROM Syvivik_Discussions_Categories WHERE ID = " + iCategoryID);
            int parentCategoryID = (oParentCategoryID == null) ? 0 : Convert.ToInt32(oParentCategoryID);
            bool isRootCategory = parentCategoryID == 0;
            // On refusal only the red message is written and the method returns before the header,
            // so no form or buttons reach the page.
            if (!Access.CategoryCanEdit(this.dUser, this.mlConfig, isRootCategory))
            {
                writer.Write("<span style=\"color:Red;\">You don't have access to edit this category</span>");
                return;
            }


            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Edit Category";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            // The full row is loaded separately to prefill the form; zero rows fall through to the
            // "could not be found" text in the else branch.
            DataTable tCategory = this.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories WHERE ID = " + iCategoryID);

            if (tCategory.Rows.Count > 0)
            {
                DataRow rCategory = tCategory.Rows[0];

                // Null Title and Description columns become empty strings so the text boxes never
                // receive null.
                string title = (rCategory.IsNull("Title")) ? "" : (string)rCategory["Title"];

                string description = (rCategory.IsNull("Description")) ? "" : (string)rCategory["Description"];


                // A control whose Visible is false renders nothing, so the summary is made visible
                // before RenderControl to show validation messages above the form.
                this._valEditCategorySummary.Visible = true;
                this._valEditCategorySummary.RenderControl(writer);
                writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
                writer.Write("\t<tr id=\"trTitle\">");
                writer.Write("\t\t<td align=\"right\">Title:&nbsp;");
                this._valEditCategoryTitle.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("\t\t<td width=\"99%\">");
                this._tbEditCategoryTitle.Width = new Unit(100, UnitType.Percentage);
                // Title and description are taken from the stored row on every call, postback or
                // not, whereas the discussion and configuration pages fill their controls only on
                // the first request.
                this._tbEditCategoryTitle.Text = title;
                this._tbEditCategoryTitle.RenderControl(writer);
                writer.Write("\t\t</td>");
                writer.Write("\t</tr>");
                writer.Write("\t<tr id=\"trTitle\">");
                writer.Write("\t\t<td align=\"right\">Description:&nbsp;</td>");
                writer.Write("\t\t<td width=\"99%\">");
                this._tbEditCategoryDescription.Width = new Unit(100, UnitType.Percentage);
                this._tbEditCategoryDescription.TextMode = TextBoxMode.MultiLine;
                this._tbEditCategoryDescription.Rows = 5;
                this._tbEditCategoryDescription.Text = description;
                this._tbEditCategoryDescription.RenderControl(writer);
                writer.Write("\t\t</td>");
                writer.Write("\t</tr>");
                // The Root radio is checked when the category's parent is 0, i.e. the category
                // currently sits at the top level.
                string sRootChecked = (parentCategoryID == 0) ? "checked=\"checked\"": "";
                writer.Write("<tr><td>");
                this._valEditCategoryInvalidParentCategory.RenderControl(writer);
                writer.Write("</td><td>");
                // This is a plain HTML input, not a server control, so its value is read back from
                // the posted form under the shared name "category".
                writer.Write("<input type=\"radio\" name=\"category\" value=\"0\"" + sRootChecked + ">");
                writer.Write("Root");
                writer.Write("</td></tr>");


                // Adds one indented radio per category and checks the one whose id equals the
                // current parent id.
                this.WriteCategoryRadioRows(writer, parentCategoryID);

                writer.Write("\t<tr id=\"trSaveCancel\">");
                writer.Write("\t\t<td align=\"right\">&nbsp;</td>");
                writer.Write("\t\t<td width=\"99%\">");
                this._btnEditCategorySave.RenderControl(writer);
                writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
                this._btnEditCategoryCancel.RenderControl(writer);
                writer.Write("\t\t</td>");
                writer.Write("\t</tr>");
                writer.Write("</table>");
            }
            else
            {
                writer.Write("Category could not be found");
            }


        }


        /// <summary>
        /// Editor for the smart menu home page HTML held in the configuration table.
        /// </summary>
        private void WriteAdminEditSmartMenuHome(HtmlTextWriter writer)
        {
            if (!this.dUser.IsAdmin)
            {
                // Response.Redirect with a single URL argument ends the response, so non-admins
                // never reach the markup below; the target is the current path with its query
                // string dropped.
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath);
            }

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Edit Smart Menu Home page";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            // COALESCE yields '' for a null SmartMenuHomePage, so the cast gives an empty string
            // rather than null.
            string body = (string)this.dbCommand.ExecuteScalar("SELECT COALESCE(SmartMenuHomePage, '') FROM Syvivik_Discussions_Configure");
            this.dbCommand.End();

            // The stored HTML is handed to the editor through mlHtml before it is rendered below.
            _tbAdminSmartMenuHomeBody.mlHtml = body;

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr>");
            writer.Write("\t\t<td align=\"right\">Home&nbsp;Page&nbsp;</td>");
            writer.Write("\t\t<td align=\"left\">");
            this._tbAdminSmartMenuHomeBody.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("</tr>");
            writer.Write("<tr>");
            writer.Write("\t\t<td align=\"right\" style=\"padding-top:20px;\">&nbsp;</td>");
            writer.Write("\t\t<td>");
            this._btnAdminSmartMenuHomeSave.RenderControl(writer);
            writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
            this._btnAdminSmartMenuHomeCancel.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("</tr>");
            writer.Write("</table>");
        }

        /// <summary>
        /// Admin list of comment tracks from GetCommentDiscussions, one row each with an Edit link,
        /// the title, the PageIdent and the forum category path.
        /// </summary>
        private void WriteHandlePageCommentsList(HtmlTextWriter writer)
        {
            if (!this.dUser.IsAdmin)
            {
                ((Page)HttpContext.Current.Handler).Response.Redirect(((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath);
            }

            writer.Write("<table width=\"100%\" cellspacing=\"0\" border=\"0\" cellpadding=\"0\">");
            #region header
            writer.Write("<tr id=\"trHeaderTop\">");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowTop + "\">");
            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
            writer.Write("<tr>");
            writer.Write("<td width=\"100\">");
            Image imgBack = new Image();
            imgBack.ImageUrl = this.mlImageUrls.Miscellaneous.BackButton;
            imgBack.Attributes.Add("onmouseover", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton_hover + "'");
            imgBack.Attributes.Add("onmouseout", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton + "'");
            HyperLink linkBack = new HyperLink();
            linkBack.Controls.Add(imgBack);

            // The back link is the current query string with the "hpcl" key removed.
            QueryString qsBack = QueryString.FromCurrent();
            qsBack.Remove(this.mlQueryStringPrefix + "hpcl");
            // When smart bookmarks are on, the anchor "#" + ClientBaseID + "top" is appended; the
            // same hashBack is reused on every Edit link in the loop.
            string hashBack = (this.mlEnableSmartBookmarks.Value) ? "#" + this.ClientBaseID + "top" : "";
            linkBack.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsBack.ToString() + hashBack;

            linkBack.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("<td align=\"middle\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Handle Page Comments";
            lblHeader.CssClass = this.mlCssClasses.Header.PageTitle;
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("<td width=\"100\">&nbsp;</td>");
            writer.Write("</tr>");
            writer.Write("</table>");
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("<tr id=\"trHeaderBottom\">");
            writer.Write("<td  colspan=\"3\">");
            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
            writer.Write("<tr>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">&nbsp;</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">Title</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">PageIdent</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">Forum&nbsp;Category&nbsp;Attach</td>");
            writer.Write("</tr>");
            #endregion

            DataTable t = this.GetCommentDiscussions();
            // All categories are loaded once here and handed to Utils.GetParentPath for each row,
            // so building the paths needs no further query per row.
            DataTable tCategory = this.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories");
            this.dbCommand.End();

            // With no tracks, one message row is written and the loop below does nothing, so the
            // closing tags are still emitted.
            if (t.Rows.Count == 0)
            {
                writer.Write("<tr><td colspan=\"5\"><span style=\"color:Red;font-size:16px;\">No comment tracks found</span></td></tr>");
            }

            foreach (DataRow r in t.Rows)
            {
                int discussionID = (int)r["ID"];
                // A null CategoryID becomes 0, which the path branch below shows as "Unknown",
                // while -1 marks a track detached from the forum.
                int categoryID = (r.IsNull("CategoryID")) ? 0 : (int)r["CategoryID"];

                string title = (r.IsNull("Title")) ? "" : (string)r["Title"];
                string PageIdent = (r.IsNull("PageIdent")) ? "" : (string)r["PageIdent"];

                HyperLink linkEdit = new HyperLink();
                linkEdit.Text = "Edit";
                QueryString qsEdit = QueryString.FromCurrent();
                // The Edit link adds "hpce" with the discussion id, the key
                // WriteHandlePageCommentsEdit reads to load the row.
                qsEdit.Add(this.mlQueryStringPrefix + "hpce", discussionID.ToString());
                linkEdit.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsEdit.ToString() + hashBack;

                // select category and parents to display a category path to the admin
                Label lblPath = new Label();
                if (categoryID == -1)
                {
                    lblPath.Text = "Not Attached to Forum";
                }
                else if (categoryID == 0)
                {
                    lblPath.Text = "Unknown";
                }
                else
                {
                    // Each title is HTML-encoded and joined in the order GetParentPath returns the
                    // rows, with an unencoded arrow between them; e.g. rows "General" then "News"
                    // give "General&nbsp;&gt;&nbsp;News", which the Label writes as-is.
                    DataTable tPath = Utils.GetParentPath(tCategory, categoryID, "ID", "PID");
                    string path = "";
                    foreach (DataRow rPath in tPath.Rows)
                    {
                        string ctitle = (rPath.IsNull("Title")) ? "" : (string)rPath["Title"];
                        if (path != "")
                        {
                            path += "&nbsp;&gt;&nbsp;";
                        }
                        path += HttpUtility.HtmlEncode(ctitle);
                    }
                    lblPath.Text = path;
                }

                writer.Write("<tr>");
                writer.Write("<td style=\"padding:3px 4px 3px 4px\">");
                linkEdit.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("<td style=\"padding:3px 4px 3px 4px\">" + HttpUtility.HtmlEncode(title) + "</td>");
                writer.Write("<td style=\"padding:3px 4px 3px 4px\">" + HttpUtility.HtmlEncode(PageIdent) + "</td>");
                writer.Write("<td style=\"padding:3px 4px 3px 4px\">");
                lblPath.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("</tr>");
            }

            writer.Write("</table>");
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table></td></tr>");
            writer.Write("</table>");
        }


        /// <summary>
        /// Edit form for one comment track, chosen by the "hpce" query key, with its title, its
        /// PageIdent and an attachment choice of Detached, Root or a category.
        /// </summary>
        private void WriteHandlePageCommentsEdit(HtmlTextWriter writer)
        {
            if (!this.dUser.IsAdmin)
            {
                ((Page)HttpContext.Current.Handler).Response.Redirect(((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath);
            }

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Edit Comment Track";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            QueryString qs = QueryString.FromCurrent();
            string sDiscussionID = qs[this.mlQueryStringPrefix + "hpce"];
            int discussionID = 0;
            // A missing or non-numeric "hpce" value leaves discussionID at 0.
            int.TryParse(sDiscussionID, out discussionID);

            DataRow rDiscussion = this.dbCommand.FillDataRow("SELECT * FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);

            // A null CategoryID is treated as 0, which checks the Root radio below.
            int categoryID = (rDiscussion.IsNull("CategoryID")) ? 0 : (int)rDiscussion["CategoryID"];
            // Null title or PageIdent are shown as the text "Unknown" in the boxes.
            string title = (rDiscussion.IsNull("Title")) ? "Unknown" : (string)rDiscussion["Title"];
            string PageIdent = (rDiscussion.IsNull("PageIdent")) ? "Unknown" : (string)rDiscussion["PageIdent"];

            this._valHandlePageCommentsSummary.Visible = true;
            this._valHandlePageCommentsSummary.RenderControl(writer);
            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("\t<tr id=\"trTitle\">");
            writer.Write("\t\t<td align=\"right\">Title:&nbsp;");
            this._valHandlePageCommentsTitle.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("\t\t<td width=\"99%\">");
            this._tbHandlePageCommentsTitle.Width = new Unit(300, UnitType.Pixel);
            this._tbHandlePageCommentsTitle.Text = title;
            this._tbHandlePageCommentsTitle.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            writer.Write("\t<tr id=\"trPageIdent\">");
            writer.Write("\t\t<td align=\"right\">PageIdent:&nbsp;");
            this._valHandlePageCommentsPageIdent.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("\t\t<td width=\"99%\">");
            writer.Write("\t\t\t<table cellpadding=\"0\" cellspacing=\"0\"><tr><td>");
            this._tbHandlePageCommentsPageIdent.Width = new Unit(300, UnitType.Pixel);
            this._tbHandlePageCommentsPageIdent.Text = PageIdent;
            this._tbHandlePageCommentsPageIdent.RenderControl(writer);
            // The PageIdent stored here must match the mlPageIdent set on the pages that host this
            // track, hence the warning next to the box.
            writer.Write("\t\t\t</td><td style=\"padding-left:5px;\"><span style=\"font-size:11px;color:#666;\">Careful : If you change PageIdent, you MUST set <span style=\"color:blue;\">mlPageIdent</span> accordingly on the page(s) that host this comment track</span>");
            writer.Write("\t\t\t</td></tr></table>");
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            // Category -1 checks Detached and 0 checks Root; for any other id neither is checked
            // and WriteCategoryRadioRows checks the matching category.
            string sDetachedChecked = (categoryID == -1) ? "checked=\"checked\"" : "";
            writer.Write("\t<tr id=\"trDetach\">");
            writer.Write("\t\t<td>&nbsp;</td>");
            writer.Write("\t\t<td>");
            writer.Write("\t\t\t<input type=\"radio\" name=\"category\" value=\"-1\"" + sDetachedChecked + ">");
            writer.Write("Detached <span style=\"font-size:11px;color:#666;\">(comment track will not participate in the forum)</span>");
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            string sRootChecked = (categoryID == 0) ? "checked=\"checked\"" : "";
            writer.Write("<tr><td></td><td>");
            writer.Write("<input type=\"radio\" name=\"category\" value=\"0\"" + sRootChecked + ">");
            writer.Write("Root");
            writer.Write("</td></tr>");

            this.WriteCategoryRadioRows(writer, categoryID);

            writer.Write("\t<tr id=\"trSaveCancel\">");
            writer.Write("\t\t<td colspan=\"2\">");
            this._btnHandlePageCommentsSave.RenderControl(writer);
            writer.Write("&nbsp;&nbsp;");
            this._btnHandlePageCommentsCancel.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            writer.Write("</table>");
        }

        /// <summary>
        /// Lists every user with avatar, user type and a nickname link, ordered by user type id and
        /// then by nickname as the SQL gives them.
        /// </summary>
        private void WriteUserListPage(HtmlTextWriter writer)
        {

            writer.Write("<table width=\"100%\" cellspacing=\"0\" border=\"0\" cellpadding=\"0\">");
            #region header
            writer.Write("<tr id=\"trHeaderTop\">");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowTop + "\">");
            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
            writer.Write("<tr>");
            writer.Write("<td width=\"100\">");
            Image imgBack = new Image();
            imgBack.ImageUrl = this.mlImageUrls.Miscellaneous.BackButton;
            imgBack.Attributes.Add("onmouseover", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton_hover + "'");
            imgBack.Attributes.Add("onmouseout", "this.src='" + this.mlImageUrls.Miscellaneous.BackButton + "'");
            HyperLink linkBack = new HyperLink();
            linkBack.Controls.Add(imgBack);

            QueryString qsBack = QueryString.FromCurrent();
            // The back link is the current query string with the "ulp" key removed, plus the top
            // anchor when smart bookmarks are on.
            qsBack.Remove(this.mlQueryStringPrefix + "ulp");
            string hashBack = (this.mlEnableSmartBookmarks.Value) ? "#" + this.ClientBaseID + "top" : "";
            linkBack.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsBack.ToString() + hashBack;

            linkBack.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("<td align=\"middle\">");
            Label lblHeader = new Label();
            lblHeader.Text = "User List";
            lblHeader.CssClass = this.mlCssClasses.Header.PageTitle;
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("<td width=\"100\">&nbsp;</td>");
            writer.Write("</tr>");
            writer.Write("</table>");
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("<tr id=\"trHeaderBottom\">");
            writer.Write("<td  colspan=\"3\">");
            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
            writer.Write("<tr>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">&nbsp;</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">User&nbsp;Type</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" style=\"border-right:0;\">Nickname</td>");
            writer.Write("<td class=\"" + this.mlCssClasses.Header.RowBottom + "\" width=\"99%\">&nbsp;</td>");
            writer.Write("</tr>");
            #endregion

            QueryString qs = QueryString.FromCurrent();
            // "upp" is added once and then overwritten for each row, so every link carries exactly
            // one "upp" key holding that row's user id.
            qs.Add(this.mlQueryStringPrefix + "upp", "0");
            int count = 0;

            DataTable t = this.dbCommand.FillDataTable("SELECT u.*, ut.Title AS UserType FROM Syvivik_Discussions_DUser AS u INNER JOIN Syvivik_Discussions_DUser_Type AS ut ON u.UserTypeID = ut.ID ORDER BY ut.ID, u.Nickname");
            foreach (DataRow r in t.Rows)
            {
                int ID = (int)r["ID"];
                string Nickname = (r.IsNull("Nickname")) ? "unknown" : (string)r["Nickname"];
                string Nickpic = (r.IsNull("Nickpic")) ? "" : (string)r["Nickpic"];
                string UserType = (r.IsNull("UserType")) ? "unknown" : (string)r["UserType"];
                // A null UserTypeID becomes 0, which is not the admin type and so gets the default
                // user image when there is no nickpic.
                int UserTypeID = (r.IsNull("UserTypeID")) ? 0 : (int)r["UserTypeID"];

                // User type id 1 is treated as admin here, only to choose the fallback image.
                bool isAdmin = (UserTypeID == 1);

                qs[this.mlQueryStringPrefix + "upp"] = ID.ToString();

                HyperLink link = new HyperLink();
                link.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qs.ToString() + hashBack;
                // The nickname is encoded because HyperLink writes Text without encoding it.
                link.Text = HttpUtility.HtmlEncode(Nickname);

                Image img = new Image();
                // A stored nickpic is loaded from the nickpic folder URL plus "/" plus the file
                // name; without one, admins show the discussions logo and everyone else the
                // default user image.
                img.ImageUrl = (string.IsNullOrEmpty(Nickpic)) ? ((isAdmin) ? this.mlImageUrls.Miscellaneous.DiscussionsLogo : this.mlImageUrls.Miscellaneous.DefaultUser) : Folders.GetNickpicFolderUrl(this.mlNickpicFolderUrl) + "/" + Nickpic;
                img.Style.Add("height", "32px");

                Label lblType = new Label();
                lblType.Text = HttpUtility.HtmlEncode(UserType);

                // Rows alternate by position: count 0, 2, 4 get #f7f7f7 and count 1, 3 get #fff.
                string bg = (count % 2 == 0) ? "background-color:#f7f7f7;" : "background-color:#fff;";

                writer.Write("<tr style=\"" + bg + "\">");
                writer.Write("\t\t<td style=\"padding:3px 4px 3px 4px;\">");
                img.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("\t\t<td style=\"padding:3px 4px 3px 4px;\">");
                lblType.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("\t\t<td style=\"padding:3px 4px 3px 4px;\">");
                link.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("<td>&nbsp;</td>");

                writer.Write("</tr>");
                count++;
            }

            writer.Write("</table>");
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table></td></tr>");
            writer.Write("</table>");
        }

        /// <summary>
        /// Configuration screen: one drop-down per permission, the captcha setting, three
        /// guest/Facebook check boxes and three numeric text boxes, followed by Save and Cancel.
        /// </summary>
        private void WriteAdminConfigPage(HtmlTextWriter writer)
        {
            if (!this.dUser.IsAdmin)
            {
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.AbsolutePath);
            }

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Configuration";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            // Fill from the configuration on the first request only, a postback keeps what was posted
            if (!this.Page.IsPostBack)
            {
                // Each drop-down selects the item whose value equals the config value's string
                // form; when none matches, the drop-down keeps its current selection.
                this.WriteAdminConfigPage_select(this._ddlRootCategoriesCanBeAddedBy, this.mlConfig.RootCategoriesCanBeAddedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlCategoriesCanBeAddedBy, this.mlConfig.CategoriesCanBeAddedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlCategoriesCanBeEditedBy, this.mlConfig.CategoriesCanBeEditedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlCategoriesCanBeDeletedBy, this.mlConfig.CategoriesCanBeDeletedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlRootDiscussionsCanBeAddedBy, this.mlConfig.RootDiscussionsCanBeAddedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlDiscussionsCanBeAddedBy, this.mlConfig.DiscussionsCanBeAddedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlDiscussionsCanBeEditedBy, this.mlConfig.DiscussionsCanBeEditedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlDiscussionsCanBeDeletedBy, this.mlConfig.DiscussionsCanBeDeletedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlDiscussionsCanBeStickedBy, this.mlConfig.DiscussionsCanBeStickedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlRepliesCanBeAddedBy, this.mlConfig.RepliesCanBeAddedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlRepliesCanBeEditedBy, this.mlConfig.RepliesCanBeEditedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlRepliesCanBeDeletedBy, this.mlConfig.RepliesCanBeDeletedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlRepliesCanBeReportedBy, this.mlConfig.RepliesCanBeReportedBy.ToString());
                this.WriteAdminConfigPage_select(this._ddlAdminConfigCaptcha, this.mlConfig.CaptchaIsOnFor.ToString());
                // Only a value equal to true checks the box; anything else leaves it unchecked.
                this._chkAdminConfigGuestCanPM.Checked = this.mlConfig.GuestCanPM == true;
                this._chkAdminConfigGuestCanVote.Checked = this.mlConfig.GuestCanVote == true;
                this._chkAdminConfigFacebookIsDefaultSelected.Checked = this.mlConfig.FacebookIsDefaultSelected == true;
                this._tbAdminConfigMaxUploadFileSize.Text = this.mlConfig.MaxUploadFileSize.ToString();
                this._tbAdminConfigHotTopicReplyCount.Text = this.mlConfig.HotTopicReplyCount.ToString();
                this._tbAdminConfigHotTopicDayCount.Text = this.mlConfig.HotTopicDayCount.ToString();
            }
            // Widths are set on every render, outside the first-request branch, so they also apply
            // on postbacks.
            this._tbAdminConfigMaxUploadFileSize.Width = new Unit(60, UnitType.Pixel);
            this._tbAdminConfigHotTopicReplyCount.Width = new Unit(60, UnitType.Pixel);
            this._tbAdminConfigHotTopicDayCount.Width = new Unit(60, UnitType.Pixel);

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
            // Rows are written in this order whatever order the controls were filled in; each
            // row's id is "tr" plus the name passed.
            this.WriteAdminConfigPage_row(writer, "RootCategoriesCanBeAddedBy", "Root categories can be added by", this._ddlRootCategoriesCanBeAddedBy);
            this.WriteAdminConfigPage_row(writer, "CategoriesCanBeAddedBy", "Categories can be added by", this._ddlCategoriesCanBeAddedBy);
            this.WriteAdminConfigPage_row(writer, "CategoriesCanBeEditedBy", "Categories can be edited by", this._ddlCategoriesCanBeEditedBy);
            this.WriteAdminConfigPage_row(writer, "CategoriesCanBeDeletedBy", "Categories can be deleted by", this._ddlCategoriesCanBeDeletedBy);
            this.WriteAdminConfigPage_row(writer, "RootDiscussionsCanBeAddedBy", "Root discussions can be added by", this._ddlRootDiscussionsCanBeAddedBy);
            this.WriteAdminConfigPage_row(writer, "DiscussionsCanBeAddedBy", "Discussions can be added by", this._ddlDiscussionsCanBeAddedBy);
            this.WriteAdminConfigPage_row(writer, "DiscussionsCanBeEditedBy", "Discussions can be edited by", this._ddlDiscussionsCanBeEditedBy);
            this.WriteAdminConfigPage_row(writer, "DiscussionsCanBeDeletedBy", "Discussions can be deleted by", this._ddlDiscussionsCanBeDeletedBy);
            this.WriteAdminConfigPage_row(writer, "DiscussionsCanBeStickedBy", "Discussions can be sticked by", this._ddlDiscussionsCanBeStickedBy);
            this.WriteAdminConfigPage_row(writer, "RepliesCanBeAddedBy", "Replies can be added by", this._ddlRepliesCanBeAddedBy);
            this.WriteAdminConfigPage_row(writer, "RepliesCanBeEditedBy", "Replies can be edited by", this._ddlRepliesCanBeEditedBy);
            this.WriteAdminConfigPage_row(writer, "RepliesCanBeDeletedBy", "Replies can be deleted by", this._ddlRepliesCanBeDeletedBy);
            this.WriteAdminConfigPage_row(writer, "RepliesCanBeReportedBy", "Replies can be reported by", this._ddlRepliesCanBeReportedBy);
            this.WriteAdminConfigPage_row(writer, "CaptchaIsOnFor", "Captcha is on for", this._ddlAdminConfigCaptcha);
            this.WriteAdminConfigPage_row(writer, "GuestCanPM", "Guests can send personal messages", this._chkAdminConfigGuestCanPM);
            this.WriteAdminConfigPage_row(writer, "GuestCanVote", "Guests can vote", this._chkAdminConfigGuestCanVote);
            this.WriteAdminConfigPage_row(writer, "MaxUploadFileSize", "Max upload file size (KB)", this._tbAdminConfigMaxUploadFileSize);
            this.WriteAdminConfigPage_row(writer, "HotTopicReplyCount", "Hot topic after replies", this._tbAdminConfigHotTopicReplyCount);
            this.WriteAdminConfigPage_row(writer, "HotTopicDayCount", "Hot topic within days", this._tbAdminConfigHotTopicDayCount);
            this.WriteAdminConfigPage_row(writer, "FacebookIsDefaultSelected", "Facebook is selected by default", this._chkAdminConfigFacebookIsDefaultSelected);
            writer.Write("\t<tr id=\"trSaveCancel\">");
            writer.Write("\t\t<td align=\"right\">&nbsp;</td>");
            writer.Write("\t\t<td width=\"99%\">");
            this._btnAdminConfigSave.RenderControl(writer);
            writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
            this._btnAdminConfigCancel.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            writer.Write("</table>");
        }

        /// <summary>
        /// Writes one label-and-control row; labelText goes out as HTML exactly as given, so
        /// callers pass literal text.
        /// </summary>
        private void WriteAdminConfigPage_row(HtmlTextWriter writer, string rowName, string labelText, Control control)
        {
            writer.Write("\t<tr id=\"tr" + rowName + "\">");
            writer.Write("\t\t<td align=\"right\" style=\"white-space:nowrap;\">" + labelText + ":&nbsp;</td>");
            writer.Write("\t\t<td width=\"99%\">");
            control.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
        }

        /// <summary>
        /// Selects the item with the given value. If no item has it, SelectedIndex is left
        /// unchanged rather than cleared.
        /// </summary>
        private void WriteAdminConfigPage_select(DropDownList ddl, string value)
        {
            ListItem item = ddl.Items.FindByValue(value);
            if (item != null)
            {
                ddl.SelectedIndex = ddl.Items.IndexOf(item);
            }
        }


        /// <summary>
        /// Writes a radio button named "category" for each category of the hierarchy, indented by its level
        /// </summary>
        private void WriteCategoryRadioRows(HtmlTextWriter writer, int pCheckedCategoryID)
        {
            // Starts the hierarchy at 0; each returned row must carry ID, Title and a numeric
            // "level" column.
            DataTable tCategory = this.GetCategoryHierarchy(0);
            foreach (DataRow rCategory in tCategory.Rows)
            {
                int thisCategoryID = Convert.ToInt32(rCategory["ID"]);
                string categoryTitle = (rCategory.IsNull("Title")) ? "" : (string)rCategory["Title"];
                // One is added to the level so that even top-level categories indent one step
                // under the Root radio: level 0 gives four &nbsp; and level 2 gives twelve.
                int level = Convert.ToInt32(rCategory["level"]) + 1;
                // Only the row whose id equals pCheckedCategoryID is checked, which leaves the
                // caller's Root or Detached radio as the only checked one when the id is 0 or -1.
                string sChecked = (thisCategoryID == pCheckedCategoryID) ? " checked=\"checked\"" : "";

                string dashes = "";
                for (int i = 0; i < level; i++)
                {
                    dashes += "&nbsp;&nbsp;&nbsp;&nbsp;";
                }

                writer.Write("<tr><td>&nbsp;</td><td>");
                writer.Write(dashes);
                // All radios share the name "category" with the callers' Root and Detached inputs,
                // so the browser posts a single chosen value.
                writer.Write("<input type=\"radio\" name=\"category\" value=\"" + thisCategoryID + "\"" + sChecked + ">");
                // Category titles are HTML-encoded because they are written straight into the
                // markup.
                writer.Write(HttpUtility.HtmlEncode(categoryTitle));
                writer.Write("</td></tr>");
            }
        }

        /// <summary>
        /// Edit form for one discussion, chosen by the "aed" query key. The row is loaded before
        /// the access check because that check needs to know whether the discussion sits at the
        /// root.
        /// </summary>
        private void WriteAdminEditDiscussion(HtmlTextWriter writer)
        {
            QueryString qs = QueryString.FromCurrent();
            string sDiscussionID = qs[this.mlQueryStringPrefix + "aed"];
            int discussionID = 0;
            int.TryParse(sDiscussionID, out discussionID);

            DataTable tDiscussion = this.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);
            this.dbCommand.End();

            if (tDiscussion.Rows.Count == 0)
            {
                writer.Write("Discussion could not be found");
                return;
            }

            DataRow rDiscussion = tDiscussion.Rows[0];
            // A null CategoryID becomes 0, i.e. root, both for the access check and for the Root
            // radio.
            int categoryID = (rDiscussion.IsNull("CategoryID")) ? 0 : Convert.ToInt32(rDiscussion["CategoryID"]);

            // On refusal only the red message is written; the header and the form are skipped.
            if (!Access.DiscussionCanEdit(this.dUser, this.mlConfig, categoryID == 0))
            {
                writer.Write("<span style=\"color:Red;\">You don't have access to edit this discussion</span>");
                return;
            }

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Edit Discussion";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            // Fill from the discussion on the first request only, a failed save shows what was posted
            if (!this.Page.IsPostBack)
            {
                string title = (rDiscussion.IsNull("Title")) ? "" : (string)rDiscussion["Title"];
                string pageIdent = (rDiscussion.IsNull("PageIdent")) ? "" : (string)rDiscussion["PageIdent"];
                // A null status defaults to "Open"; if no drop-down item has that value, the
                // selection stays as it was.
                string status = (rDiscussion.IsNull("Status")) ? "Open" : (string)rDiscussion["Status"];
                this._tbEditDiscussionTitle.Text = title;
                this._tbEditDiscussionPageIdent.Text = pageIdent;
                ListItem itemStatus = this._ddlEditDiscussionStatus.Items.FindByValue(status);
                if (itemStatus != null)
                {
                    this._ddlEditDiscussionStatus.SelectedIndex = this._ddlEditDiscussionStatus.Items.IndexOf(itemStatus);
                }
            }
            else
            {
                // On a postback the checked radio follows the posted "category"; if it is missing
                // or not numeric, TryParse sets categoryID to 0 and Root is checked.
                int.TryParse(this.Page.Request.Form["category"], out categoryID);
            }

            this._valEditDiscussionSummary.Visible = true;
            this._valEditDiscussionSummary.RenderControl(writer);
            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
            writer.Write("\t<tr id=\"trTitle\">");
            writer.Write("\t\t<td align=\"right\">Title:&nbsp;");
            this._valEditDiscussionTitle.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("\t\t<td width=\"99%\">");
            this._tbEditDiscussionTitle.Width = new Unit(100, UnitType.Percentage);
            this._tbEditDiscussionTitle.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            // The PageIdent row and its validator are written only for admins, although the text
            // box is filled for every user on the first request.
            if (this.dUser.IsAdmin)
            {
                writer.Write("\t<tr id=\"trPageIdent\">");
                writer.Write("\t\t<td align=\"right\">PageIdent:&nbsp;");
                this._valEditDiscussionPageIdent.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("\t\t<td width=\"99%\">");
                this._tbEditDiscussionPageIdent.Width = new Unit(300, UnitType.Pixel);
                this._tbEditDiscussionPageIdent.RenderControl(writer);
                writer.Write("\t\t</td>");
                writer.Write("\t</tr>");
            }
            writer.Write("\t<tr id=\"trStatus\">");
            writer.Write("\t\t<td align=\"right\">Status:&nbsp;</td>");
            writer.Write("\t\t<td width=\"99%\">");
            this._ddlEditDiscussionStatus.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            // Root is checked for category 0, and the radio rows below check the matching category
            // otherwise.
            string sRootChecked = (categoryID == 0) ? " checked=\"checked\"" : "";
            writer.Write("<tr><td align=\"right\">Category:&nbsp;</td><td>");
            writer.Write("<input type=\"radio\" name=\"category\" value=\"0\"" + sRootChecked + ">");
            writer.Write("Root");
            writer.Write("</td></tr>");

            this.WriteCategoryRadioRows(writer, categoryID);

            writer.Write("\t<tr id=\"trSaveCancel\">");
            writer.Write("\t\t<td align=\"right\">&nbsp;</td>");
            writer.Write("\t\t<td width=\"99%\">");
            this._btnEditDiscussionSave.RenderControl(writer);
            writer.Write("&nbsp;&nbsp;&nbsp;&nbsp;");
            this._btnEditDiscussionCancel.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            writer.Write("</table>");
        }


        /// <summary>
        /// Searches post bodies for the "st" query text and lists each match with a link to its
        /// discussion, the author, the date and a highlighted excerpt.
        /// </summary>
        private void WriteSearchPage(HtmlTextWriter writer)
        {
            // _ibtnSearch_Click encodes the text once more than QueryString.ToString does, so it is decoded once more here
            string searchText = HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "st"];
            // A missing key becomes "" before decoding, so searchText is never null; surrounding
            // spaces are trimmed.
            searchText = HttpUtility.UrlDecode(searchText ?? "").Trim();

            writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\">");
            writer.Write("<tr id=\"trHeader\" class=\"" + this.mlCssClasses.Header.RowBottom + "\">");
            writer.Write("<td id=\"tdHeaderText\" align=\"Center\">");
            Label lblHeader = new Label();
            lblHeader.Text = "Search";
            lblHeader.Style.Add(HtmlTextWriterStyle.FontSize, "16px");
            lblHeader.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("<tr id=\"trSearch\">");
            writer.Write("<td align=\"Center\">");
            // The box is filled from the query only on the first request, so on a postback it
            // keeps what the user typed.
            if (!this.Page.IsPostBack)
            {
                this._tbSearch.Text = searchText;
            }
            this._tbSearch.CssClass = this.mlCssClasses.Search.SearchTextbox_searchPage;
            this._tbSearch.RenderControl(writer);
            writer.Write("&nbsp;");
            this._ibtnSearch.ImageUrl = this.mlImageUrls.Miscellaneous.SearchButton;
            this._ibtnSearch.ImageAlign = ImageAlign.AbsMiddle;
            this._ibtnSearch.AlternateText = "Search";
            this._ibtnSearch.Attributes["onmouseover"] = "this.src='" + this.mlImageUrls.Miscellaneous.SearchButton_hover + "'";
            this._ibtnSearch.Attributes["onmouseout"] = "this.src='" + this.mlImageUrls.Miscellaneous.SearchButton + "'";
            this._ibtnSearch.RenderControl(writer);
            writer.Write("</td>");
            writer.Write("</tr>");
            writer.Write("</table>");

            // An empty or blank search writes a prompt and returns before any query runs; this
            // also keeps searchText non-empty for the highlight loop.
            if (searchText == "")
            {
                writer.Write("<span style=\"color:Red;font-size:16px;\">Please enter a text to search for</span>");
                return;
            }

            // The text is a parameter; its LIKE wildcards are escaped with '!'
            string likeText = searchText.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("[", "![");
            string sql = "SELECT p.ID, p.DiscussionID, p.Body, p.Nickname, p.Timestamp, u.Nickname AS RealNickname, d.Title"
                + " FROM Syvivik_Discussions_Posts AS p"
                + " INNER JOIN Syvivik_Discussions_Discussions AS d ON p.DiscussionID = d.ID"
                + " LEFT JOIN Syvivik_Discussions_DUser AS u ON p.UserID = u.ID"
                + " WHERE p.Body LIKE @SearchText ESCAPE '!'";
            this.dbCommand.Parameters.Add(new DBCommand.Parameter("@SearchText", "%" + likeText + "%"));
            // In comment mode only posts of tracks with this page's PageIdent are searched; in
            // forum mode tracks with CategoryID -1, the detached ones, are left out.
            if (this.mlMode == ModeEnum.Comments)
            {
                sql += " AND d.PageIdent = @PageIdent";
                this.dbCommand.Parameters.Add(new DBCommand.Parameter("@PageIdent", this.mlPageIdent));
            }
            else
            {
                sql += " AND d.CategoryID <> -1";
            }
            // Newest posts first.
            sql += " ORDER BY p.Timestamp DESC";
            DataTable t = this.dbCommand.FillDataTable(sql);
            this.dbCommand.End();

            if (t.Rows.Count == 0)
            {
                writer.Write("<span style=\"color:Red;font-size:16px;\">No posts found for \"" + HttpUtility.HtmlEncode(searchText) + "\"</span>");
                return;
            }

            writer.Write("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
            int count = 0;
            foreach (DataRow r in t.Rows)
            {
                int postID = Convert.ToInt32(r["ID"]);
                int discussionID = Convert.ToInt32(r["DiscussionID"]);
                string title = (r.IsNull("Title")) ? "" : (string)r["Title"];
                string realNickname = (r.IsNull("RealNickname")) ? "" : (string)r["RealNickname"];
                string nickname = (r.IsNull("Nickname")) ? "" : ((string)r["Nickname"]).Trim();
                // The joined user's nickname is preferred, then the post's own trimmed nickname,
                // then "Anonymous".
                string writtenBy = (realNickname != "") ? realNickname : (nickname != "") ? nickname : "Anonymous";
                // A null timestamp becomes DateTime.MinValue, which later makes the date be
                // omitted.
                DateTime timestamp = (r.IsNull("Timestamp")) ? DateTime.MinValue : (DateTime)r["Timestamp"];
                string body = (r.IsNull("Body")) ? "" : (string)r["Body"];

                // The post as plain text, cut to mlSearchMaximumBodyLength
                body = HttpUtility.HtmlDecode(Utils.StripTags(body, new string[0])).Trim();
                // Any negative limit turns truncation off; e.g. a limit of 10 on a 25-character
                // body keeps the first 10 characters and adds "...".
                if (this.mlSearchMaximumBodyLength > -1 && body.Length > this.mlSearchMaximumBodyLength)
                {
                    body = body.Substring(0, this.mlSearchMaximumBodyLength) + "...";
                }

                // The searched text is highlighted in the body
                string bodyHtml = "";
                // Segments between matches and the matched text are each HTML-encoded, so the
                // highlight spans are the only raw markup; the matched text is taken from the body
                // and keeps its own case.
                int start = 0;
                // Matches are found in the cut plain text, so a match that truncation split is not
                // highlighted; e.g. body "Foo bar foo" with search "foo" gives two spans around
                // "Foo" and "foo".
                int found = body.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                while (found > -1)
                {
                    bodyHtml += HttpUtility.HtmlEncode(body.Substring(start, found - start));
                    bodyHtml += "<span class=\"" + this.mlCssClasses.Search.ResultItem_highlight + "\">" + HttpUtility.HtmlEncode(body.Substring(found, searchText.Length)) + "</span>";
                    // start moves past each match by searchText.Length, which is at least 1 here,
                    // so the loop always ends.
                    start = found + searchText.Length;
                    found = body.IndexOf(searchText, start, StringComparison.OrdinalIgnoreCase);
                }
                // Whatever follows the last match, or the whole body when nothing matched, is
                // appended encoded.
                bodyHtml += HttpUtility.HtmlEncode(body.Substring(start));

                // The link opens the discussion and emphasizes the post
                QueryString qsResult = QueryString.FromCurrent();
                // The result link starts from the current query string passed through Clean with
                // the control's prefix before the result keys are added.
                qsResult.Clean(this.mlQueryStringPrefix);
                if (this.mlMode == ModeEnum.Forum)
                {
                    // Only forum mode adds the discussion id under "did"; both modes add the post
                    // id under "mpids".
                    qsResult.Add(this.mlQueryStringPrefix + "did", discussionID.ToString());
                }
                qsResult.Add(this.mlQueryStringPrefix + "mpids", postID.ToString());
                // With smart bookmarks on, the link jumps to the post's anchor, "#" + ClientBaseID
                // + "-post-" + id.
                string hashPost = (this.mlEnableSmartBookmarks.Value) ? "#" + this.ClientBaseID + "-post-" + postID : "";

                HyperLink link = new HyperLink();
                link.CssClass = this.mlCssClasses.Search.ResultItem_link;
                link.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + qsResult.ToString() + hashPost;
                // A discussion with no title is linked as "(no title)".
                link.Text = HttpUtility.HtmlEncode((title == "") ? "(no title)" : title);

                Label lblWrittenBy = new Label();
                lblWrittenBy.CssClass = this.mlCssClasses.Search.ResultItem_writtenBy;
                // The date is appended only when the post has a timestamp, formatted with
                // mlDateTimeFormat.
                lblWrittenBy.Text = "written by " + HttpUtility.HtmlEncode(writtenBy) + ((timestamp == DateTime.MinValue) ? "" : ", " + timestamp.ToString(this.mlDateTimeFormat));

                // Even positions use the row class and odd positions the alternate class.
                string rowClass = (count % 2 == 0) ? this.mlCssClasses.Search.ResultItem_row : this.mlCssClasses.Search.ResultItem_row_alternate;

                writer.Write("<tr id=\"trSearchResult" + postID + "\" class=\"" + rowClass + "\">");
                writer.Write("\t\t<td style=\"padding:6px 4px 6px 4px;\">");
                link.RenderControl(writer);
                writer.Write("<br />");
                lblWrittenBy.RenderControl(writer);
                // bodyHtml is written unencoded because each piece was already encoded when the
                // highlight was built.
                writer.Write("<div class=\"" + this.mlCssClasses.Search.ResultItem_body + "\">" + bodyHtml + "</div>");
                writer.Write("</td>");
                writer.Write("</tr>");
                count++;
            }
            writer.Write("</table>");
        }
    }


}
