/*
 * Renders a forum tree as HTML table rows, depth-first. WriteSmartForumMenu_writeCategory writes
 * one category row, then that category's sticky discussions through
 * WriteSmartForumMenu_writeDiscussionList, then each subcategory by recursion, then the remaining
 * discussions. A shared ArrayList of ancestor IDs gives each row an ID built from its path, so a
 * discussion's row ID extends the row ID of its category. Leading indent cells plus a title
 * colspan that fills out to pMaxLevel give every row the same total width, so the count, notify
 * and action columns line up. Client behaviour is wired through onclick strings that call
 * ml.Discussions script functions with ClientBaseID, and only tr elements are written, so the
 * caller must already have opened the table.
 */
using System;
using System.Configuration.Provider;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Globalization;
using System.Collections;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        /// <summary>
        /// Writes one tr per row of pdvDiscussions, in the view's order. pCategoryLevel is the
        /// owning category's display level, and the rows are indented one step deeper. pIDPath is
        /// that category's ID path, which is extended with "-d" and the discussion ID to form each
        /// row's ID.
        /// </summary>
        private void WriteSmartForumMenu_writeDiscussionList(
            HtmlTextWriter writer,
            DataView pdvDiscussions,
            int pCategoryID, int pCategoryLevel, int pMaxLevel,
            string pIDPath)
        {
            // When smart bookmarks are on, every link ends in a fragment pointing at the element
            // ID ClientBaseID + "top". When they are off, the empty string adds nothing to the
            // URLs or to the script arguments.
            string anchor;

            if (mlEnableSmartBookmarks.Value)
                anchor = "#" + this.ClientBaseID + "top";
            else
                anchor = "";

            // The permission checks depend only on the user, the config and this flag, so they run
            // once per call and not once per row.
            bool isRootCategory = pCategoryID == 0;

            Boolean canDeleteDiscussion = Discussions.Access.DiscussionCanDelete(this.dUser, this.mlConfig, isRootCategory);
            Boolean canStickDiscussion = Discussions.Access.DiscussionCanStick(this.dUser, this.mlConfig, isRootCategory);
            Boolean canEditDiscussion = Discussions.Access.DiscussionCanEdit(this.dUser, this.mlConfig, isRootCategory);

            foreach (DataRowView drvDiscussion in pdvDiscussions)
            {
                // Nullable columns fall back to defaults, so a row with a null Title shows
                // "unknown", and null counts show 0. ID has no null check and must be present.
                DataRow dRow = drvDiscussion.Row;

                int discussionID = (int)dRow["ID"];
                string discussionTitle = dRow.IsNull("Title") ? "unknown" : (string)dRow["Title"];
                bool isPoll = dRow.IsNull("IsPoll") ? false : (bool)dRow["IsPoll"];
                int viewCount = dRow.IsNull("ViewCount") ? 0 : (int)dRow["ViewCount"];
                int postCount = dRow.IsNull("PostCount") ? 0 : (int)dRow["PostCount"];
                // The first post opens the discussion, so replies are posts minus one: PostCount 5
                // gives 4, and PostCount 0 gives 0 rather than -1.
                int replyCount = postCount == 0 ? 0 : postCount - 1;
                int newReplyCount = dRow.IsNull("NewReplyCount") ? 0 : (int)dRow["NewReplyCount"];
                var isSubscribing = dRow.IsNull("IsSubscribing") ? false : (bool)dRow["IsSubscribing"];
                // A null Status counts as "Open". Only the exact string "Closed" changes the icon
                // and the action cell below.
                var status = dRow.IsNull("Status") ? "Open" : (string)dRow["Status"];
                bool isSticky = dRow.IsNull("Sticky") ? false : (bool)dRow["Sticky"];

                // One level deeper than the category. With category level 2, thisLevel is 3,
                // giving 3 indent cells.
                int thisLevel = pCategoryLevel + 1;

                string thisIdPath = pIDPath + "-d" + discussionID;
                string rowId = this.ClientBaseID + "-trMenu-" + thisIdPath;

                // The hover handlers swap the row's class between the hover and normal classes.
                // They overwrite any class the row had.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, rowId);
                writer.AddAttribute("onmouseover", "this.className='" + this.mlCssClasses.Menu.SmartItemRowHover + "'");
                writer.AddAttribute("onmouseout", "this.className='" + this.mlCssClasses.Menu.SmartItemRow + "'");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                {
                    // indent cells
                    for (int i = thisLevel; i > 0; i--)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, this.ClientBaseID + "-indent");
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.Write("&nbsp;");
                        writer.RenderEndTag();
                    }

                    // knob cell
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, "24px");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "0 2px 0 2px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    {
                        Image img = new Image();
                        // Closed takes priority over hot, and within each state isPoll picks the
                        // poll variant. For example, with the config threshold at 20, a value of
                        // 25 and status "Open", the row shows MarkPollHot for a poll and
                        // MarkDefaultHot otherwise. A null value counts as 0, so it is hot only if
                        // the threshold is 0 or below.
                        int hotTopicReplyCount = dRow.IsNull("HotTopicReplyCount") ? 0 : (int)dRow["HotTopicReplyCount"];
                        if (status == "Closed")
                            img.ImageUrl = isPoll ?
                                this.mlImageUrls.Menu.MarkPollClosed :
                                this.mlImageUrls.Menu.MarkDefaultClosed;
                        else
                            if (hotTopicReplyCount >= mlConfig.HotTopicReplyCount)
                                img.ImageUrl = isPoll ?
                                    this.mlImageUrls.Menu.MarkPollHot :
                                    this.mlImageUrls.Menu.MarkDefaultHot;
                            else
                                img.ImageUrl = isPoll ?
                                    this.mlImageUrls.Menu.MarkPoll :
                                    this.mlImageUrls.Menu.MarkDefault;
                        img.Style.Add("width", "20px");
                        img.Style.Add("margin-right", "2px");
                        img.ImageAlign = ImageAlign.AbsMiddle;
                        img.RenderControl(writer);
                    }
                    writer.RenderEndTag();

                    // Title cell
                    {
                        // The colspan fills the width left after the indent cells and the knob.
                        // With pMaxLevel 3 and thisLevel 2, colspan is 2, so 2 indents + knob + 2
                        // = 5 columns before the count cells. This matches a level-1 category row:
                        // 0 indents + knob + image + colspan 3.
                        int colSpan = pMaxLevel - thisLevel + 1;
                        writer.AddAttribute(HtmlTextWriterAttribute.Colspan, colSpan.ToString(CultureInfo.InvariantCulture));
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.TitleColumn);
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {
                            // The link starts from the current query string, calls Clean with the
                            // control's prefix, then adds the prefixed did parameter carrying this
                            // discussion's ID. Request path, query and anchor are then joined into
                            // the URL.
                            QueryString newLink = QueryString.FromCurrent();
                            newLink.Clean(this.mlQueryStringPrefix);
                            newLink.Add(this.mlQueryStringPrefix + "did", discussionID.ToString(CultureInfo.InvariantCulture));

                            HyperLink link = new HyperLink();
                            link.Text = HttpUtility.HtmlEncode(discussionTitle);
                            // The row matching Params.DiscussionID gets the selected class, which
                            // marks the discussion currently open.
                            link.CssClass = discussionID == this.Params.DiscussionID ?
                                this.mlCssClasses.Menu.TitleLink_discussion_selected :
                                this.mlCssClasses.Menu.TitleLink_discussion;
                            link.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + newLink.ToString() + anchor;
                            link.RenderControl(writer);

                            // The new-replies marker appears only for a logged-in user with a
                            // positive NewReplyCount. Anonymous visitors never see it, even when
                            // the count column is filled.
                            if (dUser.IsLoggedIn && newReplyCount > 0)
                            {
                                Image nr = new Image();
                                nr.ImageUrl = this.mlImageUrls.ForumActions.HaveNewReplies;
                                nr.ImageAlign = ImageAlign.AbsMiddle;
                                nr.Style.Add(HtmlTextWriterStyle.MarginLeft, "2px");
                                nr.ToolTip = "New Posts in this Discussion since your last logon";
                                nr.RenderControl(writer);
                            }

                            // The manage button appears when any one of the three permissions is
                            // granted. All three flags go to the overlay script so it can decide
                            // which actions to offer.
                            if (canDeleteDiscussion || canStickDiscussion || canEditDiscussion)
                            {
                                Image im = new Image();
                                im.ImageUrl = mlImageUrls.Miscellaneous.ManageButton;
                                im.Attributes.Add("onmouseover", "this.src='" + mlImageUrls.Miscellaneous.ManageButton_hover + "'");
                                im.Attributes.Add("onmouseout", "this.src='" + mlImageUrls.Miscellaneous.ManageButton + "'");
                                im.Style.Add("height", "12px");
                                im.Style.Add("margin-left", "2px");
                                im.ImageAlign = ImageAlign.AbsMiddle;
                                HyperLink l = new HyperLink();
                                l.Controls.Add(im);
                                l.NavigateUrl = "http://";
                                // bool.ToString() gives "True" or "False", so ToLower turns them
                                // into JavaScript literals. isSticky is passed so the overlay
                                // knows the current state. The trailing "return false;" stops the
                                // browser from following the placeholder href.
                                l.Attributes.Add(
                                        "onclick",
                                        "ml.Discussions.smartMenuDiscussionAdminOverlay('" + this.ClientBaseID + "', " +
                                            pCategoryID + ", " +
                                            discussionID + ", this, " +
                                            (isSticky ? "true" : "false") + ", '" +
                                            this.mlCssClasses.Post.DeleteLink + "', '" +
                                            this.mlCssClasses.Post.StickLink + "', '" +
                                            this.mlCssClasses.Post.EditLink + "', " +
                                            canDeleteDiscussion.ToString().ToLower() + ", " +
                                            canStickDiscussion.ToString().ToLower() + ", " +
                                            canEditDiscussion.ToString().ToLower() + ", '" +
                                            anchor +
                                        "');" +
                                        "return false;");
                                l.RenderControl(writer);
                            }

                            if (isSticky)
                            {
                                Image s = new Image();
                                s.ImageUrl = mlImageUrls.Menu.StickyItem;
                                s.Style.Add("width", "16px");
                                s.Style.Add("margin-left", "2px");
                                s.ImageAlign = ImageAlign.AbsMiddle;
                                s.RenderControl(writer);
                            }
                        }
                        writer.RenderEndTag();
                    }

                    // Topic Count cell
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.TopicCountColumn);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.Write("&nbsp;");
                    writer.RenderEndTag();

                    // Reply count cell
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.ReplyCountColumn);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // replyCount and viewCount are ints, written through the writer's Write
                    // overload that takes an integer.
                    writer.Write(replyCount);
                    writer.RenderEndTag();

                    // View count cell
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.ViewCountColumn);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.Write(viewCount);
                    writer.RenderEndTag();

                    // Notify cell
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.NotifyColumn);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Logged-in users get a checkbox that shows their current subscription and
                    // calls toggleNotify with this discussion's ID when clicked. Anonymous users
                    // get a disabled checkbox with an explanatory title.
                    var chkNotify = new HtmlInputCheckBox();
                    if (dUser.IsLoggedIn)
                    {
                        if (isSubscribing)
                        {
                            chkNotify.Checked = true;
                            chkNotify.Attributes.Add("title", "You are notified by email each time a new post is added to this discussion, clear checkbox to cancel notifications for this discussion.");
                        }
                        else
                            chkNotify.Attributes.Add("title", "Select checkbox to be emailed a notification each time a new post is added to this discussion.");
                        chkNotify.Attributes.Add("onclick", "ml.Discussions.toggleNotify('" + this.ClientBaseID + "', " + discussionID + ")");
                    }
                    else
                    {
                        chkNotify.Attributes.Add("title", "You need to be logged in to specify your notifications");
                        chkNotify.Disabled = true;
                    }

                    chkNotify.RenderControl(writer);
                    writer.RenderEndTag();

                    // Action cell
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (Params.DiscussionID == discussionID)
                    {
                        // The branches are checked in order: closed first, then reply permission,
                        // then not logged in. A logged-in user without reply permission on an open
                        // discussion gets an empty cell.
                        if (status == "Closed")
                        {
                            Image img = new Image();
                            img.Style.Add("width", "20px");
                            img.ImageUrl = mlImageUrls.Menu.NewPost_SmartMenu_Dis;
                            img.ToolTip = "This discussion is closed";
                            img.RenderControl(writer);
                        }
                        else if (Access.ReplyCanAdd(this.dUser, this.mlConfig) == true)
                        {
                            Image newPost = new Image();
                            newPost.Style.Add("width", "20px");
                            newPost.ImageAlign = ImageAlign.AbsMiddle;
                            newPost.ImageUrl = mlImageUrls.Menu.NewPost_SmartMenu_Reg;
                            newPost.Attributes.Add("onmouseover", "this.src='" + mlImageUrls.Menu.NewPost_SmartMenu_Hot + "'");
                            newPost.Attributes.Add("onmouseout", "this.src='" + mlImageUrls.Menu.NewPost_SmartMenu_Reg + "'");
                            newPost.ToolTip = "Add a reply to this discussion";

                            HyperLink hlNewPost = new HyperLink();
                            hlNewPost.Controls.Add(newPost);

                            // Unlike the title link, this query string is not cleaned. It keeps
                            // the current parameters, including the selected discussion, and adds
                            // the prefixed anr=1.
                            QueryString newLink = QueryString.FromCurrent();
                            newLink.Add(this.mlQueryStringPrefix + "anr", "1");
                            hlNewPost.NavigateUrl = HttpContext.Current.Request.Url.AbsolutePath + newLink.ToString() + anchor;
                            hlNewPost.RenderControl(writer);
                        }
                        else if (!this.dUser.IsLoggedIn)
                        {
                            Image img = new Image();
                            img.Style.Add("width", "20px");
                            img.ImageUrl = mlImageUrls.Menu.NewPost_SmartMenu_Dis;
                            img.ToolTip = "You need to login to add a reply";
                            img.RenderControl(writer);
                        }
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes the row for pCategoryID, then its children, recursing for each subcategory.
        /// pdtCategories needs a primary key for Rows.Find, and pCategoryID must exist: Find
        /// returns null for a missing key, and the next line then fails. pIDStack is shared and
        /// changed across the whole recursion.
        /// </summary>
        private void WriteSmartForumMenu_writeCategory(
            HtmlTextWriter writer,
            DataTable pdtCategories,
            DataTable pdtDiscussions,
            int pCategoryID,
            ArrayList pIDStack,
            int pMaxLevel)
        {
            // Same bookmark fragment rule as the discussion rows, so category actions return to
            // the same place.
            string anchor;
            if (this.mlEnableSmartBookmarks.Value)
                anchor = "#" + this.ClientBaseID + "top";
            else
                anchor = "";



            // ID, PID, Level, DiscussionCount and IsOpen are cast without null checks, so those
            // columns must be non-null for every category.
            DataRow dr = pdtCategories.Rows.Find(pCategoryID);
            int id = (int)dr["ID"];
            int parentID = (int)dr["PID"];
            string title = dr.IsNull("Title") ? "" : (string)dr["Title"];
            // The stored Level is zero-based, and display levels start at 1: stored 0 gives level
            // 1, the top rows that get the level-1 styles. subCatLevel holds the same value and is
            // what the discussion lists get, so they indent one step past this row.
            int level = (int)dr["Level"] + 1;

            int postCount = dr.IsNull("PostCount") ? 0 : (int)dr["PostCount"];
            int newReplyCount = dr.IsNull("NewReplyCount") ? 0 : (int)dr["NewReplyCount"];
            int discussionCount = (int)dr["DiscussionCount"];

            // For categories the post count is shown unchanged; no opening post is subtracted as
            // it is for discussions.
            int replyCount = postCount;

            bool isOpen = (bool)dr["IsOpen"];

            int subCatLevel = (int)dr["Level"] + 1;

            // Pops IDs until the top of the stack is this category's parent, then pushes this ID.
            // Rendering is depth-first, so the parent is still on the stack. For example, with
            // stack [1,5,9] and category 7 under parent 5, 9 is removed and 7 added, giving
            // [1,5,7]. If the parent is not found, the stack is emptied and the path is just this
            // ID.
            for (int i = pIDStack.Count - 1; i >= 0; i--)
            {
                if ((int)pIDStack[i] == parentID)
                    break;
                pIDStack.RemoveAt(i);
            }
            pIDStack.Add(id);

            // The path joins the stack with hyphens: [1,5,7] becomes "1-5-7", and the row ID is
            // ClientBaseID + "-trMenu-1-5-7".
            string thisIdPath = "";
            for (int i = 0; i < pIDStack.Count; i++)
            {
                if (thisIdPath != "")
                    thisIdPath += "-";
                thisIdPath += (int)pIDStack[i];
            }
            string rowId = this.ClientBaseID + "-trMenu-" + thisIdPath;

            writer.AddAttribute(HtmlTextWriterAttribute.Id, rowId);
            // Level-1 rows get a fixed class and no hover handlers. Deeper rows swap classes on
            // hover like discussion rows.
            if (level == 1)
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.CategoryRow_level1);
            else
            {
                writer.AddAttribute("onmouseover", "this.className='" + this.mlCssClasses.Menu.SmartItemRowHover + "'");
                writer.AddAttribute("onmouseout", "this.className='" + this.mlCssClasses.Menu.SmartItemRow + "'");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            {
                // indent cells
                int indent = level - 1;
                // Category rows have level-1 indent cells plus knob and image cells. The colspan
                // pMaxLevel-level+1 brings the total to pMaxLevel+2, the same width as discussion
                // rows.
                int colSpan = pMaxLevel - level + 1;
                for (int i = 0; i < indent; i++)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.ClientBaseID + "-indent");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.Write("&nbsp;");
                    writer.RenderEndTag();
                }

                // knob cell
                writer.AddAttribute(HtmlTextWriterAttribute.Width, "24px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "0 2px 0 2px");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                {
                    Image img = new Image();
                    // The toggle image ID includes the category ID. The click handler passes the
                    // row ID so the script can find the row being opened or closed.
                    img.Attributes.Add("id", this.ClientBaseID + "-imgToggle-" + id);
                    img.ImageUrl = this.mlImageUrls.Menu.ToggleOpen;
                    img.Attributes.Add("onclick", "ml.Discussions.ToggleMenuItem('" + rowId + "'); return false;");
                    img.RenderControl(writer);
                }
                writer.RenderEndTag();

                // Image cell
                writer.AddAttribute(HtmlTextWriterAttribute.Width, "24px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "0 2px 0 2px");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                {
                    Image img = new Image();
                    img.ImageUrl = this.mlImageUrls.Menu.Category;
                    img.Style.Add("width", "20px");
                    img.ImageAlign = ImageAlign.AbsMiddle;
                    img.RenderControl(writer);
                }
                writer.RenderEndTag();

                // Title cell
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, colSpan.ToString(CultureInfo.InvariantCulture));
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.TitleColumn);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                {
                    // The title link has an empty href. Its onclick toggles the row and returns
                    // false, so clicking the title never navigates. Both branches write the same
                    // markup.
                    if (level == 1)
                        writer.Write(
                            "<a href=\"\" class=\"" + this.mlCssClasses.Menu.TitleLink_category + "\" onclick=\"ml.Discussions.ToggleMenuItem('" + rowId + "');return false;\">" +
                            HttpUtility.HtmlEncode(title) +
                            "</a>");
                    else
                        writer.Write(
                            "<a href=\"\" class=\"" + this.mlCssClasses.Menu.TitleLink_category + "\" onclick=\"ml.Discussions.ToggleMenuItem('" + rowId + "');return false;\">" +
                            HttpUtility.HtmlEncode(title) +
                            "</a>");

                    // Root here means the category's parent ID is 0, and that flag drives the
                    // category delete and edit permission checks.
                    Boolean isRootCategory = (parentID == 0);
                    Boolean canDelete = Discussions.Access.CategoryCanDelete(this.dUser, this.mlConfig, isRootCategory);
                    Boolean canEdit = Discussions.Access.CategoryCanEdit(this.dUser, this.mlConfig, isRootCategory);
                    if (canDelete || canEdit)
                    {
                        Image im = new Image();
                        im.ImageUrl = mlImageUrls.Miscellaneous.ManageButton;
                        im.Attributes.Add("onmouseover", "this.src='" + mlImageUrls.Miscellaneous.ManageButton_hover + "'");
                        im.Attributes.Add("onmouseout", "this.src='" + mlImageUrls.Miscellaneous.ManageButton + "'");
                        im.Style.Add("height", "12px");
                        im.Style.Add("margin-left", "2px");
                        im.ImageAlign = ImageAlign.AbsMiddle;
                        HyperLink l = new HyperLink();
                        l.Controls.Add(im);
                        l.NavigateUrl = "http://";

                        // pCategoryID is passed to the overlay. It equals id, since the row was
                        // found by that key.
                        l.Attributes.Add("onclick",
                            "ml.Discussions.smartMenuCategoryAdminOverlay('" + this.ClientBaseID + "', " + pCategoryID + ", this, '" +
                                this.mlCssClasses.Post.DeleteLink + "','" + this.mlCssClasses.Post.EditLink + "', " +
                                canDelete.ToString().ToLower() + ", " + canEdit.ToString().ToLower() + ", '" + anchor + "');" +
                                "return false;"
                            );
                        l.RenderControl(writer);
                    }
                }
                writer.RenderEndTag();   // td

                // Topic Count cell
                writer.AddAttribute(HtmlTextWriterAttribute.Class, level == 1 ? this.mlCssClasses.Menu.TopicCountColumn_level1 : this.mlCssClasses.Menu.TopicCountColumn);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(discussionCount);
                writer.RenderEndTag();

                // Reply count cell
                writer.AddAttribute(HtmlTextWriterAttribute.Class, level == 1 ? this.mlCssClasses.Menu.ReplyCountColumn_level1 : this.mlCssClasses.Menu.ReplyCountColumn);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(replyCount);
                writer.RenderEndTag();

                // View count cell
                writer.AddAttribute(HtmlTextWriterAttribute.Class, level == 1 ? this.mlCssClasses.Menu.ViewCountColumn_level1 : this.mlCssClasses.Menu.ViewCountColumn);
                // The view-count cell stays blank for categories but is written to keep the column
                // count.
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write("&nbsp;");
                writer.RenderEndTag();

                // Notify cell
                if (level > 1)
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, this.mlCssClasses.Menu.NotifyColumn);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write("&nbsp;");
                writer.RenderEndTag();

                // Action cell
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // Both add checks are called with false for the root flag, whatever this
                // category's position, so the button appears the same way at every level.
                Boolean canAddCategory = Access.CategoryCanAdd(this.dUser, this.mlConfig, false);
                Boolean canAddDiscussion = Access.DiscussionCanAdd(this.dUser, this.mlConfig, false);
                if (canAddCategory || canAddDiscussion)
                {
                    string addNewToolTip;
                    // The tooltip names only what the user may add. When just discussions are
                    // allowed, the last branch applies.
                    if (canAddCategory && canAddDiscussion)
                        addNewToolTip = "Add a Sub Category, a Discussion or a Poll";
                    else if (canAddCategory)
                        addNewToolTip = "Add a Sub Category";
                    else
                        addNewToolTip = "Add a Discussions or a Poll";

                    Image img = new Image();
                    img.Style.Add("width", "20px");
                    img.ImageAlign = ImageAlign.AbsMiddle;
                    img.ImageUrl = this.mlImageUrls.Menu.AddNew;
                    img.Attributes.Add("onmouseover", "this.src='" + this.mlImageUrls.Menu.AddNew_hover + "'");
                    img.Attributes.Add("onmouseout", "this.src='" + this.mlImageUrls.Menu.AddNew + "'");

                    HyperLink l = new HyperLink();
                    l.Controls.Add(img);
                    l.NavigateUrl = "http://";
                    l.ToolTip = addNewToolTip;

                    // The script gets this category's ID, the normal and hover icons for the
                    // category, discussion and poll choices, both permission flags and the anchor.
                    // "return false;" keeps the placeholder href from being followed.
                    l.Attributes.Add(
                        "onclick",
                        "ml.Discussions.smartMenuCategoryAddNew('" +
                            this.ClientBaseID + "'," + id + 
                            ",this,'" + this.mlImageUrls.Menu.NewCategory_SmartMenu_Reg + "','" + this.mlImageUrls.Menu.NewCategory_SmartMenu_Hot +
                            "','" + this.mlImageUrls.Menu.NewDiscussion_SmartMenu_Reg + "','" + this.mlImageUrls.Menu.NewDiscussion_SmartMenu_Hot +
                            "','" + this.mlImageUrls.Menu.NewPoll_SmartMenu_Reg + "','" + this.mlImageUrls.Menu.NewPoll_SmartMenu_Hot +
                            "'," + canAddCategory.ToString().ToLower() + "," + canAddDiscussion.ToString().ToLower() + ", '" + anchor +
                            "');" +
                            "return false;"
                            );
                    l.RenderControl(writer);
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            // Do stickied discussions first
            DataView dvDiscussions = new DataView(pdtDiscussions, "CategoryID = " + id + " AND Sticky = 1", "ID", DataViewRowState.CurrentRows);
            this.WriteSmartForumMenu_writeDiscussionList(writer, dvDiscussions, id, subCatLevel, pMaxLevel, thisIdPath);

            // Write the Sub-Category Tree
            DataView dv_subCategory = new DataView(pdtCategories);
            dv_subCategory.RowFilter = "PID = " + id;
            dv_subCategory.Sort = "SortOrder";
            foreach (DataRowView drv in dv_subCategory)
            {
                int subCatID = (int)drv["ID"];
                this.WriteSmartForumMenu_writeCategory(
                    writer,
                    pdtCategories, pdtDiscussions,
                    subCatID, pIDStack, pMaxLevel);
            }

            // Write the category's discussions that are not sticky
            {
                // ISNULL(Sticky, 0) = 0 counts a null Sticky as not sticky. Every discussion of
                // this category therefore appears in exactly one of the two lists, after all
                // subcategories.
                DataView dvDiscussions2 = new DataView(
                    pdtDiscussions,
                    "CategoryID = " + id + " AND ISNULL(Sticky, 0) = 0",
                    "ID",
                    DataViewRowState.CurrentRows);
                // The local thisIdPath is used rather than the stack, which the subcategory calls
                // above have changed. That way these rows still carry this category's path.
                this.WriteSmartForumMenu_writeDiscussionList(writer, dvDiscussions2, id, subCatLevel, pMaxLevel, thisIdPath);
            }
        }
    }
}
