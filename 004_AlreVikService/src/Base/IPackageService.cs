/*
 * Declares a Push method that takes CCPackage data and an event that delivers CCPackageResult
 * values.
 */
using AlreVik.Data;

namespace AlreVik.Service.Base
{
    public delegate void OptionParseResultHandler(CCPackageResult data);

    /// <summary>
    /// 下行数据处理服务接口
    /// </summary>
    public interface IPackageService
    {
        event OptionParseResultHandler OnRecvOptionParseResult;

        void Push(CCPackage data);
    }
}
