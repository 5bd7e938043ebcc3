using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Client.Controls.Utils;
using AlreVik.BusinessLogic;
using AlreVik.Data;

namespace AlreVik.App
{
    /// <summary>
    /// ControlSignalChat.xaml 的交互逻辑
    /// </summary>
    public partial class ControlSignalChat : UserControl
    {
        public event EventHandler OnSwitchOffer;
        public event EventHandler OnChangeHandsOffer;
        public event EventHandler OnInviteAgentJoinIn;
        public event EventHandler OnReportEvent;//上报事件
        public event EventHandler OnReportUrgentEvent;//上报紧急事件

        private ControlChatContent _chatContent;//聊天会话内容
        private ControlOfferChat _offerChat;//发送聊天消息
        private CCOffer _cOffer;//对应客户的offer
        private CCChator _chator;//对应的对话者

        /// <summary>
        /// Private so every chat is built through one of the public constructors, which set either
        /// the offer or the chator, never both; the send handler relies on exactly one of them
        /// being set.
        /// </summary>
        private ControlSignalChat()
        {
            InitializeComponent();
            _offerChat = new ControlOfferChat();//发送聊天消息的控件
            // The send handler is wired here, before either public constructor sets _cOffer or
            // _chator, so a send raised before construction finishes would see both null.
            _offerChat.OnSendMessage += new ControlOfferChat.SendMessageHandler(_offerChat_OnSendMessage);//对于发送消息的处理
            gridSend.Children.Add(_offerChat);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _offerChat.richTextBoxSend.Focus();//设置聊天发送可输入
        }

        /// <summary>
        /// 初始化聊天框体，服务于客户发来的聊天
        /// </summary>
        /// <param name="offer">offer.</param>
        public ControlSignalChat(CCOffer offer)
            : this()
        {
            _cOffer = offer;

            textBlockUserName.Text = offer.CompanyName;//显示访客的名称
            // Only room chats get the context menu, so the transfer, hand-over and report items
            // can never be raised from a personal chat.
            this.buttonMore.ContextMenu = this.Resources["contentMenuCompanyAsk"] as ContextMenu;

            _offerChat.ContactType = CCContactType.Huddle;//设定此聊天的类型
            _chatContent = new ControlChatContent(_cOffer.RoomJid, CCContactType.Huddle, offer.CompanyName);
            gridContent.Children.Add(_chatContent);//添加聊天会话内容
        }

        /// <summary>
        /// 初始化聊天框体，服务员于直接发起的聊天
        /// </summary>
        /// <param name="chator"></param>
        public ControlSignalChat(CCChator chator)
            : this()
        {
            _chator = chator;
            textBlockUserName.Text = chator.ShowName;

            _offerChat.ContactType = CCContactType.Friend;//设定此聊天的类型
            _chatContent = new ControlChatContent(_chator.ChatorJid, CCContactType.Friend, chator.ShowName);
            gridContent.Children.Add(_chatContent);//添加聊天会话内容
        }

        /// <summary>
        /// 获取聊天对应的offer
        /// </summary>
        public CCOffer GetChatOffer
        {
            get { return _cOffer; }
        }

        /// <summary>
        /// 返回对话者
        /// </summary>
        public CCChator GetChator
        {
            get { return _chator; }
        }

        /// <summary>
        /// 收到房间的信息，如ucard\url\文字等，构建控件，并插入会话框内
        /// </summary>
        /// <param name="roomMsg">The room MSG.</param>
        public void RecvRoomMessage(CCRoomMessage roomMsg)
        {
            CCJid fromJid = roomMsg.From;//聊天消息的发送者
            // RoomJid comes from _cOffer, so this method must only be called on a chat built from
            // an offer; a personal chat would throw here.
            if (fromJid.BareJid() == _cOffer.RoomJid.BareJid())
            {
                // Any status other than RECV is treated as our own message echoed back by the
                // room, which confirms delivery rather than showing a new bubble.
                if (roomMsg.Status != CCMessageStatus.RECV)
                {
                    //根据chatMessage的ID查找到对应的控件
                    ControlSendMessage sendMessage = _chatContent.GetSendChatMessageByMessageID(roomMsg.Id);
                    // When no pending bubble matches the ID, for example after a reconnect has
                    // cleared the panel, the echoed message is shown as a sent message so it is
                    // not lost.
                    if (sendMessage == null)//基本上不可能为null,除非断线重连
                    {
                        _chatContent.InsertSendMessage(roomMsg);
                        return;
                    }
                    sendMessage.WhenReceiveSendResult(true);//反映聊天消息发送成功
                    return;
                }
                _chatContent.InsertReceiveMessage(roomMsg);//插入工蜂发来的会话
            }
        }

        /// <summary>
        /// 当收到聊天消息事件
        /// </summary>
        /// <param name="chatMsg">The chat message.</param>
        public void ReceChatMessage(CCMessage chatMsg)
        {
            if (chatMsg.Status == CCMessageStatus.RECV)
            {
                _chatContent.InsertReceiveMessage(chatMsg);//插入工蜂发来的会话
                return;
            }
            // Sent messages are matched to their pending bubble by message ID, so the ID set
            // before sending must come back unchanged in the echo.
            ControlSendMessage sendMessage = _chatContent.GetSendChatMessageByMessageID(chatMsg.Id);
            if (sendMessage == null)
            {
                _chatContent.InsertSendMessage(chatMsg);
                return;
            }
            sendMessage.WhenReceiveSendResult(true);//通知聊天的发送的结果
        }

        public void RecvMessageSendResult(CCMessage msg, bool result)
        {
            // A result for an ID with no pending bubble, for example after a reconnect has cleared
            // the panel, has nothing to mark and is dropped.
            ControlSendMessage sendMessage = _chatContent.GetSendChatMessageByMessageID(msg.Id);
            if (sendMessage != null)
            {
                sendMessage.WhenReceiveSendResult(result);
            }
        }

        //响应菜单操作
        private void buttonMore_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonMore.ContextMenu != null)
            {
                this.buttonMore.ContextMenu.IsOpen = true;
            }
        }

        //插入图文消息
        public void InsertCommonInfo(string commonInfo, string url)
        {
            _offerChat.InsertCommonInfo(commonInfo, url);
        }

        /// <summary>
        /// 发送消息事件处理
        /// </summary>
        /// <param name="msg">The MSG.</param>
        void _offerChat_OnSendMessage(CCMessage msg)
        {
            // Status is set to SENDING before the bubble is built, so the bubble and the server copy
            // both carry the outgoing state.
            msg.Status = CCMessageStatus.SENDING;
            if (_cOffer != null)
            {
                msg.To = _cOffer.RoomJid;                                  //设置聊天的对方ＪＩＤ
                msg.TimeStamp = DateTime.Now;                               //设置发送时间为当前时间
                ControlSendMessage sendMsg = new ControlSendMessage(msg);   //创建待发送的聊天信息
                sendMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                // The bubble is added before the server call, so it appears as pending and is
                // later marked by WhenReceiveSendResult.
                _chatContent.stackPanelChatContent.Children.Add(sendMsg);   //添加到聊天会话中
                // The cast to CCRoomMessage throws if the send control raised a plain CCMessage
                // for a room chat.
                ChatBusinessLogic.Instance.SendRoomMessage((CCRoomMessage)msg);            //向服务器发送消息
            }
            else if (_chator.ContactType == CCContactType.Friend)
            {
                msg.From = CCAccount.Instance.StaffJid;              //聊天消息的发送者
                msg.FromName = CCAccount.Instance.BaseInfo.Name;      //发送者的名称
                msg.To = _chator.ChatorJid;                              //设置聊天的对方ＪＩＤ
                msg.ToName = FriendBusinessLogic.Instance.GetFirendShowName(_chator.ChatorJid);
                msg.TimeStamp = DateTime.Now;                          //设置发送时间为当前时间
                ControlSendMessage sendMsg = new ControlSendMessage(msg);//创建待发送的聊天信息
                sendMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                _chatContent.stackPanelChatContent.Children.Add(sendMsg);//添加到聊天会话中
                ChatBusinessLogic.Instance.SendChatMessage(msg);//向服务器发送消息
            }
        }

        #region 菜单响应

        /// <summary>
        /// Handles the Click event of the MenuItemSwitch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItemSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The "in progress" line is only written when someone listens, so an unhandled menu
            // click leaves the transcript unchanged.
            if (OnSwitchOffer != null)
            {
                OnSwitchOffer(this, EventArgs.Empty);//通知转接
                // The note is inserted after the handlers return; SwitchCallResult later reports
                // the outcome in the same panel.
                _chatContent.InsertSwitchInfo("正在转接会话...");
            }
        }

        /// <summary>
        /// Handles the Click event of the MenuItemChangeHands control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItemChangeHands_Click(object sender, RoutedEventArgs e)
        {
            if (OnChangeHandsOffer != null)
            {
                OnChangeHandsOffer(this, EventArgs.Empty);//通知转手
                _chatContent.InsertSwitchInfo("正在转手会话...");
            }
        }

        /// <summary>
        /// Handles the Click event of the MenuItemInviteAgent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItemInviteAgent_Click(object sender, RoutedEventArgs e)
        {
            if (OnInviteAgentJoinIn != null)
            {
                OnInviteAgentJoinIn(this, EventArgs.Empty);//通知邀请介入
                _chatContent.InsertSwitchInfo("正在邀请客服...");
            }
        }
        /// <summary>
        /// 监督与辅助模式下的菜单事件响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemMonitorHelp_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 上报事件点击（主动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemEventSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (OnReportEvent != null)
            {
                OnReportEvent(this, EventArgs.Empty);//通知上报报事件
            }
        }

        /// <summary>
        /// 紧急事件上报（主动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemAdvanceEventSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (OnReportUrgentEvent != null)
            {
                OnReportUrgentEvent(this, EventArgs.Empty);//通知上报报事件
            }
        }

        #endregion
        public void TriggerCutScreenAction()
        {
            _offerChat.TriggerCutScreenAction();
        }

        public void TriggerSendFileAction()
        {
            _offerChat.TriggerSendFileAction();
        }

        public void TriggerSelectEmotionAction()
        {
            _offerChat.TriggerSelectEmotionAction();
        }

        /// <summary>
        /// 会话转接成功/失败
        /// </summary>
        public void SwitchCallResult(bool result, string info)
        {
            _chatContent.SwitchCallResult(result, info);
        }

        /// <summary>
        /// 支持拖拽文件发送功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridOuter_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                // Only the first dropped file is used; any others in the same drop are ignored.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files == null || files.Length <= 0)
                {
                    return;
                }
                String fileName = files[0];
                // Folders and vanished paths fail File.Exists and are dropped without feedback.
                if (!File.Exists(fileName))
                {
                    return;
                }
                var fileInfo = new FileInfo(fileName);
                // The file extension alone decides whether the file goes in as an inline image or
                // as a file attachment.
                if (!CommonUtils.IsImageFile(fileInfo.Extension))
                {
                    _offerChat.InsertFile(fileInfo);
                    return;
                }
                _offerChat.InsertImage(fileInfo.FullName, false);
            }
        }
    }
}
