using System.Collections.Generic;

namespace AlreVik.Data
{
    /// <summary>
    /// None of the lists is created here; each stays null until assigned.
    /// </summary>
    public class CCObtainAgentInfo
    {
        /// <summary>
        /// 被查询的客户端jid列表
        /// </summary>
        public List<CCJid> ListAgentJid { get; set; }

        /// <summary>
        /// 被查询的客户端工号列表
        /// </summary>
        public List<string> ListJobno { get; set; }

        /// <summary>
        /// 被查询的客户端技能组ID列表
        /// </summary>
        public List<string> ListSplitId { get; set; }
    }
}
