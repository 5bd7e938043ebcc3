/*
 * Drives PackageService end to end against the shared local XMPP/ACD server. Tests push option
 * packages such as Login, SigninSplit or SendChatMessage, then wait for the matching results that
 * PackageService raises through OnRecvOptionParseResult. PackageResults collects those results
 * under a lock and hands each one out only once. Server-side events such as offers, room messages
 * and notifications are triggered with fixture.Server.Command text commands. Each test instance
 * subscribes a new PackageResults and unsubscribes it in Dispose, so one test's results never
 * reach another's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.DatabaseDao;
using Xunit;

namespace AlreVik.Tests.Service
{
    /// <summary>The results PackageService reports during one test, kept until the test takes them.</summary>
    internal sealed class PackageResults : IDisposable
    {
        /// <summary>
        /// Guarded by locking the list itself, which is also the monitor that Wait sleeps on.
        /// </summary>
        private readonly List<CCPackageResult> seen = new List<CCPackageResult>();

        public PackageResults()
        {
            PackageService.Instance.OnRecvOptionParseResult += Add;
        }

        /// <summary>
        /// Runs on whichever thread raises the event. PulseAll wakes every waiter so each can
        /// rescan for its own type.
        /// </summary>
        private void Add(CCPackageResult result)
        {
            lock (seen)
            {
                seen.Add(result);
                Monitor.PulseAll(seen);
            }
        }

        /// <summary>
        /// Returns and removes the first collected result of the given type that the optional
        /// predicate accepts, so no result is handed out twice. When none is there, it waits on the
        /// monitor for the rest of a ten-second budget and rescans after each wake-up. Monitor.Wait
        /// releases the lock meanwhile so Add can get in. Once the budget is spent it throws
        /// TimeoutException.
        /// </summary>
        public CCPackageResult Wait(CCOptionType type, Func<CCPackageResult, bool> match = null)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            lock (seen)
            {
                while (true)
                {
                    int i = seen.FindIndex(r => r.Type == type && (match == null || match(r)));
                    if (i >= 0)
                    {
                        CCPackageResult result = seen[i];
                        seen.RemoveAt(i);
                        return result;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no " + type + " result");
                    }
                    Monitor.Wait(seen, left);
                }
            }
        }

        public CCMessage WaitMessage(CCOptionType type, string body)
        {
            // Results of the given type are taken to carry a CCMessage; the first with the wanted
            // body is removed and its message returned.
            return (CCMessage)Wait(type, r => ((CCMessage)r.Data).Body == body).Data;
        }

        /// <summary>
        /// Unlike Wait, this copies matching results without removing them, and it is used to prove
        /// that something never arrived.
        /// </summary>
        public List<CCPackageResult> Taken(CCOptionType type)
        {
            lock (seen)
            {
                return seen.Where(r => r.Type == type).ToList();
            }
        }

        public void Dispose()
        {
            PackageService.Instance.OnRecvOptionParseResult -= Add;
        }
    }

    [Collection("AcdServer")]
    public class XmppServiceTests : IDisposable
    {
        private readonly AcdServerFixture fixture;
        /// <summary>
        /// Created with the test instance, so the subscription is in place before any package is
        /// pushed.
        /// </summary>
        private readonly PackageResults results = new PackageResults();

        public XmppServiceTests(AcdServerFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            results.Dispose();
        }

        private static void Push(CCOptionType type, object data)
        {
            PackageService.Instance.Push(new CCPackage(type) { Data = data });
        }

        private CCPackageResult Login(string user)
        {
            // Test accounts log in with the user name plus 'pw' as the password, under the demo
            // portal.
            Push(CCOptionType.Login, new CCAgentLogin { AgentJid = AcdServerFixture.Staff(user), Password = user + "pw", PortalJid = new CCJid("demo", "127.0.0.1", "") });
            return results.Wait(CCOptionType.Login);
        }

        /// <summary>Logs 1001 in, signed in to split 1, and has the server offer it a new customer.</summary>
        private CCOffer Offer(string customer)
        {
            Assert.True(Login("1001").Result);
            Push(CCOptionType.SigninSplit, new List<string> { "1" });
            Assert.True(results.Wait(CCOptionType.SigninSplit).Result);
            // The command answers with space-separated fields: the first is the call id and the
            // third is the agent the customer was routed to, which must be 1001.
            string[] answer = fixture.Server.Command("customer 1 " + customer).Split(' ');
            Assert.Equal("1001@127.0.0.1", answer[2]);
            // Only the offer whose call id matches is taken; offers for other calls are left
            // alone.
            return (CCOffer)results.Wait(CCOptionType.RecvOffer, r => ((CCOffer)r.Data).CallId == answer[0]).Data;
        }

        [Fact]
        public void LoginFillsTheAccountAndKeepsOneCopyOfEachSplit()
        {
            CCAccount.Instance.Token = null;
            CCPackageResult first = Login("1001");
            Assert.True(first.Result);
            // The login result's data holds the splits.
            Assert.Equal(new[] { "1", "2" }, ((List<CCSplit>)first.Data).Select(s => s.ID));
            Assert.False(string.IsNullOrEmpty(CCAccount.Instance.Token));
            Assert.Equal(fixture.Server.AcdJid, CCAccount.Instance.AcdJid.BareJid());
            Assert.Equal(CCStatus.IDLE, CCAccount.Instance.Status);

            // A second login must not duplicate splits: the account still lists each split once.
            Assert.True(Login("1001").Result);
            Assert.Equal(new[] { "售前咨询", "售后服务" }, CCAccount.Instance.ListSplits.Select(s => s.Name));
        }

        /// <summary>
        /// The customer text becomes the offer's company name. A plain name is used as it is.
        /// Fields marked '-' with crm and user values give the first pattern, and with crm only the
        /// second, each filled in with the call id.
        /// </summary>
        [Theory]
        [InlineData("Ann Lee", "Ann Lee")]
        [InlineData("- - crm=c77 user=c77", "valritra({0})")]
        [InlineData("- - crm=c77", "匿名({0})")]
        public void OfferIsNamedFromItsFieldsOrCrm(string customer, string expected)
        {
            CCOffer offer = Offer(customer);

            Assert.Equal(string.Format(expected, offer.CallId), offer.CompanyName);
            Push(CCOptionType.RejectOffer, offer.CallId);
            // The reject result's data echoes the rejected call id.
            Assert.Equal(offer.CallId, results.Wait(CCOptionType.RejectOffer).Data);
        }

        [Fact]
        public void OfferWithNoNameIsNamedAfterTheCustomersJid()
        {
            CCOffer offer = Offer("- - type=web");

            // With no name and no crm field, the customer JID's user name is used, and the
            // type=web field gives the client type Neekle.
            Assert.Equal(offer.Jid.UserName, offer.CompanyName);
            Assert.Equal(CCClientType.Neekle, offer.ClientType);
            Push(CCOptionType.RejectOfferTimeOut, offer.CallId);
        }

        [Fact]
        public void RoomMessagesFromTheAcdResourcePassOnlyForTheAgent()
        {
            CCOffer offer = Offer("Ann Lee");
            Push(CCOptionType.AcceptOffer, offer.CallId);
            Assert.Equal(offer.CallId, results.Wait(CCOptionType.AcceptOffer).Data);
            Push(CCOptionType.EnterRoom, offer.RoomJid);
            // Polls up to 50 times, 100 ms apart, until the command answers "1". Entering the room
            // is pushed without waiting for its result, so the first attempts may come too early.
            for (int i = 0; i < 50 && fixture.Server.Command("system " + offer.CallId + " true 请核实身份") != "1"; i++)
            {
                Thread.Sleep(100);
            }

            var system = (CCRoomMessage)results.WaitMessage(CCOptionType.RecvRoomMessage, "请核实身份");
            Assert.True(system.IsSystemMsg2Agent);
            // The system message flagged false is sent before the ordinary one. Once the ordinary
            // one has arrived, the hidden one has had its chance and must be absent.
            fixture.Server.Command("system " + offer.CallId + " false 不给坐席看");
            fixture.Server.Command("say " + offer.CallId + " 你好");

            var said = (CCRoomMessage)results.WaitMessage(CCOptionType.RecvRoomMessage, "你好");
            Assert.False(said.IsSystemMsg2Agent);
            Assert.Equal(CCMessageStatus.RECV, said.Status);
            Assert.Equal(offer.CallId, said.ThreadId);
            Assert.True(said.IsConsultation);
            Assert.Equal(offer.Jid.BareJid(), said.ConsultationBareJid);
            // Received room messages are also stored, keyed by the room's bare JID.
            Assert.True(HuddleRecordDao.Instance.JugementRecordIsSaved(said.Id, offer.RoomJid.BareJid()));
            Assert.DoesNotContain(results.Taken(CCOptionType.RecvRoomMessage), r => ((CCMessage)r.Data).Body == "不给坐席看");
        }

        /// <summary>
        /// Code 5002 shows the notification text itself, while 5003 shows a fixed marker in place
        /// of its text.
        /// </summary>
        [Theory]
        [InlineData("5002", "系统即将维护", "系统即将维护")]
        [InlineData("5003", "shake", "[震屏]")]
        public void NotifyCodesShownAsMessagesComeFromTheAdministrator(string code, string text, string body)
        {
            Assert.True(Login("1001").Result);
            fixture.Server.Command("notify 1001 " + code + " " + text);

            CCMessage msg = results.WaitMessage(CCOptionType.RecvChatMessage, body);
            Assert.Equal("管理员", msg.FromName);
            Assert.Equal(CCMessageStatus.RECV, msg.Status);
        }

        [Theory]
        [InlineData("5001")]
        [InlineData("6000")]
        public void OtherNotifyCodesAreNotShown(string code)
        {
            Assert.True(Login("1001").Result);
            string marker = Guid.NewGuid().ToString("N");
            // The hidden notification goes out before a visible one with the same marker. Waiting
            // for the visible one gives the hidden one time to arrive before the test checks that
            // it did not.
            fixture.Server.Command("notify 1001 " + code + " hidden-" + marker);
            fixture.Server.Command("notify 1001 5002 " + marker);

            results.WaitMessage(CCOptionType.RecvChatMessage, marker);
            Assert.DoesNotContain(results.Taken(CCOptionType.RecvChatMessage), r => ((CCMessage)r.Data).Body == "hidden-" + marker);
        }

        [Fact]
        public void MessageKeptWhileOfflineCarriesItsSendingTime()
        {
            // A second, raw agsXMPP connection logs in as 1002 to leave a message for 1003 while
            // 1003 is offline.
            var other = new agsXMPP.XmppClientConnection("127.0.0.1", fixture.Server.XmppPort);
            var loggedIn = new ManualResetEventSlim();
            other.OnAgentLoginSuccess += (s, a) => loggedIn.Set();
            other.Open("1002", "127.0.0.1", "1002pw", "seat", "demo@127.0.0.1");
            Assert.True(loggedIn.Wait(10000));
            DateTime sent = DateTime.Now;
            other.SendChatMessage("下线时的留言", new agsXMPP.Jid("1003@127.0.0.1"), Guid.NewGuid().ToString("N"), null);
            // The sender stays connected for a while after sending, before closing.
            Thread.Sleep(2500);
            other.Close();

            DateTime login = DateTime.Now;
            Assert.True(Login("1003").Result);

            CCMessage msg = results.WaitMessage(CCOptionType.RecvChatMessage, "下线时的留言");
            // The time stamp must come from sending, not from delivery at login. It must lie
            // between two seconds before sending and one second before logging in, and the
            // 2.5-second pause leaves room for that gap.
            Assert.InRange(msg.TimeStamp, sent.AddSeconds(-2), login.AddSeconds(-1));
            Assert.Equal("1002", msg.FromName);
        }

        [Fact]
        public void LocalFilesInAMessageAreUploadedAndTheLinksRewritten()
        {
            Assert.True(Login("1001").Result);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 9, 8, 7 });
            try
            {
                // Both href and img src point at a local file path; sending must upload the file
                // and replace both with the server URL.
                var msg = new CCMessage(new CCJid("1002@127.0.0.1"), CCAccount.Instance.StaffJid, "",
                    string.Format("<a type=\"image/png\" href=\"{0}\" bytes=\"3\"><img src=\"{0}\" bytes=\"3\"/></a>", file)) { Id = Guid.NewGuid().ToString("N") };
                Push(CCOptionType.SendChatMessage, msg);

                // The result is matched by reference, because it carries this same message object,
                // whose Body and Html are then inspected.
                CCPackageResult result = results.Wait(CCOptionType.SendMessageResult, r => r.Data == msg);
                Assert.True(result.Result);
                // The empty body has been filled with the image placeholder text.
                Assert.Equal("[图片]", msg.Body);
                var html = System.Xml.Linq.XElement.Parse(msg.Html);
                string url = (string)html.Attribute("href");
                Assert.StartsWith("http://127.0.0.1:" + fixture.Server.HttpPort + "/", url);
                // The href and the img src must end up pointing at the same uploaded URL.
                Assert.Equal(url, (string)html.Element("img").Attribute("src"));
                Assert.Equal(new byte[] { 9, 8, 7 }, new WebClient().DownloadData(url));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
