/*
 * Stores notices in the local SQLite table Tb_Record_Notice and reads them back, scoped to the
 * current staff and portal JIDs. One lazily created instance holds the shared DbService.
 * SaveRecord inserts one row per notice in a single batch, GetRecord returns non-deleted rows
 * newest first, and GetNoticeLastCreateTime reports the newest stored CreateTime. Deletion and
 * read state are updated in place by row Id. Each public method logs exceptions through
 * FileService and returns false, the list built so far, or DateTime.MinValue instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using AlreVik.Data;


namespace AlreVik.Service.DatabaseDao
{
    public class NoticeRecordDao
    {
        private static readonly string TABLE_NAME = "Tb_Record_Notice";

        private DbService _dbService;
        /// <summary>
        /// Created on the first read of Instance; the private constructor means every caller shares
        /// this one object and its DbService.
        /// </summary>
        private static NoticeRecordDao instance;
        private NoticeRecordDao()
        {
            _dbService = DbService.Instance;
        }


        public static NoticeRecordDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NoticeRecordDao();
                }
                return instance;
            }
        }

        /// <summary>
        /// 保存通知消息至本地
        /// </summary>
        /// <param name="listNotice"></param>
        /// <returns></returns>
        public bool SaveRecord(List<CCNotice> listNotice)
        {
            // A null or empty list writes nothing and returns false, the same result as a failed
            // insert.
            if (listNotice != null && listNotice.Count > 0)
            {
                try
                {
                    var sqlList = new List<string>();
                    var paramsDict = new Dictionary<int, SQLiteParameter[]>();
                    for (int i = 0; i < listNotice.Count; i++)
                    {
                        var notice = listNotice[i];
                        // Stamps the caller's own notice objects, so after the call they carry the
                        // same DbTime that was written.
                        notice.DbTime = DateTime.Now;
                        // The eleven ? placeholders follow the column order, so the sp array below
                        // must keep that exact order.
                        var sql = "INSERT INTO " + TABLE_NAME + "(MyJid, PortalJid, NoticeId, Title, Content, CreateTime, DbTime, IsRead, IsDelete, Author, Creator) Values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

                        var sp = new SQLiteParameter[11];
                        // The owner JIDs come from the current account, not from the notice, so
                        // every row is filed under the logged-in staff and portal.
                        sp[0] = new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid());
                        sp[1] = new SQLiteParameter("@PortalJid", CCAccount.Instance.PortalJid.BareJid());
                        sp[2] = new SQLiteParameter("@NoticeId", notice.ID);
                        sp[3] = new SQLiteParameter("@Title", notice.Title);
                        sp[4] = new SQLiteParameter("@Content", notice.Content);
                        // The "s" format writes yyyy-MM-ddTHH:mm:ss text, the pattern
                        // GetNoticeLastCreateTime parses back, and its text order matches time
                        // order.
                        sp[5] = new SQLiteParameter("@CreateTime", notice.CreateTime.ToString("s"));
                        sp[6] = new SQLiteParameter("@DbTime", notice.DbTime.ToString("s"));
                        // Flags are stored as "y"/"n"; GetRecord reads them back
                        // case-insensitively.
                        sp[7] = new SQLiteParameter("@IsRead", notice.IsRead ? "y" : "n");
                        sp[8] = new SQLiteParameter("@IsDelete", notice.IsDelete ? "y" : "n");
                        sp[9] = new SQLiteParameter("@Author", notice.Author);
                        sp[10] = new SQLiteParameter("@Creator", notice.Creator);
                        sqlList.Add(sql);
                        // Key i is the index of the matching statement in sqlList.
                        paramsDict.Add(i, sp);
                    }

                    _dbService.ExecuteSQLBat(sqlList, paramsDict);
                    return true;
                }
                catch (Exception ex)
                {
                    FileService.WriteError(new CCException("客服通知", "保存通知", ex));
                }
            }
            return false;
        }

        /// <summary>
        /// 从本地数据库加载当前账户下的通知列表
        /// </summary>
        /// <param name="myJid"></param>
        /// <param name="portalJid"></param>
        /// <returns></returns>
        public List<CCNotice> GetRecord(CCJid myJid, CCJid portalJid)
        {
            // Stays null when no row matches, so callers get null rather than an empty list; an
            // exception partway through returns the rows read so far.
            List<CCNotice> listNotice = null;
            try
            {
                // Soft-deleted rows are excluded and the newest CreateTime comes first.
                var sql = string.Format("select * from {0} where MyJid = ? and PortalJid = ? and IsDelete = 'n' order by CreateTime Desc", TABLE_NAME);
                var ds = new DataSet();
                _dbService.GetDataTable(ds, "Tb_Record_Notice", sql, null, new[] { new SQLiteParameter("@MyJid", myJid.BareJid()), new SQLiteParameter("@PortalJid", portalJid.BareJid()) });
                var dt = ds.Tables["Tb_Record_Notice"];
                if (dt != null && dt.Rows.Count > 0)
                {
                    listNotice = new List<CCNotice>(dt.Rows.Count);
                    foreach (DataRow dr in dt.Rows)
                    {
                        var notice = new CCNotice();
                        // DbId is the row's own Id, the key DeleteReacord and SetRecordIsRead use.
                        notice.DbId = int.Parse(dr["Id"].ToString());
                        // Fills the JIDs from the current account rather than from the arguments,
                        // so they match only when the caller passes the logged-in account.
                        notice.MyJid = CCAccount.Instance.StaffJid;
                        notice.PortalJid = CCAccount.Instance.PortalJid;
                        notice.ID = dr["NoticeId"].ToString();
                        notice.Title = dr["Title"].ToString();
                        notice.Content = dr["Content"].ToString();
                        // A NULL CreateTime or DbTime leaves whatever default CCNotice gives those
                        // properties.
                        if (dr["CreateTime"] != DBNull.Value)
                        {
                            notice.CreateTime = (DateTime)dr["CreateTime"];
                        }
                        if (dr["DbTime"] != DBNull.Value)
                        {
                            notice.DbTime = (DateTime)dr["DbTime"];
                        }
                        notice.Author = dr["Author"].ToString();
                        notice.Creator = dr["Creator"].ToString();
                        notice.IsRead = dr["IsRead"].ToString().ToLower() == "y";
                        notice.IsDelete = dr["IsDelete"].ToString().ToLower() == "y";
                        listNotice.Add(notice);
                    }
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("客服通知", "加载本地通知列表", ex));
            }

            return listNotice;
        }

        /// <summary>
        /// 获取本地数据库通知的最后一条通知创建时间
        /// </summary>
        /// <param name="myJid"></param>
        /// <param name="portalJid"></param>
        public DateTime GetNoticeLastCreateTime(CCJid myJid, CCJid portalJid)
        {
            var lastCreateTime = DateTime.MinValue;
            try
            {
                // There is no IsDelete filter, so soft-deleted rows still count toward the newest
                // time; with no matching rows Max yields NULL, which is checked below.
                var sql = string.Format("select Max(CreateTime) as CreateTime from {0} where MyJid = ? and PortalJid = ?", TABLE_NAME);
                var dbTime = _dbService.GetOneItemFromSql(sql, new[] { new SQLiteParameter("@MyJid", myJid.BareJid()), new SQLiteParameter("@PortalJid", portalJid.BareJid()) });
                if (dbTime != null && dbTime != DBNull.Value)
                {
                    // If parsing fails, lastCreateTime is set to DateTime.MinValue. MinValue therefore means
                    // there are no rows or the stored text is unreadable.
                    DateTime.TryParseExact(dbTime.ToString(), "yyyy-MM-ddTHH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out lastCreateTime);
                }
                       
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("客服通知", "读取本地通知最后创建时间", ex));
            }
            return lastCreateTime;
        }

        /// <summary>
        /// 删除本地数据库的某条消息记录
        /// </summary>
        /// <param name="dbId"></param>
        /// <returns></returns>
        public bool DeleteReacord(int dbId)
        {
            int r = 0;
            try
            {
                // Marks the row rather than removing it, so GetRecord stops returning it while
                // GetNoticeLastCreateTime still sees its CreateTime.
                var sql = string.Format("update {0} set IsDelete = 'y' where Id = {1}",
                      TABLE_NAME, dbId);
                r = _dbService.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("客服通知", "删除本地缓存通知", ex));
            }
            // True only when ExecuteSQL returns a positive count; an exception leaves r at 0, so
            // false covers both failure and no row with that Id.
            return r > 0;
        }

        /// <summary>
        /// 设置本地消息为已读
        /// </summary>
        /// <param name="dbId"></param>
        /// <param name="isRead"></param>
        /// <returns></returns>
        public bool SetRecordIsRead(int dbId, bool isRead)
        {
            int r = 0;
            try
            {
                // isRead is written as the same "y"/"n" text that SaveRecord uses.
                var sql = string.Format("update {0} set IsRead = '{1}' where Id = {2}",
                     TABLE_NAME, isRead ? "y" : "n", dbId);
                r = _dbService.ExecuteSQL(sql);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("客服通知", "置本地通知为已读", ex));
            }
            return r > 0;
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, e.g. O'Neil becomes O''Neil, and passes null through
            // unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

    }
}
