/*
 * Queues agent commands from any caller and hands them, one at a time and in order, to a single
 * background thread that sends each to the XMPP service according to its option type. Replies and
 * events raised by the XMPP service are wrapped as CCPackageResult objects and passed to
 * OnRecvOptionParseResult subscribers. The queue and the wait handle are shared between callers of
 * Push and the worker, and both are guarded by one lock. The first read of Instance subscribes the
 * handlers and starts the worker. After a Logout package no further queued packages are processed.
 */
using System;
using System.Threading;
using AlreVik.Data;
using System.Collections.Generic;
using System.Collections;
using AlreVik.Service.Base;
using AlreVik.Service.DatabaseDao;

namespace AlreVik.Service
{
    /**
     * 下行数据处理服务类
     */
    public class PackageService : IPackageService
    {
        //下位机数据接收处理事件
        public event OptionParseResultHandler OnRecvOptionParseResult;

        /// <summary>
        /// The single XmppService instance. Every command is sent through it, and every event
        /// handler in this class is subscribed to it.
        /// </summary>
        private XmppService _xmppService;

        // 消息队列全局锁
        private object threadSynchronizedObject = new object();

        //需要解析的数据队列
        private Queue<CCPackage> _recvDataQueue = new Queue<CCPackage>();

        //解析数据用的线程停止和启动使用
        private ManualResetEvent _parseDataWorkEvent = new ManualResetEvent(false);

        /// <summary>
        /// Cleared only by a Logout package. The worker stops after that package, and anything
        /// queued later is never handled.
        /// </summary>
        private bool isRun = true;

        //单体模式
        private static PackageService instance;
        /// <summary>
        /// Lazily creates the instance on the first read. That first read also runs the
        /// constructor, which subscribes the event handlers and starts the worker thread. Later
        /// reads return the same object.
        /// </summary>
        public static PackageService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PackageService();                   
                }
                return instance;
            }
        }
        /// <summary>
        /// Every XmppService event is hooked before the worker starts. Replies to commands the
        /// worker sends are then caught by these handlers, and they reach subscribers through
        /// PushResultData.
        /// </summary>
        private PackageService()
        {
            _xmppService = XmppService.Instance;
            _xmppService.OnLoginSuccess += new EventHandler(_xmppService_OnLoginSuccess);
            _xmppService.OnLoginFailed += new EventHandler(_xmppService_OnLoginFailed);
            _xmppService.OnLoginCanceled += new EventHandler(_xmppService_OnLoginCanceled);
            _xmppService.OnOffsiteLogin += new EventHandler(_xmppService_OnOffsiteLogin);
            _xmppService.OnSignInResult += new XmppService.SignSplitEventHandler(_xmppService_OnSignInResult);
            _xmppService.OnSignOutResult += new XmppService.SignSplitEventHandler(_xmppService_OnSignOutResult);
            _xmppService.OnRecvOffer += new XmppService.RecvServerOfferEventHandler(_xmppService_OnRecvOffer);
            _xmppService.OnAcceptOfferResult += new XmppService.OfferOptionEventHandler(_xmppService_OnAcceptOfferResult);
            _xmppService.OnRejectOfferResult += new XmppService.OfferOptionEventHandler(_xmppService_OnRejectOfferResult);
            _xmppService.OnRecvChatMessage += new XmppService.RecvMessageEventHandler(_xmppService_OnRecvChatMessage);
            _xmppService.OnRecvRoomMessage += new XmppService.RecvMessageEventHandler(_xmppService_OnRecvRoomMessage);
            _xmppService.OnSwitchCallResult += new XmppService.SwitchCallEventHandler(_xmppService_OnSwitchCallResult);
            _xmppService.OnChangeHandsCallResult += new XmppService.ChangeHandsCallEventHandler(_xmppService_OnChangeHandsCallResult);
            _xmppService.OnInviteAgentJoinCallResult += new XmppService.InviteAgentJoinCallEventHandler(_xmppService_OnInviteAgentJoinCallResult);
            _xmppService.OnGetAgentInfos += new XmppService.ObtainAgentEventHandler(_xmppService_OnGetAgentInfos);
            _xmppService.OnRecvDepartOfferEvent += new XmppService.DepartOfferEventHandler(_xmppService_OnRecvDepartOfferEvent);
            _xmppService.OnRecvOfferRevoke += new XmppService.RecvOfferRevokeEventHandler(_xmppService_OnRecvOfferRevoke);
            _xmppService.OnRecvMyStatus += new XmppService.RecvMyStatusHandler(_xmppService_OnRecvMyStatus);
            _xmppService.OnRecvReceiptMessage += new XmppService.RecvMessageEventHandler(_xmppService_OnRecvReceiptMessage);
            _xmppService.OnRemovedFromRoom += new XmppService.RemovedFromRoomHandler(_xmppService_OnRemovedFromRoom);
            _xmppService.OnAcdServerOver += new EventHandler(_xmppService_OnAcdServerOver);

            //开启后台线程，处理接收到的数据
            Thread parseDataThread = new Thread(ParseDataWork);
            parseDataThread.Name = "ParseDataThread";
            // A background thread does not keep the process alive on exit. A worker blocked in
            // WaitOne therefore does not delay shutdown.
            parseDataThread.IsBackground = true;
            parseDataThread.Start();
        }

        //添加数据到队列中，并发送信号开启处理线程
        public void Push(CCPackage data)
        {
            // Enqueue and Set run under the same lock as the dequeue and Reset in
            // PullDataFromRecvQueue. This keeps the event signalled exactly while the queue holds
            // at least one package.
            lock (threadSynchronizedObject)
            {
                _recvDataQueue.Enqueue(data);
                // A count of 1 right after Enqueue means the queue was empty, so the worker had
                // reset the event. Later pushes find it already set. Example: push A (count 1,
                // Set), push B (count 2, no Set), worker takes A (count 1, stays set), takes B
                // (count 0, Reset).
                if (_recvDataQueue.Count == 1)
                {
                    _parseDataWorkEvent.Set();
                }
            }
        }
        //从队列中弹出一次数据进行处理
        private CCPackage PullDataFromRecvQueue()
        {
            // Returns the oldest package, or null if the queue is empty. When it removes the last
            // package it resets the event, so the next WaitOne blocks until Push adds one.
            lock (threadSynchronizedObject)
            {
                CCPackage data = null;
                if (_recvDataQueue.Count > 0)
                {
                    data = _recvDataQueue.Dequeue();
                    //判断当前队列中是否还有数据;
                    //如果没有，重置成无信号状态，以使线程进入等待状态
                    if (_recvDataQueue.Count == 0)
                    {
                        // The Reset happens inside the lock. A Push on another thread therefore
                        // cannot enqueue and Set between the emptiness check and the Reset, which
                        // would leave a package queued with no signal.
                        _parseDataWorkEvent.Reset();
                    }
                }
                return data;
            }
        }
        //数据处理的线程
        private void ParseDataWork()
        {
            // isRun is tested only at the top of each pass. The Logout package itself is still
            // fully handled, and the loop ends before the next wait.
            while (isRun)
            {
                // Blocks until Push signals. After Logout the loop ends instead of waiting again.
                _parseDataWorkEvent.WaitOne();
                //获取数据
                CCPackage data = PullDataFromRecvQueue();
                // Most cases check the payload type with is or as and do nothing when it does not
                // match. A wrongly typed package is consumed without any call and without any
                // result.
                switch (data.OptionType)
                {
                    case CCOptionType.Login:
                        {
                            // A payload that is not a CCAgentLogin gives null here, and no login
                            // attempt is made.
                            CCAgentLogin loginInfo = data.Data as CCAgentLogin;
                            if (loginInfo != null)
                            {
                                _xmppService.Login(loginInfo.AgentJid, loginInfo.Password, loginInfo.PortalJid);
                            } 
                        }           
                        break;
                    case CCOptionType.Logout:
                        {
                            // The flag is cleared before calling Logout, so this pass is the last
                            // one whatever Logout does.
                            isRun = false;
                            _xmppService.Logout();
                        }
                        break;
                    case CCOptionType.SigninSplit:
                        {
                            // Data is passed through as List<string>; a payload of any other type
                            // arrives at SigninSplit as null.
                            List<string> splitids = data.Data as List<string>;
                            _xmppService.SigninSplit(splitids);
                        }
                        break;
                    case CCOptionType.SignoutSplit:
                        {
                            List<string> splitids = data.Data as List<string>;
                            _xmppService.SignoutSplit(splitids);
                        }
                        break;
                    case CCOptionType.AcceptOffer:
                        {
                            if (data.Data is string)
                            {
                                string callid = data.Data.ToString();
                                // Only the call id is passed on. The outcome comes back later
                                // through _xmppService_OnAcceptOfferResult, not from this call.
                                _xmppService.AcceptOffer(callid);
                            }
                        }
                        break;
                    case CCOptionType.RejectOffer:
                        {
                            if (data.Data is string)
                            {
                                string callid = data.Data.ToString();
                                // RejectOffer and RejectOfferTimeOut make the same call and differ
                                // only in the boolean passed here (false) and below (true).
                                _xmppService.RejectOffer(callid, false);
                            }
                        }
                        break;
                    case CCOptionType.RejectOfferTimeOut:
                        {
                            if (data.Data is string)
                            {
                                string callid = data.Data.ToString();
                                _xmppService.RejectOffer(callid, true);  //不反馈{已取消}
                            }
                        }
                        break;
                    case CCOptionType.EnterRoom:
                        {
                            //进入房间
                            if (data.Data is CCJid)
                            {
                                _xmppService.EnterRoom((CCJid)data.Data);
                            }
                        }
                        break;
                    case CCOptionType.SendChatMessage:
                        {
                            if (data.Data is CCMessage)
                            {
                                // Unlike most commands, the send result is reported right away on
                                // the worker thread. The original message object is the Data, so a
                                // subscriber can match the result to what it sent.
                                bool result = _xmppService.SendChatMessage((CCMessage)data.Data);
                                CCPackageResult packRes = new CCPackageResult();
                                packRes.Result = result;
                                packRes.Data = data.Data;
                                packRes.Type = CCOptionType.SendMessageResult;
                                PushResultData(packRes);
                            }
                        }
                        break;
                    case CCOptionType.SendRoomMessage:
                        {
                            if (data.Data is CCRoomMessage)
                            {
                                // Chat and room sends both report SendMessageResult. Subscribers
                                // can only tell them apart by whether Data is a CCMessage or a
                                // CCRoomMessage.
                                bool result = _xmppService.SendRoomMessage((CCRoomMessage)data.Data);
                                CCPackageResult packRes = new CCPackageResult();
                                packRes.Result = result;
                                packRes.Data = data.Data;
                                packRes.Type = CCOptionType.SendMessageResult;
                                PushResultData(packRes);
                            }
                        }
                        break;
                    case CCOptionType.SwitchCall:
                        {
                            if (data.Data is CCSwitchCall) 
                            {
                                CCSwitchCall call = (CCSwitchCall)data.Data;
                                // All four fields of the request are forwarded. The outcome is
                                // reported by _xmppService_OnSwitchCallResult, which returns the
                                // CCSwitchCall it receives.
                                _xmppService.SwitchCall(call.CallId, call.AgentJid, call.ReasonId, call.SwitchType);
                            }
                        }
                        break;
                    case CCOptionType.ChangeHandsCall:
                        {
                            if (data.Data is CCChangeHandsCall)
                            {
                                CCChangeHandsCall call = (CCChangeHandsCall)data.Data;
                                _xmppService.ChangeHands(call.CallId, call.ReasonId);
                            }
                        }
                        break;
                    case CCOptionType.InviteAgentJoinCall:
                        {
                            if (data.Data is CCInviteAgentJoinCall)
                            {
                                CCInviteAgentJoinCall call = (CCInviteAgentJoinCall)data.Data;
                                _xmppService.CallJoin(call.CallId, call.AgentJid, call.ReasonId);
                            }
                        }
                        break;
                    case CCOptionType.ObtainAgentInfo:
                        {
                            if (data.Data is CCObtainAgentInfo)
                            {
                                CCObtainAgentInfo obtainInfo = (CCObtainAgentInfo)data.Data;
                                // The unfiltered query is used only when all three lists are null.
                                // A single non-null list, even an empty one, selects the filtered
                                // overload, and the two null lists are passed along as they are.
                                if (obtainInfo.ListAgentJid == null && obtainInfo.ListJobno==null && obtainInfo.ListSplitId==null)
                                {
                                    //查询本组所有坐席
                                    _xmppService.GetAgentList();
                                }   
                                else
                                {
                                    //查询组内指定条件的坐席
                                    _xmppService.GetAgentList(obtainInfo.ListAgentJid, obtainInfo.ListJobno, obtainInfo.ListSplitId);
                                }                       
                            }
                        }
                        break;
                    case CCOptionType.ChangeMyStatus:
                        {
                            if (data.Data is CCStatus)
                            {
                                CCStatus status = (CCStatus)data.Data;
                                // Sends the requested status with a fixed second argument of "0".
                                // The confirmed status returns through _xmppService_OnRecvMyStatus
                                // under the same option type.
                                _xmppService.ChangeMyStatus(status, "0");
                            }
                        }
                        break;
                    case CCOptionType.AddACD:
                        {
                            if (data.Data is string)
                            {
                                string groupid = (string)data.Data;
                                _xmppService.AddACD(groupid);
                            }
                        }
                        break;
                    case CCOptionType.LoadNotice:
                        {
                            // This is the only case that reads from the local database instead of
                            // the XMPP service. Notices are looked up by the current account's
                            // StaffJid and PortalJid.
                            List<CCNotice> noticeList = NoticeRecordDao.Instance.GetRecord(CCAccount.Instance.StaffJid, CCAccount.Instance.PortalJid);
                            CCPackageResult packRes = new CCPackageResult();
                            // Result is always true here. A lookup that finds nothing is reported
                            // through the contents of noticeList.
                            packRes.Result = true;
                            packRes.Data = noticeList;
                            packRes.Type = CCOptionType.LoadNotice;
                            PushResultData(packRes);
                        }
                        break;
                    case CCOptionType.ReportEvent:
                        {
                            if (data.Data is CCEvent)
                            {
                                _xmppService.ReportEvent((CCEvent)data.Data);
                            }
                        }
                        break;
                    case CCOptionType.SendHeartBeat:
                        {
                            // The heartbeat has no payload, so Data is ignored for this type.
                            _xmppService.SendHeartBeat();
                        }
                        break;
                    // Option types with no case here are dropped without a result.
                    default:
                        break;
                }
                
            }
        }

        //处理数据
        private void PushResultData(CCPackageResult data)
        {
            // With no subscribers the result is discarded. Subscribers run synchronously on the
            // calling thread: the worker thread for results built inside ParseDataWork, and the
            // thread XmppService raises its event on for the handlers below. A slow subscriber on
            // the worker delays every queued package.
            if (OnRecvOptionParseResult != null)
            {
                OnRecvOptionParseResult(data);
            }
        }
        #region 事件处理
        private void _xmppService_OnLoginSuccess(object sender, EventArgs e)
        {
            // Success and failure share the Login type and differ only in Result. The sender
            // object from XmppService is passed through as Data.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = sender;
            packRes.Type = CCOptionType.Login;
            PushResultData(packRes);
        }
        private void _xmppService_OnLoginFailed(object sender, EventArgs e)
        {
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = false;
            packRes.Data = sender;
            packRes.Type = CCOptionType.Login;
            PushResultData(packRes);
        }
        /// <summary>
        /// A cancelled login is reported as a successful LoginCancel, not as a Login failure.
        /// </summary>
        private void _xmppService_OnLoginCanceled(object sender, EventArgs e)
        {
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = sender;
            packRes.Type = CCOptionType.LoginCancel;
            PushResultData(packRes);
        }
        private void _xmppService_OnOffsiteLogin(object sender, EventArgs e)
        {
            // Only Type is set; Result and Data keep whatever defaults CCPackageResult gives them.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Type = CCOptionType.OffsiteLogin;
            PushResultData(packRes);
        }
        private void _xmppService_OnSignInResult(object sender, bool result)
        {
            // The sign-in outcome comes from the event's boolean, with sender as Data, mirroring
            // the SigninSplit command type.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = result;
            packRes.Data = sender;
            packRes.Type = CCOptionType.SigninSplit;
            PushResultData(packRes);
        }
        private void _xmppService_OnSignOutResult(object sender, bool result)
        {
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = result;
            packRes.Data = sender;
            packRes.Type = CCOptionType.SignoutSplit;
            PushResultData(packRes);
        }
        private void _xmppService_OnRecvOffer(object sender, CCOffer offer)
        {
            // An incoming offer is pushed to subscribers with Result true and the CCOffer as Data.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = offer;
            packRes.Type = CCOptionType.RecvOffer;
            PushResultData(packRes);
        }
        private void _xmppService_OnAcceptOfferResult(bool result, string callId)
        {
            // The result keeps the command's AcceptOffer type, with the call id as Data, so
            // subscribers can pair it with the request.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = result;
            packRes.Data = callId;
            packRes.Type = CCOptionType.AcceptOffer;
            PushResultData(packRes);
        }
        private void _xmppService_OnRejectOfferResult(bool result, string callId)
        {
            // Both rejection commands report back under RejectOffer. The timeout variant has no
            // separate result type.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = result;
            packRes.Data = callId;
            packRes.Type = CCOptionType.RejectOffer;
            PushResultData(packRes);
        }
        private void _xmppService_OnRecvChatMessage(object sender, CCMessage message)
        {
            // A null message raises nothing.
            if (message != null)
            {
                CCPackageResult packRes = new CCPackageResult();
                packRes.Result = true;
                packRes.Data = message;
                packRes.Type = CCOptionType.RecvChatMessage;
                PushResultData(packRes);
            }
        }
        private void _xmppService_OnRecvRoomMessage(object sender, CCMessage message)
        {
            // Only messages that really are CCRoomMessage instances are forwarded. Any other
            // CCMessage, or null, is dropped.
            CCRoomMessage roomMsg = message as CCRoomMessage;
            if (roomMsg != null)
            {
                CCPackageResult packRes = new CCPackageResult();
                packRes.Result = true;
                packRes.Data = roomMsg;
                packRes.Type = CCOptionType.RecvRoomMessage;
                PushResultData(packRes);
            }
        }
        private void _xmppService_OnSwitchCallResult(object sender, CCSwitchCall data)
        {
            CCPackageResult packRes = new CCPackageResult();
            // Result is read from the event payload itself, so data has to be non-null. The same
            // object is returned as Data.
            packRes.Result = data.Result;
            packRes.Data = data;
            packRes.Type = CCOptionType.SwitchCall;
            PushResultData(packRes);
        }
        private void _xmppService_OnChangeHandsCallResult(object sender, CCChangeHandsCall data)
        {
            CCPackageResult packRes = new CCPackageResult();
            // The success flag is carried on the CCChangeHandsCall payload rather than passed
            // separately.
            packRes.Result = data.Result;
            packRes.Data = data;
            packRes.Type = CCOptionType.ChangeHandsCall;
            PushResultData(packRes);
        }
        private void _xmppService_OnInviteAgentJoinCallResult(object sender, CCInviteAgentJoinCall data)
        {
            CCPackageResult packRes = new CCPackageResult();
            // Uses the same pattern as the switch and change-hands results: Result is taken from
            // data.Result.
            packRes.Result = data.Result;
            packRes.Data = data;
            packRes.Type = CCOptionType.InviteAgentJoinCall;
            PushResultData(packRes);
        }
        private void _xmppService_OnGetAgentInfos(object sender, List<CCAgent> data)
        {
            // Result is always true. The agent list from XmppService, filtered or not, is the
            // Data.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = data;
            packRes.Type = CCOptionType.ObtainAgentInfo;
            PushResultData(packRes);
        }
        private void _xmppService_OnRecvDepartOfferEvent(object sender, CCDepartOffer departOffer)
        {
            // A departure notice for an offer is pushed under the DepartOffer type, with Result
            // true.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = departOffer;
            packRes.Type = CCOptionType.DepartOffer;
            PushResultData(packRes);
        }
        private void _xmppService_OnRecvOfferRevoke(object sender, CCOfferRevoke offerRevoke)
        {
            // An offer revoke is pushed under the OfferRevoke type, with Result true and the
            // revoke details as Data.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = offerRevoke;
            packRes.Type = CCOptionType.OfferRevoke;
            PushResultData(packRes);
        }
        private void _xmppService_OnRecvMyStatus(object sender, CCStatus status)
        {
            // Incoming status updates reuse the ChangeMyStatus type. Subscribers see these and
            // confirmations of their own status changes the same way.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Result = true;
            packRes.Data = status;
            packRes.Type = CCOptionType.ChangeMyStatus;
            PushResultData(packRes);
        }

        private void _xmppService_OnRecvReceiptMessage(object sender, CCMessage message)
        {
            // Only CCReceiptMessage instances are forwarded. Result is not set, so it keeps its
            // default.
            CCReceiptMessage receiptMsg = message as CCReceiptMessage;
            if (receiptMsg != null)
            {
                CCPackageResult packRes = new CCPackageResult();
                packRes.Data = receiptMsg;
                packRes.Type = CCOptionType.RecvReceiptMessage;
                PushResultData(packRes);
            }
        }

        private void _xmppService_OnRemovedFromRoom(CCJid roomJid, string reason)
        {
            // The room JID and reason are bundled into a new CCRoom, because the result carries a
            // single Data object.
            CCPackageResult packRes = new CCPackageResult();
            CCRoom room = new CCRoom()
            {
                RoomJid = roomJid,
                Reason = reason
            };

            packRes.Data = room;
            packRes.Type = CCOptionType.RemovedFromRoom;
            PushResultData(packRes);
        }

        void _xmppService_OnAcdServerOver(object sender, EventArgs e)
        {
            // Like OffsiteLogin, this sends only the type, with no Result or Data.
            CCPackageResult packRes = new CCPackageResult();
            packRes.Type = CCOptionType.AcdServerOver;
            PushResultData(packRes);
        }

        #endregion
    }
}
