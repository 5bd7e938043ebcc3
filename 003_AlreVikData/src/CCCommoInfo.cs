using System;

namespace AlreVik.Data
{
    /// <summary>
    /// Quick-reply item. Type uses the same string codes as CCCommoInfoType.
    /// </summary>
    public class CCCommoInfo
    {
        
        /// <summary>
        /// 节点arbor_id
        /// </summary>
        public string PathId { get; set; }
        /// <summary>
        /// 类型id
        ///  1 常用语 ；2 亲子课堂 ；  3 企业信息
        ///  4 用户提问history
        /// </summary>
        public string Type { get; set; }
        
        /// <summary>
        /// 标题或内容
        /// </summary>
        public string Content { get; set; }
        
        /// <summary>
        /// 内部id 
        /// </summary>
        public string SubType { get; set; }
        
        /// <summary>
        /// url
        /// </summary>
        public string Url { get; set; }
      

    }
}
