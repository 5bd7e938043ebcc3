namespace AlreVik.Data
{
    /// <summary>
    /// Implicit values: Event is 0 and is the default.
    /// </summary>
    public enum EventType
    { 
        /// <summary>
        /// 普通事件
        /// </summary>
        Event,

        /// <summary>
        /// 紧急事件
        /// </summary>
        UrgentEvent,
    }

    /// <summary>
    /// Event notice. Unset EventType reads as Event.
    /// </summary>
    public class CCEvent
    {
        /// <summary>
        /// 消息ID
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// 公告的内容
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// 事件类型
        /// </summary>
        public EventType EventType { get; set; }
    }
}
