/*
 * Sends login and logout requests as CCPackage objects through the shared PackageBusinessLogic,
 * and turns the login-related results it registers for into events. The single instance comes from
 * Instance, and its constructor subscribes it to five option types. Login keeps the request in
 * _loginAgent and returns nothing. Success, failure, cancel, off-site login and end of ACD service
 * are reported only through the Notify overrides. On success, the running application version is
 * checked against the cached one and uploaded if it differs, before OnLoginSuccess fires.
 */
using System;
using AlreVik.BusinessLogic.Interface;
using AlreVik.Data;
using System.Windows.Forms;

namespace AlreVik.BusinessLogic
{
    /// <summary>
    ///  登陆的核心处理类。
    /// </summary>
    public class LoginBusinessLogic : BaseBusinessLogic, ILoginBusinessLogic
    {
        /// <summary>
        /// 保存PackageBusinessLogic实例对象。
        /// </summary>
        private PackageBusinessLogic _packageBusinessLogic;

        /// <summary>
        /// 保存类的唯一实例。
        /// </summary>
        private static LoginBusinessLogic instance = null;

        /// <summary>
        /// 同步锁对象。
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// 登陆成功的委托类型。
        /// </summary>
        /// <param name="dataLoginSuccess"></param>
        public delegate void LoginSuccessHandler(CCLoginSuccess dataLoginSuccess);
        /// <summary>
        /// 登陆成功事件。
        /// </summary>
        public event LoginSuccessHandler OnLoginSuccess;

        /// <summary>
        /// 登陆失败的委托类型。
        /// </summary>
        /// <param name="dataLoginFailed"></param>
        public delegate void LoginFailedHandler(CCLoginFailed dataLoginFailed);
        /// <summary>
        /// 登陆失败事件。
        /// </summary>
        public event LoginFailedHandler OnLoginFailed;

        /// <summary>
        /// 登陆被取消事件。
        /// </summary>
        public event EventHandler OnLoginCancel;

        /// <summary>
        /// 异地登陆事件。
        /// </summary>
        public event EventHandler OnOffsiteLogin;

        /// <summary>
        /// 保存登陆请求的客服。
        /// </summary>
        private CCAgentLogin _loginAgent;

        /// <summary>
        /// Raised by NotifyAcdServerOver with this instance as sender and EventArgs.Empty when an
        /// AcdServerOver result is delivered.
        /// </summary>
        public event EventHandler OnAcdServerOver;

        /// <summary>
        /// 构造函数。
        /// </summary>
        private LoginBusinessLogic()
        {
            // Registers for Login, LoginCancel, Logout, OffsiteLogin and AcdServerOver. The logout
            // result goes to the base implementation, because this class exposes no logout event.
            _packageBusinessLogic = PackageBusinessLogic.Instance;
            _packageBusinessLogic.AddObserver(this, CCOptionType.Login);
            _packageBusinessLogic.AddObserver(this, CCOptionType.LoginCancel);
            _packageBusinessLogic.AddObserver(this, CCOptionType.Logout);
            _packageBusinessLogic.AddObserver(this, CCOptionType.OffsiteLogin);
            _packageBusinessLogic.AddObserver(this, CCOptionType.AcdServerOver);
        }

        /// <summary>
        /// 类的唯一实例。
        /// </summary>
        public static LoginBusinessLogic Instance
        {
            get
            {
                // The unlocked check lets reads after creation skip the lock.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check inside the lock keeps two racing threads from building
                        // two instances and registering the observers twice.
                        if (instance == null)
                        {
                            instance = new LoginBusinessLogic();
                        }
                    }
                }
                return instance;
            }
        }

        #region 接口的实现
        #region 请求相关的方法实现
        /// <summary>
        /// 登陆。
        /// </summary>
        /// <param name="staffJid">当前登陆的员工账号</param>
        /// <param name="password">当前登陆的员工密码</param>
        public void Login(CCJid staffJid, string password, CCJid portalJid)
        {
            // Staff JID, password and portal JID travel together as one CCAgentLogin in the
            // package data.
            CCPackage package = new CCPackage(CCOptionType.Login);
            CCAgentLogin agent = new CCAgentLogin();
            agent.AgentJid = staffJid;
            agent.Password = password;
            agent.PortalJid = portalJid;
            // Each Login call overwrites the stored request with the newest one.
            _loginAgent = agent;
            package.Data = agent;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 退出。
        /// </summary>
        public void LoginOut()
        {
            // The logout package carries no Data; only its option type matters.
            CCPackage package = new CCPackage(CCOptionType.Logout);
            _packageBusinessLogic.PushOptionData(package);

        }

        #endregion
        #endregion

        #region 通知更新相关的方法实现
        /// <summary>
        /// 登陆成功要处理的工作。
        /// </summary>
        /// <param name="dataSuccess"></param>
        protected override void NotifyOnLoginSuccess(CCLoginSuccess dataSuccess)
        {
            // Reading ChatBusinessLogic.Instance builds the chat singleton if it does not exist
            // yet, and its constructor registers the chat option types.
            ChatBusinessLogic chBl = ChatBusinessLogic.Instance;
            string dbProgramVersions = CMPlatformBusinessLogic.Instance.GetDBCacheAppVersion;
            // Application.ProductVersion is compared as a string with the version cached through
            // CMPlatformBusinessLogic. Any difference, including a null cached value, triggers an
            // upload of the running version.
            if (Application.ProductVersion != dbProgramVersions)
            {
                CMPlatformBusinessLogic.Instance.VersionUpload(Application.ProductVersion);
            }     

            // Subscribers learn of the success only after the version check and any upload have
            // run.
            if (OnLoginSuccess != null)
                OnLoginSuccess(dataSuccess);
        }

        /// <summary>
        /// 登陆失败要处理的工作。
        /// </summary>
        /// <param name="dataFailed"></param>
        protected override void NotifyOnLoginFailed(CCLoginFailed dataFailed)
        {
            if (OnLoginFailed != null)
                OnLoginFailed(dataFailed);
        }

        /// <summary>
        /// 登陆被取消要处理的工作。
        /// </summary>
        protected override void NotifyOnLoginCancel()
        {
            if (OnLoginCancel != null)
            {
                OnLoginCancel(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 退出响应结果。
        /// </summary>
        /// <param name="result"></param>
        protected override void NotifyLogoutResult(bool result)
        {
            // Only defers to the base implementation; no event is raised from this class.
            base.NotifyLogoutResult(result);
        }

        /// <summary>
        /// 异地登陆通知。
        /// </summary>
        protected override void NotifyOffsiteLogin()
        {
            if (OnOffsiteLogin != null)
            {
                OnOffsiteLogin(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// ACD服务器当日服务结束（为签入时设置的最后一个Offer到当前时间的状态或9点）。
        /// </summary>
        protected override void NotifyAcdServerOver()
        {
            if (OnAcdServerOver != null)
            {
                OnAcdServerOver(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
