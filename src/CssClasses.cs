/*
 * Builds the name strings that the owning Discussions control puts on its markup, most of them
 * made by joining the control's ClientBaseID with a fixed suffix. CssClasses keeps a reference
 * back to its owner and hands out one helper object per area: poll, header, breadcrumb, menu,
 * post, user, home, personal messages and search. Each helper is created on first access and gets
 * the same owner reference. Most name properties share one scheme: a null backing field means no
 * name has been chosen yet. The getter fills that field from ClientBaseID on first read and keeps
 * it, and the setter replaces it. Because each default is fixed at its first read, ClientBaseID
 * has to be final before any name is read, or the old prefix stays cached.
 */
using System.Web;

namespace Syvivik
{
    public partial class Discussions
    {

        public partial class CssClasses
        {
            /// <summary>
            /// Owner whose ClientBaseID starts every default name built at this level. The same
            /// reference is passed to each nested area object, so all areas read their prefix from
            /// one control.
            /// </summary>
            Discussions _refDiscussions;

            /// <summary>
            /// Stores the owner and computes nothing. ClientBaseID can therefore still change
            /// freely until the first name is read. A null owner is accepted here, but the first
            /// read that has to build a default then throws NullReferenceException.
            /// </summary>
            public CssClasses(Discussions pRefDiscussions)
            {
                _refDiscussions = pRefDiscussions;
            }

            #region Container, Split

            /// <summary>
            /// Null means "use the default", not "no class". Assigning null through the setter
            /// makes the next read rebuild the default from whatever ClientBaseID is at that
            /// moment.
            /// </summary>
            string container = null;
            /// <summary>
            /// With ClientBaseID "d1", the first read stores and returns "d1-divContainer", and
            /// later reads return that stored string even if ClientBaseID changes. If ClientBaseID
            /// is null, C# string concatenation treats it as empty and the result is
            /// "-divContainer". An empty string given to the setter is kept and returned, because
            /// only null triggers the default.
            /// </summary>
            public string Container
            {
                get
                {
                    if (container == null)
                    {
                        container = _refDiscussions.ClientBaseID + "-divContainer";
                    }

                    return container;
                }
                set
                {
                    container = value;
                }
            }


            /// <summary>
            /// Backing field for Split. It is independent of Container, so overriding one leaves
            /// the other at its default.
            /// </summary>
            string split = null;
            /// <summary>
            /// Same lazy scheme as Container. With ClientBaseID "d1" the default is "d1-tdSplit". A
            /// value assigned before the first read wins, and in that case the default is never
            /// built.
            /// </summary>
            public string Split
            {
                get
                {
                    if (split == null)
                    {
                        split = _refDiscussions.ClientBaseID + "-tdSplit";
                    }

                    return split;
                }
                set
                {
                    split = value;
                }
            }
            #endregion






            #region Classes
            /// <summary>
            /// Created only when Poll is first read. Names set on it stay in place because later
            /// reads return this same object.
            /// </summary>
            PollClass _pollClass;
            /// <summary>
            /// Has no setter, so callers can change the poll names but cannot replace the PollClass
            /// object itself. The object is built with the shared owner reference, so its defaults
            /// use the same ClientBaseID as the top-level names.
            /// </summary>
            public PollClass Poll
            {
                get
                {
                    if(_pollClass == null)
                    {
                        _pollClass = new PollClass(_refDiscussions);
                    }
                    return _pollClass;
                }

            }



            /// <summary>
            /// Created once per CssClasses object when Header is first read, and reused after that.
            /// </summary>
            HeaderClass _headerClass;
            /// <summary>
            /// Read-only accessor. Changes made through Header's setters persist for the life of
            /// this CssClasses object because the same HeaderClass is returned each time.
            /// </summary>
            public HeaderClass Header
            {
                get
                {
                    if (_headerClass == null)
                    {
                        _headerClass = new HeaderClass(_refDiscussions);
                    }
                    return _headerClass;
                }
                
            }


            //BreadcrumbClass
            BreadcrumbClass _breadcrumbClass;
            /// <summary>
            /// Creates the BreadcrumbClass on first access from the shared owner. Every later
            /// access returns that one object, so overrides set on its crumbs are not lost.
            /// </summary>
            public BreadcrumbClass Breadcrumb
            {
                get
                {
                    if (_breadcrumbClass == null)
                    {
                        _breadcrumbClass = new BreadcrumbClass(_refDiscussions);
                    }
                    return _breadcrumbClass;
                }
                
            }


            //MenuClass
            MenuClass _menuClass;
            /// <summary>
            /// Creates the MenuClass on first access. MenuClass has the most names in this set, and
            /// some of its defaults are copied from other menu properties instead of being built
            /// from ClientBaseID.
            /// </summary>
            public MenuClass Menu
            {
                get
                {
                    if (_menuClass == null)
                    {
                        _menuClass = new MenuClass(_refDiscussions);
                    }
                    return _menuClass;
                }
            }


            //PostClass
            PostClass _postClass;
            /// <summary>
            /// Creates the PostClass on first access and returns the same object afterwards, so
            /// names set for post links and vote results stay set.
            /// </summary>
            public PostClass Post
            {
                get
                {
                    if (_postClass == null)
                    {
                        _postClass = new PostClass(_refDiscussions);
                    }
                    return _postClass;
                }
            }


            /// <summary>
            /// Backing field for User. It stays null until User is first read.
            /// </summary>
            UserClass _userClass;
            /// <summary>
            /// Returns one UserClass per CssClasses object. That object's LoginErrorMessage can't
            /// be reassigned, while its other names can.
            /// </summary>
            public UserClass User
            {
                get
                {
                    if (_userClass == null)
                    {
                        _userClass = new UserClass(_refDiscussions);
                    }
                    return _userClass;
                }

            }


            //HomeClass
            HomeClass _homeClass;
            /// <summary>
            /// Creates the HomeClass on first access. Its four names are built from the shared
            /// owner's ClientBaseID when each is first read.
            /// </summary>
            public HomeClass Home
            {
                get
                {
                    if (_homeClass == null)
                    {
                        _homeClass = new HomeClass(_refDiscussions);
                    }
                    return _homeClass;
                }

            }


            /// <summary>
            /// Backing field for PersonalMessages. It is filled on first read and never cleared,
            /// because no setter exists.
            /// </summary>
            PersonalMessagesClass _personalMessagesClass;
            /// <summary>
            /// Returns the single PersonalMessagesClass for this CssClasses object, creating it
            /// from the shared owner on first access.
            /// </summary>
            public PersonalMessagesClass PersonalMessages
            {
                get
                {
                    if (_personalMessagesClass == null)
                    {
                        _personalMessagesClass = new PersonalMessagesClass(_refDiscussions);
                    }
                    return _personalMessagesClass;
                }

            }


            /// <summary>
            /// Backing field for Search. It is filled on first read.
            /// </summary>
            SearchClass _searchClass;
            /// <summary>
            /// Returns the single SearchClass, creating it on first access. SearchClass is declared
            /// partial, so its other part adds to this same object.
            /// </summary>
            public SearchClass Search
            {
                get
                {
                    if (_searchClass == null)
                    {
                        _searchClass = new SearchClass(_refDiscussions);
                    }
                    return _searchClass;
                }

            }
            #endregion


            #region Poll
            /// <summary>
            /// Holds the poll area's names. Each default joins ClientBaseID with a "-question-..."
            /// or "-answer-..." suffix. Each property reads ClientBaseID at its own first read, so
            /// if ClientBaseID changes between reads, the poll names can end up with different
            /// prefixes.
            /// </summary>
            public class PollClass
            {
                /// <summary>
                /// Owner reference used only to read ClientBaseID when a default is built.
                /// </summary>
                Discussions _refDiscussions;

                /// <summary>
                /// Keeps the owner. No name is built until a property is read.
                /// </summary>
                public PollClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                /// <summary>
                /// Null until the first read or an assignment. Assigning null brings back the
                /// default on the next read.
                /// </summary>
                string questionTitle = null;
                /// <summary>
                /// With ClientBaseID "d1", the first read returns "d1-question-title". A value set
                /// earlier is returned unchanged, including an empty string.
                /// </summary>
                public string QuestionTitle
                {
                    get
                    {
                        if (questionTitle == null)
                        {
                            questionTitle = _refDiscussions.ClientBaseID + "-question-title";
                        }
                        return questionTitle;
                    }
                    set
                    {
                        questionTitle = value;
                    }
                }


                /// <summary>
                /// Independent of questionTitle. Overriding the question name does not affect this
                /// answer name.
                /// </summary>
                string answerTitle = null;
                /// <summary>
                /// Default example: ClientBaseID "d1" gives "d1-answer-title", fixed at first read.
                /// </summary>
                public string AnswerTitle
                {
                    get
                    {
                        if (answerTitle == null)
                        {
                            answerTitle = _refDiscussions.ClientBaseID + "-answer-title";
                        }
                        return answerTitle;
                    }
                    set
                    {
                        answerTitle = value;
                    }
                }


                /// <summary>
                /// Cache for QuestionCell. It is filled from ClientBaseID at the first read of
                /// QuestionCell.
                /// </summary>
                string questionCell = null;
                /// <summary>
                /// With ClientBaseID "d1", the default is "d1-question-cell". Note that it uses a
                /// hyphen, whereas the top-level Split name has no hyphen between "td" and "Split".
                /// </summary>
                public string QuestionCell
                {
                    get
                    {
                        if (questionCell == null)
                        {
                            questionCell = _refDiscussions.ClientBaseID + "-question-cell";
                        }
                        return questionCell;
                    }
                    set
                    {
                        questionCell = value;
                    }
                }


                /// <summary>
                /// Cache for AnswerResultText, kept separate from the graphic variant below so the
                /// two can be styled apart.
                /// </summary>
                string answerResultText = null;
                /// <summary>
                /// Default example: "d1" yields "d1-answer-result-text". The first read stores it,
                /// and later ClientBaseID changes do not affect it.
                /// </summary>
                public string AnswerResultText
                {
                    get
                    {
                        if (answerResultText == null)
                        {
                            answerResultText = _refDiscussions.ClientBaseID + "-answer-result-text";
                        }
                        return answerResultText;
                    }
                    set
                    {
                        answerResultText = value;
                    }
                }


                /// <summary>
                /// Cache for AnswerResultGraphic. It is null until read or assigned.
                /// </summary>
                string answerResultGraphic = null;
                /// <summary>
                /// With ClientBaseID "d1", the first read returns "d1-answer-result-graphic".
                /// Assigning null resets it to be rebuilt on the next read.
                /// </summary>
                public string AnswerResultGraphic
                {
                    get
                    {
                        if (answerResultGraphic == null)
                        {
                            answerResultGraphic = _refDiscussions.ClientBaseID + "-answer-result-graphic";
                        }
                        return answerResultGraphic;
                    }
                    set
                    {
                        answerResultGraphic = value;
                    }
                }
            }
            #endregion




            #region Header
            /// <summary>
            /// Holds the header area's names. Every default here has the form ClientBaseID +
            /// "-header-" + part, for example "d1-header-rowTop". Each property caches its own
            /// value independently.
            /// </summary>
            public class HeaderClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Keeps the owner for later prefix lookups. Nothing is computed at construction.
                /// </summary>
                public HeaderClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }


                /// <summary>
                /// Cache for PageTitle. Null means the default is built on the next read.
                /// </summary>
                string pageTitle = null;
                /// <summary>
                /// Default for ClientBaseID "d1" is "d1-header-pageTitle", which keeps the
                /// camel-case part as written.
                /// </summary>
                public string PageTitle
                {
                    get
                    {
                        if (pageTitle == null)
                        {
                            pageTitle = _refDiscussions.ClientBaseID + "-header-pageTitle";
                        }
                        return pageTitle;
                    }
                    set
                    {
                        pageTitle = value;
                    }
                }


                /// <summary>
                /// Cache for LogoImage. It is separate from LogoLink, so the image and its link can
                /// carry different names.
                /// </summary>
                string logoImage = null;
                /// <summary>
                /// Example: "d1" gives "d1-header-logo-image", built at first read.
                /// </summary>
                public string LogoImage
                {
                    get
                    {
                        if (logoImage == null)
                        {
                            logoImage = _refDiscussions.ClientBaseID + "-header-logo-image";
                        }
                        return logoImage;
                    }
                    set
                    {
                        logoImage = value;
                    }
                }


                /// <summary>
                /// Cache for LogoLink. It is null until read or set.
                /// </summary>
                string logoLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-header-logo-link". A value set before the first read
                /// means the default is never built.
                /// </summary>
                public string LogoLink
                {
                    get
                    {
                        if (logoLink == null)
                        {
                            logoLink = _refDiscussions.ClientBaseID + "-header-logo-link";
                        }
                        return logoLink;
                    }
                    set
                    {
                        logoLink = value;
                    }
                }


                /// <summary>
                /// Cache for the header's HomeLink. It is unrelated to MenuClass.HomeLink, which
                /// takes its default from a menu name instead.
                /// </summary>
                string homeLink = null;
                /// <summary>
                /// Default for "d1" is "d1-header-home". The suffix does not include "Link".
                /// </summary>
                public string HomeLink
                {
                    get
                    {
                        if (homeLink == null)
                        {
                            homeLink = _refDiscussions.ClientBaseID + "-header-home";
                        }
                        return homeLink;
                    }
                    set
                    {
                        homeLink = value;
                    }
                }


                /// <summary>
                /// Cache for RowTop, paired with RowBottom below.
                /// </summary>
                string rowTop = null;
                /// <summary>
                /// Example: "d1" gives "d1-header-rowTop" on first read. Later reads return the
                /// cached string.
                /// </summary>
                public string RowTop
                {
                    get
                    {
                        if (rowTop == null)
                        {
                            rowTop = _refDiscussions.ClientBaseID + "-header-rowTop";
                        }
                        return rowTop;
                    }
                    set
                    {
                        rowTop = value;
                    }
                }


                /// <summary>
                /// Cache for RowBottom. It is null until first read or assignment.
                /// </summary>
                string rowBottom = null;
                /// <summary>
                /// Example: "d1" gives "d1-header-rowBottom". Assigning null makes the next read
                /// rebuild it from the current ClientBaseID.
                /// </summary>
                public string RowBottom
                {
                    get
                    {
                        if (rowBottom == null)
                        {
                            rowBottom = _refDiscussions.ClientBaseID + "-header-rowBottom";
                        }
                        return rowBottom;
                    }
                    set
                    {
                        rowBottom = value;
                    }
                }
            }
            #endregion


            #region Breadcrumb
            /// <summary>
            /// Holds the breadcrumb names. Defaults have the form ClientBaseID + "-breadcrumb-" +
            /// part, so the root, splitter, parent and current crumbs can each be targeted
            /// separately.
            /// </summary>
            public class BreadcrumbClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Stores the owner. The first read of each crumb property builds that property's
                /// default.
                /// </summary>
                public BreadcrumbClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                /// <summary>
                /// Cache for RootCrumb. Null means it has not been chosen yet.
                /// </summary>
                string rootCrumb = null;
                /// <summary>
                /// Example: "d1" gives "d1-breadcrumb-rootCrumb". An empty string assigned here is
                /// kept, not replaced.
                /// </summary>
                public string RootCrumb
                {
                    get
                    {
                        if (rootCrumb == null)
                        {
                            rootCrumb = _refDiscussions.ClientBaseID + "-breadcrumb-rootCrumb";
                        }
                        return rootCrumb;
                    }
                    set
                    {
                        rootCrumb = value;
                    }
                }


                /// <summary>
                /// Cache for the name of the separator between crumbs.
                /// </summary>
                string splitter = null;
                /// <summary>
                /// Example: "d1" gives "d1-breadcrumb-splitter", fixed at first read.
                /// </summary>
                public string Splitter
                {
                    get
                    {
                        if (splitter == null)
                        {
                            splitter = _refDiscussions.ClientBaseID + "-breadcrumb-splitter";
                        }
                        return splitter;
                    }
                    set
                    {
                        splitter = value;
                    }
                }


                /// <summary>
                /// Cache for ParentCrumb. It is independent of RootCrumb and CurrentCrumb.
                /// </summary>
                string parentCrumb = null;
                /// <summary>
                /// Example: "d1" gives "d1-breadcrumb-parentCrumb". Assigning null restores the
                /// default lazily.
                /// </summary>
                public string ParentCrumb
                {
                    get
                    {
                        if (parentCrumb == null)
                        {
                            parentCrumb = _refDiscussions.ClientBaseID + "-breadcrumb-parentCrumb";
                        }
                        return parentCrumb;
                    }
                    set
                    {
                        parentCrumb = value;
                    }
                }


                /// <summary>
                /// Cache for CurrentCrumb. It is null until read or set.
                /// </summary>
                string currentCrumb = null;
                /// <summary>
                /// Example: "d1" gives "d1-breadcrumb-currentCrumb", built once on first read.
                /// </summary>
                public string CurrentCrumb
                {
                    get
                    {
                        if (currentCrumb == null)
                        {
                            currentCrumb = _refDiscussions.ClientBaseID + "-breadcrumb-currentCrumb";
                        }
                        return currentCrumb;
                    }
                    set
                    {
                        currentCrumb = value;
                    }
                }
            }
            #endregion


            #region Menu
            /// <summary>
            /// Holds the menu names. Most defaults have the form ClientBaseID + "-menu-" + part,
            /// with "-l1" variants for level-one rows and columns. HomeLink and HomeLink_selected
            /// are the exceptions: they copy the current TitleLink_discussion or
            /// TitleLink_discussion_selected value on their first read. From the standard-list
            /// names onward, each backing field is declared just below the property it serves.
            /// </summary>
            public class MenuClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Stores the owner. Defaults, including the copied HomeLink ones, are settled only
                /// when each property is first read.
                /// </summary>
                public MenuClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                /// <summary>
                /// Cache for TitleColumn, whose default uses the "-menu-title" part.
                /// </summary>
                string titleColumn = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-title". The property is named TitleColumn, but its
                /// suffix does not mention a column.
                /// </summary>
                public string TitleColumn
                {
                    get
                    {
                        if (titleColumn == null)
                        {
                            titleColumn = _refDiscussions.ClientBaseID + "-menu-title";
                        }
                        return titleColumn;
                    }
                    set
                    {
                        titleColumn = value;
                    }
                }


                /// <summary>
                /// Cache for the level-one category link name. It is kept separately from
                /// CategoryRow_level1 even though the two share the same default text.
                /// </summary>
                string titleLink_category_level1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-category-l1", the same string CategoryRow_level1
                /// produces by default. Setting one of them does not change the other.
                /// </summary>
                public string TitleLink_category_level1
                {
                    get
                    {
                        if (titleLink_category_level1 == null)
                        {
                            titleLink_category_level1 = _refDiscussions.ClientBaseID + "-menu-category-l1";
                        }
                        return titleLink_category_level1;
                    }
                    set
                    {
                        titleLink_category_level1 = value;
                    }
                }


                /// <summary>
                /// Cache for the non-level-one category link.
                /// </summary>
                string titleLink_category = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-category", which is the level-one name without
                /// "-l1".
                /// </summary>
                public string TitleLink_category
                {
                    get
                    {
                        if (titleLink_category == null)
                        {
                            titleLink_category = _refDiscussions.ClientBaseID + "-menu-category";
                        }
                        return titleLink_category;
                    }
                    set
                    {
                        titleLink_category = value;
                    }
                }
                
                
                
                /// <summary>
                /// Cache for CreatedBy. It is null until read or set.
                /// </summary>
                string createdBy = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-createdby". This suffix is all lower case, unlike
                /// "lastActivity" below.
                /// </summary>
                public string CreatedBy
                {
                    get
                    {
                        if (createdBy == null)
                        {
                            createdBy = _refDiscussions.ClientBaseID + "-menu-createdby";
                        }
                        return createdBy;
                    }
                    set
                    {
                        createdBy = value;
                    }
                }



                /// <summary>
                /// Cache for LastActivity.
                /// </summary>
                string lastActivity = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-lastActivity", built on first read and cached after
                /// that.
                /// </summary>
                public string LastActivity
                {
                    get
                    {
                        if (lastActivity == null)
                        {
                            lastActivity = _refDiscussions.ClientBaseID + "-menu-lastActivity";
                        }
                        return lastActivity;
                    }
                    set
                    {
                        lastActivity = value;
                    }
                }


                /// <summary>
                /// Cache for the menu's HomeLink. While it is null, the next read copies
                /// TitleLink_discussion into it.
                /// </summary>
                string homeLink = null;
                /// <summary>
                /// The default comes from TitleLink_discussion, for example "d1-menu-discussion",
                /// and not directly from ClientBaseID. The copy is taken once. If
                /// TitleLink_discussion is set before HomeLink is first read, HomeLink picks up the
                /// new value. If it is set afterwards, HomeLink keeps the old one unless HomeLink
                /// is reset to null.
                /// </summary>
                public string HomeLink
                {
                    get
                    {
                        if (homeLink == null)
                        {
                            homeLink = TitleLink_discussion;
                        }
                        return homeLink;
                    }
                    set
                    {
                        homeLink = value;
                    }
                }


                /// <summary>
                /// Cache for HomeLink_selected. While it is null, the next read copies
                /// TitleLink_discussion_selected into it.
                /// </summary>
                string homeLink_selected = null;
                /// <summary>
                /// The default mirrors TitleLink_discussion_selected at first read, for example
                /// "d1-menu-discussion-selected". The same once-only copy rule as HomeLink applies,
                /// so set the discussion name first if both should change.
                /// </summary>
                public string HomeLink_selected
                {
                    get
                    {
                        if (homeLink_selected == null)
                        {
                            homeLink_selected = TitleLink_discussion_selected;
                        }
                        return homeLink_selected;
                    }
                    set
                    {
                        homeLink_selected = value;
                    }
                }


                /// <summary>
                /// Cache for TitleLink_discussion. It is also the source of HomeLink's default.
                /// </summary>
                string titleLink_discussion = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-discussion". Reading HomeLink while this field is
                /// still null builds this default as a side effect.
                /// </summary>
                public string TitleLink_discussion
                {
                    get
                    {
                        if (titleLink_discussion == null)
                        {
                            titleLink_discussion = _refDiscussions.ClientBaseID + "-menu-discussion";
                        }
                        return titleLink_discussion;
                    }
                    set
                    {
                        titleLink_discussion = value;
                    }
                }


                /// <summary>
                /// Cache for TitleLink_discussion_selected. It is also the source of
                /// HomeLink_selected's default.
                /// </summary>
                string titleLink_discussion_selected = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-discussion-selected". This is the selected-state
                /// partner of TitleLink_discussion.
                /// </summary>
                public string TitleLink_discussion_selected
                {
                    get
                    {
                        if (titleLink_discussion_selected == null)
                        {
                            titleLink_discussion_selected = _refDiscussions.ClientBaseID + "-menu-discussion-selected";
                        }
                        return titleLink_discussion_selected;
                    }
                    set
                    {
                        titleLink_discussion_selected = value;
                    }
                }


                /// <summary>
                /// Cache for the level-one topic count column.
                /// </summary>
                string topicCountColumn_level1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-topics-l1". The plain TopicCountColumn drops the
                /// "-l1".
                /// </summary>
                public string TopicCountColumn_level1
                {
                    get
                    {
                        if (topicCountColumn_level1 == null)
                        {
                            topicCountColumn_level1 = _refDiscussions.ClientBaseID + "-menu-topics-l1";
                        }
                        return topicCountColumn_level1;
                    }
                    set
                    {
                        topicCountColumn_level1 = value;
                    }
                }


                /// <summary>
                /// Cache for the level-one reply count column.
                /// </summary>
                string replyCountColumn_level1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-replies-l1", fixed at first read.
                /// </summary>
                public string ReplyCountColumn_level1
                {
                    get
                    {
                        if (replyCountColumn_level1 == null)
                        {
                            replyCountColumn_level1 = _refDiscussions.ClientBaseID + "-menu-replies-l1";
                        }
                        return replyCountColumn_level1;
                    }
                    set
                    {
                        replyCountColumn_level1 = value;
                    }
                }


                /// <summary>
                /// Cache for TopicCountColumn outside level one.
                /// </summary>
                string topicCountColumn = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-topics". It is independent of the level-one name
                /// above.
                /// </summary>
                public string TopicCountColumn
                {
                    get
                    {
                        if (topicCountColumn == null)
                        {
                            topicCountColumn = _refDiscussions.ClientBaseID + "-menu-topics";
                        }
                        return topicCountColumn;
                    }
                    set
                    {
                        topicCountColumn = value;
                    }
                }


                /// <summary>
                /// Cache for ReplyCountColumn outside level one.
                /// </summary>
                string replyCountColumn = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-replies". Assigning null restores it on the next
                /// read.
                /// </summary>
                public string ReplyCountColumn
                {
                    get
                    {
                        if (replyCountColumn == null)
                        {
                            replyCountColumn = _refDiscussions.ClientBaseID + "-menu-replies";
                        }
                        return replyCountColumn;
                    }
                    set
                    {
                        replyCountColumn = value;
                    }
                }


                /// <summary>
                /// Cache for the level-one view count column.
                /// </summary>
                string viewCountColumn_level1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-views-l1".
                /// </summary>
                public string ViewCountColumn_level1
                {
                    get
                    {
                        if (viewCountColumn_level1 == null)
                        {
                            viewCountColumn_level1 = _refDiscussions.ClientBaseID + "-menu-views-l1";
                        }
                        return viewCountColumn_level1;
                    }
                    set
                    {
                        viewCountColumn_level1 = value;
                    }
                }


                /// <summary>
                /// Cache for ViewCountColumn outside level one.
                /// </summary>
                string viewCountColumn = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-views", cached after the first read.
                /// </summary>
                public string ViewCountColumn
                {
                    get
                    {
                        if (viewCountColumn == null)
                        {
                            viewCountColumn = _refDiscussions.ClientBaseID + "-menu-views";
                        }
                        return viewCountColumn;
                    }
                    set
                    {
                        viewCountColumn = value;
                    }
                }


                /// <summary>
                /// Cache for NotifyColumn. It is null until read or set.
                /// </summary>
                string notifyColumn = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-notify".
                /// </summary>
                public string NotifyColumn
                {
                    get
                    {
                        if (notifyColumn == null)
                        {
                            notifyColumn = _refDiscussions.ClientBaseID + "-menu-notify";
                        }
                        return notifyColumn;
                    }
                    set
                    {
                        notifyColumn = value;
                    }
                }


                /// <summary>
                /// Cache for CategoryRow_level1, kept apart from titleLink_category_level1.
                /// </summary>
                string categoryRow_level1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-category-l1", identical by default to
                /// TitleLink_category_level1. Override one of them if the row and its link need
                /// different names.
                /// </summary>
                public string CategoryRow_level1
                {
                    get
                    {
                        if (categoryRow_level1 == null)
                        {
                            categoryRow_level1 = _refDiscussions.ClientBaseID + "-menu-category-l1";
                        }
                        return categoryRow_level1;
                    }
                    set
                    {
                        categoryRow_level1 = value;
                    }
                }


                /// <summary>
                /// Its backing field is declared just after this property. C# allows a member to be
                /// used before its declaration. Example: "d1" gives "d1-menu-standardList_table",
                /// which uses an underscore where the other menu names use hyphens.
                /// </summary>
                public string StandardListTable
                {
                    get
                    {
                        if (standardListTable == null)
                        {
                            standardListTable = _refDiscussions.ClientBaseID + "-menu-standardList_table";
                        }
                        return standardListTable;
                    }
                    set
                    {
                        standardListTable = value;
                    }
                }

                /// <summary>
                /// Backs StandardListTable above, not StandardListHeaderRow below. Each later field
                /// in MenuClass also belongs to the property just above it.
                /// </summary>
                string standardListTable = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-standardList_headerRow". Its cache is the field
                /// declared right after this property.
                /// </summary>
                public string StandardListHeaderRow
                {
                    get
                    {
                        if (standardListHeaderRow == null)
                        {
                            standardListHeaderRow = _refDiscussions.ClientBaseID + "-menu-standardList_headerRow";
                        }
                        return standardListHeaderRow;
                    }
                    set
                    {
                        standardListHeaderRow = value;
                    }
                }

                /// <summary>
                /// Backs StandardListHeaderRow above.
                /// </summary>
                string standardListHeaderRow = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-standardList_headerCell", built on first read.
                /// </summary>
                public string StandardListHeaderCell
                {
                    get
                    {
                        if (standardListHeaderCell == null)
                        {
                            standardListHeaderCell = _refDiscussions.ClientBaseID + "-menu-standardList_headerCell";
                        }
                        return standardListHeaderCell;
                    }
                    set
                    {
                        standardListHeaderCell = value;
                    }
                }

                /// <summary>
                /// Backs StandardListHeaderCell above.
                /// </summary>
                string standardListHeaderCell = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-standardList_itemRow". Its cache follows this
                /// property.
                /// </summary>
                public string StandardListItemRow
                {
                    get
                    {
                        if (standardListItemRow == null)
                        {
                            standardListItemRow = _refDiscussions.ClientBaseID + "-menu-standardList_itemRow";
                        }
                        return standardListItemRow;
                    }
                    set
                    {
                        standardListItemRow = value;
                    }
                }

                /// <summary>
                /// Backs StandardListItemRow above.
                /// </summary>
                string standardListItemRow = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-standardList_itemCell".
                /// </summary>
                public string StandardListItemCell
                {
                    get
                    {
                        if (standardListItemCell == null)
                        {
                            standardListItemCell = _refDiscussions.ClientBaseID + "-menu-standardList_itemCell";
                        }
                        return standardListItemCell;
                    }
                    set
                    {
                        standardListItemCell = value;
                    }
                }

                /// <summary>
                /// Backs StandardListItemCell above.
                /// </summary>
                string standardListItemCell = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-smart-itemRow", which returns to hyphens after
                /// "menu".
                /// </summary>
                public string SmartItemRow
                {
                    get
                    {
                        if (smartItemRow == null)
                        {
                            smartItemRow = _refDiscussions.ClientBaseID + "-menu-smart-itemRow";
                        }
                        return smartItemRow;
                    }
                    set
                    {
                        smartItemRow = value;
                    }
                }

                /// <summary>
                /// Backs SmartItemRow above.
                /// </summary>
                string smartItemRow = null;
                /// <summary>
                /// Example: "d1" gives "d1-menu-smart-itemRow-hover", the SmartItemRow name plus
                /// "-hover". Each is cached separately, so overriding SmartItemRow does not change
                /// this one.
                /// </summary>
                public string SmartItemRowHover
                {
                    get
                    {
                        if (smartItemRowHover == null)
                        {
                            smartItemRowHover = _refDiscussions.ClientBaseID + "-menu-smart-itemRow-hover";
                        }
                        return smartItemRowHover;
                    }
                    set
                    {
                        smartItemRowHover = value;
                    }
                }

                /// <summary>
                /// Backs SmartItemRowHover above. It is the last field in MenuClass.
                /// </summary>
                string smartItemRowHover = null;

            }
            #endregion


            #region Post
            /// <summary>
            /// Holds the names for a post's action links, vote results, timestamp, threaded
            /// parent-post parts, signature and emphasis. Each default has the form ClientBaseID +
            /// "-post-" + part, for example "d1-post-editLink".
            /// </summary>
            public class PostClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Keeps the owner. Each post name is built independently on its first read.
                /// </summary>
                public PostClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                /// <summary>
                /// Cache for EditLink. Null means the default is built on the next read.
                /// </summary>
                string editLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-editLink". A value set earlier is returned as is.
                /// </summary>
                public string EditLink
                {
                    get
                    {
                        if (editLink == null)
                        {
                            editLink = _refDiscussions.ClientBaseID + "-post-editLink";
                        }
                        return editLink;
                    }
                    set
                    {
                        editLink = value;
                    }
                }


                /// <summary>
                /// Cache for StickLink.
                /// </summary>
                string stickLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-stickLink", fixed at first read.
                /// </summary>
                public string StickLink
                {
                    get
                    {
                        if (stickLink == null)
                        {
                            stickLink = _refDiscussions.ClientBaseID + "-post-stickLink";
                        }
                        return stickLink;
                    }
                    set
                    {
                        stickLink = value;
                    }
                }


                /// <summary>
                /// Cache for DeleteLink.
                /// </summary>
                string deleteLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-deleteLink".
                /// </summary>
                public string DeleteLink
                {
                    get
                    {
                        if (deleteLink == null)
                        {
                            deleteLink = _refDiscussions.ClientBaseID + "-post-deleteLink";
                        }
                        return deleteLink;
                    }
                    set
                    {
                        deleteLink = value;
                    }
                }


                /// <summary>
                /// Cache for ReportLink.
                /// </summary>
                string reportLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-reportLink". Assigning null brings back this
                /// default.
                /// </summary>
                public string ReportLink
                {
                    get
                    {
                        if (reportLink == null)
                        {
                            reportLink = _refDiscussions.ClientBaseID + "-post-reportLink";
                        }
                        return reportLink;
                    }
                    set
                    {
                        reportLink = value;
                    }
                }


                /// <summary>
                /// Cache for ReplyLink.
                /// </summary>
                string replyLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-replyLink".
                /// </summary>
                public string ReplyLink
                {
                    get
                    {
                        if (replyLink == null)
                        {
                            replyLink = _refDiscussions.ClientBaseID + "-post-replyLink";
                        }
                        return replyLink;
                    }
                    set
                    {
                        replyLink = value;
                    }
                }


                /// <summary>
                /// Cache for VoteUpLink, separate from VoteDownLink so the two arrows can differ.
                /// </summary>
                string voteUpLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-voteUpLink".
                /// </summary>
                public string VoteUpLink
                {
                    get
                    {
                        if (voteUpLink == null)
                        {
                            voteUpLink = _refDiscussions.ClientBaseID + "-post-voteUpLink";
                        }
                        return voteUpLink;
                    }
                    set
                    {
                        voteUpLink = value;
                    }
                }


                /// <summary>
                /// Cache for VoteDownLink.
                /// </summary>
                string voteDownLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-voteDownLink".
                /// </summary>
                public string VoteDownLink
                {
                    get
                    {
                        if (voteDownLink == null)
                        {
                            voteDownLink = _refDiscussions.ClientBaseID + "-post-voteDownLink";
                        }
                        return voteDownLink;
                    }
                    set
                    {
                        voteDownLink = value;
                    }
                }


                /// <summary>
                /// Cache for the positive vote-result name. It is independent of the negative one.
                /// </summary>
                string voteResultPositive = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-voteResultPositive".
                /// </summary>
                public string VoteResultPositive
                {
                    get
                    {
                        if (voteResultPositive == null)
                        {
                            voteResultPositive = _refDiscussions.ClientBaseID + "-post-voteResultPositive";
                        }
                        return voteResultPositive;
                    }
                    set
                    {
                        voteResultPositive = value;
                    }
                }


                /// <summary>
                /// Cache for the negative vote-result name.
                /// </summary>
                string voteResultNegative = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-voteResultNegative".
                /// </summary>
                public string VoteResultNegative
                {
                    get
                    {
                        if (voteResultNegative == null)
                        {
                            voteResultNegative = _refDiscussions.ClientBaseID + "-post-voteResultNegative";
                        }
                        return voteResultNegative;
                    }
                    set
                    {
                        voteResultNegative = value;
                    }
                }


                /// <summary>
                /// Cache for Timestamp.
                /// </summary>
                string timestamp = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-timestamp", built on first read.
                /// </summary>
                public string Timestamp
                {
                    get
                    {
                        if (timestamp == null)
                        {
                            timestamp = _refDiscussions.ClientBaseID + "-post-timestamp";
                        }
                        return timestamp;
                    }
                    set
                    {
                        timestamp = value;
                    }
                }


                /// <summary>
                /// Cache for the threaded parent-post container name.
                /// </summary>
                string threadsParentPostContainer = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-threadsParentPostContainer". The username and body
                /// names below share the same "threadsParentPost" stem.
                /// </summary>
                public string ThreadsParentPostContainer
                {
                    get
                    {
                        if (threadsParentPostContainer == null)
                        {
                            threadsParentPostContainer = _refDiscussions.ClientBaseID + "-post-threadsParentPostContainer";
                        }
                        return threadsParentPostContainer;
                    }
                    set
                    {
                        threadsParentPostContainer = value;
                    }
                }


                /// <summary>
                /// Cache for the parent post's username name.
                /// </summary>
                string threadsParentPostUsername = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-threadsParentPostUsername".
                /// </summary>
                public string ThreadsParentPostUsername
                {
                    get
                    {
                        if (threadsParentPostUsername == null)
                        {
                            threadsParentPostUsername = _refDiscussions.ClientBaseID + "-post-threadsParentPostUsername";
                        }
                        return threadsParentPostUsername;
                    }
                    set
                    {
                        threadsParentPostUsername = value;
                    }
                }


                /// <summary>
                /// Cache for the parent post's body text name.
                /// </summary>
                string threadsParentPostBodyText = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-threadsParentPostBodyText".
                /// </summary>
                public string ThreadsParentPostBodyText
                {
                    get
                    {
                        if (threadsParentPostBodyText == null)
                        {
                            threadsParentPostBodyText = _refDiscussions.ClientBaseID + "-post-threadsParentPostBodyText";
                        }
                        return threadsParentPostBodyText;
                    }
                    set
                    {
                        threadsParentPostBodyText = value;
                    }
                }


                /// <summary>
                /// Cache for SignatureContainer.
                /// </summary>
                string signatureContainer = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-signatureContainer".
                /// </summary>
                public string SignatureContainer
                {
                    get
                    {
                        if (signatureContainer == null)
                        {
                            signatureContainer = _refDiscussions.ClientBaseID + "-post-signatureContainer";
                        }
                        return signatureContainer;
                    }
                    set
                    {
                        signatureContainer = value;
                    }
                }


                /// <summary>
                /// Cache for EmphasizePost. Its default suffix is shorter than the property name.
                /// </summary>
                string emphasizePost = null;
                /// <summary>
                /// Example: "d1" gives "d1-post-emphasize", without "Post".
                /// </summary>
                public string EmphasizePost
                {
                    get
                    {
                        if (emphasizePost == null)
                        {
                            emphasizePost = _refDiscussions.ClientBaseID + "-post-emphasize";
                        }
                        return emphasizePost;
                    }
                    set
                    {
                        emphasizePost = value;
                    }
                }
            }
            #endregion


            #region User
            /// <summary>
            /// Holds names for the login controls, user profile parts and personal-message link.
            /// Most defaults have the form ClientBaseID + "-user-" + part. The exception is
            /// PersonalMessagesLink, which uses "-header-". LoginErrorMessage is the only one with
            /// no setter.
            /// </summary>
            public class UserClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Stores the owner for building defaults lazily.
                /// </summary>
                public UserClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                


                /// <summary>
                /// Cache for the login controls row.
                /// </summary>
                string loginControlsRow = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-row". The other login names share the
                /// "-user-login-" stem.
                /// </summary>
                public string LoginControlsRow
                {
                    get
                    {
                        if (loginControlsRow == null)
                        {
                            loginControlsRow = _refDiscussions.ClientBaseID + "-user-login-row";
                        }
                        return loginControlsRow;
                    }
                    set
                    {
                        loginControlsRow = value;
                    }
                }


                /// <summary>
                /// Cache for the register link inside the login controls.
                /// </summary>
                string loginControlsRegisterLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-registerLink".
                /// </summary>
                public string LoginControlsRegisterLink
                {
                    get
                    {
                        if (loginControlsRegisterLink == null)
                        {
                            loginControlsRegisterLink = _refDiscussions.ClientBaseID + "-user-login-registerLink";
                        }
                        return loginControlsRegisterLink;
                    }
                    set
                    {
                        loginControlsRegisterLink = value;
                    }
                }


                /// <summary>
                /// Cache for the username textbox name.
                /// </summary>
                string loginControlsUsernameTextbox = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-username". The suffix omits "Textbox".
                /// </summary>
                public string LoginControlsUsernameTextbox
                {
                    get
                    {
                        if (loginControlsUsernameTextbox == null)
                        {
                            loginControlsUsernameTextbox = _refDiscussions.ClientBaseID + "-user-login-username";
                        }
                        return loginControlsUsernameTextbox;
                    }
                    set
                    {
                        loginControlsUsernameTextbox = value;
                    }
                }


                /// <summary>
                /// Cache for the password textbox name.
                /// </summary>
                string loginControlsPasswordTextbox = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-password".
                /// </summary>
                public string LoginControlsPasswordTextbox
                {
                    get
                    {
                        if (loginControlsPasswordTextbox == null)
                        {
                            loginControlsPasswordTextbox = _refDiscussions.ClientBaseID + "-user-login-password";
                        }
                        return loginControlsPasswordTextbox;
                    }
                    set
                    {
                        loginControlsPasswordTextbox = value;
                    }
                }


                /// <summary>
                /// Cache for the welcome label shown in the login controls.
                /// </summary>
                string loginControlsWelcomeLabel = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-welcomeLabel".
                /// </summary>
                public string LoginControlsWelcomeLabel
                {
                    get
                    {
                        if (loginControlsWelcomeLabel == null)
                        {
                            loginControlsWelcomeLabel = _refDiscussions.ClientBaseID + "-user-login-welcomeLabel";
                        }
                        return loginControlsWelcomeLabel;
                    }
                    set
                    {
                        loginControlsWelcomeLabel = value;
                    }
                }


                /// <summary>
                /// Cache for the welcome nickname name, which is separate from the general Nickname
                /// below.
                /// </summary>
                string loginControlsWelcomeNickname = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-login-welcomeNickname".
                /// </summary>
                public string LoginControlsWelcomeNickname
                {
                    get
                    {
                        if (loginControlsWelcomeNickname == null)
                        {
                            loginControlsWelcomeNickname = _refDiscussions.ClientBaseID + "-user-login-welcomeNickname";
                        }
                        return loginControlsWelcomeNickname;
                    }
                    set
                    {
                        loginControlsWelcomeNickname = value;
                    }
                }


                /// <summary>
                /// Cache for Nickname outside the login controls.
                /// </summary>
                string nickname = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-nickname".
                /// </summary>
                public string Nickname
                {
                    get
                    {
                        if (nickname == null)
                        {
                            nickname = _refDiscussions.ClientBaseID + "-user-nickname";
                        }
                        return nickname;
                    }
                    set
                    {
                        nickname = value;
                    }
                }


                /// <summary>
                /// Cache for Nickpic.
                /// </summary>
                string nickpic = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-nickpic", built on first read.
                /// </summary>
                public string Nickpic
                {
                    get
                    {
                        if (nickpic == null)
                        {
                            nickpic = _refDiscussions.ClientBaseID + "-user-nickpic";
                        }
                        return nickpic;
                    }
                    set
                    {
                        nickpic = value;
                    }
                }


                /// <summary>
                /// Cache for the send-personal-message link.
                /// </summary>
                string sendPersonalMessageLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-send-pm-link".
                /// </summary>
                public string SendPersonalMessageLink
                {
                    get
                    {
                        if (sendPersonalMessageLink == null)
                        {
                            sendPersonalMessageLink = _refDiscussions.ClientBaseID + "-user-send-pm-link";
                        }
                        return sendPersonalMessageLink;
                    }
                    set
                    {
                        sendPersonalMessageLink = value;
                    }
                }


                /// <summary>
                /// Cache for PropertyLabel, which pairs with PropertyValue.
                /// </summary>
                string propertyLabel = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-property-label".
                /// </summary>
                public string PropertyLabel
                {
                    get
                    {
                        if (propertyLabel == null)
                        {
                            propertyLabel = _refDiscussions.ClientBaseID + "-user-property-label";

                        }
                        return propertyLabel;
                    }
                    set
                    {
                        propertyLabel = value;
                    }
                }


                /// <summary>
                /// Cache for PropertyValue.
                /// </summary>
                string propertyValue = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-property-value".
                /// </summary>
                public string PropertyValue
                {
                    get
                    {
                        if (propertyValue == null)
                        {
                            propertyValue = _refDiscussions.ClientBaseID + "-user-property-value";
                        }
                        return propertyValue;
                    }
                    set
                    {
                        propertyValue = value;
                    }
                }


                /// <summary>
                /// Cache for ActivityMeter.
                /// </summary>
                string activityMeter = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-activityMeter".
                /// </summary>
                public string ActivityMeter
                {
                    get
                    {
                        if (activityMeter == null)
                        {
                            activityMeter = _refDiscussions.ClientBaseID + "-user-activityMeter";
                        }
                        return activityMeter;
                    }
                    set
                    {
                        activityMeter = value;
                    }
                }


                /// <summary>
                /// Cache for LoggedOutMessage.
                /// </summary>
                string loggedOutMessage = null;
                /// <summary>
                /// Example: "d1" gives "d1-user-loggedOutMessage". Assigning null restores it on
                /// the next read.
                /// </summary>
                public string LoggedOutMessage
                {
                    get
                    {
                        if (loggedOutMessage == null)
                        {
                            loggedOutMessage = _refDiscussions.ClientBaseID + "-user-loggedOutMessage";
                        }
                        return loggedOutMessage;
                    }
                    set
                    {
                        loggedOutMessage = value;
                    }
                }


                /// <summary>
                /// Cache for LoginErrorMessage. Only its getter ever writes to it.
                /// </summary>
                string loginErrorMessage = null;
                /// <summary>
                /// Has no setter, so this name is always the default built at first read, for
                /// example "d1-user-loginErrorMessage". If ClientBaseID changes after that read,
                /// the old prefix is kept.
                /// </summary>
                public string LoginErrorMessage
                {
                    get
                    {
                        if (loginErrorMessage == null)
                        {
                            loginErrorMessage = _refDiscussions.ClientBaseID + "-user-loginErrorMessage";
                        }
                        return loginErrorMessage;
                    }
                }


                /// <summary>
                /// Cache for PersonalMessagesLink.
                /// </summary>
                string personalMessagesLink = null;
                /// <summary>
                /// Unlike the other names in UserClass, the default uses the "-header-" segment.
                /// With "d1" it gives "d1-header-personalMessagesLink".
                /// </summary>
                public string PersonalMessagesLink
                {
                    get
                    {
                        if (personalMessagesLink == null)
                        {
                            personalMessagesLink = _refDiscussions.ClientBaseID + "-header-personalMessagesLink";
                        }
                        return personalMessagesLink;
                    }
                    set
                    {
                        personalMessagesLink = value;
                    }
                }
            }
            #endregion


            #region Home
            /// <summary>
            /// Holds the home page names. Each default has the form ClientBaseID + "-home-" + part.
            /// </summary>
            public class HomeClass
            {
                Discussions _refDiscussions;
                
                /// <summary>
                /// Stores the owner. The first read of each home name builds that name.
                /// </summary>
                public HomeClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }

                /// <summary>
                /// Cache for H1.
                /// </summary>
                string h1 = null;
                /// <summary>
                /// Example: "d1" gives "d1-home-h1".
                /// </summary>
                public string H1
                {
                    get
                    {
                        if (h1 == null)
                        {
                            h1 = _refDiscussions.ClientBaseID + "-home-h1";
                        }
                        return h1;
                    }
                    set
                    {
                        h1 = value;
                    }
                }


                /// <summary>
                /// Cache for H2, independent of H1.
                /// </summary>
                string h2 = null;
                /// <summary>
                /// Example: "d1" gives "d1-home-h2".
                /// </summary>
                public string H2
                {
                    get
                    {
                        if (h2 == null)
                        {
                            h2 = _refDiscussions.ClientBaseID + "-home-h2";
                        }
                        return h2;
                    }
                    set
                    {
                        h2 = value;
                    }
                }


                /// <summary>
                /// Cache for Description.
                /// </summary>
                string description = null;
                /// <summary>
                /// Example: "d1" gives "d1-home-description".
                /// </summary>
                public string Description
                {
                    get
                    {
                        if (description == null)
                        {
                            description = _refDiscussions.ClientBaseID + "-home-description";
                        }
                        return description;
                    }
                    set
                    {
                        description = value;
                    }
                }


                /// <summary>
                /// Cache for LoggedIn.
                /// </summary>
                string loggedIn = null;
                /// <summary>
                /// Example: "d1" gives "d1-home-loggedIn", fixed at first read.
                /// </summary>
                public string LoggedIn
                {
                    get
                    {
                        if (loggedIn == null)
                        {
                            loggedIn = _refDiscussions.ClientBaseID + "-home-loggedIn";
                        }
                        return loggedIn;
                    }
                    set
                    {
                        loggedIn = value;
                    }
                }
                

            }
            #endregion


            #region Personal Messages
            /// <summary>
            /// Holds the personal-message names. Defaults use the short "-pm-" segment, for example
            /// "d1-pm-backLink".
            /// </summary>
            public class PersonalMessagesClass
            {
                Discussions _refDiscussions;

                /// <summary>
                /// Keeps the owner for lazy default building.
                /// </summary>
                public PersonalMessagesClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }


                /// <summary>
                /// Cache for BackLink. It is null until read or set.
                /// </summary>
                private string _backLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-pm-backLink". An empty string set here is kept.
                /// </summary>
                public string BackLink
                {
                    get
                    {
                        if (_backLink == null)
                        {
                            _backLink = _refDiscussions.ClientBaseID + "-pm-backLink";
                        }
                        return _backLink;
                    }
                    set
                    {
                        _backLink = value;
                    }
                }


                /// <summary>
                /// Cache for TitleLink in the personal-messages area.
                /// </summary>
                private string _titleLink = null;
                /// <summary>
                /// Example: "d1" gives "d1-pm-titleLink". It is unrelated to the menu's TitleLink_*
                /// names.
                /// </summary>
                public string TitleLink
                {
                    get
                    {
                        if (_titleLink == null)
                        {
                            _titleLink = _refDiscussions.ClientBaseID + "-pm-titleLink";
                        }
                        return _titleLink;
                    }
                    set
                    {
                        _titleLink = value;
                    }
                }
            }
            #endregion


            #region Search
            public partial class SearchClass
            {
                /// <summary>
                /// Owner reference for building the search names' defaults.
                /// </summary>
                Discussions _refDiscussions;

                string _resultItem_link = null;
                string _resultItem_writtenBy = null;
                string _resultItem_body = null;
                string _resultItem_highlight = null;
                string _resultItem_row = null;
                string _resultItem_row_alternate = null;

                /// <summary>
                /// Stores the owner. The textbox names are built when each is first read.
                /// </summary>
                public SearchClass(Discussions pRefDiscussions)
                {
                    _refDiscussions = pRefDiscussions;
                }


                /// <summary>
                /// Cache for the front-page search textbox name.
                /// </summary>
                string _searchTextbox_frontPage = null;
                /// <summary>
                /// Example: "d1" gives "d1-search-textbox-frontpage", with the last part in lower
                /// case.
                /// </summary>
                public string SearchTextbox_frontPage
                {
                    get
                    {
                        if (_searchTextbox_frontPage == null)
                        {
                            _searchTextbox_frontPage = _refDiscussions.ClientBaseID + "-search-textbox-frontpage";
                        }
                        return _searchTextbox_frontPage;
                    }
                    set
                    {
                        _searchTextbox_frontPage = value;
                    }
                }

                /// <summary>
                /// Cache for the search-page textbox name. It is kept separate so the two search
                /// boxes can be styled apart.
                /// </summary>
                string _searchTextbox_searchPage = null;
                /// <summary>
                /// Example: "d1" gives "d1-search-textbox-searchpage". Assigning null restores this
                /// default on the next read.
                /// </summary>
                public string SearchTextbox_searchPage
                {
                    get
                    {
                        if (_searchTextbox_searchPage == null)
                        {
                            _searchTextbox_searchPage = _refDiscussions.ClientBaseID + "-search-textbox-searchpage";
                        }
                        return _searchTextbox_searchPage;
                    }
                    set
                    {
                        _searchTextbox_searchPage = value;
                    }
                }
            }
            #endregion
        }

    }
}
