/*
 * Keeps one login failure reason in a lazily created shared object, using the same double-checked
 * locking as CCAccount, and declares the possible reasons.
 */
namespace AlreVik.Data
{
    public class CCLoginFailed
    {
        private static object syncRoot = new object();
        private static CCLoginFailed instance = null;

        public static CCLoginFailed Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CCLoginFailed();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// 登录失败的原因
        /// </summary>
        public failedReason FailedReason { get; set; } 
    }

    /// <summary>
    /// Explicit values 0 to 2; potoalManagerFailed is 0, so FailedReason reads as that value until
    /// something is assigned.
    /// </summary>
    public enum failedReason
    {
        /// <summary>
        /// portol管理失败
        /// </summary>
        potoalManagerFailed = 0,

        /// <summary>
        /// portoal失败
        /// </summary>
        portoalFiled = 1,

        /// <summary>
        /// acd失败
        /// </summary>
        acdFailed = 2
    }
}
