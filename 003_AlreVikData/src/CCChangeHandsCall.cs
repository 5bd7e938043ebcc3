namespace AlreVik.Data
{
    /// <summary>
    /// Outcome of a call handover. Result is false until set.
    /// </summary>
    public class CCChangeHandsCall
    {
        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }


        /// <summary>
        /// 原因ID
        /// </summary>
        public string ReasonId { get; set; }


        /// <summary>
        /// 是否转接成功
        /// </summary>
        public bool Result { get; set; }


        /// <summary>
        /// 转接失败信息
        /// </summary>
        public string ChangeHandsFailedInfo { get; set; }
    }
}
