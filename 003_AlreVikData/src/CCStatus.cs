namespace AlreVik.Data
{
    /// <summary>
    /// 座席状态的枚举
    /// </summary>
    public enum CCStatus
    {
        /// <summary>
        /// 已登陆
        /// </summary>
        LOGIN = 0,

        /// <summary>
        /// 已登出
        /// </summary>
        LOGOUT = 1,

        /// <summary>
        /// 可接来话
        /// </summary>
        CHAT = 2,

        /// <summary>
        /// 空闲
        /// </summary>
        FREE = 3,

        /// <summary>
        /// 通话状态
        /// </summary>
        WORKING = 4,

        /// <summary>
        /// 忙
        /// </summary>
        BUZY = 5,

        /// <summary>
        /// 振铃中
        /// </summary>
        RG = 6,

        /// <summary>
        /// 离席
        /// </summary>
        OFFCHAT = 7,

        /// <summary>
        /// 辅助工作状态
        /// </summary>
        AUX = 8,

        /// <summary>
        /// 会话后作业
        /// </summary>
        ACW = 9,

        /// <summary>
        /// 异常
        /// </summary>
        EXCP = 10,

        /// <summary>
        /// 振铃未接
        /// </summary>
        RGMIS = 11,

        /// <summary>
        /// 信息未答
        /// </summary>
        AWMIS = 12,

        /// <summary>
        /// 连接异常
        /// </summary>
        CONEXCP = 13,

        /// <summary>
        /// 未知
        /// </summary>
        UNKNOWN = 14,
        /// <summary>
        /// 就绪
        /// </summary>
        IDLE = 15
    }
}
