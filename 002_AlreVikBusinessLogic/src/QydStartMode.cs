/*
 * A plain enum whose three members take the default values 0, 1 and 2.
 */
namespace AlreVik.BusinessLogic
{
    /// <summary>
    /// 程序启动方式。
    /// </summary>
    public enum QydStartMode
    {
        Normal,
        Restart,
        Exception
    }
}
