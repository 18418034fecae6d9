/*
 * Wraps a template web service: each public method builds a path under the base URL and passes it
 * to DoRequest, which sends a GET, or a POST with a JSON body, through WebClient and parses the
 * JSON reply into the requested type with Json.NET. List throws when the parsed reply is null,
 * Download turns null into null content and GetChangeLog turns it into an empty string, while the
 * remaining methods return the parsed value as is. Errors raised by WebClient reach the caller
 * unchanged.
 */
namespace OSOT.CloudTemplate
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json;

    public class CloudTemplateRepositoryImpl : ICloudTemplateRepository
    {
        string url;

        /// <summary>
        /// Removes at most one trailing slash, so 'base/' becomes 'base' and paths that begin with
        /// '/' join with a single slash; a null url throws here.
        /// </summary>
        public CloudTemplateRepositoryImpl(string url)
        {
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            this.url = url;
        }

        public List<TemplateInfo> List(ListFilter filter)
        {
            string context = "/list";
            if (filter != null)
            {
                // Example: publisher 'A', sortBy null, os 'w10' and 'w11', and keyword 'x y' give
                // '?publisher=A&sortBy=&os=w10,w11&keyword=x%20y'; only keyword is escaped.
                string filterStr = "?publisher=" + (filter.publisher == null? "": filter.publisher) +
                    "&sortBy=" + (filter.sortBy == null ? "" : filter.sortBy) +
                    "&os=";

                string osStr = "";
                foreach (string val in filter.os)
                {
                    if (osStr.Length > 0) osStr += ",";
                    osStr += val;
                }
                filterStr += osStr;

                filterStr += "&keyword=" + (filter.keyword == null ? "" : Uri.EscapeDataString(filter.keyword));
                context += filterStr;
            }

            List<TemplateInfo> tmpInfo = DoRequest<List<TemplateInfo>>(context);
            if (tmpInfo == null)
            {
                throw new Exception("Request failed.");
            }
            return tmpInfo;
        }

        public int Update(TemplateInfo t)
        {
            return DoRequest<int>("/update", t);
        }

        public string Download(string id)
        {
            TemplateData tmp = DoRequest<TemplateData>("/download?id=" + id);
            return (tmp == null)? null: tmp.content;
        }

        public bool Like(string id)
        {
            return DoRequest<bool>("/like?id=" + id);
        }

        public bool Unlike(string id)
        {
            return DoRequest<bool>("/unlike?id=" + id);
        }

        public List<string> GetLikedIds()
        {
            return DoRequest<List<string>>("/likedIds");
        }

        public List<String> GetRepositories()
        {
            return DoRequest<List<String>>("/repository");
        }
        public string GetChangeLog(string id)
        {
            string tmpInfo = DoRequest<string>("/changelog/" + id);
            return(tmpInfo == null)? String.Empty: tmpInfo;
        }

        private T DoRequest<T>(String context)
        {
            return DoRequest<T>(context, null);
        }

        private T DoRequest<T>(String context, Object body)
        {
            string request = this.url + context;
            string resultStr = null;

            using (WebClient webClient = new WebClient())
            {
                if (body != null)
                {
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    string json = JsonConvert.SerializeObject(body);
                    resultStr = webClient.UploadString(request, "POST", json);
                }
                else
                {
                    resultStr = webClient.DownloadString(request);
                }
            }
            // A null reply gives default(T): null for lists and strings, false for bool, 0 for
            // int.
            if (resultStr == null)
                return default(T);
            // Turns the text back into bytes with the system default code page and reads them as
            // UTF-8, so a reply that was decoded with the default encoding is read again as UTF-8
            // before parsing.
            var utf8Bytes = Encoding.Default.GetBytes(resultStr);
            resultStr = Encoding.UTF8.GetString(utf8Bytes);
            return JsonConvert.DeserializeObject<T>(resultStr);
        }
    }
}
