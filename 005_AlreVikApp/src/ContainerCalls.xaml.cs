/*
 * Manages one stack panel that mixes incoming call offers, saved one-to-one chat partners and
 * unread notices, and swaps the matching view into an outside grid when an item is selected.
 * Business-logic singletons raise offer, room, message, transfer and notice events, and the
 * handlers that touch controls go through the Dispatcher before changing the panel, the grid or
 * the room-to-chat map. Accepting an offer creates a chat area stored in that map under the room's
 * bare JID. Revoke, depart, switch, change of hands and removal from the room drop that entry and
 * clear the grid if it showed it. The grid must be assigned before any selection can show a view,
 * and the first Loaded event fills the panel with chat partners and then notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Client.Controls;
using Client.Controls.Utils;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;

namespace AlreVik.App
{
    /// <summary>
    /// 呼入容器。
    /// </summary>
    public partial class ContainerCalls
    {
        #region Singleton Instance
        /// <summary>
        /// Lock object for the double-checked creation in Instance, so that only the first caller
        /// that still finds instance null builds the container.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// The single shared container, built on first use. The constructor is private, so Instance
        /// is the only way to get it, and the event subscriptions in the constructor are made once.
        /// </summary>
        private static ContainerCalls instance = null;
        /// <summary>
        /// 业务员业务处理类实例。
        /// </summary>
        public static ContainerCalls Instance
        {
            get
            {
                // The outer null check skips the lock once the container exists. The inner check
                // stops a second thread that was waiting on the lock from building another
                // container and subscribing every handler a second time.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerCalls();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// 表示未读消息数量变化事件。
        /// </summary>
        public event EventHandler OnUnReadMessageNumberChanged;
        #endregion

        #region Private Fields
        /// <summary>
        /// Singleton references cached in the constructor. Handlers call into them for offers,
        /// rooms, agent lists and stored chat partners.
        /// </summary>
        private ChatBusinessLogic chatBusinessLogic;
        private MessageBusinessLogic messageBusinessLogic;
        private PresenceBusinessLogic presenceBusinessLogic;
        private AgentBusinessLogic agentBusinessLogic;

        /// <summary>
        /// Maps a room's bare JID to the chat area created when its offer was accepted. Entries are
        /// added only in HandleAcceptOffer and removed when the call ends, so an offer that was
        /// never accepted has no entry here.
        /// </summary>
        private Dictionary<string, ControlSignalChat> ChatDic = new Dictionary<string, ControlSignalChat>();

        /// <summary>
        /// Backing field for the grid that shows the selected item's view. It stays null until
        /// outside code assigns it, and the methods that draw into it check for null first.
        /// </summary>
        private Grid _gridMainBody = null;
        /// <summary>
        /// Call id of the chat area that last asked for a transfer or an invite. The agent-list
        /// result and the failed transfer or change-of-hands results read it back to find the chat
        /// that should show the message, and a second request made before the first answer
        /// overwrites it.
        /// </summary>
        private string _callId = string.Empty;
        #endregion

        #region Contructors
        private ContainerCalls()
        {
            // Builds the XAML tree first, because the handlers wired below all reach
            // stackPanelContent, gridContent or the resources.
            InitializeComponent();

            chatBusinessLogic = ChatBusinessLogic.Instance;
            messageBusinessLogic = MessageBusinessLogic.Instance;
            presenceBusinessLogic = PresenceBusinessLogic.Instance;
            agentBusinessLogic = AgentBusinessLogic.Instance;

            // Subscriptions are made once here and never removed, which matches the single
            // instance. Handlers that touch controls marshal through the Dispatcher, so they run
            // on this control's thread whichever thread raises the event.
            ApplicationEventRouter.OnSelectedCommonInfo +=new ApplicationEventRouter.SelectedCommonInfoHandler(ApplicationEventRouter_OnSelectedCommonInfo);
            chatBusinessLogic.OnRecvChatOffer += new ChatBusinessLogic.RecvServerOfferEventHandler(chatBusinessLogic_OnRecvChatOffer);
            chatBusinessLogic.OnAcceptOfferResult += new ChatBusinessLogic.OfferOptionEventHandler(chatBusinessLogic_OnAcceptOfferResult);
            chatBusinessLogic.OnRejectOfferResult += new ChatBusinessLogic.OfferOptionEventHandler(chatBusinessLogic_OnRejectOfferResult);
            chatBusinessLogic.OnSwitchCallResult += new ChatBusinessLogic.SwitchCallEventHandler(chatBusinessLogic_OnSwitchCallResult);
            chatBusinessLogic.OnChangeHandsCallResult += new ChatBusinessLogic.ChangeHandsCallEventHandler(chatBusinessLogic_OnChangeHandsCallResult);
            chatBusinessLogic.OnInviteAgentJoinCallResult += new ChatBusinessLogic.InviteAgentJoinCallEventHandler(chatBusinessLogic_OnInviteAgentJoinCallResult);
            chatBusinessLogic.OnRecvDepartOfferEvent += new ChatBusinessLogic.DepartOfferCallEventHandler(chatBusinessLogic_OnRecvDepartOfferResult);
            agentBusinessLogic.OnObtainAgentInfoResult += new AgentBusinessLogic.ObtainAgentInfoEventHandler(agentBusinessLogic_OnObtainAgentInfoResult);
            chatBusinessLogic.OnRecvOfferRevoke += new ChatBusinessLogic.RecvOfferRevokeEventHandler(chatBusinessLogic_OnRecvOfferRevoke);
            chatBusinessLogic.OnRemovedFromRoom += new ChatBusinessLogic.RemovedFromRoomEventHandler(chatBusinessLogic_OnRemovedFromRoom);
            chatBusinessLogic.OnRecvSendMessageResult += new ChatBusinessLogic.SendMessageResultHandler(chatBusinessLogic_OnRecvSendMessageResult);
            chatBusinessLogic.OnRecvChatMessage += new ChatBusinessLogic.RecvMessageEventHandler(chatBusinessLogic_OnRecvChatMessage);
            chatBusinessLogic.OnRecvRoomMessage += new ChatBusinessLogic.RecvRoomMessageEventHandler(chatBusinessLogic_OnRecvRoomMessage);
            messageBusinessLogic.OnChatorLastMessageChanged += new MessageBusinessLogic.ChatorLastMessageChangedHanddler(messageBusinessLogic_OnChatorLastMessageChanged);
            HttpBusinessLogic.Instance.OnReceiveNewNoticeNotify += new EventHandler(HttpBusinessLogic_OnReceiveNewNoticeNotify);
            
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// 获取或设置主体内容显示Grid。
        /// </summary>
        public Grid GridMainBody
        {
            // Only this class reads the grid; outside code can only assign it.
            private get
            {
                return _gridMainBody;
            }
            set
            {
                _gridMainBody = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 刷新界面。
        /// </summary>
        /// <param name="needSendHeardBeat">是否需要发送心跳包。</param>
        public void RefreshUI(Boolean needSendHeardBeat)
        {
            // Queued with BeginInvoke, so each countdown step runs on the UI thread after the
            // caller has returned.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // Becomes true when any offer item is already connected or already flagged as
                // timed out. Offers that are still counting down never set it.
                Boolean hasAnsweredOrTimedOut = false;
                foreach (Control item in stackPanelContent.Children)
                {
                    ControlCallOfferItem ct = item as ControlCallOfferItem;
                    if (ct != null)
                    {
                        if (!ct.IsConnected && !ct.TimeoutNoAnswer)
                        {
                            // The remaining time is parsed back out of the label text. For
                            // example, '30秒' gives 30, minus one is 29, and the label is rewritten
                            // as '29秒'. At '1秒' the result is 0, so the item is flagged
                            // TimeoutNoAnswer and its label stays '1秒'. Items that are flagged or
                            // connected are skipped on later calls.
                            int remainTimeOut = int.Parse(ct.TimeOutLabel.ToString().Replace("秒", "")) - 1;
                            String callId = ct.GetCallOffer.CallId;
                            if (remainTimeOut == 0)
                            {
                                ct.TimeoutNoAnswer = true;
                            }
                            else
                            {
                                ct.TimeOutLabel = remainTimeOut + "秒";
                            }
                        }
                        else
                        {
                            hasAnsweredOrTimedOut = true;
                        }
                    }
                }
                // A heartbeat is sent only when the caller asks for one and at least one offer is
                // connected or timed out. A panel that holds only offers still counting down, or
                // no offers at all, sends nothing.
                if (hasAnsweredOrTimedOut)
                {
                    if (needSendHeardBeat)
                    {
                        PresenceBusinessLogic.Instance.SendHeardBeat();
                    }
                }
            }));

            
        }
        /// <summary>
        /// 获取无阅未读消息数量变化事件实现。
        /// </summary>
        /// <param name="forbitNotifyMsgNum"></param>
        /// <param name="allowNotifyMsgNum"></param>
        public void GetUnReadMsgNum(out int forbitNotifyMsgNum, out int allowNotifyMsgNum)
        {
            // Call offers and chat partners add their unread message counts to allowNotifyMsgNum.
            // Each unread notice adds one to forbitNotifyMsgNum.
            forbitNotifyMsgNum = 0;
            allowNotifyMsgNum = 0;
            foreach (Control item in stackPanelContent.Children)
            {
                if (item is ControlCallOfferItem)
                {
                    ControlCallOfferItem ct = (ControlCallOfferItem)item;
                    allowNotifyMsgNum = allowNotifyMsgNum + ct.NotReadMsgNum;
                }
                else if (item is ControlNoticeItem)
                {
                    ControlNoticeItem ct = (ControlNoticeItem)item;
                    if (!ct.GetNotice.IsRead)
                    {
                        forbitNotifyMsgNum = forbitNotifyMsgNum + 1;
                    }
                }
                else if (item is ControlChatorItem)
                {
                    ControlChatorItem ct = (ControlChatorItem)item;
                    allowNotifyMsgNum = allowNotifyMsgNum + ct.NotReadMsgNum;
                }
            }
            // Notices count only while there are no unread messages. Items with 3 and 2 unread
            // messages plus one unread notice give allow 5 and forbid 0. Two unread notices and no
            // messages give forbid 2 and allow 0.
            if (allowNotifyMsgNum > 0)
            {
                forbitNotifyMsgNum = 0;
            }
        }
        /// <summary>
        /// 清除所有呼入信息。
        /// </summary>
        public void ClearCalls()
        {
            // Walks from the end so that removing an item does not shift the indexes still to be
            // visited. Only offer items are removed; notices and chat partners stay in the panel.
            for(int i=stackPanelContent.Children.Count-1;i>=0;i--)
            {
                Control control = stackPanelContent.Children[i] as Control;
                if (control is ControlCallOfferItem)
                {
                    ControlCallOfferItem item = (ControlCallOfferItem)control;
                    item.NotReadMsgNum = 0;
                    stackPanelContent.Children.Remove(control);
                }
            }
            // All chat areas are dropped together with the offers. The grid's first child is then
            // removed only if it is a chat view, and that view can also be a one-to-one chat
            // opened from a chat partner.
            this.ChatDic.Clear();
            if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlSignalChat))
            {
                this.GridMainBody.Children.RemoveAt(0);
            }
        }
        /// <summary>
        /// 清除无应答的呼叫。
        /// </summary>
        public void ClearTimeoutNoAnswerCalls()
        {
            // Also walks backwards. It removes only items that were never connected and are
            // flagged as timed out, either by RefreshUI or by a timeout revoke. Removal goes
            // through RemoveCallItem, so removing a selected item also clears the history view.
            for (int i = stackPanelContent.Children.Count - 1; i >= 0; i--)
            {
                ControlCallOfferItem item = stackPanelContent.Children[i] as ControlCallOfferItem;
                if (item != null)
                {
                    if (!item.IsConnected && item.TimeoutNoAnswer)
                    {
                        item.NotReadMsgNum = 0;
                        RemoveCallItem(item.GetCallOffer.CallId);
                    } 
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Uses the blocking Invoke rather than BeginInvoke, so the raising thread waits until the
        /// item is on screen. An offer whose CallId is already listed is ignored, so a repeated
        /// offer neither adds a second item nor rings or flashes again.
        /// </summary>
        private void chatBusinessLogic_OnRecvChatOffer(CCOffer offer)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {

                ControlCallOfferItem callOfferItem = this.FindCallItemByCallId(offer.CallId);
                if (callOfferItem == null)
                {
                    callOfferItem = new ControlCallOfferItem(offer);
                    callOfferItem.LabelName = offer.CompanyName;
                    callOfferItem.TimeOutLabel = offer.TimeOut + "秒";
                    callOfferItem.OnAcceptOffer += new ControlCallOfferItem.AcceptOfferHandler(ControlCallOfferItem_AcceptOfferHandler);
                    callOfferItem.OnRejectOffer += new ControlCallOfferItem.RejectOfferHandler(ControlCallOfferItem_RejectOfferHandler);
                    callOfferItem.OnCallOfferItemSelected += new EventHandler(item_OnCallOfferItemSelected);
                    // New offers go to the top of the panel, above earlier offers, chat partners
                    // and notices. The countdown starts at offer.TimeOut seconds and RefreshUI
                    // lowers it.
                    stackPanelContent.Children.Insert(0, callOfferItem);
                    if (CCAccount.Instance.SysSetting.IsRingRemind)
                    {
                        SystemRingService.Instance.PlayCompanyComeinRing();
                    }
                    //FlashWindow
                    FLASHWINFO winInfo = WindowMain.Instance.FLASHWinInfo;
                    winInfo.dwFlags = 2;//闪动
                    Win32.FlashWindowEx(ref winInfo);

                }
            }));
        }

        /// <summary>
        /// Makes the clicked offer the only selected item across all three item kinds. Offers are
        /// compared by CallId so that the clicked one keeps its selection.
        /// </summary>
        void item_OnCallOfferItemSelected(object sender, EventArgs e)
        {
            ControlCallOfferItem item = sender as ControlCallOfferItem;
            if (item != null)
            {
                item.IsSelected = true;
                //reset control first
                foreach (Control control in stackPanelContent.Children)
                {
                    if (control is ControlCallOfferItem)
                    {
                        ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                        string tmpCallId = callItem.GetCallOffer.CallId;
                        if (!tmpCallId.Equals(item.GetCallOffer.CallId))
                        {
                            callItem.IsSelected = false;
                        }
                    }
                    else if (control is ControlNoticeItem)
                    {
                        ControlNoticeItem noticeItem = (ControlNoticeItem)control;
                        noticeItem.IsSelected = false;
                    }
                    else if (control is ControlChatorItem)
                    {
                        ControlChatorItem chatorItem = (ControlChatorItem)control;
                        chatorItem.IsSelected = false;
                    }
                }
                // The grid is emptied first, and the offer's chat area is put back only if the
                // offer was accepted. Selecting an unanswered offer therefore leaves the grid
                // blank, while the room history still loads.
                if (this.GridMainBody != null)
                {
                    this.GridMainBody.Children.Clear();
                    if (ChatDic.ContainsKey(item.GetCallOffer.RoomJid.BareJid()))
                    {
                        this.GridMainBody.Children.Add(ChatDic[item.GetCallOffer.RoomJid.BareJid()]);
                    }
                }

                ContainerSecHistory.Instance.ShowRoomHistoryChatMessages(item.GetCallOffer.RoomJid);
            }
        }

        /// <summary>
        /// Only sends the accept request. The chat area is built later, in
        /// chatBusinessLogic_OnAcceptOfferResult, once the result arrives.
        /// </summary>
        private void ControlCallOfferItem_AcceptOfferHandler(String callId)
        {
            chatBusinessLogic.AcceptOffer(callId);
        }

        private void chatBusinessLogic_OnAcceptOfferResult(Boolean result, String callId)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // A failed accept changes nothing on screen, and the offer keeps counting down in
                // RefreshUI.
                if (result)
                {
                    ControlCallOfferItem callItem = this.FindCallItemByCallId(callId);
                    // The chat area is created and put in ChatDic before the room is entered, so
                    // room messages handled after this callback find an entry. Setting IsConnected
                    // afterwards stops RefreshUI from counting this offer down.
                    if (callItem != null)
                    {
                        //加入聊天按钮
                        this.HandleAcceptOffer(callItem.GetCallOffer);
                        //进入房间
                        this.chatBusinessLogic.EnterRoom(callItem.GetCallOffer.RoomJid);
                        //设置呼入控件按钮状态
                        callItem.IsConnected = true;
                    }
                }
            }));

        }
        /// <summary>
        /// 处理客服接受对话请求。
        /// </summary>
        /// <param name="offer">对话请求对象。</param>
        private void HandleAcceptOffer(CCOffer offer)
        {
            // Reuses the chat area already stored for the room, so accepting the same room twice
            // keeps one chat area and its contents. Only a newly created area gets its transfer,
            // change-of-hands, invite and report events wired.
            ControlSignalChat chatArea = null;
            if (ChatDic.ContainsKey(offer.RoomJid.BareJid()))
            {
                chatArea = ChatDic[offer.RoomJid.BareJid()];
            }
            // The grid is swapped only when this container has a parent and the grid is set.
            // Otherwise the chat area is still created and stored, and a later selection or the
            // Loaded handler shows it.
            if (this.Parent != null && this.GridMainBody != null) this.GridMainBody.Children.Clear();
            if (chatArea == null)
            {
                chatArea = new ControlSignalChat(offer);
                chatArea.OnChangeHandsOffer += new EventHandler(chaterItem_OnChangeHandsOffer);
                chatArea.OnSwitchOffer += new EventHandler(chaterItem_OnSwitchOffer);
                chatArea.OnInviteAgentJoinIn += new EventHandler(chaterItem_OnInviteAgentJoinIn);
                chatArea.OnReportEvent += new EventHandler(chaterItem_OnReportEvent);
                chatArea.OnReportUrgentEvent += new EventHandler(chaterItem_OnReportUrgentEvent);
            }
            if (this.Parent != null && this.GridMainBody != null) this.GridMainBody.Children.Add(chatArea);

            // Registration comes last and is skipped when the key already exists. Dictionary.Add
            // throws on a duplicate key, and this check keeps a reused area from being added
            // twice.
            if (!ChatDic.ContainsKey(offer.RoomJid.BareJid()))
            {
                ChatDic.Add(offer.RoomJid.BareJid(), chatArea);
            }
        }

        /// <summary>
        /// Stores which call asked before requesting the agent list. The answer arrives in
        /// agentBusinessLogic_OnObtainAgentInfoResult, which uses _callId to build the invite.
        /// </summary>
        private void chaterItem_OnInviteAgentJoinIn(object sender, EventArgs e)
        {
            ControlSignalChat chatArea = sender as ControlSignalChat;
            if (chatArea != null)
            {
                _callId = chatArea.GetChatOffer.CallId;
                agentBusinessLogic.GetAgentList(GetAgentListType.InviteAgent);
            }
        }

        /// <summary>
        /// Both report handlers open the same modal window, owned by the main window, and differ
        /// only in the flag passed to it: false here and true for the urgent report. ShowDialog
        /// blocks until the window closes.
        /// </summary>
        private void chaterItem_OnReportEvent(object sender, EventArgs e)
        {
            WindowReportEvent winReportEvent = new WindowReportEvent(false);
            winReportEvent.Owner = CommonUtils.FindParent<WindowMain>(this);
            winReportEvent.ShowDialog();
        }
        private void chaterItem_OnReportUrgentEvent(object sender, EventArgs e)
        {
            WindowReportEvent winReportEvent = new WindowReportEvent(true);
            winReportEvent.Owner = CommonUtils.FindParent<WindowMain>(this);
            winReportEvent.ShowDialog();
        }

        /// <summary>
        /// A timed-out offer is removed locally without telling the server. Any other offer is
        /// rejected through the server, and its item stays until
        /// chatBusinessLogic_OnRejectOfferResult removes it.
        /// </summary>
        private void ControlCallOfferItem_RejectOfferHandler(ControlCallOfferItem sender, String callId)
        {
            if (sender.TimeoutNoAnswer)
            {
                this.RemoveCallItem(callId);
            }
            else
            {
                chatBusinessLogic.RejectOffer(callId, false);
            }
        }

        /// <summary>
        /// The item is removed whatever the result says, so a failed reject also clears it from the
        /// panel.
        /// </summary>
        private void chatBusinessLogic_OnRejectOfferResult(Boolean result, String callId)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                RemoveCallItem(callId);
            }));
        }

        /// <summary>
        /// Results for room messages are ignored here. A one-to-one result reaches the displayed
        /// chat only when that chat's partner matches the message's recipient, and is dropped
        /// otherwise.
        /// </summary>
        private void chatBusinessLogic_OnRecvSendMessageResult(CCMessage msg, Boolean result)
        {
            if (msg is CCRoomMessage)
            {
                return;
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlSignalChat))
                    {
                        ControlSignalChat chat = (ControlSignalChat)this.GridMainBody.Children[0];
                        if (chat.GetChator != null && chat.GetChator.ChatorJid.BareJid() == msg.To.BareJid())
                        {
                            chat.RecvMessageSendResult(msg, result);
                        }
                    }
                }));
            }
        }

        private void chatBusinessLogic_OnRecvRoomMessage(CCRoomMessage roomMsg)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // Messages from rooms that have no chat area, such as offers not yet accepted or
                // rooms whose revoke, depart or switch ran first, are ignored here; the map is read
                // only on the UI thread, where it is also changed.
                if (ChatDic.Count > 0 && ChatDic.ContainsKey(roomMsg.From.BareJid()))
                {
                    // For a received message, the offer's preview and unread count are refreshed
                    // and the window flashes. A ring plays in three cases: the room's own chat is
                    // shown but the main window is inactive, another chat is shown, or no chat is
                    // shown. Each case also needs IsRingRemind.
                    if (roomMsg.Status == CCMessageStatus.RECV)
                    {
                        // ReflushLastMessageInfos queues its own dispatcher call. The preview and
                        // unread count therefore change after this delegate finishes, after the
                        // message has already been passed to the chat area.
                        this.ReflushLastMessageInfos(roomMsg);
                        //FlashWindow
                        FLASHWINFO winInfo = WindowMain.Instance.FLASHWinInfo;
                        winInfo.dwFlags = 2;//闪动
                        Win32.FlashWindowEx(ref winInfo);
                        if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlSignalChat))
                        {
                            ControlSignalChat chat = (ControlSignalChat)this.GridMainBody.Children[0];
                            if (chat.GetChatOffer != null && chat.GetChatOffer.RoomJid.BareJid() == roomMsg.From.BareJid())
                            {
                                if (!WindowMain.Instance.IsActive && CCAccount.Instance.SysSetting.IsRingRemind)
                                {
                                    SystemRingService.Instance.PlayCompanyMessageRing();
                                }
                            }
                            else if (CCAccount.Instance.SysSetting.IsRingRemind)
                            {
                                SystemRingService.Instance.PlayCompanyMessageRing();
                            }
                        }
                        else
                        {
                            if (CCAccount.Instance.SysSetting.IsRingRemind)
                            {
                                SystemRingService.Instance.PlayCompanyMessageRing();
                            }
                        }
                    }
                    else
                    {
                        // For any other status, the matching offer's unread count is set to zero
                        // instead of being raised.
                        foreach (Control control in this.stackPanelContent.Children)
                        {
                            if (control is ControlCallOfferItem)
                            {
                                ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                                CCJid jid = callItem.GetCallOffer.RoomJid;
                                if (roomMsg.From.BareJid().Equals(jid.BareJid()))
                                {
                                    callItem.NotReadMsgNum = 0;
                                }
                            }
                        }
                    }
                    // Safe to index because the key was checked above in this same dispatcher
                    // call, and all removals also run on the UI thread.
                    ChatDic[roomMsg.From.BareJid()].RecvRoomMessage(roomMsg);
                }
            }));
        }

        /// <summary>
        /// Same flow as the invite request. Here the agent list is requested as SwitchAgent, so the
        /// result handler builds a transfer.
        /// </summary>
        private void chaterItem_OnSwitchOffer(object sender, EventArgs e)
        {
            ControlSignalChat chatArea = sender as ControlSignalChat;
            if (chatArea != null)
            {
                _callId = chatArea.GetChatOffer.CallId;
                agentBusinessLogic.GetAgentList(GetAgentListType.SwitchAgent);
            }
        }

        private void agentBusinessLogic_OnObtainAgentInfoResult(GetAgentListType type, List<CCAgent> listAgent)
        {
            // Finds the chat to report into from _callId, through the offer item and ChatDic. If
            // either is gone by the time the list arrives, a failure message is shown nowhere.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // An empty or missing list fails the transfer or the invite.
                if (listAgent == null || listAgent.Count == 0)
                {
                    ControlCallOfferItem item = FindCallItemByCallId(_callId);
                    if (item != null)
                    {
                        String jidBare = item.GetCallOffer.RoomJid.BareJid();
                        if (ChatDic.ContainsKey(jidBare))
                        {
                            ControlSignalChat chat = ChatDic[jidBare];
                            chat.SwitchCallResult(false, type == GetAgentListType.SwitchAgent ? "转接失败，无法获取其他在线客服！" : "邀请失败，无法获取其他在线客服！");
                        }
                    }
                }
                else
                {
                    // The list without this staff member's own JID decides whether anyone else is
                    // online. A list holding only the current account leads to the message that no
                    // other agent is online.
                    List<CCAgent> listAgentWithoutMe = listAgent.FindAll(delegate(CCAgent a)
                    {
                        return a.Jid.BareJid() != CCAccount.Instance.StaffJid.BareJid();
                    });

                    if (listAgentWithoutMe == null || listAgentWithoutMe.Count == 0)
                    {
                        ControlCallOfferItem item = FindCallItemByCallId(_callId);
                        if (item != null)
                        {
                            String jidBare = item.GetCallOffer.RoomJid.BareJid();
                            if (ChatDic.ContainsKey(jidBare))
                            {
                                ControlSignalChat chat = ChatDic[jidBare];
                                chat.SwitchCallResult(false, type == GetAgentListType.SwitchAgent ? "转接失败，当前无其他客服在线！" : "邀请失败，当前无其他客服在线！");
                            }
                        }
                    }
                    else
                    {
                        // The dialog is modal. A true result with a chosen agent sends an invite
                        // or a transfer that carries the stored _callId, and a false result writes
                        // a cancellation message into the chat. A true result with no agent
                        // selected sends nothing.
                        WindowsSelectAgent winSelectAgent = new WindowsSelectAgent(listAgent);
                        winSelectAgent.Owner = CommonUtils.FindParent<WindowMain>(this);
                        if (winSelectAgent.ShowDialog().Value)
                        {
                            CCAgent agent = winSelectAgent.GetSelectedAgent;
                            if (agent != null)
                            {
                                if (type == GetAgentListType.InviteAgent)
                                {
                                    CCInviteAgentJoinCall call = new CCInviteAgentJoinCall();
                                    call.AgentJid = agent.Jid;
                                    call.CallId = _callId;
                                    chatBusinessLogic.InviteAgentJoinCall(call);
                                }
                                else if (type == GetAgentListType.SwitchAgent)
                                {
                                    CCSwitchCall call = new CCSwitchCall();
                                    call.AgentJid = agent.Jid;
                                    call.CallId = _callId;
                                    call.SwitchType = winSelectAgent.IsSwitch2Portal ? 2 : 1; //1 是转接 2是转接到接待员大厅
                                    chatBusinessLogic.SwitchCall(call);
                                }
                            }
                        }
                        else
                        {
                            ControlCallOfferItem item = FindCallItemByCallId(_callId);
                            if (item != null)
                            {
                                String jidBare = item.GetCallOffer.RoomJid.BareJid();
                                if (ChatDic.ContainsKey(jidBare))
                                {
                                    ControlSignalChat chat = ChatDic[jidBare];
                                    chat.SwitchCallResult(false, type == GetAgentListType.SwitchAgent ? "已取消转接会话！" : "已取消邀请！");
                                }
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Removes the room's chat area first, and clears the grid only when it is showing that
        /// area. What then happens to the offer item depends on Reason.
        /// </summary>
        void chatBusinessLogic_OnRecvOfferRevoke(CCOfferRevoke offerRevoke)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (offerRevoke != null)
                {
                    String callId = offerRevoke.CallId;
                    ControlCallOfferItem item = FindCallItemByCallId(callId);
                    if (item != null)
                    {
                        String jidBare = item.GetCallOffer.RoomJid.BareJid();
                        if (ChatDic.ContainsKey(jidBare))
                        {
                            ControlSignalChat chatArea = ChatDic[jidBare];
                            if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                            {
                                this.GridMainBody.Children.Clear();
                            }
                            ChatDic.Remove(jidBare);
                        }
                        // An empty reason or "对方已关闭" removes the item. "等待超时" keeps the item,
                        // flagged as timed out, so it can be dismissed later through reject or
                        // ClearTimeoutNoAnswerCalls. Any other reason leaves the item in place
                        // with no chat area.
                        if (String.IsNullOrEmpty(offerRevoke.Reason) || "对方已关闭".Equals(offerRevoke.Reason))
                        {
                            this.RemoveCallItem(callId);
                        }
                        else if ("等待超时".Equals(offerRevoke.Reason))
                        {
                            item.TimeoutNoAnswer = true;
                            if (CCAccount.Instance.SysSetting.IsRingRemind)
                            {
                                SystemRingService.Instance.PlayUnAcceptRing();
                            }
                        }
                    }
                }
            }));
        }

        private void chatBusinessLogic_EndChatHandler(CCOffer offer)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                String callId = offer.CallId;
                ControlCallOfferItem item = FindCallItemByCallId(callId);
                if (item != null)
                {
                    ControlSignalChat chatArea = ChatDic[item.GetCallOffer.RoomJid.BareJid()];
                    if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                    {
                        this.GridMainBody.Children.Clear();
                    }
                    ChatDic.Remove(item.GetCallOffer.RoomJid.BareJid());
                }

                this.RemoveCallItem(callId);
            }));
        }

        /// <summary>
        /// The chat area is removed only when its key exists. The offer item is removed by CallId
        /// even when no chat area was found.
        /// </summary>
        private void chatBusinessLogic_OnRecvDepartOfferResult(object sender, CCDepartOffer departOffer)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                String callId = departOffer.CallId;
                ControlCallOfferItem item = FindCallItemByCallId(callId);
                if (item != null && ChatDic.ContainsKey(item.GetCallOffer.RoomJid.BareJid()))
                {
                    ControlSignalChat chatArea = ChatDic[item.GetCallOffer.RoomJid.BareJid()];
                    if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                    {
                        this.GridMainBody.Children.Clear();
                    }
                    ChatDic.Remove(item.GetCallOffer.RoomJid.BareJid());
                }

                this.RemoveCallItem(callId);
            }));
        }

        /// <summary>
        /// Sends the change-of-hands request at once, without picking an agent. The result comes
        /// back in chatBusinessLogic_OnChangeHandsCallResult.
        /// </summary>
        void chaterItem_OnChangeHandsOffer(object sender, EventArgs e)
        {
            ControlSignalChat chatArea = sender as ControlSignalChat;
            if (chatArea != null)
            {
                CCChangeHandsCall call = new CCChangeHandsCall();
                call.CallId = chatArea.GetChatOffer.CallId;
                call.ReasonId = "20";
                chatBusinessLogic.ChangeHandsCall(call);
            }
        }

        /// <summary>
        /// On success, the call's chat area and offer item are removed, as on depart. On failure,
        /// the message is written into the chat found through _callId, which is the call that asked
        /// for the transfer.
        /// </summary>
        private void chatBusinessLogic_OnSwitchCallResult(object sender, CCSwitchCall data)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (data.Result)
                {
                    String callId = data.CallId;
                    ControlCallOfferItem item = FindCallItemByCallId(callId);
                    if (item != null)
                    {
                        ControlSignalChat chatArea = ChatDic[item.GetCallOffer.RoomJid.BareJid()];
                        if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                        {
                            this.GridMainBody.Children.Clear();
                        }
                        ChatDic.Remove(item.GetCallOffer.RoomJid.BareJid());
                    }
                    this.RemoveCallItem(callId);
                }
                else
                {
                    ControlCallOfferItem item = this.FindCallItemByCallId(_callId);
                    if (item != null)
                    {
                        String jidBare = item.GetCallOffer.RoomJid.BareJid();
                        if (ChatDic.ContainsKey(jidBare))
                        {
                            ControlSignalChat chat = ChatDic[jidBare];
                            chat.SwitchCallResult(false, "转接失败");
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Follows the same steps as the switch result handler, with its own failure text.
        /// </summary>
        private void chatBusinessLogic_OnChangeHandsCallResult(object sender, CCChangeHandsCall data)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (data.Result)
                {
                    String callId = data.CallId;
                    ControlCallOfferItem item = FindCallItemByCallId(callId);
                    if (item != null)
                    {
                        ControlSignalChat chatArea = ChatDic[item.GetCallOffer.RoomJid.BareJid()];
                        if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                        {
                            this.GridMainBody.Children.Clear();
                        }
                        ChatDic.Remove(item.GetCallOffer.RoomJid.BareJid());
                    }
                    this.RemoveCallItem(callId);
                }
                else
                {
                    ControlCallOfferItem item = this.FindCallItemByCallId(_callId);
                    if (item != null)
                    {
                        String jidBare = item.GetCallOffer.RoomJid.BareJid();
                        if (ChatDic.ContainsKey(jidBare))
                        {
                            ControlSignalChat chat = ChatDic[jidBare];
                            chat.SwitchCallResult(false, "转手失败");
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Finds the chat through data.CallId. The text is a success message, a plain failure
        /// message, or the failure message followed by InviteFailedInfo when the server supplied
        /// one.
        /// </summary>
        private void chatBusinessLogic_OnInviteAgentJoinCallResult(object sender, CCInviteAgentJoinCall data)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                ControlCallOfferItem item = this.FindCallItemByCallId(data.CallId);
                if (item != null)
                {
                    String jidBare = item.GetCallOffer.RoomJid.BareJid();
                    if (ChatDic.ContainsKey(jidBare))
                    {
                        ChatDic[jidBare].SwitchCallResult(data.Result, data.Result ? "邀请成功" : (string.IsNullOrEmpty(data.InviteFailedInfo) ? "邀请失败" : "邀请失败：" + data.InviteFailedInfo));
                    }
                }
            }));
        }

        /// <summary>
        /// Matches offers by bare room JID and clears only the first matching item. The break
        /// leaves the loop right after RemoveCallItem has changed the collection being walked.
        /// </summary>
        void chatBusinessLogic_OnRemovedFromRoom(object sender, CCJid roomJid, String reason)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
            {
                // RemoveCallItem locks the same collection again on the same thread. Monitor locks
                // are reentrant, so the nested lock does not block.
                lock (this.stackPanelContent.Children)
                {
                    foreach (Control control in this.stackPanelContent.Children)
                    {
                        if (control is ControlCallOfferItem)
                        {
                            ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                            if (roomJid.BareJid().Equals(callItem.GetCallOffer.RoomJid.BareJid()))
                            {
                                String jidBare = callItem.GetCallOffer.RoomJid.BareJid();
                                if (ChatDic.ContainsKey(jidBare))
                                {
                                    ControlSignalChat chatArea = ChatDic[jidBare];
                                    if (chatArea != null && this.GridMainBody != null && this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] == chatArea)
                                    {
                                        this.GridMainBody.Children.Clear();
                                    }
                                    ChatDic.Remove(jidBare);
                                }
                                this.RemoveCallItem(callItem.GetCallOffer.CallId);
                                break;
                            }
                        }
                    }
                }
            }));

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Removes the first offer item with the given CallId and stops; a CallId that is not
        /// listed changes nothing. If the removed item was selected, the history view is cleared so
        /// its room history does not stay on screen.
        /// </summary>
        private void RemoveCallItem(String callId)
        {
            lock (this.stackPanelContent.Children)
            {
                foreach (Control control in this.stackPanelContent.Children)
                {
                    if (control is ControlCallOfferItem)
                    {
                        ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                        String tmpCallId = callItem.GetCallOffer.CallId;
                        if (tmpCallId.Equals(callId))
                        {
                            stackPanelContent.Children.Remove(control);
                            if (callItem.IsSelected)
                            {
                                ContainerSecHistory.Instance.ClearRecords();
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by CallId over the panel. It returns null when no offer item matches, and
        /// every caller checks for null before using the result.
        /// </summary>
        private ControlCallOfferItem FindCallItemByCallId(String callId)
        {
            lock (this.stackPanelContent.Children)
            {
                foreach (Control control in this.stackPanelContent.Children)
                {
                    if (control is ControlCallOfferItem)
                    {
                        ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                        String tmpCallId = callItem.GetCallOffer.CallId;
                        if (tmpCallId.Equals(callId))
                        {
                            return callItem;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first selected item of any of the three kinds, or null. The select handlers
        /// clear other selections, so this is the item whose view the grid shows.
        /// </summary>
        private UIElement FindCurrentSelectedItem()
        {
            foreach (Control control in this.stackPanelContent.Children)
            {
                if (control is ControlCallOfferItem)
                {
                    ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                    if (callItem.IsSelected)
                    {
                        return callItem;
                    }
                }
                else if (control is ControlNoticeItem)
                {
                    ControlNoticeItem noticeItem = (ControlNoticeItem)control;
                    if (noticeItem.IsSelected)
                    {
                        return noticeItem;
                    }
                }
                else if (control is ControlChatorItem)
                {
                    ControlChatorItem chatorItem = (ControlChatorItem)control;
                    if (chatorItem.IsSelected)
                    {
                        return chatorItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the offer for the message's room gets a new preview, a new timestamp and one more
        /// unread message. The unread event is raised once for each matching offer.
        /// </summary>
        private void ReflushLastMessageInfos(CCRoomMessage roomMsg)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
            {
                foreach (Control control in this.stackPanelContent.Children)
                {
                    if (control is ControlCallOfferItem)
                    {
                        ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                        CCJid jid = callItem.GetCallOffer.RoomJid;
                        if (roomMsg.From.BareJid().Equals(jid.BareJid()))
                        {
                            // Plain text is used first. Otherwise the Html is checked for
                            // application markers in a fixed order (file, map, audio, video,
                            // image), and the first match picks the placeholder. Html that matches
                            // none of them keeps the previous preview, while the timestamp and
                            // count still update.
                            if (!String.IsNullOrEmpty(roomMsg.Body))
                            {
                                callItem.LastMessage = roomMsg.Body;
                            }
                            else if (!String.IsNullOrEmpty(roomMsg.Html))
                            {
                                if (roomMsg.Html.Contains(CCApplicationMsgType.FILE))
                                {
                                    callItem.LastMessage = "[文件]";
                                }
                                else if (roomMsg.Html.Contains(CCApplicationMsgType.SJMAP))
                                {
                                    callItem.LastMessage = "[位置]";
                                }
                                else if (roomMsg.Html.Contains(CCApplicationMsgType.AUDIO))
                                {
                                    callItem.LastMessage = "[语音]";
                                }
                                else if (roomMsg.Html.Contains(CCApplicationMsgType.VIDEO))
                                {
                                    callItem.LastMessage = "[视频]";
                                }
                                else if (roomMsg.Html.Contains(CCApplicationMsgType.IMAGE))
                                {
                                    callItem.LastMessage = "[图片]";
                                }
                            }
                            callItem.LastMessageTimestamp = roomMsg.TimeStamp;
                            callItem.NotReadMsgNum = callItem.NotReadMsgNum + 1;
                            OnUnReadMessageNumberChanged(this, new EventArgs());
                        }
                        else
                        {
                            callItem.LastMessageTimestamp = callItem.LastMessageTimestamp;
                        }
                    }
                    else if (control is ControlNoticeItem)
                    {
                        ControlNoticeItem noticeItem = (ControlNoticeItem)control;
                        noticeItem.NoticeTime = noticeItem.NoticeTime;
                    }
                }
            }));
        }

        #region Notice

        /// <summary>
        /// 收到新公告通知。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void HttpBusinessLogic_OnReceiveNewNoticeNotify(object sender, EventArgs e)
        {
            // Invoke blocks the notifying thread until the notices have been reloaded.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                LoadNotice();
            }));
        }

        /// <summary>
        /// 加载公告信息。
        /// </summary>
        private void LoadNotice()
        {
            // All notice items are removed and rebuilt from scratch, walking backwards so RemoveAt
            // does not skip neighbours. A shown notice view is removed too, because its item is
            // gone.
            for (Int32 i = this.stackPanelContent.Children.Count - 1; i >= 0; i--)
            {
                UIElement element = this.stackPanelContent.Children[i];
                if (element is ControlNoticeItem)
                {
                    this.stackPanelContent.Children.RemoveAt(i);
                }
            }

            if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlNoticeItemShow))
            {
                this.GridMainBody.Children.RemoveAt(0);
            }
            //加载历史公告信息
            List<CCNotice> notices = HttpBusinessLogic.Instance.LoadNotice();
            // Only unread notices are added back, appended after the offers and chat partners. A
            // null or empty list leaves no notices in the panel.
            if (notices != null && notices.Count > 0)
            {
                foreach (CCNotice notice in notices)
                {
                    if (!notice.IsRead) //未读公告
                    {
                        this.AddNoticeItem(notice);
                    }
                }
            }

        }

        /// <summary>
        /// 添加公告。
        /// </summary>
        /// <param name="notice"></param>
        private void AddNoticeItem(CCNotice notice)
        {
            // Each notice item is wired to the selection handler below before it is appended.
            ControlNoticeItem item = new ControlNoticeItem(notice);
            item.OnNoticeItemSelected += new EventHandler(cNoticeItem_OnNoticeItemSelected);
            stackPanelContent.Children.Add(item);
        }

        /// <summary>
        /// 选中公告事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        void cNoticeItem_OnNoticeItemSelected(object sender, EventArgs e)
        {
            // Deselects every other item, comparing notices by DbId so the clicked one stays
            // selected. It then clears the history view and shows a new notice view filled from
            // the item.
            ControlNoticeItem noticeItem = sender as ControlNoticeItem;
            if (noticeItem != null)
            {
                noticeItem.IsSelected = true;

                //reset control first
                foreach (Control control in this.stackPanelContent.Children)
                {
                    if (control is ControlCallOfferItem)
                    {
                        ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                        callItem.IsSelected = false;
                    }
                    else if (control is ControlNoticeItem)
                    {
                        ControlNoticeItem tmpNoticeItem = (ControlNoticeItem)control;
                        if (tmpNoticeItem.GetNotice.DbId != noticeItem.GetNotice.DbId)
                        {
                            tmpNoticeItem.IsSelected = false;
                        }
                    }
                    else if (control is ControlChatorItem)
                    {
                        ControlChatorItem chatorItem = (ControlChatorItem)control;
                        chatorItem.IsSelected = false;
                    }
                }

                ContainerSecHistory.Instance.ClearRecords();

                if (this.GridMainBody != null)
                {
                    this.GridMainBody.Children.Clear();
                    ControlNoticeItemShow noticeShow = new ControlNoticeItemShow();
                    noticeShow.NoticeTitle = noticeItem.NoticeTitle;
                    noticeShow.NoticeContent = noticeItem.NoticeContent;
                    noticeShow.NoticeTime = noticeItem.NoticeTime;
                    noticeShow.Author = noticeItem.GetAuthor;
                    this.GridMainBody.Children.Add(noticeShow);
                }
            }
        }
        #endregion
        #region Chators

        /// <summary>
        /// Appends one item per stored chat partner, in the order returned, with the unread count
        /// read from chatBusinessLogic. Runs only on the first Loaded and before LoadNotice, so the
        /// partners sit above the notices.
        /// </summary>
        private void LoadChators()
        {
            List<CCChator> chators = messageBusinessLogic.GetMyAllChators();
            if (chators != null && chators.Count > 0)
            {
                foreach (CCChator chator in chators)
                {
                    ControlChatorItem chatItem = new ControlChatorItem(chator);
                    chatItem.DbId = chator.DbId;
                    chatItem.TitleName = chator.ShowName;
                    chatItem.Time = chator.TimeStamp;
                    chatItem.NotReadMsgNum = this.chatBusinessLogic.GetSingleChatorUnReadChatMsgNum(chator.ChatorJid);
                    chatItem.LatestMessage = chator.LastMsg;
                    chatItem.OnChatorItemSelected += new EventHandler(cChatorItem_OnChatorItemSelected);
                    chatItem.OnDeleteChator += new EventHandler(cChatorItem_OnDeleteChator);
                    stackPanelContent.Children.Add(chatItem);
                }
            }
        }

        /// <summary>
        /// Unlike offers, a partner's chat view is not cached. Each selection builds a new
        /// ControlSignalChat, marks the partner's messages read, sets its count to zero and loads
        /// its one-to-one history.
        /// </summary>
        void cChatorItem_OnChatorItemSelected(object sender, EventArgs e)
        {
            ControlChatorItem chatorItem = sender as ControlChatorItem;
            if (chatorItem != null)
            {
                chatorItem.IsSelected = true;
            }

            //reset control first
            foreach (Control control in this.stackPanelContent.Children)
            {
                if (control is ControlCallOfferItem)
                {
                    ControlCallOfferItem callItem = (ControlCallOfferItem)control;
                    callItem.IsSelected = false;
                }
                else if (control is ControlNoticeItem)
                {
                    ControlNoticeItem noticeItem = (ControlNoticeItem)control;
                    noticeItem.IsSelected = false;
                }
                else if (control is ControlChatorItem)
                {
                    ControlChatorItem tmpChatorItem = (ControlChatorItem)control;
                    if (tmpChatorItem.DbId != chatorItem.DbId)
                    {
                        tmpChatorItem.IsSelected = false;
                    }
                }
            }

            ContainerSecHistory.Instance.ClearRecords();

            if (this.GridMainBody != null)
            {
                this.GridMainBody.Children.Clear();
                ControlSignalChat chat = new ControlSignalChat(chatorItem.GetChator);
                this.GridMainBody.Children.Add(chat);

                this.chatBusinessLogic.SetSingleChatorChatMsgReaded(chatorItem.GetChator.ChatorJid);
                chatorItem.NotReadMsgNum = 0;
                ContainerSecHistory.Instance.ShowSingleChatHistoryMessages(chatorItem.GetChator.ChatorJid);
            }
        }

        /// <summary>
        /// The item leaves the panel only when the stored partner was deleted. If it was selected,
        /// the grid is cleared so its chat does not remain on screen.
        /// </summary>
        private void cChatorItem_OnDeleteChator(object sender, EventArgs e)
        {
            ControlChatorItem chatorItem = sender as ControlChatorItem;
            if (chatorItem != null)
            {
                //删除
                if (this.messageBusinessLogic.DeleteOneChator(chatorItem.GetChator.DbId))
                {
                    this.stackPanelContent.Children.Remove(chatorItem);
                    if (chatorItem.IsSelected && this.GridMainBody != null)
                    {
                        this.GridMainBody.Children.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// A message reaches a chat view only when the grid shows a one-to-one chat with the
        /// sender. The ring is gated by IsRingRemind, and the unread event is raised at the end in
        /// every case.
        /// </summary>
        private void chatBusinessLogic_OnRecvChatMessage(CCMessage msg)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                //FlashWindow
                FLASHWINFO winInfo = WindowMain.Instance.FLASHWinInfo;
                winInfo.dwFlags = 2;//闪动
                Win32.FlashWindowEx(ref winInfo);

                if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlSignalChat))
                {
                    ControlSignalChat chat = (ControlSignalChat)this.GridMainBody.Children[0];
                    if (chat.GetChator != null && chat.GetChator.ChatorJid.BareJid() == msg.From.BareJid())
                    {
                        chat.ReceChatMessage(msg);
                        // While the main window is active, the message is marked read at once.
                        // Marking stops at the first partner item with the sender's bare JID, and
                        // that item's title is copied into the chat header.
                        if (WindowMain.Instance.IsActive)
                        {
                            for (int i = 0; i < this.stackPanelContent.Children.Count; i++)
                            {
                                Control control = this.stackPanelContent.Children[i] as Control;
                                if (control is ControlChatorItem)
                                {
                                    ControlChatorItem chatorItem = (ControlChatorItem)control;
                                    if (chatorItem.GetChator.ChatorJid.BareJid() == msg.From.BareJid())
                                    {
                                        this.chatBusinessLogic.SetSingleChatorChatMsgReaded(msg.From);
                                        chatorItem.NotReadMsgNum = 0;
                                        chat.textBlockUserName.Text = chatorItem.TitleName;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (CCAccount.Instance.SysSetting.IsRingRemind)
                            {
                                SystemRingService.Instance.PlayNewMessageRing();
                            }
                        }
                    }
                    else
                    {
                        if (CCAccount.Instance.SysSetting.IsRingRemind)
                        {
                            SystemRingService.Instance.PlayNewMessageRing();
                        }
                    }
                    //抖动窗口
                    if ("[震屏]".Equals(msg.Body))
                    {
                        if (!WindowMain.Instance.IsActive)
                        {
                            WindowMain.Instance.Activate();
                        }
                        WindowMain.Instance.ShakeScreen();
                    }
                }
                else
                {
                    if (CCAccount.Instance.SysSetting.IsRingRemind)
                    {
                        SystemRingService.Instance.PlayNewMessageRing();
                    }
                }
                OnUnReadMessageNumberChanged(this, new EventArgs());
            }));
        }

        private void messageBusinessLogic_OnChatorLastMessageChanged(CCChator chator, Boolean needSelected)
        {
            // Moves or inserts the partner at the top of the partner block. index is the position
            // of the first partner item, or 0 when there is none. With the panel [offer, offer,
            // partner X, partner Y, notice] and Y changed, index is 2 and Y moves to 2, giving
            // [offer, offer, Y, X, notice].
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                int index = -1;
                ControlChatorItem targetItem = null;
                for (int i = 0; i < this.stackPanelContent.Children.Count; i++)
                {
                    Control control = this.stackPanelContent.Children[i] as Control;
                    if (control is ControlChatorItem)
                    {
                        if (index == -1)
                        {
                            index = i;
                        }
                        ControlChatorItem chatorItem = (ControlChatorItem)control;
                        if (chatorItem.DbId == chator.DbId)
                        {
                            targetItem = chatorItem;
                            break;
                        }
                    }
                }

                if (index == -1)
                {
                    index = 0;
                }

                if (targetItem != null)
                {
                    targetItem.TitleName = chator.ShowName;
                    targetItem.LatestMessage = chator.LastMsg;
                    targetItem.Time = chator.TimeStamp;
                    targetItem.NotReadMsgNum = this.chatBusinessLogic.GetSingleChatorUnReadChatMsgNum(chator.ChatorJid);
                    // Removing first does not shift index, because index is never after the
                    // target's own position.
                    stackPanelContent.Children.Remove(targetItem);
                    stackPanelContent.Children.Insert(index, targetItem);
                }
                else
                {
                    ControlChatorItem chatItem = new ControlChatorItem(chator);
                    chatItem.DbId = chator.DbId;
                    chatItem.TitleName = chator.ShowName;
                    chatItem.Time = chator.TimeStamp;
                    chatItem.LatestMessage = chator.LastMsg;
                    chatItem.NotReadMsgNum = this.chatBusinessLogic.GetSingleChatorUnReadChatMsgNum(chator.ChatorJid);
                    chatItem.OnChatorItemSelected += new EventHandler(cChatorItem_OnChatorItemSelected);
                    chatItem.OnDeleteChator += new EventHandler(cChatorItem_OnDeleteChator);
                    stackPanelContent.Children.Insert(index, chatItem);
                    targetItem = chatItem;
                }

                // needSelected selects the item through its own event, which runs
                // cChatorItem_OnChatorItemSelected. An item that is already selected is left
                // alone, so its chat view is not rebuilt.
                if (needSelected && !targetItem.IsSelected)
                {
                    targetItem.TriggerSelectedEvent();
                }
            }));
        }
        #endregion

        #region Public Methods;

        /// <summary>
        /// Only the first selected partner that has unread messages is marked read; offers are not
        /// touched.
        /// </summary>
        internal void WhenMainWindowActivated()
        {
            for (int i = 0; i < this.stackPanelContent.Children.Count; i++)
            {
                Control control = this.stackPanelContent.Children[i] as Control;
                if (control is ControlChatorItem)
                {
                    ControlChatorItem chatorItem = (ControlChatorItem)control;
                    if (chatorItem.IsSelected && chatorItem.NotReadMsgNum > 0)
                    {
                        this.chatBusinessLogic.SetSingleChatorChatMsgReaded(chatorItem.GetChator.ChatorJid);
                        chatorItem.NotReadMsgNum = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// index counts from 1, so index 3 picks Children[2]. An offer is selected only if it is
        /// connected, so unanswered offers cannot be opened by shortcut. Notices are ignored, and
        /// an item that is already selected is not selected again.
        /// </summary>
        internal void WhenExcuteSelectOneChatorShortcutKey(int index)
        {
            if (this.stackPanelContent.Children.Count >= index)
            {
                UIElement item = this.stackPanelContent.Children[index - 1];
                if (item is ControlCallOfferItem)
                {
                    ControlCallOfferItem callItem = (ControlCallOfferItem)item;
                    if (callItem.IsConnected && !callItem.IsSelected)
                    {
                        callItem.TriggerItemSelected();
                    }
                }
                else if (item is ControlChatorItem)
                {
                    ControlChatorItem chatItem = (ControlChatorItem)item;
                    if (!chatItem.IsSelected)
                    {
                        chatItem.TriggerSelectedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// This and the next two shortcuts act only when the grid's first child is a chat view, and
        /// do nothing otherwise.
        /// </summary>
        internal void WhenExcuteCutScreenShortcutKey()
        {
            if (this.GridMainBody != null && this.GridMainBody.Children.Count > 0)
            {
                ControlSignalChat chat = this.GridMainBody.Children[0] as ControlSignalChat;
                if (chat != null)
                {
                    chat.TriggerCutScreenAction();
                }
            }
        }

        internal void WhenExcuteSendFileShortcutKey()
        {
            if (this.GridMainBody != null && this.GridMainBody.Children.Count > 0)
            {
                ControlSignalChat chat = this.GridMainBody.Children[0] as ControlSignalChat;
                if (chat != null)
                {
                    chat.TriggerSendFileAction();
                }
            }
        }

        internal void WhenExcuteSelectEmotionShortcutKey()
        {
            if (this.GridMainBody != null && this.GridMainBody.Children.Count > 0)
            {
                ControlSignalChat chat = this.GridMainBody.Children[0] as ControlSignalChat;
                if (chat != null)
                {
                    chat.TriggerSelectEmotionAction();
                }
            }
        }
        #endregion

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Shows the empty-list brush from the resources when the panel has no items, and a
        /// transparent background otherwise. The choice is made again only when the panel's size
        /// changes.
        /// </summary>
        private void stackPanelContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.stackPanelContent.Children.Count > 0)
            {
                gridContent.Background = Brushes.Transparent;
            }
            else
            {
                gridContent.Background = this.Resources["visualBrushLeftEmpty"] as VisualBrush;
            }
        }

        #endregion

        /// <summary>
        /// Set after the first Loaded event, so partners and notices are loaded once; later Loaded
        /// events only restore the grid.
        /// </summary>
        private bool _hasLoaded = false;
        private void containerCalls_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._hasLoaded)
            {
                this.LoadChators();
                this.LoadNotice();
                this._hasLoaded = true;
            }
            else
            {
                // Unloaded clears the grid, so on reattachment the view for the selected item is
                // rebuilt. That view is an accepted offer's cached chat area, a new notice view,
                // or a new partner chat with its history.
                if (this.GridMainBody != null)
                {
                    UIElement element = this.FindCurrentSelectedItem();
                    if (element != null)
                    {
                        this.GridMainBody.Children.Clear();
                        if (element is ControlCallOfferItem)
                        {
                            ControlCallOfferItem item = (ControlCallOfferItem)element;
                            if (this.ChatDic.ContainsKey(item.GetCallOffer.RoomJid.BareJid()))
                            {
                                ControlSignalChat chat = this.ChatDic[item.GetCallOffer.RoomJid.BareJid()];
                                this.GridMainBody.Children.Add(chat);
                            }
                        }
                        else if (element is ControlNoticeItem)
                        {
                            ControlNoticeItem item = (ControlNoticeItem)element;
                            ControlNoticeItemShow noticeShow = new ControlNoticeItemShow();
                            noticeShow.NoticeTitle = item.NoticeTitle;
                            noticeShow.NoticeContent = item.NoticeContent;
                            noticeShow.NoticeTime = item.NoticeTime;
                            noticeShow.Author = item.GetAuthor;
                            this.GridMainBody.Children.Add(noticeShow);
                        }
                        else if (element is ControlChatorItem)
                        {
                            ControlChatorItem item = (ControlChatorItem)element;
                            ControlSignalChat chat = new ControlSignalChat(item.GetChator);
                            this.GridMainBody.Children.Add(chat);
                            ContainerSecHistory.Instance.ShowSingleChatHistoryMessages(chat.GetChator.ChatorJid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the grid only when some item is selected, and the next Loaded event uses that
        /// item to rebuild the view. With nothing selected, the grid is left as it is.
        /// </summary>
        private void containerCalls_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.GridMainBody != null)
            {
                UIElement item = this.FindCurrentSelectedItem();
                if (item != null)
                {
                    this.GridMainBody.Children.Clear();
                }
            }

        }

        /// <summary>
        /// Inserts the chosen common text and link into the chat shown in the grid. When no chat is
        /// shown, the choice is dropped.
        /// </summary>
        private void ApplicationEventRouter_OnSelectedCommonInfo(String commonInfo, String url)
        {
            if (this.GridMainBody != null && (this.GridMainBody.Children.Count > 0 && this.GridMainBody.Children[0] is ControlSignalChat))
            {
                ControlSignalChat chat = this.GridMainBody.Children[0] as ControlSignalChat;
                if (chat != null)
                {
                    chat.InsertCommonInfo(commonInfo, url);
                }
            }
        }
        
    }
}
