/*
 * Turns the logged-in staff member's chat actions into CCPackage requests that are pushed to the
 * shared PackageBusinessLogic. It also reads local chat and room history through the record DAOs,
 * and re-raises incoming package results as .NET events. A single instance is built lazily by
 * Instance, and its constructor registers it as an observer for thirteen option types, so those
 * registrations happen once. Direct chat messages are written to ChatMessageRecordDao both when
 * sent and when received, and the DbId assigned there is what NotifyOnSendMessageResult later uses
 * to mark the stored row as sent or failed. Room messages are pushed without a local record, and
 * every DAO call passes CCAccount.Instance.StaffJid except SetSingleChatorChatMsgReaded.
 */
using System;
using System.Collections.Generic;
using AlreVik.Data;
using AlreVik.Service.DatabaseDao;

namespace AlreVik.BusinessLogic
{
    /// <summary>
    /// 聊天的核心处理类。
    /// </summary>
    public class ChatBusinessLogic : BaseBusinessLogic
    {
        /// <summary>
        /// 保存类的唯一实例。
        /// </summary>
        private static ChatBusinessLogic instance = null;

        /// <summary>
        /// 同步锁对象。
        /// </summary>
        private static object syncRoot = new object();
              
        /// <summary>
        /// 保存PackageBusinessLogic实例对象。
        /// </summary>
        private PackageBusinessLogic _packageBusinessLogic;

        #region 事件
        
        /// <summary>
        /// 定义接收到分配的聊天的委托事件。
        /// </summary>
        /// <param name="offer"></param>
        public delegate void RecvServerOfferEventHandler(CCOffer offer);
        /// <summary>
        /// 收到服务器端发过来的聊天分配事件。
        /// </summary>
        public event RecvServerOfferEventHandler OnRecvChatOffer;

        /// <summary>
        /// 定义收到分配取消的委托事件。
        /// </summary>
        /// <param name="offerRevoke"></param>
        public delegate void RecvOfferRevokeEventHandler(CCOfferRevoke offerRevoke);
        /// <summary>
        /// 收到服务器端发过来的聊天分配取消事件。
        /// </summary>
        public event RecvOfferRevokeEventHandler OnRecvOfferRevoke;

        /// <summary>
        /// 表示聊天继续请求处理结果的委托事件。
        /// </summary>
        /// <param name="result">处理结果。</param>
        public delegate void OfferOptionEventHandler(bool result, string callId);
        /// <summary>
        /// 接受聊天请求的响应结果事件。
        /// </summary>
        public event OfferOptionEventHandler OnAcceptOfferResult;
        /// <summary>
        /// 拒绝聊天请求的响应结果事件。
        /// </summary>
        public event OfferOptionEventHandler OnRejectOfferResult;

        /// <summary>
        /// 定义收到聊天消息的委托事件。
        /// </summary>
        /// <param name="msg">收到的聊天消息。</param>
        public delegate void RecvMessageEventHandler(CCMessage msg);
        /// <summary>
        /// 收到聊天消息事件。
        /// </summary>
        public event RecvMessageEventHandler OnRecvChatMessage;

        /// <summary>
        /// 定义收到房间消息的委托事件。
        /// </summary>
        /// <param name="roomMsg"></param>
        public delegate void RecvRoomMessageEventHandler(CCRoomMessage roomMsg);
        /// <summary>
        /// 收到房间消息事件。
        /// </summary>
        public event RecvRoomMessageEventHandler OnRecvRoomMessage;

        /// <summary>
        /// 定义对话转移反馈结果委托事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public delegate void SwitchCallEventHandler(object sender, CCSwitchCall data);
        /// <summary>
        /// 对话转移反馈结果事件。
        /// </summary>
        public event SwitchCallEventHandler OnSwitchCallResult;

        /// <summary>
        /// 定义对话交接反馈结果委托事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public delegate void ChangeHandsCallEventHandler(object sender,  CCChangeHandsCall data);
        /// <summary>
        /// 对话交接反馈结果事件。
        /// </summary>
        public event ChangeHandsCallEventHandler OnChangeHandsCallResult;

        /// <summary>
        /// 定义邀请客服加入委托事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public delegate void InviteAgentJoinCallEventHandler(object sender, CCInviteAgentJoinCall data);
        /// <summary>
        /// 邀请客服加入反馈结果事件。
        /// </summary>
        public event InviteAgentJoinCallEventHandler OnInviteAgentJoinCallResult;

        /// <summary>
        /// Raised by NotifyOnRecvDepartOffer with this instance as sender and the CCDepartOffer
        /// taken from the package result unchanged.
        /// </summary>
        public delegate void DepartOfferCallEventHandler(object sender, CCDepartOffer departOffer);
        /// <summary>
        /// 收到离开拨叫
        /// </summary>
        public event DepartOfferCallEventHandler OnRecvDepartOfferEvent;

        /// <summary>
        /// 收到消息回执事件。
        /// </summary>
        public event RecvMessageEventHandler OnRecvReceiptMessage;

        /// <summary>
        /// 定义被踢出房间委托事件。
        /// 被动情况下（客服或访客被T下房，系统定时器自动下房等情况）触发该事件
        /// </summary>
        /// <param name="roomJid"></param>
        /// <param name="reason"></param>
        public delegate void RemovedFromRoomEventHandler(object sender, CCJid roomJid, string reason);
        /// <summary>
        /// 被动情况下（客服或访客被T下房，系统定时器自动下房等情况）触发被踢出房间事件
        /// </summary>
        public event RemovedFromRoomEventHandler OnRemovedFromRoom;

        #endregion

        /// <summary>
        /// Returns the one shared instance and builds it on first read. Because the constructor
        /// registers the observers, the first read of this property is what subscribes the chat
        /// handlers; LoginBusinessLogic reads it when login succeeds.
        /// </summary>
        public static ChatBusinessLogic Instance
        {
            get
            {
                // The unlocked check lets every read after creation skip the lock entirely.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because two threads can both pass the
                        // outer check; without this, the constructor and its thirteen AddObserver
                        // calls could run twice.
                        if (instance == null)
                        {
                            // Runs the private constructor, the only place the observer
                            // registrations are made.
                            instance = new ChatBusinessLogic();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        private ChatBusinessLogic()
        {
            // Holds the shared package dispatcher; every request method below pushes through this
            // reference, so it is assigned before any AddObserver call.
            _packageBusinessLogic = PackageBusinessLogic.Instance;
            // Registers this instance for each inbound option type it reacts to. Option types that
            // are only pushed, such as SendChatMessage, SendRoomMessage and EnterRoom, are not
            // registered here.
            _packageBusinessLogic.AddObserver(this, CCOptionType.RecvOffer);
            _packageBusinessLogic.AddObserver(this, CCOptionType.OfferRevoke);
            _packageBusinessLogic.AddObserver(this, CCOptionType.AcceptOffer);
            _packageBusinessLogic.AddObserver(this, CCOptionType.RejectOffer);
            _packageBusinessLogic.AddObserver(this, CCOptionType.RecvRoomMessage);
            _packageBusinessLogic.AddObserver(this, CCOptionType.RemovedFromRoom);
            _packageBusinessLogic.AddObserver(this, CCOptionType.RecvChatMessage);
            _packageBusinessLogic.AddObserver(this, CCOptionType.SwitchCall);
            _packageBusinessLogic.AddObserver(this, CCOptionType.ChangeHandsCall);
            _packageBusinessLogic.AddObserver(this, CCOptionType.InviteAgentJoinCall);
            _packageBusinessLogic.AddObserver(this, CCOptionType.DepartOffer);
            _packageBusinessLogic.AddObserver(this, CCOptionType.SendMessageResult);
            // Receipts are registered as well, so NotifyOnRecvReceiptMessage can forward them
            // through OnRecvReceiptMessage.
            _packageBusinessLogic.AddObserver(this, CCOptionType.RecvReceiptMessage);
        }

        #region 发送请求方法

        /// <summary>
        /// 接受分配。
        /// </summary>
        /// <param name="callId"></param>
        public void AcceptOffer(string callId)
        {
            // The package carries only the call id string as Data. The answer is reported through
            // NotifyOnAcceptOffer and OnAcceptOfferResult, not by a return value.
            CCPackage package = new CCPackage(CCOptionType.AcceptOffer);
            package.Data = callId;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 拒绝分配。
        /// </summary>
        /// <param name="callId"></param>
        public void RejectOffer(string callId, bool IsTimeOut)
        {
            // A timed-out offer is sent as RejectOfferTimeOut instead of RejectOffer, with the
            // same callId payload.
            CCPackage package;
            // IsTimeOut only chooses the option type; the payload is the same either way.
            if (IsTimeOut)
            {
                package = new CCPackage(CCOptionType.RejectOfferTimeOut);
            }
            else
            {
                package = new CCPackage(CCOptionType.RejectOffer);
            }
           
            package.Data = callId;
            // Results for the RejectOffer type are reported through NotifyOnRejectOffer and
            // OnRejectOfferResult.
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 客服切换时，直接邀请进入房间。
        /// </summary>
        /// <param name="roomJid"></param>
        public void EnterRoom(CCJid roomJid)
        {
            // Pushes the room JID as Data. No EnterRoom result type is registered in the
            // constructor, so nothing in this class reports whether entry worked.
            CCPackage package = new CCPackage(CCOptionType.EnterRoom);
            package.Data = roomJid;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 发送聊天消息。
        /// </summary>
        /// <param name="message">聊天消息。</param>
        public void SendChatMessage(CCMessage message)
        {
            // A null or empty id is replaced with a fresh GUID with its hyphens removed, turning
            // the 36-character form into 32 hex digits. An id the caller already set is kept.
            if (string.IsNullOrEmpty(message.Id))
            {
                message.Id = Guid.NewGuid().ToString().Replace("-", "");
            }

            // The outgoing message is marked read before it is saved, so its stored row carries
            // IsRead true.
            message.IsRead = true;

            //保存消息发送记录
            int dbId = ChatMessageRecordDao.Instance.SaveRecord(message, message.FromName, message.ToName);
            // The message is stored first. SaveRecord returns the local row id, and only a
            // positive id lets the message go out; with zero or less, the message is neither sent
            // nor reported and the method returns silently.
            if (dbId > 0)
            {
                // DbId is the key NotifyOnSendMessageResult uses to set SEND_SUCCESS or
                // SEND_FAILED on this row, so it is set before the package is pushed.
                message.DbId = dbId;
                // The last-message entry is keyed by ToName, because the counterpart of a sent
                // message is its receiver; NotifyOnRecvChatMessage uses FromName for the same
                // reason.
                MessageBusinessLogic.Instance.UpdateLastMessage(message, message.ToName);
                CCPackage package = new CCPackage(CCOptionType.SendChatMessage);
                package.Data = message;
                // Pushed only after the row and last-message entry exist, so the message object
                // carries its DbId when it goes out.
                _packageBusinessLogic.PushOptionData(package);
            }
        }

        /// <summary>
        /// 发送房间消息。
        /// </summary>
        /// <param name="roomMessage">房间消息。</param>
        public void SendRoomMessage(CCRoomMessage roomMessage)
        {
            // Same id rule as SendChatMessage: an empty id becomes a 32-digit hyphen-free GUID.
            if (string.IsNullOrEmpty(roomMessage.Id))
            {
                roomMessage.Id = Guid.NewGuid().ToString().Replace("-", "");
            }

            roomMessage.IsRead = true;

            // Unlike SendChatMessage, a room message is pushed with no local record and no DbId.
            // This matches NotifyOnSendMessageResult, which skips CCRoomMessage when updating
            // stored status.
            CCPackage package = new CCPackage(CCOptionType.SendRoomMessage);
            package.Data = roomMessage;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 发送对话转移请求
        /// </summary>
        /// <param name="switchCall"></param>
        public void SwitchCall(CCSwitchCall switchCall)
        {
            // The response arrives under the SwitchCall option type registered in the constructor
            // and is raised through NotifyOnRecvSwitchCallResult.
            CCPackage package = new CCPackage(CCOptionType.SwitchCall);
            package.Data = switchCall;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 发送对话交接请求
        /// </summary>
        /// <param name="changeHands"></param>
        public void ChangeHandsCall(CCChangeHandsCall changeHands)
        {
            // Same request and response pairing as SwitchCall, reported through
            // OnChangeHandsCallResult.
            CCPackage package = new CCPackage(CCOptionType.ChangeHandsCall);
            package.Data = changeHands;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 发起邀请客服加入到对话中
        /// </summary>
        /// <param name="inviteJoinCall"></param>
        public void InviteAgentJoinCall(CCInviteAgentJoinCall inviteJoinCall)
        {
            // Reported back through NotifyOnRecvInviteAgentJoinCallResult and
            // OnInviteAgentJoinCallResult.
            CCPackage package = new CCPackage(CCOptionType.InviteAgentJoinCall);
            package.Data = inviteJoinCall;
            _packageBusinessLogic.PushOptionData(package);
        }

        /// <summary>
        /// 获取该房间的所有聊天记录（id以及起始时间）系列 (客服端主面板加载时)
        /// </summary>
        /// <param name="roomJid">房间jid</param>
        /// <returns></returns>
        public List<CCMessageThread> GetRoomMessageThreadAndNumStack(CCJid roomJid)
        {
            // Room history is read from HuddleRecordDao, keyed by the logged-in staff JID together
            // with the room JID.
            return HuddleRecordDao.Instance.GetTheadIdAndThreadMsgNumStack(CCAccount.Instance.StaffJid, roomJid);
        }

        /// <summary>
        /// 搜索该房间的该天聊天记录（id以及起始时间）
        /// </summary>
        /// <param name="roomJid"></param>
        /// <param name="dateDay"></param>
        /// <returns></returns>
        public List<CCMessageThread> SearchRoomMessageGivenDayThreads(CCJid roomJid, DateTime dateDay)
        {
            return HuddleRecordDao.Instance.SearchGivenDayThreadInfo(CCAccount.Instance.StaffJid,roomJid,dateDay);
        }
        /// <summary>
        /// 获取指定访客和客服之间的聊天记录之ID与聊天信息栈
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <returns></returns>
        public List<CCMessageThread> GetChatMessageThreadAndNumStack(CCJid chatorJid)
        {
            // Direct-chat history uses ChatMessageRecordDao with the same staff-plus-counterpart
            // key, which is the store that SendChatMessage and NotifyOnRecvChatMessage write into.
            return ChatMessageRecordDao.Instance.GetTheadIdAndThreadMsgNumStack(CCAccount.Instance.StaffJid, chatorJid);
        }

        /// <summary>
        /// 搜索与某个访客或客服之前的某天聊天记录信息，包括ID和聊天信息栈
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <param name="dateDay"></param>
        /// <returns></returns>
        public List<CCMessageThread> SearchChatMessageGivenDayThreads(CCJid chatorJid, DateTime dateDay)
        {
            return ChatMessageRecordDao.Instance.SearchGivenDayThreadInfo(CCAccount.Instance.StaffJid, chatorJid, dateDay);
        }
        /// <summary>
        /// 获取与指定会话ID之间的会话历史记录
        /// </summary>
        /// <param name="threadId"></param>
        /// <returns></returns>
        public List<CCRoomMessage> GetRoomMessageRecord(CCJid roomJid, string threadId)
        {
            // threadId selects one thread of the room's history, such as an id returned by
            // GetRoomMessageThreadAndNumStack or SearchRoomMessageGivenDayThreads.
            return HuddleRecordDao.Instance.GetRecordByThreadId(CCAccount.Instance.StaffJid, roomJid, threadId);
        }
        /// <summary>
        /// 根据会话ID数组获取与该数组中ID相关联的会话记录
        /// </summary>
        /// <param name="roomJid"></param>
        /// <param name="threadArray"></param>
        /// <returns></returns>
        public  Dictionary<string ,List<CCRoomMessage>>  GetRoomMessageRecordByTheadArray(CCJid roomJid, string[] threadArray)
        {
            return HuddleRecordDao.Instance.GetRecordByThreadIdArray(CCAccount.Instance.StaffJid, roomJid, threadArray);
        }

        /// <summary>
        /// 获取与指定会话ID之间的会话历史记录
        /// </summary>
        /// <param name="threadId"></param>
        /// <returns></returns>
        public List<CCMessage> GetChatMessageRecord(CCJid chatorJid, string threadId)
        {
            // The direct-chat counterpart of GetRoomMessageRecord, read from ChatMessageRecordDao
            // instead of HuddleRecordDao.
            return ChatMessageRecordDao.Instance.GetRecordByThreadId(CCAccount.Instance.StaffJid, chatorJid, threadId);
        }

        /// <summary>
        /// 根据会话ID数组获取与该数组中ID相关联的会话记录
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <param name="threadArray"></param>
        /// <returns></returns>
        public Dictionary<string, List<CCMessage>> GetChatMessageRecordByTheadArray(CCJid chatorJid, string[] threadArray)
        {
            return ChatMessageRecordDao.Instance.GetRecordByThreadIdArray(CCAccount.Instance.StaffJid, chatorJid, threadArray);
        }

        /// <summary>
        /// 获取某个客户发送给当前登录客服的未读信息数量
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <returns></returns>
        public int GetSingleChatorUnReadChatMsgNum(CCJid chatorJid)
        {
           // Counts unread messages for this staff and chator pair; note that messages stored by
           // SendChatMessage are saved with IsRead true.
           return ChatMessageRecordDao.Instance.GetUnReadChatMsgNum(CCAccount.Instance.StaffJid, chatorJid);
        }

        /// <summary>
        /// 将特定客户发送的当前登录客服的所有未读信息状态设置为已读
        /// </summary>
        /// <param name="chatorJid"></param>
        public void SetSingleChatorChatMsgReaded(CCJid chatorJid)
        {
            // Unlike the other record calls in this class, only the chator JID is passed; the
            // current StaffJid is not part of this call.
            ChatMessageRecordDao.Instance.SetChatorAllRecordIsReaded(chatorJid);
        }

        /// <summary>
        /// 清除指定客户的聊天记录
        /// </summary>
        /// <param name="chatorJid"></param>
        /// <returns></returns>
        public bool ClearSingleChatMessage(CCJid chatorJid)
        {
            // Returns the DAO's bool unchanged. The deletion is local only, and no package is
            // pushed.
            return ChatMessageRecordDao.Instance.ClearChatRecord(CCAccount.Instance.StaffJid, chatorJid);
        }
        #endregion

        #region 通知函数
        /// <summary>
        /// 收到服务器端推送过来的分配。
        /// </summary>
        /// <param name="offer"></param>
        protected override void NotifyOnRecvOffer(CCOffer offer)
        {
            // An event with no subscribers is null, so each Notify method checks it before
            // invoking; a notification that arrives with no handler attached is dropped, not
            // queued.
            if (OnRecvChatOffer != null)
            {
                OnRecvChatOffer(offer);
            }
        }

        /// <summary>
        /// 收到服务器端推送过来的分配取消。
        /// </summary>
        /// <param name="offerRevoke"></param>
        protected override void NotifyOnRecvOfferRevoke(CCOfferRevoke offerRevoke)
        {
            if (OnRecvOfferRevoke != null)
            {
                OnRecvOfferRevoke(offerRevoke);
            }
        }

        /// <summary>
        /// 收到接受分配的响应结果。
        /// </summary>
        /// <param name="result">接受分配的结果</param>
        /// <param name="callId">对应的CallId。</param>
        protected override void NotifyOnAcceptOffer(bool result, string callId)
        {
            if (OnAcceptOfferResult != null)
            {
                // result and callId are passed on unchanged, so a subscriber can match the answer
                // to the callId given to AcceptOffer.
                OnAcceptOfferResult(result, callId);
            }
        }

        /// <summary>
        /// 收到拒绝分配的响应结果。
        /// </summary>
        /// <param name="result">拒绝分配的结果</param>
        /// <param name="callId">对应的CallId。</param>
        protected override void NotifyOnRejectOffer(bool result, string callId)
        {
            if (OnRejectOfferResult != null)
            {
                // Same pass-through as the accept result, matched against the callId given to
                // RejectOffer.
                OnRejectOfferResult(result, callId);
            }
        }

        /// <summary>
        /// Forwards the depart-offer notice with this instance as sender; departOffer itself is not
        /// null-checked.
        /// </summary>
        protected override void NotifyOnRecvDepartOffer(CCDepartOffer departOffer)
        {
            if (OnRecvDepartOfferEvent != null)
            {
                OnRecvDepartOfferEvent(this, departOffer);
            }
        }

        /// <summary>
        /// 获取到聊天消息。
        /// </summary>
        /// <param name="message">聊天消息。</param>
        protected override void NotifyOnRecvChatMessage(CCMessage message)
        {
            // The sender name is replaced with the friend display name when it is empty or merely
            // repeats the From JID's user name. For example, FromName "u100" with From.UserName
            // "u100" is swapped for the display name.
            if (string.IsNullOrEmpty(message.FromName) || message.FromName == message.From.UserName)
            {
                message.FromName = FriendBusinessLogic.Instance.GetFirendShowName(message.From);
            }
            
            //保存消息发送记录
            int dbId = ChatMessageRecordDao.Instance.SaveRecord(message, message.FromName, message.ToName);
            // The message reaches OnRecvChatMessage only after it has been stored with a positive
            // id, so a failed save means subscribers never see it.
            if (dbId > 0)
            {
                message.DbId = dbId;
                // Keyed by FromName, which by now holds the display name, so the last-message
                // entry names the sender.
                MessageBusinessLogic.Instance.UpdateLastMessage(message, message.FromName);
                if (OnRecvChatMessage != null)
                {
                    OnRecvChatMessage(message);
                }               
            }
        }

        /// <summary>
        /// 获取到房间消息。
        /// </summary>
        /// <param name="roomMessage"></param>
        protected override void NotifyOnRecvRoomMessage(CCRoomMessage roomMessage)
        {
            // A null room message is dropped. Room messages are only forwarded here, never saved.
            if (roomMessage != null && OnRecvRoomMessage != null)
            {
                OnRecvRoomMessage(roomMessage);
            }
        }

        /// <summary>
        /// 收到发拨对话转移响应处理结果。
        /// </summary>
        protected override void NotifyOnRecvSwitchCallResult(CCSwitchCall switchCallData)
        {
            // A null switch result is dropped; otherwise this instance is passed as sender. The
            // hand-over and invite handlers below follow the same rule.
            if (switchCallData != null && OnSwitchCallResult != null)
            {
                OnSwitchCallResult(this, switchCallData);
            }
        }

        /// <summary>
        /// 收到发拨对话交接响应处理结果。
        /// </summary>
        protected override void NotifyOnRecvChangeHandsCallResult(CCChangeHandsCall changeHandsData)
        {
            if (changeHandsData != null && OnChangeHandsCallResult != null)
            {
                OnChangeHandsCallResult(this, changeHandsData);
            }
        }

        /// <summary>
        /// 收到发拨邀请客服加入响应处理结果。
        /// </summary>
        protected override void NotifyOnRecvInviteAgentJoinCallResult(CCInviteAgentJoinCall inviteAgentJoinData)
        {
            if (inviteAgentJoinData != null && OnInviteAgentJoinCallResult != null)
            {
                OnInviteAgentJoinCallResult(this, inviteAgentJoinData);
            }
        }

        /// <summary>
        /// 收到消息回执（后台数据库操作失败，仅使用NickName和RoomName标识字段）。
        /// </summary>
        /// <param name="message"></param>
        protected override void NotifyOnRecvReceiptMessage(CCReceiptMessage message)
        {
            // A CCReceiptMessage goes out through RecvMessageEventHandler, whose parameter is
            // CCMessage; a null receipt is dropped.
            if (message != null && OnRecvReceiptMessage != null)
            {
                OnRecvReceiptMessage(message);
            }
        }

        /// <summary>
        /// 收到踢出房间通知。
        /// </summary>
        /// <param name="roomJid">房间JID</param>
        /// <param name="reason">原因</param>
        protected override void NotifyOnRemovedFromRoom(CCJid roomJid, string reason)
        {
            // Unlike most forwarding methods here, roomJid and reason are passed on without a null
            // check.
            if (OnRemovedFromRoom != null)
            {
                OnRemovedFromRoom(this, roomJid, reason);
            }
        }

        /// <summary>
        /// 发送消息的结果。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        public delegate void SendMessageResultHandler(CCMessage msg, bool result);
        /// <summary>
        /// 发送消息的结果。
        /// </summary>
        public event SendMessageResultHandler OnRecvSendMessageResult;

        /// <summary>
        /// 收到发送消息的结果。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        protected override void NotifyOnSendMessageResult(CCMessage msg, bool result)
        {
            // The local status is updated only for direct messages; room messages have no
            // local record.
            if (!(msg is CCRoomMessage))//房间消息不存储本地
            {
                // The DbId set when sending selects the row that is marked SEND_SUCCESS or SEND_FAILED.
                ChatMessageRecordDao.Instance.SetRecordSendResult(msg.DbId, result ? CCMessageStatus.SEND_SUCCESS : CCMessageStatus.SEND_FAILED);
            }

            // Subscribers hear the result only after the stored status of a direct message has
            // been updated.
            if (OnRecvSendMessageResult != null)
            {
                OnRecvSendMessageResult(msg, result);
            }
        }
        #endregion
    }
}
