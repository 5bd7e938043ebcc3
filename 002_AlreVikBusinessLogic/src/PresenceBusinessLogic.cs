/*
 * Sends heartbeats and this client's own status through the shared PackageBusinessLogic queue, and
 * passes status results back to subscribers. A status change goes out as a ChangeMyStatus package.
 * When a ChangeMyStatus result arrives, the overridden hook raises OnRecvMyStatus with this
 * instance as sender.
 */
using System.Runtime.CompilerServices;
using AlreVik.Data;

namespace AlreVik.BusinessLogic
{
    public class PresenceBusinessLogic : BaseBusinessLogic
    {
        private static object syncRoot = new object();

        public delegate void RecvMyStatusHandler(object sender, CCStatus status);

        /// <summary>
        /// Subscribers are added and removed through the synchronized accessors, which lock on this
        /// instance.
        /// </summary>
        private RecvMyStatusHandler recvMyStatus;

        public event RecvMyStatusHandler OnRecvMyStatus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                recvMyStatus += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                recvMyStatus -= value;
            }
        }

        private static PresenceBusinessLogic instance;
        private PackageBusinessLogic _packageBusinessLogic;

        /// <summary>
        /// Created on first access, so the constructor's observer registration happens only once,
        /// when the instance is first built.
        /// </summary>
        public static PresenceBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new PresenceBusinessLogic();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Registers for ChangeMyStatus results only, so NotifyOnRecvMyStatus is reached through that
        /// subscription alone.
        /// </summary>
        private PresenceBusinessLogic()
        {
            _packageBusinessLogic = PackageBusinessLogic.Instance;
            _packageBusinessLogic.AddObserver(this, CCOptionType.ChangeMyStatus);
        }

        /// <summary>
        /// 发送心跳包
        /// </summary>
        public void SendHeardBeat()
        {
            // The heartbeat package carries no data, only its option type.
            CCPackage pack = new CCPackage(CCOptionType.SendHeartBeat);
            _packageBusinessLogic.PushOptionData(pack);
        }

        /// <summary>
        /// 更改自己在线状态
        /// </summary>
        /// <param name="status"></param>
        public void ChangeMyStatus(CCStatus status)
        {
            // The same ChangeMyStatus option type is used for sending a status and for receiving the
            // status back.
            CCPackage pack = new CCPackage(CCOptionType.ChangeMyStatus);
            pack.Data = status;
            _packageBusinessLogic.PushOptionData(pack);
        }

        /// <summary>
        /// With no subscribers the status is dropped. No other base hook is overridden, so other
        /// results that reach this observer are ignored.
        /// </summary>
        protected override void NotifyOnRecvMyStatus(CCStatus status)
        {
            if (recvMyStatus != null)
            {
                recvMyStatus(this, status);
            }
        }
    }
}
