/*
 * Sent-file message bubble: Child places any element inside the bubble's border and reads it back
 * from there.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// ClientSendFileMsg.xaml 的交互逻辑
    /// </summary>
    public partial class ClientSendFileMsg : UserControl
    {
        public ClientSendFileMsg()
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
