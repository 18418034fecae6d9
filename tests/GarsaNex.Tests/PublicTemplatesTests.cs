/*
 * Runs the public template client against a local RepositoryServer on a free loopback port.
 * RepositoryFixture starts the server once for the test class, points the program's config file at
 * it and keeps the file's earlier content so it can be restored. Each test's constructor then
 * resets the static repository list to that single URL, because the failover test reorders it. The
 * tests cover publishing with author keys, listing with filters, downloading, liking, change logs
 * and failover order, and they call the private comment parsing methods through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using GarsaNex.CloudTemplate;
using GarsaNex.LocalTemplate;
using GarsaNex.Model;
using OSOT.CloudTemplate;
using TemplateRepositoryServer;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// The repository client against the repository stand-in on a free loopback port. The
    /// program's own setting, config.txt under the template root, points at it.
    /// </summary>
    public class RepositoryFixture : IDisposable
    {
        public readonly RepositoryServer Server;
        public readonly string Url;
        /// <summary>
        /// The config file is snapshotted before the constructor overwrites it, and Dispose
        /// restores the earlier content or deletes the file.
        /// </summary>
        private readonly KeptFile setting = new KeptFile(LocalTemplateManager.GetConfigFilePath());

        public RepositoryFixture()
        {
            // The data folder is new for every fixture, so the repository starts with no
            // templates.
            Server = new RepositoryServer(PublicTemplatesTests.FreePort(), TestEnvironment.NewFolder("RepositoryData"), new string[0]);
            Server.Start();
            // Trimming the trailing slash gives the form the assertion below compares with the
            // first entry of repositoryList.
            Url = Server.BaseUrl.TrimEnd('/');
            // The URL has to be on disk before InitRepository runs, because InitRepository reads
            // this file.
            File.WriteAllText(LocalTemplateManager.GetConfigFilePath(), Url + Environment.NewLine);
            RepositoryManager.InitRepository();
            // The manager's static constructor waits for InitRepository; the list it read is the
            // setting, with the program's default hosts added after this one.
            Assert.Equal(Url, PublicTemplateManager.repositoryList.First());
        }

        /// <summary>
        /// The server is disposed before the config file is put back.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
            setting.Dispose();
        }
    }

    [Collection("Program")]
    public class PublicTemplatesTests : IClassFixture<RepositoryFixture>
    {
        private readonly string url;

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port; the listener is
        /// stopped again so the caller can bind that port or use it as one where nothing listens.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public PublicTemplatesTests(RepositoryFixture repository)
        {
            url = repository.Url;
            // The failover test moves entries in this static list, so every test starts from a
            // list holding only the working server.
            PublicTemplateManager.repositoryList = new List<string> { url };
        }

        /// <summary>
        /// Builds a template whose content carries a change log with a 1.0 entry and an entry for
        /// the given version, so ParseChangeLog has two versions to return.
        /// </summary>
        private static TemplateInfo Template(string id, string version, PublisherType publisher, string os, string key)
        {
            return new TemplateInfo
            {
                Id = id, Name = "Template " + id, Description = "about " + id, Version = version, Publisher = publisher,
                SupportedOS = os, AuthorKey = key,
                Content = "<sequence name='Template " + id + "' uid='" + id + "' version='" + version + "'><changeLog><log version='1.0'>first</log><log version='" + version + "'>latest</log></changeLog><group name='G'/></sequence>"
            };
        }

        [Fact]
        public void PublishListDownloadLikeAndChangeLog()
        {
            Assert.Equal((int)TemplateUpdateResult.Sucessful, PublicTemplateManager.Update(Template("100100", "1.0", PublisherType.Community, "16,18", "key-a")));
            Assert.Equal((int)TemplateUpdateResult.Sucessful, PublicTemplateManager.Update(Template("100200", "2.0", PublisherType.VMware, "1", "key-b")));
            // A new version needs the author's key.
            Assert.Equal((int)TemplateUpdateResult.AuthorKeyIncorrect, PublicTemplateManager.Update(Template("100100", "1.1", PublisherType.Community, "16", "wrong")));
            // With the matching key the new version replaces the old one, so the listing shows 1.1
            // for 100100.
            Assert.Equal((int)TemplateUpdateResult.Sucessful, PublicTemplateManager.Update(Template("100100", "1.1", PublisherType.Community, "16,18", "key-a")));

            List<TemplateInfo> all = PublicTemplateManager.ListAllPublicTemplates(null);
            Assert.Equal(new[] { "100100", "100200" }, all.Select(t => t.Id).OrderBy(i => i));
            // Listings are expected to leave out author keys, even for templates published with
            // one.
            Assert.All(all, t => Assert.Null(t.AuthorKey));
            Assert.Equal("1.1", all.Single(t => t.Id == "100100").Version);
            // The publisher filter is the string "1", and only 100200, published with a different
            // publisher from 100100, is expected.
            Assert.Equal(new[] { "100200" }, PublicTemplateManager.ListAllPublicTemplates(new ListFilter { publisher = "1" }).Select(t => t.Id));
            // Both templates support OS 16, so the keyword decides: "about 1001" is contained in
            // "about 100100" but not in "about 100200".
            Assert.Equal(new[] { "100100" }, PublicTemplateManager.ListAllPublicTemplates(new ListFilter { os = new List<string> { "16" }, keyword = "about 1001" }).Select(t => t.Id));

            // Download: written where the program keeps templates of that publisher, and counted.
            string content = PublicTemplateManager.Download("100200");
            // The listed entry, not a newly built one, is passed on, so the publisher used to
            // choose the folder is the one the server returned.
            TemplateInfo official = all.Single(t => t.Id == "100200");
            LocalTemplateManager.DownloadPublicTemplate(official, content);
            string written = Path.Combine(LocalTemplateManager.GetVMwareTemplatePath(), "100200.xml");
            try
            {
                Assert.Contains("Template 100200", File.ReadAllText(written));
                // One call to Download made the server count exactly one download.
                Assert.Equal(1UL, PublicTemplateManager.ListAllPublicTemplates(null).Single(t => t.Id == "100200").NumDownload);

                List<TemplateMark> local = LocalTemplateManager.GetAllLocalTemplateMark();
                // The same version present locally gives UpToDate, a newer remote version gives
                // Update, and a template not stored locally gives DownLoad.
                Assert.Equal(PublicTemplateManager.Status.UpToDate, PublicTemplateManager.GetDownloadStatus(new TemplateMark("100200", "2.0"), local));
                Assert.Equal(PublicTemplateManager.Status.Update, PublicTemplateManager.GetDownloadStatus(new TemplateMark("100200", "2.5"), local));
                Assert.Equal(PublicTemplateManager.Status.DownLoad, PublicTemplateManager.GetDownloadStatus(new TemplateMark("100100", "1.1"), local));
            }
            finally
            {
                // The downloaded file is removed so later listings in the shared template folder
                // do not see it.
                File.Delete(written);
            }

            Assert.True(PublicTemplateManager.Like("100100"));
            // A second Like of the same template returns false, and the count below stays at 1.
            Assert.False(PublicTemplateManager.Like("100100"));
            Assert.Equal(new[] { "100100" }, PublicTemplateManager.GetLikedIds());
            Assert.Equal(1UL, PublicTemplateManager.ListAllPublicTemplates(null).Single(t => t.Id == "100100").NumLike);
            Assert.True(PublicTemplateManager.Unlike("100100"));
            Assert.Empty(PublicTemplateManager.GetLikedIds());

            var changeLog = new XmlDocument();
            // GetChangeLog returns XML text, which is loaded into a document before parsing; the
            // versions come back in file order.
            changeLog.LoadXml(PublicTemplateManager.GetChangeLog("100100"));
            Assert.Equal(new[] { "1.0", "1.1" }, PublicTemplateManager.ParseChangeLog(changeLog).Select(c => c.Version));
        }

        [Fact]
        public void RepositoryThatDoesNotAnswer_TheNextServesAndMovesFirst()
        {
            // Nothing listens on a freshly freed port, so this entry fails to connect.
            string dead = "http://127.0.0.1:" + FreePort();
            PublicTemplateManager.repositoryList = new List<string> { dead, url };
            Assert.NotNull(PublicTemplateManager.ListAllPublicTemplates(null));
            // After the dead entry fails and the next one answers, the working URL is moved to the
            // front in memory.
            Assert.Equal(new[] { url, dead }, PublicTemplateManager.repositoryList);
            // The new order is also expected in the config file, which GetConfigRepositories
            // reads.
            Assert.Equal(new[] { url, dead }, RepositoryManager.GetConfigRepositories());
        }

        [Fact]
        public void Comments_ParsedAndGroupedByTemplate()
        {
            // A page body as the community page sends it, inside an escaped script string.
            string body = "x<div class=\\'comment-level-0 c\\' id=\\'comment_11\\'><img src=\\\"/flings/a.png\\\"><span>alice &bull; 2 days ago<\\/span><article><p>Nice Template 100100 (#100100#)<\\/p><\\/article>"
                + "<div class=\\'comment-level-1 c\\' id=\\'comment_12\\'><img src=\\\"https://img/b.png\\\"><span>bob &bull; 1 day ago<\\/span><article><p>Thanks<br /><\\/p><p> again<\\/p><\\/article>"
                + "<div class=\\'comment-level-0 c\\' id=\\'comment_13\\'><img src=\\\"x.png\\\"><span>carol &bull;today<\\/span><article><p>No tag here<\\/p><\\/article>";
            // The body escapes quotes as \' and \" and closing tags as <\/, and holds a level 0
            // comment, a level 1 reply and a second level 0 comment with no template tag.
            Type manager = typeof(CommentManager);
            // ParseComments is private and static, so it is reached by reflection with a null
            // target.
            var comments = (List<Comment>)manager.GetMethod("ParseComments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { body });
            Assert.Equal(new[] { 11, 12, 13 }, comments.Select(c => c.Id));
            Assert.Equal(new[] { 0, 1, 0 }, comments.Select(c => c.Level));
            // A relative image path is expected to be prefixed with the community site's base
            // address, while the absolute path of the second comment is kept as it is.
            Assert.Equal("https://community.example/flings/a.png", comments[0].Photo);
            Assert.Equal("bob", comments[1].User);
            Assert.Equal("1 day ago", comments[1].Date);
            Assert.Equal("carol", comments[2].User);
            Assert.Equal("today", comments[2].Date);
            // Paragraphs and line breaks are expected to collapse into one line: "Thanks<br />"
            // and " again" give "Thanks again".
            Assert.Equal("Thanks again", comments[1].Content);

            // Comments are grouped under their "#id#" tag; reply 12 has no tag but is expected
            // under its parent's group, and untagged top-level comment 13 is expected in no group.
            var grouped = (Dictionary<string, List<Comment>>)manager.GetMethod("FilterComments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { comments });
            Assert.Equal(new[] { "#100100#" }, grouped.Keys);
            Assert.Equal(new[] { 11, 12 }, grouped["#100100#"].Select(c => c.Id));
        }
    }
}
