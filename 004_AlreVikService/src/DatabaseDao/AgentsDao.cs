/*
 * Caches a roster of agents in a local SQLite table, one set of rows for each pair of own JID and
 * portal JID, through the shared DbService. SaveRecordList deletes the pair's rows and then
 * inserts the given list as one batch. GetAgentRecords reads the same pair's rows back into
 * CCAgent objects. Every JID is reduced with BareJid before it is written or matched, so a save
 * and a later read meet on the same rows. Both public methods log failures through FileService and
 * return a default value instead of throwing.
 */
using AlreVik.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace AlreVik.Service.DatabaseDao
{
    /// <summary>
    /// 花名册数据访问类
    /// </summary>
    public class AgentsDao
    {
        /// <summary>
        /// Database service taken from DbService.Instance at construction; every statement in this
        /// class goes through it.
        /// </summary>
        DbService _dbService;
        private AgentsDao()
        {
            this._dbService = DbService.Instance;
        }

        private static AgentsDao instance;
        /// <summary>
        /// Created on the first read and returned on each later read, so all callers share one
        /// object and one DbService reference.
        /// </summary>
        public static AgentsDao Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AgentsDao();
                }
                return instance;
            }
        }

        /// <summary>
        /// Table used by the delete, insert and select statements below.
        /// </summary>
        private static readonly string TABLE_NAME = "Tb_Agents";

        /// <summary>
        /// Doubles each single quote and maps null to an empty string, so a value fits inside a
        /// quoted SQL literal; for example a'b becomes a''b.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 保存花名册记录到本地数据库中
        /// </summary>
        public bool SaveRecordList(CCJid myJid, CCJid portalJid, List<CCAgent> listAgent)
        {
            // Stays false unless the batch insert runs, so a null or empty list still clears the
            // cached roster but returns false, as does any exception.
            bool res = false;
            try
            {
                // Clears the roster cached for this agent and portal before inserting the new
                // list, so the list replaces the cached roster rather than adding to it. Both are
                // stored as bare JIDs, and only those rows are matched.
                string sqlDelete = string.Format("DELETE FROM {0} WHERE MyJid = ? AND PortalJid = ?", TABLE_NAME);
                this._dbService.ExecuteSQL(sqlDelete, new SQLiteParameter[] { new SQLiteParameter("@MyJid", myJid.BareJid()), new SQLiteParameter("@PortalJid", portalJid.BareJid()) });

                List<string> listSqlText = new List<string>();
                if (listAgent != null && listAgent.Count > 0)
                {
                    // Maps each statement's index in listSqlText to its parameters, so the i-th
                    // SQL text runs with the i-th array; both are added in the same loop step to
                    // keep them aligned.
                    Dictionary<int, SQLiteParameter[]> dic = new Dictionary<int, SQLiteParameter[]>();
                    for (int i = 0; i < listAgent.Count; i++)
                    {
                        CCAgent agent = listAgent[i];
                        // The same statement text is added once per agent; only the parameter
                        // values differ.
                        string sql = string.Format("INSERT INTO {0}(MyJid, PortalJid, AgentJid, Name, NamePinYin, Nickname, AgentTypeId, JobNo, AgentRole, State, TenantId) " +
                                            "VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", TABLE_NAME);
                        // Values are set in the same order as the column list and the ?
                        // placeholders, eleven of each; a new column needs an entry at the
                        // matching position in all three.
                        SQLiteParameter[] para = new SQLiteParameter[11];
                        para[0] = new SQLiteParameter("@MyJid", myJid.BareJid());
                        para[1] = new SQLiteParameter("@PortalJid", portalJid.BareJid());
                        // The agent JID is stored in the form BareJid returns, and GetAgentRecords
                        // rebuilds a CCJid from that stored string.
                        para[2] = new SQLiteParameter("@AgentJid", agent.Jid.BareJid());
                        para[3] = new SQLiteParameter("@Name", agent.Name);
                        para[4] = new SQLiteParameter("@NamePinYin", agent.NamePinYin);
                        para[5] = new SQLiteParameter("@Nickname", agent.Nickname);
                        para[6] = new SQLiteParameter("@AgentTypeId", agent.AgentTypeId);
                        para[7] = new SQLiteParameter("@JobNo", agent.Jobno);
                        para[8] = new SQLiteParameter("@AgentRole", agent.AgentRole);
                        para[9] = new SQLiteParameter("@State", agent.State);
                        para[10] = new SQLiteParameter("@TenantId", agent.TenantId);
                        listSqlText.Add(sql);
                        dic.Add(i, para);
                    }
                    this._dbService.ExecuteSQLBat(listSqlText, dic);
                    res = true;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the method then returns false.
                FileService.WriteError(new CCException("客服花名册", "保存客服花名册", ex));
            }
            return res;
        }

        /// <summary>
        /// 从本地数据库中读取花名册记录
        /// </summary>
        public List<CCAgent> GetAgentRecords(CCJid myJid, CCJid portalJid)
        {
            // Returned even when the query fails or finds nothing, so callers get an empty list
            // rather than null.
            List<CCAgent> listAgents = new List<CCAgent>();
            try
            {
                // Uses the same match as the delete in SaveRecordList, so a read returns the rows
                // a save would replace.
                string sqlSelect = string.Format("SELECT * FROM {0} WHERE MyJid = ? AND PortalJid = ?", TABLE_NAME);
                DataSet ds = new DataSet();
                this._dbService.GetDataTable(ds, "TbAgents", sqlSelect, null, new SQLiteParameter[] { new SQLiteParameter("@MyJid", myJid.BareJid()), new SQLiteParameter("@PortalJid", portalJid.BareJid()) });
                // Fetched back by the same table name passed to GetDataTable; a missing table is
                // treated as no rows.
                DataTable dt = ds.Tables["TbAgents"];
                if (dt != null && dt.Rows.Count > 0)
                {
                    CCAgent agent;
                    foreach (DataRow dr in dt.Rows)
                    {
                        agent = new CCAgent();
                        // A NULL AgentJid leaves Jid as a new CCAgent has it, instead of building
                        // a CCJid from an empty string.
                        if (dr["AgentJid"] != DBNull.Value)
                        {
                            agent.Jid = new CCJid(dr["AgentJid"].ToString());
                        }
                        // These columns are read with ToString, which turns a database NULL into
                        // an empty string, so the fields come back empty rather than null.
                        agent.Name = dr["Name"].ToString();
                        agent.NamePinYin = dr["NamePinYin"].ToString();
                        agent.Nickname = dr["Nickname"].ToString();
                        agent.AgentTypeId = dr["AgentTypeId"].ToString();
                        agent.Jobno = dr["JobNo"].ToString();
                        agent.AgentRole = dr["AgentRole"].ToString();
                        agent.State = dr["State"].ToString();
                        agent.TenantId = dr["TenantId"].ToString();
                        listAgents.Add(agent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; agents mapped before the failure stay in the returned
                // list.
                FileService.WriteError(new CCException("客服花名册", "读取客服花名册", ex));
            }
            return listAgents;
        }
    }
}
