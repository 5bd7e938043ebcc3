using System;

namespace AlreVik.Data
{
    /// <summary>
    /// One notice. MyJid and PortalJid stay null until set, and both times are DateTime.MinValue.
    /// IsRead and IsDelete start false, so a new notice reads as unread and present.
    /// </summary>
    public class CCNotice
    {
        /// <summary>
        /// 系统分配的数据ID
        /// </summary>
        public int DbId { get; set; }


        /// <summary>
        /// 公告的ID
        /// </summary>
        public String ID { get; set; }

        /// <summary>
        /// 发送者Jid
        /// </summary>
        public CCJid MyJid { get; set; }

        /// <summary>
        /// PORTAL的Jid
        /// </summary>
        public CCJid PortalJid { get; set; }


        /// <summary>
        /// 公告的标题
        /// </summary>
        public String Title { get; set; }


        /// <summary>
        /// 公告的内容
        /// </summary>
        public String Content { get; set; }


        /// <summary>
        /// 公告创建的时间
        /// </summary>
        public DateTime CreateTime { get; set; }


        /// <summary>
        /// 数据库保存的时间
        /// </summary>
        public DateTime DbTime { get; set; }


        /// <summary>
        /// 公告的发布者
        /// </summary>
        public String Author { get; set; }


        /// <summary>
        /// 公告的创建者
        /// </summary>
        public String Creator { get; set; }


        /// <summary>
        /// 是否已读
        /// </summary>
        public bool IsRead { get; set; }


        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDelete { get; set; }
    }
}
