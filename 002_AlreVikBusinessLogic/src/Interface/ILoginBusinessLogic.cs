using AlreVik.Data;

namespace AlreVik.BusinessLogic.Interface
{
    /// <summary>
    /// 登陆业务实现的接口，用于定义登陆业务。
    /// </summary>
    public interface ILoginBusinessLogic
    {
        /// <summary>
        /// 登陆，如果登陆成功/失败显示相应的窗口，
        /// 成功则保存相应的信息到CCAccount类的唯一实例。
        /// </summary>
        /// <param name="staffJid">当前登陆的员工账号</param>
        /// <param name="password">当前登陆的员工密码</param>
        /// <param name="portalJid">客服系统入口</param>
        void Login(CCJid staffJid, string password, CCJid portalJid);

        /// <summary>
        /// 退出。
        /// </summary>
        void LoginOut();
    }
}
