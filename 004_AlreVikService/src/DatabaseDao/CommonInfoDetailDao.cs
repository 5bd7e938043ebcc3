/*
 * Keeps a local SQLite cache of common-phrase detail rows, one per combination of the current
 * account's bare JID, PathId, Type and Subtype, holding a Content string. RefreshRecord counts the
 * rows matching a CCCommoInfo's key and then calls either SaveRecord (insert) or UpdateRecord
 * (overwrite Content). GetOneRecordContent reads one Content back. DeleteRemovedByServerRecord
 * prunes rows under a path whose Type/Subtype pair is absent from a supplied list. Every method
 * catches its own exceptions, logs them through FileService.WriteError and returns false, an empty
 * string or nothing instead of throwing.
 */
#region usings

using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SQLite;
using AlreVik.Data;

#endregion

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    ///     常用语数据访问！
    /// </summary>
    public class CommonInfoDetailDao
    {
        private static readonly string TABLE_NAME = "Tb_Record_CommonInfo_Detail";
        /// <summary>
        /// Created on the first read of Instance and reused afterwards, so every caller shares the
        /// same DbService reference.
        /// </summary>
        private static CommonInfoDetailDao instance;
        private DbService _dbService;

        /// <summary>
        ///     构造函数！
        /// </summary>
        private CommonInfoDetailDao()
        {
            // Takes the shared DbService singleton, so all statements below go through that one
            // database service.
            this._dbService = DbService.Instance;
        }

        /// <summary>
        ///     单例实例！
        /// </summary>
        public static CommonInfoDetailDao Instance
        {
            get
            {
                // Only creates the object when none exists yet; later calls return the same
                // object.
                if (null == instance)
                {
                    instance = new CommonInfoDetailDao();
                }
                return instance;
            }
        }

        #region 刷新记录

        /// <summary>
        ///     刷新一条记录。没有则进行保存，有了则进行更新操作！此处无法区分服务器是否先后同步，先不管了。缓存数据终究是缓存数据，但求缓存不出问题！
        /// </summary>
        public bool RefreshRecord(CCCommoInfo commonInfo)
        {
            bool result = false;
            try
            {
                string strSql =
                    String.Format(
                        "SELECT Count(*) FROM {0} WHERE MyJid = ? AND PathId = ? AND Type = ? AND Subtype = ? ",
                        TABLE_NAME);
                // The placeholders are unnamed '?', so the array order must match their order in
                // the SQL: MyJid, PathId, Type, Subtype.
                SQLiteParameter[] parameters =
                    {
                        new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@PathId", commonInfo.PathId), new SQLiteParameter("@Type", commonInfo.Type),
                        new SQLiteParameter("@Subtype", commonInfo.SubType)
                    };
                object queryResult = this._dbService.GetOneItemFromSql(strSql, parameters);
                // A missing result, DBNull or a count of "0" means no row exists and leads to an
                // insert; any other count, such as "1", leads to an update of the existing row.
                if (null == queryResult || DBNull.Value == queryResult || queryResult.ToString() == "0")
                {
                    // The result of the chosen call is passed straight back, so RefreshRecord
                    // reports false if either the insert or the update affected no rows.
                    result = this.SaveRecord(commonInfo);
                }
                else
                {
                    result = this.UpdateRecord(commonInfo);
                }
            }
            catch (Exception ex)
            {
                // On an exception the result stays false.
                FileService.WriteError(new CCException("常用语", "用后台数据刷新本地缓存的常用语类详情", ex));
            }
            return result;
        }

        #endregion

        #region 保存记录

        /// <summary>
        ///     保存记录！
        /// </summary>
        public bool SaveRecord(CCCommoInfo commonInfo)
        {
            int result = 0;
            try
            {
                String strSql = "INSERT INTO " + TABLE_NAME
                                + "(MyJid, PathId, Type, Subtype, Content) values(?, ?, ?, ?, ?)";
                SQLiteParameter[] parameters =
                    {
                        new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@PathId", commonInfo.PathId), new SQLiteParameter("@Type", commonInfo.Type),
                        new SQLiteParameter("@Subtype", commonInfo.SubType),
                        new SQLiteParameter("@Content", commonInfo.Content)
                    };
                // MyJid is always taken from the logged-in account, never from the CCCommoInfo.
                result = _dbService.ExecuteSQL(strSql, parameters, null);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "保存常用语类型详情到本地数据库", ex));
            }
            // True only if ExecuteSQL returned a positive count; after a caught exception result
            // is still 0, so the method returns false.
            return result > 0;
        }

        #endregion

        #region 更新记录

        /// <summary>
        ///     更新记录！暂时无法区分：如果本地记录和服务器都修改了，应以哪个为准。不进行本地和服务器数据优先级比较，毕竟本地只是客户端缓存！服务器优先！
        /// </summary>
        public bool UpdateRecord(CCCommoInfo commonInfo)
        {
            int result = 0;
            try
            {
                String strSql = "UPDATE " + TABLE_NAME
                                +
                                " SET Content = ? WHERE MyJid = ? AND PathId = ? AND Type = ? AND Subtype = ? ";
                // Content comes first here because its SET placeholder appears before the four
                // WHERE placeholders.
                SQLiteParameter[] parameters =
                    {
                        new SQLiteParameter("@Content", commonInfo.Content),
                        new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@PathId", commonInfo.PathId), new SQLiteParameter("@Type", commonInfo.Type),
                        new SQLiteParameter("@Subtype", commonInfo.SubType)
                    };
                result = this._dbService.ExecuteSQL(strSql, parameters, null);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "刷新本地缓存的常用语类型详情", ex));
            }
            // Returns false when no row matched the key, since then zero rows are updated.
            return result > 0;
        }

        #endregion

        #region 获取记录

        /// <summary>
        ///     获取一条记录！
        /// </summary>
        public String GetOneRecordContent(String pathId, String type, String subtype)
        {
            String result = String.Empty;
            try
            {
                String strSql =
                    "SELECT Content FROM " + TABLE_NAME +
                    " WHERE MyJid = ? AND PathId = ?  AND Type = ? AND Subtype = ? ";
                SQLiteParameter[] parameters =
                    {
                        new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid()),
                        new SQLiteParameter("@PathId", pathId), new SQLiteParameter("@Type", type),
                        new SQLiteParameter("@Subtype", subtype)
                    };
                // Reads the Content of the first matching row for the current account.
                Object obj = this._dbService.GetOneItemFromSql(strSql, parameters);
                // When no row matches or Content is NULL, the method returns String.Empty, so
                // callers cannot tell a missing row from an empty Content.
                if (null != obj && DBNull.Value != obj)
                {
                    result = obj.ToString();
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "从本地数据库获取一种常用语类型的详细内容", ex));
            }
            return result;
        }

        #endregion

        #region 删除移除的记录

        /// <summary>
        ///     删除从服务器移除的记录！
        /// </summary>
        public void DeleteRemovedByServerRecord(CCJid myJid, List<CCCommoInfoType> listCommonInfoType, String pathId)
        {
            try
            {
                // Unlike the other methods, the JID is taken from the myJid argument rather than
                // the logged-in account.
                String strSql = String.Format("DELETE FROM {0} WHERE MyJid = ? AND PathId = ?", TABLE_NAME);
                List<SQLiteParameter> parameters = new List<SQLiteParameter>
                    {
                        new SQLiteParameter("@MyJid", myJid.BareJid()),
                        new SQLiteParameter("@PathId", pathId)
                    };
                // With a null or empty list no extra condition is added, so every row of this JID
                // and path is deleted.
                if (null != listCommonInfoType && listCommonInfoType.Count > 0)
                {
                    StringBuilder subBuilder = new StringBuilder(" AND (");
                    // Each listed pair adds "(Type <> ? OR Subtype <> ?)", joined by AND; for two
                    // pairs the clause is " AND ((Type <> ? OR Subtype <> ?) AND (Type <> ? OR
                    // Subtype <> ?)) ", so a row is deleted only when it matches none of the
                    // listed pairs.
                    for (int i = 0; i < listCommonInfoType.Count; i++)
                    {
                        CCCommoInfoType commonType = listCommonInfoType[i];
                        if (i < listCommonInfoType.Count - 1)
                        {
                            subBuilder.Append("(Type <> ? OR Subtype <> ?) AND ");
                        }
                        else
                        {
                            // The last element closes the outer parenthesis opened by " AND (".
                            subBuilder.Append("(Type <> ? OR Subtype <> ?)) ");
                        }
                        // Parameters are added in loop order, Type then Subtype, matching the
                        // order of the placeholders just appended.
                        parameters.Add(new SQLiteParameter("@Type" + i, commonType.Type));
                        // The Subtype column is compared with the list element's Subname value.
                        parameters.Add(new SQLiteParameter("@Subtype" + i, commonType.Subname));
                    }
                    strSql += subBuilder.ToString();
                }
                // The number of deleted rows is not used; failures are only logged.
                this._dbService.ExecuteSQL(strSql, parameters.ToArray(), null);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "同步删除从服务器移除的常用语信息。", ex));
            }
        }

        #endregion
    }
}
