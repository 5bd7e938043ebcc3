namespace AlreVik.BusinessLogic
{
    /// <summary>
    /// 获取客服列表的类型。
    /// </summary>
    public enum GetAgentListType
    {
        /// <summary>
        /// 邀请客服加入。
        /// </summary>
        InviteAgent,

        /// <summary>
        /// 转移。
        /// </summary>
        SwitchAgent
    }
}
