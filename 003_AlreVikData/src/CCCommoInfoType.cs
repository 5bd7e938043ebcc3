using System;

namespace AlreVik.Data
{
    /// <summary>
    /// Type and Subname hold the numeric codes from their comments as strings, so they are compared
    /// as text, e.g. "1".
    /// </summary>
    public class CCCommoInfoType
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
        /// 类型名称
        /// </summary>
        public string TypeName { get; set; }
      

        /// <summary>
        /// 内部id
        /// 1 常用语 ； 2 亲子课堂
        ///  3.产品系列 
        /// </summary>
        public string Subname { get; set; }
    }
}
