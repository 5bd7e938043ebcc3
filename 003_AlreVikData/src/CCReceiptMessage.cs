/*
 * A CCMessage that also names the message it acknowledges.
 */
namespace AlreVik.Data
{
    public class CCReceiptMessage:CCMessage
    {
        /// <summary>
        /// 回执消息ID
        /// </summary>
        public string ReceiptMessageId { get; set; }
    }
}
