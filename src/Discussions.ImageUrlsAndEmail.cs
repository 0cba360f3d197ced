/*
 * Supplies the Discussions control with two groups of settings: image URLs and outgoing-mail
 * configuration. Each nested ImageUrls class holds private strings that stay null until first
 * read. The getter then asks the current page's ClientScript for the URL of an image embedded in
 * the assembly under the Discussions type, and caches it; a setter replaces that default.
 * EmailClass builds a MailMessage and sends it through SmtpClient, either blocking or with
 * SendAsync wrapped in SynchronizationContextSwitcher. While the server setting still holds its
 * initial value, it also keeps a daily sent-count in the configuration table through the owning
 * control's dbCommand. The remaining types are enums for captcha, category permissions, database
 * choice and layout.
 */
using System;
using System.Net.Mail;
using System.Threading;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;


namespace Syvivik
{
    public partial class Discussions : WebControl
    {
        #region VARIABLE
        public partial class ImageUrls
        {
            public partial class ForumActionsClass
            {
                /// <summary>
                /// Resolves lazily. The first get while the backing field is null casts
                /// HttpContext.Current.Handler to Page and asks its ClientScript for the
                /// web-resource URL of the embedded image. It must therefore run inside a request
                /// served by a Page; outside one, the null context or the cast throws. Later reads
                /// return the cached string without touching the request.
                /// </summary>
                public string NewPost_hover
                {
                    get
                    {
                        // Only null triggers the lookup, so any value assigned through the setter
                        // is returned as is and the embedded image is never consulted for it.
                        if (this.newPost_hover == null)
                            this.newPost_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_hot.png");

                        return this.newPost_hover;
                    }
                    // Assigning a URL overrides the embedded image for this instance only;
                    // assigning null makes the next read resolve the embedded URL again.
                    set { this.newPost_hover = value; }
                }

                /// <summary>
                /// Follows the same lazy pattern as NewPost_hover. The cache lives in the instance,
                /// so the resource lookup runs once per ForumActionsClass object rather than once
                /// per application.
                /// </summary>
                public string HaveNewReplies
                {
                    get
                    {
                        if (this.haveNewReplies == null)
                            this.haveNewReplies = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.haveNewReplies.png");

                        return this.haveNewReplies;
                    }
                    set { this.haveNewReplies = value; }
                }
            }

            /// <summary>
            /// Holds URLs for menu and listing images: counters, toggles, sticky markers, add-new
            /// buttons, smart-menu entries and topic marks. Every property follows one pattern: a
            /// private string that stays null until the first get fills it from an embedded
            /// resource, plus a public setter that lets a host point it at its own image.
            /// </summary>
            public class MenuClass
            {
                /// <summary>
                /// Each field here is a per-instance cache; null means not yet resolved, and a
                /// non-null value is returned by its getter without any further lookup.
                /// </summary>
                string category;
                string stickyHeader;
                string stickyItem;
                string categoryBackground_l1;

                string notify;
                string topicCount;
                string viewCount;
                string replyCount;
                string newRepliesIndication;
                string toggleClosed;
                string toggleOpen;

                string addNew_disabled;
                string addNew;
                string addNew_hover;
                string newCategorySmartMenuReg;
                string newCategorySmartMenuHot;
                string newDiscussionSmartMenuReg;
                string newDiscussionSmartMenuHot;
                string newPollSmartMenuReg;
                string newPollSmartMenuHot;

                string newPostSmartMenuDis;
                string newPostSmartMenuReg;
                string newPostSmartMenuHot;

                string markDefault;
                string markDefaultHot;
                string markDefaultClosed;
                string markPoll;
                string markPollHot;
                string markPollClosed;

                /// <summary>
                /// The first read resolves the category mark image through Page.ClientScript, so
                /// reading it before a Page handler is active throws rather than returning null.
                /// </summary>
                public string Category
                {
                    get
                    {
                        if (this.category == null)
                            this.category = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_category.png");

                        return this.category;
                    }
                    set { this.category = value; }
                }

                /// <summary>
                /// The sticky header and sticky item images are resolved and overridden
                /// independently; replacing one does not affect the other.
                /// </summary>
                public string StickyHeader
                {
                    get
                    {
                        if (this.stickyHeader == null)
                            this.stickyHeader = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_stickyHeader.png");

                        return this.stickyHeader;
                    }
                    set { this.stickyHeader = value; }
                }

                public string StickyItem
                {
                    get
                    {
                        if (this.stickyItem == null)
                            this.stickyItem = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_stickyItem.png");

                        return this.stickyItem;
                    }
                    set { this.stickyItem = value; }
                }

                public string CategoryBackground_l1
                {
                    get
                    {
                        if (this.categoryBackground_l1 == null)
                            this.categoryBackground_l1 = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.categoryBackground_l1.png");

                        return this.categoryBackground_l1;
                    }
                    set { this.categoryBackground_l1 = value; }
                }

                /// <summary>
                /// MenuClass.Notify and HomeClass.Notify are separate fields resolving different
                /// embedded images, so overriding one leaves the other unchanged.
                /// </summary>
                public string Notify
                {
                    get
                    {
                        if (this.notify == null)
                            this.notify = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_notify.png");

                        return this.notify;
                    }
                    set { this.notify = value; }
                }

                /// <summary>
                /// TopicCount, ViewCount and ReplyCount each cache their own URL; the first read of
                /// each triggers its own ClientScript lookup.
                /// </summary>
                public string TopicCount
                {
                    get
                    {
                        if (this.topicCount == null)
                            this.topicCount = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_topicCount.png");

                        return this.topicCount;
                    }
                    set { this.topicCount = value; }
                }

                public string ViewCount
                {
                    get
                    {
                        if (this.viewCount == null)
                            this.viewCount = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_viewCount.png");

                        return this.viewCount;
                    }
                    set { this.viewCount = value; }
                }

                public string ReplyCount
                {
                    get
                    {
                        if (this.replyCount == null)
                            this.replyCount = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_replyCount.png");

                        return this.replyCount;
                    }
                    set { this.replyCount = value; }
                }


                /// <summary>
                /// This property and the two toggle properties resolve .gif resources while the
                /// other menu images are .png; a URL assigned through a setter is used as given,
                /// whatever its format.
                /// </summary>
                public string NewRepliesIndication
                {
                    get
                    {
                        if (this.newRepliesIndication == null)
                            this.newRepliesIndication = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_newReplies.gif");

                        return this.newRepliesIndication;
                    }
                    set { this.newRepliesIndication = value; }
                }

                /// <summary>
                /// Closed and open toggle images are separate properties, so a host replacing the
                /// toggle icons needs to set both to keep the pair consistent.
                /// </summary>
                public string ToggleClosed
                {
                    get
                    {
                        if (this.toggleClosed == null)
                            this.toggleClosed = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_toggle_closed.gif");

                        return this.toggleClosed;
                    }
                    set { this.toggleClosed = value; }
                }

                public string ToggleOpen
                {
                    get
                    {
                        if (this.toggleOpen == null)
                            this.toggleOpen = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_toggle_open.gif");

                        return this.toggleOpen;
                    }
                    set { this.toggleOpen = value; }
                }


                /// <summary>
                /// The add-new button has three states (disabled, regular and hover), each resolved
                /// and overridable separately; swapping only the regular image leaves the embedded
                /// hover and disabled images in place.
                /// </summary>
                public string AddNew_disabled
                {
                    get
                    {
                        if (this.addNew_disabled == null)
                            this.addNew_disabled = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_add_new_dis.png");

                        return this.addNew_disabled;
                    }
                    set { this.addNew_disabled = value; }
                }

                public string AddNew
                {
                    get
                    {
                        if (this.addNew == null)
                            this.addNew = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_add_new_reg.png");

                        return this.addNew;
                    }
                    set { this.addNew = value; }
                }
                
                public string AddNew_hover
                {
                    get
                    {
                        if (this.addNew_hover == null)
                            this.addNew_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.menu_add_new_hot.png");

                        return this.addNew_hover;
                    }
                    set { this.addNew_hover = value; }
                }

                /// <summary>
                /// Each smart-menu entry pairs a regular image with a hot one; the two are cached
                /// and overridden independently.
                /// </summary>
                public string NewCategory_SmartMenu_Reg
                {
                    get
                    {
                        if (this.newCategorySmartMenuReg == null)
                            this.newCategorySmartMenuReg = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_category_smartMenu_reg.png");

                        return this.newCategorySmartMenuReg;
                    }
                    set { this.newCategorySmartMenuReg = value; }
                }
                
                public string NewCategory_SmartMenu_Hot
                {
                    get
                    {
                        if (this.newCategorySmartMenuHot == null)
                            this.newCategorySmartMenuHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_category_smartMenu_hot.png");

                        return this.newCategorySmartMenuHot;
                    }
                    set { this.newCategorySmartMenuHot = value; }
                }

                public string NewDiscussion_SmartMenu_Reg
                {
                    get
                    {
                        if (this.newDiscussionSmartMenuReg == null)
                            this.newDiscussionSmartMenuReg = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_discussion_smartMenu_reg.png");

                        return this.newDiscussionSmartMenuReg;
                    }
                    set { this.newDiscussionSmartMenuReg = value; }
                }
                
                public string NewDiscussion_SmartMenu_Hot
                {
                    get
                    {
                        if (this.newDiscussionSmartMenuHot == null)
                            this.newDiscussionSmartMenuHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_discussion_smartMenu_hot.png");

                        return this.newDiscussionSmartMenuHot;
                    }
                    set { this.newDiscussionSmartMenuHot = value; }
                }

                public string NewPoll_SmartMenu_Reg
                {
                    get
                    {
                        if (this.newPollSmartMenuReg == null)
                            this.newPollSmartMenuReg = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_poll_smartMenu_reg.png");

                        return this.newPollSmartMenuReg;
                    }
                    set { this.newPollSmartMenuReg = value; }
                }

                public string NewPoll_SmartMenu_Hot
                {
                    get
                    {
                        if (this.newPollSmartMenuHot == null)
                            this.newPollSmartMenuHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_poll_smartMenu_hot.png");

                        return this.newPollSmartMenuHot;
                    }
                    set { this.newPollSmartMenuHot = value; }
                }

                /// <summary>
                /// The new-post smart-menu entry also has a disabled image, unlike the category,
                /// discussion and poll entries, which only have regular and hot variants.
                /// </summary>
                public string NewPost_SmartMenu_Dis
                {
                    get
                    {
                        if (this.newPostSmartMenuDis == null)
                            this.newPostSmartMenuDis = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_smartMenu_dis.png");

                        return this.newPostSmartMenuDis;
                    }
                    set { this.newPostSmartMenuDis = value; }
                }

                public string NewPost_SmartMenu_Reg
                {
                    get
                    {
                        if (this.newPostSmartMenuReg == null)
                            this.newPostSmartMenuReg = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_smartMenu_reg.png");

                        return this.newPostSmartMenuReg;
                    }
                    set { this.newPostSmartMenuReg = value; }
                }

                public string NewPost_SmartMenu_Hot
                {
                    get
                    {
                        if (this.newPostSmartMenuHot == null)
                            this.newPostSmartMenuHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.new_post_smartMenu_hot.png");

                        return this.newPostSmartMenuHot;
                    }
                    set { this.newPostSmartMenuHot = value; }
                }


                /// <summary>
                /// Topic marks come in a default family and a poll family, each with plain, hot and
                /// closed images; the closed properties resolve resources whose names end in close.
                /// </summary>
                public string MarkDefault
                {
                    get
                    {
                        if (this.markDefault == null)
                            this.markDefault = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_default.png");

                        return this.markDefault;
                    }
                    set { this.markDefault = value; }
                }

                public string MarkDefaultHot
                {
                    get
                    {
                        if (this.markDefaultHot == null)
                            this.markDefaultHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_default_hot.png");

                        return this.markDefaultHot;
                    }
                    set { this.markDefaultHot = value; }
                }

                public string MarkDefaultClosed
                {
                    get
                    {
                        if (this.markDefaultClosed == null)
                            this.markDefaultClosed = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_default_close.png");

                        return this.markDefaultClosed;
                    }
                    set { this.markDefaultClosed = value; }
                }

                public string MarkPoll
                {
                    get
                    {
                        if (this.markPoll == null)
                            this.markPoll = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_poll.png");

                        return this.markPoll;
                    }
                    set { this.markPoll = value; }
                }

                public string MarkPollHot
                {
                    get
                    {
                        if (this.markPollHot == null)
                            this.markPollHot = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_poll_hot.png");

                        return this.markPollHot;
                    }
                    set { this.markPollHot = value; }
                }

                public string MarkPollClosed
                {
                    get
                    {
                        if (this.markPollClosed == null)
                            this.markPollClosed = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.mark_poll_close.png");

                        return this.markPollClosed;
                    }
                    set { this.markPollClosed = value; }
                }
            }
            
            /// <summary>
            /// Holds URLs for home-view images (reply, notify, new replies, comment and
            /// background). Each is resolved lazily from an embedded resource and can be overridden
            /// through its setter.
            /// </summary>
            public class HomeClass
            {
                string reply;
                string notify;
                string newReplies;
                string comment;
                string background;

                public string Reply
                {
                    get
                    {
                        if (this.reply == null)
                            this.reply = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home_reply.png");

                        return this.reply;
                    }
                    set { this.reply = value; }
                }
                
                public string Notify
                {
                    get
                    {
                        if (this.notify == null)
                            this.notify = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home_notify.png");

                        return this.notify;
                    }
                    set { this.notify = value; }
                }
                
                public string NewReplies
                {
                    get
                    {
                        if (this.newReplies == null)
                            this.newReplies = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home_newReplies.png");

                        return this.newReplies;
                    }
                    set { this.newReplies = value; }
                }
                
                public string Comment
                {
                    get
                    {
                        if (this.comment == null)
                            this.comment = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home_comment.png");

                        return this.comment;
                    }
                    set { this.comment = value; }
                }
                
                public string Background
                {
                    get
                    {
                        if (this.background == null)
                            this.background = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.home_background.png");

                        return this.background;
                    }
                    set { this.background = value; }
                }
            }

            /// <summary>
            /// Holds the two voting image URLs, resolved lazily on first read like the other image
            /// classes.
            /// </summary>
            public class DiscussionClass
            {
                string voteUp;
                string voteDown;

                public string VoteUp
                {
                    get
                    {
                        if (this.voteUp == null)
                            this.voteUp = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.thumb_up.png");

                        return this.voteUp;
                    }
                    set { this.voteUp = value; }
                }

                public string VoteDown
                {
                    get
                    {
                        if (this.voteDown == null)
                            this.voteDown = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.thumb_down.png");

                        return this.voteDown;
                    }
                    set { this.voteDown = value; }
                }
            }

            /// <summary>
            /// Holds URLs for the personal-message images, which mix .gif and .jpg resources;
            /// resolution and override work as in the other image classes.
            /// </summary>
            public class PersonalMessagesClass
            {
                string personalMessagesIcon;
                string personalMessagesDelete;
                string personalMessagesOld;
                string personalMessagesNew;

                public string PersonalMessagesIcon
                {
                    get
                    {
                        if (this.personalMessagesIcon == null)
                            this.personalMessagesIcon = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.pmIcon.gif");

                        return this.personalMessagesIcon;
                    }
                    set { this.personalMessagesIcon = value; }
                }
                
                public string PersonalMessagesDelete
                {
                    get
                    {
                        if (this.personalMessagesDelete == null)
                            this.personalMessagesDelete = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.pmDelete.gif");

                        return this.personalMessagesDelete;
                    }
                    set { this.personalMessagesDelete = value; }
                }
                
                public string PersonalMessagesOld
                {
                    get
                    {
                        if (this.personalMessagesOld == null)
                            this.personalMessagesOld = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.pmOld.jpg");

                        return this.personalMessagesOld;
                    }
                    set { this.personalMessagesOld = value; }
                }
                
                public string PersonalMessagesNew
                {
                    get
                    {
                        if (this.personalMessagesNew == null)
                            this.personalMessagesNew = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.pmNew.jpg");

                        return this.personalMessagesNew;
                    }
                    set { this.personalMessagesNew = value; }
                }
            }

            /// <summary>
            /// Holds URLs for the logo, the default user image and four buttons. Each button has
            /// separate regular and hover properties, so replacing one state leaves the other on
            /// its embedded image.
            /// </summary>
            public class MiscellaneousClass
            {
                string discussionsLogo;
                string defaultUser;
                string manageButton;
                string manageButton_hover;
                string homepageEditButton;
                string homepageEditButton_hover;
                string searchButton;
                string searchButton_hover;
                string backButton;
                string backButton_hover;

                public string DiscussionsLogo
                {
                    get
                    {
                        if (this.discussionsLogo == null)
                            this.discussionsLogo = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.discussions_logo.png");

                        return this.discussionsLogo;
                    }
                    set { this.discussionsLogo = value; }
                }

                public string DefaultUser
                {
                    get
                    {
                        if (this.defaultUser == null)
                            this.defaultUser = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.DefaultUser.png");

                        return this.defaultUser;
                    }
                    set { this.defaultUser = value; }
                }
                
                public string ManageButton
                {
                    get
                    {
                        if (this.manageButton == null)
                            this.manageButton = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_manage_reg.gif");

                        return this.manageButton;
                    }
                    set { this.manageButton = value; }
                }
                
                public string ManageButton_hover
                {
                    get
                    {
                        if (this.manageButton_hover == null)
                            this.manageButton_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_manage_hot.gif");

                        return this.manageButton_hover;
                    }
                    set { this.manageButton_hover = value; }
                }
                
                public string HomepageEditButton
                {
                    get
                    {
                        if (this.homepageEditButton == null)
                            this.homepageEditButton = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.homepage_edit_reg.png");

                        return this.homepageEditButton;
                    }
                    set { this.homepageEditButton = value; }
                }
                
                public string HomepageEditButton_hover
                {
                    get
                    {
                        if (this.homepageEditButton_hover == null)
                            this.homepageEditButton_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.homepage_edit_hot.png");

                        return this.homepageEditButton_hover;
                    }
                    set { this.homepageEditButton_hover = value; }
                }
                
                public string SearchButton
                {
                    get
                    {
                        if (this.searchButton == null)
                            this.searchButton = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_search_reg.png");

                        return this.searchButton;
                    }
                    set { this.searchButton = value; }
                }
                
                public string SearchButton_hover
                {
                    get
                    {
                        if (this.searchButton_hover == null)
                            this.searchButton_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_search_hot.png");

                        return this.searchButton_hover;
                    }
                    set { this.searchButton_hover = value; }
                }
                
                public string BackButton
                {
                    get
                    {
                        if (this.backButton == null)
                            this.backButton = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_back_reg.png");

                        return this.backButton;
                    }
                    set { this.backButton = value; }
                }
                
                public string BackButton_hover
                {
                    get
                    {
                        if (this.backButton_hover == null)
                            this.backButton_hover = ((Page)(HttpContext.Current.Handler)).ClientScript.GetWebResourceUrl(typeof(Discussions), "Syvivik._images.btn_back_hot.png");

                        return this.backButton_hover;
                    }
                    set { this.backButton_hover = value; }
                }
            }
        }




        /// <summary>
        /// Sender email settings
        /// </summary>
        public class EmailClass
        {
            /// <summary>
            /// Owning control, read for mlForumName in FromAddress and for dbCommand during quota
            /// tracking; a null reference here fails only when those paths run.
            /// </summary>
            Discussions _discussionsRef;

            /// <summary>
            /// This initial value doubles as the switch for quota tracking: SendEmail compares
            /// SmtpServer with the same literal before and after sending, so assigning any other
            /// server turns the daily count off.
            /// </summary>
            string _smtpServer = "mail.syvivik.example";
            string _smtpUsername = "discussions@syvivik.example";
            /// <summary>
            /// Null until set; SendEmail substitutes a fixed literal when it is null or empty, so
            /// the NetworkCredential always receives a non-empty password.
            /// </summary>
            string _smtpPassword = null;
            /// <summary>
            /// Copied into a new SmtpClient on every send, so a change takes effect with the next
            /// message.
            /// </summary>
            int _smtpPort = 25;
            /// <summary>
            /// Null or empty means the getter derives an address from SmtpUsername or the forum
            /// name.
            /// </summary>
            string _fromAddress = null;


            /// <summary>
            /// Stores the owner only; no settings are read or validated at construction time.
            /// </summary>
            public EmailClass(Discussions pDiscussions)
            {
                _discussionsRef = pDiscussions;
            }


            /// <summary>
            /// Settings for sender email server
            /// </summary>
            public string SmtpServer
            {
                get { return _smtpServer; }
                set { _smtpServer = value; }
            }


            /// <summary>
            /// Settings for sender email server
            /// </summary>
            public string SmtpUsername
            {
                get { return _smtpUsername; }
                set { _smtpUsername = value; }
            }


            /// <summary>
            /// Settings for sender email server
            /// </summary>
            public string SmtpPassword
            {
                get { return _smtpPassword; }
                set { _smtpPassword = value; }
            }


            /// <summary>
            /// Settings for sender email server
            /// </summary>
            public int SmtpPort
            {
                get { return _smtpPort; }
                set { _smtpPort = value; }
            }


            /// <summary>
            /// Without a stored address, a valid SmtpUsername is adopted and cached in
            /// _fromAddress, so later changes to SmtpUsername no longer affect it. Otherwise an
            /// address built from mlForumName, or a fixed one when that name is empty, is returned
            /// on every read without caching, so it follows later forum-name changes.
            /// </summary>
            public string FromAddress
            {
                get
                {
                    if (String.IsNullOrEmpty(_fromAddress))
                    {
                        if (ValidateEmailAddress(this.SmtpUsername))
                            _fromAddress = this.SmtpUsername;
                        else
                        {
                            // An empty forum name would produce an address with nothing before the
                            // at sign, so a fixed address is used instead.
                            if (!string.IsNullOrEmpty(_discussionsRef.mlForumName))
                                return _discussionsRef.mlForumName + "@syvivik.example";
                            else
                                return "discussions@syvivik.example";
                        }
                    }

                    return _fromAddress;
                }
                set
                {
                    // Null is accepted and clears the stored address so that the getter derives
                    // one again. Any other value must parse as a MailAddress; otherwise a plain
                    // Exception is thrown and the previous value stays.
                    if (value != null && !ValidateEmailAddress(value))
                        throw new Exception("FromAddress is NOT valid, please choose the format name@sub.top");

                    _fromAddress = value;
                }
            }


            /// <summary>
            /// The shortest overload sends an HTML body synchronously.
            /// </summary>
            internal void SendEmail(string pToAddress, string pSubject, string pBody)
            {
                SendEmail(pToAddress, pSubject, pBody, true, false);
            }


            /// <summary>
            /// Sends synchronously, but lets the caller choose between HTML and plain text.
            /// </summary>
            internal void SendEmail(string pToAddress, string pSubject, string pBody, bool pIsBodyHtml)
            {
                SendEmail(pToAddress, pSubject, pBody, pIsBodyHtml, false);
            }


            /// <summary>
            /// Does nothing when the recipient is null or empty. Otherwise, for the default server,
            /// it checks a daily counter and later updates it. It sends through a new SmtpClient
            /// built from the current properties. An exception from Send reaches the caller and
            /// skips the counter update.
            /// </summary>
            internal void SendEmail(string pToAddress, string pSubject, string pBody, bool pIsBodyHtml, bool pAsync)
            {
                if (String.IsNullOrEmpty(pToAddress))
                    return;

                // Daily cap for mail sent via the default server; once today's stored count
                // reaches this value, the outgoing message is replaced by a notice to the admin.
                int emailLimit = 1000;
                // Stays 0 unless Status carries today's date. If the stored date is from an
                // earlier day, the count is ignored and today's saved count starts again at 1.
                int emailProgress = 0;
                string exceededMessage = "";
                if (SmtpServer == "mail.syvivik.example")
                {
                    // Status is expected as a date in yyyyMMdd form, a dash and a count. COALESCE
                    // turns a NULL column into an empty string, and End is called before dbCommand
                    // is used again.
                    string status = (string)_discussionsRef.dbCommand.ExecuteScalar("SELECT COALESCE(Status, '') FROM Syvivik_Discussions_Configure");
                    _discussionsRef.dbCommand.End();
                    if (!string.IsNullOrEmpty(status))
                    {
                        // The value must split into exactly two parts on '-', otherwise the
                        // counter is treated as invalid and the mail is diverted. An empty status
                        // skips every check and leaves the count at 0.
                        string[] statusArr = status.Split('-');
                        if (statusArr.Length != 2)
                        {
                            exceededMessage = "It seems someone have tampered with the email quota limit system";
                        }
                        else
                        {
                            string date = statusArr[0];
                            // Uses the local date in the same format that is saved after sending;
                            // an older date counts as zero progress rather than as an error.
                            if (date == DateTime.Now.ToString("yyyyMMdd"))
                            {
                                string progressString = statusArr[1];
                                // A count that does not parse leaves emailProgress at 0, because
                                // TryParse sets its out value to 0 on failure, so counting
                                // restarts from there.
                                int.TryParse(progressString, out emailProgress);
                                // With a stored count of 999, the check fails, the user's mail is
                                // sent and 1000 is saved. The next call reads 1000, meets the
                                // limit and diverts.
                                if (emailProgress >= emailLimit)
                                {
                                    exceededMessage = "Your Discussions component is trying to send more email than your email quota.";
                                }
                            }
                        }
                    }
                    // Diversion rewrites the recipient, subject and body and forces HTML. The
                    // recipient becomes the email of the user with UserTypeID 1, or an empty
                    // string when that column is NULL. The caller's original message is dropped,
                    // not queued.
                    if (exceededMessage != "")
                    {
                        pToAddress = (string)_discussionsRef.dbCommand.ExecuteScalar("SELECT COALESCE(Email, '') FROM Syvivik_Discussions_DUser WHERE UserTypeID = 1");
                        pSubject = "Discussions Email Quota overrun";
                        // Reports the unsent figure as emailProgress minus the limit plus one: a
                        // stored 1000 reports 1 and a stored 1004 reports 5, since each diverted
                        // notice is also counted when saved.
                        pBody = @"Dear Admin<br><br>Your Discussions control from Syvivik is unable to send email to your users.<br>Reason : ""<b>" + exceededMessage + @"</b>"".<br>" + (emailProgress - emailLimit + 1) + @" emails have not been able to be sent today. This means your users are not getting the email notifications they expect.<br><br>Please either <a mailto=""support@syvivik.example"">contact support@syvivik.example</a> or connect the Syvivik Discussions control to your own email server :<br>mlEmail.SmtpServer = your.email.server;<br>mlEmail.SmtpUsername = yourAccountUsername;<br>mlEmail.SmtpPassword = yourAccountPassword;<br><br>Best regards<br>The Support Team<br><a href=""http://syvivik.example"">syvivik.example</a>";
                        pIsBodyHtml = true;
                    }
                }

                // create message
                MailMessage mail = new MailMessage(this.FromAddress, pToAddress);
                // Reading FromAddress here runs its fallback derivation for every message unless
                // an address was stored.
                mail.Subject = pSubject;
                mail.IsBodyHtml = pIsBodyHtml;
                mail.Body = pBody;

                // One password value is used by both branches; a stored SmtpPassword is passed
                // through unchanged.
                string pwd = String.IsNullOrEmpty(SmtpPassword) ? "YOUR_SMTP_PASSWORD" : SmtpPassword;
                if (pAsync)
                {
                    // SendAsync captures SynchronizationContext.Current when it starts. The
                    // switcher installs a plain context for the duration of the call, so
                    // completion is not posted to the request's context, and restores the previous
                    // context on leaving the block. No completion handler is attached and the user
                    // token is null, so the outcome of the asynchronous send is not observed here.
                    using (new SynchronizationContextSwitcher())
                    {
                        SmtpClient smtpClient = new SmtpClient(SmtpServer);
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Port = this.SmtpPort;
                        smtpClient.Credentials = new NetworkCredential(SmtpUsername, pwd);
                        smtpClient.SendAsync(mail, null);
                    }
                }
                else
                {
                    // Blocks until the server accepts the message; any SMTP failure propagates and
                    // the quota counter below is not updated.
                    SmtpClient smtpClient = new SmtpClient(SmtpServer);
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Port = this.SmtpPort;
                    smtpClient.Credentials = new NetworkCredential(SmtpUsername, pwd);
                    smtpClient.Send(mail);
                }

                // Saves the counter only after a send that did not throw, and for the asynchronous
                // branch right after SendAsync starts, before delivery completes. Diverted admin
                // notices are counted as well.
                if (SmtpServer == "mail.syvivik.example")
                {
                    // If today's stored count is 41, emailProgress is 41 and 42 is saved. With no
                    // status, a malformed one or an older date, emailProgress is 0 and 1 is saved.
                    string toSave = DateTime.Now.ToString("yyyyMMdd") + "-" + (emailProgress + 1);
                    _discussionsRef.dbCommand.ExecuteNonQuery("UPDATE Syvivik_Discussions_Configure SET Status = '" + toSave + "'");
                    _discussionsRef.dbCommand.End();
                }
            }


            /// <summary>
            /// Validation relies on MailAddress parsing: any exception from the constructor,
            /// including the one for null, gives false. Display-name forms that MailAddress accepts
            /// also count as valid.
            /// </summary>
            internal static bool ValidateEmailAddress(string pEmailAddress)
            {
                bool valid = true;
                try
                {
                    new MailAddress(pEmailAddress);
                }
                catch
                {
                    valid = false;
                }

                return valid;
            }


            internal static string GetSubject_LostPassword()
            {
                // Fixed subject, independent of the user or the forum settings.
                return "Your password sent from ForumSite.example";
            }


            /// <summary>
            /// Builds the body from pDUser.Nickname and pDUser.Password, so a null pDUser throws.
            /// Lines are joined with CRLF, which shows as line breaks only when the message is sent
            /// as plain text.
            /// </summary>
            internal static string GetBody_LostPassword(DUser pDUser)
            {
                string body = "";

                body += "Dear " + pDUser.Nickname;
                body += "\r\n\r\n";
                body += "You have requested your password sent to this email address.";
                body += "\r\n\r\n";
                body += "Your password matching this email address is : " + pDUser.Password;
                body += "\r\n\r\n";
                body += "Best regards";
                body += "\r\n";
                body += "The team at forumsite.example";

                return body;
            }
        }
        
        
        /// <summary>
        /// Temporarily replaces SynchronizationContext.Current on the calling thread and restores
        /// the previous context on Dispose, meant to bracket a short call inside a using block.
        /// </summary>
        internal class SynchronizationContextSwitcher : IDisposable
        {
            // The following member is used to track ExecutionContext changes and ensure safety
            // when this utility is used inside a different thread other than the one currently in use.
            private ExecutionContext _executionContext;
            /// <summary>
            /// Context that was current before construction; Dispose puts it back.
            /// </summary>
            private readonly SynchronizationContext _oldContext;
            /// <summary>
            /// Context installed by the constructor; Dispose checks that it is still current before
            /// restoring.
            /// </summary>
            private readonly SynchronizationContext _newContext;

            /// <summary>
            /// The default constructor installs a fresh base SynchronizationContext, whose Post
            /// queues callbacks to the thread pool.
            /// </summary>
            public SynchronizationContextSwitcher() : this(new SynchronizationContext())
            {
            }

            /// <summary>
            /// Reads the thread's ExecutionContext and the current synchronization context before
            /// installing the new one. The order matters: reading _oldContext after
            /// SetSynchronizationContext would capture the new context and leave nothing to
            /// restore.
            /// </summary>
            public SynchronizationContextSwitcher(SynchronizationContext context)
            {
                _newContext = context;
                _executionContext = Thread.CurrentThread.ExecutionContext;

                _oldContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(context);
            }

            public void Dispose()
            {
                // A null _executionContext marks an already disposed instance, so repeated Dispose
                // calls do nothing.
                if (_executionContext != null)
                {
                    // Compares ExecutionContext references, so a Dispose that runs with a
                    // different context object throws and leaves the new context installed.
                    if (_executionContext != Thread.CurrentThread.ExecutionContext)
                        throw new InvalidOperationException("Dispose called on wrong thread.");

                    // If code inside the scope installed another context, the switcher throws
                    // rather than overwriting it, and the previous context is not restored.
                    if (_newContext != SynchronizationContext.Current)
                        throw new InvalidOperationException("The SynchronizationContext has changed.");

                    SynchronizationContext.SetSynchronizationContext(_oldContext);
                    // Clearing the field after restoring makes later Dispose calls no-ops.
                    _executionContext = null;
                }
            }
        }




        /// <summary>
        /// NotSet is the first member and so the value 0, meaning an unassigned field of any of
        /// these four enums reads as NotSet; only the captcha enum has a Never member.
        /// </summary>
        public enum CaptchaIsOnForEnum { NotSet, Never, Guests, LoggedInUsers, Moderators, Admins };
        public enum CategoriesCanBeAddedByEnum { NotSet, Guests, LoggedInUsers, Moderators, Admins };
        /// <summary>
        /// The edit and delete permission enums start at LoggedInUsers and have no Guests member,
        /// while adding categories can also be granted to guests.
        /// </summary>
        public enum CategoriesCanBeEditedByEnum { NotSet, LoggedInUsers, Moderators, Admins };
        public enum CategoriesCanBeDeletedByEnum { NotSet, LoggedInUsers, Moderators, Admins };

        #endregion


        #region EXECUTION
        /// <summary>
        /// Has no NotSet member, so an unassigned value of this type is BuiltInCompactEdition, the
        /// first member.
        /// </summary>
        public enum DatabaseEnum { BuiltInCompactEdition, SqlServer, MySQL }
        /// <summary>
        /// An unassigned layout value is Flat, the first member.
        /// </summary>
        public enum DiscussionLayoutEnum { Flat, Hierarchy, Threads }
        #endregion
    }
}
