namespace AlreVik.Data
{
    /// <summary>
    /// Outcome of a call switch. Result defaults to false, so an instance never filled in reads as
    /// a failed switch.
    /// </summary>
    public class CCSwitchCall
    {

        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }

        

        /// <summary>
        /// 坐席的Jid
        /// </summary>
        public CCJid AgentJid { get; set; }


        /// <summary>
        /// 交换类型
        /// </summary>
        public int SwitchType { get; set; }


        /// <summary>
        /// 原因ID
        /// </summary>
        public string ReasonId { get; set; }


        /// <summary>
        /// 是否交换成功
        /// </summary>
        public bool Result { get; set; }


        /// <summary>
        /// 交换失败信息
        /// </summary>
        public string SwitchFailedInfo { get; set; }


    }
}
