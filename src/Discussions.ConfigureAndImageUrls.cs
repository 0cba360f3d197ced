/*
 * Loads who-may-do-what rules and numeric limits for a Discussions control from the first row of
 * the Syvivik_Discussions_Configure table. Each setting gets a fixed default when its column is
 * null. Configure and its nested PostConfigure keep a reference to the owning control, which
 * supplies the database command, the current mode and the cached `_config` slot that SetNull
 * clears. The same control also gets search CSS class names built from its ClientBaseID, and image
 * URLs for resources embedded in the Discussions assembly. Across all these types a backing field
 * stays null (or NotSet) until a getter fills it with a default and caches it, and any setter
 * replaces the default.
 */
using System.Data;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Util;
using System.Net.Mail;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        #region Configure-object

        /// <summary>
        /// Holds one set of permission rules and limits for its owning control. The constructor
        /// fills it from the database in one pass, and callers may reassign any property
        /// afterwards.
        /// </summary>
        public class Configure
        {
            /// <summary>
            /// Owning control. The constructor uses its dbCommand, the RepliesCanBeAddedBy getter
            /// reads its mlMode, PostConfigure receives it, and SetNull writes its `_config` field.
            /// </summary>
            Discussions _discussionsRef = null;
            /// <summary>
            /// Every construction runs one query. If the table has no rows, no field is touched:
            /// the enum fields keep their default values and the nullable ones stay null, so
            /// MaxUploadFileSize, HotTopicReplyCount and HotTopicDayCount then read as null instead
            /// of 10, 15 and 30.
            /// </summary>
            public Configure(Discussions pDiscussions)
            {
                // Must be assigned first, because the query below and the RepliesCanBeAddedBy
                // getter both go through this reference.
                _discussionsRef = pDiscussions;
                // SELECT * returns every row and every column. If a column named below is absent,
                // the later IsNull lookup by that name throws ArgumentException.
                DataTable mConfig = _discussionsRef.dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Configure");
                // End() runs before any value is read. The values are then taken from the rows
                // already filled into the DataTable in memory.
                _discussionsRef.dbCommand.End();
                // With zero rows the whole block is skipped and the object keeps only its field
                // defaults.
                if (mConfig.Rows.Count > 0)
                {
                    // Only the first row is used; any further rows are ignored.
                    DataRow mRow = mConfig.Rows[0];

                    //_rootCategoriesCanBeAddedBy
                    if (this.RootCategoriesCanBeAddedBy == RootCategoriesCanBeAddedByEnum.NotSet)
                    {
                        // A DBNull column becomes the empty string, which the chain below maps to
                        // the default. A column whose type is not string makes this cast throw
                        // InvalidCastException.
                        string storedValue = mRow.IsNull("RootCategoriesCanBeAddedBy") ? "" : (string)mRow["RootCategoriesCanBeAddedBy"];
                        // Matching is exact and case-sensitive. For example, "Moderators" gives
                        // Moderators, but "moderators", "Admins" or any unknown text falls through
                        // to the last branch, Admins. Here the empty-string default is also
                        // Admins.
                        this._rootCategoriesCanBeAddedBy = storedValue == "" ? RootCategoriesCanBeAddedByEnum.Admins :
                                                           storedValue == "Guests" ? RootCategoriesCanBeAddedByEnum.Guests :
                                                           storedValue == "LoggedInUsers" ? RootCategoriesCanBeAddedByEnum.LoggedInUsers :
                                                           storedValue == "Moderators" ? RootCategoriesCanBeAddedByEnum.Moderators : RootCategoriesCanBeAddedByEnum.Admins;
                    }

                    //_categoriesCanBeAddedBy
                    if (this.CategoriesCanBeAddedBy == CategoriesCanBeAddedByEnum.NotSet)
                    {
                        // Same null-to-empty step as above, but for this rule the empty default is
                        // LoggedInUsers instead of Admins.
                        string storedValue = mRow.IsNull("CategoriesCanBeAddedBy") ? "" : (string)mRow["CategoriesCanBeAddedBy"];
                        // Example: "" gives LoggedInUsers, "Guests" gives Guests, and "Everyone"
                        // reaches the final branch and gives Admins.
                        this._categoriesCanBeAddedBy = storedValue == "" ? CategoriesCanBeAddedByEnum.LoggedInUsers :
                                                       storedValue == "Guests" ? CategoriesCanBeAddedByEnum.Guests :
                                                       storedValue == "LoggedInUsers" ? CategoriesCanBeAddedByEnum.LoggedInUsers :
                                                       storedValue == "Moderators" ? CategoriesCanBeAddedByEnum.Moderators :
                                                       CategoriesCanBeAddedByEnum.Admins;
                    }

                    //_categoriesCanBeEditedBy
                    if (this.CategoriesCanBeEditedBy == CategoriesCanBeEditedByEnum.NotSet)
                    {
                        // The edit and delete rules have no "Guests" branch, so a stored "Guests"
                        // falls through to Admins.
                        string storedValue = mRow.IsNull("CategoriesCanBeEditedBy") ? "" : (string)mRow["CategoriesCanBeEditedBy"];
                        // Empty gives Moderators. Only "LoggedInUsers" and "Moderators" are
                        // matched by name; every other text ends as Admins.
                        this._categoriesCanBeEditedBy = storedValue == "" ? CategoriesCanBeEditedByEnum.Moderators :
                                                        storedValue == "LoggedInUsers" ? CategoriesCanBeEditedByEnum.LoggedInUsers :
                                                        storedValue == "Moderators" ? CategoriesCanBeEditedByEnum.Moderators :
                                                        CategoriesCanBeEditedByEnum.Admins;
                    }

                    //_categoriesCanBeDeletedBy
                    if (this.CategoriesCanBeDeletedBy == CategoriesCanBeDeletedByEnum.NotSet)
                    {
                        // Mirrors the category edit rule: DBNull or empty gives Moderators, and
                        // unmatched text, including "Guests", gives Admins.
                        string storedValue = mRow.IsNull("CategoriesCanBeDeletedBy") ? "" : (string)mRow["CategoriesCanBeDeletedBy"];
                        this._categoriesCanBeDeletedBy = storedValue == "" ? CategoriesCanBeDeletedByEnum.Moderators :
                                                         storedValue == "LoggedInUsers" ? CategoriesCanBeDeletedByEnum.LoggedInUsers :
                                                         storedValue == "Moderators" ? CategoriesCanBeDeletedByEnum.Moderators :
                                                         CategoriesCanBeDeletedByEnum.Admins;
                    }

                    //_rootDiscussionsCanBeAddedBy
                    if (this.RootDiscussionsCanBeAddedBy == RootDiscussionsCanBeAddedByEnum.NotSet)
                    {
                        // Root discussion creation defaults to Admins when empty, the same as root
                        // categories.
                        string storedValue = mRow.IsNull("RootDiscussionsCanBeAddedBy") ? "" : (string)mRow["RootDiscussionsCanBeAddedBy"];
                        // Example: "LoggedInUsers" gives LoggedInUsers, "" gives Admins, and
                        // "loggedinusers" also gives Admins because the comparison is
                        // case-sensitive.
                        this._rootDiscussionsCanBeAddedBy = storedValue == "" ? RootDiscussionsCanBeAddedByEnum.Admins :
                                                            storedValue == "Guests" ? RootDiscussionsCanBeAddedByEnum.Guests :
                                                            storedValue == "LoggedInUsers" ? RootDiscussionsCanBeAddedByEnum.LoggedInUsers :
                                                            storedValue == "Moderators" ? RootDiscussionsCanBeAddedByEnum.Moderators :
                                                            RootDiscussionsCanBeAddedByEnum.Admins;
                    }

                    //_discussionsCanBeAddedBy
                    if (this.DiscussionsCanBeAddedBy == DiscussionsCanBeAddedByEnum.NotSet)
                    {
                        // Unlike the root rule above, non-root discussion creation defaults to
                        // LoggedInUsers when the column is null or empty.
                        string storedValue = mRow.IsNull("DiscussionsCanBeAddedBy") ? "" : (string)mRow["DiscussionsCanBeAddedBy"];
                        this._discussionsCanBeAddedBy = storedValue == "" ? DiscussionsCanBeAddedByEnum.LoggedInUsers :
                                                        storedValue == "Guests" ? DiscussionsCanBeAddedByEnum.Guests :
                                                        storedValue == "LoggedInUsers" ? DiscussionsCanBeAddedByEnum.LoggedInUsers :
                                                        storedValue == "Moderators" ? DiscussionsCanBeAddedByEnum.Moderators :
                                                        DiscussionsCanBeAddedByEnum.Admins;
                    }

                    //_discussionsCanBeEditedBy
                    if (this.DiscussionsCanBeEditedBy == DiscussionsCanBeEditedByEnum.NotSet)
                    {
                        // Editing discussions: empty gives Moderators, and "Guests" is not
                        // recognised, so it gives Admins.
                        string storedValue = mRow.IsNull("DiscussionsCanBeEditedBy") ? "" : (string)mRow["DiscussionsCanBeEditedBy"];
                        this._discussionsCanBeEditedBy = storedValue == "" ? DiscussionsCanBeEditedByEnum.Moderators :
                                                         storedValue == "LoggedInUsers" ? DiscussionsCanBeEditedByEnum.LoggedInUsers :
                                                         storedValue == "Moderators" ? DiscussionsCanBeEditedByEnum.Moderators :
                                                         DiscussionsCanBeEditedByEnum.Admins;
                    }

                    //_discussionsCanBeDeletedBy
                    if (this.DiscussionsCanBeDeletedBy == DiscussionsCanBeDeletedByEnum.NotSet)
                    {
                        // Deleting discussions follows the same three-way mapping as editing, with
                        // Moderators as the empty default.
                        string storedValue = mRow.IsNull("DiscussionsCanBeDeletedBy") ? "" : (string)mRow["DiscussionsCanBeDeletedBy"];
                        this._discussionsCanBeDeletedBy = storedValue == "" ? DiscussionsCanBeDeletedByEnum.Moderators :
                                                          storedValue == "LoggedInUsers" ? DiscussionsCanBeDeletedByEnum.LoggedInUsers :
                                                          storedValue == "Moderators" ? DiscussionsCanBeDeletedByEnum.Moderators :
                                                          DiscussionsCanBeDeletedByEnum.Admins;
                    }

                    //_discussionsCanBeStickedBy
                    if (this.DiscussionsCanBeStickedBy == DiscussionsCanBeStickedByEnum.NotSet)
                    {
                        // Sticking discussions uses the same mapping again: empty gives
                        // Moderators, unmatched text gives Admins.
                        string storedValue = mRow.IsNull("DiscussionsCanBeStickedBy") ? "" : (string)mRow["DiscussionsCanBeStickedBy"];
                        this._discussionsCanBeStickedBy = storedValue == "" ? DiscussionsCanBeStickedByEnum.Moderators :
                                                          storedValue == "LoggedInUsers" ? DiscussionsCanBeStickedByEnum.LoggedInUsers :
                                                          storedValue == "Moderators" ? DiscussionsCanBeStickedByEnum.Moderators :
                                                          DiscussionsCanBeStickedByEnum.Admins;
                    }

                    //_repliesCanBeAddedBy (a stored rule also replaces the getter's default for Comments mode)
                    if (this.RepliesCanBeAddedBy == RepliesCanBeAddedByEnum.NotSet || !mRow.IsNull("RepliesCanBeAddedBy"))
                    {
                        // Reading RepliesCanBeAddedBy in the condition above calls its getter. In
                        // Comments mode that getter turns NotSet into Guests, which makes the
                        // NotSet test false, so the block then runs only when the column is
                        // non-null. Example: Comments mode with DBNull keeps Guests; Comments mode
                        // with "Moderators" stored gives Moderators; other modes with DBNull give
                        // LoggedInUsers. A non-null stored value replaces whatever the field held.
                        string storedValue = mRow.IsNull("RepliesCanBeAddedBy") ? "" : (string)mRow["RepliesCanBeAddedBy"];
                        // Adding replies has a "Guests" branch. Empty text gives LoggedInUsers,
                        // and unknown text gives Admins.
                        this._repliesCanBeAddedBy = storedValue == "" ? RepliesCanBeAddedByEnum.LoggedInUsers :
                                                    storedValue == "Guests" ? RepliesCanBeAddedByEnum.Guests :
                                                    storedValue == "LoggedInUsers" ? RepliesCanBeAddedByEnum.LoggedInUsers :
                                                    storedValue == "Moderators" ? RepliesCanBeAddedByEnum.Moderators :
                                                    RepliesCanBeAddedByEnum.Admins;
                    }

                    //_repliesCanBeEditedBy
                    if (this.RepliesCanBeEditedBy == RepliesCanBeEditedByEnum.NotSet)
                    {
                        // Editing replies: empty gives Moderators, and only "LoggedInUsers" and
                        // "Moderators" are recognised.
                        string storedValue = mRow.IsNull("RepliesCanBeEditedBy") ? "" : (string)mRow["RepliesCanBeEditedBy"];
                        this._repliesCanBeEditedBy = storedValue == "" ? RepliesCanBeEditedByEnum.Moderators :
                                                     storedValue == "LoggedInUsers" ? RepliesCanBeEditedByEnum.LoggedInUsers :
                                                     storedValue == "Moderators" ? RepliesCanBeEditedByEnum.Moderators :
                                                     RepliesCanBeEditedByEnum.Admins;
                    }

                    //_repliesCanBeDeletedBy
                    if (this.RepliesCanBeDeletedBy == RepliesCanBeDeletedByEnum.NotSet)
                    {
                        // Deleting replies mirrors editing, with Moderators as the empty default
                        // and Admins for anything unmatched.
                        string storedValue = mRow.IsNull("RepliesCanBeDeletedBy") ? "" : (string)mRow["RepliesCanBeDeletedBy"];
                        this._repliesCanBeDeletedBy = storedValue == "" ? RepliesCanBeDeletedByEnum.Moderators :
                                                      storedValue == "LoggedInUsers" ? RepliesCanBeDeletedByEnum.LoggedInUsers :
                                                      storedValue == "Moderators" ? RepliesCanBeDeletedByEnum.Moderators :
                                                      RepliesCanBeDeletedByEnum.Admins;
                    }

                    //_repliesCanBeReportedBy
                    if (this.RepliesCanBeReportedBy == RepliesCanBeReportedByEnum.NotSet)
                    {
                        // Reporting replies accepts "Guests" and defaults to LoggedInUsers when
                        // empty.
                        string storedValue = mRow.IsNull("RepliesCanBeReportedBy") ? "" : (string)mRow["RepliesCanBeReportedBy"];
                        this._repliesCanBeReportedBy = storedValue == "" ? RepliesCanBeReportedByEnum.LoggedInUsers :
                                                       storedValue == "Guests" ? RepliesCanBeReportedByEnum.Guests :
                                                       storedValue == "LoggedInUsers" ? RepliesCanBeReportedByEnum.LoggedInUsers :
                                                       storedValue == "Moderators" ? RepliesCanBeReportedByEnum.Moderators :
                                                       RepliesCanBeReportedByEnum.Admins;
                    }

                    //_captchaIsOnFor
                    if (this.CaptchaIsOnFor == CaptchaIsOnForEnum.NotSet)
                    {
                        // Same null-to-empty step. This rule adds a "Never" value on top of the
                        // user groups.
                        string storedValue = mRow.IsNull("CaptchaIsOnFor") ? "" : (string)mRow["CaptchaIsOnFor"];
                        // Example: "Never" gives Never, "" gives LoggedInUsers, and any text not
                        // listed, such as "never", gives Admins.
                        this._captchaIsOnFor = storedValue == "" ? CaptchaIsOnForEnum.LoggedInUsers :
                                               storedValue == "Never" ? CaptchaIsOnForEnum.Never :
                                               storedValue == "Guests" ? CaptchaIsOnForEnum.Guests :
                                               storedValue == "LoggedInUsers" ? CaptchaIsOnForEnum.LoggedInUsers :
                                               storedValue == "Moderators" ? CaptchaIsOnForEnum.Moderators :
                                               CaptchaIsOnForEnum.Admins;
                    }

                    //_guestCanPM
                    if (this.GuestCanPM == null)
                    {
                        // A null column and a stored false both give false. The && stops the bool
                        // cast from running on DBNull. The field starts null, so this assignment
                        // always happens when a row exists, and a non-bool column type makes the
                        // cast throw.
                        this._guestCanPM = !mRow.IsNull("GuestCanPM") && (bool)mRow["GuestCanPM"];
                    }

                    //_guestCanVote
                    if (this.GuestCanVote == null)
                    {
                        // Same as GuestCanPM: null or false gives false, and the field's explicit
                        // null initializer guarantees this branch runs when a row exists.
                        this._guestCanVote = !mRow.IsNull("GuestCanVote") && (bool)mRow["GuestCanVote"];
                    }

                    //_facebookIsDefaultSelected
                    if (this.FacebookIsDefaultSelected == null)
                    {
                        // Null or false gives false. The cast requires the column to hold a bool.
                        this._facebookIsDefaultSelected = !mRow.IsNull("FacebookIsDefaultSelected") && (bool)mRow["FacebookIsDefaultSelected"];
                    }

                    //_maxUploadFileSize
                    if (this._maxUploadFileSize == null)
                    {
                        // A null column gives 10. The unboxing cast needs an Int32 value, so a
                        // column of another numeric type makes it throw InvalidCastException.
                        this._maxUploadFileSize = mRow.IsNull("MaxUploadFileSize") ? 10 : (int)mRow["MaxUploadFileSize"];
                    }

                    //_hotTopicReplyCount
                    if (this._hotTopicReplyCount == null)
                    {
                        // A null column gives 15. The same Int32 requirement applies.
                        this._hotTopicReplyCount = mRow.IsNull("HotTopicReplyCount") ? 15 : (int)mRow["HotTopicReplyCount"];
                    }

                    //_hotTopicDayCount
                    if (this._hotTopicDayCount == null)
                    {
                        // A null column gives 30. The same Int32 requirement applies.
                        this._hotTopicDayCount = mRow.IsNull("HotTopicDayCount") ? 30 : (int)mRow["HotTopicDayCount"];
                    }
                }
            }

            /// <summary>
            /// Clears the owner's cached reference to its Configure. This instance keeps all its
            /// values and stays usable by anyone still holding it; none of its own fields are
            /// reset.
            /// </summary>
            public void SetNull()
            {
                _discussionsRef._config = null;
            }


            //------------------------------------

            #region Configure-variables

            RootCategoriesCanBeAddedByEnum _rootCategoriesCanBeAddedBy;
            /// <summary>
            /// Each enum field below is read back through its property in the constructor and
            /// replaced only while it still equals NotSet, apart from the replies rule.
            /// </summary>
            CategoriesCanBeAddedByEnum _categoriesCanBeAddedBy;
            CategoriesCanBeEditedByEnum _categoriesCanBeEditedBy;
            CategoriesCanBeDeletedByEnum _categoriesCanBeDeletedBy;
            RootDiscussionsCanBeAddedByEnum _rootDiscussionsCanBeAddedBy;
            DiscussionsCanBeAddedByEnum _discussionsCanBeAddedBy;
            DiscussionsCanBeEditedByEnum _discussionsCanBeEditedBy;
            DiscussionsCanBeDeletedByEnum _discussionsCanBeDeletedBy;
            DiscussionsCanBeStickedByEnum _discussionsCanBeStickedBy;
            /// <summary>
            /// Read through a getter with a side effect in Comments mode, so this field can change
            /// on a plain read.
            /// </summary>
            RepliesCanBeAddedByEnum _repliesCanBeAddedBy;
            RepliesCanBeEditedByEnum _repliesCanBeEditedBy;
            RepliesCanBeDeletedByEnum _repliesCanBeDeletedBy;
            RepliesCanBeReportedByEnum _repliesCanBeReportedBy;
            CaptchaIsOnForEnum _captchaIsOnFor;
            /// <summary>
            /// Nullable so that null means "not loaded". After construction it is null only if the
            /// configure table had no rows.
            /// </summary>
            bool? _guestCanPM;
            bool? _guestCanVote = null;
            /// <summary>
            /// The public property returns this as it is, so callers see null when no row was read.
            /// Its setter accepts any int, with no range check.
            /// </summary>
            int? _maxUploadFileSize;
            bool? _facebookIsDefaultSelected;
            /// <summary>
            /// The default of 15 applies only when a row exists but this column is null.
            /// </summary>
            int? _hotTopicReplyCount;
            int? _hotTopicDayCount;
            /// <summary>
            /// Created on the first read of Posts, then reused.
            /// </summary>
            PostConfigure _posts;
            #endregion

            //----------------------------------

            #region Configure-properties

            public RootCategoriesCanBeAddedByEnum RootCategoriesCanBeAddedBy
            {
                // Plain pass-through; a value assigned here is not written back to the database.
                set { this._rootCategoriesCanBeAddedBy = value; }
                get { return this._rootCategoriesCanBeAddedBy; }
            }
            public CategoriesCanBeAddedByEnum CategoriesCanBeAddedBy
            {
                set { this._categoriesCanBeAddedBy = value; }
                get { return this._categoriesCanBeAddedBy; }
            }
            public CategoriesCanBeEditedByEnum CategoriesCanBeEditedBy
            {
                set { this._categoriesCanBeEditedBy = value; }
                get { return this._categoriesCanBeEditedBy; }
            }
            public CategoriesCanBeDeletedByEnum CategoriesCanBeDeletedBy
            {
                set { this._categoriesCanBeDeletedBy = value; }
                get { return this._categoriesCanBeDeletedBy; }
            }
            public RootDiscussionsCanBeAddedByEnum RootDiscussionsCanBeAddedBy
            {
                set { this._rootDiscussionsCanBeAddedBy = value; }
                get { return this._rootDiscussionsCanBeAddedBy; }
            }
            public DiscussionsCanBeAddedByEnum DiscussionsCanBeAddedBy
            {
                set { this._discussionsCanBeAddedBy = value; }
                get { return this._discussionsCanBeAddedBy; }
            }
            public DiscussionsCanBeEditedByEnum DiscussionsCanBeEditedBy
            {
                set { this._discussionsCanBeEditedBy = value; }
                get { return this._discussionsCanBeEditedBy; }
            }
            public DiscussionsCanBeDeletedByEnum DiscussionsCanBeDeletedBy
            {
                set { this._discussionsCanBeDeletedBy = value; }
                get { return this._discussionsCanBeDeletedBy; }
            }
            public DiscussionsCanBeStickedByEnum DiscussionsCanBeStickedBy
            {
                set { this._discussionsCanBeStickedBy = value; }
                get { return this._discussionsCanBeStickedBy; }
            }
            /// <summary>
            /// Unlike the other rule properties, this getter can change the stored field.
            /// </summary>
            public RepliesCanBeAddedByEnum RepliesCanBeAddedBy
            {
                get
                {
                    // In Comments mode a NotSet value is replaced by Guests and stored, so later
                    // reads keep Guests even if the mode changes afterwards. In any other mode
                    // NotSet is returned unchanged.
                    if (this._repliesCanBeAddedBy == RepliesCanBeAddedByEnum.NotSet && this._discussionsRef.mlMode == ModeEnum.Comments)
                        this._repliesCanBeAddedBy = RepliesCanBeAddedByEnum.Guests;
                    return this._repliesCanBeAddedBy;
                }
                // Assigning NotSet lets the Comments-mode default apply again on the next read.
                set { this._repliesCanBeAddedBy = value; }
            }
            public RepliesCanBeEditedByEnum RepliesCanBeEditedBy
            {
                set { this._repliesCanBeEditedBy = value; }
                get { return this._repliesCanBeEditedBy; }
            }
            public RepliesCanBeDeletedByEnum RepliesCanBeDeletedBy
            {
                set { this._repliesCanBeDeletedBy = value; }
                get { return this._repliesCanBeDeletedBy; }
            }
            public RepliesCanBeReportedByEnum RepliesCanBeReportedBy
            {
                set { this._repliesCanBeReportedBy = value; }
                get { return this._repliesCanBeReportedBy; }
            }
            public CaptchaIsOnForEnum CaptchaIsOnFor
            {
                set { this._captchaIsOnFor = value; }
                get { return this._captchaIsOnFor; }
            }
            /// <summary>
            /// Returns null only when the constructor found no row. Otherwise it holds a value from
            /// the database or from a caller.
            /// </summary>
            public bool? GuestCanPM
            {
                set { this._guestCanPM = value; }
                get { return this._guestCanPM; }
            }
            public bool? GuestCanVote
            {
                set { this._guestCanVote = value; }
                get { return this._guestCanVote; }
            }
            public bool? FacebookIsDefaultSelected
            {
                set { this._facebookIsDefaultSelected = value; }
                get { return this._facebookIsDefaultSelected; }
            }
            /// <summary>
            /// Null is possible when the table was empty, so callers that read .Value would throw
            /// InvalidOperationException in that case.
            /// </summary>
            public int? MaxUploadFileSize
            {
                set { this._maxUploadFileSize = value; }
                get { return this._maxUploadFileSize; }
            }
            public int? HotTopicReplyCount
            {
                set { this._hotTopicReplyCount = value; }
                get { return this._hotTopicReplyCount; }
            }
            public int? HotTopicDayCount
            {
                set { this._hotTopicDayCount = value; }
                get { return this._hotTopicDayCount; }
            }
            /// <summary>
            /// Read-only: there is no setter, so the PostConfigure instance cannot be swapped out.
            /// </summary>
            public PostConfigure Posts
            {
                get
                {
                    // Built once per Configure with the same owner reference, and shared by every
                    // later read.
                    if (this._posts == null)
                        this._posts = new PostConfigure(this._discussionsRef);
                    return this._posts;
                }
            }
            #endregion

            /// <summary>
            /// Per-post display switches. Three plain flags start true, and two nullable flags get
            /// owner-dependent defaults on first read.
            /// </summary>
            public class PostConfigure
            {
                /// <summary>
                /// Owner reference, used only by the IncludeVoting and IncludeSignature getters.
                /// </summary>
                Discussions _discussionsRef = null;
                public PostConfigure(Discussions pDiscussions)
                {
                    // Nothing is read from the owner here; the defaults are computed lazily so
                    // they see the owner's state at first read.
                    this._discussionsRef = pDiscussions;
                }


                //--------------------------------

                #region postConfigure-variables
                bool? _includeVoting;
                /// <summary>
                /// Starts true, and only the setter changes it.
                /// </summary>
                bool _includeReporting = true;
                bool _includeReplying = true;
                bool _includeTimestamp = true;
                /// <summary>
                /// Stays null until first read or assignment.
                /// </summary>
                bool? _includeSignature;
                #endregion

                //------------------------------

                #region postConfigure-properties
                public bool? IncludeVoting
                {
                    get
                    {
                        // The default is computed once: true only when the owner's mode is Forum
                        // at the moment of first read. It is then cached, so a later mode change
                        // is not seen.
                        if (this._includeVoting == null)
                            this._includeVoting = this._discussionsRef.mlMode == ModeEnum.Forum;
                        return this._includeVoting;
                    }
                    // Assigning null makes the next read recompute the value from the owner's
                    // mode.
                    set { this._includeVoting = value; }
                }
                public bool IncludeReporting
                {
                    set { this._includeReporting = value; }
                    get { return this._includeReporting; }
                }
                public bool IncludeReplying
                {
                    set { this._includeReplying = value; }
                    get { return this._includeReplying; }
                }
                public bool IncludeTimestamp
                {
                    set { this._includeTimestamp = value; }
                    get { return this._includeTimestamp; }
                }
                public bool? IncludeSignature
                {
                    get
                    {
                        // Copies the owner's mlIncludeLoginControls at first read and keeps that
                        // copy. Assign null to copy it again.
                        if (this._includeSignature == null)
                            this._includeSignature = this._discussionsRef.mlIncludeLoginControls;
                        return this._includeSignature;
                    }
                    // A non-null value assigned here overrides the owner-derived default
                    // permanently.
                    set { this._includeSignature = value; }
                }
                #endregion
            }
        }

        #endregion

        #region CssClasses object

        public partial class CssClasses
        {
            #region Search CssClasses

            public partial class SearchClass
            {
                #region Properties

                /// <summary>
                /// The default class name is the owner's ClientBaseID plus a fixed suffix. For
                /// example, ClientBaseID "d1" gives "d1-search-result-item-link".
                /// </summary>
                public string ResultItem_link
                {
                    get
                    {
                        // Only null triggers the default. It is built on first read and cached, so
                        // a later change to ClientBaseID is not picked up.
                        if (this._resultItem_link == null)
                        {
                            this._resultItem_link = _refDiscussions.ClientBaseID + "-search-result-item-link";
                        }
                        return this._resultItem_link;
                    }
                    set
                    {
                        // Assigning null restores the computed name on the next read. Assigning ""
                        // keeps an empty class name, because only null is replaced.
                        this._resultItem_link = value;
                    }
                }
                /// <summary>
                /// Example: ClientBaseID "d1" gives "d1-search-result-item-writtenBy", with the
                /// mixed case of the suffix preserved.
                /// </summary>
                public string ResultItem_writtenBy
                {
                    get
                    {
                        if (this._resultItem_writtenBy == null)
                        {
                            this._resultItem_writtenBy = _refDiscussions.ClientBaseID + "-search-result-item-writtenBy";
                        }
                        return this._resultItem_writtenBy;
                    }
                    set
                    {
                        this._resultItem_writtenBy = value;
                    }
                }
                /// <summary>
                /// Built from ClientBaseID on first read, e.g. "d1-search-result-item-body", and
                /// cached after that.
                /// </summary>
                public string ResultItem_body
                {
                    get
                    {
                        if (this._resultItem_body == null)
                        {
                            this._resultItem_body = _refDiscussions.ClientBaseID + "-search-result-item-body";
                        }
                        return this._resultItem_body;
                    }
                    set
                    {
                        this._resultItem_body = value;
                    }
                }
                /// <summary>
                /// Same lazy pattern. With ClientBaseID "d1" the default is
                /// "d1-search-result-item-highlight".
                /// </summary>
                public string ResultItem_highlight
                {
                    get
                    {
                        if (this._resultItem_highlight == null)
                        {
                            this._resultItem_highlight = _refDiscussions.ClientBaseID + "-search-result-item-highlight";
                        }
                        return this._resultItem_highlight;
                    }
                    set
                    {
                        this._resultItem_highlight = value;
                    }
                }
                /// <summary>
                /// Same lazy pattern. With ClientBaseID "d1" the default is
                /// "d1-search-result-item-row".
                /// </summary>
                public string ResultItem_row
                {
                    get
                    {
                        if (this._resultItem_row == null)
                        {
                            this._resultItem_row = _refDiscussions.ClientBaseID + "-search-result-item-row";
                        }
                        return this._resultItem_row;
                    }
                    set
                    {
                        this._resultItem_row = value;
                    }
                }
                /// <summary>
                /// The alternate-row name adds "-alternate" to the row suffix, e.g.
                /// "d1-search-result-item-row-alternate".
                /// </summary>
                public string ResultItem_row_alternate
                {
                    get
                    {
                        if (this._resultItem_row_alternate == null)
                        {
                            // Cached independently of ResultItem_row, so overriding one leaves the
                            // other at its own value.
                            this._resultItem_row_alternate = _refDiscussions.ClientBaseID + "-search-result-item-row-alternate";
                        }
                        return this._resultItem_row_alternate;
                    }
                    set
                    {
                        this._resultItem_row_alternate = value;
                    }
                }

                #endregion
            }

            #endregion
        }

        #endregion

        #region Image urls object

        public partial class ImageUrls
        {
            #region ImageUrls-object

            /// <summary>
            /// Each group object is created on first access through its property and kept for the
            /// life of this ImageUrls instance.
            /// </summary>
            private UserClass _userClass;
            private BreadcrumbClass _breadcrumbClass;
            private HeaderClass _headerClass;
            private ForumActionsClass _forumActionsClass;
            private MenuClass _menuClass;
            private HomeClass _homeClass;
            private DiscussionClass _discussionClass;
            private PersonalMessagesClass _personalMessagesClass;
            private MiscellaneousClass _miscellaneousClass;

            /// <summary>
            /// Does nothing: no group and no URL exists until a property is read.
            /// </summary>
            public ImageUrls()
            {
            }


            //======

            public UserClass User
            {
                // The group has no setter, so callers change individual URLs inside it rather than
                // replacing the whole group.
                get
                {
                    // Created once. Later reads return the same instance, so any URL overrides set
                    // on it persist.
                    if (this._userClass == null)
                        this._userClass = new UserClass();
                    return this._userClass;
                }
            }
            public BreadcrumbClass Breadcrumb
            {
                // Same lazy, read-only pattern as User.
                get
                {
                    if (this._breadcrumbClass == null)
                        this._breadcrumbClass = new BreadcrumbClass();
                    return this._breadcrumbClass;
                }
            }
            public HeaderClass Header
            {
                // Same lazy, read-only pattern, giving one shared HeaderClass per ImageUrls.
                get
                {
                    if (this._headerClass == null)
                        this._headerClass = new HeaderClass();
                    return this._headerClass;
                }
            }
            public ForumActionsClass ForumActions
            {
                // Same lazy, read-only pattern for the forum action buttons.
                get
                {
                    if (this._forumActionsClass == null)
                        this._forumActionsClass = new ForumActionsClass();
                    return this._forumActionsClass;
                }
            }
            public MenuClass Menu
            {
                // Same lazy, read-only pattern.
                get
                {
                    if (this._menuClass == null)
                        this._menuClass = new MenuClass();
                    return this._menuClass;
                }
            }
            public HomeClass Home
            {
                // Same lazy, read-only pattern.
                get
                {
                    if (this._homeClass == null)
                        this._homeClass = new HomeClass();
                    return this._homeClass;
                }
            }
            public DiscussionClass Discussion
            {
                // Same lazy, read-only pattern.
                get
                {
                    if (this._discussionClass == null)
                        this._discussionClass = new DiscussionClass();
                    return this._discussionClass;
                }
            }
            public PersonalMessagesClass PersonalMessages
            {
                // Same lazy, read-only pattern.
                get
                {
                    if (this._personalMessagesClass == null)
                        this._personalMessagesClass = new PersonalMessagesClass();
                    return this._personalMessagesClass;
                }
            }
            public MiscellaneousClass Miscellaneous
            {
                // Same lazy, read-only pattern.
                get
                {
                    if (this._miscellaneousClass == null)
                        this._miscellaneousClass = new MiscellaneousClass();
                    return this._miscellaneousClass;
                }
            }
            #endregion

            #region User
            /// <summary>
            /// URLs for the login, logout and profile-edit buttons, each paired with a hover
            /// variant. Each field stays null until its getter resolves an embedded resource.
            /// </summary>
            public class UserClass
            {
                string loginButton;
                string loginButton_hover;
                string logoutButton;
                string logoutButton_hover;
                string profileEdit;
                string profileEdit_hover;

                #region Properties
                public string LoginButton
                {
                    get
                    {
                        // Requires a current HTTP request whose handler is a Page. With no
                        // request, HttpContext.Current is null and this throws
                        // NullReferenceException; a handler that is not a Page makes the cast
                        // throw InvalidCastException. GetWebResourceUrl returns an ASP.NET-served
                        // URL for the named resource embedded in the assembly that contains
                        // Discussions.
                        if (this.loginButton == null)
                            this.loginButton = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_login_reg.png");
                        // The URL is resolved once per UserClass instance and then reused without
                        // touching the page again.
                        return this.loginButton;
                    }
                    // A URL assigned here takes precedence. Assigning null makes the next read
                    // resolve the embedded image again.
                    set { this.loginButton = value; }
                }
                public string LoginButton_hover
                {
                    get
                    {
                        // Same lookup as LoginButton, with the same request and Page requirement,
                        // for the hover image.
                        if (this.loginButton_hover == null)
                            this.loginButton_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_login_hot.png");
                        return this.loginButton_hover;
                    }
                    set { this.loginButton_hover = value; }
                }
                public string LogoutButton
                {
                    get
                    {
                        // Same resolve-once pattern. The result depends on the page active at the
                        // first read.
                        if (this.logoutButton == null)
                            this.logoutButton = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_logout_reg.png");
                        return this.logoutButton;
                    }
                    set { this.logoutButton = value; }
                }
                public string LogoutButton_hover
                {
                    get
                    {
                        if (this.logoutButton_hover == null)
                            this.logoutButton_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_logout_hot.png");
                        return this.logoutButton_hover;
                    }
                    set { this.logoutButton_hover = value; }
                }
                public string ProfileEdit
                {
                    get
                    {
                        // Same pattern. An override here replaces only the normal image; the hover
                        // image keeps its own value.
                        if (this.profileEdit == null)
                            this.profileEdit = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_profile_edit_reg.png");
                        return this.profileEdit;
                    }
                    set { this.profileEdit = value; }
                }
                public string ProfileEdit_hover
                {
                    get
                    {
                        if (this.profileEdit_hover == null)
                            this.profileEdit_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_profile_edit_hot.png");
                        return this.profileEdit_hover;
                    }
                    set { this.profileEdit_hover = value; }
                }
                #endregion
            }
            #endregion

            #region Breadcrumb
            /// <summary>
            /// Holds one URL, for the breadcrumb background image, resolved lazily like the button
            /// images.
            /// </summary>
            public class BreadcrumbClass
            {
                string background;
                public string Background
                {
                    get
                    {
                        // Needs a current Page request on first read, like every embedded-image
                        // getter here.
                        if (this.background == null)
                            this.background = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.breadcrumb_bg.png");
                        return this.background;
                    }
                    set { this.background = value; }
                }
            }
            #endregion

            #region Header
            /// <summary>
            /// Header images: a home link, plus admin-configure, user-list and page-comments
            /// buttons, with a hover variant for each button.
            /// </summary>
            public class HeaderClass
            {
                string homeLink;
                string adminConfig;
                string adminConfig_hover;
                string userList;
                string userList_hover;
                string handlePageComments;
                string handlePageComments_hover;

                #region Properties
                public string HomeLink
                {
                    get
                    {
                        // Resolved on first read through the current page and cached per
                        // HeaderClass instance.
                        if (this.homeLink == null)
                            this.homeLink = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home.png");
                        return this.homeLink;
                    }
                    set { this.homeLink = value; }
                }
                public string AdminConfig
                {
                    get
                    {
                        // Same lookup pattern. Assigning null to the property restores this
                        // default on the next read.
                        if (this.adminConfig == null)
                            this.adminConfig = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_admin_configure_reg.png");
                        return this.adminConfig;
                    }
                    set { this.adminConfig = value; }
                }
                public string AdminConfig_hover
                {
                    get
                    {
                        if (this.adminConfig_hover == null)
                            this.adminConfig_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_admin_configure_hot.png");
                        return this.adminConfig_hover;
                    }
                    set { this.adminConfig_hover = value; }
                }
                public string UserList
                {
                    get
                    {
                        // Same lookup pattern for the user list image.
                        if (this.userList == null)
                            this.userList = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.userlist_reg.png");
                        return this.userList;
                    }
                    set { this.userList = value; }
                }
                public string UserList_hover
                {
                    get
                    {
                        if (this.userList_hover == null)
                            this.userList_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.userlist_hot.png");
                        return this.userList_hover;
                    }
                    set { this.userList_hover = value; }
                }
                public string HandlePageComments
                {
                    get
                    {
                        // Same lookup pattern. This field and its hover twin are cached
                        // separately.
                        if (this.handlePageComments == null)
                            this.handlePageComments = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.handlePageComments_reg.png");
                        return this.handlePageComments;
                    }
                    set { this.handlePageComments = value; }
                }
                public string HandlePageComments_hover
                {
                    get
                    {
                        if (this.handlePageComments_hover == null)
                            this.handlePageComments_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.handlePageComments_hot.png");
                        return this.handlePageComments_hover;
                    }
                    set { this.handlePageComments_hover = value; }
                }
                #endregion
            }
            #endregion

            #region ForumActions
            public partial class ForumActionsClass
            {
                /// <summary>
                /// Each action has disabled, normal and hover image fields. All start null and are
                /// filled only by their own getter.
                /// </summary>
                string newCategory_disabled;
                string newCategory;
                string newCategory_hover;
                string newDiscussion_disabled;
                string newDiscussion;
                string newDiscussion_hover;
                string newPoll_disabled;
                string newPoll;
                string newPoll_hover;
                string newPost;
                string newPost_disabled;
                string newPost_hover;
                string haveNewReplies;

                #region Properties
                public string NewCategory_disabled
                {
                    get
                    {
                        // Resolved through the current page on first read, then cached per
                        // ForumActionsClass instance.
                        if (this.newCategory_disabled == null)
                            this.newCategory_disabled = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_category_dis.png");
                        return this.newCategory_disabled;
                    }
                    set { this.newCategory_disabled = value; }
                }
                public string NewCategory
                {
                    get
                    {
                        // Same lookup pattern. A custom URL set through the property wins over the
                        // embedded image.
                        if (this.newCategory == null)
                            this.newCategory = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_category_reg.png");
                        return this.newCategory;
                    }
                    set { this.newCategory = value; }
                }
                public string NewCategory_hover
                {
                    get
                    {
                        if (this.newCategory_hover == null)
                            this.newCategory_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_category_hot.png");
                        return this.newCategory_hover;
                    }
                    set { this.newCategory_hover = value; }
                }
                /// <summary>
                /// This property has a getter only, so unlike its siblings it cannot be overridden
                /// and always yields the embedded image URL.
                /// </summary>
                public string NewDiscussion_disabled
                {
                    get
                    {
                        // Resolved once through the current page, which must be a Page handler at
                        // first read.
                        if (this.newDiscussion_disabled == null)
                            this.newDiscussion_disabled = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_discussion_dis.png");
                        return this.newDiscussion_disabled;
                    }
                }
                public string NewDiscussion
                {
                    get
                    {
                        // Same lookup pattern; the property accepts a custom URL.
                        if (this.newDiscussion == null)
                            this.newDiscussion = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_discussion_reg.png");
                        return this.newDiscussion;
                    }
                    set { this.newDiscussion = value; }
                }
                public string NewDiscussion_hover
                {
                    get
                    {
                        if (this.newDiscussion_hover == null)
                            this.newDiscussion_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_discussion_hot.png");
                        return this.newDiscussion_hover;
                    }
                    set { this.newDiscussion_hover = value; }
                }
                public string NewPoll_disabled
                {
                    get
                    {
                        // Same lookup pattern for the disabled poll button; the property has a
                        // setter.
                        if (this.newPoll_disabled == null)
                            this.newPoll_disabled = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_poll_dis.png");
                        return this.newPoll_disabled;
                    }
                    set { this.newPoll_disabled = value; }
                }
                public string NewPoll
                {
                    get
                    {
                        // Same lookup pattern.
                        if (this.newPoll == null)
                            this.newPoll = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_poll_reg.png");
                        return this.newPoll;
                    }
                    set { this.newPoll = value; }
                }
                public string NewPoll_hover
                {
                    get
                    {
                        if (this.newPoll_hover == null)
                            this.newPoll_hover = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_poll_hot.png");
                        return this.newPoll_hover;
                    }
                    set { this.newPoll_hover = value; }
                }
                public string NewPost
                {
                    get
                    {
                        // Same lookup pattern. The URL is cached after the first read.
                        if (this.newPost == null)
                            this.newPost = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_reg.png");
                        return this.newPost;
                    }
                    set { this.newPost = value; }
                }
                public string NewPost_disabled
                {
                    get
                    {
                        // Same lookup pattern. Assigning null to the property makes the next read
                        // resolve the embedded image again.
                        if (this.newPost_disabled == null)
                            this.newPost_disabled = ((Page)HttpContext.Current.Handler).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_dis.png");
                        return this.newPost_disabled;
                    }
                    set { this.newPost_disabled = value; }
                }
                #endregion
            }
            #endregion
        }

        #endregion



    }
}
