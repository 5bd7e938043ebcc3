/*
 * Received text message control, whose shown content is whatever element sits inside its inner
 * border.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// ClientRecvTextMsg.xaml 的交互逻辑
    /// </summary>
    public partial class ClientRecvTextMsg : UserControl
    {
        public ClientRecvTextMsg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes reads and writes to the single child of borderContent, so setting it replaces any
        /// earlier element.
        /// </summary>
        public new UIElement Child
        {
            get { return borderContent.Child; }
            set { borderContent.Child = value; }
        }
    }
}
