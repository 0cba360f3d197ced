/*
 * Holds the user record and helper classes for a forum web control. DUser reads one member from
 * the user table by ID and writes it back, inserting or updating. It also checks for nickname
 * clashes, logs a member in, and builds a member card as a WebForms Table with post counts and an
 * activity bar. Every database call here goes through the owning control's shared dbCommand, where
 * named parameters are added before the statement that uses them. Utils adds passphrase
 * encryption, machine-key protection, parent/child ordering of DataTables and tag stripping;
 * Folders resolves a storage folder, and PollQuestion holds a question with its answers.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;



//********************************************
// DISCUSSION FORUMS COMPONENT
//********************************************
namespace Syvivik
{
  #region Discussions implementation


  //********************************************
  /// <summary> Discussions </summary>
  //********************************************
  public partial class Discussions : WebControl
  {

    #region << public property helpers  >>

    /// <summary>
    /// Gives callers access to the owning control's rich text boxes, named by the form each one
    /// belongs to. Each getter reads the control's private field again on every access, so it
    /// returns whatever box that field holds at the moment of the call.
    /// </summary>
    public class RichTextBoxesClass
    {
      /// <summary>
      /// Set once by the constructor; every getter dereferences it, so the class must be built with
      /// a non-null control.
      /// </summary>
      private Discussions _discussionsRef;
      public RichTextBoxesClass(Discussions pDiscussions) { _discussionsRef = pDiscussions; }

      public RichTextBox AddReply { get { return _discussionsRef._tbAddNewReplyBody; } }
      public RichTextBox AddDiscussion { get { return _discussionsRef._tbAddNewDiscussionBody; } }
      public RichTextBox AddPoll { get { return _discussionsRef._tbAddNewPollBody; } }
      public RichTextBox EditReply { get { return _discussionsRef._tbEditPostBody; } }
      public RichTextBox ProfileSignature { get { return _discussionsRef._tbProfileSignature; } }
      public RichTextBox PersonalMessage { get { return _discussionsRef._tbPMBody; } }
      public RichTextBox EditSmartMenuHome { get { return _discussionsRef._tbAdminSmartMenuHomeBody; } }
    }
    #endregion public property helpers  >>




    #region nested classes
    //********************************************
    /// <summary> User class </summary>
    //********************************************
    public class DUser
    {
      /// <summary>
      /// Defaults for a user not yet loaded or saved. UserID -1 makes Save's existence check look
      /// for a row with ID -1. With no such row, Save inserts, and UsernameAlreadyExists then
      /// excludes only a row with ID -1. The notify and remember-username defaults of true match
      /// what GetUserByID uses when those columns are null.
      /// </summary>
      public DUser()
      {
        UserID = (-1);
        IsLoggedIn = false;
        IsAdmin = false;
        UserType = null;
        NotifyOnReplyToOwnPosts = true;
        NotifyOnReceivePersonalMessage = true;
        RememberUsername = true;
        RememberPassword = false;
        Signature = "";
        LastLogon = DateTime.MinValue;
        // Both helpers are created here so SetDiscussionsRef can pass the control reference on to
        // them; replacing either with null would make that call throw.
        ViewCount = new ViewCount();
        Updates = new Updates();
      }


      // nested class scope
      private Discussions _discussionsRef;

      /// <summary>
      /// Must run before UsernameAlreadyExists, Save or Login, because each of them dereferences
      /// _discussionsRef. GetUserByID builds a DUser without calling this, so a loaded user needs
      /// it set before those methods are used.
      /// </summary>
      internal void SetDiscussionsRef(Discussions pDiscussions)
      {
        _discussionsRef = pDiscussions;
        ViewCount.SetDiscussionsRef(pDiscussions);
        Updates.SetDiscussionsRef(pDiscussions);
      }




      // nested class scope properties
      public int UserID { get; set; }
      public bool IsAdmin { get; set; }
      public bool IsModerator { get; set; }
      public int UserTypeID { get; set; }
      public string UserType { get; set; }
      public string Nickname { get; set; }
      public string Nickpic { get; set; }
      public string Password { get; set; }
      public string Email { get; set; }
      public string Signature { get; set; }
      public bool IsLoggedIn { get; set; }
      public bool NotifyOnReplyToOwnPosts { get; set; }
      public bool NotifyOnReceivePersonalMessage { get; set; }
      public bool RememberUsername { get; set; }
      public bool RememberPassword { get; set; }
      public DateTime RegisterTime { get; set; }
      public DateTime LastLogon { get; set; }
      public bool IsApproved { get; set; }
      public ViewCount ViewCount { get; set; }
      public Updates Updates { get; set; }

      //nested class public methods
      public bool UsernameAlreadyExists(string pUsername)
      {
        // The nickname goes in as a parameter, with null sent as an empty string. The user's own
        // ID is excluded, so keeping one's current nickname is not a clash. Any returned ID means
        // another row already has the name.
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Nickname", pUsername ?? ""));
        object columnValue = _discussionsRef.dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = @Nickname AND ID != " + this.UserID);
        _discussionsRef.dbCommand.End();
        return (columnValue != null);
      }


      /// <summary>
      /// Returns null when no row has the ID. Otherwise it maps each nullable column to a default:
      /// empty strings for text, DateTime.MinValue for times, and 0 for the type ID.
      /// </summary>
      public static DUser GetUserByID(Discussions pDiscussions, int pUserID)
      {
        string sql = "SELECT * FROM Syvivik_Discussions_DUser WHERE ID = " + pUserID;
        DataTable dtblResults = pDiscussions.dbCommand.FillDataTable(sql);
        // The rows are already copied into the DataTable, so the command can be ended before the
        // mapping below.
        pDiscussions.dbCommand.End();
        if (dtblResults.Rows.Count == 0) return null;
        else
        {
          DUser DUser = new DUser();
          DataRow dr = dtblResults.Rows[0];
          DUser.UserID = (int)dr["ID"];
          // The type ID decides the flags: 1 sets IsAdmin, 2 sets IsModerator, and null or any
          // other value leaves both false.
          DUser.IsAdmin= (!dr.IsNull("UserTypeID") && ((int)dr["UserTypeID"] == 1));
          DUser.IsModerator = (!dr.IsNull("UserTypeID") && ((int)dr["UserTypeID"] == 2));
          DUser.UserTypeID = (dr.IsNull("UserTypeID") ? 0 : (int)dr["UserTypeID"]);
          DUser.Nickname = (dr.IsNull("Nickname") ? "" : (string)dr["Nickname"]);
          DUser.Nickpic = (dr.IsNull("Nickpic") ? "" : (string)dr["Nickpic"]);
          DUser.Signature = (dr.IsNull("Signature") ? "" : (string)dr["Signature"]);
          DUser.RegisterTime = (dr.IsNull("RegisterTime") ? DateTime.MinValue : (DateTime)dr["RegisterTime"]);
          DUser.LastLogon = (dr.IsNull("LastLogon") ? DateTime.MinValue : (DateTime)dr["LastLogon"]);
          // Logged-in status is derived, not stored: true only when the last logon is less than 20
          // minutes old. A logon 15 minutes ago gives true, 21 minutes ago gives false, and a null
          // LastLogon (MinValue) always gives false.
          DUser.IsLoggedIn = (DUser.LastLogon.AddMinutes(20) > DateTime.Now);
          DUser.Email = (dr.IsNull("Email") ? "" : (string)dr["Email"]);
          DUser.Password = (dr.IsNull("Password") ? "" : (string)dr["Password"]);
          // A null column counts as true for both notify flags and for RememberUsername. A null
          // counts as false for RememberPassword and IsApproved, matching the constructor's
          // choices.
          DUser.NotifyOnReplyToOwnPosts = (dr.IsNull("NotifyOnReplyToOwnPosts") || ((bool)dr["NotifyOnReplyToOwnPosts"]==true));
          DUser.NotifyOnReceivePersonalMessage = (dr.IsNull("NotifyOnReceivePersonalMessage") || ((bool)dr["NotifyOnReceivePersonalMessage"] == true));
          DUser.RememberUsername = (dr.IsNull("RememberUsername") || ((bool)dr["RememberUsername"]==true));
          DUser.RememberPassword = (!dr.IsNull("RememberPassword") && ((bool)dr["RememberPassword"] == true));
          DUser.IsApproved = (!dr.IsNull("IsApproved") && ((bool)dr["IsApproved"] == true));

          return DUser;
        }
      }


      /// <summary>
      /// Passes an empty nickname, so a user ID with no matching row is shown as "Anonymous".
      /// </summary>
      public static Table GetUserInfoAsHtml(Discussions pDiscussions, int pUserID, bool pIncludePmTo)
      {
        return DUser.GetUserInfoAsHtml(pDiscussions, pUserID, pIncludePmTo, "");
      }

      /// <summary>
      /// Builds a ten-row, one-column card. All rows and controls are created first, then filled or
      /// hidden depending on whether the user query returns a row. pNickname is used only for that
      /// missing-row case.
      /// </summary>
      public static Table GetUserInfoAsHtml(Discussions pDiscussions, int pUserID, bool pIncludePmTo, string pNickname)
      {
        // When smart bookmarks are on, the PM link gets a fragment made of the control's client
        // base ID followed by "top". Otherwise it gets nothing.
        string strSmartBookmark = pDiscussions.mlEnableSmartBookmarks.Value ? "#" + pDiscussions.ClientBaseID + "top" : "";

        // table  :   rows 10
        Table tUserInfo = new Table();
        tUserInfo.CellPadding = 0;
        tUserInfo.CellSpacing = 0;

        // row 1 : nickpic
        TableRow trNickpic = new TableRow();
        // Rows are added in display order up front; the branches below only fill them or set
        // Visible, so their order never changes.
        tUserInfo.Rows.Add(trNickpic);

        // row 2 : Nickname
        TableRow trNickname = new TableRow();
        tUserInfo.Rows.Add(trNickname);

        // row 3 : UserType
        TableRow trUserType = new TableRow();
        tUserInfo.Rows.Add(trUserType);

        // row 4 : RegisterTime
        TableRow trRegisterTime = new TableRow();
        tUserInfo.Rows.Add(trRegisterTime);

        // row 5 : PostsOnTopic
        TableRow trPostsOnTopic = new TableRow();
        tUserInfo.Rows.Add(trPostsOnTopic);

        // row 6 : PostsOnReply
        TableRow trPostsOnReply = new TableRow();
        tUserInfo.Rows.Add(trPostsOnReply);

        // row 7 : ActivityMeter
        TableRow trActivityMeter = new TableRow();
        tUserInfo.Rows.Add(trActivityMeter);

        // row 8 : --------------
        TableRow trDashes = new TableRow();
        tUserInfo.Rows.Add(trDashes);

        // row 9 : PM
        TableRow trPM = new TableRow();
        tUserInfo.Rows.Add(trPM);

        // row 10 : some space near the bottom
        TableRow trSpaceAtTheBottom = new TableRow();
        tUserInfo.Rows.Add(trSpaceAtTheBottom);


        // cell : nickpic
        TableCell tcNickpic = new TableCell();
        trNickpic.Cells.Add(tcNickpic);
        tcNickpic.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcNickname = new TableCell();
        trNickname.Cells.Add(tcNickname);
        tcNickname.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcUserType = new TableCell();
        trUserType.Cells.Add(tcUserType);
        tcUserType.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcRegisterTime = new TableCell();
        trRegisterTime.Cells.Add(tcRegisterTime);
        tcRegisterTime.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcPostsOnTopic = new TableCell();
        trPostsOnTopic.Cells.Add(tcPostsOnTopic);
        tcPostsOnTopic.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcPostsOnReply = new TableCell();
        trPostsOnReply.Cells.Add(tcPostsOnReply);
        tcPostsOnReply.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcActivityMeter = new TableCell();
        trActivityMeter.Cells.Add(tcActivityMeter);
        tcActivityMeter.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcDashes = new TableCell();
        trDashes.Cells.Add(tcDashes);

        // cell
        TableCell tcPM = new TableCell();
        trPM.Cells.Add(tcPM);
        tcPM.HorizontalAlign = HorizontalAlign.Left;

        // cell
        TableCell tcSpaceAtTheBottom = new TableCell();
        trSpaceAtTheBottom.Cells.Add(tcSpaceAtTheBottom);



        // picture : Nickpic
        Image picNickpic = new Image();
        tcNickpic.Controls.Add(picNickpic);
        picNickpic.CssClass = pDiscussions.mlCssClasses.User.Nickpic;


        // label : Nickname
        Label lbNickname = new Label();
        tcNickname.Controls.Add(lbNickname);
        lbNickname.CssClass = pDiscussions.mlCssClasses.User.Nickname;

        // label : UserType label
        Label lbUserTypeLabel = new Label();
        tcUserType.Controls.Add(lbUserTypeLabel);
        lbUserTypeLabel.CssClass = pDiscussions.mlCssClasses.User.PropertyLabel;

        // label : UserType value
        Label lbUserTypeValue = new Label();
        tcUserType.Controls.Add(lbUserTypeValue);
        lbUserTypeValue.CssClass = pDiscussions.mlCssClasses.User.PropertyValue;

        // label : RegisterTime label
        Label lbRegisterTimeLabel = new Label();
        tcRegisterTime.Controls.Add(lbRegisterTimeLabel);
        lbRegisterTimeLabel.CssClass = pDiscussions.mlCssClasses.User.PropertyLabel;

        // label : RegisterTime value
        Label lbRegisterTimeValue = new Label();
        tcRegisterTime.Controls.Add(lbRegisterTimeValue);
        lbRegisterTimeValue.CssClass = pDiscussions.mlCssClasses.User.PropertyValue;

        // label : PostsOnTopic label
        Label lbPostsOnTopicLabel = new Label();
        tcPostsOnTopic.Controls.Add(lbPostsOnTopicLabel);
        lbPostsOnTopicLabel.CssClass = pDiscussions.mlCssClasses.User.PropertyLabel;

        // label : PostsOnTopic value
        Label lbPostsOnTopicValue = new Label();
        tcPostsOnTopic.Controls.Add(lbPostsOnTopicValue);
        lbPostsOnTopicValue.CssClass = pDiscussions.mlCssClasses.User.PropertyValue;

        // label : PostsOnReply label
        Label lbPostsOnReplyLabel = new Label();
        tcPostsOnReply.Controls.Add(lbPostsOnReplyLabel);
        lbPostsOnReplyLabel.CssClass = pDiscussions.mlCssClasses.User.PropertyLabel;

        // label : PostsOnReply value
        Label lbPostsOnReplyValue = new Label();
        tcPostsOnReply.Controls.Add(lbPostsOnReplyValue);
        lbPostsOnReplyValue.CssClass = pDiscussions.mlCssClasses.User.PropertyValue;

        // label : PM label
        Label lbPMLabel = new Label();
        tcPM.Controls.Add(lbPMLabel);
        lbPMLabel.CssClass = pDiscussions.mlCssClasses.User.PropertyLabel;


        // label at the end : -------
        Label lbDashes = new Label();
        tcDashes.Controls.Add(lbDashes);


        HyperLink sendPersonalMessageLink = new HyperLink();
        tcPM.Controls.Add(sendPersonalMessageLink);




        // The inner join with the type table also yields no row when a user's UserTypeID has no
        // match there. Such a user gets the anonymous card even though the user row exists.
        string sql =
        "SELECT u.*, ut.Title AS UserType" + " " +
        "FROM Syvivik_Discussions_DUser AS u INNER JOIN" + " " +
        "Syvivik_Discussions_DUser_Type AS ut ON u.UserTypeID = ut.ID" + " " +
        "WHERE u.ID = " + pUserID;
        DataTable dtblResults = pDiscussions.dbCommand.FillDataTable(sql);
        // A null row selects the anonymous branch below.
        DataRow dr = (dtblResults.Rows.Count > 0 ? dtblResults.Rows[0] : null);


        // when the user is not registered, create a phony register with the minimum information ie : Anonymous.
        // This situation happens when $user is not yet logged in and loads the home page.
        if (dr == null)
        {
          // The anonymous card shows only the default picture, the nickname (or "Anonymous") and
          // the dashes. The stats, register time, type, meter and PM rows are hidden.
          picNickpic.ImageUrl = pDiscussions.mlImageUrls.Miscellaneous.DefaultUser;
          lbNickname.Text = (pNickname == "" ? "Anonymous" : System.Web.HttpUtility.HtmlEncode(pNickname));
          lbDashes.Text = "--------------";
          trPostsOnTopic.Visible = false;
          trPostsOnReply.Visible = false;
          trRegisterTime.Visible = false;
          trUserType.Visible = false;
          trActivityMeter.Visible = false;
          trPM.Visible = false;
        }
        // when the user is known, create a complete register for the user
        else
        {
          // isAdmin is used only to choose the logo as the fallback picture; moderators and other
          // types fall back to the default user image.
          int userTypeId = (dr.IsNull("UserTypeID") ? 0 : (int)dr["UserTypeID"]);
          bool isAdmin = (userTypeId == 1);
          string nickpicFilename = (dr.IsNull("Nickpic") ? "" : (string)dr["Nickpic"]);
          string userNickname = (dr.IsNull("Nickname") ? "No Name" : (string)dr["Nickname"]);
          string userType = (dr.IsNull("UserType") ? "unknown" : (string)dr["UserType"]);
          DateTime registerTime = (dr.IsNull("RegisterTime") ? DateTime.MinValue : (DateTime)dr["RegisterTime"]);


          // get stats on number of posts on this forum
          string queryForNewTopicPosts = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts" + " " +
          "WHERE UserID = " + pUserID + " AND IsDiscussionStart = 1";
          string queryForRepliesToTopicPosts = "SELECT COUNT(ID) FROM Syvivik_Discussions_Posts" + " " +
          "WHERE UserID = " + pUserID + " AND " + "NOT IsDiscussionStart = 1";
          // Topics are posts with IsDiscussionStart = 1, and replies are all other posts of the
          // user. COUNT always returns a number, so Convert.ToInt32 gets a value even when the
          // user has no posts.
          int totalNewTopicPosts = Convert.ToInt32(pDiscussions.dbCommand.ExecuteScalar(queryForNewTopicPosts));
          int totalRepliesToTopicPosts = Convert.ToInt32(pDiscussions.dbCommand.ExecuteScalar(queryForRepliesToTopicPosts));
          pDiscussions.dbCommand.End();
          // The meter uses the sum of both counts. For example, 12 topics and 30 replies give 42,
          // which CreateActivityMeter shows as "beginner" at 30px.
          System.Web.UI.HtmlControls.HtmlGenericControl gcActivityMeter = CreateActivityMeter(pDiscussions, (totalRepliesToTopicPosts + totalNewTopicPosts));

          tcActivityMeter.Controls.Add(gcActivityMeter);
          picNickpic.CssClass = pDiscussions.mlCssClasses.User.Nickpic;
          // An empty nickpic filename falls back to the logo for admins and to the default image
          // for others. A set filename is appended with "/" to the nickpic folder URL.
          picNickpic.ImageUrl = (String.IsNullOrEmpty(nickpicFilename) ? (isAdmin ? pDiscussions.mlImageUrls.Miscellaneous.DiscussionsLogo : pDiscussions.mlImageUrls.Miscellaneous.DefaultUser) : Syvivik.Discussions.Folders.GetNickpicFolderUrl(pDiscussions.mlNickpicFolderUrl) + "/" + nickpicFilename);
          lbNickname.Text = System.Web.HttpUtility.HtmlEncode(userNickname);
          lbUserTypeLabel.Text = "User type : ";
          lbUserTypeValue.Text = userType;
          lbRegisterTimeLabel.Text = "Register : ";
          // A missing register time shows "unknown"; otherwise the date is written as year,
          // abbreviated month name and day.
          lbRegisterTimeValue.Text = (registerTime == DateTime.MinValue ? "unknown" : registerTime.ToString("yyyy-MMM-dd"));
          lbPostsOnTopicLabel.Text = "Topics : ";
          lbPostsOnTopicValue.Text = totalNewTopicPosts.ToString();
          lbPostsOnReplyLabel.Text = "Replies : ";
          lbPostsOnReplyValue.Text = totalRepliesToTopicPosts.ToString();
          lbDashes.Text = "--------------";

          // The link keeps the current query string and adds the prefixed "pmw" key set to the
          // shown user's ID. It is then joined to the current path and the optional bookmark. The
          // cast assumes the current handler is a Page.
          QueryString qsPMWriteForm = Syvivik.Discussions.QueryString.FromCurrent();
          qsPMWriteForm.Add(pDiscussions.mlQueryStringPrefix + "pmw", pUserID.ToString());
          sendPersonalMessageLink.NavigateUrl = ((System.Web.UI.Page)System.Web.HttpContext.Current.Handler).Request.Url.AbsolutePath + qsPMWriteForm.ToString() + strSmartBookmark;
          sendPersonalMessageLink.Text = "PM " + System.Web.HttpUtility.HtmlEncode(userNickname);
          sendPersonalMessageLink.CssClass = pDiscussions.mlCssClasses.User.SendPersonalMessageLink;

          // The PM row appears only when the caller asks for it and the viewing user
          // (pDiscussions.dUser, not the shown user) may write personal messages under the current
          // config.
          trPM.Visible = (pIncludePmTo && Discussions.Access.PMCanWrite(pDiscussions.dUser, pDiscussions.mlConfig));
        }

        // Gives the last row a fixed 10px height as space under the card.
        tcSpaceAtTheBottom.Style.Add("height", "10px;");

        return tUserInfo;
      }

      /// <summary>
      /// Chooses UPDATE or INSERT by whether a row with this UserID exists. The existence query
      /// runs before any parameters are added, so it does not pick up the ones that follow.
      /// </summary>
      public void Save()
      {
        bool userAlreadyExists = (null != _discussionsRef.dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_DUser WHERE ID = " + this.UserID));

        // These parameters are used by both statements. Nickpic is added only in the update
        // branch, and the insert does not list that column.
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Nickname", this.Nickname));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Email", this.Email ?? ""));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Password", this.Password));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Signature", this.Signature ?? ""));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@NotifyOnReplyToOwnPosts", this.NotifyOnReplyToOwnPosts));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@NotifyOnReceivePersonalMessage", this.NotifyOnReceivePersonalMessage));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@RememberUsername", this.RememberUsername));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@RememberPassword", this.RememberPassword));



        // UPDATING USER
        if (userAlreadyExists)
        {
          // Null nickpic is stored as an empty string, which GetUserInfoAsHtml treats as "use the
          // fallback picture".
          _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Nickpic", this.Nickpic ?? ""));

          string sql =
          "UPDATE Syvivik_Discussions_DUser SET Nickname = @Nickname, Email = @Email, Password = @Password, Nickpic = @Nickpic, Signature = @Signature, NotifyOnReplyToOwnPosts = @NotifyOnReplyToOwnPosts, NotifyOnReceivePersonalMessage = @NotifyOnReceivePersonalMessage, RememberUsername = @RememberUsername, RememberPassword = @RememberPassword";

          // create RegisterTime, but only for admin users : then update will also be able to update older records, not only insert new
          if (this.IsAdmin)
          {
            // The register time is filled in only when the stored value is DBNull, so an existing
            // time is never overwritten.
            Object columnValue = _discussionsRef.dbCommand.ExecuteScalar("SELECT RegisterTime FROM Syvivik_Discussions_DUser WHERE ID = " + this.UserID);
            if (columnValue == System.DBNull.Value)
            {
              // The current time is taken on the database side: NOW() for MySQL, GETDATE()
              // otherwise.
              string dateNow = (_discussionsRef.mlDatabaseEnum == DatabaseEnum.MySQL ? "NOW()" : "GETDATE()");
              sql += ", RegisterTime = " + dateNow;
            }
          }

          // The WHERE clause is appended last because the optional RegisterTime assignment above
          // must stay inside the SET list.
          sql += " WHERE ID = " + this.UserID;

          _discussionsRef.dbCommand.ExecuteNonQuery(sql);
          _discussionsRef.dbCommand.End();
        }
        // ADDING NEW USER
        else
        {
          // Every new row gets UserTypeID 3, which GetUserByID maps to neither admin nor
          // moderator, and is stored as approved.
          _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@UserTypeID", 3));
          _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@IsApproved", true));

          string dateNow = (_discussionsRef.mlDatabaseEnum == DatabaseEnum.MySQL ? "NOW()" : "GETDATE()");

          string sql =
          "INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Email, Password, RegisterTime, Signature, LastLogon, NotifyOnReplyToOwnPosts, NotifyOnReceivePersonalMessage, RememberUsername, RememberPassword, IsApproved)";
          // RegisterTime and LastLogon both get the database's current time, so a new user counts
          // as logged in under GetUserByID's 20-minute rule right after saving.
          sql += " VALUES(@UserTypeID, @Nickname, @Email, @Password, " + dateNow + ", @Signature, " + dateNow + ", @NotifyOnReplyToOwnPosts, @NotifyOnReceivePersonalMessage, @RememberUsername, @RememberPassword, @IsApproved)";

          _discussionsRef.dbCommand.ExecuteNonQuery(sql);
          _discussionsRef.dbCommand.End();
        }
      }



      /// <summary>
      /// Returns an empty string on success and a message on failure, so callers check for "". On
      /// success it replaces the control's dUser rather than updating the instance this was called
      /// on.
      /// </summary>
      public string Login(string pNickname, string pPassword)
      {
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Nickname", pNickname ?? ""));
        _discussionsRef.dbCommand.Parameters.Add(new DBCommand.Parameter("@Password", pPassword ?? ""));
        // Nickname and password must both equal the stored values; null inputs are sent as empty
        // strings.
        object columnValue = _discussionsRef.dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_DUser WHERE Nickname = @Nickname AND Password = @Password");
        _discussionsRef.dbCommand.End();
        if (columnValue == null) return "Nickname or Password not correct";

        // set $user in a normal way
        _discussionsRef.dUser = Syvivik.Discussions.DUser.GetUserByID(_discussionsRef, (int)columnValue);

        // update LastLogon to now
        string dateNow = (_discussionsRef.mlDatabaseEnum == DatabaseEnum.MySQL ? "NOW()" : "GETDATE()");
        // LastLogon is written after the user was loaded, so the loaded object still holds the
        // previous time. That is why IsLoggedIn is then set to true directly instead of being
        // recomputed.
        _discussionsRef.dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_DUser SET LastLogon = " + dateNow + " WHERE ID = " + (int)columnValue);

        // update $user property
        _discussionsRef.dUser.IsLoggedIn = true;

        // return success
        return "";
      }



      //nested class private methods
      private static System.Web.UI.HtmlControls.HtmlGenericControl CreateActivityMeter(Discussions pDiscussions, int pTotalPostsByUser)
      {
        // Maps a post count to a tooltip level and a width that grows by 10px per band, from 10px
        // to 100px. For example, 9 posts give "starter" at 10px, 400 give "high poster" at 70px,
        // and 950 or more give "super poster" at 100px. Negative counts fall into the first band.
        string toolTipText = "starter";
        int width = 10;

        if (pTotalPostsByUser < 10) {  toolTipText = "starter"; width = 10; }
        else if (pTotalPostsByUser < 40) { toolTipText = "beginner"; width = 20; }
        else if (pTotalPostsByUser < 80) { toolTipText = "beginner"; width = 30; }
        else if (pTotalPostsByUser < 150) { toolTipText = "medium poster"; width = 40; }
        else if (pTotalPostsByUser < 250) { toolTipText = "medium poster"; width = 50; }
        else if (pTotalPostsByUser < 400) { toolTipText = "medium poster"; width = 60; }
        else if (pTotalPostsByUser < 550) { toolTipText = "high poster"; width = 70; }
        else if (pTotalPostsByUser < 750) { toolTipText = "high poster"; width = 80; }
        else if (pTotalPostsByUser < 950) { toolTipText = "super poster"; width = 90; }
        else { toolTipText = "super poster"; width = 100; }

        // The width goes into an inline style and the level into the title attribute, so the CSS
        // class sets the look while the bar length comes from the count.
        System.Web.UI.HtmlControls.HtmlGenericControl divBox = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
        divBox.Attributes.Add("class", pDiscussions.mlCssClasses.User.ActivityMeter);
        divBox.Style.Add("width", width.ToString() + "px");
        divBox.Attributes.Add("title", toolTipText);

        return divBox;
      }
    }

    #endregion nested classed


    #region gui helper classes
    internal class Utils
    {
      /// <summary>
      /// Returns Base64 text that DecryptString turns back into the message only with the same
      /// passphrase, mode and padding.
      /// </summary>
      internal static string EncryptString(string Message, string Passphrase)
      {
        byte[] Results;
        UTF8Encoding UTF8 = new UTF8Encoding();

        // Step 1. We hash the passphrase using MD5
        // We use the MD5 hash generator as the result is a 128 bit byte array
        // which is a valid length for the TripleDES encoder we use below
        System.Security.Cryptography.MD5CryptoServiceProvider HashProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
        // The same passphrase always yields the same 16-byte key, so equal messages under one
        // passphrase encrypt to equal output.
        byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

        // Step 2. Create a new TripleDESCryptoServiceProvider object
        System.Security.Cryptography.TripleDESCryptoServiceProvider TDESAlgorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider();

        // Step 3. Setup the encoder
        TDESAlgorithm.Key = TDESKey;
        // Mode and padding must match those in DecryptString, or decryption fails.
        TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
        TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        // Step 4. Convert the input string to a byte[]
        byte[] DataToEncrypt = UTF8.GetBytes(Message);

        // Step 5. Attempt to encrypt the string
        try
        {
          System.Security.Cryptography.ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
          // The whole message goes through in one final block. PKCS7 always adds padding, so even
          // an empty message gives one 8-byte block, which is 12 Base64 characters.
          Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
        }
        finally
        {
          // Clear the TripleDes and Hashprovider services of any sensitive information
          TDESAlgorithm.Clear();
          // The clearing runs even when the transform throws, but the exception still reaches the
          // caller.
          HashProvider.Clear();
        }

        // Step 6. Return the encrypted string as a base64 encoded string
        return Convert.ToBase64String(Results);
      }


      internal static string DecryptString(string Message, string Passphrase)
      {
        byte[] Results;
        UTF8Encoding UTF8 = new UTF8Encoding();

        // Step 1. We hash the passphrase using MD5
        // We use the MD5 hash generator as the result is a 128 bit byte array
        // which is a valid length for the TripleDES encoder we use below
        System.Security.Cryptography.MD5CryptoServiceProvider HashProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

        // Step 2. Create a new TripleDESCryptoServiceProvider object
        System.Security.Cryptography.TripleDESCryptoServiceProvider TDESAlgorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider();

        // Step 3. Setup the decoder
        TDESAlgorithm.Key = TDESKey;
        TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
        TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        // Step 4. Convert the input string to a byte[]
        byte[] DataToDecrypt;
        // Text that is not valid Base64 returns the literal string "ERROR" instead of throwing.
        try
        {
          DataToDecrypt = Convert.FromBase64String(Message);
        }
        catch { return "ERROR"; }

        // Step 5. Attempt to decrypt the string
        try
        {
          System.Security.Cryptography.ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
          // Data made with another passphrase usually fails the padding check. That exception is
          // not caught here, so it reaches the caller after the finally block runs.
          Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
        }
        finally
        {
          // Clear the TripleDes and Hashprovider services of any sensitive information
          TDESAlgorithm.Clear();
          HashProvider.Clear();
        }

        // Step 6. Return the decrypted string in UTF8 format
        return UTF8.GetString(Results);
      }


      // A secret that goes to the browser (the remembered password's cookie, the view state): encrypted and signed
      // with the machine key, so the client cannot read it
      internal static string Protect(string pValue)
      {
        // Null passes through as null, so an unset value stays unset.
        if (pValue == null) return null;
        // The purpose string must match the one in Unprotect; data protected with a different
        // purpose does not unprotect.
        return Convert.ToBase64String(System.Web.Security.MachineKey.Protect(Encoding.UTF8.GetBytes(pValue), "Syvivik.Discussions"));
      }


      // null when the value was not made by Protect (or was made with another machine key)
      internal static string Unprotect(string pValue)
      {
        // A null input also ends up here: FromBase64String throws, and the catch returns null.
        try
        {
          return Encoding.UTF8.GetString(System.Web.Security.MachineKey.Unprotect(Convert.FromBase64String(pValue), "Syvivik.Discussions"));
        }
        catch { return null; }
      }


      /// <summary>
      /// Reorders a parent/child table depth-first and adds an Int32 "Level" column holding each
      /// row's depth. The table must not already have a "Level" column. Rows whose parent ID is
      /// null or 0 are roots, and siblings follow pSortColumn. For example, rows 1 (root), 2
      /// (parent 1), 3 (parent 2) and 4 (root) come out as 1/L0, 2/L1, 3/L2, 4/L0. Rows whose
      /// parent is neither 0, null nor present are left out.
      /// </summary>
      public static void OrderDataTableRecursive(ref DataTable pdtSource, string pIDColumn, string pPIDColumn, string pSortColumn)
      {
        pdtSource.Columns.Add(new DataColumn("Level", System.Type.GetType("System.Int32")));
        DataTable dtResult = pdtSource.Clone();

        DataView dvParents = new DataView(pdtSource);
        // The filter text is built from the column name, so the name must be valid in DataView
        // filter syntax.
        dvParents.RowFilter = pPIDColumn + " IS NULL OR " + pPIDColumn + " = 0";
        dvParents.Sort = pSortColumn;

        foreach (DataRowView drvParentRow in dvParents)
        {
          DataRow drNewRow = dtResult.NewRow();
          drNewRow.ItemArray = drvParentRow.Row.ItemArray;
          drNewRow["Level"] = 0;
          dtResult.Rows.Add(drNewRow);
          OrderDataTableRecursiveHelper(ref pdtSource, ref dtResult, drvParentRow.Row, 1, pIDColumn, pPIDColumn, pSortColumn);
        }

        // The original table object is emptied and refilled in the new order, so other references
        // to it also see the ordered rows. The ref argument is then switched to the result table.
        pdtSource.Clear();
        foreach (DataRow row in dtResult.Rows)
        {
          pdtSource.Rows.Add(row.ItemArray);
        }
        pdtSource = dtResult;
      }

      /// <summary>
      /// Adds the children of one row right after it, then recurses into each child before moving
      /// to the next sibling. The data must not contain a parent cycle, or the recursion never
      /// ends.
      /// </summary>
      private static void OrderDataTableRecursiveHelper(ref DataTable pdtSource, ref DataTable pdtResult, DataRow pdrCurrent, int pRecursiveLevel, string pIDColumn, string pPIDColumn, string pSortColumn)
      {
        // The ID column must hold Int32 values, or this cast throws.
        Int32 ID = (Int32)pdrCurrent[pIDColumn];
        DataView dvChildren = new DataView(pdtSource);
        dvChildren.RowFilter = pPIDColumn + " = " + ID;
        dvChildren.Sort = pSortColumn;

        foreach (DataRowView drvChildRow in dvChildren)
        {
          DataRow drNewRow = pdtResult.NewRow();
          drNewRow.ItemArray = drvChildRow.Row.ItemArray;
          drNewRow["Level"] = pRecursiveLevel;
          pdtResult.Rows.Add(drNewRow);
          OrderDataTableRecursiveHelper(ref pdtSource, ref pdtResult, drvChildRow.Row, pRecursiveLevel + 1, pIDColumn, pPIDColumn, pSortColumn);
        }
      }

      /// <summary>
      /// Returns the row with pIDValue followed by all its descendants, depth-first with siblings
      /// sorted. An unknown ID gives an empty table with the source's columns. Setting the primary
      /// key changes the source table and requires unique IDs.
      /// </summary>
      public static DataTable GetSubHierarchy(DataTable pdtSource, Int32 pIDValue, string pIDColumn, string pPIDColumn, string pSortColumn)
      {
        DataTable dtResult = pdtSource.Clone();

        pdtSource.PrimaryKey = new DataColumn[] { pdtSource.Columns[pIDColumn] };
        DataRow dr = pdtSource.Rows.Find(pIDValue);
        if (dr != null)
        {
          dtResult.Rows.Add(dr.ItemArray);
          DataView dvChildren = new DataView(pdtSource);
          dvChildren.RowFilter = pPIDColumn + " = " + pIDValue;
          dvChildren.Sort = pSortColumn;

          // The first level of children is handled here; deeper levels go through
          // GetHierarchyHelper, which repeats the same filter-sort-recurse step.
          foreach (DataRowView drvChildrenRows in dvChildren)
          {
            dtResult.Rows.Add(drvChildrenRows.Row.ItemArray);
            Int32 tmpID = (Int32)drvChildrenRows[pIDColumn];
            GetHierarchyHelper(pdtSource, ref dtResult, tmpID, pIDColumn, pPIDColumn, pSortColumn);
          }
        }
        return dtResult;
      }

      /// <summary>
      /// Appends each child followed by its whole subtree, so the result stays in depth-first
      /// order.
      /// </summary>
      private static void GetHierarchyHelper(DataTable pdtSource, ref DataTable pdtResult, Int32 pIDValue, string pIDColumn, string pPIDColumn, string pSortColumn)
      {
        DataView dvChildren = new DataView(pdtSource);
        dvChildren.RowFilter = pPIDColumn + " = " + pIDValue;
        dvChildren.Sort = pSortColumn;

        foreach (DataRowView drChildren in dvChildren)
        {
          pdtResult.Rows.Add(drChildren.Row.ItemArray);
          Int32 tmpID = (Int32)drChildren[pIDColumn];
          GetHierarchyHelper(pdtSource, ref pdtResult, tmpID, pIDColumn, pPIDColumn, pSortColumn);
        }
      }

      /// <summary>
      /// Walks up the parent links from pIDValue until the parent ID is null or not positive, then
      /// reverses the order. For example, row 5 with parent 3, whose parent is root 1, gives 1, 3,
      /// 5. Like GetSubHierarchy, it sets the source's primary key.
      /// </summary>
      public static DataTable GetParentPath(DataTable pdtSource, Int32 pIDValue, string pIDColumn, string pPIDColumn)
      {
        DataTable dtResult = pdtSource.Clone();

        pdtSource.PrimaryKey = new DataColumn[] { pdtSource.Columns[pIDColumn] };
        DataRow dr1 = pdtSource.Rows.Find(pIDValue);
        dtResult.ImportRow(dr1);

        Int32 PID = (dr1.IsNull(pPIDColumn) ? 0 : (Int32)dr1[pPIDColumn]);
        // A parent ID of 0 or below ends the walk, matching the root rule used by
        // OrderDataTableRecursive.
        while (PID > 0)
        {
          DataRow dr2 = pdtSource.Rows.Find(PID);
          dtResult.ImportRow(dr2);
          PID = (dr2.IsNull(pPIDColumn) ? 0 : (Int32)dr2[pPIDColumn]);
        }

        DataTable dtResult2 = dtResult.Clone();
        // Copies the rows in reverse so the root comes first and pIDValue last.
        for (Int32 i = dtResult.Rows.Count - 1; i >= 0; i--)
          dtResult2.ImportRow(dtResult.Rows[i]);

        return dtResult2;
      }

      /// <summary>
      /// With an empty tag list, every "&lt;...&gt;" run is removed, so "&lt;b&gt;Hi&lt;/b&gt;"
      /// becomes "Hi".
      /// </summary>
      public static string StripTags(string pTaggedText, string[] pTagsToStrip)
      {
        string result = "";

        if (pTagsToStrip.Length == 0)
        {
          System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("<[^>]+>");
          result = regex.Replace(pTaggedText, "");
        }

        return result;
      }
    }

    internal partial class Folders
    {
      /// <summary>
      /// Creates the folder, including missing parent folders, only when it does not exist yet.
      /// </summary>
      public static void EnsureFolderPath(string pPhysicalFolderPath)
      {
        if (!System.IO.Directory.Exists(pPhysicalFolderPath))
          System.IO.Directory.CreateDirectory(pPhysicalFolderPath);
      }

      /// <summary>
      /// Derives the application folder from the assembly's CodeBase directory and ensures an
      /// "_syvivik\Discussions" folder beneath it. For example, "file:\C:\site\bin" becomes
      /// "C:\site\bin", then "C:\site", then "C:\site\_syvivik\Discussions".
      /// </summary>
      public static string GetDiscussionsFolderPath()
      {
        string dllPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
        string binPath = dllPath.Replace(@"file:\", "");
        // Dropping the last four characters assumes the assembly folder is a four-character
        // segment such as "\bin"; a shorter path makes Substring throw.
        string appPath = binPath.Substring(0, binPath.Length - 4);
        string syvivikPath = appPath + @"\_syvivik";
        string discussionsPath = syvivikPath + @"\Discussions";

        EnsureFolderPath(discussionsPath);

        return discussionsPath;
      }
    }

    /// <summary>
    /// Holds one poll question with its answers in the order they were added; IDs are kept as
    /// strings.
    /// </summary>
    private class PollQuestion
    {
      public string questionID;
      public string questionText;
      /// <summary>
      /// The list holds Answer objects, so readers must cast each item.
      /// </summary>
      public System.Collections.ArrayList answers = new System.Collections.ArrayList();

      public PollQuestion(string pQuestionID, string pQuestionText)
      {
        questionID = pQuestionID;
        questionText = pQuestionText;
      }

      public void AddAnswer(string pAnswerID, string pAnswerText)
      {
        answers.Add(new Answer(pAnswerID, pAnswerText));
      }

      public class Answer
      {
        public string answerID;
        public string answerText;
        /// <summary>
        /// isChosen is not set by the constructor, so a new answer starts as false.
        /// </summary>
        public bool isChosen;

        public Answer(string pAnswerID, string pAnswerText)
        {
          answerID = pAnswerID;
          answerText = pAnswerText;
        }
      }
    }
    #endregion gui helpers
  }

  #endregion Discussions implementation


}
