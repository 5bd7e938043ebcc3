/*
 * Shows stored chat or room history one conversation thread at a time, with previous and next
 * paging across the threads of one contact or room. Each public Show method picks a thread list
 * and passes it to ShowThreads. ShowThreads resets all state through ClearRecords, stores the JID,
 * the room flag and an optional message ID to highlight, and chooses the starting thread.
 * ShowThread then fetches that thread's messages, builds one panel per message with
 * CreateMessageElement, and scrolls either to the highlighted message or to the end. The paging
 * handlers move through _threads using the stored _index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AlreVik.BusinessLogic;
using AlreVik.Data;

namespace AlreVik.App
{
    /// <summary>
    /// 历史消息面板：一次显示一个会话（线程）的记录，可前后翻看
    /// </summary>
    public partial class ContainerSecHistory : UserControl
    {
        private static ContainerSecHistory instance;
        private static object syncRoot = new object();

        /// <summary>
        /// _jid, _isRoom and _threads describe what is shown. _index is the position of the shown
        /// thread in _threads, and -1 when nothing is shown.
        /// </summary>
        private CCJid _jid;
        private bool _isRoom;
        private List<CCMessageThread> _threads = new List<CCMessageThread>();
        private int _index = -1;
        /// <summary>
        /// 需要定位的消息ID
        /// </summary>
        private string _highlightId;

        private ContainerSecHistory()
        {
            InitializeComponent();
        }

        public static ContainerSecHistory Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ContainerSecHistory();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 显示房间（会话）的历史消息，默认最近一次会话
        /// </summary>
        public void ShowRoomHistoryChatMessages(CCJid roomJid)
        {
            // The check avoids querying with a null JID; ShowThreads then only clears the panel
            // and returns.
            ShowThreads(roomJid, true, roomJid == null ? null : ChatBusinessLogic.Instance.GetRoomMessageThreadAndNumStack(roomJid), null);
        }

        /// <summary>
        /// 显示与某人的历史消息，默认最近一次会话
        /// </summary>
        public void ShowSingleChatHistoryMessages(CCJid chatorJid)
        {
            ShowThreads(chatorJid, false, chatorJid == null ? null : ChatBusinessLogic.Instance.GetChatMessageThreadAndNumStack(chatorJid), null);
        }

        /// <summary>
        /// 显示指定某天的历史消息
        /// </summary>
        public void ShowGivenDayHistoryMessage(DateTime day, CCJid jid, bool isRoom)
        {
            List<CCMessageThread> threads = null;
            if (jid != null)
            {
                // Paging then moves only within the list the day search returns.
                threads = isRoom ? ChatBusinessLogic.Instance.SearchRoomMessageGivenDayThreads(jid, day)
                                 : ChatBusinessLogic.Instance.SearchChatMessageGivenDayThreads(jid, day);
            }
            ShowThreads(jid, isRoom, threads, null);
        }

        /// <summary>
        /// 显示指定消息所在会话，并定位到该消息
        /// </summary>
        public void ShowGivenMessageHistoryMessage(CCMessage message, CCJid jid, bool isRoom)
        {
            List<CCMessageThread> threads = null;
            if (jid != null)
            {
                // The full thread list is loaded, and the message's ThreadId picks the starting
                // thread. If that thread is not in the list, the latest thread is shown, with the
                // message ID still set for highlighting.
                threads = isRoom ? ChatBusinessLogic.Instance.GetRoomMessageThreadAndNumStack(jid)
                                 : ChatBusinessLogic.Instance.GetChatMessageThreadAndNumStack(jid);
            }
            ShowThreads(jid, isRoom, threads, message);
        }

        /// <summary>
        /// 清空显示
        /// </summary>
        public void ClearRecords()
        {
            _jid = null;
            _threads.Clear();
            _index = -1;
            // The highlight ID is reset too, so a later plain Show call does not highlight a
            // message from an earlier search.
            _highlightId = null;
            stackPanelHistory.Children.Clear();
            textBlockTitle.Text = string.Empty;
            textBlockPage.Text = string.Empty;
        }

        private void ShowThreads(CCJid jid, bool isRoom, List<CCMessageThread> threads, CCMessage message)
        {
            ClearRecords();
            if (jid == null)
            {
                return;
            }
            _jid = jid;
            _isRoom = isRoom;
            if (threads != null)
            {
                // The threads are copied into the field list, so a later ClearRecords empties only
                // this copy and never the caller's list.
                _threads.AddRange(threads);
            }
            textBlockTitle.Text = "历史消息 - " + jid.UserName;
            // 会话按时间先后排列，默认显示最后（最近）一次
            int index = _threads.Count - 1;
            // Example: with 5 threads the default index is 4, and if the message's thread is at
            // position 1, index becomes 1. With no threads, index stays -1 and ShowThread draws
            // nothing.
            if (message != null)
            {
                _highlightId = message.Id;
                int found = _threads.FindIndex(t => t.ThreadId == message.ThreadId);
                if (found >= 0)
                {
                    index = found;
                }
            }
            ShowThread(index);
        }

        private void ShowThread(int index)
        {
            stackPanelHistory.Children.Clear();
            // _index is set before the range check, so with no threads it stays -1 and both paging
            // handlers do nothing.
            _index = index;
            // Page text is 1-based: index 4 of 5 threads reads "5/5".
            textBlockPage.Text = _threads.Count == 0 ? string.Empty : string.Format("{0}/{1}", index + 1, _threads.Count);
            if (index < 0 || index >= _threads.Count)
            {
                return;
            }

            string threadId = _threads[index].ThreadId;
            List<CCMessage> messages = new List<CCMessage>();
            // Room records come back as CCRoomMessage and are gathered into a CCMessage list, so
            // both kinds share one rendering loop. A null result shows an empty thread.
            if (_isRoom)
            {
                List<CCRoomMessage> roomMessages = ChatBusinessLogic.Instance.GetRoomMessageRecord(_jid, threadId);
                if (roomMessages != null)
                {
                    messages.AddRange(roomMessages);
                }
            }
            else
            {
                List<CCMessage> chatMessages = ChatBusinessLogic.Instance.GetChatMessageRecord(_jid, threadId);
                if (chatMessages != null)
                {
                    messages.AddRange(chatMessages);
                }
            }

            FrameworkElement highlight = null;
            foreach (CCMessage message in messages)
            {
                FrameworkElement element = CreateMessageElement(message);
                stackPanelHistory.Children.Add(element);
                // If several messages carry the highlighted ID, the last one becomes the scroll
                // target.
                if (_highlightId != null && _highlightId == message.Id)
                {
                    highlight = element;
                }
            }

            if (highlight != null)
            {
                // Deferring to Loaded priority lets layout of the new panels run first, so the
                // element has a position to scroll to.
                highlight.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => highlight.BringIntoView()));
            }
            else
            {
                // Without a highlighted message, the view jumps to the newest message at the
                // bottom.
                scrollViewerHistory.ScrollToEnd();
            }
        }

        /// <summary>
        /// 一条消息：发送人和时间一行，内容一行
        /// </summary>
        private FrameworkElement CreateMessageElement(CCMessage message)
        {
            // RECV messages get a green header; every other status gets the blue one.
            bool received = message.Status == CCMessageStatus.RECV;
            string name = message.FromName;
            // Name fallback order: system messages to the agent get the administrator label, then
            // FromName, then the JID resource, then the user name.
            if (message is CCRoomMessage && ((CCRoomMessage)message).IsSystemMsg2Agent)
            {
                name = "管理员";
            }
            else if (string.IsNullOrEmpty(name) && message.From != null)
            {
                name = string.IsNullOrEmpty(message.From.Resource) ? message.From.UserName : message.From.Resource;
            }

            StackPanel panel = new StackPanel();
            panel.Tag = message;
            panel.Margin = new Thickness(5, 6, 5, 0);
            // The null check stops messages without an ID from matching while _highlightId is also
            // null.
            if (message.Id != null && message.Id == _highlightId)
            {
                panel.Background = new SolidColorBrush(Color.FromRgb(255, 244, 196));
            }

            TextBlock head = new TextBlock();
            head.Text = string.Format("{0}  {1}", name, message.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"));
            head.Foreground = received ? new SolidColorBrush(Color.FromRgb(0, 128, 64)) : new SolidColorBrush(Color.FromRgb(58, 132, 255));
            panel.Children.Add(head);

            TextBlock body = new TextBlock();
            body.Text = message.Body;
            body.TextWrapping = TextWrapping.Wrap;
            body.Margin = new Thickness(10, 2, 0, 0);
            panel.Children.Add(body);
            return panel;
        }

        private void textBlockPrev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Prev stops at the first thread.
            if (_index > 0)
            {
                ShowThread(_index - 1);
            }
        }

        private void textBlockNext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Next needs a thread to be shown and stops at the last one.
            if (_index >= 0 && _index < _threads.Count - 1)
            {
                ShowThread(_index + 1);
            }
        }
    }
}
