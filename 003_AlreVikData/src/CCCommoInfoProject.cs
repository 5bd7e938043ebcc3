namespace AlreVik.Data
{
    /// <summary>
    /// Project entry with id and name only.
    /// </summary>
    public class CCCommoInfoProject
    {
       
        /// <summary>
        /// 项目 id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string Name { get; set; }
    }
}
