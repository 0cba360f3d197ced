using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        private void WriteAdminEditCategory(HtmlTextWriter writer)
        {
            bool isNewCategory = Params.CategoryID == 0;
            if (!Access.DiscussionCanEdit(this.dUser, this.mlConfig, isNewCategory))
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

            QueryString qs = QueryString.FromCurrent();
            string sCategoryID = qs[this.mlQueryStringPrefix + "aec"];
            int iCategoryID = 0;
            int.TryParse(sCategoryID, out iCategoryID);

            DataTable tHeader = this.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories WHERE ID = " + iCategoryID);

            if (tHeader.Rows.Count > 0)
            {
                DataRow rHeader = tHeader.Rows[0];

                string title = (rHeader.IsNull("Title")) ? "" : (string)rHeader["Title"];

                string description = (rHeader.IsNull("Description")) ? "" : (string)rHeader["Description"];


                object oParentCategoryID = this.dbCommand.ExecuteScalar("SELECT COALESCE(PID, 0) FROM Syvivik_Discussions_Categories WHERE ID = " + iCategoryID);
                int parentCategoryID = (oParentCategoryID == null) ? 0 : Convert.ToInt32(oParentCategoryID);

                this._valEditCategorySummary.Visible = true;
                this._valEditCategorySummary.RenderControl(writer);
                writer.Write("<table width=\"100%\" cellpadding=\"4\" cellspacing=\"0\" border=\"0\">");
                writer.Write("\t<tr id=\"trTitle\">");
                writer.Write("\t\t<td align=\"right\">Title:&nbsp;");
                this._valEditCategoryTitle.RenderControl(writer);
                writer.Write("</td>");
                writer.Write("\t\t<td width=\"99%\">");
                this._tbEditCategoryTitle.Width = new Unit(100, UnitType.Percentage);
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
                string sParentChecked = (parentCategoryID == 0) ? "checked=\"checked\"": "";
                writer.Write("<tr><td>");
                this._valEditCategoryInvalidParentCategory.RenderControl(writer);
                writer.Write("</td><td>");
                writer.Write("<input type=\"radio\" name=\"category\" value=\"0\"" + sParentChecked + ">");
                writer.Write("Root");
                writer.Write("</td></tr>");


                DataTable tCategory = this.GetCategoryHierarchy(0);
                foreach (DataRow rCategory in tCategory.Rows)
                {
                    int ThisCategoryID = (int)rCategory["ID"];
                    string Title = (rCategory.IsNull("Title")) ? "" : (string)rCategory["Title"];
                    int Level = (int)rCategory["level"] + 1;
                    string sChecked = (ThisCategoryID == parentCategoryID) ? "checked=\"checked\"" : "";

                    string dashes = "";
                    for (int i = 0; i < Level; i++)
                    {
                        dashes += "&nbsp;&nbsp;&nbsp;&nbsp;";
                    }

                    writer.Write("<tr><td>&nbsp;</td><td>");
                    writer.Write(dashes);
                    writer.Write("<input type=\"radio\" name=\"category\" value=\"" + ThisCategoryID + "\"" + sChecked + ">");
                    writer.Write(HttpUtility.HtmlEncode(Title));
                    writer.Write("</td></tr>");

                }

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


        private void WriteAdminEditSmartMenuHome(HtmlTextWriter writer)
        {
            if (!this.dUser.IsAdmin)
            {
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

            string body = (string)this.dbCommand.ExecuteScalar("SELECT COALESCE(SmartMenuHomePage, '') FROM Syvivik_Discussions_Configure");
            this.dbCommand.End();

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

            QueryString qsBack = QueryString.FromCurrent();
            qsBack.Remove(this.mlQueryStringPrefix + "hpcl");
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
            DataTable tCategory = this.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories");
            this.dbCommand.End();

            if (t.Rows.Count == 0)
            {
                writer.Write("<tr><td colspan=\"5\"><span style=\"color:Red;font-size:16px;\">No comment tracks found</span></td></tr>");
            }

            foreach (DataRow r in t.Rows)
            {
                int discussionID = (int)r["ID"];
                int categoryID = (r.IsNull("CategoryID")) ? 0 : (int)r["CategoryID"];

                string title = (r.IsNull("Title")) ? "" : (string)r["Title"];
                string PageIdent = (r.IsNull("PageIdent")) ? "" : (string)r["PageIdent"];

                HyperLink linkEdit = new HyperLink();
                linkEdit.Text = "Edit";
                QueryString qsEdit = QueryString.FromCurrent();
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
                    DataTable t2 = Utils.GetParentPath(tCategory, categoryID, "ID", "PID");
                    string path = "";
                    foreach (DataRow r2 in t2.Rows)
                    {
                        string ctitle = (r2.IsNull("Title")) ? "" : (string)r2["Title"];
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
            int.TryParse(sDiscussionID, out discussionID);

            DataRow rDiscussion = this.dbCommand.FillDataRow("SELECT * FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);

            int categoryID = (rDiscussion.IsNull("CategoryID")) ? 0 : (int)rDiscussion["CategoryID"];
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
            writer.Write("\t\t\t</td><td style=\"padding-left:5px;\"><span style=\"font-size:11px;color:#666;\">Careful : If you change PageIdent, you MUST set <span style=\"color:blue;\">mlPageIdent</span> accordingly on the page(s) that host this comment track</span>");
            writer.Write("\t\t\t</td></tr></table>");
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            string sDetachedChecked = (categoryID == -1) ? "checked=\"checked\"" : "";
            writer.Write("\t<tr id=\"trDetach\">");
            writer.Write("\t\t<td>&nbsp;</td>");
            writer.Write("\t\t<td>");
            writer.Write("\t\t\t<input type=\"radio\" name=\"category\" value=\"-1\"" + sDetachedChecked + ">");
            writer.Write("Detached <span style=\"font-size:11px;color:#666;\">(comment track will not participate in the forum)</span>");
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            string sParentChecked = (categoryID == 0) ? "checked=\"checked\"" : "";
            writer.Write("<tr><td></td><td>");
            writer.Write("<input type=\"radio\" name=\"category\" value=\"0\"" + sParentChecked + ">");
            writer.Write("Root");
            writer.Write("</td></tr>");

            DataTable tCategory = this.GetCategoryHierarchy(0);
            foreach (DataRow rCategory in tCategory.Rows)
            {
                int thisCategoryID = (int)rCategory["ID"];
                string Title2 = (rCategory.IsNull("Title")) ? "" : (string)rCategory["Title"];
                int level = (int)rCategory["level"] + 1;
                string sChecked = (thisCategoryID == categoryID) ? "checked=\"checked\"" : "";

                string dashes = "";
                for (int i = 0; i < level; i++)
                {
                    dashes += "&nbsp;&nbsp;&nbsp;&nbsp;";
                }

                writer.Write("<tr><td>&nbsp;</td><td>");
                writer.Write(dashes);
                writer.Write("<input type=\"radio\" name=\"category\" value=\"" + thisCategoryID + "\"" + sChecked + ">");
                writer.Write(HttpUtility.HtmlEncode(Title2));
                writer.Write("</td></tr>");

            }

            writer.Write("\t<tr id=\"trSaveCancel\">");
            writer.Write("\t\t<td colspan=\"2\">");
            this._btnHandlePageCommentsSave.RenderControl(writer);
            writer.Write("&nbsp;&nbsp;");
            this._btnHandlePageCommentsCancel.RenderControl(writer);
            writer.Write("\t\t</td>");
            writer.Write("\t</tr>");
            writer.Write("</table>");
        }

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
            qs.Add(this.mlQueryStringPrefix + "upp", "0");
            int count = 0;

            DataTable t = this.dbCommand.FillDataTable("SELECT u.*, ut.Title AS UserType FROM Syvivik_Discussions_DUser AS u INNER JOIN Syvivik_Discussions_DUser_Type AS ut ON u.UserTypeID = ut.ID ORDER BY ut.ID, u.Nickname");
            foreach (DataRow r in t.Rows)
            {
                int ID = (int)r["ID"];
                string Nickname = (r.IsNull("Nickname")) ? "unknown" : (string)r["Nickname"];
                string Nickpic = (r.IsNull("Nickpic")) ? "" : (string)r["Nickpic"];
                string UserType = (r.IsNull("UserType")) ? "unknown" : (string)r["UserType"];
                int UserTypeID = (r.IsNull("UserTypeID")) ? 0 : (int)r["UserTypeID"];

                bool isAdmin = (UserTypeID == 1);

                qs[this.mlQueryStringPrefix + "upp"] = ID.ToString();

                HyperLink link = new HyperLink();
                link.NavigateUrl = ((Page)HttpContext.Current.Handler).Request.Url.AbsolutePath + qs.ToString() + hashBack;
                link.Text = HttpUtility.HtmlEncode(Nickname);

                Image img = new Image();
                img.ImageUrl = (string.IsNullOrEmpty(Nickpic)) ? ((isAdmin) ? this.mlImageUrls.Miscellaneous.DiscussionsLogo : this.mlImageUrls.Miscellaneous.DefaultUser) : Folders.GetNickpicFolderUrl(this.mlNickpicFolderUrl) + "/" + Nickpic;
                img.Style.Add("height", "32px");

                Label lblType = new Label();
                lblType.Text = HttpUtility.HtmlEncode(UserType);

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
    }


}
