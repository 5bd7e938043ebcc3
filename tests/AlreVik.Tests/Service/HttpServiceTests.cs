/*
 * Tests HttpService and ClientManagePlatformService against the shared local server of the
 * AcdServer collection. Each HttpServiceTests instance first looks up the ACD for the demo portal,
 * which puts a token into CCAccount that later calls pass. The tests check that seeded server data
 * comes back parsed and that uploaded files can be downloaded again. They also check that a wrong
 * token, an unknown session or a closed port yields null, false or an empty string instead of
 * data. Tests that point the settings at a closed port restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.media;
using Xunit;

namespace AlreVik.Tests.Service
{
    [Collection("AcdServer")]
    public class HttpServiceTests
    {
        private static readonly CCJid Portal = AcdServerFixture.Portal;
        /// <summary>
        /// Staff 1001 is the agent whose seeded records the assertions below expect.
        /// </summary>
        private static readonly CCJid Staff = AcdServerFixture.Staff("1001");
        private readonly AcdServerFixture fixture;
        private readonly string token;

        public HttpServiceTests(AcdServerFixture fixture)
        {
            this.fixture = fixture;
            // The ACD lookup in the constructor makes a token available to every test, including
            // those that clear it first.
            HttpService.Instance.GetMyACD(Portal.BareJid());
            token = CCAccount.Instance.Token;
        }

        private static HttpService Http => HttpService.Instance;

        internal static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ServerAddressIsWrittenIntoTheSettings()
        {
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            // A wrong port is planted first, so the assertion proves GetServerAddress rewrote it.
            config.XmppPort = "1";

            Http.GetServerAddress("demo");

            Assert.Equal("127.0.0.1", config.XmppAdress);
            Assert.Equal(fixture.Server.XmppPort.ToString(), config.XmppPort);
        }

        [Fact]
        public void AcdLookUpIssuesTheToken()
        {
            // The token is cleared first to show that the lookup itself issues a new one.
            CCAccount.Instance.Token = null;

            CCJid acd = Http.GetMyACD(Portal.BareJid());

            Assert.Equal(fixture.Server.AcdJid, acd.BareJid());
            Assert.False(string.IsNullOrEmpty(CCAccount.Instance.Token));
            // A JID the server does not know gives null.
            Assert.Null(Http.GetMyACD("nobody@127.0.0.1"));
        }

        [Fact]
        public void NoticesAreOnlyThoseCreatedAfterTheTimeAsked()
        {
            List<CCNotice> all = Http.GetNotice(Portal, Staff, token, DateTime.MinValue);
            CCNotice first = all.Single(n => n.ID == "N1");
            Assert.Equal(new DateTime(2026, 1, 5, 9, 0, 0), first.CreateTime);
            Assert.Equal("系统升级通知", first.Title);
            Assert.Contains("系统升级", first.Content);
            Assert.Equal(Staff.BareJid(), first.MyJid.BareJid());

            // The time works as an exclusive lower bound: asking with N1's own create time leaves
            // N1 out.
            Assert.DoesNotContain(Http.GetNotice(Portal, Staff, token, first.CreateTime), n => n.ID == "N1");
            // The server command adds a notice, and asking from the newest seeded create time must
            // include it.
            fixture.Server.Command("notice demo 新通知 今天");
            DateTime newest = all.Max(n => n.CreateTime);
            Assert.Contains(Http.GetNotice(Portal, Staff, token, newest), n => n.Title == "新通知");
        }

        [Fact]
        public void CommonInfoIsReadByProjectTypeAndItem()
        {
            List<CCCommoInfoProject> projects = Http.GetCommonInfoProject(Portal, token);
            Assert.Equal(new[] { "产品手册", "售后政策" }, projects.Select(p => p.Name));

            // Types are fetched by the first project's id, and each comes back carrying that id as
            // PathId.
            List<CCCommoInfoType> types = Http.GetCommoInfoType(Portal, token, projects[0].Id);
            Assert.Equal(3, types.Count);
            Assert.All(types, t => Assert.Equal(projects[0].Id, t.PathId));

            // Items are filtered by project, type id and search text, and exactly one seeded item
            // matches.
            CCCommoInfo item = Assert.Single(Http.GetCommoInfo(Portal, token, projects[0].Id, "price", "套餐"));
            Assert.Equal("年付八五折。", item.Content);
            Assert.Equal("http://127.0.0.1/price.html", item.Url);
        }

        [Fact]
        public void ClientsAgentsAndOwnInfoAreRead()
        {
            Assert.Contains(Http.GetPotentialClientInfo(Portal, token), c => c.CustomerId == "v1001" && c.Name == "访客甲");

            List<CCAgent> agents = Http.GetAllAgent(Portal, token);
            Assert.Equal(3, agents.Count);
            CCAgent agent = agents.Single(a => a.Jid.BareJid() == Staff.BareJid());
            Assert.Equal("王芳", agent.Name);
            Assert.Equal("A1001", agent.Jobno);

            CCAgentBaseInfo info = Http.GetAgentBaseInfo(Portal, Staff, token);
            Assert.Equal("王芳", info.Name);
            Assert.Equal(5, info.MaxSessions);
            Assert.NotNull(Http.GetAgentWorkState(Portal, Staff, token));
        }

        [Fact]
        public void UploadedFilesAreServedBackAtTheUrlsGiven()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
            try
            {
                string url = Http.GetUploadFileUrl();
                // An upload URL is requested first, then the file is posted to it under a display
                // name, and the same URL serves the four bytes back.
                Assert.True(Http.UploadFile(new FileInfo(file), url, "图片.png"));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new WebClient().DownloadData(url));

                // UploadDataFile posts to the configured file store and returns a URL of its own
                // that serves the same bytes.
                string dataUrl = Http.UploadDataFile(FileService.Myfileservice.CCSysConfig.FileStoreURL, file);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new WebClient().DownloadData(dataUrl));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ATokenThePortalDidNotIssueGetsNothing()
        {
            // No endpoint accepts a token the portal did not issue: the queries return null and
            // CallClient returns false.
            const string bad = "not-issued";
            Assert.Null(Http.GetNotice(Portal, Staff, bad, DateTime.MinValue));
            Assert.Null(Http.GetCommonInfoProject(Portal, bad));
            Assert.Null(Http.GetAllAgent(Portal, bad));
            Assert.Null(Http.GetAgentBaseInfo(Portal, Staff, bad));
            Assert.False(Http.CallClient(Portal, Staff, "v1001", bad, "chat"));
            Assert.Null(Http.SetChatroom(Portal, Staff, bad, new CCJid("room1@muc.127.0.0.1")));
        }

        [Fact]
        public void AnUnreachablePortalGetsNothing()
        {
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            string port = config.WebPort;
            // Each change of WebPort is followed by ReloadServerUrl, both here and when restoring
            // it.
            config.WebPort = ClosedPort().ToString();
            Http.ReloadServerUrl();
            try
            {
                Assert.Null(Http.GetMyACD(Portal.BareJid()));
                Assert.Null(Http.GetNotice(Portal, Staff, token, DateTime.MinValue));
                Assert.Null(Http.GetUploadFileUrl());
            }
            finally
            {
                config.WebPort = port;
                Http.ReloadServerUrl();
            }
        }
    }

    [Collection("AcdServer")]
    public class ClientManagePlatformServiceTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the shared server before these tests, though the
        /// instance is not kept.
        /// </summary>
        public ClientManagePlatformServiceTests(AcdServerFixture fixture)
        {
        }

        [Fact]
        public void LoginVersionAndLogAreAccepted()
        {
            // Logging in as 1002 returns the session string that the version and log calls take.
            string session = ClientManagePlatformService.CMPlatformLogin(AcdServerFixture.Staff("1002"));

            Assert.False(string.IsNullOrEmpty(session));
            Assert.Equal("success", ClientManagePlatformService.VersionUpload(session, "1.0.0"));
            // The content includes an ampersand, and the picture list entry is a URL followed by a
            // colon and a number.
            Assert.Equal("success", ClientManagePlatformService.SendLog(session, "1.0.0", "02", "反馈", "内容 & 更多", "http://127.0.0.1/x.zip", "12",
                new List<string> { "http://127.0.0.1/a.png:20" }));
        }

        [Fact]
        public void UnknownSessionOrUnreachablePlatformIsRefused()
        {
            // An unknown session gets null rather than a status string.
            Assert.Null(ClientManagePlatformService.VersionUpload("no-such-session", "1.0.0"));

            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            string url = config.RjgxUrl;
            // The replacement address points at a closed port, so the login must fail and return
            // an empty string.
            config.RjgxUrl = "127.0.0.1:" + HttpServiceTests.ClosedPort();
            try
            {
                Assert.Equal(string.Empty, ClientManagePlatformService.CMPlatformLogin(AcdServerFixture.Staff("1002")));
            }
            finally
            {
                config.RjgxUrl = url;
            }
        }
    }
}
