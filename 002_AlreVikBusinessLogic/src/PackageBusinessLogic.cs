/*
 * Takes parsed package results from the package service on the thread that raises its event,
 * queues them, and hands them to observers registered per option type, all on one background
 * thread. PushResultData enqueues under a lock and sets a manual-reset event. ParseResultWork
 * waits on that event, pulls one result at a time and switches on its type to a Handle method with
 * a typed payload. Each Handle method reads the current observer map and calls the matching Notify
 * method on the observers listed for that type. Outgoing packages go the other way, through
 * PushOptionData to the service. The single instance is created lazily by Instance, and its
 * constructor subscribes to the service and starts the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreVik.Service;
using AlreVik.Data;
using System.Threading;
using AlreVik.Service.Base;
using AlreVik.BusinessLogic.Interface;

namespace AlreVik.BusinessLogic
{
    /// <summary>
    /// 逻辑层服务类
    /// </summary>
    class PackageBusinessLogic
    {
        /// <summary>
        /// Lock object for the lazy creation in Instance only. The result queue and the observer
        /// map each have their own lock.
        /// </summary>
        private static Object syncRoot = new Object();

        /// <summary>
        /// Destination for outgoing packages in PushOptionData. The constructor sets it to the
        /// service singleton and subscribes to that object's result event.
        /// </summary>
        private IPackageService _packageService = null;
        
        /// <summary>
        /// Created on the first read of Instance and never reset, so the constructor runs and
        /// starts its worker thread once in this class.
        /// </summary>
        static private PackageBusinessLogic instance;
        /// <summary>
        /// Results waiting for dispatch, in arrival order. PushResultData fills it on the caller's
        /// thread and the worker drains it, both under resultSynchronizedObject.
        /// </summary>
        private Queue<CCPackageResult> _resultDataQueue = new Queue<CCPackageResult>();
        private Object resultSynchronizedObject = new Object();
        /// <summary>
        /// Signalled while the queue holds results. Because it is manual-reset, it stays set across
        /// several WaitOne calls until PullDataFromResultQueue empties the queue and resets it, so
        /// one Set covers a whole burst of results.
        /// </summary>
        private ManualResetEvent resultDataWorkEvent = new ManualResetEvent(false);

        /// <summary>
        /// Observer lists keyed by option type, null until the first AddObserver. It is volatile so
        /// the worker reads the latest published map. Once set it never goes back to null, and no
        /// key is ever removed, so a handler that finds a key in one read also finds it in a later
        /// read.
        /// </summary>
        private volatile Dictionary<CCOptionType, List<IPackageResultObserver>> _dictionaryObservers = null;
        /// <summary>
        /// Guards the replacement of _dictionaryObservers in AddObserver and RemoveObserver.
        /// </summary>
        private Object observerSyncRoot = new Object();

        /// <summary>
        /// Worker loop condition. It starts true, and only the Logout branch of PushOptionData sets
        /// it false. Nothing sets it back, so dispatch cannot restart on this instance.
        /// </summary>
        private bool isRun = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        private PackageBusinessLogic()
        {
            _packageService = AlreVik.Service.PackageService.Instance; 
            // Subscribing before the thread starts is harmless: a result raised in between is
            // queued and the event is set, so the worker sees it on its first WaitOne.
            _packageService.OnRecvOptionParseResult += new OptionParseResultHandler(_packageService_OnRecvOptionParseResult);
            // A background thread does not keep the process alive on exit. It runs ParseResultWork
            // until isRun is false.
            Thread ParseResultThread = new Thread(ParseResultWork){ Name = "ParseResultThread", 
                                                                    IsBackground = true};

            ParseResultThread.Start();
        }

       
        /// <summary>
        /// Runs on the thread that raises the service event and returns right after enqueuing.
        /// Observer callbacks therefore never run on that thread, only on the worker.
        /// </summary>
        private void _packageService_OnRecvOptionParseResult(CCPackageResult data)
        {
            PushResultData(data);
        }

        /// <summary>
        /// Double-checked creation. The outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static PackageBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PackageBusinessLogic();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Write-only. Replacing the service changes only where PushOptionData sends packages.
        /// Results still arrive through the handler that the constructor subscribed on the original
        /// service.
        /// </summary>
        public IPackageService PackageService
        {
            set
            {
                this._packageService = value;   
            }
            
        }

        /// <summary>
        /// 客户端上层发送数据入口函数
        /// </summary>
        /// <param name="data"></param>
        internal void PushOptionData(CCPackage data)
        {
            // The package is handed on before the Logout check, so the Logout package itself is
            // still sent before dispatch stops.
            _packageService.Push(data);

            // Sending Logout both forwards the package and stops the dispatch worker. The event
            // is set so a worker blocked in WaitOne wakes, sees isRun false and leaves the loop.
            // Results still queued at that moment are dropped once the worker checks isRun.
            if (data.OptionType == CCOptionType.Logout)
            {
                isRun = false;
                resultDataWorkEvent.Set();
            }
        }

        /// <summary>
        /// May be called from any thread. The lock keeps the enqueue and the event change together
        /// with PullDataFromResultQueue's dequeue and reset.
        /// </summary>
        internal void PushResultData(CCPackageResult data)
        {
            lock (resultSynchronizedObject)
            {
                _resultDataQueue.Enqueue(data);
                // The event is set only when the queue goes from empty to one entry. Example: A
                // arrives, Count becomes 1 and the event is set; B arrives, Count becomes 2 and
                // the event stays set; the worker takes A (Count 1, still set), then B (Count 0,
                // reset).
                if (_resultDataQueue.Count == 1)
                    resultDataWorkEvent.Set();
            }
        }

        private CCPackageResult PullDataFromResultQueue()
        {
            lock (resultSynchronizedObject)
            {
                CCPackageResult data = null;
                // Returns null when the queue is empty. The worker can see an empty queue after
                // Logout sets the event with nothing queued, and it must skip that case.
                if (_resultDataQueue.Count > 0)
                {
                    data = _resultDataQueue.Dequeue();
                    // The reset happens under the same lock as the dequeue. A racing
                    // PushResultData therefore either enqueues first, so Count stays above zero
                    // and nothing resets, or enqueues after, so Count goes from 0 to 1 and sets
                    // the event again. A result is never left waiting with the event reset.
                    if (_resultDataQueue.Count == 0)
                        resultDataWorkEvent.Reset();
                }

                return data;
            }
        }
          

        /// <summary>
        /// 添加观察者接口
        /// </summary>
        /// <param name="observer"></param>
        /// <param name="type"></param>
        internal void AddObserver(IPackageResultObserver observer, CCOptionType type)
        {
            // Registrations come from other threads while the dispatch thread reads the map, so
            // the map and its lists are never changed in place: a changed copy replaces them under
            // observerSyncRoot, and the dispatch thread goes on with the ones it already holds.
            // The map is created on the first registration. Every Handle method returns early
            // while it is still null, so results arriving before any registration are lost.
            lock (observerSyncRoot)
            {
                // A fresh copy of the current map. Its keys and list references are shared with
                // the old map, which is why the affected list is copied below rather than changed.
                Dictionary<CCOptionType, List<IPackageResultObserver>> dictionaryObservers = _dictionaryObservers == null
                    ? new Dictionary<CCOptionType, List<IPackageResultObserver>>()
                    : new Dictionary<CCOptionType, List<IPackageResultObserver>>(_dictionaryObservers);

                // For an existing type, the new list copies the old one, so the worker can keep
                // iterating the old list safely.
                if (dictionaryObservers.Keys.Contains(type))
                {
                    List<IPackageResultObserver> observers = new List<IPackageResultObserver>(dictionaryObservers[type]);
                    // Adding the same observer twice for one type is ignored, so each result
                    // reaches it once. The test uses the list's default equality for the observer.
                    if (!observers.Contains(observer))
                        observers.Add(observer);
                    dictionaryObservers[type] = observers;
                }
                else
                {
                    // A new type gets a one-element list. Maps published earlier never gain this
                    // key.
                    List<IPackageResultObserver> observers = new List<IPackageResultObserver>(1);
                    observers.Add(observer);

                    dictionaryObservers.Add(type, observers);
                }
                // The finished map is published with a single write, so the worker sees either the
                // old map or the new one, never a half-built one.
                _dictionaryObservers = dictionaryObservers;
            }
        }

        /// <summary>
        /// 移除观察者
        /// </summary>
        /// <param name="observer"></param>
        /// <param name="type"></param>
        internal void RemoveObserver(IPackageResultObserver observer, CCOptionType type)
        {
            // Removing from an unknown type or an unregistered observer does nothing. An emptied
            // list stays in the map, and the handlers then skip it through the Count check.
            // The list is replaced by a copy without the observer, as in AddObserver.
            lock (observerSyncRoot)
            {
                // A null map or an absent key means nothing was ever registered for this type, so
                // nothing changes.
                if (_dictionaryObservers != null && _dictionaryObservers.Keys.Contains(type))
                {
                    List<IPackageResultObserver> observers = new List<IPackageResultObserver>(_dictionaryObservers[type]);
                    // Remove drops only the first match. AddObserver keeps at most one copy per
                    // type, so this removes the observer entirely.
                    observers.Remove(observer);
                    Dictionary<CCOptionType, List<IPackageResultObserver>> dictionaryObservers = new Dictionary<CCOptionType, List<IPackageResultObserver>>(_dictionaryObservers);
                    dictionaryObservers[type] = observers;
                    _dictionaryObservers = dictionaryObservers;
                }
            }
        }

        /// <summary>
        /// 数据分发线程主函数
        /// </summary>
        private void ParseResultWork()
        {
            // isRun is read once per pass, after the previous dispatch. A result already being
            // handled when Logout arrives therefore still finishes.
            while (isRun)
            {
                // Blocks while the queue is empty. The event is set by PushResultData and by the
                // Logout path in PushOptionData.
                resultDataWorkEvent.WaitOne();
                // Takes one result per pass. If more are queued, the event stays set and the next
                // WaitOne returns at once.
                CCPackageResult data = PullDataFromResultQueue();

                if (data != null)
                {
                    switch (data.Type)
                    {
                        case CCOptionType.Login:
                            // Only the success flag is used. Observers receive null for the login
                            // payload, and data.Data is not forwarded.
                            if (data.Result)
                                HandleOnLoginSuccess(null);
                            else
                                HandleOnLoginFailed(null);
                            
                            break;
                        // LoginCancel, OffsiteLogin and AcdServerOver carry no payload, and the
                        // split results pass only the Result flag.
                        case CCOptionType.LoginCancel:
                            HandleOnLoginCancel();
                            break;
                        case CCOptionType.OffsiteLogin:
                            HandleOffsiteLogin();
                            break;
                        case CCOptionType.SigninSplit:
                            HandleSigninSplitResult(data.Result);
                            break;
                        case CCOptionType.SignoutSplit:
                            HandleSignoutSplitResult(data.Result);
                            break;
                        case CCOptionType.RecvOffer:
                            // offer is null when the payload is not a CCOffer, and observers are
                            // called with that null.
                            HandleRecvOffer(data.Data as CCOffer);
                            break;
                        case CCOptionType.OfferRevoke:
                            // For most types the payload is type-checked, and a result whose Data
                            // has an unexpected type is silently dropped with no observer
                            // notified. RecvOffer is the exception: the "as" cast passes null on a
                            // mismatch.
                            if (data.Data is CCOfferRevoke)
                                HandleRecvOfferRevoke((CCOfferRevoke)data.Data);
                            break;
                        case CCOptionType.AcceptOffer:
                            // The call id is the string payload itself, read through ToString. A
                            // non-string payload drops the result.
                            if (data.Data is String)
                            {
                                string callId = data.Data.ToString();
                                HandleAcceptOfferResult(data.Result, callId);
                            }
                            break;
                        case CCOptionType.RejectOffer:
                            if (data.Data is String)
                            {
                                string callId = data.Data.ToString();
                                HandleRejectOfferResult(data.Result, callId);
                            }
                            break;
                        case CCOptionType.DepartOffer:
                            if (data.Data is CCDepartOffer)
                                HandleOnRecvDepartOffer((CCDepartOffer)data.Data);
                            break;
                        case CCOptionType.RecvChatMessage:
                            if (data.Data is CCMessage)
                                HanddleRecvChatMessage((CCMessage)data.Data);
                            break;
                        case CCOptionType.RecvRoomMessage:
                            if (data.Data is CCRoomMessage)
                                HanddleRecvRoomMessage((CCRoomMessage)data.Data);
                            break;
                        case CCOptionType.SwitchCall:
                            if (data.Data is CCSwitchCall)
                                HandleRecvSwitchCallResult((CCSwitchCall)data.Data);
                            break;
                        case CCOptionType.ChangeHandsCall:
                            if (data.Data is CCChangeHandsCall)
                                HandleRecvChangeHandsCallResult((CCChangeHandsCall)data.Data);
                            break;
                        case CCOptionType.InviteAgentJoinCall:
                            if (data.Data is CCInviteAgentJoinCall)
                                HandleRecvInviteAgentJoinCallResult((CCInviteAgentJoinCall)data.Data);
                            break;

                        case CCOptionType.ObtainAgentInfo:
                            if (data.Data is List<CCAgent>)
                                HandleRecvObtainAgentInfoResult((List<CCAgent>)data.Data);
                            break;

                        case CCOptionType.ChangeMyStatus:
                            if (data.Data is CCStatus)
                                HandleRecvMyStatus((CCStatus)data.Data);
                            break;

                        case CCOptionType.RecvReceiptMessage:
                            if (data.Data is CCReceiptMessage)
                                HandleRecvReceiptMessage((CCReceiptMessage)data.Data);
                            break;
                        case CCOptionType.RemovedFromRoom:

                            if (data.Data is CCRoom)
                                HandleRecvRemovedFromRoom((CCRoom)data.Data);
                            break;
                        case CCOptionType.SendMessageResult:
                            // Both the sent message and the Result flag reach observers. It is the
                            // only typed payload here that is forwarded together with data.Result.
                            if (data.Data is CCMessage)
                                HandleRecvSendMessageResult((CCMessage)data.Data, data.Result);
                            break;
                            
                        case CCOptionType.AcdServerOver:
                            HandleAcdServerOver();
                            break;

                        // Option types not listed, including Logout and any other type that is
                        // only sent outward, are dropped with no notification.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 对登陆成功的回调，通知上层
        /// </summary>
        /// <param name="dataLoginSuccess"></param>
        private void HandleOnLoginSuccess(CCLoginSuccess dataLoginSuccess)
        {
            // Runs on the worker thread. A null map means no observer has registered yet. The map
            // is read again for Contains and again for the indexer; because keys are never
            // removed, a key found by the first read is still present in the second.
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.Login))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.Login];
                // A list emptied by RemoveObserver stays in the map, and the Count test skips it.
                if (_observers != null && _observers.Count > 0)
                {
                    // An observer that removes itself during its own callback replaces the list,
                    // so this one still holds the entries to be visited.
                    // Observers are notified in reverse order of registration.
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        // Callbacks run one after another on the worker thread. A slow callback
                        // delays every later result in the queue.
                        _observers[index].NotifyOnLoginSuccess(dataLoginSuccess);
                    }
                }
            }
        }

        /// <summary>
        /// 对登陆失败的回调，通知上层
        /// </summary>
        /// <param name="dataLoginFailed"></param>
        private void HandleOnLoginFailed(CCLoginFailed dataLoginFailed)
        {
            // Login failures go to the same observers as successes, those registered under Login.
            // No separate key exists for failures.
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.Login))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.Login];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        // The argument is always null, because ParseResultWork passes null here.
                        _observers[index].NotifyOnLoginFailed(dataLoginFailed);
                    }
                }
            }
        }

        /// <summary>
        /// 对登陆取消的回调，通知上层
        /// </summary>
        private void HandleOnLoginCancel()
        {
            if (_dictionaryObservers == null)
                return;

            // Observers registered for Login are not told about a cancel; they must also register
            // under LoginCancel.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.LoginCancel))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.LoginCancel];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnLoginCancel();
                    }
                }
            }
        }

        /// <summary>
        /// 对离席成功的回调，通知上层
        /// </summary>
        private void HandleOffsiteLogin()
        {
            if (_dictionaryObservers == null)
                return;

            // No payload, so observers only learn that the event happened.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.OffsiteLogin))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.OffsiteLogin];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOffsiteLogin();
                    }
                }
            }
        }

        /// <summary>
        /// 对会话结束的回调，通知上层
        /// </summary>
        private void HandleAcdServerOver()
        {
            if (_dictionaryObservers == null)
                return;

            // No payload. This handler runs only for a result whose type is AcdServerOver.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.AcdServerOver))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.AcdServerOver];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyAcdServerOver();
                    }
                }
            }
        }


        /// <summary>
        /// 对质检链接MP3的回调，通知上层
        /// </summary>
        /// <param name="result"></param>
        private void HandleSigninSplitResult(bool result)
        {
            if (_dictionaryObservers == null)
                return;

            // The bool is the Result flag of the queued result, passed on unchanged.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.SigninSplit))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.SigninSplit];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifySigninSplitResult(result);
                    }
                }
            }
        }

        /// <summary>
        /// 对质检断开MP3的回调，通知上层
        /// </summary>
        /// <param name="result"></param>
        private void HandleSignoutSplitResult(bool result)
        {
            if (_dictionaryObservers == null)
                return;

             // Same flow as HandleSigninSplitResult, with its own key and Notify method.
             if (_dictionaryObservers.Keys.Contains(CCOptionType.SignoutSplit))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.SignoutSplit];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifySignoutSplitResult(result);
                    }
                }
            }
        }

        /// <summary>
        /// 对服务端发送约呼的通知，
        /// 包括电话、聊天、转接、邀请、等
        /// 通知上层
        /// </summary>
        /// <param name="offer"></param>
        private void HandleRecvOffer(CCOffer offer)
        {
            // offer may be null when the switch's cast failed. No check is made here, so observers
            // must handle null.
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.RecvOffer))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RecvOffer];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvOffer(offer);
                    }
                }
            }
        }

        /// <summary>
        /// 对服务端发送约呼撤销的通知
        /// 包括电话、聊天、转接、邀请、等
        /// 通知上层
        /// </summary>
        /// <param name="offerRevoke"></param>
        private void HandleRecvOfferRevoke(CCOfferRevoke offerRevoke)
        {
            if (_dictionaryObservers == null)
                return;

            // offerRevoke is non-null here, because the switch calls this only after a type check.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.OfferRevoke))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.OfferRevoke];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvOfferRevoke(offerRevoke);
                    }
                }
            }
        }

        /// <summary>
        /// 对接受请求服务端响应的通知
        /// </summary>
        /// <param name="result"></param>
        /// <param name="callId"></param>
        
        private void HandleAcceptOfferResult(bool result, string callId)
        {
            if (_dictionaryObservers == null)
                return;

            // callId is the string payload of the result, and result is its Result flag. The
            // AcceptOffer case skips the call when the payload is not a string.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.AcceptOffer))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.AcceptOffer];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnAcceptOffer(result, callId);
                    }
                }
            }
        }

        /// <summary>
        /// 对拒绝请求服务端响应的通知
        /// </summary>
        /// <param name="result"></param>
        /// <param name="callId"></param>
        private void HandleRejectOfferResult(bool result, string callId)
        {
            if (_dictionaryObservers == null)
                return;

            // Same flow as HandleAcceptOfferResult, under the RejectOffer key.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.RejectOffer))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RejectOffer];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRejectOffer(result, callId);
                    }
                }
            }
        }

        /// <summary>
        /// 座席特有，对dispatch服务端返回的DepartOffer包的处理
        /// </summary>
        /// <param name="departOffer"></param>
        private void HandleOnRecvDepartOffer(CCDepartOffer departOffer)
        {
            if (_dictionaryObservers == null)
                return;

            // departOffer is non-null, because the switch tests its type before calling.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.DepartOffer))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.DepartOffer];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvDepartOffer(departOffer);
                    }
                }
            }
        }

        /// <summary>
        /// 对服务端发送聊天的通知，通知上层
        /// </summary>
        /// <param name="message"></param>
        private void HanddleRecvChatMessage(CCMessage message)
        {
            if (_dictionaryObservers == null)
                return;

            // Only observers under RecvChatMessage are told. Room messages and send results use
            // their own keys.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.RecvChatMessage))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RecvChatMessage];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvChatMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// 对服务端发送群聊聊天的通知，通知上层
        /// </summary>
        /// <param name="roomMessage"></param>
        private void HanddleRecvRoomMessage(CCRoomMessage roomMessage)
        {
            if (_dictionaryObservers == null)
                return;

            // roomMessage is non-null, because the switch tests its type first.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.RecvRoomMessage))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RecvRoomMessage];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvRoomMessage(roomMessage);
                    }
                }
            }
        }

        /// <summary>
        /// 座席专用，接收到转接的响应
        /// </summary>
        /// <param name="switchCallData"></param>
        private void HandleRecvSwitchCallResult(CCSwitchCall switchCallData)
        {
            if (_dictionaryObservers == null)
                return;

            // Each of the three call-transfer results (switch, change hands, invite) has its own
            // key, so an observer must register under each one it wants.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.SwitchCall))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.SwitchCall];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvSwitchCallResult(switchCallData);
                    }
                }
            }
        }

        /// <summary>
        /// 座席专用，接收到移交的响应
        /// </summary>
        /// <param name="changeHandsData"></param>
        private void HandleRecvChangeHandsCallResult(CCChangeHandsCall changeHandsData)
        {
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.ChangeHandsCall))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.ChangeHandsCall];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvChangeHandsCallResult(changeHandsData);
                    }
                }
            }
        }


        /// <summary>
        /// 座席专用，接收到邀请的的响应
        /// </summary>
        /// <param name="inviteAgentJoinData"></param>
        private void HandleRecvInviteAgentJoinCallResult(CCInviteAgentJoinCall inviteAgentJoinData)
        {
            if (_dictionaryObservers == null)
                return;

            // inviteAgentJoinData is non-null, because the switch tests its type before calling.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.InviteAgentJoinCall))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.InviteAgentJoinCall];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvInviteAgentJoinCallResult(inviteAgentJoinData);
                    }
                }
            }
        }

        /// <summary>
        /// 座席专用，接收到RequestAgentListOption响应
        /// </summary>
        /// <param name="listAgent"></param>
        private void HandleRecvObtainAgentInfoResult(List<CCAgent> listAgent)
        {
            if (_dictionaryObservers == null)
                return;

            // The same list instance is passed to every observer, so a change one observer makes
            // to it is seen by the observers called after it.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.ObtainAgentInfo))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.ObtainAgentInfo];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvObtainAgentInfoResult(listAgent);
                    }
                }
            }
        }


        /// <summary>
        /// 座席专用，接收到CCStauts包
        /// </summary>
        /// <param name="status"></param>
        private void HandleRecvMyStatus(CCStatus status)
        {
            if (_dictionaryObservers == null)
                return;

            // The key is ChangeMyStatus, the option type whose result carries a CCStatus payload.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.ChangeMyStatus))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.ChangeMyStatus];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvMyStatus(status);
                    }
                }
            }
        }

        /// <summary>
        /// 处理收到的回执包，修改消息的状态
        /// </summary>
        /// <param name="message"></param>
        private void HandleRecvReceiptMessage(CCReceiptMessage message)
        {
            if (_dictionaryObservers == null)
                return;

            // message is non-null, because the switch tests its type first.
            if (_dictionaryObservers.Keys.Contains(CCOptionType.RecvReceiptMessage))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RecvReceiptMessage];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        _observers[index].NotifyOnRecvReceiptMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// 被移除房间包处理
        /// </summary>
        /// <param name="room"></param>
        private void HandleRecvRemovedFromRoom(CCRoom room)
        {
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.RemovedFromRoom))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.RemovedFromRoom];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        // room is non-null because the switch checked its type, so reading its
                        // properties cannot fail on null. Observers get the two fields rather than
                        // the room object.
                        _observers[index].NotifyOnRemovedFromRoom(room.RoomJid, room.Reason);
                    }
                }
            }
        }


        /// <summary>
        /// 处理发送包回执
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        private void HandleRecvSendMessageResult(CCMessage msg, bool result)
        {
            if (_dictionaryObservers == null)
                return;

            if (_dictionaryObservers.Keys.Contains(CCOptionType.SendMessageResult))
            {
                List<IPackageResultObserver> _observers = _dictionaryObservers[CCOptionType.SendMessageResult];
                if (_observers != null && _observers.Count > 0)
                {
                    for (int index = _observers.Count - 1; index >= 0; index--)
                    {
                        // msg is non-null after the switch's type check. result is the Result flag
                        // of the same queued result.
                        _observers[index].NotifyOnSendMessageResult(msg, result);
                    }
                }
            }
        }
    }
}
