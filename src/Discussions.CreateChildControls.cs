/*
 * Builds the child control tree for the Discussions web control: every form it offers (search,
 * categories, discussions, polls, replies, post editing, login, profile, admin settings, page
 * comments, private messages) gets its inputs, buttons and validators configured and added to
 * Controls here. Most forms repeat one pattern: inputs, Save and Cancel buttons whose Click events
 * go to handlers of this partial class, a hidden ValidationSummary whose ID is also its
 * ValidationGroup, and field validators that join that group by copying the summary's ID. Every ID
 * assigned here starts with ClientBaseID, so that value must be ready when this runs.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Syvivik
{
      #region Controller

    public partial class Discussions : WebControl
    {
    #region CreateChildControls

          /// <summary>
          /// ASP.NET calls this when the control tree is needed. Apart from four buttons created
          /// with new further down, every field here is used without a null check, so each must
          /// already hold an instance. Buttons must be in the tree with their handlers attached
          /// before ASP.NET raises postback events, so this method has to run on postbacks as well
          /// as on the first request.
          /// </summary>
          protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
         
            // Search form: the image button's Click handler is subscribed here, and this
            // subscription is what lets the handler run when the image is clicked on postback.
            this.Controls.Add(_tbSearch);
            _ibtnSearch.Click += new ImageClickEventHandler(_ibtnSearch_Click);            
            this.Controls.Add(_ibtnSearch);
            // New-category form: title and description boxes with no settings here, then Save and
            // Cancel buttons whose captions and Click handlers are set before each is added.
            this.Controls.Add(_tbAddNewCategoryTitle);
            this.Controls.Add(_tbAddNewCategoryDescription);
            _btnAddNewCategorySave.Text = "Save";
            _btnAddNewCategorySave.Click += new EventHandler(_btnAddNewCategorySave_Click);     
            
            this.Controls.Add(_btnAddNewCategorySave);
            _btnAddNewCategoryCancel.Text = "Cancel";
            _btnAddNewCategoryCancel.Click += new EventHandler(_btnAddNewCategoryCancel_Click);
            this.Controls.Add(_btnAddNewCategoryCancel);
            
            // Hidden summary for the new-category form. Its ID is ClientBaseID plus a fixed
            // suffix, and that same string becomes the validation group; for example a
            // ClientBaseID of "d1" gives both ID and group "d1_valAddNewCategorySumary". While
            // Visible is false ASP.NET does not render it.
            _valAddNewCategorySummary.Visible = false;
            _valAddNewCategorySummary.ID = ClientBaseID + "_valAddNewCategorySumary";
            this.Controls.Add(_valAddNewCategorySummary);
            // The group is set after Add but is read from the ID assigned above, so its position
            // relative to Add does not matter; what matters is that the ID is set before the
            // validator below copies it.
            _valAddNewCategorySummary.ValidationGroup = _valAddNewCategorySummary.ID;
            
            // Title validator for the new-category form. EnableClientScript false means the check
            // runs only on the server after postback, and "***" is the text it shows in place when
            // the check fails.
            _valAddNewCategoryTitle.ID = ClientBaseID + "_valAddNewCategoryTitle";
            _valAddNewCategoryTitle.EnableClientScript = false;
            _valAddNewCategoryTitle.Text = "***";
            this.Controls.Add(_valAddNewCategoryTitle);
            // The group is copied from the summary's ID, not typed again, so the validator and
            // summary stay in one group as long as the summary's ID is set first.
            _valAddNewCategoryTitle.ValidationGroup = _valAddNewCategorySummary.ID;
            
            
            
            // New-discussion form. The title box gets no settings here; the body is a RichTextBox
            // whose ID is derived from ClientBaseID, so each instance of this control gives its
            // editor a distinct ID.
            this.Controls.Add(_tbAddNewDiscussionTitle);
         
            _tbAddNewDiscussionBody.ID = ClientBaseID + "_tbAddNewDiscussionBody";
            // Editor sized 700 by 300 with counters capped at 1000 and both character and word
            // counts shown; the new-poll, reply and post-edit editors below repeat these values
            // line by line, so changing one form's editor leaves the others as they are.
            _tbAddNewDiscussionBody.mlWidth = 700;
            _tbAddNewDiscussionBody.mlHeight = 300;
            _tbAddNewDiscussionBody.mlCounters.MaxChars = 1000;
            _tbAddNewDiscussionBody.mlCounters.ShowCharCount = true;
            _tbAddNewDiscussionBody.mlCounters.ShowWordCount = true;
            _tbAddNewDiscussionBody.mlShowHtmlContext = false;
            _tbAddNewDiscussionBody.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbAddNewDiscussionBody.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            // Border colour and width are the same as for every other editor configured in this
            // method.
            _tbAddNewDiscussionBody.mlBorderColor = "#cbe39d";
            _tbAddNewDiscussionBody.mlBorderWidth = 1;  
            this.Controls.Add(_tbAddNewDiscussionBody);
            
            this.Controls.Add(_chkAddNewDiscussionFacebook);
            
            
            // Save and Cancel for the new discussion; each Click is bound to its own handler in
            // this partial class.
            _btnAddNewDiscussionSave.Text = "Save";
            _btnAddNewDiscussionSave.Click += new EventHandler(_btnAddNewDiscussionSave_Click);
            this.Controls.Add(_btnAddNewDiscussionSave);
            
            _btnAddNewDiscussionCancel.Text = "Cancel";
            _btnAddNewDiscussionCancel.Click += new EventHandler(_btnAddNewDiscussionCancel_Click);
            this.Controls.Add(_btnAddNewDiscussionCancel);       
            // The captcha control is paired with a captcha validator further down that shares the
            // title and body validators' group.
            this.Controls.Add(_ccAddNewDiscussionCaptcha);
            // Here the group is set before Add, the reverse of the category form; both orders give
            // the same result because the group comes from the ID.
            _valAddNewDiscussionSummary.Visible = false;
            _valAddNewDiscussionSummary.ID = ClientBaseID + "_valAddNewDiscussionSumary";
            _valAddNewDiscussionSummary.ValidationGroup = _valAddNewDiscussionSummary.ID;
            this.Controls.Add(_valAddNewDiscussionSummary);
            
            // Title, body and captcha validators all copy the new-discussion summary's ID as their
            // group, so validating that group checks all three fields in one pass.
            _valAddNewDiscussionTitle.ID = ClientBaseID + "_valAddNewdiscussionTitle";
            _valAddNewDiscussionTitle.ValidationGroup = _valAddNewDiscussionSummary.ID;
            _valAddNewDiscussionTitle.EnableClientScript = false;
            _valAddNewDiscussionTitle.Text = "***";
            this.Controls.Add(_valAddNewDiscussionTitle);
            
            _valAddNewDiscussionBody.ID = ClientBaseID + "_valAddNewDiscussionBody";
            _valAddNewDiscussionBody.ValidationGroup = _valAddNewDiscussionSummary.ID;
            _valAddNewDiscussionBody.EnableClientScript = false;
            _valAddNewDiscussionBody.Text = "***";
            this.Controls.Add(_valAddNewDiscussionBody);
            
            // The captcha validator follows the same pattern: ID from ClientBaseID, shared group,
            // server-only check, "***" marker.
            _valAddNewDiscussionCaptcha.ID = ClientBaseID + "_valAddNewDiscussionCaptcha";
            _valAddNewDiscussionCaptcha.ValidationGroup = _valAddNewDiscussionSummary.ID;
            _valAddNewDiscussionCaptcha.EnableClientScript = false;
            _valAddNewDiscussionCaptcha.Text = "***";
            this.Controls.Add(_valAddNewDiscussionCaptcha);
         
            // Poll voting: Submit Vote and View buttons, then a hidden summary and one answers
            // validator in a group of their own. Unlike most form summaries above, this summary
            // also has EnableClientScript set to false.
            _btnPollVote.Text = "Submit Vote";
            _btnPollVote.Click += new EventHandler(_btnPollVote_Click);
            this.Controls.Add(_btnPollVote);
            
            _btnPollView.Text = "View";
            _btnPollView.Click += new EventHandler(_btnPollView_Click);
            this.Controls.Add(_btnPollView);
            

            _valPollSummary.Visible = false;
            _valPollSummary.ID = ClientBaseID + "_valPollSummary";
            _valPollSummary.ValidationGroup = _valPollSummary.ID;
            _valPollSummary.EnableClientScript = false;
            this.Controls.Add(_valPollSummary);
            
            _valPollAnswers.ID = ClientBaseID + "_valPollAnswers";
            _valPollAnswers.ValidationGroup = _valPollSummary.ID;
            _valPollAnswers.EnableClientScript = false;
            _valPollAnswers.Text = "***";
            this.Controls.Add(_valPollAnswers);
         
            
            // New-poll form: same layout as the new-discussion form, with its own title box, body
            // editor, checkbox, captcha and Save and Cancel buttons.
            this.Controls.Add(_tbAddNewPollTitle);
            
            _tbAddNewPollBody.ID = ClientBaseID + "_tbAddNewPollBody";
            _tbAddNewPollBody.mlWidth = 700;
            _tbAddNewPollBody.mlHeight = 300;
            _tbAddNewPollBody.mlCounters.MaxChars = 1000;
            _tbAddNewPollBody.mlCounters.ShowCharCount = true;
            _tbAddNewPollBody.mlCounters.ShowWordCount = true;
            _tbAddNewPollBody.mlShowHtmlContext = false;
            _tbAddNewPollBody.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbAddNewPollBody.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            _tbAddNewPollBody.mlBorderColor = "#cbe39d";
            _tbAddNewPollBody.mlBorderWidth = 1;  
            this.Controls.Add(_tbAddNewPollBody);
            
            this.Controls.Add(_chkAddNewPollFacebook);
            
            _btnAddNewPollSave.Text = "Save";
            _btnAddNewPollSave.Click += new EventHandler(_btnAddNewPollSave_Click);
            this.Controls.Add(_btnAddNewPollSave);
            
            _btnAddNewPollCancel.Text = "Cancel";
            _btnAddNewPollCancel.Click += new EventHandler(_btnAddNewPollCancel_Click);
            this.Controls.Add(_btnAddNewPollCancel);       
            this.Controls.Add(_ccAddNewPollCaptcha);
            // New-poll group: title, body, captcha and _valAddNewPollPoll, four field validators
            // in all reporting to this summary, one more than the new-discussion form.
            _valAddNewPollSummary.Visible = false;
            _valAddNewPollSummary.ID = ClientBaseID + "_valAddNewPollSumary";
            _valAddNewPollSummary.ValidationGroup = _valAddNewPollSummary.ID;
            this.Controls.Add(_valAddNewPollSummary);
         
            
            _valAddNewPollTitle.ID = ClientBaseID + "_valAddNewPollTitle";
            _valAddNewPollTitle.ValidationGroup = _valAddNewPollSummary.ID;
            _valAddNewPollTitle.EnableClientScript = false;
            _valAddNewPollTitle.Text = "***";
            this.Controls.Add(_valAddNewPollTitle);
            
            _valAddNewPollBody.ID = ClientBaseID + "_valAddNewPollBody";
            _valAddNewPollBody.ValidationGroup = _valAddNewPollSummary.ID;
            _valAddNewPollBody.EnableClientScript = false;
            _valAddNewPollBody.Text = "***";
            this.Controls.Add(_valAddNewPollBody);
            
            _valAddNewPollCaptcha.ID = ClientBaseID + "_valAddNewPollCaptcha";
            _valAddNewPollCaptcha.ValidationGroup = _valAddNewPollSummary.ID;
            _valAddNewPollCaptcha.EnableClientScript = false;
            _valAddNewPollCaptcha.Text = "***";
            this.Controls.Add(_valAddNewPollCaptcha);
            
            // The fourth validator is set up exactly like the other three, so it is checked
            // together with them whenever the new-poll group is validated.
            _valAddNewPollPoll.ID = ClientBaseID + "_valAddNewPollPoll";
            _valAddNewPollPoll.ValidationGroup = _valAddNewPollSummary.ID;
            _valAddNewPollPoll.EnableClientScript = false;
            _valAddNewPollPoll.Text = "***";
            this.Controls.Add(_valAddNewPollPoll);
         
         
            // Reply editor, configured with the same 700 by 300 size, 1000 cap and border as the
            // discussion and poll bodies.
            _tbAddNewReplyBody.ID = ClientBaseID + "_tbAddNewReplyBody";
            _tbAddNewReplyBody.mlWidth = 700;
            _tbAddNewReplyBody.mlHeight = 300;
            _tbAddNewReplyBody.mlCounters.MaxChars = 1000;
            _tbAddNewReplyBody.mlCounters.ShowCharCount = true;
            _tbAddNewReplyBody.mlCounters.ShowWordCount = true;
            _tbAddNewReplyBody.mlShowHtmlContext = false;
            _tbAddNewReplyBody.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbAddNewReplyBody.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            _tbAddNewReplyBody.mlBorderColor = "#cbe39d";
            _tbAddNewReplyBody.mlBorderWidth = 1;  
            this.Controls.Add(_tbAddNewReplyBody);
            
            
            
            // Reply form inputs: a username box, a checkbox and a captcha; this form has no title
            // box.
            this.Controls.Add(_tbAddNewReplyUsername);
            this.Controls.Add(_chkAddNewReplyFacebook);   
            this.Controls.Add(_ccAddNewReplyCaptcha);
            
           
            // Cancel is added before Save in this form, the reverse of the category, discussion
            // and poll forms.
            _btnAddNewReplyCancel.Text = "Cancel";
            _btnAddNewReplyCancel.Click += new EventHandler(_btnAddNewReplyCancel_Click);
            this.Controls.Add(_btnAddNewReplyCancel);

            
            _btnAddNewReplySave.Text = "Save";
            _btnAddNewReplySave.Click += new EventHandler(_btnAddNewReplySave_Click);
            this.Controls.Add(_btnAddNewReplySave);

            
            // Reply validation covers only the body and the captcha; no validator is added for the
            // username box or the checkbox.
            _valAddNewReplySummary.Visible = false;
            _valAddNewReplySummary.ID = ClientBaseID + "_valAddNewReplySummary";
            _valAddNewReplySummary.ValidationGroup = _valAddNewReplySummary.ID;
            this.Controls.Add(_valAddNewReplySummary);
         
            _valAddNewReplyBody.ID = ClientBaseID + "_valAddNewReplyBody";
            _valAddNewReplyBody.ValidationGroup = _valAddNewReplySummary.ID;
            _valAddNewReplyBody.EnableClientScript = false;
            _valAddNewReplyBody.Text = "***";
            this.Controls.Add(_valAddNewReplyBody);
            
            _valAddNewReplyCaptcha.ID = ClientBaseID + "_valAddNewReplyCaptcha";
            _valAddNewReplyCaptcha.ValidationGroup = _valAddNewReplySummary.ID;
            _valAddNewReplyCaptcha.EnableClientScript = false;
            _valAddNewReplyCaptcha.Text = "***";
            this.Controls.Add(_valAddNewReplyCaptcha);
        
       
            // Post-edit form: an editor with the same settings as the reply editor, Cancel and
            // Save buttons, and a group holding a single body validator.
            _tbEditPostBody.ID = ClientBaseID + "_tbEditPostBody";
            _tbEditPostBody.mlWidth = 700;
            _tbEditPostBody.mlHeight = 300;
            _tbEditPostBody.mlCounters.MaxChars = 1000;
            _tbEditPostBody.mlCounters.ShowCharCount = true;
            _tbEditPostBody.mlCounters.ShowWordCount = true;
            _tbEditPostBody.mlShowHtmlContext = false;
            _tbEditPostBody.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbEditPostBody.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            _tbEditPostBody.mlBorderColor = "#cbe39d";
            _tbEditPostBody.mlBorderWidth = 1;  
            this.Controls.Add(_tbEditPostBody);
            
            _btnEditPostCancel.Text = "Cancel";
            _btnEditPostCancel.Click += new EventHandler(_btnEditPostCancel_Click);
            this.Controls.Add(_btnEditPostCancel);

      
            _btnEditPostSave.Text = "Save";
            _btnEditPostSave.Click += new EventHandler(_btnEditPostSave_Click);
            this.Controls.Add(_btnEditPostSave);

        
            _valEditPostSummary.Visible = false;
            _valEditPostSummary.ID = ClientBaseID + "_valEditPostSummary";
            _valEditPostSummary.ValidationGroup = _valEditPostSummary.ID;
            this.Controls.Add(_valEditPostSummary);
         
            _valEditPostBody.ID = ClientBaseID + "_valEditPostBody";
            _valEditPostBody.ValidationGroup = _valEditPostSummary.ID;
            _valEditPostBody.EnableClientScript = false;
            _valEditPostBody.Text = "***";
            this.Controls.Add(_valEditPostBody);

            // Login and logout image buttons. The login button also gets a literal id attribute
            // "btnLogin" through Attributes; that value does not include ClientBaseID, so it is
            // identical for every instance of this control on a page.
            _ibtnLogin.Click += new ImageClickEventHandler(_ibtnLogin_Click);
            this.Controls.Add(_ibtnLogin);
            _ibtnLogin.Attributes.Add("id", "btnLogin");
            
            _ibtnLogout.Click += new ImageClickEventHandler(_ibtnLogout_Click);
            this.Controls.Add(_ibtnLogout);
            
            // Login credentials: the username box gets no settings, and the password box's
            // TextMode is set before it is added.
            this.Controls.Add(_tbUsername);
            _tbPassword.TextMode = TextBoxMode.Password; // Mono renders type="text" before an Attributes type
            this.Controls.Add(_tbPassword);
            
            // Profile form: username, password, a second password box, email, four checkboxes and
            // a file upload, all added with no extra settings here.
            this.Controls.Add(_tbProfileUsername);
            this.Controls.Add(_tbProfilePassword);
            this.Controls.Add(_tbProfilePasswordControl);
            this.Controls.Add(_tbProfileEmail);
            this.Controls.Add(_chkProfileNotifyOnReplyToOwnPosts);
            this.Controls.Add(_chkProfileNotifyOnReceivePersonalMessage);
            this.Controls.Add(_chkProfileRememberUsername);
            this.Controls.Add(_chkProfileRememberPassword);
            this.Controls.Add(_fuProfileNickpic);
            
            // Signature editor: smaller than the post editors, 400 by 100 with a 500 cap, and with
            // its own ClientBaseID-based ID.
            _tbProfileSignature.ID = ClientBaseID + "_tbProfileSignature";
            _tbProfileSignature.mlWidth = 400;
            _tbProfileSignature.mlHeight = 100;
            _tbProfileSignature.mlCounters.MaxChars = 500;
            _tbProfileSignature.mlCounters.ShowCharCount = true;
            _tbProfileSignature.mlCounters.ShowWordCount = true;
            _tbProfileSignature.mlShowHtmlContext = false;
            _tbProfileSignature.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbProfileSignature.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            _tbProfileSignature.mlBorderColor = "#cbe39d";
            _tbProfileSignature.mlBorderWidth = 1;
            // The toolbar list is cleared before adding, so the editor ends up with exactly the
            // ten buttons added below, whatever list it started with.
            _tbProfileSignature.mlButtons.Clear();
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Bold);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Underline);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Italic);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Strikethrough);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.BulletedList);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.OrderedList);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Forecolor);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Backcolor);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Emoticon);
            _tbProfileSignature.mlButtons.Add(RichTextBox.Button.Link);
            this.Controls.Add(_tbProfileSignature);
        
            // Profile group: a hidden summary and three server-only validators for username,
            // password and picture upload. Text and EnableClientScript are set after Add here;
            // both are plain property sets, so that order is not significant.
            _valProfileSummary.Visible = false;
            _valProfileSummary.ID = ClientBaseID + "_valProfileSummary";
            _valProfileSummary.ValidationGroup = _valProfileSummary.ID;
            this.Controls.Add(_valProfileSummary);
            
            _valProfileUsername.ID = ClientBaseID + "_valProfileUsername";
            _valProfileUsername.ValidationGroup = _valProfileSummary.ID;
            this.Controls.Add(_valProfileUsername);
            _valProfileUsername.Text = "***";
            _valProfileUsername.EnableClientScript = false;
            
            _valProfilePassword.ID = ClientBaseID + "_valProfilePassword";
            _valProfilePassword.ValidationGroup = _valProfileSummary.ID;
            this.Controls.Add(_valProfilePassword);
            _valProfilePassword.Text = "***";
            _valProfilePassword.EnableClientScript = false;
            
            _valProfileNickpic.ID = ClientBaseID + "_valProfileNickpic";
            _valProfileNickpic.ValidationGroup = _valProfileSummary.ID;
            this.Controls.Add(_valProfileNickpic);
            _valProfileNickpic.Text = "***";
            _valProfileNickpic.EnableClientScript = false;
            
            _btnProfileCancel.Text = "Cancel";
            _btnProfileCancel.Click += new EventHandler(_btnProfileCancel_Click);
            this.Controls.Add(_btnProfileCancel);
            
            // Profile Save and Cancel are wired like every other form's buttons: caption, Click
            // handler, then Add.
            _btnProfileSave.Text = "Save";
            _btnProfileSave.Click += new EventHandler(_btnProfileSave_Click);
            this.Controls.Add(_btnProfileSave);
         
            
            // Permission lists. Display text and value can differ, for example text "LoggedIn
            // Users" and value "LoggedInUsers"; SelectedValue returns the value string. The four
            // add lists start with Guests, and a DropDownList with items but no selection reports
            // index 0, so Guests is what it shows by default.
            _ddlRootCategoriesCanBeAddedBy.Items.Add(new ListItem("Guests", "Guests"));
            _ddlRootCategoriesCanBeAddedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRootCategoriesCanBeAddedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRootCategoriesCanBeAddedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRootCategoriesCanBeAddedBy);
            
            _ddlCategoriesCanBeAddedBy.Items.Add(new ListItem("Guests", "Guests"));
            _ddlCategoriesCanBeAddedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers")); 
            _ddlCategoriesCanBeAddedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlCategoriesCanBeAddedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlCategoriesCanBeAddedBy);
            
            // Edit, delete and stick lists offer three roles and leave out Guests; their first
            // entry, and so the default when nothing is selected, is LoggedInUsers.
            _ddlCategoriesCanBeEditedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlCategoriesCanBeEditedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlCategoriesCanBeEditedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlCategoriesCanBeEditedBy);
            
            _ddlCategoriesCanBeDeletedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlCategoriesCanBeDeletedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlCategoriesCanBeDeletedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlCategoriesCanBeDeletedBy);
            
            _ddlRootDiscussionsCanBeAddedBy.Items.Add(new ListItem("Guests", "Guests"))   ;
            _ddlRootDiscussionsCanBeAddedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRootDiscussionsCanBeAddedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRootDiscussionsCanBeAddedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRootDiscussionsCanBeAddedBy);
            
            _ddlDiscussionsCanBeAddedBy.Items.Add(new ListItem("Guests", "Guests"))   ;
            _ddlDiscussionsCanBeAddedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlDiscussionsCanBeAddedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlDiscussionsCanBeAddedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlDiscussionsCanBeAddedBy);
            
            _ddlDiscussionsCanBeEditedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlDiscussionsCanBeEditedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlDiscussionsCanBeEditedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlDiscussionsCanBeEditedBy);
            
            _ddlDiscussionsCanBeDeletedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlDiscussionsCanBeDeletedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlDiscussionsCanBeDeletedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlDiscussionsCanBeDeletedBy);
            
            _ddlDiscussionsCanBeStickedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlDiscussionsCanBeStickedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlDiscussionsCanBeStickedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlDiscussionsCanBeStickedBy);
            
            _ddlRepliesCanBeAddedBy.Items.Add(new ListItem("Guests", "Guests"));
            _ddlRepliesCanBeAddedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRepliesCanBeAddedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRepliesCanBeAddedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRepliesCanBeAddedBy);
        
            
            _ddlRepliesCanBeEditedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRepliesCanBeEditedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRepliesCanBeEditedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRepliesCanBeEditedBy);
            
            _ddlRepliesCanBeDeletedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRepliesCanBeDeletedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRepliesCanBeDeletedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRepliesCanBeDeletedBy);
            
            // Reporting replies, like adding, includes Guests among its four roles, so the order
            // of the four choices matches the add lists.
            _ddlRepliesCanBeReportedBy.Items.Add(new ListItem("Guests", "Guests"));
            _ddlRepliesCanBeReportedBy.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlRepliesCanBeReportedBy.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlRepliesCanBeReportedBy.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlRepliesCanBeReportedBy);
            
      
            // Captcha setting: five items with "Never" first, so an unselected list shows Never;
            // the remaining four follow the same role order as the permission lists.
            _ddlAdminConfigCaptcha.Items.Add(new ListItem("Never", "Never"));
            _ddlAdminConfigCaptcha.Items.Add(new ListItem("Guests", "Guests"));
            _ddlAdminConfigCaptcha.Items.Add(new ListItem("LoggedIn Users", "LoggedInUsers"));
            _ddlAdminConfigCaptcha.Items.Add(new ListItem("Moderators", "Moderators"));
            _ddlAdminConfigCaptcha.Items.Add(new ListItem("Admins", "Admins"));
            this.Controls.Add(_ddlAdminConfigCaptcha);
            
            // Admin settings inputs: three checkboxes and three text boxes, added with no settings
            // applied here.
            this.Controls.Add(_chkAdminConfigGuestCanPM);
            this.Controls.Add(_chkAdminConfigGuestCanVote);
            this.Controls.Add(_tbAdminConfigMaxUploadFileSize);
            this.Controls.Add(_tbAdminConfigHotTopicReplyCount);
            this.Controls.Add(_tbAdminConfigHotTopicDayCount);
            this.Controls.Add(_chkAdminConfigFacebookIsDefaultSelected);
            
            // These admin buttons are created with new here, replacing whatever the fields held,
            // and each gets a fixed id attribute without the ClientBaseID prefix.
            _btnAdminConfigCancel = new Button();
            _btnAdminConfigCancel.Text = "Cancel";
            _btnAdminConfigCancel.Click += new EventHandler(_btnAdminConfigCancel_Click);
            this.Controls.Add(_btnAdminConfigCancel);
            _btnAdminConfigCancel.Attributes.Add("id", "btnAdminConfigCancel");
            
            _btnAdminConfigSave = new Button();
            _btnAdminConfigSave.Text = "Save";
            _btnAdminConfigSave.Click += new EventHandler(_btnAdminConfigSave_Click);
            this.Controls.Add(_btnAdminConfigSave);
            _btnAdminConfigSave.Attributes.Add("id", "btnAdminConfigSave");
            
            
            
            
            // Only the media size limit is set on this editor; unlike the other editors in this
            // method it gets no ID, size, counters or border here.
            _tbAdminSmartMenuHomeBody.mlMediaMaxFileSize = 512000; // In Bytes = 500 Kilobytes
            this.Controls.Add(_tbAdminSmartMenuHomeBody);
            
            // Save and Cancel for this editor follow the usual pattern; no validation group is
            // created for this form.
            _btnAdminSmartMenuHomeSave.Text = "Save";
            _btnAdminSmartMenuHomeSave.Click += new EventHandler(_btnAdminSmartMenuHomeSave_Click);
            this.Controls.Add(_btnAdminSmartMenuHomeSave);
            
            _btnAdminSmartMenuHomeCancel.Text = "Cancel";
            _btnAdminSmartMenuHomeCancel.Click += new EventHandler(_btnAdminSmartMenuHomeCancel_Click);
            this.Controls.Add(_btnAdminSmartMenuHomeCancel);
            
           
            // Page-comments form: title and page identifier boxes, newly created Save and Cancel
            // buttons with fixed id attributes, and a group with two validators, for title and
            // page identifier.
            this.Controls.Add(_tbHandlePageCommentsTitle);
            this.Controls.Add(_tbHandlePageCommentsPageIdent);
            
            _btnHandlePageCommentsCancel = new Button();
            _btnHandlePageCommentsCancel.Text = "Cancel";
            _btnHandlePageCommentsCancel.Click += new EventHandler(_btnHandlePageCommentsCancel_Click);
            this.Controls.Add(_btnHandlePageCommentsCancel);
            _btnHandlePageCommentsCancel.Attributes.Add("id", "btnHandlePageCommentsCancel");
            
            _btnHandlePageCommentsSave = new Button();
            _btnHandlePageCommentsSave.Text = "Save";
            _btnHandlePageCommentsSave.Click += new EventHandler(_btnHandlePageCommentsSave_Click);
            this.Controls.Add(_btnHandlePageCommentsSave);
            _btnHandlePageCommentsSave.Attributes.Add("id", "btnHandlePageCommentsSave");
            
            _valHandlePageCommentsSummary.Visible = false;
            _valHandlePageCommentsSummary.ID = ClientBaseID + "_valHandlePageCommentsSummary";
            _valHandlePageCommentsSummary.ValidationGroup = _valHandlePageCommentsSummary.ID;
            this.Controls.Add(_valHandlePageCommentsSummary);
                
                        
            _valHandlePageCommentsTitle.ID = ClientBaseID + "_valHandlePageCommentsTitle";
            _valHandlePageCommentsTitle.ValidationGroup = _valHandlePageCommentsSummary.ID;
            _valHandlePageCommentsTitle.EnableClientScript = false;
            _valHandlePageCommentsTitle.Text = "***";
            this.Controls.Add(_valHandlePageCommentsTitle);
            
            _valHandlePageCommentsPageIdent.ID = ClientBaseID + "_valHandlePageCommentsPageIdent";
            _valHandlePageCommentsPageIdent.ValidationGroup = _valHandlePageCommentsSummary.ID;
            _valHandlePageCommentsPageIdent.EnableClientScript = false;
            _valHandlePageCommentsPageIdent.Text = "***";
            this.Controls.Add(_valHandlePageCommentsPageIdent);
            
            // Discussion-edit form: title and page identifier boxes plus a status list with Open
            // first, so Open is shown until a selection is made.
            this.Controls.Add(_tbEditDiscussionTitle);
            this.Controls.Add(_tbEditDiscussionPageIdent);
            
            _ddlEditDiscussionStatus.Items.Add(new ListItem("Open", "Open"));
            _ddlEditDiscussionStatus.Items.Add(new ListItem("Closed", "Closed"));
            this.Controls.Add(_ddlEditDiscussionStatus);
            
            _btnEditDiscussionCancel.Text = "Cancel";
            _btnEditDiscussionCancel.Click += new EventHandler(_btnEditDiscussionCancel_Click);
            this.Controls.Add(_btnEditDiscussionCancel);
            
            _btnEditDiscussionSave.Text = "Save";
            _btnEditDiscussionSave.Click += new EventHandler(_btnEditDiscussionSave_Click);
            this.Controls.Add(_btnEditDiscussionSave);
                  
                        
            // Edit-discussion group: this summary is server-only as well, and the title and page
            // identifier validators join it through its ID.
            _valEditDiscussionSummary.Visible = false;
            _valEditDiscussionSummary.ID = ClientBaseID + "_valEditDiscussionSummary";
            _valEditDiscussionSummary.ValidationGroup = _valEditDiscussionSummary.ID;
            _valEditDiscussionSummary.EnableClientScript = false;
            this.Controls.Add(_valEditDiscussionSummary);
                
            _valEditDiscussionTitle.ID = ClientBaseID + "_valEditDiscussionTitle";
            _valEditDiscussionTitle.ValidationGroup = _valEditDiscussionSummary.ID;
            _valEditDiscussionTitle.EnableClientScript = false;
            _valEditDiscussionTitle.Text = "***";
            this.Controls.Add(_valEditDiscussionTitle);
            
            _valEditDiscussionPageIdent.ID = ClientBaseID + "_valEditDiscussionPageIdent";
            _valEditDiscussionPageIdent.ValidationGroup = _valEditDiscussionSummary.ID;
            _valEditDiscussionPageIdent.EnableClientScript = false;
            _valEditDiscussionPageIdent.Text = "***";
            this.Controls.Add(_valEditDiscussionPageIdent);
         
            
            // Category-edit form: title and description boxes, Cancel and Save, and a group with a
            // title validator plus a second validator for the parent category.
            this.Controls.Add(_tbEditCategoryTitle);
            this.Controls.Add(_tbEditCategoryDescription);
            
            _btnEditCategoryCancel.Text = "Cancel";
            _btnEditCategoryCancel.Click += new EventHandler(_btnEditCategoryCancel_Click);
            this.Controls.Add(_btnEditCategoryCancel);
            
            _btnEditCategorySave.Text = "Save";
            _btnEditCategorySave.Click += new EventHandler(_btnEditCategorySave_Click);
            this.Controls.Add(_btnEditCategorySave);
          
            _valEditCategorySummary.Visible = false;
            _valEditCategorySummary.ID = ClientBaseID + "_valEditCategorySummary";
            _valEditCategorySummary.ValidationGroup = _valEditCategorySummary.ID;
            _valEditCategorySummary.EnableClientScript = false;
            this.Controls.Add(_valEditCategorySummary);
         
            _valEditCategoryTitle.ID = ClientBaseID + "_valEditCategoryTitle";
            _valEditCategoryTitle.ValidationGroup = _valEditCategorySummary.ID;
            _valEditCategoryTitle.EnableClientScript = false;
            _valEditCategoryTitle.Text = "***";
            this.Controls.Add(_valEditCategoryTitle);
            
            // The parent-category validator is grouped with the title validator, so one validation
            // of the edit-category group runs both.
            _valEditCategoryInvalidParentCategory.ID = ClientBaseID + "_valEditCategoryInvalidParentCategory";
            _valEditCategoryInvalidParentCategory.ValidationGroup = _valEditCategorySummary.ID;
            _valEditCategoryInvalidParentCategory.EnableClientScript = false;
            _valEditCategoryInvalidParentCategory.Text = "***";
            this.Controls.Add(_valEditCategoryInvalidParentCategory);
            
            // Private messages: a delete link, then a title box fixed at 694 pixels through a
            // Unit, while the message editor below sets its width through its own integer
            // property.
            this.Controls.Add(_hplPMDelete);
          
            _tbPMTitle.Width = new Unit(694, UnitType.Pixel);
            this.Controls.Add(_tbPMTitle);
            

            
            // Save and Cancel for a private message, wired to their own handlers before being
            // added.
            _btnPMSave.Text = "Save";
            _btnPMSave.Click += new EventHandler(_btnPMSave_Click);
            this.Controls.Add(_btnPMSave);
            
            _btnPMCancel.Text = "Cancel";
            _btnPMCancel.Click += new EventHandler(_btnPMCancel_Click);
            this.Controls.Add(_btnPMCancel);

          
            // PM group: the summary and both validators start with Visible false, and the title
            // and body validators get no "***" text, unlike every other field validator in this
            // method.
            _valPMWriteSummary.Visible = false;
            _valPMWriteSummary.ID = ClientBaseID + "_valPMWriteSummary";
            _valPMWriteSummary.ValidationGroup = _valPMWriteSummary.ID;
            this.Controls.Add(_valPMWriteSummary);
       
            _valPMWriteTitle.ID = ClientBaseID + "_valPMWriteTitle";
            _valPMWriteTitle.ValidationGroup = _valPMWriteSummary.ID;
            _valPMWriteTitle.EnableClientScript = false;
            _valPMWriteTitle.Visible = false;
            this.Controls.Add(_valPMWriteTitle);
            
            _valPMWriteBody.ID = ClientBaseID + "_valPMWriteBody";
            _valPMWriteBody.ValidationGroup = _valPMWriteSummary.ID;
            _valPMWriteBody.EnableClientScript = false;
            _valPMWriteBody.Visible = false;
            this.Controls.Add(_valPMWriteBody);
         
          
         
         
            // Message editor: 700 wide and 250 high with a separate maximum height of 900, and the
            // same 1000 cap, counters and border as the post editors.
            _tbPMBody.ID = ClientBaseID + "_tbPMBody";
            _tbPMBody.mlWidth = 700;
            _tbPMBody.mlHeight = 250;
            _tbPMBody.mlHeightMaximum = 900;
            _tbPMBody.mlCounters.MaxChars = 1000;
            _tbPMBody.mlCounters.ShowCharCount = true;
            _tbPMBody.mlCounters.ShowWordCount = true;
            _tbPMBody.mlShowHtmlContext = false;
            _tbPMBody.mlAvailableEditModes = RichTextBox.AvailableEditModeEnum.Disabled;
            _tbPMBody.mlResizeAble = RichTextBox.ResizeAbleEnum.HeightWidth;
            _tbPMBody.mlBorderColor = "#cbe39d";
            _tbPMBody.mlBorderWidth = 1;  
            // As with the signature, the toolbar is cleared and refilled; it gets the same buttons
            // except Link, nine in all.
            _tbPMBody.mlButtons.Clear();
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Bold);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Underline);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Italic);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Strikethrough);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.BulletedList);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.OrderedList);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Forecolor);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Backcolor);
            _tbPMBody.mlButtons.Add(RichTextBox.Button.Emoticon);
            this.Controls.Add(_tbPMBody);
        }

        #endregion CreateChildControls
    }
        #endregion Controller
}
