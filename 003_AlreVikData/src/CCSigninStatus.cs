namespace AlreVik.Data
{
    /// <summary>
    /// 技能组的签入状态
    /// </summary>
    public enum CCSigninStatus
    {
        /// <summary>
        /// 签入
        /// </summary>
        IN = 0,

        /// <summary>
        /// 签出
        /// </summary>
        OUT = 1
    }
}
