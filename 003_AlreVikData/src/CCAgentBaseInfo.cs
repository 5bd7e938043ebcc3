using System;

namespace AlreVik.Data
{
    /// <summary>
    /// The agent's own profile. LoginTime is DateTime.MinValue until set, and MaxSessions and
    /// MaxActiveSessions are 0. Presence and State are raw strings, not CCStatus values.
    /// </summary>
    public class CCAgentBaseInfo
    {
        /// <summary>
        /// 坐席的Jid
        /// </summary>
        public CCJid Jid { get; set; }


        /// <summary>
        /// 座席姓名
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 座席工号
        /// </summary>
        public string Jobno { get; set; }


        /// <summary>
        /// 座席昵称
        /// </summary>
        public string Nickname { get; set; }


        /// <summary>
        /// 座席类型
        /// </summary>
        public string AgentTypeId { get; set; }


        /// <summary>
        /// 登录电话号或IP号
        /// </summary>
        public string AgentRole { get; set; }


        /// <summary>
        /// 状态代码	
        /// </summary>
        public string Presence { get; set; }


        /// <summary>
        /// 座席登录的状态
        /// </summary>
        public string State { get; set; }


        /// <summary>
        /// 最多接受文本信息数
        /// </summary>
        public int MaxSessions { get; set; }


        /// <summary>
        /// 最多同时处理文本信息数
        /// </summary>
        public int MaxActiveSessions { get; set; }


        /// <summary>
        /// 登录系统时间
        /// </summary>
        public DateTime LoginTime { get; set; }

    }
}
