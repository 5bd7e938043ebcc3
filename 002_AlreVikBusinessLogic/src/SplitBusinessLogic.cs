/*
 * Singleton that signs the agent in to and out of splits by pushing SigninSplit and SignoutSplit
 * packages through the shared PackageBusinessLogic, which it observes for both option types.
 * Results come back through the NotifySigninSplitResult and NotifySignoutSplitResult overrides and
 * are raised as OnSignInResult and OnSignOutResult, with this instance as sender.
 */
using System.Collections.Generic;
using AlreVik.Data;

namespace AlreVik.BusinessLogic
{
    public class SplitBusinessLogic : BaseBusinessLogic
    {
        /// <summary>
        /// Carries only a success flag; which splits the result refers to is not passed along.
        /// </summary>
        public delegate void SignSplitEventHandler(object sender,bool result);
        public event SignSplitEventHandler OnSignInResult;
        public event SignSplitEventHandler OnSignOutResult;


        static object syncRoot = new object();
        private static SplitBusinessLogic instance;

        public static SplitBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new SplitBusinessLogic();
                        }
                    }
                }
                return instance;
            }
        }

        PackageBusinessLogic _packageBusinessLogic;

        private SplitBusinessLogic() 
        {
            _packageBusinessLogic = PackageBusinessLogic.Instance;
            _packageBusinessLogic.AddObserver(this, AlreVik.Data.CCOptionType.SigninSplit);
            _packageBusinessLogic.AddObserver(this, AlreVik.Data.CCOptionType.SignoutSplit);
        }

        public void SigninSplit(List<string> splitIds)
        {
            // A null or empty list pushes nothing, so no package is sent and no result event
            // follows.
            if (splitIds != null && splitIds.Count > 0)
            {
                // The package carries the split id strings themselves as its Data.
                CCPackage package = new CCPackage(CCOptionType.SigninSplit);
                package.Data = splitIds;
                _packageBusinessLogic.PushOptionData(package);
            }
        }

        public void SignOut(List<string> splitIds)
        {
            if (splitIds != null && splitIds.Count > 0)
            {
                CCPackage package = new CCPackage(CCOptionType.SignoutSplit);
                package.Data = splitIds;
                _packageBusinessLogic.PushOptionData(package);
            }
        }

        public List<CCSplit> GetTotalSplits()
        {
           // Reads CCAccount.Instance.ListSplits directly rather than keeping its own copy.
           return CCAccount.Instance.ListSplits;
        }

        protected override void NotifySigninSplitResult(bool result)
        {
            if (OnSignInResult != null)
            {
                OnSignInResult(this, result);
            }
        }

        protected override void NotifySignoutSplitResult(bool result)
        {
            if (OnSignOutResult != null)
            {
                OnSignOutResult(this, result);
            }
        }
    }
}
