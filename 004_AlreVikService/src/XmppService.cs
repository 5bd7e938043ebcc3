/*
 * Wraps one agsXMPP client connection for a contact-center agent. Login reads the host and port
 * from configuration, asks HttpService for the ACD JID, attaches handlers and opens the
 * connection. The handlers then turn library types (Offer, Agent, AgentStatus, Message, Presence)
 * into the application's CC* models, update the shared CCAccount singleton and raise this class's
 * internal events. Outgoing requests such as status changes, split sign-in, call transfers and
 * messages are thin forwards to the connection, so Login must run first. After login succeeds, a
 * 30-second ping heartbeat runs; two unanswered pings or a notify code "5005" detach every
 * handler, log out and raise OnAcdServerOver.
 */
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.cclogin;
using agsXMPP.protocol.iq.ccpresence;
using agsXMPP.protocol.iq.ccagentinfo;
using agsXMPP.protocol.iq.calloption;
using agsXMPP.protocol.iq.ccoffer;
using agsXMPP.protocol.x.call;
using agsXMPP.protocol.x.agent;
using agsXMPP.protocol.iq.ccmessageextent;
using System;
using System.Collections.Generic;
using AlreVik.Data;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using AlreVik.Service.DatabaseDao;
using AlreVik.Service.media;

namespace AlreVik.Service
{
    /// <summary>
    /// Instance hands out one shared object, but the constructor is public, so other instances can
    /// exist, each with its own connection, offer map and heartbeat.
    /// </summary>
    public class XmppService
    {
        internal delegate void RecvServerOfferEventHandler(object sender, CCOffer offer);
        internal delegate void SignSplitEventHandler(object sender, bool result); 
        internal delegate void SwitchCallEventHandler(object sender, CCSwitchCall data);   //转接会话
        internal delegate void ChangeHandsCallEventHandler(object sender, CCChangeHandsCall data);  //转坐席
        internal delegate void InviteAgentJoinCallEventHandler(object sender, CCInviteAgentJoinCall data); //坐席邀请加入
        internal delegate void ObtainAgentEventHandler(object sender, List<CCAgent> data);
        internal delegate void RecvMessageEventHandler(object sender, CCMessage message);
        /// <summary>
        /// This handler gets no sender. Both of its invokers in this class always pass true
        /// together with the offer's call id.
        /// </summary>
        internal delegate void OfferOptionEventHandler(bool result, string callId);
        internal delegate void DepartOfferEventHandler(object sender, CCDepartOffer departOffer);
        internal delegate void RecvOfferRevokeEventHandler(object sender, CCOfferRevoke offerRevoke);
        internal delegate void RecvMyStatusHandler(object sender, CCStatus status);
        /// <summary>
        /// Raised by the presence handler with the room occupant's full JID and the removal reason,
        /// which is empty when the presence carries no reason element.
        /// </summary>
        internal delegate void RemovedFromRoomHandler(CCJid roomJid, string reason);
        #region 全局事件
        /// <summary>
        /// Raised with CCAccount.Instance.ListSplits as the sender rather than this, so subscribers
        /// read the freshly rebuilt split list from the sender argument.
        /// </summary>
        internal event EventHandler OnLoginSuccess;
        internal event EventHandler OnLoginFailed;
        internal event EventHandler OnLoginCanceled;
        /// <summary>
        /// Raised only while IsLoginedXmpp is true, that is, between login success and the next
        /// Logout.
        /// </summary>
        internal event EventHandler OnOffsiteLogin;
        /// <summary>
        /// Both sign-in and sign-out results carry the bool the connection reported; a result that
        /// is not a boxed bool is dropped and no event fires.
        /// </summary>
        internal event SignSplitEventHandler OnSignInResult;
        internal event SignSplitEventHandler OnSignOutResult;
        internal event RecvServerOfferEventHandler OnRecvOffer;
        internal event OfferOptionEventHandler OnAcceptOfferResult;
        internal event OfferOptionEventHandler OnRejectOfferResult;
        internal event RecvMessageEventHandler OnRecvRoomMessage;
        internal event RecvMessageEventHandler OnRecvChatMessage;
        internal event SwitchCallEventHandler OnSwitchCallResult;
        internal event ChangeHandsCallEventHandler OnChangeHandsCallResult;
        internal event InviteAgentJoinCallEventHandler OnInviteAgentJoinCallResult;
        internal event ObtainAgentEventHandler OnGetAgentInfos;
        internal event DepartOfferEventHandler OnRecvDepartOfferEvent;
        internal event RecvOfferRevokeEventHandler OnRecvOfferRevoke;
        internal event RecvMyStatusHandler OnRecvMyStatus;
        internal event RecvMessageEventHandler OnRecvReceiptMessage;
        internal event RemovedFromRoomHandler OnRemovedFromRoom;

        /// <summary>
        /// Raised last by WhenServerOver, after teardown. That can happen on the heartbeat timer's
        /// thread-pool thread or inside the chat message handler.
        /// </summary>
        internal event EventHandler OnAcdServerOver;
        #endregion
        /// <summary>
        /// A new connection replaces this field on every Login call. Every other method
        /// dereferences it, so Login must have run first.
        /// </summary>
        private XmppClientConnection _xmppConn;
        private string _staffNumber = string.Empty;
        private CCJid _staffJid;
        private CCJid _portalJid;
        /// <summary>
        /// Filled from HttpService on each Login; null there means the portal lookup failed and
        /// login is reported as failed.
        /// </summary>
        private CCJid _acdJid;
        private string _password = string.Empty;
        /// <summary>
        /// Keyed by the offer's room JID string exactly as received. A newer offer for the same
        /// room overwrites the older one. Room messages look it up by the sender's bare JID, so the
        /// two forms must match for a message to be linked to its offer.
        /// </summary>
        private Dictionary<string, CCOffer> dictionaryRoomJidAndOffer = new Dictionary<string, CCOffer>(0);
        /// <summary>
        /// True from login success until Logout; it gates the offsite-login notification.
        /// </summary>
        private bool IsLoginedXmpp = false;
        private static XmppService instance = null;
        private string _roomJid = string.Empty;
        /// <summary>
        /// Set from outside through LoginIsCancel. It is read at the start of Login, again just
        /// before Open, and in both login result handlers. It is reset to false only where
        /// OnLoginCanceled is actually raised.
        /// </summary>
        private bool loginIsCancel = false;
        /// <summary>
        /// Created on login success and disposed by Logout and WhenServerOver.
        /// </summary>
        private System.Threading.Timer heardBeatTimer;
        /// <summary>
        /// Ids of heartbeat pings sent but not yet answered. The list also serves as the lock
        /// shared by the timer callback, the IQ handler and Logout.
        /// </summary>
        private List<String> listPingIds = new List<string>();

        public XmppService()
        {
        }

        /// <summary>
        /// Created lazily on first access with no locking, so the first call from two threads at
        /// once can build two objects.
        /// </summary>
        public static XmppService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new XmppService();
                }
                return instance;
            }
        }
        public bool LoginIsCancel 
        {
            get
            {
                return loginIsCancel;
            }
            set
            {
                loginIsCancel = value;
            }
        }
        /// <summary>
        /// The order matters. Read the config, create the connection, check for cancel, fetch the
        /// ACD JID, attach handlers, check for cancel again, then Open. The outcome arrives later
        /// through _xmppConn_OnAgentLoginSuccess or _xmppConn_OnAgentLoginFailed, or at once as
        /// OnLoginCanceled.
        /// </summary>
        internal void Login(CCJid staffJid, string password, CCJid portalJid)
        {
            this._staffJid = staffJid;
            this._password = password;
            this._portalJid = portalJid;
            // int.Parse throws FormatException or OverflowException when the configured port is
            // not a valid Int32, before any cancel check runs.
            int xmppPort = int.Parse(FileService.Myfileservice.CCSysConfig.XmppPort);
            _xmppConn = new XmppClientConnection(FileService.Myfileservice.CCSysConfig.XmppAdress, xmppPort);
            if (!LoginIsCancel)
            {
                // Looked up by the portal's bare JID; the resulting ACD JID is stored for
                // CCAccount and given to the connection in full form.
                _acdJid = HttpService.Instance.GetMyACD(portalJid.BareJid());
                if (_acdJid != null)
                {
                    _xmppConn.AcdJid = new agsXMPP.Jid(_acdJid.FullJid());
                    // Handlers are attached before Open, so callbacks raised during the login
                    // exchange already reach this class.
                    _xmppConn.OnWriteXml += new XmlHandler(_xmppConn_OnWriteXml);
                    _xmppConn.OnReadXml += new XmlHandler(_xmppConn_OnReadXml);
                    _xmppConn.OnAgentLoginSuccess += new AgentLoginSuccessHander(_xmppConn_OnAgentLoginSuccess);
                    _xmppConn.OnAgentLoginFailed += new EventHandler(_xmppConn_OnAgentLoginFailed);
                    _xmppConn.OnSigninSplitResult += new ObjectHandler(_xmppConn_OnSigninSplitResult);
                    _xmppConn.OnSignoutSplitResult += new ObjectHandler(_xmppConn_OnSignoutSplitResult);
                    _xmppConn.OnObtainAgentsSuccess += new ObtainAgentsSuccessHander(_xmppConn_OnObtainAgentsSuccess);
                    _xmppConn.OnRecvAgentStatusUpdate += new RecvAgentStatusUpdateHandler(_xmppConn_OnRecvAgentStatusUpdate);
                    _xmppConn.OnMessage += new XmppClientConnection.MessageHandler(_xmppConn_OnMessage);
                    _xmppConn.OnRoomMessage += new XmppClientConnection.MessageHandler(_xmppConn_OnRoomMessage);
                    _xmppConn.OnPresence += new agsXMPP.XmppClientConnection.PresenceHandler(_xmppConn_OnPresence);
                    _xmppConn.OnSwitchCall += new CallOptionEventHandler(_xmppConn_OnSwitchCall);  //iq type = set < switcheResult > 转接会话返回结果
                    _xmppConn.OnChangeHandsCall += new CallOptionEventHandler(_xmppConn_OnChangeHandsCall);  // 坐席转坐席
                    _xmppConn.OnInviteAgentJoinCall += new CallOptionEventHandler(_xmppConn_OnInviteAgentJoinCall);  //坐席邀请加入
                    _xmppConn.OnChangeStatusResult += new ObjectHandler(_xmppConn_OnChangeStatusResult); //改变状态
                    _xmppConn.OnRecvAcdOffer += new RecvAcdOfferHander(_xmppConn_OnRecvAcdOffer);
                    _xmppConn.OnAcceptOfferResult += new RecvAcdOfferHander(_xmppConn_OnAcceptOfferResult);
                    _xmppConn.OnRejectOfferResult += new RecvAcdOfferHander(_xmppConn_OnRejectOfferResult);
                    _xmppConn.OnRecvDepartOfferCall += new agsXMPP.DepartOfferCallEventHandler(_xmppConn_OnRecvDepartOfferCall);
                    _xmppConn.OnRecvOfferRevoke += new OfferRevokeEventHandler(_xmppConn_OnRecvOfferRevoke);
                    // Checked again because a cancel may have been requested while the ACD lookup
                    // ran; in that case the connection is never opened.
                    if (!LoginIsCancel)
                    {
                        // The staff JID is split into user name, domain and resource for the
                        // stream login; the portal is passed as a bare JID.
                        _xmppConn.Open(staffJid.UserName, staffJid.Domain, password, staffJid.Resource, portalJid.BareJid());
                        // These two handlers are attached only after Open; WhenServerOver detaches
                        // them along with all the others.
                        _xmppConn.OnIq += new agsXMPP.Xml.StreamHandler(_xmppConn_OnIq);
                        _xmppConn.OnOffsiteLogin += new ObjectHandler(_xmppConn_OnOffsiteLogin);
                    }
                    else
                    {
                        // The flag is cleared only when a subscriber exists, so without one it
                        // stays set for the next Login.
                        if (OnLoginCanceled != null)
                        {
                            LoginIsCancel = false;
                            OnLoginCanceled(this, EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    // The reason is set before calling the failure handler. Passing this as the
                    // sender makes that handler keep this reason instead of overwriting it.
                    CCLoginFailed.Instance.FailedReason = failedReason.potoalManagerFailed;
                    _xmppConn_OnAgentLoginFailed(this, EventArgs.Empty);
                }
            }
            else
            {
                if (OnLoginCanceled != null)
                {
                    LoginIsCancel = false;
                    OnLoginCanceled(this, EventArgs.Empty);
                }
            }
        }

        //转接会话
        void _xmppConn_OnSwitchCall(object sender, string callId, bool result)
        {
            // The server reports only a call id and a bool, so the failure text is always left
            // empty.
            if (OnSwitchCallResult != null)
            {
                CCSwitchCall c = new CCSwitchCall();
                c.CallId = callId;
                c.SwitchFailedInfo = "";
                c.Result = result;
                OnSwitchCallResult(this, c);
            }
        }
        //坐席转坐席
        void _xmppConn_OnChangeHandsCall(object sender, string callId, bool result)
        {
            // Same pattern as the switch result: the call id and result are copied, and the
            // failure info is empty.
            if (OnChangeHandsCallResult != null)
            {
                CCChangeHandsCall c = new CCChangeHandsCall();
                c.CallId = callId;
                c.ChangeHandsFailedInfo = "";
                c.Result = result;
                OnChangeHandsCallResult(this, c);
            }
        }

        //邀请坐席加入
        void _xmppConn_OnInviteAgentJoinCall(object sender, string callId, bool result)  
        {
            // Same pattern again for invite results, with InviteFailedInfo empty.
            if (OnInviteAgentJoinCallResult != null)
            {
                CCInviteAgentJoinCall c = new CCInviteAgentJoinCall();
                c.CallId = callId;
                c.InviteFailedInfo = "";
                c.Result = result;
                OnInviteAgentJoinCallResult(this, c);
            }
        }

        void _xmppConn_OnChangeStatusResult(object sender)
        {
            // The result arrives as the sender object; only a ToString of exactly "false"
            // (case-sensitive) shows the modal error box. Success is silent.
            if (sender.ToString().Equals("false"))
            {
                MessageBox.Show("修改状态失败！");
            }
        }

        /// <summary>
        /// Runs when the server accepts the agent. It commits the credentials held since Login into
        /// CCAccount, maps the server status, rebuilds the split list and then either starts the
        /// heartbeat or, if a cancel arrived meanwhile, logs straight back out.
        /// </summary>
        void _xmppConn_OnAgentLoginSuccess(object send, AgentLogin agentLogin)
        {
            CCAccount.Instance.StaffJid = this._staffJid;
            CCAccount.Instance.StaffNumber = this._staffNumber;
            CCAccount.Instance.Password = this._password;
            CCAccount.Instance.PortalJid=this._portalJid;
            CCAccount.Instance.AcdJid = this._acdJid;
            if (CCAccount.Instance.SysSetting == null)
            {
                // User settings are read from the local store only when none are loaded, so later
                // logins keep the first ones.
                CCAccount.Instance.SysSetting = UserSysSettingDao.Instance.GetUserSetting();
            }
            this.IsLoginedXmpp = true;
            AgentStatus status = agentLogin.AgentStatus;
            // Only READY (shown as IDLE) and LOGOUT are mapped here; any other login status leaves
            // CCAccount.Status as it was.
            if (status == AgentStatus.READY)
            {
                CCAccount.Instance.Status = CCStatus.IDLE;
            }
            else if (status == AgentStatus.LOGOUT)
            {
                CCAccount.Instance.Status = CCStatus.LOGOUT;
            }
            // The list is cleared before rebuilding so repeated logins do not duplicate splits;
            // when the server sends no split items, the list stays empty.
            CCAccount.Instance.ListSplits.Clear();
            if (agentLogin.SplitItems != null)
            {
                SplitItem[] splitItems = agentLogin.SplitItems.GetSplitItems();
                if (splitItems != null && splitItems.Length > 0)
                {
                    foreach (SplitItem item in splitItems)
                    {
                        CCSplit split = new CCSplit();
                        split.ID = item.Id;
                        split.Name = item.Name;
                        SignStatus signStatus = item.SignStatus;
                        // Every sign status other than SIGNIN counts as OUT.
                        if (signStatus == SignStatus.SIGNIN)
                        {
                            split.SignStatus = CCSigninStatus.IN;
                        }
                        else
                        {
                            split.SignStatus = CCSigninStatus.OUT;
                        }
                        bool available = false;
                        // The comparison is case-insensitive: "True" and "TRUE" give true, while
                        // null, "false" or any other text give false.
                        if (item.Available!=null&&"true".Equals(item.Available.ToLower()))
                        {
                            available = true;
                        }
                        split.Available = available;
                        CCAccount.Instance.ListSplits.Add(split);
                    }
                }
            }
            // The server has already logged the agent in at this point, so a late cancel must call
            // Logout to put the server state back offline.
            if (!loginIsCancel)
            {
                //坐席登录。开心跳，定时向服务器发消息
                StartSendPingHeardBeat();
                if (OnLoginSuccess != null)
                {
                    OnLoginSuccess(CCAccount.Instance.ListSplits, EventArgs.Empty);
                 }
            }
            else
            {
                Logout();//修改服务器状态为下线
                if (OnLoginCanceled != null)
                {
                    LoginIsCancel=false;
                    OnLoginCanceled(this, EventArgs.Empty);
                }
            }
        }

        void _xmppConn_OnAgentLoginFailed(object sender, EventArgs e)
        {
            // When the connection itself reports failure the sender is not this, so the reason
            // becomes portoalFiled; the call from Login passes this and keeps potoalManagerFailed.
            if (sender != this)
            {
                CCLoginFailed.Instance.FailedReason = failedReason.portoalFiled;
            }
            if (!loginIsCancel)
            {
                if (OnLoginFailed != null)
                {
                    OnLoginFailed(this, EventArgs.Empty);
                }
            }
            else
            {                
                // The connection is closed only if it reached Connected; otherwise only the cancel
                // event is raised.
                if (_xmppConn.XmppConnectionState == XmppConnectionState.Connected)
                {
                    _xmppConn.Close();
                }
                if (OnLoginCanceled != null)
                {
                    LoginIsCancel = false;
                    OnLoginCanceled(this, EventArgs.Empty);
                }
            }
        }

        internal void Logout()
        {
            // The heartbeat ends with the session; the next login success starts a new one.
            lock (listPingIds)
            {
                // The null-conditional lets Logout run before any heartbeat was started, for
                // example during a cancelled login.
                heardBeatTimer?.Dispose();
                listPingIds.Clear();
            }
            // The library logout follows the heartbeat teardown. IsLoginedXmpp is then cleared so
            // later offsite-login notices are ignored.
            _xmppConn.Logout();
            IsLoginedXmpp = false;
        }

        internal void SigninSplit(List<string> splitIds)
        {
            // The result comes back asynchronously through _xmppConn_OnSigninSplitResult and is
            // raised as OnSignInResult.
            _xmppConn.SigninSplit(splitIds);
        }

        void _xmppConn_OnSigninSplitResult(object sender)
        {
            // The connection reports its result in the sender slot; only a boxed bool is
            // forwarded.
            if (sender is Boolean)
            {
                if (OnSignInResult != null)
                {
                    OnSignInResult(this, (bool)sender);
                }
            }
        }
        internal void SignoutSplit(List<string> splitIds)
        {
            // The result comes back through _xmppConn_OnSignoutSplitResult and is raised as
            // OnSignOutResult.
            _xmppConn.SignoutSplit(splitIds);
        }

        void _xmppConn_OnSignoutSplitResult(object sender)
        {
            if (sender is Boolean)
            {
                if (OnSignOutResult != null)
                {
                    OnSignOutResult(this, (bool)sender);
                }
            }
        }
        /// <summary>
        /// Only AUX and ACW have their own server status; every other CCStatus, IDLE included, is
        /// sent as FREE.
        /// </summary>
        public void ChangeMyStatus(CCStatus status, string reasonid)
        {
            AgentStatus agentStatus = AgentStatus.FREE;
            if (status == CCStatus.AUX)
            {
                agentStatus = AgentStatus.AUX;
            }
            else if (status == CCStatus.ACW)
            {
                agentStatus = AgentStatus.ACW;
            }
            // For example, ACW is sent as AgentStatus.ACW, and IDLE or FREE are sent as
            // AgentStatus.FREE. The server's answer reaches _xmppConn_OnChangeStatusResult, which
            // shows only failures.
            _xmppConn.ChangeMyStatus(agentStatus, reasonid);
        }

        /// <summary>
        /// Applies status pushes for the logged-in agent only. It maps the server status to
        /// CCStatus, updates the sign state of splits already known from login, and then raises
        /// OnRecvMyStatus with the resulting account status. The event fires even when the status
        /// was not one of the mapped values and so stayed unchanged.
        /// </summary>
        void _xmppConn_OnRecvAgentStatusUpdate(object sender, AgentStatusUpdate agentStatusUpdate)
        {
            if (agentStatusUpdate != null)
            {
                // Updates for other agents are ignored. CCAccount.StaffJid is set at login
                // success, so this comparison relies on that having happened.
                if (CCAccount.Instance.StaffJid.BareJid().Equals(agentStatusUpdate.Jid))
                {                    
                    AgentStatus status = agentStatusUpdate.StatusDetail;
                    if (status == AgentStatus.READY)
                    {
                        CCAccount.Instance.Status = CCStatus.IDLE;
                    }
                    else if (status == AgentStatus.LOGOUT)
                    {
                        CCAccount.Instance.Status = CCStatus.LOGOUT;
                    }
                    else if (status == AgentStatus.ACW)
                    {
                        CCAccount.Instance.Status = CCStatus.ACW;
                    }
                    else if (status == AgentStatus.AUX)
                    {
                        CCAccount.Instance.Status = CCStatus.AUX;
                    }
                    else if (status == AgentStatus.FREE)
                    {
                        // The server's FREE state is shown to the agent as FREE. Statuses not
                        // listed here leave the current status unchanged.
                        CCAccount.Instance.Status =CCStatus.FREE;
                    }
                    else if (status == AgentStatus.RGMIS)
                    {
                        CCAccount.Instance.Status = CCStatus.RGMIS;
                    }
                    else if (status == AgentStatus.AWMIS)
                    {
                        CCAccount.Instance.Status = CCStatus.AWMIS;
                    }
                    else if (status == AgentStatus.CONEXCP)
                    {
                        CCAccount.Instance.Status = CCStatus.CONEXCP;
                    }

                    //修改坐席的签入签出状态
                    SplitItem[] splitItems = agentStatusUpdate.GetSplitItems();
                    if (splitItems != null && splitItems.Length > 0)
                    {
                        foreach (SplitItem item in splitItems)
                        {
                            // Only splits already in the login list are updated; split ids unknown
                            // to it are skipped, not added.
                            CCSplit split = CCAccount.Instance.ListSplits.Find(s => s.ID == item.Id);
                            if (split != null)
                            {
                                SignStatus signStatus = item.SignStatus;
                                if (signStatus == SignStatus.SIGNIN)
                                {
                                    split.SignStatus = CCSigninStatus.IN;
                                }
                                else
                                {
                                    split.SignStatus = CCSigninStatus.OUT;
                                }
                            }
                        }
                    }
                    if (OnRecvMyStatus != null)
                    {
                        OnRecvMyStatus(this, CCAccount.Instance.Status);
                    }
                }
            }
        }
        /// <summary>
        /// 发送心跳
        /// </summary>
        public void SendHeartBeat()
        {
            // A separate request from the timed ping; the heartbeat timer calls SendHeartBeatPing,
            // not this method.
            _xmppConn.SendHeartBeat();
        }

        public void AddACD(string jid)
        {
            _xmppConn.AddACD(jid);
        }
        /// <summary>
        /// 获取所有坐席信息
        /// </summary>
        public void GetAgentList()
        {
            // Queries every agent; the answer arrives through _xmppConn_OnObtainAgentsSuccess as
            // OnGetAgentInfos.
            _xmppConn.GetAgentList();
        }
        /// <summary>
        /// 根据给的条件获取坐席数据，这三个参数之间也是组合查询条件，查询坐席列表
        /// </summary>
        /// <param name="listJid">查询的jid坐席uri列表</param>
        /// <param name="listJobno">查询的坐席列表工号</param>
        /// <param name="listSplitId">查询的坐席列表技能组</param>
        public void GetAgentList(List<CCJid> listJid, List<string> listJobno, List<String> listSplitId)
        {
            // Stays null when no JIDs are given, so the connection gets null rather than an empty
            // list. Each given JID is reduced with BareJid(). The job-number and split lists are
            // passed through unchanged.
            List<string> bListJid = null;
            if (listJid != null && listJid.Count > 0)
            {
                bListJid = new List<string>(listJid.Count);
                foreach (CCJid jid in listJid)
                {
                    bListJid.Add(jid.BareJid());
                }
            }
            _xmppConn.GetAgentList(bListJid, listJobno, listSplitId);
        }
        /// <summary>
        /// 成功返回坐席数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="listAgent"></param>
        void _xmppConn_OnObtainAgentsSuccess(object sender, List<Agent> listAgent)
        {
            // Always raises OnGetAgentInfos, with an empty list when the server returned none.
            // Only READY (as IDLE), LOGOUT, ACW and AUX are mapped, so any other status keeps the
            // CCAgent default. Splits here get an id, level and sign state but no name, unlike the
            // login list.
            List<CCAgent> list = new List<CCAgent>();
            if (listAgent != null && listAgent.Count > 0)
            {
                foreach (Agent item in listAgent)
                {
                    CCAgent agent = new CCAgent();
                    agent.Jid = new CCJid(item.Jid);
                    agent.Name = item.Name;
                    agent.Jobno = item.Jobno;
                    AgentStatus status = item.Status;
                    if (status == AgentStatus.READY)
                    {
                        agent.Status = CCStatus.IDLE;
                    }
                    else if (status == AgentStatus.LOGOUT)
                    {
                        agent.Status = CCStatus.LOGOUT;
                    }
                    else if (status == AgentStatus.ACW)
                    {
                        agent.Status = CCStatus.ACW;
                    }
                    else if (status == AgentStatus.AUX)
                    {
                        agent.Status = CCStatus.AUX;
                    }

                    SplitItem[] splitItems = item.GetSplitItems();
                    if (splitItems != null && splitItems.Length > 0)
                    {
                        foreach (SplitItem splitItem in splitItems)
                        {
                            CCSplit split = new CCSplit();
                            split.ID = splitItem.Id;
                            split.SplitLevel = splitItem.SplitLevel;
                            SignStatus signStatus = splitItem.SignStatus;
                            if (signStatus == SignStatus.SIGNIN)
                            {
                                split.SignStatus = CCSigninStatus.IN;
                            }
                            else
                            {
                                split.SignStatus = CCSigninStatus.OUT;
                            }
                            agent.SplitList.Add(split);
                        }
                    }
                    list.Add(agent);
                }
            }

            if (OnGetAgentInfos != null)
            {
                this.OnGetAgentInfos(this, list);
            }
        }

        internal void GetCalls(List<string> splitIds, CCTalkStatus callStatus)
        {
            // Any talk status not listed below asks for calls in every state. FREE is sent as the
            // server's free state.
            CallStatus serverCallStatus = CallStatus.all;
            // For example, WAITING becomes CallStatus.waiting; a talk status not handled in this
            // chain keeps the initial CallStatus.all.
            if (callStatus == CCTalkStatus.WAITING)
            {
                serverCallStatus = CallStatus.waiting;
            }
            else if (callStatus == CCTalkStatus.TALKING)
            {
                serverCallStatus = CallStatus.talking;
            }
            else if (callStatus == CCTalkStatus.FREE)
            {
                serverCallStatus = CallStatus.free;
            }
            else if (callStatus == CCTalkStatus.END)
            {
                serverCallStatus = CallStatus.end;
            }
            _xmppConn.GetCalls(splitIds, serverCallStatus);
        }

        internal void AcceptOffer(String callid)
        {
            // The server's confirmation arrives through _xmppConn_OnAcceptOfferResult, which
            // raises OnAcceptOfferResult with true and the offer's call id.
            _xmppConn.AcceptOffer(callid);
        }
       

        internal void RejectOffer(String callid,bool IsTimeOut)
        {
            // The timeout flag is passed through unchanged; the confirmation arrives through
            // _xmppConn_OnRejectOfferResult.
            _xmppConn.RejectOffer(callid, IsTimeOut);
        }

        internal void EnterRoom(CCJid roomJid)
        {
            // A null room is ignored without error; otherwise the room is entered by its bare JID.
            if (roomJid != null)
            {
                _xmppConn.EnterRoom(roomJid.BareJid());
            }
        }


        internal void SwitchCall(String callId, CCJid agentJid, string reasonId, int type)
        {
            if (string.IsNullOrEmpty(reasonId))
            {
                // A null or empty reason is replaced by the fixed code "20" before sending.
                reasonId = "20";
            }
            // The full JID is kept, resource included, when naming the target agent.
            agsXMPP.Jid agentjid = new Jid(agentJid.FullJid());
            _xmppConn.SwitchCall(callId, agentjid, reasonId, type);
        }

        internal void ChangeHands(String callId, string reasonId)
        {
            // The target is always the portal JID from CCAccount, which is set at login success,
            // so this needs a completed login.
            agsXMPP.Jid agentjid = new Jid(CCAccount.Instance.PortalJid.FullJid());
            _xmppConn.ChangeHands(callId, agentjid, reasonId);
        }

        internal void CallJoin(String callId, CCJid agentJid, string reasonId)
        {
            // As with SwitchCall, the target agent is passed as a full JID, but here the reason is
            // forwarded as given with no default.
            agsXMPP.Jid agentjid = new Jid(agentJid.FullJid());
            _xmppConn.CallJoin(callId, agentjid, reasonId);
        }

        /// <summary>
        /// Turns a server offer into a CCOffer and works out the display name CompanyName. The name
        /// starts as the caller JID's user name. If the offer has an X form, the first and last
        /// fields replace it. Otherwise a CRM customer id chooses between two call-id labels. The
        /// offer is then stored under its room before OnRecvOffer is raised.
        /// </summary>
        void _xmppConn_OnRecvAcdOffer(object sender, Offer offer)
        {
            if (offer != null)
            {
                CCOffer ccoffer = new CCOffer();
                ccoffer.Jid = new CCJid(offer.Jid);
                ccoffer.CallId = offer.CallId;
                // Any client type other than "normal" is treated as Neekle.
                ccoffer.ClientType = "normal".Equals(offer.ClientType) ? CCClientType.Normal : CCClientType.Neekle;
                ccoffer.RoomJid = new CCJid(offer.RoomJid);
                ccoffer.SplitId = offer.SplitId;
                ccoffer.TimeOut = offer.TimeOut;
                // The library enum is converted by member name ("G" format). A name with no
                // matching CCOfferType member makes Enum.Parse throw ArgumentException.
                ccoffer.OfferType = (CCOfferType)Enum.Parse(typeof(CCOfferType), offer.OfferType.ToString("G"));
                string company = ccoffer.Jid.UserName;
                if (offer.X != null)
                {
                    Filed[] fields = offer.X.GetFileds();
                    if (fields != null && fields.Length > 0)
                    {
                        string first, last;
                        first = last = null;
                        foreach (Filed item in fields)
                        {
                            // When a field name repeats, the last value wins.
                            if (item.Var == "first")
                            {
                                first = item.Value;
                            }
                            else if (item.Var == "last")
                            {
                                last = item.Value;
                            }
                        }
                        // For example, first "Ann" with no last gives "Ann " with a trailing
                        // space, because a null formats as empty. With neither field set, the user
                        // name is kept.
                        if (!string.IsNullOrEmpty(first) || !string.IsNullOrEmpty(last))
                        {
                            company = string.Format("{0} {1}", first, last);
                        }
                    }
                }
                else if (offer.Crm != null)
                {
                    string customeid = offer.Crm.CustomerId;
                    // An empty customer id keeps the user name. Otherwise a match with the JID
                    // user gives the "valritra(callId)" label, and any other id gives
                    // "匿名(callId)".
                    if (!string.IsNullOrEmpty(customeid))
                    {
                        if (customeid.Equals(ccoffer.Jid.UserName))
                        {
                            company = string.Format("valritra({0})", ccoffer.CallId);
                        }
                        else
                        {
                            company = string.Format("匿名({0})", ccoffer.CallId);
                        }
                    }
                }
                // Adds the offer or replaces the existing one for that room. CompanyName is set
                // afterwards on the same object, so the stored entry sees it too.
                if (!dictionaryRoomJidAndOffer.ContainsKey(offer.RoomJid))
                {
                    dictionaryRoomJidAndOffer.Add(offer.RoomJid, ccoffer);
                }
                else
                {
                    dictionaryRoomJidAndOffer[offer.RoomJid] = ccoffer;
                }
                ccoffer.CompanyName = company;
                if (OnRecvOffer != null)
                {
                    OnRecvOffer(this, ccoffer);
                }
            }
        }

        void _xmppConn_OnAcceptOfferResult(object sender, Offer offer)
        {
            if (OnAcceptOfferResult != null)
            {
                // Always reports success with the offer's call id; the library callback carries no
                // failure flag here.
                OnAcceptOfferResult(true, offer.CallId);
            }
        }

        void _xmppConn_OnRejectOfferResult(object sender, Offer offer)
        {
            if (OnRejectOfferResult != null)
            {
                OnRejectOfferResult(true, offer.CallId);
            }
        }

        void _xmppConn_OnRecvDepartOfferCall(object sender, DepartOffer departOffer)
        {
            if (departOffer != null)
            {
                CCDepartOffer ccDepartOffer = new CCDepartOffer();
                ccDepartOffer.CallId = departOffer.CallId;
                // appoint maps to Free and close to Close; any other reason code leaves ReasonType
                // at the CCDepartOffer default.
                if (departOffer.ReasonCode == DepartOfferReasonCode.appoint)
                {
                    ccDepartOffer.ReasonType = CCDepartOfferReasonType.Free;
                }
                else if (departOffer.ReasonCode == DepartOfferReasonCode.close)
                {
                    ccDepartOffer.ReasonType = CCDepartOfferReasonType.Close;
                }
                if (OnRecvDepartOfferEvent != null)
                {
                    this.OnRecvDepartOfferEvent(this, ccDepartOffer);
                }
            }
        }


        void _xmppConn_OnRecvOfferRevoke(object sender, OfferRevoke offerRevoke)
        {
            if (offerRevoke != null)
            {
                // Only the call id and the reason are copied; a null revoke is ignored.
                CCOfferRevoke ccOfferRevoke = new CCOfferRevoke();
                ccOfferRevoke.CallId = offerRevoke.CallId;
                ccOfferRevoke.Reason = offerRevoke.Reason;
                if (OnRecvOfferRevoke != null)
                {
                    OnRecvOfferRevoke(this, ccOfferRevoke);
                }
            }
        }
        /// <summary>
        /// Prepares outgoing HTML. The fragment is parsed as XML and its first child node is taken.
        /// If that node directly contains an &lt;a&gt; with a type attribute, local files in href,
        /// and in a nested img src when its bytes differ, are uploaded and their paths rewritten to
        /// the upload URL. messageType receives a short summary. Only the inner XML of the first
        /// child is returned, so any content after it is dropped.
        /// </summary>
        private string UploadMediaFiles(string content, out string messageType)
        {
            messageType = string.Empty;
            // Wrapping in html/body gives LoadXml a single root. The fragment must still be
            // well-formed XML, or LoadXml throws XmlException, which the sending methods catch and
            // log.
            content = string.Format("<html><body>{0}</body></html>", content);
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(content);
            System.Xml.XmlNode node = xmlDoc.DocumentElement.ChildNodes[0];
            // SelectSingleNode("a") finds only a direct child <a> of the first node, not deeper
            // ones.
            System.Xml.XmlNode aNode = node.SelectSingleNode("a");
            if (aNode != null && aNode.Attributes["type"] != null)
            {
                //上传文件
                //1.上传的地址
                string type = aNode.Attributes["type"].Value;
                string href = aNode.Attributes["href"].Value;
                // Links already starting with "http" in any case are left alone. A relative path
                // that does not exist as given and is not already under BinDir is resolved against
                // BinDir, so "img\a.png" becomes BinDir\img\a.png.
                if (!string.IsNullOrEmpty(href) && !href.ToLower().StartsWith("http"))
                {
                    if (System.IO.File.Exists(href) == false && !href.StartsWith(ProfileService.Instance.BinDir))
                    {
                        href = Path.Combine(ProfileService.Instance.BinDir, href);
                    }
                    FileInfo file = new FileInfo(href);
                    // The filename attribute, when present, overrides the local file name sent to
                    // the server.
                    string uploadFileName = aNode.Attributes["filename"] != null ? aNode.Attributes["filename"].Value : file.Name;
                    // The URL from GetUploadFileUrl serves both as the upload target and as the
                    // new href after a successful upload.
                    string responsePath = HttpService.Instance.GetUploadFileUrl();
                    bool success = HttpService.Instance.UploadFile(file, responsePath, uploadFileName);
                    if (success)
                    {
                        // If the upload fails, href keeps the local path and the message goes out
                        // with it.
                        aNode.Attributes["href"].Value = responsePath;
                    }
                }
                System.Xml.XmlNode imgNode = aNode.SelectSingleNode("img");
                if (imgNode != null)
                {
                    // Equal bytes attributes mean the image shows the same file as the link, so it
                    // reuses the href, which is already the uploaded URL when that upload
                    // succeeded. Both elements need a bytes attribute, or this line throws
                    // NullReferenceException.
                    if (imgNode.Attributes["bytes"].Value.Equals(aNode.Attributes["bytes"].Value))
                    {
                        imgNode.Attributes["src"].Value = aNode.Attributes["href"].Value;
                    }
                    else
                    {
                        string src = imgNode.Attributes["src"].Value;
                        if (!string.IsNullOrEmpty(src) && !src.ToLower().StartsWith("http"))
                        {
                            if (System.IO.File.Exists(src) == false && !src.StartsWith(ProfileService.Instance.BinDir))
                            {
                                src = Path.Combine(ProfileService.Instance.BinDir, src);
                            }
                            FileInfo file = new FileInfo(src);
                            string responsePath = HttpService.Instance.GetUploadFileUrl();
                            // Unlike the link upload, no explicit file name is passed for the
                            // image.
                            bool success = HttpService.Instance.UploadFile(file, responsePath, null);
                            if (success)
                            {
                                imgNode.Attributes["src"].Value = responsePath;
                            }
                        }
                    }

                }
                // "application/file" gives "[文件：name]" and any "image..." type gives "[图片]". Any
                // other type leaves messageType empty.
                if (type == "application/file")
                {
                    messageType = string.Format("[{0}{1}{2}]", "文件", "：", aNode.Attributes["filename"].Value);
                }
                else if (type.StartsWith("image"))
                {
                    messageType = string.Format("[{0}]", "图片");
                }
            }
            // For an input of "<p><a ...>x</a></p>", the result is "<a ...>x</a>", because the <p>
            // wrapper itself is dropped.
            string result = node.InnerXml;
            xmlDoc.RemoveAll();
            xmlDoc = null;
            return result;
        }
        /// <summary>
        /// Returns false for a null message or any exception, which is logged. True means the
        /// stanza was handed to the connection, not that it was delivered. The message's Html and
        /// Body are rewritten in place when Html is set.
        /// </summary>
        public bool SendChatMessage(CCMessage chatMessage)
        {
            bool result = false;
            if (chatMessage != null)
            {
                try
                {
                    agsXMPP.Jid toJid = new agsXMPP.Jid(chatMessage.To.BareJid());
                    if (!string.IsNullOrEmpty(chatMessage.Html))
                    {
                        string messageType;
                        chatMessage.Html = this.UploadMediaFiles(chatMessage.Html, out messageType);
                        // With HTML, the plain body is replaced by the summary from
                        // UploadMediaFiles, which is empty when there was no typed link.
                        chatMessage.Body = messageType;
                    }
                    _xmppConn.SendChatMessage(chatMessage.Body, toJid, chatMessage.Id, chatMessage.Html);
                    result = true;
                }
                catch (Exception ex)
                {
                    FileService.WriteError(new CCException("会话", "发送普通单人消息", ex));
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same flow as SendChatMessage, except that the plain Body is kept and only the HTML is
        /// rewritten.
        /// </summary>
        internal bool SendRoomMessage(CCRoomMessage roomMessage)
        {
            bool result = false;
            if (roomMessage != null)
            {
                try
                {
                    agsXMPP.Jid toJid = new agsXMPP.Jid(roomMessage.To.BareJid());
                    if (!string.IsNullOrEmpty(roomMessage.Html))
                    {
                        string messageType;
                        roomMessage.Html = this.UploadMediaFiles(roomMessage.Html, out messageType);
                    }
                    _xmppConn.SendRoomMessage(roomMessage.Body, toJid, roomMessage.Id, roomMessage.Html);
                    result = true;
                }
                catch (Exception ex)
                {
                    FileService.WriteError(new CCException("会话", "发送房间内消息", ex));
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Handles only chat-type stanzas, in three branches: server notifications carrying a code,
        /// delivery receipts, and ordinary messages with a body or HTML. Notify codes 5002, 5003
        /// and 5004 fall through to build a message, 5005 tears the session down, and 5001 or any
        /// other code is dropped. Messages whose id is already saved for that sender are not raised
        /// again.
        /// </summary>
        void _xmppConn_OnMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            if (msg != null && msg.Type == MessageType.chat)
            {
                if (msg.Notify != null)
                {
                    String code = msg.Notify.Code;
                    switch (code)
                    {
                        case "5001":
                            Console.WriteLine("code为5001，通知");
                            return;
                        case "5003":
                            break;

                        case "5002":
                            break;

                        case "5004":   //上报异常信息
                            break;

                        case "5005":    //管理员服务器关闭
                            WhenServerOver();
                            return;

                        default:
                            return;
                    }
                    // The duplicate check uses the message id together with the sender's bare JID.
                    bool hadSaved = ChatMessageRecordDao.Instance.JugementRecordIsSaved(msg.Id, new CCJid(msg.From.Bare));
                    if (hadSaved == false)
                    {
                        CCMessage chatMessage = new CCMessage();
                        chatMessage.From = new CCJid(msg.From.ToString());
                        // A sender matching the ACD bare JID is labelled "管理员"; any other sender
                        // gets the JID user part.
                        chatMessage.FromName = msg.From.Bare.Equals(CCAccount.Instance.AcdJid.BareJid()) ? "管理员" : msg.From.User;
                        chatMessage.To = CCAccount.Instance.StaffJid;
                        // The recipient name prefers the agent's profile name and otherwise uses
                        // the staff JID user name.
                        if (CCAccount.Instance.BaseInfo != null)
                        {
                            chatMessage.ToName = CCAccount.Instance.BaseInfo.Name;
                        }
                        else
                        {
                            chatMessage.ToName = CCAccount.Instance.StaffJid.UserName;
                        }
                        chatMessage.Status = CCMessageStatus.RECV;
                        chatMessage.Id = msg.Id;
                        // Code 5003 has no text of its own and is recorded with the fixed body
                        // "[震屏]" instead.
                        if (code == "5003")
                        {
                            chatMessage.Body = "[震屏]";
                        }
                        else
                        {
                            chatMessage.Body = msg.Body;
                            if (msg.Html != null && msg.Html.Body != null)
                            {
                                chatMessage.Html = msg.Html.Body.InnerHtml;
                                // Any HTML body marks the message as Xhtml, whatever it contains.
                                chatMessage.MessageType = CCMessageType.Xhtml;   //图片
                            }
                        }
                        // The delay stamp is used when present, so messages delivered late keep
                        // their sending time rather than the arrival time.
                        DateTime timeStamp = DateTime.Now;
                        agsXMPP.protocol.x.Delay delay = msg.XDelay;
                        if (delay != null)
                        {
                            timeStamp = delay.Stamp;
                        }
                        // As below, a delay with no parsable stamp falls back to the arrival time.
                        if (timeStamp == DateTime.MinValue)
                        {
                            timeStamp = DateTime.Now;
                        }
                        chatMessage.TimeStamp = timeStamp;
                        chatMessage.ThreadId = msg.Thread;
                        chatMessage.InfoType = CCMessageInfoType.Chat;
                        if (OnRecvChatMessage != null)
                        {
                            OnRecvChatMessage(this, chatMessage);
                        }
                    }
                }
                else if (msg.Received != null)
                {
                    // Receipts are passed on with the id of the message they acknowledge; no
                    // duplicate check is made for them.
                    CCReceiptMessage retMessage = new CCReceiptMessage();
                    retMessage.From = new CCJid(msg.From.ToString());
                    retMessage.To = new CCJid(msg.To.ToString());
                    retMessage.Id = msg.Id;
                    retMessage.Status = CCMessageStatus.RECV;
                    retMessage.Body = msg.Body;
                    retMessage.ReceiptMessageId = msg.Received.Id;
                    if (OnRecvReceiptMessage != null)
                    {
                        OnRecvReceiptMessage(this, retMessage);
                    }
                }
                else if (!string.IsNullOrEmpty(msg.Body) || (msg.Html != null && msg.Html.Body != null && !string.IsNullOrEmpty(msg.Html.Body.InnerHtml)))
                {
                    // This branch has no ACD check, so FromName is always the sender's user part.
                    bool hadSaved = ChatMessageRecordDao.Instance.JugementRecordIsSaved(msg.Id, new CCJid(msg.From.Bare));
                    if (hadSaved == false)
                    {
                        CCMessage chatMessage = new CCMessage();
                        chatMessage.From = new CCJid(msg.From.ToString());
                        chatMessage.FromName = msg.From.User;
                        chatMessage.To = CCAccount.Instance.StaffJid;
                        if (CCAccount.Instance.BaseInfo != null)
                        {
                            chatMessage.ToName = CCAccount.Instance.BaseInfo.Name;
                        }
                        else
                        {
                            chatMessage.ToName = CCAccount.Instance.StaffJid.UserName;
                        }
                        chatMessage.Status = CCMessageStatus.RECV;
                        chatMessage.Id = msg.Id;
                        chatMessage.Body = msg.Body;
                        if (msg.Html != null && msg.Html.Body != null)
                        {
                            chatMessage.Html = msg.Html.Body.InnerHtml;
                            chatMessage.MessageType = CCMessageType.Xhtml;  //图片
                        }
                        DateTime timeStamp = DateTime.Now;
                        agsXMPP.protocol.x.Delay delay = msg.XDelay;
                        if (delay != null)
                        {
                            timeStamp = delay.Stamp;
                        }
                        // Same fallback as the notify branch: a delay without a usable stamp gives
                        // the arrival time.
                        if (timeStamp == DateTime.MinValue)
                        {
                            timeStamp = DateTime.Now;
                        }
                        chatMessage.TimeStamp = timeStamp;
                        chatMessage.ThreadId = msg.Thread;
                        chatMessage.InfoType = CCMessageInfoType.Chat;
                        if (OnRecvChatMessage != null)
                        {
                            OnRecvChatMessage(this, chatMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles room messages with a body or HTML. Messages from the "ACD" resource are kept
        /// only when they carry an agent property of "true" (any case) and are then flagged as
        /// system messages for the agent; all other resources are kept as participant messages. New
        /// messages are saved locally before OnRecvRoomMessage is raised.
        /// </summary>
        void _xmppConn_OnRoomMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            if (msg != null)
            {
                if (!string.IsNullOrEmpty(msg.Body) || msg.Html != null)
                {
                    bool isSystemMessageToAgent = false;
                    bool isMfParticipantMessage = true;
                    if ("ACD".Equals(msg.From.Resource))
                    {
                        if (msg.Properties == null)
                        {
                            isMfParticipantMessage = false;
                        }
                        else
                        {
                            List<Property> list = msg.Properties.GetProperties();
                            if (list == null || list.Count == 0)
                            {
                                isMfParticipantMessage = false;
                            }
                            else
                            {
                                Property property = list.Find((Property p) => { return "agent".Equals(p.Name); });
                                // For example, an agent value of "True" keeps the message, while
                                // "false", a null value or a missing property drops it.
                                if (property == null || property.Value == null || property.Value.ToString().ToLower() != "true")
                                {
                                    isMfParticipantMessage = false;
                                }
                            }
                        }
                        isSystemMessageToAgent = isMfParticipantMessage;
                    }
                    if (isMfParticipantMessage)
                    {
                        // Checked by message id and room bare JID, so a message the room sends
                        // again is raised only once.
                        bool hadSaved = HuddleRecordDao.Instance.JugementRecordIsSaved(msg.Id, msg.From.Bare);
                        if (hadSaved == false)
                        {
                            //发给我的消息
                            DateTime recieveTime = DateTime.Now;
                            if (msg.XDelay != null)
                            {
                                recieveTime = msg.XDelay.Stamp;
                            }
                            CCRoomMessage roomMessage = new CCRoomMessage();
                            if (msg.Html != null && msg.Html.Body != null)
                            {
                                roomMessage.Html = msg.Html.Body.InnerHtml;
                                roomMessage.MessageType = CCMessageType.Xhtml; //和web端对应
                            }

                            // The room echoes the agent's own messages under its nick, which is
                            // matched against the staff user name and marked SEND_SUCCESS.
                            if (CCAccount.Instance.StaffJid.UserName.Equals(msg.From.Resource))
                            {
                                roomMessage.Status = CCMessageStatus.SEND_SUCCESS;
                            }
                            else
                            {
                                roomMessage.Status = CCMessageStatus.RECV;
                            }
                            roomMessage.Body = msg.Body;
                            roomMessage.Id = msg.Id;
                            // The sender keeps the nick resource, which distinguishes participants
                            // in the same room.
                            roomMessage.From = new CCJid(msg.From.User, msg.From.Server, msg.From.Resource);
                            roomMessage.To = new CCJid(msg.To.User, msg.To.Server, msg.To.Resource);

                            if (recieveTime == DateTime.MinValue)
                            {
                                recieveTime = DateTime.Now;
                            }

                            roomMessage.TimeStamp = recieveTime;
                            if (msg.Call != null)
                            {
                                roomMessage.CallId = msg.Call.Callid;
                            }
                            roomMessage.IsSystemMsg2Agent = isSystemMessageToAgent;
                            // In a room with a recorded offer, the message is threaded by that
                            // offer's call id and flagged as consultation. The customer's bare JID
                            // is attached only for Normal clients.
                            if (dictionaryRoomJidAndOffer.ContainsKey(msg.From.Bare))
                            {
                                roomMessage.ThreadId = dictionaryRoomJidAndOffer[msg.From.Bare].CallId;
                                roomMessage.IsConsultation = true;
                                if (dictionaryRoomJidAndOffer[msg.From.Bare].ClientType == CCClientType.Normal)
                                {
                                    roomMessage.ConsultationBareJid = dictionaryRoomJidAndOffer[msg.From.Bare].Jid.BareJid();
                                }
                            }
                            // Saving before the event means a later copy of the same message fails
                            // the duplicate check above.
                            HuddleRecordDao.Instance.SaveRecord(roomMessage, msg.From.Resource);
                            if (OnRecvRoomMessage != null)
                            {
                                OnRecvRoomMessage(this, roomMessage);
                            }
                        }
                    }
                }
            }
        }
        void _xmppConn_OnReadXml(object sender, string xml)
        {
            Console.WriteLine(">>>>>>>Recv:" + xml);
            // Incoming XML goes to the console and to the XMPP log with direction flag 0; outgoing
            // uses flag 1.
            FileService.WriteXmppLog(xml, 0);
        }

        void _xmppConn_OnWriteXml(object sender, string xml)
        {
            Console.WriteLine(">>>>>>>Send:" + xml);
            FileService.WriteXmppLog(xml, 1);
        }

        /// <summary>
        /// Watches room presence for the agent's own removal. It needs a muc#user x element whose
        /// item has the agent's nick, role and affiliation "none", and presence type unavailable.
        /// Other presences are ignored.
        /// </summary>
        void _xmppConn_OnPresence(object sender, agsXMPP.protocol.client.Presence presence)
        {
            Jid from = presence.From;
            if (from != null)
            {
                string server = from.Server;
                PresenceType presenceType = presence.Type;
                // A sender host starting with "muc" is treated as a room service; other presences
                // are ignored.
                if (server.StartsWith("muc"))
                {
                    agsXMPP.Xml.Dom.Element elementX = presence.SelectSingleElement("x");
                    if (elementX != null && elementX.Namespace == "http://jabber.org/protocol/muc#user")
                    {
                        agsXMPP.Xml.Dom.Element elementItem = elementX.SelectSingleElement("item");
                        if (elementItem != null && elementItem.Attribute("nick") != null && elementItem.Attribute("nick") == CCAccount.Instance.StaffJid.UserName
                            && elementItem.Attribute("role") == "none" && elementItem.Attribute("affiliation") == "none" && presenceType == PresenceType.unavailable)
                        {
                            string reason = string.Empty;
                            // The reason text is optional; without a reason element the event gets
                            // an empty string.
                            if (elementItem.SelectSingleElement("reason") != null)
                            {
                                reason = elementItem.SelectSingleElement("reason").Value;
                            }
                            if (OnRemovedFromRoom != null)
                            {
                                this.OnRemovedFromRoom(new CCJid(from.ToString()), reason);
                            }
                        }
                    }
                }
            }
        }


        public void ReportEvent(CCEvent cEvent)
        {
            // The event is sent on behalf of the portal JID and flagged urgent only for
            // EventType.UrgentEvent.
            _xmppConn.ReportEvent(cEvent.MessageId, cEvent.Body, new Jid(CCAccount.Instance.PortalJid.BareJid()), cEvent.EventType == EventType.UrgentEvent);
        }

        void _xmppConn_OnOffsiteLogin(object sender)
        {
            // Notices arriving before login success or after Logout are ignored.
            if (IsLoginedXmpp)
            {
                if (OnOffsiteLogin != null)
                {
                    OnOffsiteLogin(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 开始心跳功能
        /// </summary>
        private void StartSendPingHeardBeat()
        {
            // The first tick comes 30 seconds after login success and then every 30 seconds. The
            // timer keeps running until Logout or WhenServerOver disposes it.
            heardBeatTimer = new System.Threading.Timer(new TimerCallback(heartBeatTimerCallback), null, 30000, 30000);
        }
        /// <summary>
        /// Runs on a thread-pool thread. With fewer than two pings outstanding it sends another and
        /// records its id; with two outstanding the server counts as gone. For example, pings at 30
        /// s and 60 s left unanswered lead to teardown at 90 s. WhenServerOver runs while the lock
        /// is held, and its call to Logout takes the same lock again, which Monitor allows on the
        /// same thread.
        /// </summary>
        private void heartBeatTimerCallback(Object data)
        {
            lock (listPingIds)
            {
                if (listPingIds.Count< 2)
                {
                    string pingId = _xmppConn.SendHeartBeatPing();
                    listPingIds.Add(pingId);
                }
                else
                {
                    WhenServerOver();
                }
            }
        }

        private void _xmppConn_OnIq(object sender, agsXMPP.Xml.Dom.Node e)
        {
            // Any IQ whose id matches a pending ping clears it. Other IQs pass through, and
            // removing an absent id does nothing.
            IQ iqResult = e as IQ;
            if (iqResult != null)
            {
                lock (listPingIds)
                {
                    listPingIds.Remove(iqResult.Id);
                }
            }
        }
        /// <summary>
        /// Tears the session down after server loss. It disposes the heartbeat, detaches every
        /// handler attached in Login, logs out and then raises OnAcdServerOver. Removal with new
        /// delegate instances works because delegates with the same target and method compare
        /// equal. Because the handlers are detached before Logout, nothing the connection raises
        /// afterwards reaches this class.
        /// </summary>
        private void WhenServerOver()
        {
            heardBeatTimer?.Dispose();
            // Unlike Logout, this clear runs without taking the lock; the timer path calls it
            // while already holding the lock.
            listPingIds.Clear();
            _xmppConn.OnWriteXml -= new XmlHandler(_xmppConn_OnWriteXml);
            _xmppConn.OnReadXml -= new XmlHandler(_xmppConn_OnReadXml);
            _xmppConn.OnAgentLoginSuccess -= new AgentLoginSuccessHander(_xmppConn_OnAgentLoginSuccess);
            _xmppConn.OnAgentLoginFailed -= new EventHandler(_xmppConn_OnAgentLoginFailed);
            _xmppConn.OnSigninSplitResult -= new ObjectHandler(_xmppConn_OnSigninSplitResult);
            _xmppConn.OnSignoutSplitResult -= new ObjectHandler(_xmppConn_OnSignoutSplitResult);
            _xmppConn.OnObtainAgentsSuccess -= new ObtainAgentsSuccessHander(_xmppConn_OnObtainAgentsSuccess);
            _xmppConn.OnRecvAgentStatusUpdate -= new RecvAgentStatusUpdateHandler(_xmppConn_OnRecvAgentStatusUpdate);
            _xmppConn.OnMessage -= new XmppClientConnection.MessageHandler(_xmppConn_OnMessage);

            _xmppConn.OnRoomMessage -= new XmppClientConnection.MessageHandler(_xmppConn_OnRoomMessage);
            _xmppConn.OnPresence -= new agsXMPP.XmppClientConnection.PresenceHandler(_xmppConn_OnPresence);
            _xmppConn.OnSwitchCall -= new CallOptionEventHandler(_xmppConn_OnSwitchCall);  //iq type = set < switcheResult > 转接会话返回结果
            _xmppConn.OnChangeHandsCall -= new CallOptionEventHandler(_xmppConn_OnChangeHandsCall);  // 坐席转坐席
            _xmppConn.OnInviteAgentJoinCall -= new CallOptionEventHandler(_xmppConn_OnInviteAgentJoinCall);  //坐席邀请加入
            _xmppConn.OnChangeStatusResult -= new ObjectHandler(_xmppConn_OnChangeStatusResult); //改变状态
            _xmppConn.OnRecvAcdOffer -= new RecvAcdOfferHander(_xmppConn_OnRecvAcdOffer);
            _xmppConn.OnAcceptOfferResult -= new RecvAcdOfferHander(_xmppConn_OnAcceptOfferResult);
            _xmppConn.OnRejectOfferResult -= new RecvAcdOfferHander(_xmppConn_OnRejectOfferResult);
            _xmppConn.OnRecvDepartOfferCall -= new agsXMPP.DepartOfferCallEventHandler(_xmppConn_OnRecvDepartOfferCall);
            _xmppConn.OnRecvOfferRevoke -= new OfferRevokeEventHandler(_xmppConn_OnRecvOfferRevoke);
            _xmppConn.OnIq -= new agsXMPP.Xml.StreamHandler(_xmppConn_OnIq);

            _xmppConn.OnOffsiteLogin -= new ObjectHandler(_xmppConn_OnOffsiteLogin);
            // Logout disposes the timer again and clears the list again; disposing a Timer a
            // second time has no effect.
            this.Logout();

            // Raised only after the connection has been logged out, so subscribers see
            // IsLoginedXmpp already false.
            if (this.OnAcdServerOver != null)
            {
                OnAcdServerOver(this, EventArgs.Empty);
            }
        }
    }
}
