/*
 * Shows one conversation as a vertical stack of message bubbles and status labels, and fills that
 * stack with today's history when the control first loads. Received messages go on the left and
 * sent messages on the right; the lookup methods scan the same stack from its newest child
 * backward, so they find the most recent match. Call-switch notices are plain text labels tagged
 * so they can be rewritten later. The stack scrolls to the bottom each time its size changes, so
 * new content stays in view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using System.Windows.Media.Animation;
using PanGu;
using PanGu.Match;

using AlreVik.Data;
using AlreVik.BusinessLogic;

namespace AlreVik.App
{
    /// <summary>
    /// Base record for one part of a message; ParagraphIndex is shared by every subclass, and each
    /// subclass adds its own payload fields.
    /// </summary>
    class ObjMsg
    {
        public int ParagraphIndex;
    }
    class MsgText : ObjMsg
    {
        public string Text;
        public int DownNewLineNum;
    }
    class MsgImage : ObjMsg
    {
        public string ImageFilePath;
        public bool IsScreenShot;
    }
    class MsgUrlImage : ObjMsg
    {
        public string FileName;
        public string Url;
    }
    class MsgFile : ObjMsg
    {
        public FileInfo File;
    }

    class MsgUrlFile : ObjMsg
    {
        public string Text;
        public string Url;
    }
    /// <summary>
    /// ControlChatContent.xaml 的交互逻辑
    /// </summary>
    public partial class ControlChatContent : UserControl
    {
        /// <summary>
        /// Display name handed to every received-message control, unless a room system message
        /// replaces it.
        /// </summary>
        private string _xingM = String.Empty;
        private CCJid _chatorJid;
        private CCContactType _chatorType;

        /// <summary>
        /// InitializeComponent has to run first, because the stored identity and type are read
        /// later by UserControl_Loaded and stackPanelChatContent must exist before anything is
        /// inserted.
        /// </summary>
        public ControlChatContent(CCJid chatorJid, CCContactType chatorType, string xingM)
        {
            InitializeComponent();
            _chatorJid = chatorJid;
            _chatorType = chatorType;
            this._xingM = xingM;
        }
        #region Public Method
        /// <summary>
        /// 插入一条接收的消息
        /// </summary>
        /// <param name="chatMsg"></param>
        public void InsertReceiveMessage(CCMessage chatMsg)
        {
            // Copied into a local so the administrator override below applies to this message only
            // and leaves the field unchanged for later calls.
            string xingM = this._xingM;
            string logoUri = "pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Client.png";
            if (chatMsg is CCRoomMessage)
            {
                // For room messages, a system message gets an empty logo so the Logo assignment
                // below is skipped and the control keeps its own default; every other room message
                // gets the company image.
                logoUri = ((CCRoomMessage)chatMsg).IsSystemMsg2Agent ? string.Empty : "pack://application:,,,/AlreVik.Win.App;component/img/CompanyImg.png";
                if (((CCRoomMessage)chatMsg).IsSystemMsg2Agent)
                {
                    xingM = "管理员";
                }
            }
            ControlRecMessage recMessage = new ControlRecMessage(chatMsg, xingM);
            if (!string.IsNullOrEmpty(logoUri))
            {
                recMessage.Logo = logoUri;
            }
            // Left alignment marks the message as coming from the other side, mirroring the right
            // alignment used for sent messages.
            recMessage.HorizontalAlignment = HorizontalAlignment.Left;
            this.stackPanelChatContent.Children.Add(recMessage);
        }

        /// <summary>
        /// 插入一条发送的消息
        /// </summary>
        /// <param name="msg"></param>
        public void InsertSendMessage(CCMessage msg)
        {
            // Sent messages take no display name; only the message itself is passed to the
            // control.
            ControlSendMessage sendMessage = new ControlSendMessage(msg);
            sendMessage.HorizontalAlignment = HorizontalAlignment.Right;
            this.stackPanelChatContent.Children.Add(sendMessage);
        }

        /// <summary>
        /// 判断是否是同一个消息
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public ControlSendMessage GetSendChatMessageByMessageID(string messageID)
        {
            ControlSendMessage returnControl = null;
            // Walks from the last child to the first, so a duplicate Id resolves to the newest
            // bubble; if no sent control matches, the method returns null.
            for (int i = stackPanelChatContent.Children.Count - 1; i >= 0; i--)
            {
                if (stackPanelChatContent.Children[i] is ControlSendMessage)
                {
                    ControlSendMessage control = stackPanelChatContent.Children[i] as ControlSendMessage;
                    // Id is compared with string ==, which compares values and not references.
                    if (control != null && control.GetMessage.Id == messageID)
                    {
                        returnControl = control;
                        break;
                    }
                }
            }
            return returnControl;
        }

        /// <summary>
        /// 根据消息的ID判断是否是同一个消息
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public ControlRecMessage GetChatMessageByMessageID(string messageID)
        {
            ControlRecMessage returnControl = null;
            // Same backward scan as the sent lookup, but it only considers received controls and
            // returns null when nothing matches.
            for (int i = stackPanelChatContent.Children.Count - 1; i >= 0; i--)
            {
                if (stackPanelChatContent.Children[i] is ControlRecMessage)
                {
                    ControlRecMessage control = stackPanelChatContent.Children[i] as ControlRecMessage;
                    if (control != null && control.GetMessage.Id == messageID)
                    {
                        returnControl = control;
                        break;
                    }
                }
            }
            return returnControl;
        }

        public void InsertSwitchInfo(string info)
        {
            TextBlock label = new TextBlock();
            // The tag is the only thing SwitchCallResult uses to find this label again.
            label.Tag = "SWITCH_CALL";
            label.Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 160));
            label.FontSize = 12;
            label.Text = info;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            stackPanelChatContent.Children.Add(label);
        }

        public void SwitchCallResult(bool result,string info)
        {
            // Every tagged label is rewritten, not just the latest, so after two switch notices
            // both show the same final text.
            for (int i = stackPanelChatContent.Children.Count - 1; i >= 0; i--)
            {
                if (stackPanelChatContent.Children[i] is TextBlock)
                {
                    TextBlock label = stackPanelChatContent.Children[i] as TextBlock;
                    // Calling Equals on the literal keeps a null Tag from throwing; it is simply
                    // treated as not equal.
                    if ("SWITCH_CALL".Equals(label.Tag))
                    {
                        label.Text = info;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The cast assumes the panel's direct parent is a ScrollViewer; any other parent yields
        /// null and the call throws.
        /// </summary>
        private void stackPanelChatContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (((sender as StackPanel).Parent) as ScrollViewer).ScrollToBottom();
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree; the empty-panel
        /// check keeps history from being inserted a second time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.stackPanelChatContent.Children.Count == 0)
            {
                #region Add receive message history
                List<CCMessageThread> msgThreads = null;
                if (_chatorType == CCContactType.Friend)
                {
                    // DateTime.Now limits history to the threads of the current day.
                    msgThreads = ChatBusinessLogic.Instance.SearchChatMessageGivenDayThreads(_chatorJid, DateTime.Now);
                }
                else if (_chatorType == CCContactType.Huddle)
                {
                    msgThreads = ChatBusinessLogic.Instance.SearchRoomMessageGivenDayThreads(_chatorJid, DateTime.Now);
                }
                List<string> threadIds = new List<string>();
                // Only Friend and Huddle assign msgThreads; the loop reads it for
                // every chat type.
                foreach (CCMessageThread thread in msgThreads)
                {
                    threadIds.Add(thread.ThreadId);
                }
                // With no threads today, the panel stays empty and the history query is skipped.
                if (threadIds.Count > 0)
                {
                    if (_chatorType == CCContactType.Huddle)
                    {
                        // Display order follows the dictionary's key enumeration and then each
                        // list's own order; nothing here sorts the messages by time.
                        Dictionary<string, List<CCRoomMessage>> messagesByThread = ChatBusinessLogic.Instance.GetRoomMessageRecordByTheadArray(_chatorJid, threadIds.ToArray());
                        foreach (string key in messagesByThread.Keys)
                        {
                            List<CCRoomMessage> messages = messagesByThread[key];
                            if (messages != null && messages.Count > 0)
                            {
                                foreach (CCRoomMessage message in messages)
                                {
                                    // Status alone picks the side: RECV goes to the left as
                                    // received, and any other status goes to the right as sent.
                                    if (message.Status == CCMessageStatus.RECV)
                                    {
                                        this.InsertReceiveMessage(message);
                                    }
                                    else
                                    {
                                        this.InsertSendMessage(message);
                                    }
                                }
                            }

                        }
                    }
                    else if (_chatorType == CCContactType.Friend)
                    {
                        // Friend history follows the same path as rooms, but it is read through
                        // the chat-message query and holds plain CCMessage items.
                        Dictionary<string, List<CCMessage>> messagesByThread = ChatBusinessLogic.Instance.GetChatMessageRecordByTheadArray(_chatorJid, threadIds.ToArray());
                        foreach (string key in messagesByThread.Keys)
                        {
                            List<CCMessage> messages = messagesByThread[key];
                            if (messages != null && messages.Count > 0)
                            {
                                foreach (CCMessage message in messages)
                                {
                                    if (message.Status == CCMessageStatus.RECV)
                                    {
                                        this.InsertReceiveMessage(message);
                                    }
                                    else
                                    {
                                        this.InsertSendMessage(message);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
        }
    }
}
