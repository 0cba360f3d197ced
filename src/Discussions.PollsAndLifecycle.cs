/*
 * Builds the poll voting and poll result markup for a post, decides whether the current user or
 * guest session has already voted, merges host-supplied user data into the stored discussion user,
 * and drives the control's page lifecycle. Poll methods read three tables keyed by post ID through
 * the shared dbCommand and call End after querying. The lifecycle overrides run in page order:
 * OnInit and LoadViewState create child controls before state is restored, SaveViewState writes
 * the settings that LoadViewState reads back under the same keys, and OnLoad first lets
 * query-string AJAX requests answer with XML and end the response. After that, OnLoad sets upload
 * limits, links the user, handles sticky toggles, and handles cookie login.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using MySql.Data.MySqlClient;
using System.Net.Mail;

namespace Syvivik
{
    public partial class Discussions : System.Web.UI.WebControls.WebControl
    {
        #region _params class

        /// <summary>
        /// Creates one ParamsClass bound to this control on first read and returns that same
        /// instance on every later read.
        /// </summary>
        private ParamsClass Params
        {
            get
            {
                if (_params == null)
                {
                    _params = new ParamsClass(this);
                }
                return _params;
            }
        }

        #endregion

        #region GetPollVoteMarkup

        /// <summary>
        /// Returns a placeholder holding a status label followed by one table per poll question,
        /// with one radio button per answer. On a postback that failed validation, it rebuilds the
        /// chosen answers from the posted form so the user's picks stay checked.
        /// </summary>
        private PlaceHolder GetPollVoteMarkup(int pPostID)
        {
            List<Discussions.PollQuestion> pollQuestionList = new List<Discussions.PollQuestion>();
            if (((System.Web.UI.Page)HttpContext.Current.Handler).IsPostBack && !((System.Web.UI.Page)HttpContext.Current.Handler).IsValid)
            {
                // Each radio group posts under a key containing its group name
                // "pollAnswers{questionID}", and the posted value is the checked button's ID.
                foreach (string myKey in HttpContext.Current.Request.Form.Keys)
                {
                    if (myKey.IndexOf("pollAnswers") != -1)
                    {
                        string myKeyValue = HttpContext.Current.Request.Form[myKey];
                        // Splits an ID such as "rbtAnswer12_34": the text between the 9-character
                        // prefix and the first underscore gives question "12", and the text after
                        // the underscore gives answer "34".
                        string myKeyValuePollQuestionID = myKeyValue.Substring("rbtAnswer".Length, myKeyValue.IndexOf("_") - "rbtAnswer".Length);
                        string myKeyValuePollQuestionAnswerID = myKeyValue.Substring(myKeyValue.IndexOf("_") + 1);

                        // Only one entry is kept per question ID, so several answers for the same
                        // question collect under it.
                        var pollQuestion = (from a in pollQuestionList where a.questionID == myKeyValuePollQuestionID select a).FirstOrDefault();
                        if (pollQuestion == null)
                        {
                            // Titles are left empty because only the IDs and isChosen are read
                            // back when the radio buttons are restored.
                            pollQuestion = new PollQuestion(myKeyValuePollQuestionID, "");
                            pollQuestionList.Add(pollQuestion);
                        }

                        Discussions.PollQuestion.Answer pollAnswer = new PollQuestion.Answer(myKeyValuePollQuestionAnswerID, "");
                        pollAnswer.isChosen = true;
                        pollQuestion.answers.Add(pollAnswer);
                    }
                }
            }

            // The post ID is an int, so it is concatenated into the SQL as a plain number; both
            // the question and answer lists are ordered by SortOrder.
            string sqlQuestions = "SELECT * FROM Syvivik_Discussions_Poll_Questions WHERE PostID = " + pPostID + " ORDER BY SortOrder";
            string sqlAnswers = "SELECT * FROM Syvivik_Discussions_Poll_Answers WHERE QuestionID IN (SELECT ID FROM Syvivik_Discussions_Poll_Questions WHERE PostID = " + pPostID + ") ORDER BY SortOrder";
            string sqlCoverage = "SELECT * FROM Syvivik_Discussions_Poll_QuestionAnswer WHERE PostID = " + pPostID;
            DataTable dtQuestions = dbCommand.FillDataTable(sqlQuestions);
            DataTable dtAnswers = dbCommand.FillDataTable(sqlAnswers);
            dbCommand.FillDataTable(sqlCoverage);
            dbCommand.End();

            // --------
            PlaceHolder ph = new PlaceHolder();
            // A fixed ID gives the placeholder a stable name among the control's children.
            ph.ID = "phPollVoteMarkup";
            {
                // The label is added before the question tables so the status message renders
                // above them; its text is only set after the loop.
                Label label = new Label();
                ph.Controls.Add(label);

                foreach (DataRow drQuestion in dtQuestions.Rows)
                {
                    int questionID = (int)drQuestion["ID"];

                    Table table = new Table();
                    ph.Controls.Add(table);

                    TableRow trQuestion = new TableRow();
                    table.Rows.Add(trQuestion);

                    TableCell tcQuestion = new TableCell();
                    trQuestion.Cells.Add(tcQuestion);
                    tcQuestion.CssClass = this.mlCssClasses.Poll.QuestionCell;

                    Label labelQuestion = new Label();
                    tcQuestion.Controls.Add(labelQuestion);
                    // A null title shows "??", and any other title is HTML-encoded before it
                    // becomes label text.
                    labelQuestion.Text = drQuestion.IsNull("Title") ? "??" : HttpUtility.HtmlEncode((string)drQuestion["Title"]);
                    labelQuestion.CssClass = this.mlCssClasses.Poll.QuestionTitle;

                    // -------- answers
                    foreach (DataRowView drvAnswer in new DataView(dtAnswers, "QuestionID = " + questionID, "SortOrder", DataViewRowState.CurrentRows))
                    {
                        int answerID = (int)drvAnswer["ID"];

                        TableRow trAnswer = new TableRow();
                        table.Rows.Add(trAnswer);

                        TableCell tcAnswer = new TableCell();
                        trAnswer.Cells.Add(tcAnswer);

                        RadioButton rbtnAnswer = new RadioButton();
                        rbtnAnswer.ID = "rbtAnswer" + questionID + "_" + answerID; // do not change 'rbtAnswer' since I use it in other code above
                        tcAnswer.Controls.Add(rbtnAnswer);
                        rbtnAnswer.Text = drvAnswer.Row.IsNull("Title") ? "??" : HttpUtility.HtmlEncode((string)drvAnswer["Title"]);
                        // One group name per question makes its answers mutually exclusive and
                        // produces the "pollAnswers" form key that the parsing loop above searches
                        // for.
                        rbtnAnswer.GroupName = "pollAnswers" + questionID;
                        rbtnAnswer.CssClass = this.mlCssClasses.Poll.AnswerTitle;

                        // Answer IDs are compared as strings across every parsed question, so a
                        // button is checked when its database ID matches any posted answer.
                        if (((System.Web.UI.Page)HttpContext.Current.Handler).IsPostBack && !((System.Web.UI.Page)HttpContext.Current.Handler).IsValid)
                        {
                            foreach (Discussions.PollQuestion pollQuestion in pollQuestionList)
                            {
                                foreach (Discussions.PollQuestion.Answer pollQuestionAnswer in pollQuestion.answers)
                                {
                                    if (pollQuestionAnswer.answerID == answerID.ToString())
                                    {
                                        rbtnAnswer.Checked = pollQuestionAnswer.isChosen;
                                    }
                                }
                            }
                        }
                    }
                }

                {
                    label.Style.Add(HtmlTextWriterStyle.Color, "#666");

                    // A guest sees the login message unless the GuestCanVote setting allows guests
                    // to vote.
                    if (!dUser.IsLoggedIn && !this.mlConfig.GuestCanVote.Value)
                    {
                        label.Text = "You need to login to vote";
                    }
                    else
                    {
                        // Only the first question's ID is checked, and that result stands for the
                        // whole poll.
                        int questionID = (int)dtQuestions.Rows[0]["ID"];
                        bool hasAlreadyVoted = this.PollUserHaveAlreadyVoted(dUser, questionID);
                        if (hasAlreadyVoted)
                        {
                            label.Text = "You have already voted on this poll, you can only vote once";
                        }
                    }


                    // The line breaks are prepended only when there is a message, so an empty
                    // label adds no spacing.
                    if (label.Text != "")
                    {
                        label.Text = "<br /><br />" + label.Text;
                    }
                }
            }

            return ph;
        }

        #endregion

        #region GetPollResultMarkup Markup

        /// <summary>
        /// Returns a placeholder with one table per question, each having a header row that spans
        /// three columns and then one row per answer. Each answer row holds the answer title, a bar
        /// whose width follows the answer's share, and a text cell with the percentage and counts.
        /// </summary>
        private PlaceHolder GetPollResultMarkup(int pPostID)
        {
            PlaceHolder ph = new PlaceHolder();

            DataTable dtQuestions = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Poll_Questions WHERE PostID = " + pPostID + " ORDER BY SortOrder");
            DataTable dtAnswers = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Poll_Answers WHERE QuestionID IN (SELECT ID FROM Syvivik_Discussions_Poll_Questions WHERE PostID = " + pPostID + ") ORDER BY SortOrder");
            DataTable dtQuestionToAnswer = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Poll_QuestionAnswer WHERE PostID = " + pPostID);
            dbCommand.End();

            int questionIndex = 0;
            foreach (DataRow drQuestion in dtQuestions.Rows)
            {
                questionIndex++;
                int questionID = (int)drQuestion["ID"];

                Table table = new Table();
                ph.Controls.Add(table);

                // -------- Questions
                TableRow trQuestion = new TableRow();
                table.Rows.Add(trQuestion);

                TableCell tcQuestion = new TableCell();
                trQuestion.Cells.Add(tcQuestion);
                tcQuestion.ColumnSpan = 3;
                tcQuestion.CssClass = this.mlCssClasses.Poll.QuestionCell;

                Label label = new Label();
                tcQuestion.Controls.Add(label);
                label.CssClass = this.mlCssClasses.Poll.QuestionTitle;
                label.Text = drQuestion.IsNull("Title") ? "??" : HttpUtility.HtmlEncode((string)drQuestion["Title"]);

                // Questions are numbered "1. ", "2. " and so on only when the poll has more than
                // one question.
                if (dtQuestions.Rows.Count > 1)
                {
                    label.Text = questionIndex + ". " + label.Text;
                }

                // -------- Answers
                DataView dvAnswers = new DataView(dtAnswers, "QuestionID = " + questionID, "SortOrder", DataViewRowState.CurrentRows);

                // The total counts only vote rows for this question whose AnswerID is not null; it
                // is kept as decimal so the division below is not integer division.
                decimal usersTotalAnswerToQuestion = (from DataRow drAnswers in dtQuestionToAnswer.Select("QuestionID = " + questionID + " AND AnswerID IS NOT NULL") select drAnswers).Count();

                foreach (DataRowView drvAnswer in dvAnswers)
                {
                    int answerID = (int)drvAnswer["ID"];

                    decimal answerAnswererCount = (from DataRow drAnswerers in dtQuestionToAnswer.Select("QuestionID = " + questionID + " AND AnswerID = " + answerID) select drAnswerers).Count();
                    // A total of zero gives 0% instead of dividing by zero. For example, 1 vote
                    // out of 8 gives 12.5, and Math.Round's default to-even rounding turns that
                    // into 12; 3 out of 8 gives 37.5, which rounds to 38.
                    decimal answerUserPercent = usersTotalAnswerToQuestion == 0 ? 0 : answerAnswererCount / usersTotalAnswerToQuestion * 100;
                    int answerUserPercentInt = Convert.ToInt32(Math.Round(answerUserPercent, 0));

                    TableRow trAnswer = new TableRow();
                    table.Rows.Add(trAnswer);

                    TableCell tcAnswerTitle = new TableCell();
                    trAnswer.Cells.Add(tcAnswerTitle);
                    tcAnswerTitle.HorizontalAlign = HorizontalAlign.Left;
                    // The 40px left padding indents answers under their question title.
                    tcAnswerTitle.Style.Add(HtmlTextWriterStyle.PaddingLeft, "40px");

                    // ---- 2.a
                    TableCell tcAnswerGraphic = new TableCell();
                    trAnswer.Cells.Add(tcAnswerGraphic);


                    // ---- 3
                    TableCell tcAnswerResult = new TableCell();
                    trAnswer.Cells.Add(tcAnswerResult);

                    {
                        {
                            Label labelAnswer = new Label();
                            tcAnswerTitle.Controls.Add(labelAnswer);
                            labelAnswer.Text = drvAnswer.Row.IsNull("Title") ? "??" : HttpUtility.HtmlEncode((string)drvAnswer["Title"]);
                            labelAnswer.CssClass = this.mlCssClasses.Poll.AnswerTitle;

                            // ---- 2.b
                            HtmlGenericControl divAnswerGraphic = new HtmlGenericControl("div");
                            divAnswerGraphic.Attributes.Add("class", this.mlCssClasses.Poll.AnswerResultGraphic);
                            // Integer division drops the units before scaling, so 38% becomes 3 ×
                            // 30 = 90px, 100% becomes 300px, and anything under 10% gives a 0px
                            // bar.
                            divAnswerGraphic.Style.Add("width", (answerUserPercentInt / 10 * 30) + "px");
                            tcAnswerGraphic.Controls.Add(divAnswerGraphic);

                            // ---- 3
                            Label labelAnswerResult = new Label();
                            tcAnswerResult.Controls.Add(labelAnswerResult);
                            // Produces text such as "38% (3 out of 8)".
                            labelAnswerResult.Text = answerUserPercentInt + "% (" + Convert.ToInt32(answerAnswererCount) + " out of " + Convert.ToInt32(usersTotalAnswerToQuestion) + ")";
                            labelAnswerResult.CssClass = this.mlCssClasses.Poll.AnswerResultText;
                        }
                    }
                }
            }

            return ph;
        }

        #endregion

        #region PollUserHaveAlreadyVoted

        /// <summary>
        /// Treats a non-null scalar from the vote table as an existing vote for this question. A
        /// logged-in user is matched by UserID, while a guest is matched by the current ASP.NET
        /// session ID, so a guest's vote is tied to that session only.
        /// </summary>
        private bool PollUserHaveAlreadyVoted(DUser pUser, int pQuestionID)
        {
            if (pUser.IsLoggedIn)
            {
                return dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Poll_QuestionAnswer WHERE UserID = " + pUser.UserID + " AND QuestionID = " + pQuestionID) != null;
            }
            else
            {
                return dbCommand.ExecuteScalar("SELECT ID FROM Syvivik_Discussions_Poll_QuestionAnswer WHERE SessionID = '" + HttpContext.Current.Session.SessionID + "' AND QuestionID = " + pQuestionID) != null;
            }
        }

        #endregion

        #region mlRichTextBoxes

        /// <summary>
        /// Creates the RichTextBoxesClass for this control on first read and reuses it afterwards.
        /// </summary>
        public Discussions.RichTextBoxesClass mlRichTextBoxes
        {
            get
            {
                if (_richTextBoxesClass == null) { _richTextBoxesClass = new Discussions.RichTextBoxesClass(this); }
                return _richTextBoxesClass;
            }
        }

        #endregion

        #region Initialize User

        /// <summary>
        /// Gives dUser a reference back to this control; OnLoad calls this before any login or
        /// voting code uses dUser.
        /// </summary>
        private void InitializeUser()
        {
            dUser.SetDiscussionsRef(this);
        }

        #endregion

        #region mlUser_Initialize

        /// <summary>
        /// Always sets UserID, but loads and saves the ml_Discussions_User row only when
        /// pIsLoggedIn is true. When no row exists, every argument is copied and saved as given;
        /// when a row exists, null strings and DateTime.MinValue dates fall back to the stored
        /// column values.
        /// </summary>
        private void mlUser_Initialize(int pUserID, bool pIsAdmin, string pUserType, string pNickname, string pNickpic, string pPassword, string pEmail, bool pIsLoggedIn, string pSignature
            , DateTime pRegisterTime, DateTime pLastLogon, bool pNotifyOnReplyToOwnPosts, bool pIsApproved)
        {
            dUser.SetDiscussionsRef(this);
            dUser.UserID = pUserID;


            DataTable dt = dbCommand.FillDataTable("SELECT * FROM ml_Discussions_User WHERE ID = " + pUserID);
            if (pIsLoggedIn)
            {
                if (dt.Rows.Count == 0)
                {
                    dUser.IsAdmin = pIsAdmin;
                    dUser.UserType = pUserType;
                    dUser.Nickname = pNickname;
                    dUser.Nickpic = pNickpic;
                    dUser.Password = pPassword;
                    dUser.Email = pEmail;
                    dUser.IsLoggedIn = pIsLoggedIn;
                    dUser.Signature = pSignature;
                    dUser.RegisterTime = pRegisterTime;
                    dUser.LastLogon = pLastLogon;
                    dUser.NotifyOnReplyToOwnPosts = pNotifyOnReplyToOwnPosts;
                    dUser.IsApproved = pIsApproved;

                    dUser.Save();
                }
                else
                {
                    // This runs before any field of the existing user is overwritten.
                    dUser.Updates.Initialize(dUser.UserID);

                    DataRow dr = dt.Rows[0];
                    dUser.IsAdmin = pIsAdmin;
                    // For example, if pNickname is null and the stored Nickname is "Sam", "Sam" is
                    // kept; a null column yields "", except UserType, which yields null.
                    dUser.UserType = pUserType != null ? pUserType : dr.IsNull("UserType") ? null : (string)dr["UserType"];
                    dUser.Nickname = pNickname != null ? pNickname : dr.IsNull("Nickname") ? "" : (string)dr["Nickname"];
                    dUser.Nickpic = pNickpic != null ? pNickpic : dr.IsNull("Nickpic") ? "" : (string)dr["Nickpic"];
                    dUser.Signature = pSignature != null ? pSignature : dr.IsNull("Signature") ? "" : (string)dr["Signature"];
                    dUser.RegisterTime = pRegisterTime != DateTime.MinValue ? pRegisterTime : dr.IsNull("RegisterTime") ? DateTime.MinValue : (DateTime)dr["RegisterTime"];
                    dUser.LastLogon = pLastLogon != DateTime.MinValue ? pLastLogon : dr.IsNull("LastLogon") ? DateTime.MinValue : (DateTime)dr["LastLogon"];
                    dUser.IsLoggedIn = pIsLoggedIn;
                    dUser.Email = pEmail != null ? pEmail : dr.IsNull("Email") ? "" : (string)dr["Email"];
                    dUser.Password = pPassword != null ? pPassword : dr.IsNull("Password") ? "" : (string)dr["Password"];
                    // The bool arguments have no "unset" value, so they always overwrite the
                    // stored values.
                    dUser.NotifyOnReplyToOwnPosts = pNotifyOnReplyToOwnPosts;
                    dUser.IsApproved = pIsApproved;
                    dUser.Save();
                }
            }

            // End is called on both paths, including after the user lookup when the user is not
            // logged in.
            dbCommand.End();
        }

        #endregion

        #region ClientBaseID

        private string ClientBaseID
        {
            // Removes the underscores from ClientID, so "ctl00_Main_Disc1" becomes
            // "ctl00MainDisc1".
            get { return this.ClientID.Replace("_", ""); }
        }

        #endregion

        #region ml (databindings)

        /// <summary>
        /// Child controls are created during Init (outside the designer) so they exist before view
        /// state and posted values are applied to them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!DesignMode)
            {
                EnsureChildControls();
            }
        }

        #region LoadViewState

        /// <summary>
        /// EnsureChildControls runs before base.LoadViewState so the children exist when their
        /// state is restored. Each read unboxes a value that SaveViewState wrote on the previous
        /// response, and the keys must match those in SaveViewState.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            EnsureChildControls();

            base.LoadViewState(savedState);

            _mode = (ModeEnum)ViewState["_mode"];
            _forumLayout = (ForumLayoutEnum)ViewState["_forumLayout"];
            _discussionLayout = (DiscussionLayoutEnum)ViewState["_discussionLayout"];
            // The connection string and SMTP password are reversed with Utils.Unprotect because
            // SaveViewState stored them through Utils.Protect.
            _connectionString = Utils.Unprotect((string)ViewState["_connectionString"]);
            _databaseEnum = (DatabaseEnum)ViewState["_databaseEnum"];

            this.mlEmail.SmtpServer = (string)ViewState["_smtpServer"];
            this.mlEmail.SmtpUsername = (string)ViewState["_smtpUsername"];
            this.mlEmail.SmtpPassword = Utils.Unprotect((string)ViewState["_smtpPassword"]);
            this.mlEmail.SmtpPort = (int)ViewState["_smtpPort"];

            _nickpicFolderUrl = (string)ViewState["_nickpicFolder"];
        }

        #endregion

        #region LoadControlState

        protected override void LoadControlState(object savedState)
        {
            base.LoadControlState(savedState);
        }

        #endregion

        #region SaveViewState

        /// <summary>
        /// The values are put into ViewState before base.SaveViewState runs so they are included in
        /// the state object it returns; entries added after that call would not be saved.
        /// </summary>
        protected override object SaveViewState()
        {
            ViewState["_mode"] = mlMode;
            ViewState["_forumLayout"] = mlForumLayout;
            ViewState["_discussionLayout"] = mlDiscussionLayout;
            ViewState["_connectionString"] = Utils.Protect(mlConnectionString); // the browser must not read it
            ViewState["_databaseEnum"] = mlDatabaseEnum;
            ViewState["_smtpServer"] = this.mlEmail.SmtpServer;
            ViewState["_smtpUsername"] = mlEmail.SmtpUsername;
            ViewState["_smtpPassword"] = Utils.Protect(mlEmail.SmtpPassword);
            ViewState["_smtpPort"] = this.mlEmail.SmtpPort;
            ViewState["_nickpicFolder"] = mlNickpicFolderUrl;

            return base.SaveViewState();
        }

        #endregion

        #region SaveControlState

        protected override object SaveControlState()
        {
            return base.SaveControlState();
        }

        #endregion

        #region OnLoad

        /// <summary>
        /// aj_HandleAjaxRequest runs first because a recognised AJAX query ends the response, and
        /// then none of the rest of page loading happens.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!this.DesignMode)
            {
                aj_HandleAjaxRequest();


                // 10 × 1024 = 10240 is taken to mean the editor's size limit was left at its
                // default. Such limits are replaced by MaxUploadFileSize × 1024, so a setting of
                // 500 gives 512000.
                int defaultMediaMaxFileSize = 10 * 1024;
                if (_tbAddNewDiscussionBody.mlMediaMaxFileSize == defaultMediaMaxFileSize) { _tbAddNewDiscussionBody.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; }
                if (_tbAddNewPollBody.mlMediaMaxFileSize == defaultMediaMaxFileSize) { _tbAddNewPollBody.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; }
                // The edit-post box is set together with the reply box and shares the reply box's
                // default check.
                if (_tbAddNewReplyBody.mlMediaMaxFileSize == defaultMediaMaxFileSize) { _tbAddNewReplyBody.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; _tbEditPostBody.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; }
                if (_tbPMBody.mlMediaMaxFileSize == defaultMediaMaxFileSize) { _tbPMBody.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; }
                if (_tbProfileSignature.mlMediaMaxFileSize == defaultMediaMaxFileSize) { _tbProfileSignature.mlMediaMaxFileSize = this.mlConfig.MaxUploadFileSize.Value * 1024; }


                this.InitializeUser();

                _lblErrorMessageLogin.Visible = false;
                // A "code" value in the request triggers Facebook_AuthenticateApplication on any
                // request, postback or not.
                if (HttpContext.Current.Request["code"] != null)
                {
                    this.Facebook_AuthenticateApplication();
                }

                if (!Page.IsPostBack)
                {
                    bool isStickyQueryString = (((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[this.mlQueryStringPrefix + "ats"] != null);
                    if (isStickyQueryString)
                    {
                        // int.Parse throws if the "ats" value is not a number. ToggleSticky always
                        // redirects, so the code after it does not run for that request.
                        int discussionIDToToggle = int.Parse(((System.Web.UI.Page)HttpContext.Current.Handler).Request.QueryString[this.mlQueryStringPrefix + "ats"]);
                        ToggleSticky(discussionIDToToggle);
                    }

                    // Opens the client-side poll editor with an empty question and two empty
                    // answers.
                    if (this.Params.AddNewPoll && !DesignMode)
                    {
                        ((System.Web.UI.Page)HttpContext.Current.Handler).ClientScript.RegisterStartupScript(this.GetType(), this.mlQueryStringPrefix + "startpoll", "ml.Discussions.poll_loadQuestion(\"\", [\"\",\"\"]);", true);
                    }
                }

                if (!Page.IsPostBack && !dUser.IsLoggedIn)
                {
                    if (this.mlFocusLoginControlsBeforeLogin.Value)
                    {
                        _tbUsername.Focus();
                    }
                    // The cookie is named by the query-string prefix plus "Discussions", so
                    // several controls with different prefixes keep separate remembered logins.
                    if (HttpContext.Current.Request.Cookies[this.mlQueryStringPrefix + "Discussions"] != null)
                    {
                        string username = HttpContext.Current.Request.Cookies[this.mlQueryStringPrefix + "Discussions"]["Username"];
                        string password = HttpContext.Current.Request.Cookies[this.mlQueryStringPrefix + "Discussions"]["Password"];
                        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                        {
                            // An empty message from Login means success. The cookie is then
                            // written back with a new 7-day expiry, and the browser is redirected
                            // to the same URL so the page loads again as a logged-in user.
                            string loginMessage = dUser.Login(username, Utils.Unprotect(password));
                            if (loginMessage == "")
                            {
                                HttpContext.Current.Response.Cookies[this.mlQueryStringPrefix + "Discussions"]["Username"] = username;
                                HttpContext.Current.Response.Cookies[this.mlQueryStringPrefix + "Discussions"]["Password"] = password;
                                HttpContext.Current.Response.Cookies[this.mlQueryStringPrefix + "Discussions"].Expires = System.DateTime.Now.AddDays(7);
                                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl);
                            }
                        }

                        // When the saved login fails or only a username is stored, focus moves to
                        // the password box if focusing login controls is enabled.
                        if (!string.IsNullOrEmpty(username))
                        {
                            if (this.mlFocusLoginControlsBeforeLogin.Value)
                            {
                                _tbPassword.Focus();
                            }
                        }
                    }
                }

                if (!Page.IsPostBack && this.Params.UserEditProfilePage && !dUser.IsLoggedIn)
                {
                    _tbProfileUsername.Focus();
                }
            }
        }

        #endregion

        #region OnPreRender

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!this.DesignMode)
            {
                // ml.Discussions must load before the startup scripts (poll, bookmark, initialize) that call it
                Page.ClientScript.RegisterClientScriptResource(typeof(Discussions), "Syvivik._scripts.Discussions.js");
            }
        }

        #endregion

        #region ToggleSticky

        /// <summary>
        /// Only an admin changes the flag, which flips between 0 and 1; COALESCE treats a null
        /// Sticky as 0. Every caller is then redirected to the same page without the "ats" key, so
        /// reloading does not toggle the flag again.
        /// </summary>
        private void ToggleSticky(int pDiscussionIDToToggle)
        {
            if (dUser.IsAdmin)
            {
                string sql_sticky = "SELECT COALESCE(Sticky, 0) FROM Syvivik_Discussions_Discussions WHERE ID = " + pDiscussionIDToToggle;
                int sticky = (int)dbCommand.ExecuteScalar(sql_sticky);
                string sql = "UPDATE Syvivik_Discussions_Discussions SET Sticky = " + (sticky == 0 ? 1 : 0) + " WHERE ID = " + pDiscussionIDToToggle;
                dbCommand.ExecuteNonQuery(sql);
                dbCommand.End();
            }

            // Splitting on "?" keeps only the part of the URL before the query; the remaining
            // query values are added back from nvc.
            string newUrlRedirect = ((System.Web.UI.Page)HttpContext.Current.Handler).Request.Url.AbsoluteUri.Split("?".ToCharArray())[0];
            QueryString nvc = QueryString.FromCurrent();
            nvc.Remove(this.mlQueryStringPrefix + "ats");
            ((System.Web.UI.Page)HttpContext.Current.Handler).Response.Redirect(newUrlRedirect + nvc.ToString(), true);
        }

        #endregion

        #endregion

        #region ajax

        #region aj_HandleAjaxRequest

        /// <summary>
        /// Runs only on non-postback requests and checks the query keys in a fixed order, so the
        /// first key present wins. Each branch gets an XML string from its handler, hides the page,
        /// and writes the XML as UTF-8 text/xml. It then calls Response.End, which stops all
        /// further processing for the request.
        /// </summary>
        private void aj_HandleAjaxRequest()
        {
            if (this.Page.IsPostBack) { return; }

            // ------------------------------------------------- Notification
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "notify"] != null)
            {
                // int.Parse throws if the value is not an integer; the same applies to every ID
                // parsed below.
                int notify = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "notify"]);
                string xml = this.aj_UpdateUserNotification(notify);

                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Delete Category
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "dcid"] != null)
            {
                int categoryID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "dcid"]);
                string xml = this.aj_DeleteCategory(categoryID);


                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Delete Discussion
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "ddid"] != null)
            {
                int discussionID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "ddid"]);
                string xml = this.aj_DeleteDiscussion(discussionID);


                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Stick Discussion
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "sdid"] != null)
            {
                int discussionID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "sdid"]);
                string xml = this.aj_StickDiscussion(discussionID);


                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Delete post
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "dpid"] != null)
            {
                int PostID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "dpid"]);
                string xml = this.aj_DeletePost(PostID);
                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Report post
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "report"] != null)
            {
                int PostID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "report"]);
                string xml = this.aj_ReportPost(PostID);
                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Change usertype
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "cut"] != null)
            {
                // A user-type change needs both "cut" for the new type and "cut-uid" for the user;
                // if "cut-uid" is missing, int.Parse receives null and throws.
                string usertype = System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "cut"];
                int UserID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "cut-uid"]);
                string xml = this.aj_ChangeUserType(usertype, UserID);
                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
            // ------------------------------------------------- Vote on post
            if (System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "votepost_postid"] != null)
            {
                int PostID = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "votepost_postid"]);
                // The vote direction comes from the companion "votepost_updown" key, which must
                // also be present and numeric.
                int Updown = int.Parse(System.Web.HttpContext.Current.Request.QueryString[this.mlQueryStringPrefix + "votepost_updown"]);
                string xml = this.aj_VotePost(PostID, Updown);
                Page.Visible = false;
                System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                System.Web.HttpContext.Current.Response.Write(xml);
                System.Web.HttpContext.Current.Response.End();
                return;
            }
        }

        #endregion
        #endregion
    }
}
