/*
 * Stores group-room messages for the signed-in account in the SQLite table Tb_Record_Huddle and
 * reads them back for room history views and searches. SaveRecord inserts a single message, and
 * JugementRecordIsSaved checks whether a message ID is already stored for a room. Thread queries
 * group a room's messages by ThreadID, either to count them per thread or to load whole threads.
 * Search methods filter by day, customer JID or text, and group results by the room's bare JID.
 * Every reader turns rows into CCRoomMessage objects through CreateRoomMsgInfoByDbRecord. Errors
 * are logged and returned as false or empty collections.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using AlreVik.Data;

namespace AlreVik.Service.DatabaseDao
{
    public class HuddleRecordDao
    {
        static readonly string TABLE_NAME = "Tb_Record_Huddle";

        private DbService _dbService;           //本地数据库访问服务

        /// <summary>
        /// Created lazily on the first read of Instance. All callers then share that instance and
        /// its DbService.
        /// </summary>
        private static HuddleRecordDao instance;

        private HuddleRecordDao()
        {
            _dbService = DbService.Instance;
        }

        public static HuddleRecordDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HuddleRecordDao();
                }
                return instance;
            }
        }

        #region 保存房间内消息信息

        public bool SaveRecord(CCRoomMessage roomMessage, string fromName)
        {
            int result = 0;
            // The caller's message object receives the save time before the insert runs.
            roomMessage.DbTime = DateTime.Now;
            // Every type other than Text is stored as "Xhtml".
            string msgType = roomMessage.MessageType == CCMessageType.Text ? "Text" : "Xhtml";
            // Always 0. The read-state update and both thread-count queries only consider InfoType
            // 0, so every message saved here is included in them.
            int infoType = 0;
            // The reader maps a stored tag of "receive" or "sending" to a status, and treats any
            // other tag as sent successfully.
            string sendOrRecvTag = ChatMessageRecordDao.GetMsgSendOrRecvStatusStr(roomMessage.Status);
            try
            {
                // The 17 positional placeholders are filled in array order, so the column list and
                // the parameter array must stay in step.
                string sql = "INSERT INTO " + TABLE_NAME +
                    "(MyJid,FromJid, FromName,RoomJid,MessageID,MessageType,TimeStamp,DbTime,TextBody, Html,ThreadID,SendOrRcvTag,InfoType, IsRead, IsDelete, CustomerJid, IsConsultation) " +
                    "values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
                SQLiteParameter[] p ={                   //绑定参数值
                        new SQLiteParameter("@MyJid",CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@FromJid",roomMessage.From.FullJid()),
                        new SQLiteParameter("@FromName",fromName),
                        new SQLiteParameter("@RoomJid",roomMessage.From.BareJid()),
                        new SQLiteParameter("@MessageID",roomMessage.Id),
                        new SQLiteParameter("@MessageType",msgType),
                        new SQLiteParameter("@TimeStamp",roomMessage.TimeStamp.ToString("s")),
                        new SQLiteParameter("@DbTime",roomMessage.DbTime.ToString("s")),
                        new SQLiteParameter("@TextBody",roomMessage.Body),
                        new SQLiteParameter("@Html",roomMessage.Html),
                        new SQLiteParameter("@ThreadID",roomMessage.ThreadId),
                        new SQLiteParameter("@SendOrRcvTag",sendOrRecvTag),
                        new SQLiteParameter("@InfoType",infoType),
                        new SQLiteParameter("@IsRead",roomMessage.IsRead?"y":"n"),
                        new SQLiteParameter("@IsDelete", roomMessage.IsDelete?"y":"n"),
                        new SQLiteParameter("@CustomerJid",roomMessage.ConsultationBareJid),
                        new SQLiteParameter("@IsConsultation",roomMessage.IsConsultation?"y":"n")
                    };
                result = _dbService.ExecuteSQL(sql, p);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "保存房间内消息到本地数据库", ex));
            }
            return result > 0;
        }

        #endregion

        #region 判断当前记录是否存在

        /// <summary>
        /// 判断当前记录是否存在
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="roomJid"></param>
        /// <returns></returns>
        public bool JugementRecordIsSaved(string msgId, string roomJid)
        {
            int result = 0;

            try
            {
                // MessageID and RoomJid must match exactly, while MyJid is a prefix match. A room
                // passed in a different form, such as with a resource, therefore finds nothing.
                string queryString = string.Format("select count(MessageID) from {0} where MessageID = '{1}' " +
                    "And MyJid like '{2}%' And RoomJid = '{3}'", TABLE_NAME, EscapeSql(msgId), EscapeSql(CCAccount.Instance.StaffJid.BareJid()), EscapeSql(roomJid));
                Object read = _dbService.GetOneItemFromSql(queryString);
                if (read != null && read != DBNull.Value)
                {
                    result = int.Parse(read.ToString());
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "判断当前房间内消息是否已存", ex));
            }

            return result > 0;
        }

        #endregion

        #region 置房间内所有消息为已读

        /// <summary>
        /// 置房间内所有消息为已读
        /// </summary>
        /// <param name="roomJid">对应房间Jid</param>
        /// <returns></returns>
        public bool SetHuddleAllRecordIsReaded(CCJid roomJid)
        {
            int result = 0;
            try
            {
                // The prefix match on FromJid catches every stored full JID that begins with the
                // room's bare JID, so all senders in the room are covered.
                string queryString = string.Format("Update {0} set IsRead = 'y' where  MyJid like ? || '%' And FromJid Like ? || '%' And InfoType = 0", TABLE_NAME);
                SQLiteParameter[] p ={
                        new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@FromJid", roomJid.BareJid())
                    };
                result = _dbService.ExecuteSQL(queryString, p);

            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "置当前房间内消息全部已读", ex));
            }

            return result > 0;
        }
        #endregion

        #region 读取某个房间下不同线程对应的会话记录的条数

        /// <summary>
        /// 读取会话记录
        /// </summary>
        public List<CCMessageThread> GetTheadIdAndThreadMsgNumStack(CCJid myJid, CCJid roomJid)
        {
            List<CCMessageThread> threadList = new List<CCMessageThread>();

            try
            {
                // GROUP BY ThreadID returns one row per thread, with MsgCount holding that
                // thread's number of messages. Only InfoType 0 rows are counted.
                string queryString = string.Format("select distinct(ThreadID), Count(*) as MsgCount from {0} where MyJid like '{1}%' and RoomJid like '{2}%' And InfoType in(0) group by ThreadID order by TimeStamp asc",
                    TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(roomJid.BareJid()));

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "TbRecordHuddle", queryString);

                DataTable dt = ds.Tables["TbRecordHuddle"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int index = 0; index < dt.Rows.Count; index++)
                    {
                        DataRow row = dt.Rows[index];
                        CCMessageThread messageThread = new CCMessageThread
                        {
                            ThreadId = row["ThreadID"].ToString(),
                            ThreadMessageNum = int.Parse(row["MsgCount"].ToString())
                        };

                        threadList.Add(messageThread);
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "读取消息记录！", ex));
            }

            return threadList;
        }

        /// <summary>
        /// 查询指定特定某一天的会话记录信息
        /// </summary>
        /// <param name="myJid">当前用户Jid</param>
        /// <param name="roomJid">房间Jid</param>
        /// <param name="dateDay">指定的某天</param>
        /// <returns></returns>
        public List<CCMessageThread> SearchGivenDayThreadInfo(CCJid myJid, CCJid roomJid, DateTime dateDay)
        {
            List<CCMessageThread> threadList = new List<CCMessageThread>();

            try
            {
                // The range runs from 00:00:00 to 23:59:59 of the given day, and BETWEEN includes
                // both ends. Because the values use the "s" format, text comparison follows time
                // order.
                string queryString = string.Format("select distinct(ThreadID), Count(*) as MsgCount from {0} where MyJid like '{1}%' and RoomJid like '{2}%' And InfoType in(0) " +
                    "And TimeStamp Between '{3}' And '{4}'  group by ThreadID order by TimeStamp asc",
                    TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(roomJid.BareJid()), new DateTime(dateDay.Year, dateDay.Month, dateDay.Day, 0, 0, 0).ToString("s"),
                    new DateTime(dateDay.Year, dateDay.Month, dateDay.Day, 23, 59, 59).ToString("s"));

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "TbRecordHuddle", queryString);

                DataTable dt = ds.Tables["TbRecordHuddle"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int index = 0; index < dt.Rows.Count; index++)
                    {
                        DataRow row = dt.Rows[index];
                        CCMessageThread messageThread = new CCMessageThread
                        {
                            ThreadId = row["ThreadID"].ToString(),
                            ThreadMessageNum = int.Parse(row["MsgCount"].ToString())
                        };

                        threadList.Add(messageThread);
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "查询特定某天的消息记录！", ex));
            }

            return threadList;
        }
        #endregion

        #region 根据线程Id读取对应的会话记录

        /// <summary>
        /// 根据DataRow创建房间内消息记录信息
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private CCRoomMessage CreateRoomMsgInfoByDbRecord(DataRow row)
        {
            CCRoomMessage roomMessage = new CCRoomMessage();

            roomMessage.From = new CCJid(row["FromJid"].ToString());
            roomMessage.Body = row["TextBody"].ToString();
            roomMessage.Html = row["Html"].ToString();
            int infoType;
            int.TryParse(row["InfoType"].ToString(), out infoType);

            // A NULL time leaves the property at whatever value a new CCRoomMessage holds.
            if (row["TimeStamp"] != DBNull.Value)
            {
                roomMessage.TimeStamp = (DateTime)row["TimeStamp"];
            }
            if (row["DbTime"] != DBNull.Value)
            {
                roomMessage.DbTime = (DateTime)row["DbTime"];
            }
            // Defaults to sent. Only the tags "receive" and "sending", compared
            // case-insensitively, change it.
            roomMessage.Status = CCMessageStatus.SEND_SUCCESS;
            if (row["SendOrRcvTag"].ToString().ToLower() == "receive")
            {
                roomMessage.Status = CCMessageStatus.RECV;
            }
            else if (row["SendOrRcvTag"].ToString().ToLower() == "sending")
            {
                roomMessage.Status = CCMessageStatus.SENDING;
            }

            // A NULL IsRead counts as read, while a NULL IsDelete (below) counts as not deleted.
            if (row["IsRead"] == DBNull.Value || row["IsRead"].ToString().ToLower() == "y")
            {
                roomMessage.IsRead = true;
            }
            if (row["IsDelete"] != DBNull.Value && row["IsDelete"].ToString().ToLower() == "y")
            {
                roomMessage.IsDelete = true;
            }

            roomMessage.Id = row["MessageID"].ToString();

            roomMessage.ThreadId = row["ThreadID"].ToString();
            roomMessage.ConsultationBareJid = row["CustomerJid"].ToString();
            // A NULL IsConsultation converts to "" and so reads as false.
            roomMessage.IsConsultation = "y".Equals(row["IsConsultation"].ToString().ToLower());
            return roomMessage;
        }

        /// <summary>
        /// 根据线程Id读取会话记录
        /// </summary>
        public List<CCRoomMessage> GetRecordByThreadId(CCJid myJid, CCJid roomJid, string threadId)
        {
            List<CCRoomMessage> roomMessageList = new List<CCRoomMessage>();

            try
            {
                string queryString = string.Format("select * from {0} where MyJid like '{1}%' and RoomJid like '{2}%' and ThreadID = '{3}' order by TimeStamp asc",
                    TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(roomJid.BareJid()), EscapeSql(threadId));

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "HuddleRecord", queryString);

                DataTable dt = ds.Tables["HuddleRecord"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int index = 0; index < dt.Rows.Count; index++)
                    {
                        CCRoomMessage chatMessage = CreateRoomMsgInfoByDbRecord(dt.Rows[index]);
                        // Set again from the argument. Rows can only match when their ThreadID
                        // equals threadId, so the value is the same.
                        chatMessage.ThreadId = threadId;
                        roomMessageList.Add(chatMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "读取消息记录！", ex));
            }

            return roomMessageList;
        }

        /// <summary>
        /// 根据若干个线程Id读取会话记录
        /// </summary>
        public Dictionary<string, List<CCRoomMessage>> GetRecordByThreadIdArray(CCJid myJid, CCJid roomJid, string[] threadArray)
        {
            Dictionary<string, List<CCRoomMessage>> resultDic = new Dictionary<string, List<CCRoomMessage>>();

            try
            {
                // Builds a quoted, comma-separated list. For { "t1", "t2" } it yields 't1', 't2',
                // and each ID has its quotes doubled. An empty array yields empty text.
                StringBuilder threadIdStr = new StringBuilder("");
                for (int index = 0; index < threadArray.Length; index++)
                {
                    if (index != threadArray.Length - 1)
                    {
                        threadIdStr.Append(string.Format("'{0}', ", EscapeSql(threadArray[index])));
                    }
                    else
                    {
                        threadIdStr.Append(string.Format("'{0}'", EscapeSql(threadArray[index])));
                    }
                }
                // Thread IDs must match exactly, and rows arrive oldest first.
                string queryString = string.Format("select * from {0} where MyJid like '{1}%' and (RoomJid like '{2}%') and ThreadID in ({3}) order by TimeStamp asc",
                    TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(roomJid.BareJid()), threadIdStr.ToString());

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "HuddleRecord", queryString);

                DataTable dt = ds.Tables["HuddleRecord"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        CCRoomMessage chatMessage = CreateRoomMsgInfoByDbRecord(row);

                        // Rows are grouped by their stored ThreadID. Because the query sorts by
                        // TimeStamp, each list ends up oldest first, and a thread with no rows
                        // gets no key.
                        if (resultDic.ContainsKey(chatMessage.ThreadId))
                        {
                            resultDic[chatMessage.ThreadId].Add(chatMessage);
                        }
                        else
                        {
                            resultDic.Add(chatMessage.ThreadId, new List<CCRoomMessage> { chatMessage });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "读取消息记录！", ex));
            }

            return resultDic;
        }

        #endregion

        #region 查询会话记录

        /// <summary>
        /// 查询会话记录
        /// </summary>
        public Dictionary<string, List<CCRoomMessage>> SearchRecord(DateTime dateTimeDate, bool isConsultation, CCJid myJid)
        {
            Dictionary<string, List<CCRoomMessage>> resultDic = new Dictionary<string, List<CCRoomMessage>>();

            try
            {
                // For a chosen day D, the range runs from 23:59:59 on the day before D to 23:59:59
                // on D, and BETWEEN includes both ends.
                DateTime previousDay = dateTimeDate.AddDays(-1);
                DateTime startTime = new DateTime(previousDay.Year, previousDay.Month, previousDay.Day, 23, 59, 59);
                DateTime endTime = new DateTime(dateTimeDate.Year, dateTimeDate.Month, dateTimeDate.Day, 23, 59, 59);
                string queryString = String.Format("SELECT * FROM {0} WHERE MyJid LIKE '{1}%' AND TimeStamp BETWEEN '{2}' AND '{3}' AND IsConsultation = '{4}'", TABLE_NAME, EscapeSql(myJid.BareJid()), startTime.ToString("s"), endTime.ToString("s"), isConsultation ? 'y' : 'n');
                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "HuddleRecord", queryString);

                DataTable dt = ds.Tables["HuddleRecord"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        CCRoomMessage chatMessage = CreateRoomMsgInfoByDbRecord(row);

                        // Results are keyed by the bare form of FromJid, which is the room's JID.
                        // Each room's messages keep the order in which SQLite returned the rows.
                        string name = chatMessage.From.BareJid();
                        if (resultDic.ContainsKey(name))
                        {
                            resultDic[name].Add(chatMessage);
                        }
                        else
                        {
                            resultDic.Add(name, new List<CCRoomMessage> { chatMessage });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "查询消息记录！", ex));
            }

            return resultDic;
        }

        /// <summary>
        /// 通过聊天人JID查询会话记录，结果以群组的形式返回
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <returns></returns>
        public Dictionary<string, List<CCRoomMessage>> SearchRecord(string chatorJid, bool isConsultation, CCJid myJid)
        {
            Dictionary<string, List<CCRoomMessage>> resultDic = new Dictionary<string, List<CCRoomMessage>>();

            try
            {
                // CustomerJid only has to contain the given text, because of the % on both sides.
                // With an empty string, every row of the chosen consultation kind matches.
                string queryString = String.Format("SELECT * FROM {0} WHERE MyJid LIKE '{1}%' AND CustomerJid  Like '%{2}%' AND IsConsultation = '{3}'", TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(chatorJid), isConsultation ? 'y' : 'n');
                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "HuddleRecord", queryString);

                DataTable dt = ds.Tables["HuddleRecord"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        CCRoomMessage chatMessage = CreateRoomMsgInfoByDbRecord(row);

                        string name = chatMessage.From.BareJid();
                        if (resultDic.ContainsKey(name))
                        {
                            resultDic[name].Add(chatMessage);
                        }
                        else
                        {
                            resultDic.Add(name, new List<CCRoomMessage> { chatMessage });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "查询消息记录！", ex));
            }

            return resultDic;
        }

        #endregion

        #region 根据关键字搜索会话记录

        /// <summary>
        /// 根据关键字搜索会话记录
        /// </summary>
        /// <param name="msgContextFilter"></param>
        /// <returns></returns>
        public Dictionary<string, List<CCRoomMessage>> SearchRecordByTextBody(string msgContextFilter, bool isConsultation, CCJid myJid)
        {
            Dictionary<string, List<CCRoomMessage>> resultDic = new Dictionary<string, List<CCRoomMessage>>();

            try
            {
                // Only messages stored without Html are searched, so rich-text messages never
                // match. The keyword can appear anywhere in TextBody.
                string queryString = String.Format("SELECT * FROM {0} WHERE MyJid LIKE '{1}%' AND TextBody LIKE '%{2}%' AND IsConsultation = '{3}' AND (Html Is Null OR Html = '')", TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(msgContextFilter), isConsultation ? 'y' : 'n');
                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "HuddleRecord", queryString);

                DataTable dt = ds.Tables["HuddleRecord"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        CCRoomMessage chatMessage = CreateRoomMsgInfoByDbRecord(row);

                        string name = chatMessage.From.BareJid();
                        if (resultDic.ContainsKey(name))
                        {
                            resultDic[name].Add(chatMessage);
                        }
                        else
                        {
                            resultDic.Add(name, new List<CCRoomMessage> { chatMessage });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("群会话", "查询消息记录！", ex));
            }

            return resultDic;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal. For example,
            // it's becomes it''s. Null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
