/*
 * Downloads a web page's comment feed, cuts it into Comment records and groups them by the
 * template tag in each top-level comment. RefreshComments chains DownloadComments, ParseComments
 * and FilterComments under a static lock and replaces the whole map; GetComments reads the map
 * under the same lock. The feed is HTML with backslash-escaped quotes and slashes, so every marker
 * searched for includes those backslashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using _Logger;

namespace GarsaNex.CloudTemplate
{
    public static class CommentManager
    {
        static object lockThis = new object();
        /// <summary>
        /// Keyed by the tag text including its hashes, such as "#12#"; null until the first
        /// RefreshComments completes.
        /// </summary>
        static Dictionary<string, List<Comment>> mapTemplateIdToComments;

        /// <summary>
        /// Download comments from the web page using webclient
        /// </summary>
        /// <returns></returns>
        static string DownloadComments()
        {
            string comments = string.Empty;
            try
            {
                // Environment.TickCount is appended as a query value so each request uses a
                // different URL.
                string url = "https://community.example/tools/os-optimization/comments?_=" + Environment.TickCount;
                CookieContainer cookieContainer = new CookieContainer();
                using (OSOT.CookieAwareWebClient wc = new OSOT.CookieAwareWebClient(cookieContainer))
                {
                    // Proxy Support
                    wc.Proxy = WebRequest.GetSystemWebProxy();

                    // The page is fetched first, sharing the cookie container, to obtain the CSRF
                    // token sent with the comments request.
                    string webpageContent = wc.DownloadString(@"https://community.example/tools/os-optimization");
                    // Matches a meta tag whose quotes are preceded by backslashes, as in the
                    // escaped page text, and captures the token value.
                    string regStr = "<meta name=\\\\\\\"csrf-token\\\\\\\" content=\\\\\\\"(.*?)\\\\\\\" />";
                    string csrfToken = Regex.Match(webpageContent, regStr).Groups[1].Value;

                    wc.Headers.Add("Referer", @"https://community.example/tools/os-optimization");
                    wc.Headers.Add("X-CSRF-Token", csrfToken);
                    wc.Headers.Add("X-Requested-With", "XMLHttpRequest");
                    wc.Method = "GET";
                    webpageContent = wc.DownloadString(url);
                    comments = webpageContent;
                }
                
            }
            catch (Exception e)
            {
                // Any failure is logged and shown to the user, and the empty string returned
                // becomes an empty list in ParseComments.
                Logger.Write(LogLevel.Error, "Get comments" + e.Message);
                System.Windows.MessageBox.Show(@"Connect to ""https://community.example/tools/os-optimization"" failed.",
                            "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return comments;
        }

        /// <summary>
        /// Parse comments from web page content
        /// </summary>
        /// <returns></returns>
        static List<Comment> ParseComments(string content)
        {
            // Each IndexOf starts where the previous field ended, so fields must appear in the
            // order level, id, photo, user, date, article; a missing marker makes IndexOf return
            // -1 and Substring or int.Parse throw, uncaught here.
            List<Comment> result = new List<Comment>();

            string regLevel = "<div class=\\'comment-level-";
            int levelStartIndex = content.IndexOf(regLevel);
            while (levelStartIndex != -1)
            {
                Comment commentNode = new Comment();

                string postfixController = " ";
                // The level runs from the class prefix to the next space: "comment-level-1 reply"
                // yields 1.
                int currentIndex = levelStartIndex + regLevel.Length;
                int postfixIndex = content.IndexOf(postfixController, currentIndex);
                string levelStr = content.Substring(currentIndex, postfixIndex - currentIndex);
                commentNode.Level = int.Parse(levelStr);

                string regId = " id=\\'comment_";
                string postfixId = "\\'";
                int idStartIndex = content.IndexOf(regId, postfixIndex);
                int idEndIndex = content.IndexOf(postfixId, idStartIndex + regId.Length);
                string idStr = content.Substring(idStartIndex + regId.Length, idEndIndex - idStartIndex - regId.Length);
                commentNode.Id = int.Parse(idStr);

                string regPhoto = "<img src=\\\"";
                string postfixPhoto = "\\\"";
                int photoStartIndex = content.IndexOf(regPhoto, idEndIndex);
                int photoEndIndex = content.IndexOf(postfixPhoto, photoStartIndex + regPhoto.Length);
                string photoStr = content.Substring(photoStartIndex + regPhoto.Length, photoEndIndex - photoStartIndex - regPhoto.Length);
                commentNode.Photo = photoStr;
                // Photo paths starting with "/flings" get the site host prepended; other values
                // are kept as found.
                if (commentNode.Photo.StartsWith("/flings"))
                {
                    commentNode.Photo = @"https://community.example" + commentNode.Photo;
                }

                string regUser = "<span>";
                string postfixUser = " &bull; ";
                int userStartIndex = content.IndexOf(regUser, photoEndIndex);
                int userEndIndex = content.IndexOf(postfixUser, userStartIndex + regUser.Length);
                // When the user name is not followed by " &bull; " with a trailing space, the
                // marker without it is tried, and the date starts after whichever matched.
                if (userEndIndex < 0)
                {
                    postfixUser = " &bull;";
                    userEndIndex = content.IndexOf(postfixUser, userStartIndex + regUser.Length);
                }
                string userStr = content.Substring(userStartIndex + regUser.Length, userEndIndex - userStartIndex - regUser.Length);
                commentNode.User = userStr;

                string regDate = "<\\/span>";
                int dateStartIndex = userEndIndex + postfixUser.Length;
                int dateEndIndex = content.IndexOf(regDate, dateStartIndex);
                string dateStr = content.Substring(dateStartIndex, dateEndIndex - dateStartIndex);
                commentNode.Date = dateStr;

                string regArti = "<article>";
                string postfixArti = "<\\/article>";
                // Paragraphs are searched only inside this article, so markers from later comments
                // are not picked up.
                int articleStartIndex = content.IndexOf(regArti, dateEndIndex);
                int articleContentIndex = articleStartIndex + regArti.Length;
                int articleEndIndex = content.IndexOf(postfixArti, articleContentIndex);
                string oneComment = content.Substring(articleContentIndex, articleEndIndex - articleContentIndex);

                // Parse comment content from <p> </p>
                string regCon = "<p>";
                string regCon2 = "<\\/p>";
                int contentStartIndex = oneComment.IndexOf(regCon);
                while (contentStartIndex != -1)
                {
                    int contentIndex = contentStartIndex + regCon.Length;
                    int contentEndIndex = oneComment.IndexOf(regCon2, contentIndex);
                    string tempComment = oneComment.Substring(contentIndex, contentEndIndex - contentIndex);

                    // Format comments
                    FormatComment(ref tempComment);

                    // Content starts null and paragraphs are appended with no separator; a comment
                    // without paragraphs keeps null Content.
                    commentNode.Content += tempComment;
                    contentStartIndex = oneComment.IndexOf(regCon, contentEndIndex);
                }

                result.Add(commentNode);

                // Searching resumes after the article end, past this comment.
                levelStartIndex = content.IndexOf(regLevel, articleEndIndex);
            }
            return result;
        }

        /// <summary>
        /// Format the comment with special tag filter
        /// </summary>
        /// <param name="tempComment"></param>
        static void FormatComment(ref string tempComment)
        {
            // Turns escaped text back into plain text: literal "\n" becomes a newline, escaped
            // quotes are restored before backslash pairs collapse, line-break tags go, and anchor
            // tags are removed while their text stays.
            tempComment = tempComment.Replace("\\n", "\n");
            tempComment = tempComment.Replace("<br />", "");
            tempComment = tempComment.Replace("\\\"", "\"");
            tempComment = tempComment.Replace("\\\'", "'");
            tempComment = tempComment.Replace("\\\\", "\\");
            tempComment = Regex.Replace(tempComment, "<a .*?>", "");
            tempComment = tempComment.Replace("<\\/a>", "");
        }

        /// <summary>
        /// Returns the suffix index, or -1 if either marker is missing, with info left empty; src
        /// "a[x]b", prefix "[", suffix "]", start 0 sets info to "x" and returns 3.
        /// </summary>
        static int SubInfo(string src, string prefix, string suffix, int startIndex, out string info)
        {
            info = string.Empty;
            int tempIndex = src.IndexOf(prefix, startIndex);
            if (tempIndex != -1)
            {
                int infoStartIndex = tempIndex + prefix.Length;
                tempIndex = src.IndexOf(suffix, infoStartIndex);
                if (tempIndex != -1)
                {
                    info = src.Substring(infoStartIndex, tempIndex - infoStartIndex);
                }
            }
            return tempIndex;
        }

        /// <summary>
        /// Only level-0 comments start a group; each takes along the consecutive following comments
        /// with a higher level as its replies.
        /// </summary>
        static Dictionary<string, List<Comment>> FilterComments(List<Comment> comments)
        {
            Dictionary<string, List<Comment>> result = new Dictionary<string, List<Comment>>();

            foreach (Comment commentItem in comments)
            {
                if (commentItem.Level == 0)
                {
                    // This is parent comment, filter the matching template ID
                    string content = commentItem.Content ?? string.Empty;
                    // Top-level comments without a "#digits#" tag are dropped with their replies;
                    // the greedy leading ".*" captures the last tag on the first line holding one,
                    // so "see #12# and #34#" yields "#34#".
                    string templateIdReg = ".*(#\\d+#).*";
                    if (Regex.IsMatch(content, templateIdReg))
                    {
                        string templateId = Regex.Match(content, templateIdReg).Groups[1].Value;
                        // Several top-level comments with the same tag share one list, in feed
                        // order.
                        List<Comment> oneTemplateComments = result.ContainsKey(templateId) ? result[templateId] : new List<Comment>();
                        oneTemplateComments.Add(commentItem);

                        int index = comments.IndexOf(commentItem);
                        int nextIndex = index + 1;
                        while (nextIndex < comments.Count)
                        {
                            Comment nextComment = comments[nextIndex];
                            // The next comment at level 0 or below ends the replies.
                            if (nextComment.Level <= commentItem.Level)
                            {
                                // All sub comments have been added, break
                                break;
                            }

                            oneTemplateComments.Add(nextComment);
                            nextIndex++;
                        }

                        result[templateId] = oneTemplateComments;
                    }
                }
            }

            return result;
        }

        public static void RefreshComments()
        {
            lock (lockThis)
            {
                // A failed download yields an empty map that still replaces earlier comments; an
                // exception from ParseComments leaves the earlier map in place.
                List<Comment> comments = ParseComments(DownloadComments());
                mapTemplateIdToComments = FilterComments(comments);
            }
        }

        internal static IEnumerable<Comment> GetComments(string templateId)
        {
            lock (lockThis)
            {
                // Returns the stored list itself, or an empty sequence before the first refresh or
                // for an unknown id; ids include the hashes, for example "#12#".
                if (mapTemplateIdToComments != null && mapTemplateIdToComments.ContainsKey(templateId))
                {
                    return mapTemplateIdToComments[templateId];
                }
                else
                {
                    return Enumerable.Empty<Comment>();
                }
            }
        }
    }
}
