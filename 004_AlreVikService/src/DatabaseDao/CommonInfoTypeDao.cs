/*
 * Keeps the Content of CCCommoInfo records in a local SQLite table, one row per current staff
 * account and PathId. RefreshRecord counts the matching rows and calls SaveRecord when there are
 * none or UpdateRecord otherwise, so repeated refreshes change one row in place. Every method
 * takes the account from CCAccount.Instance.StaffJid in its bare form, which keeps the rows of
 * different staff accounts apart. Each method logs exceptions through FileService and returns
 * false or an empty string instead of throwing.
 */
using System;
using System.Data.SQLite;
using AlreVik.Data;

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    /// 常用语分类数据访问类
    /// </summary>
    public class CommonInfoTypeDao
    {
        /// <summary>
        /// Shared database service from DbService.Instance; all reads and writes go through it.
        /// </summary>
        DbService _dbService;
        private CommonInfoTypeDao()
        {
            _dbService = DbService.Instance;
        }

        private static CommonInfoTypeDao instance;
        /// <summary>
        /// Created on the first read and returned on each later read, so every caller shares one
        /// object.
        /// </summary>
        public static CommonInfoTypeDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CommonInfoTypeDao();
                }
                return instance;
            }
        }

        private static readonly string TABLE_NAME = "Tb_Record_CommonInfo_Type";

        /// <summary>
        /// Doubles each single quote and maps null to an empty string, so a value fits inside the
        /// quoted literals that RefreshRecord and GetOneRecordContent build; for example a'b
        /// becomes a''b.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 刷新常用语类型表数据
        /// </summary>
        public bool RefreshRecord(CCCommoInfo commonInfo)
        {
            // False on any exception, and also when the chosen insert or update reports no
            // affected row.
            bool res = false;
            try
            {
                // Built with string.Format rather than parameters, so both values pass through
                // EscapeSqlValue first.
                string sqlSelect = string.Format("SELECT Count(*) FROM {0} WHERE MyJid = '{1}' AND PathId = '{2}' ",
                    TABLE_NAME, EscapeSqlValue(CCAccount.Instance.StaffJid.BareJid()), EscapeSqlValue(commonInfo.PathId));
                object obj = this._dbService.GetOneItemFromSql(sqlSelect);
                // A missing or NULL result counts as no row, and a count of "0" takes the insert.
                // Any other count, such as 2 for duplicated rows, takes the update, which changes
                // every matching row. For example, a first refresh for a PathId inserts, and a
                // second refresh with new Content updates that row.
                if (obj == null || obj == DBNull.Value || obj.ToString() == "0")
                {
                    res = this.SaveRecord(commonInfo);
                }
                else
                {
                    res = this.UpdateRecord(commonInfo);
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "用后台数据刷新本地缓存的常用语类型信息", ex));
            }
            return res;
        }

        /// <summary>
        /// 保存常用语类型记录到本地数据库中
        /// </summary>
        public bool SaveRecord(CCCommoInfo commonInfo)
        {
            int res = 0;
            try
            {
                string sql = "INSERT INTO " + TABLE_NAME + "(MyJid, PathId, Content) values(?, ?, ?)";
                SQLiteParameter[] parameters = new SQLiteParameter[3];
                parameters[0] = new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid());
                parameters[1] = new SQLiteParameter("@PathId", commonInfo.PathId);
                parameters[2] = new SQLiteParameter("@Content", commonInfo.Content);
                // The method treats a returned value above zero as success.
                res = this._dbService.ExecuteSQL(sql, parameters, null);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "保存常用语类型信息到本地数据库", ex));
            }

            return res > 0;
        }

        /// <summary>
        /// 更新常用语类型到本地数据库中
        /// </summary>
        public bool UpdateRecord(CCCommoInfo commonInfo)
        {
            int res = 0;
            try
            {
                // The parameters below follow the placeholder order: Content first, then MyJid and
                // PathId for the WHERE clause.
                string sql = "UPDATE " + TABLE_NAME + " SET Content = ? WHERE MyJid = ? AND PathId = ? ";
                SQLiteParameter[] parameters = new SQLiteParameter[3];
                parameters[0] = new SQLiteParameter("@Content", commonInfo.Content);
                parameters[1] = new SQLiteParameter("@MyJid", CCAccount.Instance.StaffJid.BareJid());
                parameters[2] = new SQLiteParameter("@PathId", commonInfo.PathId);
                res = this._dbService.ExecuteSQL(sql, parameters, null);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "刷新本地缓存的常用语类型信息", ex));
            }

            // False when no row matched, for example when UpdateRecord is called directly for a
            // PathId not yet stored.
            return res > 0;
        }

        /// <summary>
        /// 返回某一条常用语类型记录的内容
        /// </summary>
        public string GetOneRecordContent(string pathId)
        {
            // Stays empty when no row matches, when Content is NULL or when the query fails, so
            // callers cannot tell these cases from stored empty content.
            string content = string.Empty;
            try
            {
                string sqlSelect = "SELECT Content FROM " + TABLE_NAME + " WHERE MyJid = '{0}' AND PathId = '{1}' ";
                // Both values are escaped before they are placed inside the quoted literals.
                sqlSelect = string.Format(sqlSelect, EscapeSqlValue(CCAccount.Instance.StaffJid.BareJid()), EscapeSqlValue(pathId));
                object res = this._dbService.GetOneItemFromSql(sqlSelect);
                if (res != null && res != DBNull.Value)
                {
                    content = res.ToString();
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("常用语", "从本地数据库获取一种常用语类型的详细内容", ex));
            }

            return content;
        }
    }
}
