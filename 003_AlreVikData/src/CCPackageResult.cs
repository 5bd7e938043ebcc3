using System;

namespace AlreVik.Data
{
    /// <summary>
    /// Result of sending a package. Data is untyped and is cast according to Type.
    /// </summary>
    public class CCPackageResult
    {
        /// <summary>
        /// 发送消息成功与否
        /// </summary>
        public Boolean Result { get; set; }

        /// <summary>
        /// 包类型
        /// </summary>
        public CCOptionType Type { get; set; }

        /// <summary>
        /// 收到的数据
        /// </summary>
        public Object Data { get; set; }
    }
}
