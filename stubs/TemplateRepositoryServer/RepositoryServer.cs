// Stand-in for the public template repository server: not the real service. A small HTTP server
// on 127.0.0.1 that speaks the protocol of OSOT/CloudTemplate/CloudTemplateRepositoryImpl.cs and
// keeps its templates and likes as JSON files in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using GarsaNex.CloudTemplate;
using Newtonsoft.Json;
using OSOT.CloudTemplate;

namespace TemplateRepositoryServer
{
    /// <summary>
    /// Answers requests one at a time on a background thread. Start opens the listener and begins
    /// the loop. For each request, the loop chooses the handler from the last path segment while
    /// holding one lock, then writes the result as JSON, or the exception message with status 400.
    /// Templates and likes are read from templates.json and likes.json at construction and written
    /// back after every change, so a restart keeps downloads, likes and published versions. A like
    /// is stored per template id and caller IP, so a second like from the same address returns
    /// false. Dispose closes the listener, which ends the loop.
    /// </summary>
    public class RepositoryServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly List<string> _otherRepositories;
        private readonly object _lock = new object();
        private List<TemplateInfo> _templates;
        private List<LikeRecord> _likes;
        private Thread _thread;

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Serves http://127.0.0.1:port/ from the data folder; the repository list it reports is
        /// its own address followed by the others given.
        /// </summary>
        public RepositoryServer(int port, string dataFolder, IEnumerable<string> otherRepositories)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _dataFolder = dataFolder;
            _otherRepositories = otherRepositories.ToList();
            Directory.CreateDirectory(dataFolder);
            _templates = Load<List<TemplateInfo>>("templates.json") ?? new List<TemplateInfo>();
            _likes = Load<List<LikeRecord>>("likes.json") ?? new List<LikeRecord>();
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                object answer;
                int status = 200;
                try
                {
                    lock (_lock)
                    {
                        answer = Answer(context.Request);
                    }
                }
                catch (Exception e)
                {
                    status = 400;
                    answer = e.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string id = request.QueryString["id"];
            TemplateInfo template = Find(id);
            string caller = request.RemoteEndPoint.Address.ToString();
            switch (path.Split('/').Last())
            {
                case "list":
                    return List(request.QueryString["publisher"], request.QueryString["sortBy"], request.QueryString["os"], request.QueryString["keyword"]);
                case "download":
                    if (template == null)
                    {
                        return null;
                    }
                    template.NumDownload++;
                    Save("templates.json", _templates);
                    return new TemplateData { id = template.Id, content = template.Content };
                case "like":
                    if (template == null || _likes.Any(l => l.Id == id && l.Ip == caller))
                    {
                        return false;
                    }
                    _likes.Add(new LikeRecord { Id = id, Ip = caller });
                    template.NumLike++;
                    SaveAll();
                    return true;
                case "unlike":
                    if (_likes.RemoveAll(l => l.Id == id && l.Ip == caller) == 0)
                    {
                        return false;
                    }
                    template.NumLike--;
                    SaveAll();
                    return true;
                case "likedIds":
                    return _likes.Where(l => l.Ip == caller).Select(l => l.Id).ToList();
                case "repository":
                    return new[] { BaseUrl.TrimEnd('/') }.Concat(_otherRepositories).ToList();
                case "update":
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        return (int)Update(JsonConvert.DeserializeObject<TemplateInfo>(reader.ReadToEnd()));
                    }
                default:
                    if (path.Contains("/changelog/"))
                    {
                        return ChangeLog(Find(path.Substring(path.LastIndexOf('/') + 1)));
                    }
                    throw new InvalidOperationException("Unknown request " + path);
            }
        }

        private TemplateInfo Find(string id)
        {
            return _templates.FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Publisher "0" or empty is every publisher, an OS list of "0" or empty every OS. Sort "1"
        /// is by downloads, "2" by likes, "3" by name; anything else newest first.
        /// </summary>
        private List<TemplateInfo> List(string publisher, string sortBy, string os, string keyword)
        {
            IEnumerable<TemplateInfo> templates = _templates;
            if (!string.IsNullOrEmpty(publisher) && publisher != "0")
            {
                templates = templates.Where(t => ((int)t.Publisher).ToString() == publisher);
            }
            string[] osIds = (os ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (osIds.Length > 0 && !osIds.Contains("0"))
            {
                templates = templates.Where(t => (t.SupportedOS ?? string.Empty).Split(',').Intersect(osIds).Any());
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                templates = templates.Where(t => (t.Name + " " + t.Description).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            switch (sortBy)
            {
                case "1": templates = templates.OrderByDescending(t => t.NumDownload); break;
                case "2": templates = templates.OrderByDescending(t => t.NumLike); break;
                case "3": templates = templates.OrderBy(t => t.Name); break;
                default: templates = templates.OrderByDescending(t => t.DateModified); break;
            }
            // The author key and the content stay on the server.
            return templates.Select(t => new TemplateInfo(t) { AuthorKey = null, Content = null }).ToList();
        }

        /// <summary>
        /// A new id publishes the template under the key it brings; a known id takes a new
        /// version only with the same key.
        /// </summary>
        private TemplateUpdateResult Update(TemplateInfo template)
        {
            if (template == null || string.IsNullOrEmpty(template.Id) || string.IsNullOrEmpty(template.Content) || string.IsNullOrEmpty(template.AuthorKey))
            {
                return TemplateUpdateResult.Failed;
            }
            TemplateInfo stored = Find(template.Id);
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
            if (stored == null)
            {
                stored = new TemplateInfo(template) { DateCreated = now, NumDownload = 0, NumLike = 0 };
                _templates.Add(stored);
            }
            else
            {
                if (stored.AuthorKey != template.AuthorKey)
                {
                    return TemplateUpdateResult.AuthorKeyIncorrect;
                }
                _templates[_templates.IndexOf(stored)] = stored = new TemplateInfo(template)
                {
                    DateCreated = stored.DateCreated, NumDownload = stored.NumDownload, NumLike = stored.NumLike
                };
            }
            stored.DateModified = now;
            Save("templates.json", _templates);
            return TemplateUpdateResult.Sucessful;
        }

        private static string ChangeLog(TemplateInfo template)
        {
            if (template == null)
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.LoadXml(template.Content);
            return doc.SelectSingleNode("sequence/changeLog")?.OuterXml ?? "<changeLog />";
        }

        private T Load<T>(string file) where T : class
        {
            string path = Path.Combine(_dataFolder, file);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        private void Save(string file, object value)
        {
            File.WriteAllText(Path.Combine(_dataFolder, file), JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented));
        }

        private void SaveAll()
        {
            Save("templates.json", _templates);
            Save("likes.json", _likes);
        }
    }
}
