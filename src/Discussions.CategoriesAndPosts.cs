/*
 * Builds the data behind a discussion forum control: category tables with calculated statistics,
 * post lists with vote counts, parent chains and reply subtrees, plus helpers for plain HTTP GET
 * and POST and for sharing a post through a Facebook page. All database reads go through the
 * shared dbCommand object, and each public or top-level method calls dbCommand.End once its
 * queries are done, including after every query of a recursive walk. Category tables get an ID
 * primary key before their calculated columns are filled, and post tables get one so that
 * Rows.Find can look up posts by ID. The full category hierarchy is kept in
 * _dtFullCategoryHierarchy after it is first built.
 */
using System;
using System.Data;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Security;
using System.Net;
using System.Text;
using System.IO;
using System.Web.UI.HtmlControls;

namespace Syvivik
{
    public partial class Discussions : System.Web.UI.WebControls.WebControl
    {
        #region "Custom Methods"

        private void UseBuiltinFacebookApp(int pPostID, QueryString pQueryString)
        {
            //Facebook will scrape the data from the current page
            //but we want to share specific info about a certain post/reply, so we build our own page

            //Get the discussion and post data for the post I want to share, then
            //ready the page to be shared through Facebook
            int discussionID = (int)dbCommand.ExecuteScalar("SELECT DiscussionID FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID);
            string discussionTitle = (string)dbCommand.ExecuteScalar("SELECT Title FROM Syvivik_Discussions_Discussions WHERE ID = " + discussionID);
            string postBody = (string)dbCommand.ExecuteScalar("SELECT Body FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID);
            dbCommand.End();

            string imageUrl = this.mlImageUrls.Miscellaneous.DiscussionsLogo;
            //if the image url is not the full path, make it the full path, otherwise facebook will not find the image
            if (!imageUrl.ToLower().StartsWith("http"))
            {
                string authority = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                imageUrl = authority + this.mlImageUrls.Miscellaneous.DiscussionsLogo;
            }

            //Get the link to that post
            string fbLink = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority)
                + HttpContext.Current.Request.Url.AbsolutePath + "?ml-d-did=" + discussionID + "&ml-d-mpids=" + pPostID;
            fbLink = HttpContext.Current.Server.UrlEncode(fbLink);

            //current page
            string urlClientCallingPage = HttpContext.Current.Request.Url.AbsoluteUri.Split('?')[0] + pQueryString.ToString();

            //Facebook shared page
            QueryString qs = QueryString.FromCurrent(); // Get the current query string
            qs.Add("urlClientCallingPage", HttpContext.Current.Server.UrlEncode(urlClientCallingPage));
            qs.Add("fbCaption", HttpContext.Current.Server.UrlEncode(discussionTitle));
            qs.Add("fbName", HttpContext.Current.Server.UrlEncode(this.mlForumName));
            qs.Add("fbPicture", HttpContext.Current.Server.UrlEncode(imageUrl));
            qs.Add("fbLink", HttpContext.Current.Server.UrlEncode(fbLink));
            // An empty tag array is passed to Utils.StripTags to produce the message text from the
            // post body.
            qs.Add("fbMessage", HttpContext.Current.Server.UrlEncode(Utils.StripTags(postBody, new string[0])));

            // Passing true ends the current response, so nothing in this request runs after the
            // redirect.
            HttpContext.Current.Response.Redirect("http://syvivik.example/discussions/support/facebook.aspx" + qs.ToString(), true);
        }

        /// <summary>
        /// Sends pPostData as a UTF-8 form-encoded POST body and returns the whole response body as
        /// a string.
        /// </summary>
        private string HttpPost(string pUrl, string pPostData)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pUrl);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Method = "POST";

            byte[] requestBytes = Encoding.UTF8.GetBytes(pPostData);

            // The body is written and the request stream closed before GetResponse, and this step
            // sits outside the try, so its errors propagate unchanged.
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(requestBytes, 0, requestBytes.Length);
            requestStream.Close();

            Stream responseStream = null;
            StreamReader responseReader = null;
            string responseText = "";
            try
            {

                WebResponse responseObject = webRequest.GetResponse();

                responseStream = responseObject.GetResponseStream();
                responseReader = new StreamReader(responseStream);
                responseText = responseReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Errors while getting or reading the response are rethrown as a new Exception
                // whose message is "Could not post. " followed by the original message.
                throw new Exception("Could not post. " + ex.Message);
            }
            finally
            {
                // responseReader is created right after responseStream is set, so checking the
                // stream guards both closes.
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseReader.Close();
                }
            }

            return responseText;
        }

        /// <summary>
        /// Performs a GET and returns the response body, or an empty string if the request fails.
        /// </summary>
        private string RequestResponse(string pUrl)
        {
            HttpWebRequest request = WebRequest.Create(pUrl) as HttpWebRequest;
            request.Method = "GET";
            // Disables the Expect: 100-continue handshake on the service point used for this URL.
            request.ServicePoint.Expect100Continue = false;
            // The timeout is in milliseconds, so the request gives up after 20 seconds.
            request.Timeout = 20000;

            //GET RESPONSE 
            Stream responseStream = null;
            StreamReader responseReader = null;
            string responseText = "";
            try
            {
                WebResponse responseObject = request.GetResponse();
                responseStream = responseObject.GetResponseStream();
                responseReader = new StreamReader(responseStream);
                responseText = responseReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                ((Page)HttpContext.Current.Handler).Response.Write("<br /><br />ERROR : " + ex.Message);
            }
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseReader.Close();
                }
            }

            return responseText;
        }
        #region "GET CATEGORIES"


        /// <summary>
        /// Returns only the direct children of pCategoryID, ordered by SortOrder, with the
        /// statistics columns added.
        /// </summary>
        public DataTable GetCategories(int pCategoryID)
        {
            DataTable dtCategories = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Categories WHERE PID = " + pCategoryID + " ORDER BY SortOrder");
            dbCommand.End();

            //Set the PK
            dtCategories.PrimaryKey = new DataColumn[] { dtCategories.Columns["ID"] };

            //Set the calculated columns
            GetCategories_setCalculatedColumns(dtCategories);

            return dtCategories;
        }

        /// <summary>
        /// Builds a flat table in which each category is followed by all its descendants
        /// depth-first, with a Level column giving depth (root 0, child 1, grandchild 2).
        /// </summary>
        public DataTable GetCategoryHierarchy(int pCategoryID)
        {
            //If we request the full hierarchy, we don't want to use the db until there is new data, therefore this cache mechanism
            if (pCategoryID == 0 && _dtFullCategoryHierarchy != null)
            {
                return _dtFullCategoryHierarchy;
            }


            DataTable dtCategories = null;

            if (pCategoryID == 0)
            {
                // COALESCE(PID, 0) = 0 treats a NULL parent like 0, so top-level categories are
                // found whether their PID is NULL or 0.
                dtCategories = dbCommand.FillDataTable("SELECT *, 0 AS Level FROM Syvivik_Discussions_Categories WHERE COALESCE(PID, 0) = " + pCategoryID + " ORDER BY SortOrder");
            }
            else
            {
                // For a specific category the walk starts at that category itself, so it becomes
                // the single root at Level 0.
                dtCategories = dbCommand.FillDataTable("SELECT *, 0 AS Level FROM Syvivik_Discussions_Categories WHERE ID = " + pCategoryID);
            }

            // Clone copies the columns, including Level, without the rows, so ImportRow can add
            // rows in hierarchy order.
            DataTable dtCategoryHierarchy = dtCategories.Clone();

            foreach (DataRow dr in dtCategories.Rows)
            {
                dtCategoryHierarchy.ImportRow(dr);

                // Importing the parent before recursing keeps parents ahead of their children; for
                // roots 1 and 5 where 1 has child 3, the order is 1, 3, 5.
                GetCategories_recursive(dtCategoryHierarchy, dtCategories, (int)dr["ID"], 0);
            }

            dbCommand.End();

            //Set the PK
            dtCategoryHierarchy.PrimaryKey = new DataColumn[] { dtCategoryHierarchy.Columns["ID"] };

            GetCategories_setCalculatedColumns(dtCategoryHierarchy);

            // The calculated columns are already added by this point, so the cached table is
            // returned with its statistics as of the first build.
            if (pCategoryID == 0)
            {
                _dtFullCategoryHierarchy = dtCategoryHierarchy;
            }

            return dtCategoryHierarchy;
        }

        /// <summary>
        /// Queries the children of pParentID one level at a time, stamping each with Level equal to
        /// the parent's level plus one and recursing into each child before the next sibling.
        /// </summary>
        private void GetCategories_recursive(DataTable pdtCategoryHierarchy, DataTable pdtCategories, int pParentID, int pParentLevel)
        {
            int currentLevel = pParentLevel + 1;

            DataTable dtChildCategories = dbCommand.FillDataTable("SELECT *, " + currentLevel + " AS Level FROM Syvivik_Discussions_Categories WHERE PID = " + pParentID + " ORDER BY SortOrder");
            foreach (DataRow drCategory in dtChildCategories.Rows)
            {
                pdtCategoryHierarchy.ImportRow(drCategory);

                GetCategories_recursive(pdtCategoryHierarchy, pdtCategories, (int)drCategory["ID"], currentLevel);
            }
        }


        /// <summary>
        /// Adds six statistics columns to pdtCategories and fills them per category; ID, PID,
        /// discussion and post lists are loaded once up front and filtered in memory.
        /// </summary>
        private void GetCategories_setCalculatedColumns(DataTable pdtCategories)
        {
            //RETRIEVE DATA
            DataTable dtAllCategories = dbCommand.FillDataTable("SELECT ID, PID FROM Syvivik_Discussions_Categories");
            DataTable dtAllDiscussions = dbCommand.FillDataTable("SELECT ID, CategoryID FROM Syvivik_Discussions_Discussions");
            DataTable dtAllPosts = dbCommand.FillDataTable("SELECT ID, CategoryID, UserID, Timestamp, IsDiscussionStart FROM Syvivik_Discussions_Posts");
            dbCommand.End();

            //DECLARE CALCULATED COLUMNS
            pdtCategories.Columns.Add(new DataColumn("DiscussionCount", Type.GetType("System.Int32")));
            pdtCategories.Columns.Add(new DataColumn("PostCount", Type.GetType("System.Int32")));
            pdtCategories.Columns.Add(new DataColumn("IsOpen", Type.GetType("System.Boolean")));
            pdtCategories.Columns.Add(new DataColumn("DateLastReply", Type.GetType("System.DateTime")));
            pdtCategories.Columns.Add(new DataColumn("NicknameLastReply", Type.GetType("System.String")));
            pdtCategories.Columns.Add(new DataColumn("NewReplyCount", Type.GetType("System.Int32")));


            //CALCULATE
            foreach (DataRow drCategory in pdtCategories.Rows)
            {
                int iCategoryID = (int)drCategory["ID"];
                // The IDs returned by Utils.GetSubHierarchy for this category become a
                // comma-separated list such as "4,7,9" for the IN filters below.
                DataTable dtSubHierarchyFlat = Utils.GetSubHierarchy(dtAllCategories, iCategoryID, "ID", "PID", "ID");

                string strCategoryIds = "";
                foreach (DataRow drInner in dtSubHierarchyFlat.Rows)
                {
                    if (strCategoryIds != "")
                        strCategoryIds += ",";
                    strCategoryIds += (int)drInner["ID"];
                }

                DataRow[] drDiscussions = dtAllDiscussions.Select("CategoryID IN (" + strCategoryIds + ")");
                DataRow[] drPosts = dtAllPosts.Select("CategoryID IN (" + strCategoryIds + ")");

                // New replies are posts in the same categories that are newer than the user's last
                // logon and not written by the user; the logon time is placed into the filter as a
                // quoted string.
                DataRow[] drNewPosts = dtAllPosts.Select("CategoryID IN (" + strCategoryIds + ") AND Timestamp > '" + this.dUser.LastLogon + "' AND UserID <> " + this.dUser.UserID);


                //Calculated values
                drCategory["DiscussionCount"] = drDiscussions.Length;
                // One post per discussion is subtracted from the total, so 3 discussions holding
                // 10 posts give a PostCount of 7.
                drCategory["PostCount"] = drPosts.Length - drDiscussions.Length;
                // IsOpen is set to false for every category in this loop.
                drCategory["IsOpen"] = false;

                //the last reply, we need to JOIN
                string strSql = "SELECT p.*, u.Nickname AS MemberNickname";
                strSql += " FROM Syvivik_Discussions_Posts AS p";
                strSql += " LEFT JOIN Syvivik_Discussions_DUser AS u ON p.UserID = u.ID";
                // The last reply is the post with the highest ID in this category's own rows only,
                // without its subcategories.
                strSql += " WHERE p.ID IN (SELECT MAX(ID) FROM Syvivik_Discussions_Posts WHERE CategoryID = " + iCategoryID + ")";
                DataTable dtDiscussionStats = dbCommand.FillDataTable(strSql);

                if (dtDiscussionStats.Rows.Count > 0)
                {

                    DataRow drDiscussionStats = dtDiscussionStats.Rows[0];

                    string nicknameLastReply = null;
                    // The member nickname from the join wins; the post's own Nickname column is
                    // the fallback, and if both are NULL the column is set to DBNull.
                    if (!drDiscussionStats.IsNull("MemberNickname"))
                    {
                        nicknameLastReply = (string)drDiscussionStats["MemberNickname"];
                    }
                    else
                    {
                        if (!drDiscussionStats.IsNull("Nickname"))
                        {
                            nicknameLastReply = (string)drDiscussionStats["Nickname"];
                        }
                    }


                    // A NULL timestamp becomes DateTime.MinValue; categories with no posts skip
                    // this block and keep NULL in both last-reply columns.
                    DateTime dateLastReply = drDiscussionStats.IsNull("Timestamp") ? DateTime.MinValue : (DateTime)drDiscussionStats["Timestamp"];

                    drCategory["NicknameLastReply"] = nicknameLastReply != null ? (object)nicknameLastReply : DBNull.Value;
                    drCategory["DateLastReply"] = dateLastReply;
                }

                drCategory["NewReplyCount"] = drNewPosts.Length;


            }

        }



        /// <summary>
        /// Adds the direct sub-item, discussion and post counts for pMenuIDRecursive to pdrToSet
        /// and then recurses into each sub-item, so the totals on that one row cover the whole
        /// subtree; the three count columns must already hold integers before the first call.
        /// </summary>
        private void GetCategories_setCalculatedColumns_recursive(DataTable pdtCategories, DataRow pdrToSet, DataTable pdtPosts, int pMenuIDRecursive)
        {
            DataRow[] drsSubItems = pdtCategories.Select("PID = " + pMenuIDRecursive);
            DataRow[] drsSubDiscussions = pdtCategories.Select("PID = " + pMenuIDRecursive + " AND ForumMenuTypeID = 2");
            DataRow[] drsSubPosts = pdtPosts.Select("ForumMenuID = " + pMenuIDRecursive);

            DataRow drCurrentItem = pdtCategories.Rows.Find(pMenuIDRecursive);

            pdrToSet["SubItemCount"] = (int)pdrToSet["SubItemCount"] + drsSubItems.Length;
            pdrToSet["DiscussionCount"] = (int)pdrToSet["DiscussionCount"] + drsSubDiscussions.Length;
            pdrToSet["PostCount"] = (int)pdrToSet["PostCount"] + drsSubPosts.Length;

            for (int i = 0; i < drsSubItems.Length; i++)
            {
                DataRow drRow = drsSubItems[i];
                int iMenuIDRecursive = (int)drRow["ID"];
                GetCategories_setCalculatedColumns_recursive(pdtCategories, pdrToSet, pdtPosts, iMenuIDRecursive);
            }
        }




        #endregion

        #region "GET POSTS"

        private DataTable GetPosts(int pDiscussionID)
        {
            // Posts come back in Timestamp order, with the author's current nickname and signature
            // joined in as RealNickname and Signature.
            string strSql = "SELECT p.*, u.Nickname AS RealNickname, u.Signature FROM Syvivik_Discussions_Posts AS p"
                + " LEFT JOIN Syvivik_Discussions_DUser AS u ON p.UserID = u.ID"
                + " WHERE p.DiscussionID = " + pDiscussionID + " ORDER BY Timestamp";
            DataTable dtPosts = dbCommand.FillDataTable(strSql);

            //Votes
            strSql = "SELECT v.* FROM Syvivik_Discussions_Votes AS v"
                + " INNER JOIN Syvivik_Discussions_Posts AS p ON v.PostID = p.ID"
                + " WHERE p.DiscussionID = " + pDiscussionID;
            DataTable dtVotes = dbCommand.FillDataTable(strSql);

            dbCommand.End();

            //PK
            dtPosts.PrimaryKey = new DataColumn[] { dtPosts.Columns["ID"] };

            //CALCULATED columns
            dtPosts.Columns.Add(new DataColumn("VotesUp", Type.GetType("System.Int32")));
            dtPosts.Columns.Add(new DataColumn("VotesDown", Type.GetType("System.Int32")));

            foreach (DataRow dr in dtPosts.Rows)
            {
                // UpDown 1 counts as an up vote and 0 as a down vote; a post with votes 1, 1, 0
                // gets VotesUp 2 and VotesDown 1.
                DataRow[] drHitsUp = dtVotes.Select("PostID = " + (int)dr["ID"] + " AND UpDown = 1");
                DataRow[] drHitsDown = dtVotes.Select("PostID = " + (int)dr["ID"] + " AND UpDown = 0");
                dr["VotesUp"] = drHitsUp.Length;
                dr["VotesDown"] = drHitsDown.Length;
            }

            return dtPosts;
        }


        private DataTable GetPost(int pPostID)
        {
            string strSql = "SELECT * FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID;
            DataTable dtPosts = dbCommand.FillDataTable(strSql);
            dbCommand.End();
            return dtPosts;
        }


        /// <summary>
        /// Walks the PID chain upward from pPostID, nearest parent first, leaving out the post
        /// itself; pdtPosts needs an ID primary key and must hold every ancestor.
        /// </summary>
        private DataTable GetParentPosts(DataTable pdtPosts, int pPostID)
        {
            DataTable dtParentPosts = pdtPosts.Clone();

            //start from the parent of the given post
            DataRow drCurrentPost = pdtPosts.Rows.Find(pPostID);

            // A NULL or 0 PID ends the walk; for post 9 with PID 4, post 4 with PID 1 and post 1
            // with NULL, the result holds rows 4 then 1.
            int pid = drCurrentPost.IsNull("PID") ? 0 : (int)drCurrentPost["PID"];

            while (pid > 0)
            {
                DataRow drNewRow = dtParentPosts.NewRow();
                // ItemArray copies the values into a new row of the cloned table, since a row
                // cannot belong to two tables.
                drNewRow.ItemArray = pdtPosts.Rows.Find(pid).ItemArray;
                dtParentPosts.Rows.Add(drNewRow);

                pid = drNewRow.IsNull("PID") ? 0 : (int)drNewRow["PID"];
            }

            return dtParentPosts;
        }


        /// <summary>
        /// Returns the post itself as the first row, followed by every reply below it in
        /// depth-first order.
        /// </summary>
        private DataTable GetPostHierarchy(int pPostID)
        {
            DataTable dtPostHierarchy = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Posts WHERE ID = " + pPostID);

            //get all child posts of current post
            GetPostHierarchy_recursive(dtPostHierarchy, pPostID);
            dbCommand.End();

            return dtPostHierarchy;
        }

        /// <summary>
        /// Each child row is imported and then its own replies are fetched before the next sibling,
        /// one query per post in the subtree.
        /// </summary>
        private void GetPostHierarchy_recursive(DataTable dtPostHierarchy, int pPostID)
        {
            DataTable dtChildPosts = dbCommand.FillDataTable("SELECT * FROM Syvivik_Discussions_Posts WHERE PID = " + pPostID);
            foreach (DataRow drPost in dtChildPosts.Rows)
            {
                dtPostHierarchy.ImportRow(drPost);
                int iPostID = (int)drPost["ID"];
                GetPostHierarchy_recursive(dtPostHierarchy, iPostID);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Creates the CssClasses instance for this control on first access and returns the same
        /// instance afterwards.
        /// </summary>
        public CssClasses mlCssClasses
        {
            get
            {
                if (_cssClasses == null)
                {
                    _cssClasses = new CssClasses(this);
                }
                return _cssClasses;
            }
        }
    }
}
