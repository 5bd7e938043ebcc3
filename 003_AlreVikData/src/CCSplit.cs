namespace AlreVik.Data
{
    /// <summary>
    /// Skill group as seen by this client. When unset, SignStatus reads as IN (value 0) and
    /// Available reads as false, so an unfilled group looks signed in but unusable.
    /// </summary>
    public class CCSplit
    {
        /// <summary>
        /// 技能组的ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 技能组的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 技能组当前签入的坐席数量
        /// </summary>
        public int CheckinAgents { get; set; }

        /// <summary>
        /// 技能组中最大通话数
        /// </summary>
        public int MaxCallCount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 技能组的签入状态
        /// </summary>
        public CCSigninStatus SignStatus { get; set; }

        /// <summary>
        /// 技能组等级
        /// </summary>
        public int SplitLevel { get; set; }

        /// <summary>
        /// 是否可用（True：可用；False：不可用）
        /// </summary>
        public bool Available { get; set; }


    }
}
