/*
 * Sent-text message bubble: Child places any element inside the bubble's border and reads it back
 * from there.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// ClientSendTextMsg.xaml 的交互逻辑
    /// </summary>
    public partial class ClientSendTextMsg : UserControl
    {
        public ClientSendTextMsg()
        {
            InitializeComponent();
        }

        public new UIElement Child
        {
            get { return borderContent.Child; }
            set { borderContent.Child = value; }
        }
    }
}
