namespace AlreVik.Data
{
    /// <summary>
    /// 0 ACD转接来话请求
    /// 1 邀请座席加入会话请求（从房间外邀请入内）
    /// 2 转接会话请求
    /// </summary>
    public enum CCOfferType
    { 
        /// <summary>
        /// Values 0, 1 and 2 match the numbered list above.
        /// </summary>
        ACD_OFFER,

        JOIN_ROOM,

        AGENT_OFFER
    }
}
