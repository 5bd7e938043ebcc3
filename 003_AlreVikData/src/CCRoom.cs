namespace AlreVik.Data
{
    /// <summary>
    /// Room address plus the reason given for leaving it.
    /// </summary>
    public class CCRoom
    {
        /// <summary>
        /// 房间的JID
        /// </summary>
        public CCJid RoomJid { get; set; }

        /// <summary>
        /// 退出房间原因
        /// </summary>
        public string Reason { get; set; }
    }
}
