using System;
using System.Linq;

namespace AlreVik.Data
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public enum CCMessageType
    {
        /// <summary>
        /// 文本
        /// </summary>
        Text = 0,

        /// <summary>
        /// 富文本
        /// </summary>
        Xhtml = 1
    }

    /// <summary>
    /// 消息状态
    /// </summary>
    public enum CCMessageStatus
    {
        /// <summary>
        /// Value 0, so a message whose status was never set reads as NONE. The values are explicit,
        /// so an int cast stays the same if members are reordered.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// 正在发送ing
        /// </summary>
        SENDING = 1,

        /// <summary>
        /// 发送成功
        /// </summary>
        SEND_SUCCESS = 2,
        
        /// <summary>
        /// 发送失败
        /// </summary>
        SEND_FAILED = 3,

        /// <summary>
        /// 接收成功
        /// </summary>
        RECV = 4
    }

    /// <summary>
    /// One chat message. Properties no constructor sets keep their defaults: TimeStamp and DbTime
    /// are DateTime.MinValue, MessageType is Text, InfoType is Chat, Status is NONE and every flag
    /// is false.
    /// </summary>
    public class CCMessage
    {
        /// <summary>
        /// Every other constructor chains here, so any setup added to this one applies to all of
        /// them.
        /// </summary>
        public CCMessage() { }

        /// <summary>
        /// Only To is set; From stays null.
        /// </summary>
        public CCMessage(CCJid to)
            : this()
        {
            To = to;
        }

        public CCMessage(CCJid to, CCJid from)
            : this()
        {
            To = to;
            From = from;
        }

        /// <summary>
        /// Chains through the (to) constructor, so To is set before Body.
        /// </summary>
        public CCMessage(CCJid to, string body)
            : this(to)
        {
            Body = body;
        }

        /// <summary>
        /// Sets all three fields directly instead of chaining through (to, from).
        /// </summary>
        public CCMessage(CCJid to, CCJid from, string body)
            : this()
        {
            To = to;
            From = from;
            Body = body;
        }

        /// <summary>
        /// Body and Html are stored separately; nothing here keeps them in step or sets MessageType
        /// to Xhtml.
        /// </summary>
        public CCMessage(CCJid to, CCJid from, string body,string html)
            : this()
        {
            To = to;
            From = from;
            Body = body;
            Html = html;
        }

        /// <summary>
        /// 系统分配的数据ID
        /// </summary>
        public int DbId { get; set; }

        /// <summary>
        /// 发送者
        /// </summary>
        public CCJid From { get; set; }

        /// <summary>
        /// 发送者昵称
        /// </summary>
        public string FromName { get; set; }

        /// <summary>
        /// 接受者
        /// </summary>
        public CCJid To { get; set; }

        /// <summary>
        /// 接受者昵称
        /// </summary>
        public string ToName { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// 消息时间戳
        /// </summary>
        public DateTime TimeStamp { get; set; }
     
        /// <summary>
        /// 数据库保存的时间
        /// </summary>
        public DateTime DbTime { get; set; }

        /// <summary>
        /// 富文本
        /// </summary>
        public String Html { get; set; }

        /// <summary>
        /// 消息ID
        /// </summary>
        public string Id { get; set; } 

        /// <summary>
        /// 消息thread
        /// </summary>
        public string ThreadId { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public CCMessageType MessageType { get; set; }

        /// <summary>
        /// 信息类型
        /// </summary>
        public CCMessageInfoType InfoType { get; set; }

        /// <summary>
        /// 消息回执接受者的ID
        /// </summary>
        public string ReceiverId { get; set; } 
        

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool IsRead { get; set; }

        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// 是否是撤销消息
        /// </summary>
        public bool IsRevoke { get; set; }

        /// <summary>
        /// 消息状态
        /// </summary>
        public CCMessageStatus Status { get; set; }
    }
}
