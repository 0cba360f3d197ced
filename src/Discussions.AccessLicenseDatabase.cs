using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Globalization;
using MySql.Data.MySqlClient;
using System.Timers;
using System.Collections.Generic;

namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        internal partial class Folders
        {
            /// <summary>
            /// Maps a folder URL under the application root to a physical path and needs a current
            /// HttpContext. The root application "/" becomes "" to avoid a double slash. For
            /// example, application "/forum" with "data" maps "/forum/data". Only URLs that contain
            /// "_syvivik" are passed to EnsureFolderPath.
            /// </summary>
            public static string GetBuiltInCompactEditionFolderPath(string mlBuiltInCompactEditionFolderUrl)
            {
                string applicationUrl = HttpContext.Current.Request.ApplicationPath;

                if (applicationUrl == "/")
                    applicationUrl = "";

                string url = mlBuiltInCompactEditionFolderUrl;

                if (!url.StartsWith("/"))
                    url = "/" + url;

                string path = HttpContext.Current.Server.MapPath(applicationUrl + url);

                if (mlBuiltInCompactEditionFolderUrl.Contains("_syvivik"))
                    EnsureFolderPath(path);

                return path;
            }

            /// <summary>
            /// Same as GetBuiltInCompactEditionFolderPath, but the current handler is cast to Page,
            /// which throws InvalidCastException when the handler is not a Page.
            /// </summary>
            public static string GetNickpicFolderPath(string mlNickpicFolder)
            {
                string applicationUrl = ((Page)HttpContext.Current.Handler).Request.ApplicationPath;

                if (applicationUrl == "/")
                    applicationUrl = "";

                string url = mlNickpicFolder;

                if (!url.StartsWith("/"))
                    url = "/" + url;

                string path = HttpContext.Current.Server.MapPath(applicationUrl + url);

                if (mlNickpicFolder.Contains("_syvivik"))
                    EnsureFolderPath(path);

                return path;
            }

            /// <summary>
            /// Returns a URL, not a path. For example, "/forum" with "pics" gives "/forum/pics",
            /// and the root application with "pics" gives "/pics".
            /// </summary>
            public static string GetNickpicFolderUrl(string mlNickpicFolder)
            {
                string applicationUrl = ((Page)HttpContext.Current.Handler).Request.ApplicationPath;

                if (applicationUrl == "/")
                    applicationUrl = "";

                string url = mlNickpicFolder;

                if (!url.StartsWith("/"))
                    url = "/" + url;

                return applicationUrl + url;
            }
        }

        /// <summary>
        /// Holds the discussions with posts newer than the user's last logon. Initialize queries
        /// only once per instance, and later calls are ignored.
        /// </summary>
        public class Updates
        {
            private Discussions _discussionsRef;
            private bool _isInitialized;

            /// <summary>
            /// Must be called before Initialize, which reads _discussionsRef.dbCommand and dUser.
            /// </summary>
            internal void SetDiscussionsRef(Discussions pDiscussions)
            {
                _discussionsRef = pDiscussions;

                Discussion._discussionsRef = pDiscussions;
            }

            public DiscussionClass Discussion { get; set; }

            public Updates()
            {
                Discussion = new DiscussionClass();
                _isInitialized = false;
            }

            public void Initialize(int pUserID)
            {
                if (!_isInitialized)
                {
                    // Copied again so that a Discussion object assigned after SetDiscussionsRef
                    // still gets the reference.
                    Discussion._discussionsRef = _discussionsRef;

                    Discussion.Initialize(pUserID);

                    // Set only after the query succeeds, so a call that throws is retried on the
                    // next Initialize.
                    _isInitialized = true;
                }
            }

            public class DiscussionClass
            {
                internal Discussions _discussionsRef;
                private List<int> _discussionsUpdated;

                public DiscussionClass()
                {                    
                    _discussionsUpdated = new List<int>();
                }

                /// <summary>
                /// LastLogon is embedded as a quoted literal, so its text must be in a form the
                /// database reads as a date. The Contains check keeps a discussion with several new
                /// posts in the list only once.
                /// </summary>
                public void Initialize(int pUserID)
                {
                    string sql = "SELECT p.DiscussionID";
                    sql += " FROM Syvivik_Discussions_Posts AS p";
                    sql += " WHERE p.Timestamp > '" + _discussionsRef.dUser.LastLogon + "'";

                    DataTable dataTable = _discussionsRef.dbCommand.FillDataTable(sql);

                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        // The cast assumes the column comes back as Int32. Any other type, or
                        // DBNull, throws InvalidCastException.
                        int ID = (int)dataRow["DiscussionID"];

                        if (!_discussionsUpdated.Contains(ID))
                        {
                            _discussionsUpdated.Add(ID);
                        }
                    }
                }

                public bool DiscussionIsUpdated(int pDiscussionID)
                {
                    return _discussionsUpdated.Contains(pDiscussionID);
                }

                /// <summary>
                /// Removing the first match is enough because the list holds no duplicates. An
                /// absent ID does nothing.
                /// </summary>
                public void RemoveDiscussion(int pDiscussionID)
                {
                    _discussionsUpdated.Remove(pDiscussionID);
                }                
            }
        }

        /// <summary>
        /// Counts at most one view per discussion for the life of this instance.
        /// </summary>
        public class ViewCount
        {
            private Discussions _discussionsRef;

            internal void SetDiscussionsRef(Discussions pDiscussions)
            {
                _discussionsRef = pDiscussions;

                Discussion._discussionsRef = pDiscussions;
            }

            public DiscussionClass Discussion { get; set; }

            public ViewCount()
            {
                Discussion = new DiscussionClass();
            }

            public class DiscussionClass
            {
                internal Discussions _discussionsRef;
                private List<int> _discussionIDsViewed;

                public DiscussionClass()
                {
                    _discussionIDsViewed = new List<int>();
                }

                public bool AlreadyViewed(int pDiscussionID)
                {
                    return AlreadyViewed(pDiscussionID, false);
                }

                /// <summary>
                /// The result is the state before any update, so the first call with pUpdate true
                /// returns false even though it records the view.
                /// </summary>
                public bool AlreadyViewed(int pDiscussionID, bool pUpdate)
                {
                    bool isAlreadyViewed = _discussionIDsViewed.Contains(pDiscussionID);

                    if (pUpdate)
                        Update(pDiscussionID);

                    return isAlreadyViewed;
                }

                public void Update(int pDiscussionID)
                {
                    if (AlreadyViewed(pDiscussionID))
                        return;
                    
                    // COALESCE makes a NULL count become 1, because NULL + 1 would stay NULL.
                    string sql = "UPDATE Syvivik_Discussions_Discussions SET ViewCount = COALESCE(ViewCount, 0) + 1 WHERE ID = " + pDiscussionID;
                    _discussionsRef.dbCommand.ExecuteNonQuery(sql);
                    // End closes the shared connection and clears its parameters.
                    _discussionsRef.dbCommand.End();
                    
                    // Recorded only after the UPDATE succeeds, so if it throws, a later call tries
                    // again.
                    _discussionIDsViewed.Add(pDiscussionID);
                }
            }
        }

        /// <summary>
        /// Permission checks. The role is decided in this order: admin, then moderator, then
        /// logged-in user, then guest, and a moderator is judged only by the moderator branch. A
        /// setting of Admins allows only admins. Moderators allows moderators and admins. Guests
        /// also lets guests in where a guest branch exists. Any other value allows logged-in users
        /// and above.
        /// </summary>
        private class Access
        {
            public static bool CategoryCanAdd(DUser pUser, Configure pConfig, bool pIsRootCategory)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pIsRootCategory)
                    {
                        if (pConfig.RootCategoriesCanBeAddedBy != RootCategoriesCanBeAddedByEnum.Admins)
                            return true;
                    }
                    else
                    {
                        if (pConfig.CategoriesCanBeAddedBy != CategoriesCanBeAddedByEnum.Admins)
                            return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pIsRootCategory)
                    {
                        if (pConfig.RootCategoriesCanBeAddedBy != RootCategoriesCanBeAddedByEnum.Admins && pConfig.RootCategoriesCanBeAddedBy != RootCategoriesCanBeAddedByEnum.Moderators)
                            return true;
                    }
                    else
                    {
                        if (pConfig.CategoriesCanBeAddedBy != CategoriesCanBeAddedByEnum.Admins && pConfig.CategoriesCanBeAddedBy != CategoriesCanBeAddedByEnum.Moderators)
                            return true;
                    }
                }
                else
                {
                    if (pIsRootCategory)
                    {
                        if (pConfig.RootCategoriesCanBeAddedBy == RootCategoriesCanBeAddedByEnum.Guests)
                            return true;
                    }
                    else
                    {
                        if (pConfig.CategoriesCanBeAddedBy == CategoriesCanBeAddedByEnum.Guests)
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Guests always get false, whatever the setting. For a root category, a non-admin must
            /// also be allowed to add a root category. For other categories the edit setting alone
            /// decides. For example, a moderator with edit set to Moderators and root-add set to
            /// Admins gets false for a root category and true for any other.
            /// </summary>
            public static bool CategoryCanEdit(DUser pUser, Configure pConfig, bool pIsRootCategory)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    bool canAddCategory = CategoryCanAdd(pUser, pConfig, pIsRootCategory);

                    if (pConfig.CategoriesCanBeEditedBy != CategoriesCanBeEditedByEnum.Admins)
                    {
                        if (pIsRootCategory)
                            return canAddCategory;

                        return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    bool canAddCategory = CategoryCanAdd(pUser, pConfig, pIsRootCategory);

                    if (pConfig.CategoriesCanBeEditedBy != CategoriesCanBeEditedByEnum.Admins && pConfig.CategoriesCanBeEditedBy != CategoriesCanBeEditedByEnum.Moderators)
                    {
                        if (pIsRootCategory)
                            return canAddCategory;

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same rule as CategoryCanEdit, using the delete setting.
            /// </summary>
            public static bool CategoryCanDelete(DUser pUser, Configure pConfig, bool pIsRootCategory)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    bool canAddCategory = CategoryCanAdd(pUser, pConfig, pIsRootCategory);

                    if (pConfig.CategoriesCanBeDeletedBy != CategoriesCanBeDeletedByEnum.Admins)
                    {
                        if (pIsRootCategory)
                            return canAddCategory;

                        return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    bool canAddCategory = CategoryCanAdd(pUser, pConfig, pIsRootCategory);

                    if (pConfig.CategoriesCanBeDeletedBy != CategoriesCanBeDeletedByEnum.Admins && pConfig.CategoriesCanBeDeletedBy != CategoriesCanBeDeletedByEnum.Moderators)
                    {
                        if (pIsRootCategory)
                            return canAddCategory;

                        return true;
                    }
                }

                return false;
            }

            public static bool DiscussionCanAdd(DUser pUser, Configure pConfig, bool pIsRootDiscussion)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pIsRootDiscussion)
                    {
                        if (pConfig.RootDiscussionsCanBeAddedBy != RootDiscussionsCanBeAddedByEnum.Admins)
                            return true;
                    }
                    else
                    {
                        if (pConfig.DiscussionsCanBeAddedBy != DiscussionsCanBeAddedByEnum.Admins)
                            return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pIsRootDiscussion)
                    {
                        if (pConfig.RootDiscussionsCanBeAddedBy != RootDiscussionsCanBeAddedByEnum.Admins && pConfig.RootDiscussionsCanBeAddedBy != RootDiscussionsCanBeAddedByEnum.Moderators)
                            return true;
                    }
                    else
                    {
                        if (pConfig.DiscussionsCanBeAddedBy != DiscussionsCanBeAddedByEnum.Admins && pConfig.DiscussionsCanBeAddedBy != DiscussionsCanBeAddedByEnum.Moderators)
                            return true;
                    }
                }
                else
                {
                    if (pIsRootDiscussion)
                    {
                        if (pConfig.RootDiscussionsCanBeAddedBy == RootDiscussionsCanBeAddedByEnum.Guests)
                            return true;
                    }
                    else
                    {
                        if (pConfig.DiscussionsCanBeAddedBy == DiscussionsCanBeAddedByEnum.Guests)
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same rule as CategoryCanEdit, using the discussion settings. For a root discussion,
            /// a non-admin must also be allowed to add a root discussion.
            /// </summary>
            public static bool DiscussionCanEdit(DUser pUser, Configure pConfig, bool pIsRootDiscussion)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);

                    if (pConfig.DiscussionsCanBeEditedBy != DiscussionsCanBeEditedByEnum.Admins)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);

                    if (pConfig.DiscussionsCanBeEditedBy != DiscussionsCanBeEditedByEnum.Admins && pConfig.DiscussionsCanBeEditedBy != DiscussionsCanBeEditedByEnum.Moderators)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same rule as DiscussionCanEdit, using the delete setting.
            /// </summary>
            public static bool DiscussionCanDelete(DUser pUser, Configure pConfig, bool pIsRootDiscussion)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);      

                    if (pConfig.DiscussionsCanBeDeletedBy != DiscussionsCanBeDeletedByEnum.Admins)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);

                    if (pConfig.DiscussionsCanBeDeletedBy != DiscussionsCanBeDeletedByEnum.Admins && pConfig.DiscussionsCanBeDeletedBy != DiscussionsCanBeDeletedByEnum.Moderators)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same rule as DiscussionCanEdit, using the stick setting.
            /// </summary>
            public static bool DiscussionCanStick(DUser pUser, Configure pConfig, bool pIsRootDiscussion)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);

                    if (pConfig.DiscussionsCanBeStickedBy != DiscussionsCanBeStickedByEnum.Admins)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }
                else if (pUser.IsLoggedIn)
                {
                    bool canAddDiscussion = DiscussionCanAdd(pUser, pConfig, pIsRootDiscussion);

                    if (pConfig.DiscussionsCanBeStickedBy != DiscussionsCanBeStickedByEnum.Admins && pConfig.DiscussionsCanBeStickedBy != DiscussionsCanBeStickedByEnum.Moderators)
                    {
                        if (pIsRootDiscussion)
                            return canAddDiscussion;

                        return true;
                    }
                }

                return false;
            }

            public static bool ReplyCanAdd(DUser pUser, Configure pConfig)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pConfig.RepliesCanBeAddedBy != RepliesCanBeAddedByEnum.Admins)
                        return true;
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pConfig.RepliesCanBeAddedBy != RepliesCanBeAddedByEnum.Admins && pConfig.RepliesCanBeAddedBy != RepliesCanBeAddedByEnum.Moderators)
                        return true;
                }
                else
                {
                    if (pConfig.RepliesCanBeAddedBy == RepliesCanBeAddedByEnum.Guests)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// There is no guest branch, so guests always get false here, whatever the setting. The
            /// same holds for ReplyCanDelete.
            /// </summary>
            public static bool ReplyCanEdit(DUser pUser, Configure pConfig)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pConfig.RepliesCanBeEditedBy != RepliesCanBeEditedByEnum.Admins)
                        return true;
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pConfig.RepliesCanBeEditedBy != RepliesCanBeEditedByEnum.Admins && pConfig.RepliesCanBeEditedBy != RepliesCanBeEditedByEnum.Moderators)
                        return true;
                }
                
                return false;
            }

            public static bool ReplyCanDelete(DUser pUser, Configure pConfig)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pConfig.RepliesCanBeDeletedBy != RepliesCanBeDeletedByEnum.Admins)
                        return true;
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pConfig.RepliesCanBeDeletedBy != RepliesCanBeDeletedByEnum.Admins && pConfig.RepliesCanBeDeletedBy != RepliesCanBeDeletedByEnum.Moderators)
                        return true;
                }
                
                return false;
            }

            public static bool ReplyCanReport(DUser pUser, Configure pConfig)
            {
                if (pUser.IsAdmin)
                    return true;

                if (pUser.IsModerator)
                {
                    if (pConfig.RepliesCanBeReportedBy != RepliesCanBeReportedByEnum.Admins)
                        return true;
                }
                else if (pUser.IsLoggedIn)
                {
                    if (pConfig.RepliesCanBeReportedBy != RepliesCanBeReportedByEnum.Admins && pConfig.RepliesCanBeReportedBy != RepliesCanBeReportedByEnum.Moderators)
                        return true;
                }
                else
                {
                    if (pConfig.RepliesCanBeReportedBy == RepliesCanBeReportedByEnum.Guests)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Each setting exempts the users above its level. Guests exempts every logged-in user.
            /// LoggedInUsers exempts moderators and admins. Moderators exempts only admins. Never
            /// exempts everyone. Any other value needs a captcha from all users.
            /// </summary>
            public static bool CaptchaNeeded(DUser pUser, Configure pConfig)
            {
                if (pConfig.CaptchaIsOnFor == CaptchaIsOnForEnum.Never)
                    return false;

                if (pUser.IsLoggedIn && pConfig.CaptchaIsOnFor == CaptchaIsOnForEnum.Guests)
                    return false;

                if ((pUser.IsModerator || pUser.IsAdmin) && pConfig.CaptchaIsOnFor == CaptchaIsOnForEnum.LoggedInUsers)
                    return false;

                if (pUser.IsAdmin && pConfig.CaptchaIsOnFor == CaptchaIsOnForEnum.Moderators)
                    return false;

                return true;
            }

            /// <summary>
            /// Logged-in users can always write. The cast throws when GuestCanPM holds no bool
            /// value.
            /// </summary>
            public static bool PMCanWrite(DUser pUser, Configure pConfig)
            {
                if (pUser.IsLoggedIn || (bool)pConfig.GuestCanPM == true)
                    return true;

                return false;
            }
        }

        #region ServerLicenseResourceRelatedStuff

        /// <summary>
        /// At design time an empty license is returned without touching any file. At run time the
        /// first license for a type that passes validation is cached in a static collector shared
        /// by every provider instance, and later calls validate the cached one again.
        /// </summary>
        public class ServerLicenseProvider : LicenseProvider
        {
            private static readonly ServerLicenseCollector LicenseCollector = new ServerLicenseCollector();

            protected virtual ServerLicense CreateLicense(Type pControlType, string pLicenseKey)
            {
                return new ServerLicense(pControlType, pLicenseKey);
            }

            protected virtual ServerLicense CreateEmptyLicense(Type pControlType)
            {
                return new ServerLicense(pControlType, String.Empty);
            }

            public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
            {
                ServerLicense license = null;
                string errorMessage = null;

                if (context.UsageMode == LicenseUsageMode.Designtime)
                {
                    license = this.CreateEmptyLicense(type);
                }
                else
                {
                    // A cache hit skips the file read, so a changed license file is not seen while
                    // the static collector holds an entry for the type.
                    license = LicenseCollector.GetLicense(type);

                    if (license == null)
                    {
                        // licenseData is null when no license file is found, and the license is
                        // still created with that null key.
                        string licenseData = this.GetLicenseData(type);
                        ServerLicense newLicense = this.CreateLicense(type, licenseData);
                        if (this.ValidateLicense(newLicense, out errorMessage))
                        {
                            license = newLicense;
                            // Only a license that passes validation is cached, so a failing type
                            // has its file read again on every call.
                            LicenseCollector.AddLicense(type, license);
                        }
                    }
                    else
                    {
                        if (!this.ValidateLicense(license, out errorMessage))
                            license = null;
                    }
                }

                // With allowExceptions false a failed lookup returns null instead of throwing. The
                // overload that carries a message is used only when validation supplied one.
                if (allowExceptions && license == null)
                {
                    if (errorMessage == null)
                        throw new LicenseException(type);

                    throw new LicenseException(type, instance, errorMessage);
                }

                return license;
            }

            /// <summary>
            /// Only the first line of the file is used and the rest is ignored. An empty file gives
            /// null. The stream is closed in finally, so the file handle is released even if
            /// reading throws.
            /// </summary>
            protected virtual string GetLicenseData(Type type)
            {
                string data = null;
                Stream stream = null;

                try
                {
                    stream = this.GetLicenseDataStream(type);
                    if (stream != null)
                    {
                        StreamReader reader = new StreamReader(stream);
                        data = reader.ReadLine();
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream = null;
                    }
                }

                return data;
            }

            /// <summary>
            /// Probes the application root first, then bin. For example, type Syvivik.Discussions
            /// gives "~/Syvivik.Discussions.lic", then "~/bin/Syvivik.Discussions.lic".
            /// </summary>
            protected virtual Stream GetLicenseDataStream(Type type)
            {
                string licensePath1 = "~/" + type.FullName + ".lic";
                string licensePath2 = "~/bin/" + type.FullName + ".lic";
                string licensePath = null;

                // Any error while mapping or probing, such as having no current HttpContext, is
                // swallowed and treated as no license file.
                try
                {
                    string licensePath3 = HttpContext.Current.Server.MapPath(licensePath1);
                    if (File.Exists(licensePath3))
                    {
                        licensePath = licensePath3;
                    }
                    else
                    {
                        string licensePath4 = HttpContext.Current.Server.MapPath(licensePath2);
                        if (File.Exists(licensePath4))
                        {
                            licensePath = licensePath4;
                        }
                    }
                }
                catch
                {
                }

                if (licensePath != null)
                    return new FileStream(licensePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                return null;
            }

            /// <summary>
            /// Derived providers override this to reject a license. The message set here is passed
            /// into the LicenseException.
            /// </summary>
            protected virtual bool ValidateLicense(ServerLicense license, out string errorMessage)
            {
                errorMessage = null;
                return true;
            }

            /// <summary>
            /// The comparison ignores case and uses the invariant culture. For example,
            /// "syvivik.discussions IS LICENSED." matches type Syvivik.Discussions.
            /// </summary>
            protected virtual bool ValidateLicenseData(Type type, string licenseData)
            {
                string expectedLicenseData = type.FullName + " is licensed.";
                return String.Compare(expectedLicenseData, licenseData, true, CultureInfo.InvariantCulture) == 0;
            }
        }

        private sealed class ServerLicenseCollector
        {
            private IDictionary _collectedLicenses;

            public ServerLicenseCollector()
            {
                _collectedLicenses = new HybridDictionary();
            }

            /// <summary>
            /// Adds a license to the collection of licensed components.
            /// </summary>
            /// <param name="objectType">The type of the control being licensed.</param>
            /// <param name="license">The license object to add.</param>
            public void AddLicense(Type objectType, ServerLicense license)
            {
                if (objectType == null)
                    throw new ArgumentNullException("objectType");

                if (license == null)
                    throw new ArgumentNullException("objectType");

                // Assigning through the indexer replaces an existing entry for the same type
                // instead of throwing, as Add would.
                _collectedLicenses[objectType] = license;
            }

            /// <summary>
            /// Gets the control license embedded in the server.
            /// </summary>
            /// <param name="objectType">Type of the control being licensed.</param>
            /// <returns>The license.</returns>
            public ServerLicense GetLicense(Type objectType)
            {
                if (objectType == null)
                    throw new ArgumentNullException("objectType");

                // Returns early on an empty collection. A missing key also reads back as null
                // through the indexer.
                if (_collectedLicenses.Count == 0)
                    return null;

                return (ServerLicense)_collectedLicenses[objectType];
            }

            /// <summary>
            /// Removes a license from the collection of licensed components.
            /// </summary>
            /// <param name="objectType">The license to remove.</param>
            public void RemoveLicense(Type objectType)
            {
                if (objectType == null)
                    throw new ArgumentNullException("objectType");

                // Removing a type that is not present does nothing.
                _collectedLicenses.Remove(objectType);
            }
        }

        /// <summary>
        /// Component license object.
        /// </summary>
        public class ServerLicense : License
        {
            private Type _controlType;
            private LicenseTypeEnum _licenseType;
            private string _licenseKey;

            public ServerLicense(Type pControlType, string pLicenseKey)
            {
                _controlType = pControlType;
                _licenseKey = pLicenseKey;
            }

            public override string LicenseKey
            {
                get
                {
                    return _licenseKey;
                }
            }

            /// <summary>
            /// The type is worked out from the key on first read and then cached. Only an exact,
            /// case-sensitive key match gives a non-trial type; any other key, including null,
            /// gives Trial.
            /// </summary>
            public LicenseTypeEnum LicenseType
            {
                get
                {
                    if (_licenseType == LicenseTypeEnum.NotSet)
                    {
                        if (this.LicenseKey == "23202000311") // Enterprise build license
                        {
                            _licenseType = LicenseTypeEnum.Enterprise;
                        }
                        else if (this.LicenseKey == "42200301002") // Devloper license
                        {
                            _licenseType = LicenseTypeEnum.Developer;
                        }
                        else
                        {
                            _licenseType = LicenseTypeEnum.Trial;
                        }
                    }

                    return _licenseType;
                }
            }

            public Type ControlType
            {
                get
                {
                    return _controlType;
                }
            }

            public override void Dispose()
            {
            }
        }

        #endregion

        private partial class DBCommand
        {
            private DatabaseEnum _databaseEnum;
            private object _baseCommand;
            private object _dataAdapter;

            /// <summary>
            /// Each instance owns one command, connection and adapter. The adapter's SelectCommand
            /// is that same command, so parameters added through Parameters also apply to
            /// FillDataTable, and each call overwrites the CommandText set by the one before.
            /// </summary>
            public DBCommand(DatabaseEnum pDatabaseEnum, string pConnectionString)
            {
                _databaseEnum = pDatabaseEnum;

                if (pDatabaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    _baseCommand = new SqlCeCommand();
                    ((SqlCeCommand)_baseCommand).Connection = new SqlCeConnection(pConnectionString);
                    _dataAdapter = new SqlCeDataAdapter();
                    ((SqlCeDataAdapter)_dataAdapter).SelectCommand = (SqlCeCommand)_baseCommand;
                }
                else if (pDatabaseEnum == DatabaseEnum.SqlServer)
                {
                    _baseCommand = new SqlCommand();
                    ((SqlCommand)_baseCommand).Connection = new SqlConnection(pConnectionString);
                    _dataAdapter = new SqlDataAdapter();
                    ((SqlDataAdapter)_dataAdapter).SelectCommand = (SqlCommand)_baseCommand;
                }
                else if (pDatabaseEnum == DatabaseEnum.MySQL)
                {
                    _baseCommand = new MySqlCommand();
                    ((MySqlCommand)_baseCommand).Connection = new MySqlConnection(pConnectionString);
                    _dataAdapter = new MySqlDataAdapter();
                    ((MySqlDataAdapter)_dataAdapter).SelectCommand = (MySqlCommand)_baseCommand;
                }
            }

            /// <summary>
            /// Gets an ADO.NET command object (one of)
            /// System.Data.SqlServerCe.SqlCeCommand
            /// System.Data.SqlClient.SqlCommand
            /// MySql.Data.MySqlClient.MySqlCommand
            /// </summary>
            public object BaseCommand
            {
                get
                {
                    return _baseCommand;
                }
            }

            /// <summary>
            /// Opens only when the state is not Open. The connection then stays open across calls
            /// until End closes it.
            /// </summary>
            private void SecureConnectionIsOpen()
            {
                if (_databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    if (((SqlCeCommand)_baseCommand).Connection.State != ConnectionState.Open)
                        ((SqlCeCommand)_baseCommand).Connection.Open();
                }
                else if (_databaseEnum == DatabaseEnum.SqlServer)
                {
                    if (((SqlCommand)_baseCommand).Connection.State != ConnectionState.Open)
                        ((SqlCommand)_baseCommand).Connection.Open();
                }
                else if (_databaseEnum == DatabaseEnum.MySQL)
                {
                    if (((MySqlCommand)_baseCommand).Connection.State != ConnectionState.Open)
                        ((MySqlCommand)_baseCommand).Connection.Open();
                }
            }

            private void SecureConnectionIsClosed()
            {
                if (_databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    if (((SqlCeCommand)_baseCommand).Connection.State != ConnectionState.Closed)
                        ((SqlCeCommand)_baseCommand).Connection.Close();
                }
                else if (_databaseEnum == DatabaseEnum.SqlServer)
                {
                    if (((SqlCommand)_baseCommand).Connection.State != ConnectionState.Closed)
                        ((SqlCommand)_baseCommand).Connection.Close();
                }
                else if (_databaseEnum == DatabaseEnum.MySQL)
                {
                    if (((MySqlCommand)_baseCommand).Connection.State != ConnectionState.Closed)
                        ((MySqlCommand)_baseCommand).Connection.Close();
                }
            }

            private ParameterCollection parameters;

            /// <summary>
            /// Gets the ParametersCollection for the current command object.
            /// The parameters are set using indices.
            /// </summary>
            public ParameterCollection Parameters
            {
                get
                {
                    // Created once and reused. It is bound to _baseCommand, which never changes
                    // after construction.
                    if (parameters == null)
                        parameters = new ParameterCollection(_databaseEnum, _baseCommand);

                    return parameters;
                }
            }

            /// <summary>
            /// Executes a SQL statement and returns the number of rows affected.
            /// </summary>
            /// <param name="pSql">SQL statement.</param>
            /// <returns>Number of rows affected.</returns>
            public int ExecuteNonQuery(string pSql)
            {
                SecureConnectionIsOpen();

                // Stays -1 when no provider branch matches.
                int rowsAffected = -1;

                if (_databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    ((SqlCeCommand)_baseCommand).CommandText = pSql;
                    rowsAffected = ((SqlCeCommand)_baseCommand).ExecuteNonQuery();
                }
                else if (_databaseEnum == DatabaseEnum.SqlServer)
                {
                    ((SqlCommand)_baseCommand).CommandText = pSql;
                    rowsAffected = ((SqlCommand)_baseCommand).ExecuteNonQuery();
                }
                else if (_databaseEnum == DatabaseEnum.MySQL)
                {
                    ((MySqlCommand)_baseCommand).CommandText = pSql;
                    rowsAffected = ((MySqlCommand)_baseCommand).ExecuteNonQuery();
                }

                return rowsAffected;
            }

            /// <summary>
            /// Returns a result as an object.
            /// </summary>
            /// <param name="pSql">The SQL statement to be Executed.</param>
            /// <returns>As a object.</returns>
            public object ExecuteScalar(string pSql)
            {
                SecureConnectionIsOpen();

                object scalar = null;

                if (_databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    ((SqlCeCommand)_baseCommand).CommandText = pSql;
                    scalar = ((SqlCeCommand)_baseCommand).ExecuteScalar();
                }
                else if (_databaseEnum == DatabaseEnum.SqlServer)
                {
                    ((SqlCommand)_baseCommand).CommandText = pSql;
                    scalar = ((SqlCommand)_baseCommand).ExecuteScalar();
                }
                else if (_databaseEnum == DatabaseEnum.MySQL)
                {
                    ((MySqlCommand)_baseCommand).CommandText = pSql;
                    scalar = ((MySqlCommand)_baseCommand).ExecuteScalar();
                }

                return scalar;
            }

            /// <summary>
            /// Executes a command and adds the resultset to a DataTable provided as reference
            /// </summary>
            /// <param name="pDataTable">Reference to a DataTable.</param>
            /// <param name="pSql">SQL text.</param>
            /// <param name="pCommandType">Command Type (Text or Stored Procedure).</param>
            public void FillDataTable(DataTable pDataTable, string pSql, CommandType pCommandType)
            {
                // Opening first matters: a data adapter's Fill opens a closed connection and
                // closes it again afterwards, but it leaves an already open one open. This keeps
                // Fill consistent with the other methods until End.
                SecureConnectionIsOpen();

                if (_databaseEnum == DatabaseEnum.BuiltInCompactEdition)
                {
                    ((SqlCeDataAdapter)_dataAdapter).SelectCommand.CommandType = pCommandType;
                    ((SqlCeDataAdapter)_dataAdapter).SelectCommand.CommandText = pSql;
                    ((SqlCeDataAdapter)_dataAdapter).Fill(pDataTable);
                }
                else if (_databaseEnum == DatabaseEnum.SqlServer)
                {
                    ((SqlDataAdapter)_dataAdapter).SelectCommand.CommandType = pCommandType;
                    ((SqlDataAdapter)_dataAdapter).SelectCommand.CommandText = pSql;
                    ((SqlDataAdapter)_dataAdapter).Fill(pDataTable);
                }
                else if (_databaseEnum == DatabaseEnum.MySQL)
                {
                    ((MySqlDataAdapter)_dataAdapter).SelectCommand.CommandType = pCommandType;
                    ((MySqlDataAdapter)_dataAdapter).SelectCommand.CommandText = pSql;
                    ((MySqlDataAdapter)_dataAdapter).Fill(pDataTable);
                }
            }

            /// <summary>
            /// Executes a 'Command' and adds the resultset to a DataTable provided as reference (defaults to CommandType.Text)
            /// </summary>
            /// <param name="pDataTable">Reference to a DataTable.</param>
            /// <param name="pSql">SQL text.</param>
            public void FillDataTable(DataTable pDataTable, string pSql)
            {
                FillDataTable(pDataTable, pSql, CommandType.Text);
            }

            /// <summary>
            /// Executes a 'Command' and returns the resultset in a DataTable
            /// </summary>
            /// <param name="pSql">SQL text.</param>
            public DataTable FillDataTable(string pSql)
            {
                // A fresh table ensures the result holds only this query's rows.
                DataTable dataTable = new DataTable();

                FillDataTable(dataTable, pSql);

                return dataTable;
            }
        }
    }
}
