namespace AlreVik.Data
{
    /// <summary>
    /// Incoming call offer. When unset, ClientType reads as Normal and OfferType as ACD_OFFER,
    /// because both enums start at 0.
    /// </summary>
    public class CCOffer
    {
        /// <summary>
        /// 客户端Jid
        /// </summary>
        public CCJid Jid { get; set; }


        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }
        

        /// <summary>
        /// 客户端类型
        /// </summary>
        public CCClientType ClientType { get; set; }


        /// <summary>
        /// 坐席加入的房间的JID
        /// </summary>
        public CCJid RoomJid { get; set; }


        /// <summary>
        /// 排队超时时间
        /// </summary>
        public int TimeOut { get; set; }


        /// <summary>
        /// 座席转接的类型
        /// </summary>
        public CCOfferType OfferType { get; set; }


        /// <summary>
        /// 来话客服ID
        /// </summary>
        public string SplitId { get; set; }


        /// <summary>
        /// 企业名称
        /// </summary>
        public string CompanyName { get; set; }
    }
}
