namespace AlreVik.Data
{
    /// <summary>
    /// Withdrawal of an offered call, keyed by CallId.
    /// </summary>
    public class CCOfferRevoke
    {
        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }

        /// <summary>
        /// 撤销原因
        /// </summary>
        public string Reason { get; set; }
    }
}
