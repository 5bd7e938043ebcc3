using System;

namespace AlreVik.Data
{
    /// <summary>
    /// One entry in the chat list. ZdTime, TimeStamp and DbTime are DateTime.MinValue until set,
    /// and Type and ContactType default to Chat and Friend.
    /// </summary>
    public class CCChator
    {
        public int DbId { get; set; }

        /// <summary>
        /// 聊天者jid
        /// </summary>
        public CCJid ChatorJid { get; set; }

        /// <summary>
        /// 聊天者昵称
        /// </summary>
        public string ShowName { get; set; }
      
        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool IsStickyOnTop { get; set; }

        /// <summary>
        /// 数据库时间
        /// </summary>
        public DateTime DbTime { get; set; }
        /// <summary>
        /// 系统置顶时间
        /// </summary>
        public DateTime ZdTime { get; set; }

        /// <summary>
        /// 消息时间
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// 最后一条消息
        /// </summary>
        public string LastMsg { get; set; }

        /// <summary>
        /// 信息类型
        /// </summary>
        public CCMessageInfoType Type { get; set; }

        /// <summary>
        /// 聊天者类型
        /// </summary>
        public CCContactType ContactType { get; set; }

        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDelete { get; set; }
    }
}
