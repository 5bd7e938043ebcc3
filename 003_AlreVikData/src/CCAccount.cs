/*
 * Holds the signed-in agent's session data in one process-wide object: identities, credentials,
 * status, token, skill groups, base info, work state and settings. Instance creates that object
 * lazily on first read. After that, every caller that goes through Instance shares and changes the
 * same properties.
 */
using System.Collections.Generic;

namespace AlreVik.Data
{
    public class CCAccount
    {
        /// <summary>
        /// Lock object used only while the shared instance is being created.
        /// </summary>
        private static object syncRoot = new object();
        private static CCAccount instance = null;

        public static CCAccount Instance
        {
            get
            {
                // The check outside the lock lets every read after creation skip the lock
                // entirely.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the object while this one waited; without it, two objects could be
                        // built.
                        if (instance == null)
                        {
                            instance = new CCAccount();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// 坐席的Jid
        /// </summary>
        public CCJid StaffJid { get; set; }

        /// <summary>
        /// 坐席工号
        /// </summary>
        public string StaffNumber { get; set; }

        /// <summary>
        /// 坐席的密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// portal服务器的Jid
        /// </summary>
        public CCJid PortalJid { get; set; }

        /// <summary>
        /// acd服务器的Jid
        /// </summary>
        public CCJid AcdJid { get; set; }

        /// <summary>
        /// 坐席的状态
        /// </summary>
        public CCStatus Status { get; set; }

        /// <summary>
        /// 坐席的Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 座席归属的技能组
        /// </summary>
        private List<CCSplit> _listSplits = new List<CCSplit>();
        /// <summary>
        /// Has no setter, so callers fill or clear this same list in place; it starts empty rather
        /// than null.
        /// </summary>
        public List<CCSplit> ListSplits
        {
            get{return _listSplits;}
        }

        /// <summary>
        /// 座席自身信息
        /// </summary>
        public CCAgentBaseInfo BaseInfo { get; set; }

        /// <summary>
        /// 座席工作状态信息
        /// </summary>
        public CCAgentWorkState WorkState { get; set; }
        /// <summary>
        /// 座席的系统设置
        /// </summary>
        public CCUseSysrSetting SysSetting { get; set; }

    }
}
