/*
 * Exercises the local record DAOs against the service's database file: one-to-one chat, huddle
 * rooms, conversation summaries, notices and the seeded settings rows. Each test gets a new staff
 * and portal pair from ServiceEnvironment.NewStaff and customers with random names, so rows left
 * by earlier tests in the shared file never match its queries. Received messages have the staff
 * member as To, and sent ones have it as From. Most tests save with SaveRecord and read back
 * through the query methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreVik.Data;
using AlreVik.Service.DatabaseDao;
using Xunit;

namespace AlreVik.Tests.Service
{
    public class ChatMessageRecordDaoTests
    {
        /// <summary>
        /// A fixed midnight, so tests can place messages exactly on the boundaries of its day and
        /// just outside them.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 6);
        /// <summary>
        /// xUnit builds a new instance for every test, so each test logs in its own staff here.
        /// </summary>
        private readonly CCJid me = ServiceEnvironment.NewStaff();
        /// <summary>
        /// Six hex characters from a new GUID keep this customer's bare JID unique to the test.
        /// </summary>
        private readonly CCJid customer = new CCJid("cust" + Guid.NewGuid().ToString("N").Substring(0, 6), "127.0.0.1", "web");
        private ChatMessageRecordDao Dao => ChatMessageRecordDao.Instance;

        private CCMessage Received(string body, DateTime time, string thread = "t1", CCJid from = null)
        {
            return new CCMessage(me, from ?? customer, body) { Id = Guid.NewGuid().ToString("N"), TimeStamp = time, ThreadId = thread, Status = CCMessageStatus.RECV };
        }

        /// <summary>
        /// Sent messages go from me to the customer or a given party, marked read and SENDING. They
        /// can carry HTML, which the text-search test uses to exclude one.
        /// </summary>
        private CCMessage Sent(string body, DateTime time, CCJid to = null, string html = null)
        {
            return new CCMessage(to ?? customer, me, body, html) { Id = Guid.NewGuid().ToString("N"), TimeStamp = time, ThreadId = "t1", Status = CCMessageStatus.SENDING, IsRead = true };
        }

        [Fact]
        public void SavedMessageIsADuplicateAndReadsBackInItsThread()
        {
            CCMessage msg = Received("hello", Day.AddHours(10));
            // SaveRecord returns the new row's database id, and the message read back must carry
            // it as DbId.
            int id = Dao.SaveRecord(msg, "Customer", "Me");

            Assert.True(id > 0);
            // The duplicate check matches the message id together with the other party's bare JID,
            // so an unknown id gives false.
            Assert.True(Dao.JugementRecordIsSaved(msg.Id, new CCJid(customer.BareJid())));
            Assert.False(Dao.JugementRecordIsSaved("another-id", new CCJid(customer.BareJid())));
            CCMessage back = Assert.Single(Dao.GetRecordByThreadId(me, customer, "t1"));
            Assert.Equal(id, back.DbId);
            Assert.Equal("hello", back.Body);
            Assert.Equal("Customer", back.FromName);
            Assert.Equal(customer.FullJid(), back.From.FullJid());
            Assert.Equal(Day.AddHours(10), back.TimeStamp);
            Assert.Equal(CCMessageStatus.RECV, back.Status);
        }

        [Fact]
        public void UnreadCountHoldsOnlyReceivedUnreadMessagesUntilMarkedRead()
        {
            Dao.SaveRecord(Received("a", Day), "c", "m");
            Dao.SaveRecord(Received("b", Day), "c", "m");
            CCMessage read = Received("c", Day);
            read.IsRead = true;
            Dao.SaveRecord(read, "c", "m");
            Dao.SaveRecord(Sent("d", Day), "m", "c");

            // Of the four rows, only the two received messages left unread count. The received one
            // marked read and the sent one are excluded, so the count is 2.
            Assert.Equal(2, Dao.GetUnReadChatMsgNum(me, customer));
            Dao.SetChatorAllRecordIsReaded(customer);
            Assert.Equal(0, Dao.GetUnReadChatMsgNum(me, customer));
        }

        [Fact]
        public void DaySearchTakesTheWholeDayOnlyAndGroupsByTheOtherParty()
        {
            CCJid other = new CCJid("other" + Guid.NewGuid().ToString("N").Substring(0, 6), "127.0.0.1", "web");
            // These four messages probe the day's edges. The first second and the last second (the
            // next midnight minus one second) fall inside; the next midnight and the second before
            // midnight fall outside.
            Dao.SaveRecord(Received("first second", Day), "c", "m");
            Dao.SaveRecord(Received("last second", Day.AddDays(1).AddSeconds(-1)), "c", "m");
            Dao.SaveRecord(Received("next day", Day.AddDays(1)), "c", "m");
            Dao.SaveRecord(Received("day before", Day.AddSeconds(-1)), "c", "m");
            Dao.SaveRecord(Sent("to other", Day.AddHours(12), other), "m", "o");

            // Results are keyed by the other party's bare JID. The sent message therefore lands
            // under its recipient and the received ones under the customer, giving exactly two
            // keys.
            Dictionary<string, List<CCMessage>> found = Dao.SearchRecord(Day, me);

            // The messages inside the day come back in time order.
            Assert.Equal(new[] { "first second", "last second" }, found[customer.BareJid()].Select(m => m.Body));
            Assert.Equal("to other", Assert.Single(found[other.BareJid()]).Body);
            Assert.Equal(2, found.Count);
        }

        [Fact]
        public void TextSearchFindsPlainTextMessagesOnly()
        {
            Dao.SaveRecord(Sent("the price list", Day), "m", "c");
            // This message contains the search word but carries HTML, so the text search must skip
            // it.
            Dao.SaveRecord(Sent("price picture", Day, html: "<img src='a.png'/>"), "m", "c");
            Dao.SaveRecord(Sent("nothing here", Day), "m", "c");

            List<CCMessage> found = Dao.SearchRecordByTextBody("price", me)[customer.BareJid()];

            Assert.Equal("the price list", Assert.Single(found).Body);
        }

        [Fact]
        public void JidSearchMatchesPartOfTheOtherPartysJid()
        {
            Dao.SaveRecord(Received("hi", Day), "c", "m");

            // The user name minus its first two characters is enough for the JID search overload
            // to match.
            Assert.True(Dao.SearchRecord(customer.UserName.Substring(2), me).ContainsKey(customer.BareJid()));
            // A text matching no JID gives an empty dictionary, not null.
            Assert.Empty(Dao.SearchRecord("nobody-like-this", me));
        }

        [Fact]
        public void ThreadsAreCountedInOrderAndByDay()
        {
            Dao.SaveRecord(Received("1", Day, "t1"), "c", "m");
            Dao.SaveRecord(Received("2", Day.AddMinutes(1), "t1"), "c", "m");
            Dao.SaveRecord(Received("3", Day.AddDays(2), "t2"), "c", "m");

            // Each thread is listed as id and message count in the order asserted: t1 has two
            // messages and t2 has one.
            List<CCMessageThread> all = Dao.GetTheadIdAndThreadMsgNumStack(me, customer);
            Assert.Equal(new[] { "t1:2", "t2:1" }, all.Select(t => t.ThreadId + ":" + t.ThreadMessageNum));
            // t2's only message was saved two days after the fixed day, so any time on that date
            // finds t2 alone.
            Assert.Equal("t2", Assert.Single(Dao.SearchGivenDayThreadInfo(me, customer, Day.AddDays(2).AddHours(5))).ThreadId);
            // The array overload returns the messages grouped by thread id.
            Dictionary<string, List<CCMessage>> byThread = Dao.GetRecordByThreadIdArray(me, customer, new[] { "t1", "t2" });
            Assert.Equal(2, byThread["t1"].Count);
            Assert.Single(byThread["t2"]);
        }

        [Fact]
        public void SendResultIsStoredAndClearingRemovesTheHistory()
        {
            int id = Dao.SaveRecord(Sent("out", Day), "m", "c");
            // A freshly saved sent message reads back as SENDING until a result is stored.
            Assert.Equal(CCMessageStatus.SENDING, Dao.GetRecordByThreadId(me, customer, "t1").Single().Status);

            Dao.SetRecordSendResult(id, CCMessageStatus.SEND_FAILED);
            Assert.Equal(CCMessageStatus.SEND_FAILED, Dao.GetRecordByThreadId(me, customer, "t1").Single().Status);

            Assert.True(Dao.ClearChatRecord(me, customer));
            Assert.Empty(Dao.GetRecordByThreadId(me, customer, "t1"));
        }
    }

    public class HuddleRecordDaoTests
    {
        [Fact]
        public void SavedRoomMessageIsADuplicateAndReadsBackWithItsTimes()
        {
            CCJid me = ServiceEnvironment.NewStaff();
            // The room JID uses the muc subdomain, with the sending agent as its resource.
            CCJid room = new CCJid("room" + Guid.NewGuid().ToString("N").Substring(0, 6), "muc.127.0.0.1", "agent2");
            var msg = new CCRoomMessage { From = room, To = me, Id = "m1", Body = "in the room", ThreadId = "call1", TimeStamp = new DateTime(2024, 5, 6, 9, 30, 0), Status = CCMessageStatus.RECV };

            Assert.True(HuddleRecordDao.Instance.SaveRecord(msg, "agent2"));

            // The room DAO's duplicate check takes the bare JID as a string, unlike the chat DAO,
            // which takes a CCJid.
            Assert.True(HuddleRecordDao.Instance.JugementRecordIsSaved("m1", room.BareJid()));
            Assert.False(HuddleRecordDao.Instance.JugementRecordIsSaved("m2", room.BareJid()));
            CCRoomMessage back = Assert.Single(HuddleRecordDao.Instance.GetRecordByThreadId(me, room, "call1"));
            Assert.Equal(msg.TimeStamp, back.TimeStamp);
            Assert.Equal(CCMessageStatus.RECV, back.Status);
            // The message's date at midnight is enough to find the thread that holds it.
            Assert.Equal("call1", Assert.Single(HuddleRecordDao.Instance.SearchGivenDayThreadInfo(me, room, msg.TimeStamp.Date)).ThreadId);
        }
    }

    public class ChatSumRecordDaoTests
    {
        [Fact]
        public void AMessageWithNoTextBringsAHiddenConversationBackWithItsTime()
        {
            CCJid me = ServiceEnvironment.NewStaff();
            var chator = new CCChator { ChatorJid = new CCJid("cust" + Guid.NewGuid().ToString("N").Substring(0, 6), "127.0.0.1", "web"), ShowName = "c", LastMsg = "hi", TimeStamp = new DateTime(2024, 5, 6) };
            Assert.True(ChatSumRecordDao.Instance.SaveRecord(me, chator));
            // GetOneChator supplies the summary row's DbId; deleting that row hides the
            // conversation before the update brings it back.
            ChatSumRecordDao.Instance.DeleteChator(ChatSumRecordDao.Instance.GetOneChator(me, chator.ChatorJid, chator.ContactType).DbId);

            // The update passes null for the text, yet must return true and restore a single
            // conversation whose time stamp is the last argument.
            Assert.True(ChatSumRecordDao.Instance.UpdateLastPartMessage(me, chator.ChatorJid, chator.ContactType, CCMessageInfoType.Chat, "c", null, DateTime.Now, new DateTime(2024, 5, 7)));
            Assert.Equal(new DateTime(2024, 5, 7), Assert.Single(ChatSumRecordDao.Instance.GetMyAllChator(me)).TimeStamp);
        }
    }

    public class NoticeRecordDaoTests
    {
        [Fact]
        public void SavedNoticesListNewestFirstAndGiveTheLastCreateTime()
        {
            CCJid me = ServiceEnvironment.NewStaff();
            CCJid portal = CCAccount.Instance.PortalJid;
            var older = new CCNotice { ID = "n1", Title = "old", CreateTime = new DateTime(2024, 1, 1, 8, 0, 0) };
            var newer = new CCNotice { ID = "n2", Title = "new", CreateTime = new DateTime(2024, 2, 1, 8, 0, 0) };

            // Before any notice is saved for this new staff, the last create time is
            // DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, NoticeRecordDao.Instance.GetNoticeLastCreateTime(me, portal));
            // The notices carry no owner, yet they are read back below for the staff and portal
            // that NewStaff put in CCAccount.
            Assert.True(NoticeRecordDao.Instance.SaveRecord(new List<CCNotice> { older, newer }));

            List<CCNotice> list = NoticeRecordDao.Instance.GetRecord(me, portal);
            // The newest create time comes first.
            Assert.Equal(new[] { "n2", "n1" }, list.Select(n => n.ID));
            Assert.Equal(newer.CreateTime, list[0].CreateTime);
            Assert.Equal(newer.CreateTime, NoticeRecordDao.Instance.GetNoticeLastCreateTime(me, portal));

            // After the newer notice is marked read and the older one deleted, one read row
            // remains.
            NoticeRecordDao.Instance.SetRecordIsRead(list[0].DbId, true);
            NoticeRecordDao.Instance.DeleteReacord(list[1].DbId);
            Assert.True(Assert.Single(NoticeRecordDao.Instance.GetRecord(me, portal)).IsRead);
        }
    }

    public class SettingRowsTests
    {
        [Fact]
        public void SeededUserSettingIsReadAndUpdated()
        {
            ServiceEnvironment.Ensure();
            CCUseSysrSetting setting = UserSysSettingDao.Instance.GetUserSetting();

            // The shared database's seeded settings row is read, changed and read again.
            setting.SendShortcutKey = "Ctrl + Enter";
            Assert.True(UserSysSettingDao.Instance.UpdateUserSetting(setting));
            Assert.Equal("Ctrl + Enter", UserSysSettingDao.Instance.GetUserSetting().SendShortcutKey);
            // This leaves the shared row at Enter, not at this test's value, for tests that read
            // it later.
            setting.SendShortcutKey = "Enter";
            UserSysSettingDao.Instance.UpdateUserSetting(setting);
        }

        [Fact]
        public void SeededSysInfoKeepsTheAppVersion()
        {
            ServiceEnvironment.Ensure();
            SysInfoDao.Instance.UpdateAppCurrentVersiong("1.2.3");
            Assert.Equal("1.2.3", SysInfoDao.Instance.GetCurrentAppVersion());
        }
    }
}
