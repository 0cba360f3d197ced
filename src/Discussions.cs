/*
 * Server-side ASP.NET web control for a discussion forum. It holds the child controls for every
 * form it shows (categories, discussions, polls, replies, post edits, login and profile,
 * permission and admin settings, page comments and personal messages) along with display settings.
 * It reads and deletes forum data through dbCommand, building the SQL as strings. The constructor
 * validates a license, and LicenseDaysLeft works out a trial countdown from an encrypted start
 * date that it writes into the configuration table. GetDiscussions loads the starting post of each
 * discussion and then fills in counts and last-reply data per row. The two Facebook methods form
 * an OAuth 2.0 round trip: one redirects to the authorize endpoint, and the other trades the
 * returned code for a token, posts the stored post to the user's feed, then redirects back without
 * the code.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;

namespace Syvivik
{
 [LicenseProvider(typeof(Syvivik.Discussions.ServerLicenseProvider))]
 public partial class Discussions : WebControl
 {
  private Label _lblErrorMessageLogin = new Label();
  private TextBox _tbSearch = new TextBox();
  private ImageButton _ibtnSearch = new ImageButton();
  private TextBox _tbAddNewCategoryTitle = new TextBox();
  private TextBox _tbAddNewCategoryDescription = new TextBox();
  private Button _btnAddNewCategorySave = new Button();
  private Button _btnAddNewCategoryCancel = new Button();
  private ValidationSummary _valAddNewCategorySummary = new ValidationSummary();
  private CustomValidator _valAddNewCategoryTitle = new CustomValidator();
  private TextBox _tbAddNewDiscussionTitle = new TextBox();
  private RichTextBox _tbAddNewDiscussionBody = new RichTextBox();
  private CheckBox _chkAddNewDiscussionFacebook = new CheckBox();
  private Button _btnAddNewDiscussionSave = new Button();
  private Button _btnAddNewDiscussionCancel = new Button();
  private FlexCaptcha _ccAddNewDiscussionCaptcha = new FlexCaptcha();
  private ValidationSummary _valAddNewDiscussionSummary = new ValidationSummary();
  private CustomValidator _valAddNewDiscussionTitle = new CustomValidator();
  private CustomValidator _valAddNewDiscussionBody = new CustomValidator();
  private CustomValidator _valAddNewDiscussionCaptcha = new CustomValidator();
  private TextBox _tbEditDiscussionTitle = new TextBox();
  private TextBox _tbEditDiscussionPageIdent = new TextBox();
  private DropDownList _ddlEditDiscussionStatus = new DropDownList();
  private Button _btnEditDiscussionSave = new Button();
  private Button _btnEditDiscussionCancel = new Button();
  private ValidationSummary _valEditDiscussionSummary = new ValidationSummary();
  private CustomValidator _valEditDiscussionTitle = new CustomValidator();
  private CustomValidator _valEditDiscussionPageIdent = new CustomValidator();
  private TextBox _tbEditCategoryTitle = new TextBox();
  private TextBox _tbEditCategoryDescription = new TextBox();
  private Button _btnEditCategorySave = new Button();
  private Button _btnEditCategoryCancel = new Button();
  private ValidationSummary _valEditCategorySummary = new ValidationSummary();
  private CustomValidator _valEditCategoryTitle = new CustomValidator();
  private CustomValidator _valEditCategoryInvalidParentCategory = new CustomValidator();
  private Button _btnPollVote = new Button();
  private Button _btnPollView = new Button();
  private ValidationSummary _valPollSummary = new ValidationSummary();
  private CustomValidator _valPollAnswers = new CustomValidator();
  private TextBox _tbAddNewPollTitle = new TextBox();
  private RichTextBox _tbAddNewPollBody = new RichTextBox();
  private CheckBox _chkAddNewPollFacebook = new CheckBox();
  private Button _btnAddNewPollSave = new Button();
  private Button _btnAddNewPollCancel = new Button();
  private FlexCaptcha _ccAddNewPollCaptcha = new FlexCaptcha();
  private ValidationSummary _valAddNewPollSummary = new ValidationSummary();
  private CustomValidator _valAddNewPollTitle = new CustomValidator();
  private CustomValidator _valAddNewPollBody = new CustomValidator();
  private CustomValidator _valAddNewPollCaptcha = new CustomValidator();
  private CustomValidator _valAddNewPollPoll = new CustomValidator();
  private RichTextBox _tbAddNewReplyBody = new RichTextBox();
  private CheckBox _chkAddNewReplyFacebook = new CheckBox();
  private TextBox _tbAddNewReplyUsername = new TextBox();
  private FlexCaptcha _ccAddNewReplyCaptcha = new FlexCaptcha();
  private Button _btnAddNewReplySave = new Button();
  private Button _btnAddNewReplyCancel = new Button();
  private ValidationSummary _valAddNewReplySummary = new ValidationSummary();
  private CustomValidator _valAddNewReplyBody = new CustomValidator();
  private CustomValidator _valAddNewReplyCaptcha = new CustomValidator();
  private RichTextBox _tbEditPostBody = new RichTextBox();
  private Button _btnEditPostSave = new Button();
  private Button _btnEditPostCancel = new Button();
  private ValidationSummary _valEditPostSummary = new ValidationSummary();
  private CustomValidator _valEditPostBody = new CustomValidator();
  private ImageButton _ibtnLogin = new ImageButton();
  private ImageButton _ibtnLogout = new ImageButton();
  private TextBox _tbUsername = new TextBox();
  private TextBox _tbPassword = new TextBox();
  private TextBox _tbProfilePasswordControl = new TextBox();
  private TextBox _tbProfileUsername = new TextBox();
  private TextBox _tbProfilePassword = new TextBox();
  private TextBox _tbProfileEmail = new TextBox();
  private RichTextBox _tbProfileSignature = new RichTextBox();
  private CheckBox _chkProfileNotifyOnReplyToOwnPosts = new CheckBox();
  private CheckBox _chkProfileNotifyOnReceivePersonalMessage = new CheckBox();
  private CheckBox _chkProfileRememberUsername = new CheckBox();
  private CheckBox _chkProfileRememberPassword = new CheckBox();
  private FileUpload _fuProfileNickpic = new FileUpload();
  private ValidationSummary _valProfileSummary = new ValidationSummary();
  private CustomValidator _valProfileUsername = new CustomValidator();
  private CustomValidator _valProfilePassword = new CustomValidator();
  private CustomValidator _valProfileNickpic = new CustomValidator();
  private Button _btnProfileSave = new Button();
  private Button _btnProfileCancel = new Button();
  private DropDownList _ddlRootDiscussionsCanBeAddedBy = new DropDownList();
  private DropDownList _ddlCategoriesCanBeAddedBy = new DropDownList();
  private DropDownList _ddlCategoriesCanBeEditedBy = new DropDownList();
  private DropDownList _ddlCategoriesCanBeDeletedBy = new DropDownList();
  private DropDownList _ddlRootCategoriesCanBeAddedBy = new DropDownList();
  private DropDownList _ddlDiscussionsCanBeAddedBy = new DropDownList();
  private DropDownList _ddlDiscussionsCanBeEditedBy = new DropDownList();
  private DropDownList _ddlDiscussionsCanBeDeletedBy = new DropDownList();
  private DropDownList _ddlDiscussionsCanBeStickedBy = new DropDownList();
  private DropDownList _ddlRepliesCanBeAddedBy = new DropDownList();
  private DropDownList _ddlRepliesCanBeEditedBy = new DropDownList();
  private DropDownList _ddlRepliesCanBeDeletedBy = new DropDownList();
  private DropDownList _ddlRepliesCanBeReportedBy = new DropDownList();
  private DropDownList _ddlAdminConfigCaptcha = new DropDownList();
  private TextBox _tbAdminConfigMaxUploadFileSize = new TextBox();
  private CheckBox _chkAdminConfigGuestCanPM = new CheckBox();
  private CheckBox _chkAdminConfigGuestCanVote = new CheckBox();
  private TextBox _tbAdminConfigHotTopicReplyCount = new TextBox();
  private TextBox _tbAdminConfigHotTopicDayCount = new TextBox();
  private CheckBox _chkAdminConfigFacebookIsDefaultSelected = new CheckBox();
  private RichTextBox _tbAdminSmartMenuHomeBody = new RichTextBox();
  private Button _btnAdminSmartMenuHomeSave = new Button();
  private Button _btnAdminSmartMenuHomeCancel = new Button();
  private TextBox _tbHandlePageCommentsTitle = new TextBox();
  private TextBox _tbHandlePageCommentsPageIdent = new TextBox();
  private ValidationSummary _valHandlePageCommentsSummary = new ValidationSummary();
  private CustomValidator _valHandlePageCommentsTitle = new CustomValidator();
  private CustomValidator _valHandlePageCommentsPageIdent = new CustomValidator();
  private HyperLink _hplPMDelete = new HyperLink();
  private TextBox _tbPMTitle = new TextBox();
  private RichTextBox _tbPMBody = new RichTextBox();
  private Button _btnPMSave = new Button();
  private Button _btnPMCancel = new Button();
  private ValidationSummary _valPMWriteSummary = new ValidationSummary();
  private CustomValidator _valPMWriteTitle = new CustomValidator();
  private CustomValidator _valPMWriteBody = new CustomValidator();

  private string _forumName = "Discussions";
  private bool _logoDisplay = true;
  private int _discussionsWidth = -1;
  private Syvivik.Discussions.ForumLayoutEnum _forumLayout = Syvivik.Discussions.ForumLayoutEnum.Smart;
  private Syvivik.Discussions.DiscussionLayoutEnum _discussionLayout = Syvivik.Discussions.DiscussionLayoutEnum.Hierarchy;
  private int _hierarchyIndent = 60;
  private int _smartForumMenuWidth = 400;
  private int _smartForumAutoCollapseLevel = 2;
  private int _discussionWidth = 700;
  private int _nickpicWidth = 80;
  private int _searchMaximumBodyLength = -1;
  /// <summary>
  /// Nullable flags have three states: true, false, and null when nothing has been assigned.
  /// </summary>
  private bool? _enableSmartBookmarks = null;
  private bool? _focusLoginControlsBeforeLogin = null;
  private bool? _includeLoginControls = null;
  private bool _headerWritten = false;
  private string _pageUrl = null;
  private string _logoNavigateUrl = null;
  private string _pageIdent = null;
  private string _connectionString = null;
  private string _nickpicFolderUrl = null;
  private string _builtInCompactEditionFolderUrl = null;
  private string _datetimeFormat = null;
  private string _facebookAppID = null;
  private string _facebookAppSecret = null;
  private string _querystringPrefix = null;
  private Syvivik.Discussions.ModeEnum _mode = Syvivik.Discussions.ModeEnum.Forum;
  private Syvivik.Discussions.DatabaseEnum _databaseEnum = Syvivik.Discussions.DatabaseEnum.BuiltInCompactEdition;
  private DBCommand _dbCommand = null;
  private ParamsClass _params = null;
  private Configure _config = null;
  private ImageUrls _imageUrls = null;
  private CssClasses _cssClasses = null;
  private EmailClass _emailClass = null;
  private RichTextBoxesClass _richTextBoxesClass = null;
  private DataTable _dtFullCategoryHierarchy = null;
  /// <summary>
  /// Holds the license granted in the constructor. Dispose releases it, and LicenseDaysLeft reads
  /// its LicenseType.
  /// </summary>
  private Syvivik.Discussions.ServerLicense license = null;
  private Button _btnAdminConfigSave = new Button();
  private Button _btnAdminConfigCancel = new Button();
  private Button _btnHandlePageCommentsSave = new Button();
  private Button _btnHandlePageCommentsCancel = new Button();

  /// <summary>
  /// Base endpoints for the authorize step and the token-exchange step, used by
  /// Facebook_AuthorizeApplication and Facebook_AuthenticateApplication.
  /// </summary>
  private string facebook_urlAuthorize_base = "https://graph.facebook.com/oauth/authorize";
  private string facebook_urlGetToken_base = "https://graph.facebook.com/oauth/access_token";

  public Discussions()
  {
   // LicenseManager.Validate asks the provider named in the class attribute for a license and
   // throws LicenseException when none is granted, so the control cannot be constructed without
   // one.
   license = (Syvivik.Discussions.ServerLicense)LicenseManager.Validate(typeof(Syvivik.Discussions), this);
  }

  public override void Dispose()
  {
   // Releases the license once and clears the field, so a second Dispose call skips this block
   // before handing off to the base WebControl.
   if (license != null)
   {
    license.Dispose();
    license = null;
   }
   base.Dispose();
  }

  /// <summary>
  /// Returns 0 when no license is held, -1 for any non-trial license type, and for a trial the days
  /// left in a 30-day window counted from the start date stored in the configuration table.
  /// </summary>
  internal int LicenseDaysLeft
  {
   get
   {

    // Both early returns happen before any query runs, so they need no dbCommand.End call.
    if (license == null)
    {
     return 0;
    }

    if (license.LicenseType != Syvivik.Discussions.LicenseTypeEnum.Trial)
    {
     return -1;
    }

    string setPassword = "justAPassword";
    string strStart = null;
    int intDaysLeft = 0;

    // The trial countdown only starts to bite above three users. With three or fewer users, the
    // property reports 30 on every call.
    int intNumberOfUsers = Convert.ToInt32(this.dbCommand.ExecuteScalar("SELECT COUNT(ID) FROM Syvivik_Discussions_DUser"));

    if (intNumberOfUsers > 3)
    {
     // With more than three users and no Started value recorded, the trial is treated as over and
     // 0 is returned.
     strStart = (string)this.dbCommand.ExecuteScalar("SELECT COALESCE(Started, '') FROM Syvivik_Discussions_Configure");
     if (strStart == "")
     {
      intDaysLeft = 0;
     }
     else
     {
      // The stored value is decrypted with the same fixed key that the branch below uses to
      // encrypt it.
      strStart = Syvivik.Discussions.Utils.DecryptString(strStart, setPassword);

      DateTime setStart = DateTime.MinValue;

      // A value that does not parse as a date gives 0 days left.
      if (DateTime.TryParse(strStart, out setStart))
      {
       if (setStart.AddDays(30) > DateTime.Now)
       {
        // A start date more than one day in the future gives 0, not a count above 30.
        if (setStart < DateTime.Now.AddDays(1))
        {
         // Example: started 10 days 6 hours ago, the end is 19 days 18 hours away. Days gives 19,
         // plus 1 gives 20, so a part day counts as a whole day.
         intDaysLeft = (setStart.AddDays(30) - DateTime.Now).Days + 1;
        }
        else
        {
         intDaysLeft = 0;
        }
       }
       else
       {
        intDaysLeft = 0;
       }
      }
      else
      {
       intDaysLeft = 0;
      }
     }
    }
    else
    {
     // With three users or fewer, the first read writes today's date (yyyy-MM-dd) encrypted, so
     // the later 30-day window counts from that first call. A property getter therefore writes to
     // the database.
     strStart = (string)this.dbCommand.ExecuteScalar("SELECT COALESCE(Started, '') FROM Syvivik_Discussions_Configure");
     if (strStart == "")
     {
      string strCurrentDate = DateTime.Now.ToString("yyyy-MM-dd");
      strStart = Syvivik.Discussions.Utils.EncryptString(strCurrentDate, setPassword);

      this.dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Configure SET Started = '" + strStart + "'");
     }

     intDaysLeft = 30;

    }
    // Reached on every path that ran a query, after the last one.
    this.dbCommand.End();

    return intDaysLeft;
   }
  }

  public DataTable GetDiscussions()
  {
   // -1 adds no category filter, so discussions from every category are returned.
   return this.GetDiscussions(-1);
  }

  /// <summary>
  /// pCategoryID 0 selects discussions whose CategoryID is NULL or 0, a positive value selects that
  /// category, and any negative value adds no filter.
  /// </summary>
  public DataTable GetDiscussions(int pCategoryID)
  {
   string strSql = "SELECT d.*, p.ID AS PostID, p.Timestamp, p.Nickname, p.IsPoll, u.Nickname AS MemberNickname";
   strSql = strSql + " FROM Syvivik_Discussions_Discussions AS d";
   strSql = strSql + " INNER JOIN Syvivik_Discussions_Posts AS p ON d.ID = p.DiscussionID";
   strSql = strSql + " LEFT JOIN Syvivik_Discussions_DUser AS u ON p.UserID = u.ID";
   // Joining only posts marked as discussion start gives one row per start post, carrying the
   // starter's nickname and timestamp.
   strSql = strSql + " WHERE p.IsDiscussionStart = 1";

   if (pCategoryID == 0)
   {
    strSql = strSql + " AND COALESCE(d.CategoryID, 0) = " + pCategoryID;
   }
   else if (pCategoryID > 0)
   {
    strSql = strSql + " AND d.CategoryID = " + pCategoryID;
   }

   DataTable tbl = this.dbCommand.FillDataTable(strSql);
   // The helper runs further queries on dbCommand, so End is called only after it returns.
   this.GetDiscussions_setCalculatedColumns(tbl);

   this.dbCommand.End();

   return tbl;
  }

  /// <summary>
  /// Adds six computed columns and fills them for each discussion row. It uses one in-memory copy
  /// of every post, one notifications query for the current user, and one query per discussion for
  /// its latest post.
  /// </summary>
  private void GetDiscussions_setCalculatedColumns(DataTable pdtDiscussions)
  {
   // HotTopicDayCount 0 means no time limit, so the window starts 100 years back. Example: 7
   // counts replies newer than seven days ago.
   DateTime setHotTopicFromDateTime = (this.mlConfig.HotTopicDayCount.Value != 0) ? DateTime.Now.AddDays(-this.mlConfig.HotTopicDayCount.Value) : DateTime.Now.AddYears(-100);

   DataTable dtPosts = this.dbCommand.FillDataTable("SELECT ID, DiscussionID, UserID, Timestamp, COALESCE(IsDiscussionStart, 0) AS IsDiscussionStart FROM Syvivik_Discussions_Posts");
   DataTable dtNotifications = this.dbCommand.FillDataTable("SELECT DiscussionID FROM Syvivik_Discussions_Notifications WHERE UserID = " + this.dUser.UserID);
   // Keying on DiscussionID lets Rows.Find test subscription per discussion. Setting the key
   // requires DiscussionID to be unique among this user's rows, or it throws.
   dtNotifications.PrimaryKey = new DataColumn[] { dtNotifications.Columns["DiscussionID"] };

   pdtDiscussions.Columns.Add(new DataColumn("PostCount", Type.GetType("System.Int32")));
   pdtDiscussions.Columns.Add(new DataColumn("LastReplyNickname", Type.GetType("System.String")));
   pdtDiscussions.Columns.Add(new DataColumn("LastReplyTimestamp", Type.GetType("System.DateTime")));
   pdtDiscussions.Columns.Add(new DataColumn("HotTopicReplyCount", Type.GetType("System.Int32")));
   pdtDiscussions.Columns.Add(new DataColumn("NewReplyCount", Type.GetType("System.Int32")));
   pdtDiscussions.Columns.Add(new DataColumn("IsSubscribing", Type.GetType("System.Boolean")));

   foreach (DataRow drDiscussion in pdtDiscussions.Rows)
   {
    int intDiscussionID = (int)drDiscussion["ID"];

    DataRow[] drPosts = dtPosts.Select("DiscussionID = " + intDiscussionID);
    // New posts are those newer than the user's last logon and not written by the user. This count
    // becomes NewReplyCount.
    DataRow[] drNewPosts = dtPosts.Select("DiscussionID = " + intDiscussionID + " AND Timestamp > '" + this.dUser.LastLogon.ToString("yyyy-MM-dd HH:mm:ss") + "' AND UserID <> " + this.dUser.UserID);
    // IsDiscussionStart = 0 leaves out the opening post, so HotTopicReplyCount counts replies
    // only, while PostCount includes the opening post.
    DataRow[] drHotPosts = dtPosts.Select("DiscussionID = " + intDiscussionID + " AND Timestamp > '" + setHotTopicFromDateTime.ToString("yyyy-MM-dd HH:mm") + "' AND IsDiscussionStart = 0");
    drDiscussion["PostCount"] = drPosts.Length;
    drDiscussion["HotTopicReplyCount"] = drHotPosts.Length;


    string strSql = "SELECT d.ID, p.Timestamp, p.Nickname, u.Nickname AS MemberNickname";
    strSql = strSql + " FROM Syvivik_Discussions_Discussions AS d";
    strSql = strSql + " INNER JOIN Syvivik_Discussions_Posts AS p ON d.ID = p.DiscussionID";
    strSql = strSql + " LEFT JOIN Syvivik_Discussions_DUser AS u ON p.UserID = u.ID";
    // The latest post is taken to be the one with the highest ID, not the one with the latest
    // Timestamp.
    strSql = strSql + " WHERE p.ID IN (SELECT MAX(ID) FROM Syvivik_Discussions_Posts WHERE DiscussionID = " + intDiscussionID + ")";
    DataTable tblLastRowDiscussion = this.dbCommand.FillDataTable(strSql);

    // When no row comes back, LastReplyNickname and LastReplyTimestamp stay DBNull.
    if (tblLastRowDiscussion.Rows.Count > 0)
    {
     DataRow drLastRow = tblLastRowDiscussion.Rows[0];
     // Uses the member nickname first, then the post's own Nickname when the post has no matching
     // user, then an empty string.
     string strNickname = drLastRow.IsNull("MemberNickname") ? (drLastRow.IsNull("Nickname") ? "" : (string)drLastRow["Nickname"]) : (string)drLastRow["MemberNickname"];
     DateTime setTimestamp = drLastRow.IsNull("Timestamp") ? DateTime.MinValue : (DateTime)drLastRow["Timestamp"];

     drDiscussion["LastReplyNickname"] = strNickname;
     drDiscussion["LastReplyTimestamp"] = setTimestamp;
    }

    drDiscussion["NewReplyCount"] = drNewPosts.Length;
    // Find returns null when the user has no notification row for this discussion, which gives
    // false.
    drDiscussion["IsSubscribing"] = !(dtNotifications.Rows.Find(intDiscussionID) == null);
   }
  }


  /// <summary>
  /// Returns every column of the discussions whose PageIdent is set and not empty, with no computed
  /// columns added.
  /// </summary>
  private DataTable GetCommentDiscussions()
  {
   string strSql = "SELECT d.*";
   strSql = strSql + " FROM Syvivik_Discussions_Discussions AS d";
   strSql = strSql + " WHERE COALESCE(PageIdent, '') <> ''";

   DataTable tbl = this.dbCommand.FillDataTable(strSql);

   this.dbCommand.End();

   return tbl;
  }

  /// <summary>
  /// Deletes a discussion from the bottom up: poll answers chosen, poll answers, poll questions,
  /// reports and votes tied to its posts, then the posts, then the discussion row itself.
  /// </summary>
  private void DeleteDiscussion(int pDiscussionID)
  {

   DataTable tblPosts = this.dbCommand.FillDataTable("SELECT ID FROM Syvivik_Discussions_Posts WHERE DiscussionID = " + pDiscussionID);
   // The list starts with 0 so the IN clause stays valid when there are no posts. Example: posts 5
   // and 9 give "(0,5,9)".
   string strPostIDs = "(0";
   foreach (DataRow drPost in tblPosts.Rows)
   {
    strPostIDs = strPostIDs + "," + (int)drPost["ID"];
   }
   strPostIDs = strPostIDs + ")";

   // Question IDs are gathered before any delete, because the answers below are found by
   // QuestionID and would be unreachable once the questions are gone.
   DataTable tblQuestions = this.dbCommand.FillDataTable("SELECT ID FROM Syvivik_Discussions_Poll_Questions WHERE PostID IN " + strPostIDs);
   string strQuestionIDs = "(0";
   foreach (DataRow drQuestion in tblQuestions.Rows)
   {
    strQuestionIDs = strQuestionIDs + "," + (int)drQuestion["ID"];
   }
   strQuestionIDs = strQuestionIDs + ")";


   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Poll_QuestionAnswer WHERE PostID IN " + strPostIDs);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Poll_Answers WHERE QuestionID IN " + strQuestionIDs);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Poll_Questions WHERE PostID IN " + strPostIDs);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Reported WHERE PostID IN " + strPostIDs);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Votes WHERE PostID IN " + strPostIDs);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Posts WHERE DiscussionID = " + pDiscussionID);
   this.dbCommand.ExecuteNonQuery("DELETE FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionID);
   this.dbCommand.End();
  }

  /// <summary>
  /// First OAuth step: sends the browser to the authorize endpoint asking for publish_stream, with
  /// the callback URL from session as redirect_uri.
  /// </summary>
  private void Facebook_AuthorizeApplication()
  {
   #region OAuth 2.0

   // architecture
   // first url contains AuthenticateUrl
   // then goes to facebook.com and gives offline_access premission
   // then returns CallbackUrl together with code question string
   // then we call GetTokenUrl
   // then we call "https://graph.facebook.com/me?access_token=" to publish
   // we should also provide "https://graph.facebook.com/" + memberName + "/feed?access_token=" to publish

   string strScope = "publish_stream"; //http://developers.facebook.com/docs/authentication/permissions/#stream_permissions
   // The session key carries the query-string prefix. A missing value means the callback was never
   // set up.
   string urlCallback = (HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_urlCallback"] == null) ? "" : (string)HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_urlCallback"];

   // if we have not setup correctly, just return
   if (urlCallback == "")
   {
    // Returns without redirecting, so the page renders as usual.
    return;
   }
   
   // make request url
   string strRequestUrl = this.facebook_urlAuthorize_base + "?client_id=" + this.mlFacebookAppID + "&redirect_uri=" + HttpContext.Current.Server.UrlEncode(urlCallback) + "&scope=" + strScope;


   // make the request
   ((Page)HttpContext.Current.Handler).Response.Redirect(strRequestUrl, true);

   #endregion
  }

  /// <summary>
  /// Second OAuth step, run when the callback request carries a code. It exchanges the code for a
  /// token, posts the stored post to the user's feed, and redirects to the same URL without code.
  /// </summary>
  private void Facebook_AuthenticateApplication()
  {
   #region OAuth 2.0

   // if we are at first time then we do not have any code parameter
   string strCode = ((Page)HttpContext.Current.Handler).Request["code"];

   // With no code parameter this is not the callback request, so nothing is done.
   if (((Page)HttpContext.Current.Handler).Request["code"] == null)
   {
    return;
   }
   // Reads the same session value as the authorize step, because the token exchange must send the
   // same redirect_uri that was used there.
   string urlCallback = (HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_urlCallback"] == null) ? "" : (string)HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_urlCallback"];

   // if we have not setup correctly, just return
   if (urlCallback == "")
   {
    return;
   }


   // The app secret and the code travel as query parameters of the token request. The code and
   // secret are not URL-encoded here.
   string strRequestUrl = this.facebook_urlGetToken_base + "?client_id=" + this.mlFacebookAppID + "&redirect_uri=" + HttpContext.Current.Server.UrlEncode(urlCallback) + "&client_secret=" + this.mlFacebookAppSecret + "&code=" + strCode;
   string strResult = this.RequestResponse(strRequestUrl);
   // An empty response writes a short notice into the page output and stops before anything is
   // posted.
   if (strResult == "")
   {
    ((Page)HttpContext.Current.Handler).Response.Write("<br /><br />urlGetToken have problems");
    return;
   }

   // The token response is parsed as a query string. A missing access_token becomes an empty
   // string, and the feed post still goes ahead with it.
   NameValueCollection collection = System.Web.HttpUtility.ParseQueryString(strResult);
   string access_token = (collection["access_token"]) == null ? "" : collection["access_token"];


   string memberName = "me";
   string contentWallTitle = "";
   string strWall = "";

   // Without a post ID in session there is nothing to publish. The query-string code stays in
   // place because the redirect below is skipped.
   if (HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_postID"] == null)
   {
    return;
   }
   
   // The session value must be a boxed int, or this cast throws.
   int intPostID = (int)HttpContext.Current.Session[this.mlQueryStringPrefix + "facebook_postID"];
   // The discussion ID, title and body are read in turn from the database, followed by a single
   // End.
   int intDiscussionID = (int)this.dbCommand.ExecuteScalar("SELECT DiscussionID FROM Syvivik_Discussions_Posts WHERE ID = " + intPostID);
   contentWallTitle = (string)this.dbCommand.ExecuteScalar("SELECT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + intDiscussionID);
   string userMessage = (string)this.dbCommand.ExecuteScalar("SELECT Body FROM Syvivik_Discussions_Posts WHERE ID = " + intPostID);
   this.dbCommand.End();

   // discussions logo
   string strpicture = this.mlImageUrls.Miscellaneous.DiscussionsLogo;
   // A relative logo URL is made absolute by putting the scheme, host and port in front, since the
   // feed needs a full picture address.
   if (!strpicture.ToLower().StartsWith("http"))
   {
    string strLeftUrlPart = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
    strpicture = strLeftUrlPart + this.mlImageUrls.Miscellaneous.DiscussionsLogo;
   }

   // link URL
   string strLink = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.Url.AbsolutePath + "?ml-d-did=" + intDiscussionID + "&ml-d-mpids=" + intPostID;
   // The link is encoded because it carries its own query string inside the form body. The
   // message, name and caption fields are sent unencoded.
   strLink = HttpContext.Current.Server.UrlEncode(strLink);

        
   // memberName "me" with wall "feed" targets the token owner's own feed.
   strWall = "feed";
   string strPostContentRequest = "https://graph.facebook.com/" + memberName + "/" + strWall + "?access_token=" + access_token;
   string postcontent = "message=" + userMessage;
   postcontent = postcontent + "&picture=" + strpicture;
   postcontent = postcontent + "&link=" + strLink;
   postcontent = postcontent + "&name=" + this.mlForumName;
   postcontent = postcontent + "&caption=" + contentWallTitle;

   // StripTags runs over the whole assembled form body, so HTML in the post body is removed before
   // sending.
   this.HttpPost(strPostContentRequest, Syvivik.Discussions.Utils.StripTags(postcontent, new string[0]));

   // Dropping code keeps the used, single-use code out of the URL the browser returns to.
   QueryString qs = QueryString.FromCurrent();
   qs.Remove("code");
   // The URL is cut at its first '?' and rebuilt from the remaining parameters.
   string urlRedirect = HttpContext.Current.Request.Url.AbsoluteUri.Substring(0, HttpContext.Current.Request.Url.AbsoluteUri.IndexOf('?')) + qs.ToString();

   HttpContext.Current.Response.Redirect(urlRedirect, true);
   #endregion
  }

 }
}
