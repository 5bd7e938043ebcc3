/*
 * Persists, for one account, the auxiliary modules the user selected, in a single SQLite table
 * keyed by the account's bare JID. RestoreSelectedModules replaces that account's whole selection
 * with a delete followed by inserts sent as one batch. GetSelectedModules reads the rows back into
 * module objects. Values are embedded into SQL text after quote doubling, and every database error
 * is logged and turned into a false or empty result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace AlreVik.Service.DatabaseDao
{
    public class AuxiliaryModuleDao
    {
        private DbService _dbService;

        /// <summary>
        /// Private so that the Instance property is the only way to obtain this class; it shares
        /// the one DbService.
        /// </summary>
        private AuxiliaryModuleDao()
        {
            _dbService = DbService.Instance;
        }

        private static AuxiliaryModuleDao instance;

        /// <summary>
        /// Created on the first read and reused for every later call.
        /// </summary>
        public static AuxiliaryModuleDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AuxiliaryModuleDao();
                }
                return instance;
            }
        }

        private static readonly string TABLE_NAME = "Tb_Record_AuxiliaryModule_Selected";

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil; a null yields an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? string.Empty : text.Replace("'", "''");
        }

        /// <summary>
        /// Replaces the stored selection for myJid with listSelectedMoudles and returns true once
        /// the batch call returns without throwing, false if an exception was logged.
        /// </summary>
        public bool RestoreSelectedModules(Data.CCJid myJid, List<Data.CCAuxiliaryModule> listSelectedMoudles)
        {
            bool result = false;
            try
            {
                // The DELETE goes first, so old rows are cleared before the new ones are inserted.
                // With two or more statements ExecuteSQLBat wraps them in one transaction, so on
                // failure the old selection is rolled back into place.
                List<string> sqlList = new List<string>();
                string sql = string.Format("DELETE FROM {0} WHERE MyJid = '{1}' ", TABLE_NAME, EscapeSqlValue(myJid.BareJid()));
                sqlList.Add(sql);
                // A null or empty list leaves only the DELETE, which clears the account's
                // selection.
                if (listSelectedMoudles != null && listSelectedMoudles.Count > 0)
                {
                    foreach (Data.CCAuxiliaryModule module in listSelectedMoudles)
                    {
                        sql = string.Format("INSERT INTO {0} (MyJid, ModuleId, ModuleName) VALUES('{1}', '{2}', '{3}')", TABLE_NAME, EscapeSqlValue(myJid.BareJid()), EscapeSqlValue(module.ModuleId), EscapeSqlValue(module.ModuleName));
                        sqlList.Add(sql);
                    }
                }
                _dbService.ExecuteSQLBat(sqlList);
                result = true;
            }
            catch (Exception ex)
            {
                FileService.WriteLog(ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// Returns the modules stored for myJid; the list is empty when there are no rows or when a
        /// database error was logged.
        /// </summary>
        public List<Data.CCAuxiliaryModule> GetSelectedModules(Data.CCJid myJid)
        {
            List<Data.CCAuxiliaryModule> result = new List<Data.CCAuxiliaryModule>();
            try
            {
                string sql = string.Format("SELECT * FROM {0} WHERE MyJid = '{1}'", TABLE_NAME, EscapeSqlValue(myJid.BareJid()));
                DataSet ds = new DataSet();
                _dbService.GetDataTable(ds, TABLE_NAME, sql);
                if (ds.Tables[TABLE_NAME] != null)
                {
                    DataTable dt = ds.Tables[TABLE_NAME];
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            Data.CCAuxiliaryModule module = new Data.CCAuxiliaryModule();
                            // Only ModuleId and ModuleName are copied; a NULL column becomes an
                            // empty string through DBNull.ToString.
                            module.ModuleId = dr["ModuleId"].ToString();
                            module.ModuleName = dr["ModuleName"].ToString();
                            result.Add(module);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                FileService.WriteLog(ex.ToString());
            }
            return result;
        }
    }
}
