/*
 * Plain data object, not itself throwable, that pairs a caught exception with module and function
 * names. All three are set once in the constructor and are read-only afterwards.
 */
using System;

namespace AlreVik.Data
{
    public class CCException
    {
        public CCException(string moduleName, string functionName, Exception ex)
        {
            ModuleName   = moduleName;
            FunctionName = functionName;
            Exception    = ex;
        }
            
        /// <summary>
        /// 异常抛出的模块
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// 异常抛出的函数
        /// </summary>
        public string FunctionName { get; private set; }

        /// <summary>
        /// 异常的详细信息
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
