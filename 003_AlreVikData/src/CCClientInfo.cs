namespace AlreVik.Data
{
    /// <summary>
    /// Customer-side client details. Every field is a string, StartTime included, so no date
    /// parsing happens here.
    /// </summary>
    public class CCClientInfo
    {
        /// <summary>
        /// 客户端的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 客户端的CustomerID
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// 客户端的IP
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 客户端的浏览器类型
        /// </summary>
        public string Browser { get; set; }

        /// <summary>
        /// 客户端的商家ID
        /// </summary>
        public string BusinessId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 客户端的状态
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// State is compared against these two values. They are static readonly, not const, so
        /// other assemblies read them at run time.
        /// </summary>
        public static readonly string STATE_FREE = "free"; // 自由状态
        public static readonly string STATE_INVITED = "invited"; // 已被座席邀请状态
    }
}
