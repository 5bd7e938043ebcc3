using System.Windows;
using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// Unread badge: a number for normal messages, or a plain dot for muted/notice messages.
    /// </summary>
    public partial class CSMessageFlagPrompt : UserControl
    {
        public CSMessageFlagPrompt()
        {
            InitializeComponent();
            WhenShowPointMinWidthAndHeight = 10;
        }

        /// <summary>
        /// Size of the dot shown when only muted messages are unread.
        /// </summary>
        public double WhenShowPointMinWidthAndHeight { get; set; }

        /// <summary>
        /// allowNotifyNum above 0 shows that number (99+ above 99); otherwise forbidNotifyNum above 0
        /// shows the dot; otherwise the badge is hidden.
        /// </summary>
        public void SetNotifyMsgNum(int forbidNotifyNum, int allowNotifyNum)
        {
            if (allowNotifyNum > 0)
            {
                textBlockNum.Text = allowNotifyNum > 99 ? "99+" : allowNotifyNum.ToString();
                textBlockNum.Visibility = Visibility.Visible;
                borderFlag.MinWidth = 16;
                borderFlag.Height = 16;
                borderFlag.CornerRadius = new CornerRadius(8);
                borderFlag.Padding = new Thickness(4, 0, 4, 0);
                this.Visibility = Visibility.Visible;
            }
            else if (forbidNotifyNum > 0)
            {
                double size = WhenShowPointMinWidthAndHeight;
                textBlockNum.Visibility = Visibility.Collapsed;
                borderFlag.MinWidth = size;
                borderFlag.Height = size;
                borderFlag.CornerRadius = new CornerRadius(size / 2);
                borderFlag.Padding = new Thickness(0);
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
