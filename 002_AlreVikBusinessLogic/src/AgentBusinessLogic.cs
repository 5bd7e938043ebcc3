/*
 * Lazily created singleton that requests agent data in two ways. Agent lists go out as
 * ObtainAgentInfo packages through the shared PackageBusinessLogic, and their results arrive
 * through the NotifyOnRecvObtainAgentInfoResult override, which raises OnObtainAgentInfoResult.
 * The logged-in agent's base info and work state are fetched over HttpService on background
 * threads, stored on CCAccount.Instance and announced through their own events. The only state
 * kept between a request and its result is the list type from the last full request.
 */
using System;
using System.Collections.Generic;
using AlreVik.Data;
using System.Threading;
using AlreVik.Service.media;

namespace AlreVik.BusinessLogic
{
    public class AgentBusinessLogic : BaseBusinessLogic
    {   
        public delegate void ObtainAgentInfoEventHandler(GetAgentListType type,List<AlreVik.Data.CCAgent> listAgent);
        public event ObtainAgentInfoEventHandler OnObtainAgentInfoResult;
        public event EventHandler OnObtainAgentBaseInfoResult;
        public event EventHandler OnObtainAgentWorkStateResult;

        static object syncRoot = new object();
        private static AgentBusinessLogic instance;

        public static AgentBusinessLogic Instance
        {
            get
            {
                // The first check skips the lock once the instance exists; the second check,
                // inside the lock, stops two threads that both saw null from each building an
                // instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AgentBusinessLogic();
                        }
                    }
                }
                return instance;
            }
        }

        PackageBusinessLogic _packageBusinessLogic;
        /// <summary>
        /// Set by the full-list overload and paired with the next result. The partial overload
        /// leaves it unchanged, so its results carry whatever type the last full request set.
        /// </summary>
        GetAgentListType _lastGetAgentListType;

        private AgentBusinessLogic() 
        {
            _packageBusinessLogic = PackageBusinessLogic.Instance;
            // Registers this instance with the shared package logic as observer of
            // ObtainAgentInfo, the option type both GetAgentList overloads push.
            _packageBusinessLogic.AddObserver(this, AlreVik.Data.CCOptionType.ObtainAgentInfo);
        }

        public void GetAgentList(GetAgentListType type)
        {
            _lastGetAgentListType = type;
            CCPackage package = new CCPackage(CCOptionType.ObtainAgentInfo);
            package.Data = new CCObtainAgentInfo();
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 主动获取更新部分坐席
        /// </summary>
        public void GetAgentList(List<CCJid> listAgentJid,List<string> listAgentJobno, List<string> listSplitIds)
        {
            CCPackage package = new CCPackage(CCOptionType.ObtainAgentInfo);
            CCObtainAgentInfo obtainAgentInfo = new CCObtainAgentInfo();
            obtainAgentInfo.ListAgentJid = listAgentJid;
            obtainAgentInfo.ListJobno = listAgentJobno;
            obtainAgentInfo.ListSplitId = listSplitIds;
            package.Data = obtainAgentInfo;
            _packageBusinessLogic.PushOptionData(package);
        }

        public void GetLoginAgentBaseInfo()
        {
            // Runs the HTTP call off the caller's thread, so the event is raised on this worker
            // thread; IsBackground lets the process exit without waiting for it.
            Thread threadGetBaseInfo = new Thread(new ThreadStart(this.GetLoginAgentInfo));
            threadGetBaseInfo.IsBackground = true;
            threadGetBaseInfo.Start();
        }

        public void GetLoginAgentWorkState()
        {
            Thread threadGetWorkState = new Thread(new ThreadStart(this.GetLoginAgentWorks));
            threadGetWorkState.IsBackground = true;
            threadGetWorkState.Start();
        }

        protected override void NotifyOnRecvObtainAgentInfoResult(List<CCAgent> listAgent)
        {
            if (OnObtainAgentInfoResult != null)
            {
                OnObtainAgentInfoResult(_lastGetAgentListType,listAgent);
            }
        }

        private void GetLoginAgentInfo()
        {           
            CCAgentBaseInfo agentBaseInfo = AlreVik.Service.media.HttpService.Instance.GetAgentBaseInfo(CCAccount.Instance.PortalJid,CCAccount.Instance.StaffJid,CCAccount.Instance.Token);
            // A null reply leaves CCAccount.Instance.BaseInfo as it was and raises no event.
            if (agentBaseInfo != null)
            {
                CCAccount.Instance.BaseInfo = agentBaseInfo;
                // Copying the handler first keeps an unsubscribe between the null check and the
                // call from invoking null.
                EventHandler handler = OnObtainAgentBaseInfoResult;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }

        private void GetLoginAgentWorks()
        {
            CCAgentWorkState workState = AlreVik.Service.media.HttpService.Instance.GetAgentWorkState(CCAccount.Instance.PortalJid, CCAccount.Instance.StaffJid, CCAccount.Instance.Token);
            if (workState != null)
            {
                // The account is updated before the event fires, so handlers can read the new
                // state; the sender is passed as null.
                CCAccount.Instance.WorkState = workState;
                if(OnObtainAgentWorkStateResult!=null)
                {
                    OnObtainAgentWorkStateResult(null,EventArgs.Empty);
                }
            }
        }
    }
}
