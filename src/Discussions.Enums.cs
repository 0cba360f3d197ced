/*
 * Declares, inside the Discussions web control, the option sets that pair actions on discussions,
 * replies and categories with roles, plus layout, mode and licence type; the control's other parts
 * can refer to them by these nested names.
 */
using System.IO.IsolatedStorage;
using System.Timers;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Syvivik {
    #region Discussions

    public partial class Discussions : WebControl {
        #region Enums

        /// <summary>
        /// NotSet comes first, so it is 0 and is what an unassigned field of this type holds;
        /// Guests through Admins follow as 1 to 4.
        /// </summary>
        public enum DiscussionsCanBeAddedByEnum {
            NotSet,
            Guests,
            LoggedInUsers,
            Moderators,
            Admins
        }

        /// <summary>
        /// With no Guests member, LoggedInUsers is 1 here but 2 in the enums that list Guests, so
        /// casting between these enums by number mismatches roles.
        /// </summary>
        public enum DiscussionsCanBeDeletedByEnum {
            NotSet,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum DiscussionsCanBeEditedByEnum {
            NotSet,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum DiscussionsCanBeStickedByEnum {
            NotSet,
            LoggedInUsers,
            Moderators,
            Admins
        }

        /// <summary>
        /// No NotSet member: Standard is 0 and the default.
        /// </summary>
        public enum ForumLayoutEnum {
            Standard,
            Smart
        }

        public enum LicenseTypeEnum {
            NotSet,
            Trial,
            Developer,
            Enterprise
        }
        /// <summary>
        /// Forum is 0 and so the default mode.
        /// </summary>
        public enum ModeEnum {
            Forum,
            Comments
        }

        public enum RepliesCanBeAddedByEnum {
            NotSet,
            Guests,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum RepliesCanBeDeletedByEnum {
            NotSet,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum RepliesCanBeEditedByEnum {
            NotSet,
            LoggedInUsers,
            Moderators,
            Admins
        }

        /// <summary>
        /// Unlike the delete and edit enums for replies, this one includes Guests.
        /// </summary>
        public enum RepliesCanBeReportedByEnum {
            NotSet,
            Guests,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum RootCategoriesCanBeAddedByEnum {
            NotSet,
            Guests,
            LoggedInUsers,
            Moderators,
            Admins
        }

        public enum RootDiscussionsCanBeAddedByEnum {
            NotSet,
            Guests,
            LoggedInUsers,
            Moderators,
            Admins
        }

        #endregion
    }

    #endregion
}
