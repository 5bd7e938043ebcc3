/*
 * Keeps the per-staff list of chat summaries, one row per contact and contact type, each holding
 * the last message, show name and time. UpdateLastMessage records a sent or received message.
 * SelectOneContactSendMessage adds or refreshes an empty entry for a chosen contact, and
 * DeleteOneChator removes a row. Both writers insert a row when none exists and update it
 * otherwise. They then read the stored row back and pass it to OnChatorLastMessageChanged, with
 * needSelected true after a selection and false after a message.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AlreVik.Data;
using AlreVik.Service.DatabaseDao;

namespace AlreVik.BusinessLogic
{
    public class MessageBusinessLogic : BaseBusinessLogic
    {
        private static object syncRoot = new object();
        public delegate void ChatorLastMessageChangedHanddler(CCChator chator, bool needSelected);

        private ChatorLastMessageChangedHanddler chatorLastMessageChanged;

        public event ChatorLastMessageChangedHanddler OnChatorLastMessageChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                chatorLastMessageChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                chatorLastMessageChanged -= value;
            }
        }

        private static MessageBusinessLogic instance;

        public static MessageBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new MessageBusinessLogic();
                        }
                    }
                }

                return instance;
            }
        }

        public List<CCChator> GetMyAllChators()
        {
            return ChatSumRecordDao.Instance.GetMyAllChator(CCAccount.Instance.StaffJid);
        }

        public void UpdateLastMessage(CCMessage message, string showName)
        {
            CCContactType contactType = CCContactType.Friend;
            // Room messages are stored under Huddle; all others under Friend, so the same jid can
            // hold two separate summaries.
            if (message is CCRoomMessage)
            {
                contactType = CCContactType.Huddle;
            }

            // A received message is filed under its sender; a sent one, or any other status, is
            // filed under its recipient.
            CCJid chatorJid = message.Status == CCMessageStatus.RECV ? message.From : message.To;

            // A message with no text but with HTML gets a placeholder body. The checks run in
            // order, so HTML holding both a file and an image marker shows [文件], and HTML matching
            // none keeps the empty body. The placeholder is written into the caller's message
            // object.
            if (string.IsNullOrEmpty(message.Body) && !string.IsNullOrEmpty(message.Html))
            {
                if (message.Html.Contains(CCApplicationMsgType.FILE))
                {
                    message.Body = "[文件]";
                }
                else if (message.Html.Contains(CCApplicationMsgType.SJMAP))
                {
                    message.Body = "[位置]";
                }
                else if (message.Html.Contains(CCApplicationMsgType.AUDIO))
                {
                    message.Body = "[语音]";
                }
                else if (message.Html.Contains(CCApplicationMsgType.VIDEO))
                {
                    message.Body = "[视频]";
                }
                else if (message.Html.Contains(CCApplicationMsgType.IMAGE))
                {
                    message.Body = "[图片]";
                }
            }

            bool result = false;
            // Existence is checked for the staff account, jid and contact type together. A jid
            // with a Friend row but no Huddle row therefore gets a new Huddle row.
            bool isSaved = ChatSumRecordDao.Instance.JugementChatorIsSaved(CCAccount.Instance.StaffJid, chatorJid, contactType);
            if (isSaved)
            {
                result = ChatSumRecordDao.Instance.UpdateLastPartMessage(CCAccount.Instance.StaffJid, chatorJid, contactType, message.InfoType, showName, message.Body, message.DbTime, message.TimeStamp);
            }
            else
            {
                CCChator newChator = new CCChator();
                newChator.ChatorJid = chatorJid;
                newChator.ShowName = showName;
                newChator.ContactType = contactType;
                newChator.Type = message.InfoType;
                newChator.TimeStamp = message.TimeStamp;
                newChator.LastMsg = message.Body;
                result = ChatSumRecordDao.Instance.SaveRecord(CCAccount.Instance.StaffJid, newChator);
            }

            // The listener is told only when the save or update succeeded. It receives the row
            // read back from the store, not the object built here.
            if (result)
            {
                CCChator chator = ChatSumRecordDao.Instance.GetOneChator(CCAccount.Instance.StaffJid, chatorJid, contactType);
                if (chatorLastMessageChanged != null)
                {
                    chatorLastMessageChanged(chator, false);
                }
            }
        }

        public void SelectOneContactSendMessage(CCJid chatorJid, CCContactType contactType)
        {
            bool isSaved = ChatSumRecordDao.Instance.JugementChatorIsSaved(CCAccount.Instance.StaffJid, chatorJid, contactType);
            // The show name comes from the friend list whatever contact type is passed in.
            string showName = FriendBusinessLogic.Instance.GetFirendShowName(chatorJid);

            bool result = false;
            if (isSaved)
            {
                // An existing entry gets an empty last message, stamped with the current time.
                result = ChatSumRecordDao.Instance.UpdateLastPartMessage(CCAccount.Instance.StaffJid, chatorJid, contactType, CCMessageInfoType.Chat, showName, string.Empty, System.DateTime.Now, System.DateTime.Now);
            }
            else
            {
                CCChator newChator = new CCChator();
                newChator.ChatorJid = chatorJid;
                newChator.ShowName = showName;
                newChator.ContactType = contactType;
                newChator.Type = CCMessageInfoType.Chat;
                newChator.TimeStamp = System.DateTime.Now;
                newChator.LastMsg = string.Empty;
                result = ChatSumRecordDao.Instance.SaveRecord(CCAccount.Instance.StaffJid, newChator);
            }

            if (result)
            {
                CCChator chator = ChatSumRecordDao.Instance.GetOneChator(CCAccount.Instance.StaffJid, chatorJid, contactType);
                if (chatorLastMessageChanged != null)
                {
                    // This passes true, unlike UpdateLastMessage, so listeners can tell a
                    // selection from a new message.
                    chatorLastMessageChanged(chator, true);
                }
            }
        }

        public bool DeleteOneChator(int dbId)
        {
            // Takes the row's database id and returns the store's success flag; no change event is
            // raised.
            return ChatSumRecordDao.Instance.DeleteChator(dbId);
        }
    }
}
