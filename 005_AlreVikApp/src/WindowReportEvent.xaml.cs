/*
 * Lets the user type an event, or an urgent event when the constructor flag is set, and reports it
 * through EventBusinessLogic with a fresh hyphen-free GUID as its message id. The window then
 * waits on ChatBusinessLogic's receipt event. When a receipt carrying that id arrives, it
 * unsubscribes, shows a success message and sets DialogResult to true on the window's dispatcher.
 * Closing the window removes the subscription in any case.
 */
using System.Windows;
using System.Windows.Input;
using AlreVik.Data;
using System.Windows.Threading;
using System.Threading;
using Client.Controls;
using System.Windows.Controls;
using AlreVik.BusinessLogic;

namespace AlreVik.App
{
    /// <summary>
    /// WindowReportEvent.xaml 的交互逻辑
    /// </summary>
    public partial class WindowReportEvent : Window
    {
        /// <summary>
        /// Chooses both the window title and the EventType that is sent.
        /// </summary>
        bool _isUrgentEvent = false;

        public WindowReportEvent(bool isUrgentEvent)
        {
            InitializeComponent();
            _isUrgentEvent = isUrgentEvent;
            if (_isUrgentEvent)
            {
                this.Title = "报告紧急事件";
            }
            this.Closed += WindowReportEvent_Closed;
        }

        /// <summary>
        /// Lets the title area drag the window while the left mouse button is held.
        /// </summary>
        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Only the latest event is kept; a second OK press replaces it with a new id, so a receipt
        /// for the earlier one no longer matches.
        /// </summary>
        private CCEvent cEvent = null;
        private void ReportEvent()
        {
            // Removed before it is added, so pressing OK twice still leaves one subscription; it goes
            // on a matching receipt or when the window closes.
            ChatBusinessLogic.Instance.OnRecvReceiptMessage -= new ChatBusinessLogic.RecvMessageEventHandler(ChatBusinessLogic_OnRecvReceiptMessage);
            ChatBusinessLogic.Instance.OnRecvReceiptMessage += new ChatBusinessLogic.RecvMessageEventHandler(ChatBusinessLogic_OnRecvReceiptMessage);
            cEvent = new CCEvent();
            cEvent.MessageId = System.Guid.NewGuid().ToString().Replace("-", "");
            cEvent.EventType = _isUrgentEvent ? EventType.UrgentEvent : EventType.Event;
            var contentRange = new System.Windows.Documents.TextRange(richTextBoxContent.Document.ContentStart, richTextBoxContent.Document.ContentEnd);
            // Carriage returns and line feeds are stripped, so multi-line text is sent as one
            // line.
            cEvent.Body = contentRange.Text.Replace("\r", "").Replace("\n", "");
            EventBusinessLogic.Instance.ReportEvent(cEvent);
        }

        void ChatBusinessLogic_OnRecvReceiptMessage(CCMessage message)
        {

            CCReceiptMessage receiptMessage = message as CCReceiptMessage;
            // Receipts for other messages are ignored and the handler stays attached until its own
            // id comes back or the window closes.
            if (receiptMessage != null && receiptMessage.ReceiptMessageId == cEvent.MessageId)
            {
                ChatBusinessLogic.Instance.OnRecvReceiptMessage -= new ChatBusinessLogic.RecvMessageEventHandler(ChatBusinessLogic_OnRecvReceiptMessage);
                MessageBox.Show("发送成功！");
                // DialogResult is set through BeginInvoke so it runs on the window's own thread;
                // in WPF, setting it closes a window opened with ShowDialog.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    this.DialogResult = true;
                }));
            }
        }

        private void WindowReportEvent_Closed(object sender, System.EventArgs e)
        {
            ChatBusinessLogic.Instance.OnRecvReceiptMessage -= new ChatBusinessLogic.RecvMessageEventHandler(ChatBusinessLogic_OnRecvReceiptMessage);
        }

        private void buttonImgClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            ReportEvent();
        }
    }
}
