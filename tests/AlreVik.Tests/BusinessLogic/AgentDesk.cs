using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.media;
using AlreVik.Tests.Service;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Logging out stops the business-logic and package workers for the rest of the process, so the job collection runs last.
[assembly: TestCollectionOrderer("AlreVik.Tests.BusinessLogic.JobsLast", "AlreVik.Tests")]

namespace AlreVik.Tests.BusinessLogic
{
    /// <summary>
    /// The agent's desk as the 005 windows set it up: the stand-in server, every business-logic event subscribed
    /// once (as WindowLogin, WindowMain and ContainerCalls do), and one logged-in session shared by the job tests.
    /// </summary>
    public sealed class AgentDesk : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        public const string Me = "1001", MyPassword = "1001pw", Colleague = "1002", ColleaguePassword = "1002pw";

        /// <summary>Offers of this split ring for RingSeconds only, so a test sees the server's time-out.</summary>
        public const string ShortRingSplit = "2";
        public const int RingSeconds = 3;

        public readonly AcdServerFixture Acd;
        public readonly XElement Data;
        public readonly Inbox<string> Signals = new Inbox<string>();
        public readonly Inbox<CCOffer> Offers = new Inbox<CCOffer>();
        public readonly Inbox<Tuple<bool, string>> Accepted = new Inbox<Tuple<bool, string>>(), Rejected = new Inbox<Tuple<bool, string>>();
        public readonly Inbox<CCOfferRevoke> Revokes = new Inbox<CCOfferRevoke>();
        public readonly Inbox<CCDepartOffer> Departs = new Inbox<CCDepartOffer>();
        public readonly Inbox<Tuple<CCJid, string>> Removed = new Inbox<Tuple<CCJid, string>>();
        public readonly Inbox<Tuple<CCMessage, bool>> SendResults = new Inbox<Tuple<CCMessage, bool>>();
        public readonly Inbox<CCMessage> ChatMessages = new Inbox<CCMessage>(), Receipts = new Inbox<CCMessage>();
        public readonly Inbox<CCRoomMessage> RoomMessages = new Inbox<CCRoomMessage>();
        public readonly Inbox<CCSwitchCall> Switches = new Inbox<CCSwitchCall>();
        public readonly Inbox<CCChangeHandsCall> HandOvers = new Inbox<CCChangeHandsCall>();
        public readonly Inbox<CCInviteAgentJoinCall> Invites = new Inbox<CCInviteAgentJoinCall>();
        public readonly Inbox<Tuple<GetAgentListType, List<CCAgent>>> AgentLists = new Inbox<Tuple<GetAgentListType, List<CCAgent>>>();
        public readonly Inbox<CCStatus> Statuses = new Inbox<CCStatus>();
        public readonly Inbox<bool> SignIns = new Inbox<bool>();
        public readonly Inbox<CCChator> Chators = new Inbox<CCChator>();

        private bool ready;
        private readonly string dataDir;
        private agsXMPP.XmppClientConnection colleague;
        public readonly Inbox<string> ColleagueGot = new Inbox<string>();

        public AgentDesk()
        {
            Data = XElement.Load(Path.Combine(AcdServer.Server.DefaultDataDir, "acd.xml"));
            Data.Elements("split").Single(s => (string)s.Attribute("id") == ShortRingSplit).SetAttributeValue("timeout", RingSeconds);
            dataDir = Path.Combine(Path.GetTempPath(), "alrevik-acd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            Data.Save(Path.Combine(dataDir, "acd.xml"));
            Acd = new AcdServerFixture(dataDir);
            var login = LoginBusinessLogic.Instance;
            login.OnLoginSuccess += d => Signals.Add("LoginSuccess");
            login.OnLoginFailed += d => Signals.Add("LoginFailed:" + CCLoginFailed.Instance.FailedReason);
            login.OnLoginCancel += (s, e) => Signals.Add("LoginCancel");
            login.OnOffsiteLogin += (s, e) => Signals.Add("Offsite");
            login.OnAcdServerOver += (s, e) => Signals.Add("AcdServerOver");
            var chat = ChatBusinessLogic.Instance;
            chat.OnRecvChatOffer += Offers.Add;
            chat.OnAcceptOfferResult += (r, id) => Accepted.Add(Tuple.Create(r, id));
            chat.OnRejectOfferResult += (r, id) => Rejected.Add(Tuple.Create(r, id));
            chat.OnRecvOfferRevoke += Revokes.Add;
            chat.OnRecvDepartOfferEvent += (s, d) => Departs.Add(d);
            chat.OnRemovedFromRoom += (s, room, reason) => Removed.Add(Tuple.Create(room, reason));
            chat.OnRecvSendMessageResult += (m, r) => SendResults.Add(Tuple.Create(m, r));
            chat.OnRecvChatMessage += ChatMessages.Add;
            chat.OnRecvRoomMessage += RoomMessages.Add;
            chat.OnRecvReceiptMessage += Receipts.Add;
            chat.OnSwitchCallResult += (s, d) => Switches.Add(d);
            chat.OnChangeHandsCallResult += (s, d) => HandOvers.Add(d);
            chat.OnInviteAgentJoinCallResult += (s, d) => Invites.Add(d);
            AgentBusinessLogic.Instance.OnObtainAgentInfoResult += (t, l) => AgentLists.Add(Tuple.Create(t, l));
            AgentBusinessLogic.Instance.OnObtainAgentBaseInfoResult += (s, e) => Signals.Add("BaseInfo");
            AgentBusinessLogic.Instance.OnObtainAgentWorkStateResult += (s, e) => Signals.Add("WorkState");
            PresenceBusinessLogic.Instance.OnRecvMyStatus += (s, st) => Statuses.Add(st);
            SplitBusinessLogic.Instance.OnSignInResult += (s, r) => SignIns.Add(r);
            MessageBusinessLogic.Instance.OnChatorLastMessageChanged += (c, sel) => Chators.Add(c);
            HttpBusinessLogic.Instance.OnReceiveNewNoticeNotify += (s, e) => Signals.Add("Notices");
            // As WindowLogin does before logging in: the portal tells where its XMPP server is.
            HttpService.Instance.GetServerAddress(Portal.UserName);
        }

        public AcdServer.Server Server => Acd.Server;

        public string Domain => CCSysConfig.GetXmppAddressDomain(FileBusinessLogic.Instance.SysConfig.XmppAdress);

        public CCJid Portal => new CCJid("demo", "127.0.0.1", "");

        public CCJid Staff(string user) => new CCJid(user, Domain, "seat");

        public XElement Agent(string user) => Data.Descendants("agent").First(a => (string)a.Attribute("user") == user);

        /// <summary>Logs in as WindowLogin does and waits for the success event.</summary>
        public void LogIn()
        {
            LoginBusinessLogic.Instance.Login(Staff(Me), MyPassword, Portal);
            Signals.Next(s => s == "LoginSuccess");
            LoggedIn = true;
            ready = false;
        }

        public bool LoggedIn { get; set; }

        public void EnsureLoggedIn()
        {
            if (!LoggedIn) LogIn();
        }

        /// <summary>The session ended on the server side (offsite login, ACD over, failed re-login).</summary>
        public void SessionLost() => LoggedIn = ready = false;

        public void NotReady() => ready = false;

        /// <summary>
        /// Logged in, signed in again at start to the splits the login answer does not report OUT (as WindowMain.AutoCheckIn
        /// does), then FREE (就绪), so the server offers calls to this agent.
        /// </summary>
        public void EnsureReady()
        {
            EnsureLoggedIn();
            if (ready) return;
            SplitBusinessLogic.Instance.SigninSplit(SplitBusinessLogic.Instance.GetTotalSplits().Where(s => s.SignStatus != CCSigninStatus.OUT).Select(s => s.ID).ToList());
            Assert.True(SignIns.Next(r => true));
            Free();
        }

        /// <summary>The agent clicks 就绪.</summary>
        public void Free()
        {
            PresenceBusinessLogic.Instance.ChangeMyStatus(CCStatus.FREE);
            Statuses.Next(s => s == CCStatus.FREE);
            Until(() => ServerState().Any(l => l.StartsWith(Staff(Me).BareJid() + " FREE ")));
            ready = true;
        }

        /// <summary>A customer of the split asks for a chat; the server offers it to this agent.</summary>
        public CCOffer IncomingCall(string split, string first, string last)
        {
            EnsureReady();
            return Offered(split, first, last);
        }

        /// <summary>A customer of the split asks for a chat and the offer reaches this agent, who is ready already.</summary>
        public CCOffer Offered(string split, string first, string last)
        {
            string[] answer = Server.Command($"customer {split} {first} {last}").Split(' ');
            Assert.Equal(Staff(Me).BareJid(), answer[2]);
            return Offers.Next(o => o.CallId == answer[0]);
        }

        /// <summary>An offer accepted and its room entered, as ContainerCalls does on the accept result.</summary>
        public CCOffer CallInRoom(string first, string last)
        {
            CCOffer offer = IncomingCall("1", first, last);
            ChatBusinessLogic.Instance.AcceptOffer(offer.CallId);
            Assert.True(Accepted.Next(a => a.Item2 == offer.CallId).Item1);
            ChatBusinessLogic.Instance.EnterRoom(offer.RoomJid);
            Until(() => ServerState().Any(l => l.StartsWith(offer.CallId + " ") && l.Contains("occupants:" + Me)));
            return offer;
        }

        public List<string> ServerState() => Server.Command("state").Split('\n').ToList();

        /// <summary>A colleague at another desk, logged in with the client library directly and away (AUX), so the ACD offers them no calls.</summary>
        public agsXMPP.XmppClientConnection ColleagueOnline()
        {
            if (colleague != null) return colleague;
            var c = new agsXMPP.XmppClientConnection("127.0.0.1", Server.XmppPort) { AcdJid = new agsXMPP.Jid(Server.AcdJid) };
            var done = new SemaphoreSlim(0);
            c.OnAgentLoginSuccess += (s, l) => done.Release();
            c.OnChangeStatusResult += s => done.Release();
            c.OnMessage += (s, m) => ColleagueGot.Add(m.Body);
            c.Open(Colleague, Domain, ColleaguePassword, "seat", Portal.BareJid());
            Assert.True(done.Wait(Wait), "the colleague could not log in");
            c.ChangeMyStatus(agsXMPP.protocol.iq.cclogin.AgentStatus.AUX, null);
            Assert.True(done.Wait(Wait), "the colleague could not go away");
            return colleague = c;
        }

        public static void Until(Func<bool> condition)
        {
            DateTime end = DateTime.Now + Wait;
            while (!condition())
            {
                if (DateTime.Now > end) throw new XunitException("the server never reached the expected state");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (colleague != null) colleague.Close();
            Acd.Dispose();
            Directory.Delete(dataDir, true);
        }
    }

    /// <summary>Events as they arrive; a test takes the one its own input produced and leaves the rest.</summary>
    public sealed class Inbox<T>
    {
        private readonly List<T> items = new List<T>();

        public void Add(T item)
        {
            lock (items)
            {
                items.Add(item);
                Monitor.PulseAll(items);
            }
        }

        public T Next(Func<T, bool> match)
        {
            DateTime end = DateTime.Now + AgentDesk.Wait;
            lock (items)
            {
                while (true)
                {
                    int i = items.FindIndex(x => match(x));
                    if (i >= 0)
                    {
                        T found = items[i];
                        items.RemoveAt(i);
                        return found;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) throw new XunitException("no matching " + typeof(T).Name + " arrived");
                    Monitor.Wait(items, left);
                }
            }
        }
    }

    [CollectionDefinition(Name, DisableParallelization = true)]
    public class JobCollection : ICollectionFixture<AgentDesk>
    {
        public const string Name = "Business-logic jobs";
    }

    /// <summary>Runs a class's tests in the order they are written (log in first, log out last).</summary>
    public class WrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    public class JobsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName == JobCollection.Name);
    }
}
