namespace AlreVik.Data
{
    /// <summary>
    /// Release of an offered call. When unset, ReasonType reads as Free (value 0).
    /// </summary>
    public class CCDepartOffer
    {
        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }



        /// <summary>
        /// 座席置忙的原因
        /// </summary>
        public CCDepartOfferReasonType ReasonType { get; set; }

    }


    /// <summary>
    /// 座席置忙的原因
    /// </summary>
    public enum CCDepartOfferReasonType
    {
        /// <summary>
        /// 未及时回复消息直接释放
        /// </summary>
        Free = 0,

        /// <summary>
        /// 主动释放
        /// </summary>
        Close = 1,
    } 

}
