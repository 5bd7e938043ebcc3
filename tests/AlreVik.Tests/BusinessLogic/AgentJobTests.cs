/*
 * Drives the agent client's business-logic singletons and checks each result in one of two places:
 * the event queues of the shared AgentDesk, read through Next with a predicate, and the server's
 * own answers to Command and ServerState. A test calls a singleton such as LoginBusinessLogic,
 * ChatBusinessLogic or HttpBusinessLogic, then pulls the matching signal, status, offer or result
 * from the desk. Login state lives in CCAccount.Instance and in the desk, so most tests begin with
 * EnsureLoggedIn or EnsureReady. Tests that end or break the session call SessionLost on the desk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using Xunit;

namespace AlreVik.Tests.BusinessLogic
{
    /// <summary>
    /// Each job through the business-logic singletons as the 005 windows call them, against the stand-in server.
    /// The tests share one session and run in the order written: failed logins first, log out last.
    /// </summary>
    [Collection(JobCollection.Name)]
    [TestCaseOrderer("AlreVik.Tests.BusinessLogic.WrittenOrder", "AlreVik.Tests")]
    public class AgentJobTests
    {
        /// <summary>
        /// The fixture of the JobCollection collection, which xUnit hands to the constructor.
        /// </summary>
        private readonly AgentDesk desk;

        public AgentJobTests(AgentDesk desk)
        {
            this.desk = desk;
        }

        /// <summary>
        /// These read Instance on each use, so they always follow whatever the singletons hold at
        /// that moment.
        /// </summary>
        private static ChatBusinessLogic Chat => ChatBusinessLogic.Instance;

        private static HttpBusinessLogic Http => HttpBusinessLogic.Instance;

        /// <summary>
        /// The explicit string cast of XAttribute gives null for an absent attribute instead of
        /// throwing.
        /// </summary>
        private static string A(XElement x, string name) => (string)x.Attribute(name);

        /// <summary>
        /// A wrong password must report failedReason.portoalFiled, and the portal name "noportal"
        /// must report failedReason.potoalManagerFailed.
        /// </summary>
        [Theory]
        [InlineData(AgentDesk.Me, "wrong", "demo", failedReason.portoalFiled)]
        [InlineData(AgentDesk.Me, AgentDesk.MyPassword, "noportal", failedReason.potoalManagerFailed)]
        public void ARefusedLoginReportsWhyItFailed(string user, string password, string portal, failedReason reason)
        {
            // Builds the portal jid from the case's portal name and the desk's domain, with an
            // empty resource.
            LoginBusinessLogic.Instance.Login(desk.Staff(user), password, new CCJid(portal, desk.Domain, ""));

            // Concatenation writes the enum by its name, so the first case expects
            // "LoginFailed:portoalFiled"; the predicate passes over signals that don't start with
            // "Login".
            Assert.Equal("LoginFailed:" + reason, desk.Signals.Next(s => s.StartsWith("Login")));
            // The refused login leaves no session, so the desk is told the session is gone.
            desk.SessionLost();
        }

        [Fact]
        public void ACancelledLoginReachesTheLoginWindow()
        {
            // The flag is set before Login; the second assertion requires the service to clear it
            // again after it reports LoginCancel.
            XmppService.Instance.LoginIsCancel = true;
            LoginBusinessLogic.Instance.Login(desk.Staff(AgentDesk.Me), AgentDesk.MyPassword, desk.Portal);

            Assert.Equal("LoginCancel", desk.Signals.Next(s => s.StartsWith("Login")));
            Assert.False(XmppService.Instance.LoginIsCancel);
        }

        [Fact]
        public void LogInFillsTheAccountAndItsSplits()
        {
            desk.LogIn();

            // Compares bare jids, so only user and domain must match and any resource is ignored.
            Assert.Equal(desk.Staff(AgentDesk.Me).BareJid(), CCAccount.Instance.StaffJid.BareJid());
            Assert.False(string.IsNullOrEmpty(CCAccount.Instance.Token));
            // Builds "id:status" for each split element, mapping signin="true" to IN and anything
            // else, a missing attribute included, to OUT: id 1 with signin true gives "1:IN".
            // Sequence equality also checks order, so GetTotalSplits must list splits in data
            // order.
            Assert.Equal(desk.Agent(AgentDesk.Me).Elements("split").Select(s => A(s, "id") + ":" + (A(s, "signin") == "true" ? CCSigninStatus.IN : CCSigninStatus.OUT)),
                SplitBusinessLogic.Instance.GetTotalSplits().Select(s => s.ID + ":" + s.SignStatus));
        }

        [Fact]
        public void SigningInToSplitsAnswersWhetherTheAgentServesThem()
        {
            string[] splits = { "1", "2" };
            desk.EnsureLoggedIn();
            // The sign-in is made while the agent is not ready.
            desk.NotReady();

            SplitBusinessLogic.Instance.SigninSplit(splits.ToList());

            // The first sign-in result, whatever it is, must be true.
            Assert.True(desk.SignIns.Next(r => true));
            // The agent's server line must start with its bare jid and end with the split ids
            // joined by commas, here "1,2".
            Assert.Contains(desk.ServerState(), l => l.StartsWith(desk.Staff(AgentDesk.Me).BareJid()) && l.EndsWith(string.Join(",", splits)));
        }

        [Theory]
        [InlineData(CCStatus.AUX)]
        [InlineData(CCStatus.ACW)]
        [InlineData(CCStatus.FREE)]
        public void ChangingStatusComesBackAsTheStatusUpdate(CCStatus status)
        {
            desk.EnsureLoggedIn();
            desk.NotReady();

            PresenceBusinessLogic.Instance.ChangeMyStatus(status);

            // Only the arrival of the matching update matters; its value is discarded.
            desk.Statuses.Next(s => s == status);
            // By the time the update arrives, CCAccount.Instance.Status must already hold the new
            // status.
            Assert.Equal(status, CCAccount.Instance.Status);
        }

        [Fact]
        public void TheAgentListComesBackForTheRequestedPurpose()
        {
            GetAgentListType type = GetAgentListType.InviteAgent;
            desk.EnsureLoggedIn();

            AgentBusinessLogic.Instance.GetAgentList(type);

            // Item1 echoes the purpose that was asked for; Item2 holds the agents.
            Tuple<GetAgentListType, List<CCAgent>> answer = desk.AgentLists.Next(a => true);
            Assert.Equal(type, answer.Item1);
            // Both sides are sorted by "name/jobno", so the order the server returns agents in
            // doesn't matter, but every agent element in the data must appear exactly once.
            Assert.Equal(desk.Data.Descendants("agent").Select(a => A(a, "name") + "/" + A(a, "jobno")).OrderBy(n => n),
                answer.Item2.Select(a => a.Name + "/" + a.Jobno).OrderBy(n => n));
        }

        [Fact]
        public void AnAcceptedOfferOpensItsRoom()
        {
            CCOffer offer = desk.IncomingCall("1", "张", "三");
            // The offer's CompanyName must be the two name parts joined by a single space.
            Assert.Equal("张 三", offer.CompanyName);
            Assert.Equal("1", offer.SplitId);

            Chat.AcceptOffer(offer.CallId);
            // Accepted yields (result, callId) pairs; the pair for this call must report success.
            Assert.True(desk.Accepted.Next(a => a.Item2 == offer.CallId).Item1);
            Chat.EnterRoom(offer.RoomJid);

            // Repeats the say command through Until until the server answers it with "1", which
            // only happens after the room has been entered.
            AgentDesk.Until(() => desk.Server.Command($"say {offer.CallId} 您好") == "1");
        }

        [Fact]
        public void ARejectedOfferLeavesTheList()
        {
            CCOffer offer = desk.IncomingCall("2", "李", "四");

            Chat.RejectOffer(offer.CallId, false);

            Assert.True(desk.Rejected.Next(r => r.Item2 == offer.CallId).Item1);
            // After the rejection, the server still lists the call on a line carrying an "offered:
            // " field.
            Assert.Contains(desk.ServerState(), l => l.StartsWith(offer.CallId + " ") && l.Contains("offered: "));
        }

        [Fact]
        public void AnUnansweredOfferIsRevokedAsTimedOutWhenItsSplitsTimeoutEnds()
        {
            CCOffer offer = desk.IncomingCall(AgentDesk.ShortRingSplit, "王", "五");
            // The offer's TimeOut must equal the desk's RingSeconds for that short-ring split.
            Assert.Equal(AgentDesk.RingSeconds, offer.TimeOut);

            // ContainerCalls marks the offer as missed for this reason only.
            Assert.Equal("等待超时", desk.Revokes.Next(r => r.CallId == offer.CallId).Reason);
        }

        /// <summary>
        /// The server's "close" reason must show as Close and "appoint" as Free.
        /// </summary>
        [Theory]
        [InlineData("close", CCDepartOfferReasonType.Close)]
        [InlineData("appoint", CCDepartOfferReasonType.Free)]
        public void ACustomerLeavingEndsTheCall(string reason, CCDepartOfferReasonType shown)
        {
            CCOffer offer = desk.CallInRoom("赵", "六");

            // Makes the server send the customer's departure with the given reason for this call.
            desk.Server.Command($"depart {offer.CallId} {reason}");

            Assert.Equal(shown, desk.Departs.Next(d => d.CallId == offer.CallId).ReasonType);
        }

        [Fact]
        public void AnAgentRemovedFromTheRoomIsTold()
        {
            CCOffer offer = desk.CallInRoom("钱", "七");

            desk.Server.Command($"kick {offer.CallId} {AgentDesk.Me} 会话超时");

            // Matched by bare room jid, so a resource on Item1 doesn't stop the match.
            Tuple<CCJid, string> removed = desk.Removed.Next(r => r.Item1.BareJid() == offer.RoomJid.BareJid());
            // The reason text given to kick must arrive unchanged as Item2.
            Assert.Equal("会话超时", removed.Item2);
        }

        [Fact]
        public void RoomMessagesAreSentAndReceived()
        {
            CCOffer offer = desk.CallInRoom("孙", "八");

            desk.Server.Command($"say {offer.CallId} 请问价格");
            // A message the server says into the room must reach the client tagged with this
            // call's id.
            Assert.Equal(offer.CallId, desk.RoomMessages.Next(m => m.Body == "请问价格").CallId);

            var reply = new CCRoomMessage { From = CCAccount.Instance.StaffJid, To = offer.RoomJid, Body = "基础版99元", CallId = offer.CallId, TimeStamp = DateTime.Now };
            Chat.SendRoomMessage(reply);
            // SendResults pairs each sent message with whether sending succeeded; the pair is
            // found by the reply's Id.
            Tuple<CCMessage, bool> sent = desk.SendResults.Next(r => r.Item1.Id == reply.Id);
            Assert.True(sent.Item2);
            // The result keeps the room message's own type rather than a plain CCMessage.
            Assert.IsType<CCRoomMessage>(sent.Item1);
        }

        [Fact]
        public void OneToOneMessagesKeepTheRecentChatListUnreadCountAndHistory()
        {
            desk.EnsureLoggedIn();
            // WindowMain asks for the agent's base info when it opens; ControlSignalChat sends under that name.
            AgentBusinessLogic.Instance.GetLoginAgentBaseInfo();
            // Waiting for BaseInfo matters here: the reply built below takes its FromName from
            // CCAccount.Instance.BaseInfo.Name.
            desk.Signals.Next(s => s == "BaseInfo");
            agsXMPP.XmppClientConnection colleague = desk.ColleagueOnline();
            string name = A(desk.Agent(AgentDesk.Colleague), "name");
            var me = new agsXMPP.Jid(desk.Staff(AgentDesk.Me).BareJid());

            // Each id is a prefix plus a GUID in "N" form, 32 hex digits without dashes, so
            // repeated runs never reuse an id.
            colleague.SendChatMessage("在吗", me, "c1-" + Guid.NewGuid().ToString("N"), null);
            colleague.SendChatMessage("有个客户找你", me, "c2-" + Guid.NewGuid().ToString("N"), null);

            // The sender is shown by the colleague's name from the data, not by the jid.
            Assert.Equal(name, desk.ChatMessages.Next(m => m.Body == "在吗").FromName);
            desk.ChatMessages.Next(m => m.Body == "有个客户找你");
            // The recent-chat entry is picked by its last message, the later of the two.
            CCChator chator = desk.Chators.Next(c => c.LastMsg == "有个客户找你");
            Assert.Equal(name, chator.ShowName);
            // Both messages count as unread; after SetSingleChatorChatMsgReaded the count must
            // drop to 0.
            Assert.Equal(2, Chat.GetSingleChatorUnReadChatMsgNum(chator.ChatorJid));
            Chat.SetSingleChatorChatMsgReaded(chator.ChatorJid);
            Assert.Equal(0, Chat.GetSingleChatorUnReadChatMsgNum(chator.ChatorJid));

            // The reply as ControlOfferChat makes it and ControlSignalChat sends it.
            var msg = new CCMessage { Id = Guid.NewGuid().ToString().Replace("-", ""), Body = "马上来" };
            // The reply starts as SENDING; the stored record checked further down must end as
            // SEND_SUCCESS.
            msg.Status = CCMessageStatus.SENDING;
            msg.From = CCAccount.Instance.StaffJid;
            msg.FromName = CCAccount.Instance.BaseInfo.Name;
            msg.To = chator.ChatorJid;
            // ToName uses the same display-name lookup that TheColleagueListGivesDisplayNames
            // tests.
            msg.ToName = FriendBusinessLogic.Instance.GetFirendShowName(chator.ChatorJid);
            msg.TimeStamp = DateTime.Now;
            Chat.SendChatMessage(msg);

            Assert.True(desk.SendResults.Next(r => r.Item1.Id == msg.Id).Item2);
            // The colleague's connection must receive the reply body.
            desk.ColleagueGot.Next(b => b == "马上来");
            // Sending also updates the recent-chat list, so the colleague's entry must now show
            // the reply as its last message.
            Assert.Contains(MessageBusinessLogic.Instance.GetMyAllChators(), c => c.ShowName == name && c.LastMsg == "马上来");
            // The two received bodies and the sent one, all expected in today's history.
            string[] said = { "在吗", "有个客户找你", "马上来" };
            // Opening the chat (ControlChatContent.UserControl_Loaded): today's threads, then their records.
            string[] threads = Chat.SearchChatMessageGivenDayThreads(chator.ChatorJid, DateTime.Now).Select(t => t.ThreadId).ToArray();
            // The records come back grouped by thread and are flattened into one list.
            List<CCMessage> shown = Chat.GetChatMessageRecordByTheadArray(chator.ChatorJid, threads).Values.SelectMany(m => m).ToList();
            // Compared sorted, so storage order doesn't matter, but a missing or duplicated record
            // fails.
            Assert.Equal(said.OrderBy(b => b), shown.Select(m => m.Body).OrderBy(b => b));
            Assert.Equal(CCMessageStatus.SEND_SUCCESS, shown.Single(m => m.Id == msg.Id).Status);
            // The history panel (ContainerSecHistory): the latest thread's records.
            CCMessageThread latest = Chat.GetChatMessageThreadAndNumStack(chator.ChatorJid).Last();
            // All three messages must also sit in the latest thread, the last entry of the stack.
            Assert.Equal(said.OrderBy(b => b), Chat.GetChatMessageRecord(chator.ChatorJid, latest.ThreadId).Select(m => m.Body).OrderBy(b => b));
        }

        [Fact]
        public void SwitchingACallAnswersWhetherTheColleagueTookIt()
        {
            // Brings the colleague online first so the switch has an agent to go to.
            desk.ColleagueOnline();
            CCOffer offer = desk.CallInRoom("周", "九");

            Chat.SwitchCall(new CCSwitchCall { CallId = offer.CallId, AgentJid = desk.Staff(AgentDesk.Colleague), SwitchType = 1 });

            Assert.True(desk.Switches.Next(s => s.CallId == offer.CallId).Result);
        }

        [Fact]
        public void ChangingHandsGivesTheCallBackToThePortal()
        {
            CCOffer offer = desk.CallInRoom("吴", "十");

            // Hands the call back to the portal with reason id "20".
            Chat.ChangeHandsCall(new CCChangeHandsCall { CallId = offer.CallId, ReasonId = "20" });

            Assert.True(desk.HandOvers.Next(h => h.CallId == offer.CallId).Result);
        }

        [Fact]
        public void InvitingAColleagueReportsTheResult()
        {
            desk.ColleagueOnline();
            CCOffer offer = desk.CallInRoom("郑", "一");

            Chat.InviteAgentJoinCall(new CCInviteAgentJoinCall { CallId = offer.CallId, AgentJid = desk.Staff(AgentDesk.Colleague) });

            Assert.True(desk.Invites.Next(i => i.CallId == offer.CallId).Result);
        }

        [Fact]
        public void AReportedEventGetsItsReceipt()
        {
            desk.EnsureLoggedIn();
            // A fresh MessageId lets the receipt be matched to this report alone.
            var report = new CCEvent { MessageId = Guid.NewGuid().ToString("N"), EventType = EventType.UrgentEvent, Body = "客户投诉" };

            EventBusinessLogic.Instance.ReportEvent(report);

            // The as cast makes the predicate false for other receipt types instead of throwing;
            // the match must be a CCReceiptMessage echoing the report's MessageId.
            Assert.IsType<CCReceiptMessage>(desk.Receipts.Next(r => (r as CCReceiptMessage)?.ReceiptMessageId == report.MessageId));
        }

        [Fact]
        public void NoticesAreRefreshedFromThePortalAndMarkedRead()
        {
            desk.EnsureLoggedIn();
            // Six GUID hex digits make the title unique, so Single can't hit a notice left from an
            // earlier run.
            string title = "排班调整" + Guid.NewGuid().ToString("N").Substring(0, 6);
            desk.Server.Command($"notice demo {title} 下周起早班提前半小时");

            Http.RefreshNoticeFromServer();
            // The notices are loaded only after the Notices signal, so the refresh has finished
            // storing them.
            desk.Signals.Next(s => s == "Notices");

            CCNotice notice = Http.LoadNotice().Single(n => n.Title == title);
            Assert.Equal("下周起早班提前半小时", notice.Content);
            Assert.False(notice.IsRead);
            // Reloading after SetNoticeIsRead shows whether the read flag was kept in storage, not
            // just in the object.
            Assert.True(Http.SetNoticeIsRead(notice.DbId, true));
            Assert.True(Http.LoadNotice().Single(n => n.DbId == notice.DbId).IsRead);
        }

        [Fact]
        public void TheQuickReplyTreeHasARootFolderOfEachTypeWithItsItems()
        {
            desk.EnsureLoggedIn();
            XElement portal = desk.Data.Element("portal");

            List<CCCommoInfoProject> projects = Http.GetCommoInfoProjects();
            // Projects must come back in data order, each as "id:name".
            Assert.Equal(portal.Elements("project").Select(p => A(p, "id") + ":" + A(p, "name")), projects.Select(p => p.Id + ":" + p.Name));
            foreach (CCCommoInfoProject project in projects)
            {
                XElement data = portal.Elements("project").Single(p => A(p, "id") == project.Id);
                // As ContainerAddCommoInfo builds the tree: a root node for each type's "根目录" entry, and the items of every entry.
                List<CCCommoInfoType> types = Http.GetCommoInfoType(project.Id);
                // Only types whose Subname is the root-folder name count as root nodes; each
                // distinct item type must have exactly one, in the order of its first appearance
                // in the data.
                Assert.Equal(data.Elements("item").Select(i => A(i, "type")).Distinct(), types.Where(t => "根目录".Equals(t.Subname)).Select(t => t.Type));
                foreach (CCCommoInfoType type in types)
                {
                    // Root-folder items are stored with subType "root", so the root name is mapped
                    // to that before the data is filtered; other subnames are compared as they
                    // are.
                    string stored = "根目录".Equals(type.Subname) ? "root" : type.Subname;
                    Assert.Equal(data.Elements("item").Where(i => A(i, "type") == type.Type && A(i, "subType") == stored).Select(i => i.Value),
                        Http.CommoInfo(project.Id, type.Type, type.Subname).Select(i => i.Content));
                }
            }
        }

        [Fact]
        public void PotentialClientsAreListedAndCallingOneOffersTheChat()
        {
            // The agent must be ready, or calling a client would bring no offer.
            desk.EnsureReady();
            List<XElement> clients = desk.Data.Element("portal").Elements("client").ToList();

            // ContainerAddBusinessInfo lists the free visitors only, and any of them can be called.
            List<CCClientInfo> listed = Http.GetPotentialClientInfo().Where(c => CCClientInfo.STATE_FREE.Equals(c.State)).ToList();
            // Every client in the data must be listed as free, in data order.
            Assert.Equal(clients.Select(c => A(c, "customerId") + ":" + A(c, "name")), listed.Select(l => l.CustomerId + ":" + l.Name));

            // true calls the client; the offer that follows is matched by name.
            Assert.True(Http.CallClient(true, listed[0].CustomerId));
            // CompanyName is trimmed, since it can carry spaces around the name.
            CCOffer offer = desk.Offers.Next(o => o.CompanyName.Trim() == listed[0].Name);
            // Rejecting the offer leaves no call open for the tests that follow.
            Chat.RejectOffer(offer.CallId, false);
            desk.Rejected.Next(r => r.Item2 == offer.CallId);
        }

        [Fact]
        public void InvitingAClientAnswersWhetherTheClientExists()
        {
            desk.EnsureLoggedIn();

            // false invites rather than calls; the result must be true for the client id "v1002".
            Assert.True(Http.CallClient(false, "v1002"));
        }

        [Theory]
        [InlineData(AgentDesk.Colleague)]
        [InlineData("9999")]
        public void TheColleagueListGivesDisplayNames(string user)
        {
            desk.EnsureLoggedIn();
            // "9999" matches no agent element, so agent is null for that case.
            XElement agent = desk.Data.Descendants("agent").FirstOrDefault(a => A(a, "user") == user);

            Assert.Equal(desk.Data.Descendants("agent").Select(a => A(a, "name")), FriendBusinessLogic.Instance.GetFriends().Select(f => f.Name));
            // A user with no agent element is shown by the user string itself.
            Assert.Equal(agent == null ? user : A(agent, "name"), FriendBusinessLogic.Instance.GetFirendShowName(desk.Staff(user)));
        }

        [Fact]
        public void BaseInfoAndWorkStateReachTheStatusBar()
        {
            desk.EnsureLoggedIn();
            desk.NotReady();
            PresenceBusinessLogic.Instance.ChangeMyStatus(CCStatus.ACW);
            // Waits until ACW is in place, since the work state read below must report it.
            desk.Statuses.Next(s => s == CCStatus.ACW);

            AgentBusinessLogic.Instance.GetLoginAgentBaseInfo();
            desk.Signals.Next(s => s == "BaseInfo");
            AgentBusinessLogic.Instance.GetLoginAgentWorkState();
            // Each request is awaited before the account is read, so BaseInfo and WorkState are
            // filled in.
            desk.Signals.Next(s => s == "WorkState");

            XElement me = desk.Agent(AgentDesk.Me);
            Assert.Equal(A(me, "name") + "-" + A(me, "jobno"), CCAccount.Instance.BaseInfo.Name + "-" + CCAccount.Instance.BaseInfo.Jobno);
            Assert.Equal(CCStatus.ACW, CCAccount.Instance.WorkState.CurrState);
        }

        [Fact]
        public void LoggingInAtAnotherDeskIsReportedAsOffsite()
        {
            desk.EnsureLoggedIn();
            // A second connection on the loopback address to the desk's XMPP port, aimed at the
            // same ACD jid.
            var other = new agsXMPP.XmppClientConnection("127.0.0.1", desk.Server.XmppPort) { AcdJid = new agsXMPP.Jid(desk.Server.AcdJid) };
            try
            {
                // Same user and password under the resource "other", so the first client sees a
                // login elsewhere.
                other.Open(AgentDesk.Me, desk.Domain, AgentDesk.MyPassword, "other", desk.Portal.BareJid());

                desk.Signals.Next(s => s == "Offsite");
            }
            finally
            {
                // Runs even if the signal never comes: the session is marked lost and the second
                // connection is closed.
                desk.SessionLost();
                other.Close();
            }
        }

        [Fact]
        public void TheAcdClosingTheDayEndsTheSessionAndTheMainWindowLogsInAgain()
        {
            desk.EnsureLoggedIn();

            // The server answers "sent" once it has pushed the 5005 notification to this agent.
            Assert.Equal("sent", desk.Server.Command($"notify {AgentDesk.Me} 5005"));
            desk.Signals.Next(s => s == "AcdServerOver");
            desk.SessionLost();

            // Logs in again with the credentials kept in CCAccount, as the main window does.
            LoginBusinessLogic.Instance.Login(CCAccount.Instance.StaffJid, CCAccount.Instance.Password, CCAccount.Instance.PortalJid);
            desk.Signals.Next(s => s == "LoginSuccess");
            // This login bypassed the desk's own LogIn, so the desk's flag is set by hand.
            desk.LoggedIn = true;

            // The splits stay signed in across the logout: 就绪 alone brings the next call.
            desk.Free();
            // An offer on split 1 proves the split stayed signed in without a new sign-in.
            desk.Offered("1", "冯", "二");
        }

        [Fact]
        public void LoggingOutTakesTheAgentOffline()
        {
            desk.EnsureLoggedIn();

            LoginBusinessLogic.Instance.LoginOut();

            // After LoginOut, the server line must show LOGOUT with splits 1 and 2 still signed
            // in.
            AgentDesk.Until(() => desk.ServerState().Contains(desk.Staff(AgentDesk.Me).BareJid() + " LOGOUT signed-in:1,2"));
        }
    }
}
