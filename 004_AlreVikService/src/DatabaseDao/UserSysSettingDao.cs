/*
 * Loads and saves the user's shortcut-key and ring-reminder settings kept in the local SQLite
 * table Tb_UserSysSetting. GetUserSetting maps the first row of the table onto a CCUseSysrSetting
 * object. UpdateUserSetting writes all fifteen fields of such an object back in one UPDATE.
 * IsRingRemind is stored as the text "y" or "n" and converted to and from bool on each side. Both
 * methods log exceptions through FileService instead of throwing, returning a default object or
 * false.
 */
using System;
using System.Data;
using AlreVik.Data;
using System.Data.SQLite;

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    /// 用户系统设置数据库访问层
    /// </summary>
    public class UserSysSettingDao
    {
        /// <summary>
        /// 数据库表
        /// </summary>
        private static readonly string TABLE_NAME = "Tb_UserSysSetting";

        private DbService _dbService;
        private UserSysSettingDao()
        {
            _dbService = DbService.Instance;
        }

        /// <summary>
        /// Created on first access to Instance; every caller then shares it and its DbService
        /// reference.
        /// </summary>
        private static UserSysSettingDao instance;
        public static UserSysSettingDao Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new UserSysSettingDao();
                }
                return instance; 
            }
        }

        /// <summary>
        /// 查询用户系统设置
        /// </summary>
        public CCUseSysrSetting GetUserSetting()
        {
            // Created before the query, so an empty table or a failed read still returns a
            // non-null object holding the class's default values.
            CCUseSysrSetting userSetting = new CCUseSysrSetting();
            try
            {
                string sql = "SELECT * FROM " + TABLE_NAME;

                DataSet ds = new DataSet();
                // Fills the DataSet under the table name "UserSetting", which is the name read
                // back on the next line.
                _dbService.GetDataTable(ds, "UserSetting", sql);

                DataTable dt = ds.Tables["UserSetting"];
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is read; any further rows are ignored.
                    DataRow row = dt.Rows[0];
                    // Each column is copied only if it exists, so a column absent from the local
                    // table leaves that property at its default. A DBNull cell becomes an empty
                    // string through ToString.
                    if (dt.Columns.Contains("SendShortcutKey")) userSetting.SendShortcutKey = row["SendShortcutKey"].ToString();
                    if (dt.Columns.Contains("EmotionShortcutKey")) userSetting.EmotionShortcutKey = row["EmotionShortcutKey"].ToString();
                    if (dt.Columns.Contains("SendFileShortcutKey")) userSetting.SendFileShortcutKey = row["SendFileShortcutKey"].ToString();
                    if (dt.Columns.Contains("ScreenshotsShortcutKey")) userSetting.ScreenshotsShortcutKey = row["ScreenshotsShortcutKey"].ToString();
                    if (dt.Columns.Contains("CyyShotcutKey")) userSetting.CyyShotcutKey = row["CyyShotcutKey"].ToString();
                    if (dt.Columns.Contains("ZnfzShotcutKey")) userSetting.ZnfzShotcutKey = row["ZnfzShotcutKey"].ToString();
                    if (dt.Columns.Contains("LsxxShotcutKey")) userSetting.LsxxShotcutKey = row["LsxxShotcutKey"].ToString();
                    if (dt.Columns.Contains("SwitchChatorShotcutKey")) userSetting.SwitchChatorShotcutKey = row["SwitchChatorShotcutKey"].ToString();
                    // Comparison is case-insensitive on the exact text: "Y" gives true, while
                    // "yes", "n" or an empty cell give false.
                    if (dt.Columns.Contains("IsRingRemind")) userSetting.IsRingRemind = (row["IsRingRemind"].ToString().ToLower() == "y");
                    if (dt.Columns.Contains("QyjrRing")) userSetting.QyjrRing = row["QyjrRing"].ToString();
                    if (dt.Columns.Contains("ZlcswjRing")) userSetting.ZlcswjRing = row["ZlcswjRing"].ToString();
                    if (dt.Columns.Contains("QyxxRing")) userSetting.QyxxRing = row["QyxxRing"].ToString();
                    if (dt.Columns.Contains("QyxxcswjRing")) userSetting.QyxxcswjRing = row["QyxxcswjRing"].ToString();
                    if (dt.Columns.Contains("XxRing")) userSetting.XxRing = row["XxRing"].ToString();
                    if (dt.Columns.Contains("LjxcRing")) userSetting.LjxcRing = row["LjxcRing"].ToString();
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("用户系统设置", "查询用户系统设置", ex));
            }

            // If an exception is thrown partway through the mapping, the properties already set
            // stay set and the partly filled object is returned.
            return userSetting;
        }


        /// <summary>
        /// Overwrites the stored settings with every field of userSetting and returns whether the
        /// update reported success.
        /// </summary>
        public bool UpdateUserSetting(CCUseSysrSetting userSetting)
        {

            int res = 0;
            try
            {
                // No WHERE clause: every row of the table receives these values.
                string sql = string.Format(@"Update {0} Set 
                                                  SendShortcutKey = ?, 
                                                  EmotionShortcutKey = ?, 
                                                  SendFileShortcutKey = ?, 
                                                  ScreenshotsShortcutKey = ?, 
                                                  CyyShotcutKey = ?, 
                                                  ZnfzShotcutKey = ?, 
                                                  LsxxShotcutKey = ?, 
                                                  SwitchChatorShotcutKey = ?, 
                                                  IsRingRemind = ?, 
                                                  QyjrRing = ?, 
                                                  ZlcswjRing = ?, 
                                                  QyxxRing = ?, 
                                                  QyxxcswjRing = ?, 
                                                  XxRing = ?, 
                                                  LjxcRing = ?", TABLE_NAME);


                // The "?" placeholders bind by position, so this array must stay in the same order
                // as the SET list above; the parameter names do not select columns. IsRingRemind
                // is written as "y" or "n", the form GetUserSetting reads back.
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@SendShortcutKey", userSetting.SendShortcutKey), 
                    new SQLiteParameter("@EmotionShortcutKey", userSetting.EmotionShortcutKey), 
                    new SQLiteParameter("@SendFileShortcutKey", userSetting.SendFileShortcutKey), 
                    new SQLiteParameter("@ScreenshotsShortcutKey", userSetting.ScreenshotsShortcutKey), 
                    new SQLiteParameter("@CyyShotcutKey", userSetting.CyyShotcutKey), 
                    new SQLiteParameter("@ZnfzShotcutKey", userSetting.ZnfzShotcutKey), 
                    new SQLiteParameter("@LsxxShotcutKey", userSetting.LsxxShotcutKey), 
                    new SQLiteParameter("@SwitchChatorShotcutKey", userSetting.SwitchChatorShotcutKey), 
                    new SQLiteParameter("@IsRingRemind", userSetting.IsRingRemind ? "y" : "n"), 
                    new SQLiteParameter("@QyjrRing", userSetting.QyjrRing), 
                    new SQLiteParameter("@ZlcswjRing", userSetting.ZlcswjRing), 
                    new SQLiteParameter("@QyxxRing", userSetting.QyxxRing), 
                    new SQLiteParameter("@QyxxcswjRing", userSetting.QyxxcswjRing), 
                    new SQLiteParameter("@XxRing", userSetting.XxRing), 
                    new SQLiteParameter("@LjxcRing", userSetting.LjxcRing) 
                };
                // A null userSetting throws while the array is built, before this call; the catch
                // logs it and res stays 0.
                res = _dbService.ExecuteSQL(sql, parameters);
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("用户系统设置", "更改用户系统设置", ex));
            }

            // True only when ExecuteSQL returned a value above zero; a thrown exception or a zero
            // result gives false.
            return res > 0;
        }

    }
}
