/*
 * Stores and reads each local account's conversation-list entries in the SQLite table
 * Tb_Record_ChatSum, through the shared DbService. SaveRecord inserts a new entry,
 * UpdateLastPartMessage refreshes an existing one, and DeleteChator hides an entry by flagging it.
 * GetMyAllChator and GetOneChator turn rows back into CCChator objects through
 * CreateChatorByDbRecord. An entry counts as pinned when its ZDTime differs from its DbTime, and
 * every write keeps to that rule. Failures are logged through FileService and reported as false,
 * null or an empty list, never thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using AlreVik.Data;

namespace AlreVik.Service.DatabaseDao
{
    public class ChatSumRecordDao
    {
        static readonly string TABLE_NAME = "Tb_Record_ChatSum";

        private DbService _dbService;           //本地数据库访问服务

        /// <summary>
        /// Created lazily on the first read of Instance and reused for the rest of the process.
        /// </summary>
        private static ChatSumRecordDao instance;

        private ChatSumRecordDao()
        {
            // Every DAO method goes through this shared database service.
            _dbService = DbService.Instance;
        }

        public static ChatSumRecordDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChatSumRecordDao();
                }
                return instance;
            }
        }

        #region 保存会话到数据库

        /// <summary>
        /// 保存会话记录
        /// </summary>
        /// <param name="myJid"></param>
        /// <param name="chator"></param>
        public bool SaveRecord(CCJid myJid, CCChator chator)
        {
            int result = 0;

            // Giving ZdTime the same value as DbTime saves the entry unpinned, because
            // CreateChatorByDbRecord reads pinned as "ZDTime differs from DbTime". The new times
            // are also written back into the caller's chator object.
            chator.DbTime = DateTime.Now;
            chator.ZdTime = chator.DbTime;
            
            string partMessage = chator.LastMsg;
            // Only a preview is stored. An 80-character LastMsg keeps its first 50 characters,
            // while a null or short message is stored as it is.
            if (!String.IsNullOrEmpty(chator.LastMsg) && chator.LastMsg.Length > 50)
            {
                partMessage = chator.LastMsg.Substring(0, 50);
            }

            try
            {
                // The ? placeholders are positional, so the array below must list its values in
                // the same order as the column list.
                string sql = string.Format("INSERT INTO {0}(MyJid, ShowJidOrRoomId, ShowName, ContactType, DbTime, ZDTime, TimeStamp, PartMessage, InfoType, IsDelete) " +
                    "VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", TABLE_NAME);          //创建SQL语句
                SQLiteParameter[] p ={                   //绑定参数值
                        new SQLiteParameter("@MyJid", myJid.BareJid()),
                        new SQLiteParameter("@ShowJidOrRoomId", chator.ChatorJid.BareJid()),
                        new SQLiteParameter("@ShowName",chator.ShowName),
                        new SQLiteParameter("@ContactType",ContactTypeConvert.ConvertContactType2Int(chator.ContactType)),
                        new SQLiteParameter("@DbTime",chator.DbTime.ToString("s")),
                        new SQLiteParameter("@ZDTime",chator.ZdTime.ToString("s")),
                        new SQLiteParameter("@TimeStamp",chator.TimeStamp.ToString("s")),
                        new SQLiteParameter("@PartMessage",partMessage),
                        new SQLiteParameter("@InfoType",MessageInfoTypeConvert.ConvertMessageInfoType2Int(chator.Type)),
                        new SQLiteParameter("@IsDelete","n")
                    };
                // Returns the number of rows affected. If an exception is thrown it is logged,
                // result stays 0, and the method returns false.
                result = _dbService.ExecuteSQL(sql, p);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "保存会话记录到本地数据库", ex));
            }

            return result > 0;
        }

        #endregion

        #region 判断会话记录是否已存在

        /// <summary>
        /// 判断会话记录是否已存在
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <returns></returns>
        public bool JugementChatorIsSaved(CCJid myJid, CCJid chatorJid, CCContactType type)
        {
            int result = 0;

            try
            {
                // Both JID filters use LIKE with a trailing %, so they match the bare JID and any
                // value that starts with it. Single quotes are doubled by EscapeSql because the
                // values are written into the SQL text.
                string queryString = string.Format("SELECT Count(Id) FROM {0} WHERE MyJid LIKE '{1}%' AND " +
                    "ShowJidOrRoomId LIKE '{2}%' AND ContactType = {3}", TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(chatorJid.BareJid()), ContactTypeConvert.ConvertContactType2Int(type));

                Object read = _dbService.GetOneItemFromSql(queryString);
                // A missing or NULL count is treated as 0, so the answer is "not saved".
                if (read != null && read != DBNull.Value)
                {
                    result = int.Parse(read.ToString());
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "判断当前会话记录是否存在。", ex));
            }

            return result > 0;
        }

        #endregion

        #region 更新会话记录的最后一条消息部分信息

        /// <summary>
        /// 更新会话记录的最后一条消息部分信息
        /// </summary>
        public bool UpdateLastPartMessage(CCJid myJid, CCJid chatorJid, CCContactType type, CCMessageInfoType infoType, string showName, string partMessage, DateTime dbTime, DateTime timeStamp)
        {
            int result = 0;

            try
            {
                // In an UPDATE, every expression reads the row's old values. The CASE therefore
                // compares the old ZDTime with the old DBTime: an unpinned row has its ZDTime
                // moved along with the new DbTime and stays unpinned, while a pinned row keeps its
                // ZDTime.
                string updSql = string.Format("UPDATE {0} SET ShowName = ?, PartMessage = ?, ZDTime = (case when ZDTime = DBTime then ? else ZDTime end), DbTime = ?," +
                    "TimeStamp = ?, InfoType = ?, IsDelete = 'n' WHERE MyJid LIKE ? || '%' AND ShowJidOrRoomId LIKE ? || '%' AND ContactType = ?", TABLE_NAME);
                SQLiteParameter[] p ={                   //绑定参数值
                        new SQLiteParameter("@ShowName", showName ?? string.Empty),
                        new SQLiteParameter("@PartMessage", partMessage != null && partMessage.Length > 50 ? partMessage.Substring(0, 50) : partMessage),
                        new SQLiteParameter("@ZDTime", dbTime.ToString("s")),
                        new SQLiteParameter("@DbTime", dbTime.ToString("s")),
                        new SQLiteParameter("@TimeStamp", timeStamp.ToString("s")),
                        new SQLiteParameter("@InfoType", MessageInfoTypeConvert.ConvertMessageInfoType2Int(infoType)),
                        new SQLiteParameter("@MyJid", myJid.BareJid()),
                        new SQLiteParameter("@ShowJidOrRoomId", chatorJid.BareJid()),
                        new SQLiteParameter("@ContactType", ContactTypeConvert.ConvertContactType2Int(type))
                    };

                // Nothing is inserted when no row matches. The count is then 0 and the method
                // returns false.
                result = _dbService.ExecuteSQL(updSql, p);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "更新会话记录最后一条消息。", ex));
            }
            return result > 0;
        }

        #endregion

        #region 获取我的所有会话记录

        /// <summary>
        /// 获取我的所有会话记录
        /// </summary>
        public List<CCChator> GetMyAllChator(CCJid myJid)
        {
            List<CCChator> chatorList = new List<CCChator>();

            try
            {
                // Rows flagged as deleted are left out, and the newest TimeStamp comes first.
                string queryString = string.Format("SELECT * FROM {0} WHERE MyJid LIKE '{1}%' AND (IsDelete <> 'y') ORDER BY TimeStamp DESC ",
                    TABLE_NAME, EscapeSql(myJid.BareJid()));

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "ChatSum", queryString);

                DataTable dt = ds.Tables["ChatSum"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    // If one row fails to convert, the exception leaves the loop. The catch logs
                    // it, and the list is returned with the rows converted before it.
                    foreach (DataRow row in dt.Rows)
                    {
                        CCChator chator = CreateChatorByDbRecord(row, myJid);
                        chatorList.Add(chator);
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "加载我的会话列表。", ex));
            }
            return chatorList;
        }

        public CCChator GetOneChator(CCJid myJid, CCJid chatorJid, CCContactType contactType)
        {
			CCChator chat = null;
            try
            {
                // There is no IsDelete filter here, so hidden entries are returned too.
                string queryString = string.Format("SELECT * FROM {0} WHERE MyJid LIKE '{1}%' AND ShowJidOrRoomId LIKE '{2}%' AND ContactType = {3}",
                    TABLE_NAME, EscapeSql(myJid.BareJid()), EscapeSql(chatorJid.BareJid()),ContactTypeConvert.ConvertContactType2Int(contactType));

                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, "ChatSum", queryString);

                DataTable dt = ds.Tables["ChatSum"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    // There is no ORDER BY, so when the prefix match finds several rows, this is
                    // whichever row SQLite returns first.
                    DataRow row = dt.Rows[0];
                    chat = CreateChatorByDbRecord(row, myJid);
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "加载指定的会话记录。", ex));
            }
            return chat;
        }

        private CCChator CreateChatorByDbRecord(DataRow row, CCJid myJid)
        {
            CCChator chat = new CCChator();
            // Id must be present and numeric. Otherwise int.Parse throws, and the calling method's
            // catch handles it.
            chat.DbId = int.Parse(row["Id"].ToString());
            if (row["ShowJidOrRoomId"] != DBNull.Value)
            {
                chat.ChatorJid = new CCJid(row["ShowJidOrRoomId"].ToString());
            }
            // A NULL ShowName becomes an empty string, because DBNull converts to "".
            chat.ShowName = row["ShowName"].ToString();
            if (row["ContactType"] != DBNull.Value)
            {
                int contactType = int.Parse(row["ContactType"].ToString());
                chat.ContactType = ContactTypeConvert.ConvertInt2ContactType(contactType);
            }
            // These casts need the provider to return DateTime values for the three time columns.
            // A NULL value throws InvalidCastException.
            chat.DbTime = (DateTime)row["DbTime"];
            chat.TimeStamp = (DateTime)row["TimeStamp"];
            DateTime zdTime = (DateTime)row["ZDTime"];
            // Pinned means ZDTime differs from DbTime. SaveRecord and DeleteChator both make the
            // two equal, which leaves an entry unpinned.
            chat.IsStickyOnTop = !(zdTime.CompareTo(chat.DbTime) == 0);

            chat.LastMsg = row["PartMessage"].ToString();

            if (row["InfoType"] != DBNull.Value)
            {
                int infoType = int.Parse(row["InfoType"].ToString());
                chat.Type = MessageInfoTypeConvert.ConvertInt2MessageInfoType(infoType);
            }
            // Compared case-insensitively, so "Y" and "y" both count as deleted.
            chat.IsDelete = "y".Equals(row["IsDelete"].ToString().ToLower());
            return chat;
        }

        #endregion

        #region 从我的会话列表中删除某一记录

        /// <summary>
        /// 从我的会话列表中删除某一记录
        /// </summary>
        /// <returns></returns>
        /// <param name="dbId"></param>
        public bool DeleteChator(int dbId)
        {
            int result = 0;

            try
            {
                // Hides the row rather than removing it. It also clears the preview, unpins the
                // row by setting ZDTime to DBTime, and resets InfoType to Chat, so a later
                // UpdateLastPartMessage revives a clean, unpinned entry.
                string sql = string.Format("UPDATE {0} SET PartMessage = '{1}', ZDTime = DBTime, InfoType = {2}, IsDelete = 'y' WHERE Id = {3}",
                    TABLE_NAME, string.Empty, MessageInfoTypeConvert.ConvertMessageInfoType2Int(CCMessageInfoType.Chat), dbId);
                // Returns true only when a row with this Id exists.
                result = _dbService.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("会话列表", "删除指定的会话记录。", ex));
            }

            return result > 0;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // O'Neil becomes O''Neil, which SQL reads as one literal quote. Null passes through as
            // null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
