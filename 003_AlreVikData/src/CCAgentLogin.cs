namespace AlreVik.Data
{
    /// <summary>
    /// Login request data. Both Jid properties stay null until assigned.
    /// </summary>
    public class CCAgentLogin
    {
        /// <summary>
        /// 坐席的Jid
        /// </summary>
        public CCJid AgentJid { get; set; }


        /// <summary>
        /// 座席工号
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
    }
}
