/*
 * Stores and reads one-to-one chat messages in a SQLite table through a lazily created singleton.
 * SaveRecord flattens a message into a one-row DataTable in Columns order and hands it to
 * DbService for insertion. Statuses and flags are written as short text tags, and CreateMessage
 * maps them back when rows are read. Most queries filter on the owner's bare JID, bind their
 * values as parameters and run through Query, Execute or Count. Search groups message rows by a
 * chosen column, and Threads counts rows per ThreadID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using AlreVik.Data;

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    /// Data access for Tb_Record_Chat, the one-to-one chat history. ChatorJid is the other party's
    /// bare JID: the sender of a received message, the receiver of any other. Like HuddleRecordDao,
    /// every public method logs its own exceptions and returns false, zero or an empty collection.
    /// </summary>
    public class ChatMessageRecordDao
    {
        static readonly string TABLE_NAME = "Tb_Record_Chat";

        /// <summary>
        /// Values in SaveRecord's Rows.Add must follow this order, since DataRow values are placed
        /// by position. The same list names the columns handed to InsertIdentityRows. Id is not
        /// listed: it comes back from the insert and is read by CreateMessage.
        /// </summary>
        private static readonly string[] Columns = { "MyJid", "ChatorJid", "FromJid", "FromName", "ToJid", "ToName", "MessageID", "MessageType",
            "TimeStamp", "DbTime", "TextBody", "Html", "ThreadID", "SendOrRcvTag", "InfoType", "IsRead", "IsDelete" };

        private DbService _dbService;           //本地数据库访问服务

        /// <summary>
        /// Set by the first read of Instance and returned to every later caller.
        /// </summary>
        private static ChatMessageRecordDao instance;

        private ChatMessageRecordDao()
        {
            _dbService = DbService.Instance;
        }

        public static ChatMessageRecordDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChatMessageRecordDao();
                }
                return instance;
            }
        }

        /// <summary>
        /// 消息收发状态在数据库中的标记
        /// </summary>
        public static string GetMsgSendOrRecvStatusStr(CCMessageStatus status)
        {
            // SEND_SUCCESS and any other unlisted status fall to "send". CreateMessage reads
            // "send", and any unknown tag, back as SEND_SUCCESS, so a round trip keeps these four
            // statuses.
            switch (status)
            {
                case CCMessageStatus.RECV:
                    return "receive";
                case CCMessageStatus.SENDING:
                    return "sending";
                case CCMessageStatus.SEND_FAILED:
                    return "failed";
                default:
                    return "send";
            }
        }

        #region 保存单人会话消息

        /// <summary>
        /// 保存消息，返回新记录的Id，失败时返回0
        /// </summary>
        public int SaveRecord(CCMessage message, string fromName, string toName)
        {
            int result = 0;
            // Writes the save time onto the caller's message object, so the caller sees it after
            // the call.
            message.DbTime = DateTime.Now;
            CCJid chator = message.Status == CCMessageStatus.RECV ? message.From : message.To;
            try
            {
                DataTable table = new DataTable(TABLE_NAME);
                foreach (string column in Columns)
                {
                    // InfoType is the only integer column; every other value, dates and flags
                    // included, is stored as text.
                    table.Columns.Add(column, column == "InfoType" ? typeof(int) : typeof(string));
                }
                // MyJid is the signed-in account's bare JID, while FromJid and ToJid keep full
                // JIDs. Dates use the sortable "s" pattern, the type is either "Text" or "Xhtml",
                // InfoType is always 0, and the flags become "y" or "n".
                DataRow row = table.Rows.Add(CCAccount.Instance.StaffJid.BareJid(), chator.BareJid(), message.From.FullJid(), fromName,
                    message.To.FullJid(), toName, message.Id, message.MessageType == CCMessageType.Text ? "Text" : "Xhtml",
                    message.TimeStamp.ToString("s"), message.DbTime.ToString("s"), message.Body, message.Html, message.ThreadId,
                    GetMsgSendOrRecvStatusStr(message.Status), 0, message.IsRead ? "y" : "n", message.IsDelete ? "y" : "n");
                // If anything above throws, the method returns the initial 0.
                result = _dbService.InsertIdentityRows(table, new[] { row }, Columns);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("单人会话", "保存消息到本地数据库", ex));
            }
            return result;
        }

        #endregion

        #region 判断与更新

        /// <summary>
        /// 判断消息是否已保存
        /// </summary>
        public bool JugementRecordIsSaved(string msgId, CCJid chatorJid)
        {
            // The owner is always the signed-in account. The result is true when at least one row
            // with this MessageID exists for the partner; a failed count gives 0 and so false.
            return Count(CCAccount.Instance.StaffJid, chatorJid, "MessageID = @MessageID", Param("@MessageID", msgId)) > 0;
        }

        /// <summary>
        /// 某个聊天对象发来的未读消息数
        /// </summary>
        public int GetUnReadChatMsgNum(CCJid myJid, CCJid chatorJid)
        {
            // Only received rows still marked 'n' are counted, so sent messages are never unread.
            // A query error yields 0.
            return Count(myJid, chatorJid, "IsRead = 'n' AND SendOrRcvTag = 'receive'");
        }

        /// <summary>
        /// 将某个聊天对象的消息全部置为已读
        /// </summary>
        public bool SetChatorAllRecordIsReaded(CCJid chatorJid)
        {
            // Marks sent rows as well as received ones. Returns false on error, and also whenever
            // ExecuteSQL reports no changed rows, for example when the partner has no rows.
            return Execute("单人会话置已读", "UPDATE " + TABLE_NAME + " SET IsRead = 'y' WHERE MyJid = @MyJid AND ChatorJid = @ChatorJid",
                Param("@MyJid", CCAccount.Instance.StaffJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()));
        }

        /// <summary>
        /// 清除与某个聊天对象的记录
        /// </summary>
        public bool ClearChatRecord(CCJid myJid, CCJid chatorJid)
        {
            // Removes both directions of the conversation, but only for the given owner.
            return Execute("清除单人会话记录", "DELETE FROM " + TABLE_NAME + " WHERE MyJid = @MyJid AND ChatorJid = @ChatorJid",
                Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()));
        }

        /// <summary>
        /// 更新消息的发送结果
        /// </summary>
        public bool SetRecordSendResult(int dbId, CCMessageStatus status)
        {
            // Finds the row by the database Id that SaveRecord returned, not by MessageID. The
            // status goes through the same tag mapping as a save.
            return Execute("更新消息发送结果", "UPDATE " + TABLE_NAME + " SET SendOrRcvTag = @Tag WHERE Id = @Id",
                Param("@Tag", GetMsgSendOrRecvStatusStr(status)), Param("@Id", dbId));
        }

        #endregion

        #region 读取会话线程与记录

        /// <summary>
        /// An empty condition leaves only the owner and partner filter, so every thread with this
        /// partner is listed.
        /// </summary>
        public List<CCMessageThread> GetTheadIdAndThreadMsgNumStack(CCJid myJid, CCJid chatorJid)
        {
            return Threads(string.Empty, Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()));
        }

        public List<CCMessageThread> SearchGivenDayThreadInfo(CCJid myJid, CCJid chatorJid, DateTime day)
        {
            // The bounds cover the whole calendar day: for a day value at 15:30, @Start is that
            // day at 00:00:00 and @End is 23:59:59. Only messages inside that range are counted
            // per thread.
            return Threads(" AND TimeStamp BETWEEN @Start AND @End", Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()),
                Param("@Start", day.Date.ToString("s")), Param("@End", day.Date.AddDays(1).AddSeconds(-1).ToString("s")));
        }

        public List<CCMessage> GetRecordByThreadId(CCJid myJid, CCJid chatorJid, string threadId)
        {
            List<CCMessage> list = new List<CCMessage>();
            // Flattens the grouped result. With a single thread id, all matching rows fall into
            // one group, so the list stays in time order.
            foreach (List<CCMessage> messages in GetRecordByThreadIdArray(myJid, chatorJid, new[] { threadId }).Values)
            {
                list.AddRange(messages);
            }
            return list;
        }

        public Dictionary<string, List<CCMessage>> GetRecordByThreadIdArray(CCJid myJid, CCJid chatorJid, string[] threadArray)
        {
            // Each thread id gets its own numbered parameter, so values never enter the SQL text;
            // for ["a", "b"] the list reads IN (@T0,@T1). An empty array gives an empty IN list,
            // which SQLite treats as matching no row.
            List<SQLiteParameter> p = new List<SQLiteParameter> { Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()) };
            List<string> names = new List<string>();
            for (int i = 0; i < threadArray.Length; i++)
            {
                names.Add("@T" + i);
                p.Add(Param("@T" + i, threadArray[i]));
            }
            // One-to-one messages carry no thread id: their NULL ThreadID is listed, and asked for, as "".
            return Search("MyJid = @MyJid AND ChatorJid = @ChatorJid AND IFNULL(ThreadID, '') IN (" + string.Join(",", names) + ")", "ThreadID", p.ToArray());
        }

        #endregion

        #region 查询会话记录

        /// <summary>
        /// 查询某天的会话记录，按聊天对象分组
        /// </summary>
        public Dictionary<string, List<CCMessage>> SearchRecord(DateTime day, CCJid myJid)
        {
            // There is no partner filter here: the result holds every conversation the owner had
            // that day, keyed by ChatorJid, using the same day bounds as SearchGivenDayThreadInfo.
            return Search("MyJid = @MyJid AND TimeStamp BETWEEN @Start AND @End", "ChatorJid", Param("@MyJid", myJid.BareJid()),
                Param("@Start", day.Date.ToString("s")), Param("@End", day.Date.AddDays(1).AddSeconds(-1).ToString("s")));
        }

        /// <summary>
        /// 按聊天对象JID（部分匹配）查询会话记录，按聊天对象分组
        /// </summary>
        public Dictionary<string, List<CCMessage>> SearchRecord(string chatorJid, CCJid myJid)
        {
            // The JID text is matched as given, not reduced to a bare JID. The value is bound, but
            // % and _ inside it still act as LIKE wildcards.
            return Search("MyJid = @MyJid AND ChatorJid LIKE '%' || @ChatorJid || '%'", "ChatorJid",
                Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid));
        }

        /// <summary>
        /// 按关键字查询纯文本消息，按聊天对象分组
        /// </summary>
        public Dictionary<string, List<CCMessage>> SearchRecordByTextBody(string text, CCJid myJid)
        {
            // Rows with a non-empty Html are left out, so rich-text messages never match even when
            // their TextBody contains the keyword.
            return Search("MyJid = @MyJid AND TextBody LIKE '%' || @Text || '%' AND (Html IS NULL OR Html = '')", "ChatorJid",
                Param("@MyJid", myJid.BareJid()), Param("@Text", text));
        }

        #endregion

        private static SQLiteParameter Param(string name, object value)
        {
            // A null value is bound as DBNull, so the database receives NULL.
            return new SQLiteParameter(name, value ?? DBNull.Value);
        }

        private DataTable Query(string sql, SQLiteParameter[] p)
        {
            DataTable table = new DataTable(TABLE_NAME);
            // The connection, command and adapter are disposed when the block ends, while the
            // filled table is returned. Exceptions propagate to the calling method's catch.
            using (SQLiteConnection connection = _dbService.ConnectDB())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddRange(p);
                adapter.Fill(table);
            }
            return table;
        }

        private bool Execute(string function, string sql, params SQLiteParameter[] p)
        {
            try
            {
                return _dbService.ExecuteSQL(sql, p) > 0;
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("单人会话", function, ex));
                return false;
            }
        }

        private int Count(CCJid myJid, CCJid chatorJid, string where, params SQLiteParameter[] extra)
        {
            try
            {
                // The extra parameters come first, then the owner and partner. The where fragment
                // is joined to the fixed filter with AND, so it must be a complete condition on
                // its own.
                List<SQLiteParameter> p = new List<SQLiteParameter>(extra) { Param("@MyJid", myJid.BareJid()), Param("@ChatorJid", chatorJid.BareJid()) };
                object read = _dbService.GetOneItemFromSql("SELECT Count(*) FROM " + TABLE_NAME +
                    " WHERE MyJid = @MyJid AND ChatorJid = @ChatorJid AND " + where, p.ToArray());
                return read == null || read == DBNull.Value ? 0 : Convert.ToInt32(read);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("单人会话", "统计消息记录", ex));
                return 0;
            }
        }

        private List<CCMessageThread> Threads(string condition, params SQLiteParameter[] p)
        {
            List<CCMessageThread> list = new List<CCMessageThread>();
            try
            {
                // Each distinct ThreadID, NULL included, forms one group. Groups are ordered by
                // their earliest message, so the oldest thread comes first.
                DataTable table = Query("SELECT ThreadID, Count(*) AS MsgCount FROM " + TABLE_NAME + " WHERE MyJid = @MyJid AND ChatorJid = @ChatorJid" +
                    condition + " GROUP BY ThreadID ORDER BY Min(TimeStamp) ASC", p);
                foreach (DataRow row in table.Rows)
                {
                    list.Add(new CCMessageThread { ThreadId = row["ThreadID"].ToString(), ThreadMessageNum = Convert.ToInt32(row["MsgCount"]) });
                }
            }
            catch (Exception ex)
            {
                // Threads read before a failure stay in the returned list; the rest are dropped.
                FileService.WriteError(new CCException("单人会话", "读取会话线程", ex));
            }
            return list;
        }

        /// <summary>
        /// 查询消息并按指定列分组，组内按时间先后排列
        /// </summary>
        private Dictionary<string, List<CCMessage>> Search(string where, string keyColumn, params SQLiteParameter[] p)
        {
            Dictionary<string, List<CCMessage>> result = new Dictionary<string, List<CCMessage>>();
            try
            {
                DataTable table = Query("SELECT * FROM " + TABLE_NAME + " WHERE " + where + " ORDER BY TimeStamp ASC", p);
                foreach (DataRow row in table.Rows)
                {
                    string key = row[keyColumn].ToString();
                    // The first row for a key creates its list and later rows append, so the ORDER
                    // BY order is kept inside each group.
                    if (!result.ContainsKey(key))
                    {
                        result.Add(key, new List<CCMessage>());
                    }
                    result[key].Add(CreateMessage(row));
                }
            }
            catch (Exception ex)
            {
                // If a row fails part-way through, the groups built so far are returned rather
                // than an empty dictionary.
                FileService.WriteError(new CCException("单人会话", "查询消息记录", ex));
            }
            return result;
        }

        private static CCMessage CreateMessage(DataRow row)
        {
            CCMessage message = new CCMessage();
            message.DbId = Convert.ToInt32(row["Id"]);
            message.From = new CCJid(row["FromJid"].ToString());
            message.FromName = row["FromName"].ToString();
            message.To = new CCJid(row["ToJid"].ToString());
            message.ToName = row["ToName"].ToString();
            message.Id = row["MessageID"].ToString();
            // Any stored type other than "Text" reads as Xhtml.
            message.MessageType = row["MessageType"].ToString() == "Text" ? CCMessageType.Text : CCMessageType.Xhtml;
            // TimeStamp and DbTime are cast straight to DateTime, which relies on the adapter
            // reading those columns as dates. A failing cast ends the caller's loop through its
            // catch.
            if (row["TimeStamp"] != DBNull.Value)
            {
                message.TimeStamp = (DateTime)row["TimeStamp"];
            }
            if (row["DbTime"] != DBNull.Value)
            {
                message.DbTime = (DateTime)row["DbTime"];
            }
            message.Body = row["TextBody"].ToString();
            message.Html = row["Html"].ToString();
            message.ThreadId = row["ThreadID"].ToString();
            // Set to Chat regardless of the stored InfoType column.
            message.InfoType = CCMessageInfoType.Chat;
            string tag = row["SendOrRcvTag"].ToString();
            message.Status = tag == "receive" ? CCMessageStatus.RECV : tag == "sending" ? CCMessageStatus.SENDING
                : tag == "failed" ? CCMessageStatus.SEND_FAILED : CCMessageStatus.SEND_SUCCESS;
            // Only "y" means true; NULL or any other text reads as false.
            message.IsRead = row["IsRead"].ToString() == "y";
            message.IsDelete = row["IsDelete"].ToString() == "y";
            return message;
        }
    }
}
