namespace AlreVik.Data
{
    /// <summary>
    /// Id and display name of one auxiliary module.
    /// </summary>
    public class CCAuxiliaryModule
    {
        /// <summary>
        /// 辅助功能ID
        /// </summary>
        public string ModuleId { get; set; }


        /// <summary>
        /// 辅助功能名称
        /// </summary>
        public string ModuleName { get; set; }
    }
}
