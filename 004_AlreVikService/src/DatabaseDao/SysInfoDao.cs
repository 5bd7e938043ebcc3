/*
 * Reads and writes the single system-info record in the local SQLite table used at startup: the
 * stored database version and the cached application version. All queries go through the shared
 * DbService singleton held in _dbService. Each method logs any exception through FileService and
 * returns a fallback value instead of throwing.
 */
using System;
using System.Data.SQLite;
using AlreVik.Data;
    

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    /// 闪屏页面查询本地数据库中系统信息的数据库访问层
    /// </summary>
    public class SysInfoDao
    {
        /// <summary>
        /// 数据库表
        /// </summary>
        private static readonly string TABLE_NAME = "Tb_SysInfo";
        /// <summary>
        /// Taken from DbService.Instance when this object is built, so every call of this DAO uses
        /// that same database service.
        /// </summary>
        private DbService _dbService;
        private SysInfoDao()
        {
            _dbService = DbService.Instance;
        }

        private static SysInfoDao instance;
        /// <summary>
        /// Lazily creates the only instance on first access and returns that same object
        /// afterwards.
        /// </summary>
        public static SysInfoDao Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new SysInfoDao();
                }
                return instance; 
            }
        }

        /// <summary>
        /// 获取当前系统数据库版本
        /// </summary>
        public int GetDbVersion()
        {
            // -1 is the result when the query yields no value, a null or DBNull value, or when
            // anything below throws.
            int currentDbVer = -1;
            try
            {
                string sql = "SELECT DbVersion FROM " + TABLE_NAME;

                object obj = _dbService.GetOneItemFromSql(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    // int.Parse throws on non-numeric text such as "v2"; the catch then logs it
                    // and -1 is returned.
                    currentDbVer = int.Parse(obj.ToString());
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("启动闪屏", "获取本地数据库当前版本信息", ex));
            }
            return currentDbVer;
        }

        /// <summary>
        /// 获取系统缓存的当前程序版本
        /// </summary>
        public string GetCurrentAppVersion()
        {
            // An empty string is returned when no value is stored or the read fails, so callers
            // cannot tell those cases apart.
            string currentAppVer = string.Empty;
            try
            {
                string sql = "SELECT AppCurrentVersion FROM " + TABLE_NAME;

                object obj = _dbService.GetOneItemFromSql(sql);
                if (obj != null && obj != DBNull.Value)
                {
                    currentAppVer = obj.ToString();
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("主框架", "获取本地数据库缓存的当前程序版本信息", ex));
            }
            
            return currentAppVer;
        }

        /// <summary>
        /// 更改程序缓存的当前版本号  保证每个用户登录程序后第一次获取版本信息为更新之后
        /// </summary>
        public void UpdateAppCurrentVersiong(string currentAppVer)
        {
            try
            {
                // The statement has no WHERE clause, so it writes the version into every row of
                // the table.
                string sql = string.Format("UPDATE {0} SET AppCurrentVersion = ?", TABLE_NAME);
                // The "?" placeholder is positional, so this single parameter fills it whatever
                // its name.
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@AppCurrentVersion", currentAppVer)
                };
                _dbService.ExecuteSQL(sql, parameters);
            }
            catch (Exception ex)
            {
                // The failure is only logged; the method returns nothing, so the caller cannot see
                // whether the update happened.
                FileService.WriteError(new CCException("主框架", "更新本地数据库缓存的当前程序版本信息", ex));
            }
        }

    }
}
