using System;

namespace AlreVik.Data
{
    /// <summary>
    /// 类型
    /// </summary>
    public enum CCRoomMessageType
    {
        /// <summary>
        /// 文本
        /// </summary>
        Msg_Text = 0,

        /// <summary>
        /// 图片
        /// </summary>
        Msg_Image = 1,

        /// <summary>
        /// 文件
        /// </summary>
        Msg_File = 2
    }
    

    /// <summary>
    /// Room message. It inherits every CCMessage field and adds the call and consultation data.
    /// </summary>
    public class CCRoomMessage : CCMessage
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        private CCRoomMessageType m_type;
        /// <summary>
        /// Separate from the inherited MessageType. When unset it reads as Msg_Text (value 0).
        /// </summary>
        public CCRoomMessageType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// 客户端的会话ID
        /// </summary>
        public string CallId { get; set; }

        /// <summary>
        /// 是否是send2Agent的系统消息
        /// </summary>
        public bool IsSystemMsg2Agent { get; set; }

        /// <summary>
        /// 是否是会商消息
        /// </summary>
        public bool IsConsultation { get; set; }

        /// <summary>
        /// 会商的客户BareJid
        /// </summary>
        public string ConsultationBareJid { get; set; }
    }
}
