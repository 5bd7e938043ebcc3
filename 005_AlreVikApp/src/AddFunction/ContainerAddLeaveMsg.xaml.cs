/*
 * Fetches the leave messages for the current account's portal JID and token, sorts them newest
 * first, and rebuilds the panel with one name-and-time header and one wrapped body per message.
 * The panel is one lazily created instance. Loading runs once in its constructor and again on each
 * refresh click, and both go through LoadLeaveMessage. When the fetch fails, a flash prompt
 * reports it; the prompt is created on first use and laid over the content grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlreVik.Data;
using AlreVik.Service.media;
using Client.Controls;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// 留言查询：客户给本门户的留言，最新的在前
    /// </summary>
    public partial class ContainerAddLeaveMsg : UserControl
    {
        private static ContainerAddLeaveMsg instance;
        private static object syncRoot = new object();

        /// <summary>
        /// Double-checked locking: once the instance exists, the outer null test skips the lock.
        /// The inner test stops two threads that both saw null from each building a control, which
        /// would also fetch twice because the constructor loads messages.
        /// </summary>
        public static ContainerAddLeaveMsg Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ContainerAddLeaveMsg();
                    }
                }
                return instance;
            }
        }

        private CSFlashPrompt _csFlashPrompt;
        /// <summary>
        /// The prompt is added to gridContent only the first time it is needed. It spans two rows,
        /// and its NaN width lets it size to its text.
        /// </summary>
        private CSFlashPrompt GetCSFlashPrompt
        {
            get
            {
                if (_csFlashPrompt == null)
                {
                    _csFlashPrompt = new CSFlashPrompt();
                    _csFlashPrompt.Height = 30;
                    _csFlashPrompt.Width = double.NaN;
                    _csFlashPrompt.HorizontalAlignment = HorizontalAlignment.Center;
                    _csFlashPrompt.VerticalAlignment = VerticalAlignment.Center;
                    Grid.SetRowSpan(_csFlashPrompt, 2);
                    gridContent.Children.Add(_csFlashPrompt);
                }
                return _csFlashPrompt;
            }
        }

        private ContainerAddLeaveMsg()
        {
            InitializeComponent();
            LoadLeaveMessage();
        }

        private void LoadLeaveMessage()
        {
            List<CCMessage> messages = HttpService.Instance.GetLeaveMessage(CCAccount.Instance.PortalJid, CCAccount.Instance.Token);
            // On a null result, the messages and count already shown stay in place, because the
            // panel is cleared only after this check.
            if (messages == null)
            {
                GetCSFlashPrompt.FlashShow("拉取留言失败！");
                return;
            }
            // Comparing b to a sorts in descending order, so stamps of 09:00 and 10:00 end up with
            // 10:00 first.
            messages.Sort((a, b) => b.TimeStamp.CompareTo(a.TimeStamp));
            stackPanelLeaveMsg.Children.Clear();
            foreach (CCMessage message in messages)
            {
                StackPanel panel = new StackPanel();
                panel.Margin = new Thickness(5, 6, 5, 0);
                TextBlock head = new TextBlock();
                head.Text = string.Format("{0}  {1}", message.FromName, message.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"));
                head.Foreground = new SolidColorBrush(Color.FromRgb(58, 132, 255));
                panel.Children.Add(head);
                TextBlock body = new TextBlock();
                body.Text = message.Body;
                body.TextWrapping = TextWrapping.Wrap;
                body.Margin = new Thickness(10, 2, 0, 0);
                panel.Children.Add(body);
                stackPanelLeaveMsg.Children.Add(panel);
            }
            // With an empty list, the empty-state text is shown; otherwise the same text block
            // shows the message count.
            textBlockEmpty.Text = messages.Count == 0 ? "没有留言" : string.Format("共 {0} 条留言", messages.Count);
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadLeaveMessage();
        }
    }
}
