namespace AlreVik.Data
{
    /// <summary>
    /// Outcome of inviting an agent into a call. Result is false until set.
    /// </summary>
    public class CCInviteAgentJoinCall
    {
        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }


        /// <summary>
        /// 坐席的JID
        /// </summary>
        public CCJid AgentJid { get; set; }


        /// <summary>
        /// 原因ID
        /// </summary>
        public string ReasonId { get; set; }


        /// <summary>
        /// 是否邀请成功
        /// </summary>
        public bool Result { get; set; }


        /// <summary>
        /// 邀请失败信息
        /// </summary>
        public string InviteFailedInfo { get; set; }
    }
}
