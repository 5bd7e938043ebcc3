/*
 * Shows one incoming call offer as a list item that goes from ringing, with accept and reject
 * buttons, to connected, where it shows a selectable row with the last message, a timestamp and an
 * unread count. The host subscribes to OnAcceptOffer, OnRejectOffer and OnCallOfferItemSelected.
 * Button clicks raise the first two with the offer's CallId. Setting IsConnected to true hides the
 * buttons, shades the row and raises the selection event. Setting TimeoutNoAnswer on an
 * unconnected item turns the accept button into a close button that raises OnRejectOffer instead,
 * while hover shading and timestamp formatting only work once the item is connected.
 */
using AlreVik.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Client.Controls.Utils;
namespace AlreVik.App
{
    /// <summary>
    /// ControlCallOfferItem.xaml 的交互逻辑
    /// </summary>
    public partial class ControlCallOfferItem : UserControl
    {
        public delegate void ChangeOfferHandler(CCOffer offer);

        public delegate void TransferOfferHandler(CCOffer offer);

        public delegate void AcceptOfferHandler(string callId);

        /// <summary>
        /// Reject passes the item itself as well as the call id, so one handler can tell which row
        /// raised it; accept passes only the call id.
        /// </summary>
        public delegate void RejectOfferHandler(ControlCallOfferItem sender, string callId);

        public event AcceptOfferHandler OnAcceptOffer;

        public event RejectOfferHandler OnRejectOffer;

        public event EventHandler OnCallOfferItemSelected;

        private CCOffer _callOffer;

        private bool _isSelected;

        private bool _isConnected;

        private bool timeoutNoAnswer;

        private bool isTimeOut;

        DateTime lastMessageTimestamp;

 
        #region constructor

        /// <summary>
        /// The offer is stored without a null check; the click handlers raise no event while it is
        /// null. The minimum size of 12 is set on the unread-count badge before any count is pushed
        /// to it.
        /// </summary>
        public ControlCallOfferItem(CCOffer offer)
        {
            InitializeComponent();
            this.csMsgFlagPrompt.WhenShowPointMinWidthAndHeight = 12;
            this._callOffer = offer;            
        }
        #endregion constructor

        #region properties

        /// <summary>
        /// 获取会话
        /// </summary>
        public CCOffer GetCallOffer
        {
            get
            {
                return _callOffer;
            }
        }

        /// <summary>
        /// 获取或设置选择状态
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Shading is applied only when the state changes from false to true, so selecting an
            // already selected item does nothing visible.
            set
            {
                if (value)
                {
                    if (_isSelected == false)
                    {
                        Color color = (Color)ColorConverter.ConvertFromString("#B5B5B5");
                        gridContent.Background = new SolidColorBrush(color);
                    }
                }
                else
                {
                    // IsSelected still returns the previous value here because _isSelected is
                    // written only after this branch. So shading is cleared only for a connected
                    // item that was selected; a ringing item or an already deselected one keeps
                    // its background.
                    if (IsSelected && IsConnected)
                    {
                        gridContent.Background = Brushes.Transparent;
                    }
                }
                
                _isSelected = value;
            }
        }

        /// <summary>
        /// 获取或设置接通状态
        /// </summary>
        /// 
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            // Setting true collapses the accept and reject grid, applies the same #B5B5B5 shade
            // used for selection and raises OnCallOfferItemSelected. Setting false only stores the
            // flag and restores neither the buttons nor the background.
            set
            {
                _isConnected = value;
                if (_isConnected)
                {
                    gridButton.Visibility = System.Windows.Visibility.Collapsed;
                    Color color = (Color)ColorConverter.ConvertFromString("#B5B5B5");
                    gridContent.Background = new SolidColorBrush(color);
                    if (OnCallOfferItemSelected != null)
                    {
                        OnCallOfferItemSelected(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// 超时未接
        /// </summary>
        public bool TimeoutNoAnswer
        {
            get
            {
                return timeoutNoAnswer;
            }
            // Has no visible effect on a connected item. For a ringing item it hides reject,
            // relabels accept as "Close" in grey and shows a red "ringing timed out, not answered"
            // notice. The accept click handler then reads this flag and raises OnRejectOffer
            // instead of OnAcceptOffer. Setting it back to false changes the flag but not the
            // visuals.
            set
            {
                timeoutNoAnswer = value;
                if (value && (!IsConnected))
                {
                    buttonJuJue.Visibility = System.Windows.Visibility.Collapsed;
                    buttonJieShou.Content = "关闭";
                    buttonJieShou.Background = new SolidColorBrush(Color.FromRgb(147, 153, 151));
                    buttonJieShou.MouseEnterColor = Color.FromRgb(113, 122, 119);
                    buttonJieShou.PressedColor = Color.FromRgb(113, 122, 119);
                    this.textBlockMsgContent.Foreground = Brushes.Red;
                    this.textBlockMsgContent.Text = "振铃超时未接";
                }
            }
        }
        /// <summary>
        /// 获取或设置标签名
        /// </summary>
        public string LabelName
        {
            get
            {
                return textBlockName.Text;
            }
            set
            {
                textBlockName.Text = value;
            }
        }
        /// <summary>
        /// 获取或设置标签时间
        /// </summary>
        public string TimeOutLabel
        {
            get
            {
                return textBlockTime.Text;
            }
            set
            {
                textBlockTime.Text = value;
            }
        }

        public DateTime LastMessageTimestamp
        {
            get
            {
                return lastMessageTimestamp;
            }
            // The timestamp is always stored, but the time label is rewritten only while
            // connected, as Chinese text relative to DateTime.Now. A value set while ringing shows
            // only if it is set again after connecting. TimeOutLabel writes the same text block,
            // so whichever is set last is shown.
            set
            {
                lastMessageTimestamp = value;
                if (IsConnected)
                {
                    textBlockTime.Text = CommonUtils.CreateTimeStampStrWithLanguage(lastMessageTimestamp,DateTime.Now,CCLanguageType.zh_CN);
                }
                
            }
        }

        public string LastMessage
        {
            get
            {
                return textBlockMsgContent.Text;
            }
            set
            {
                this.textBlockMsgContent.Text = value;
            } 
        }

        public bool IsTimeOut
        {
            get
            {
                return isTimeOut;
            }
            // Unlike TimeoutNoAnswer, this flag only stores the value and changes nothing on
            // screen.
            set
            {
                this.isTimeOut = value;
            }
        }
        int notReadMsgNum;
        public int NotReadMsgNum
        {
            get
            {
                return notReadMsgNum;
            }
            // Each assignment pushes the new count to the badge with a first argument of 0; what
            // the badge shows for a count of 0 is up to that control.
            set
            {
                notReadMsgNum = value;
                this.csMsgFlagPrompt.SetNotifyMsgNum(0, this.notReadMsgNum);
            }
        }
        #endregion properties

        #region internal methods

        /// <summary>
        /// 触发呼叫会话选择事件
        /// </summary>
        internal void TriggerItemSelected()
        {
            // Raises the selection event only for connected items, so a ringing offer cannot be
            // made current through this call.
            if (IsConnected)
            {
                if (OnCallOfferItemSelected != null)
                {
                    OnCallOfferItemSelected(this, EventArgs.Empty);
                }
            }
        }
        #endregion internal methods

        #region events

        /// <summary>
        /// Acts only while not connected. On a normal press it hides the accept button (Hidden, so
        /// the layout keeps its space) and raises OnAcceptOffer with the call id. After a timeout
        /// the same button acts as Close and raises OnRejectOffer. Nothing happens once connected
        /// or when no offer is held.
        /// </summary>
        private void buttonJieShou_Click(object sender, RoutedEventArgs e)
        {
            if (this._callOffer != null)
            {
                string callId = this._callOffer.CallId;
           
                if (!IsConnected)
                {
                    if (!TimeoutNoAnswer)//开关控制的正常接听
                    {
                        this.buttonJieShou.Visibility = System.Windows.Visibility.Hidden;

                        if (OnAcceptOffer != null)
                        {
                            OnAcceptOffer(callId);
                        }
                    }
                    else//开关控制超时未接
                    {
                        if (OnRejectOffer != null)
                        {
                            OnRejectOffer(this, callId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises OnRejectOffer whatever the connection or timeout state; this button is itself
        /// collapsed once connected or timed out.
        /// </summary>
        private void buttonJuJue_Click(object sender, RoutedEventArgs e)
        {
            if (this._callOffer != null)
            {
                string callId = this._callOffer.CallId;
                    if (OnRejectOffer != null)
                    {
                        OnRejectOffer(this, callId);
                    }
            }
        }

        /// <summary>
        /// The hover shade applies only to connected, unselected rows, so it never overrides the
        /// selected shade or the ringing look; MouseLeave undoes it under the same condition.
        /// </summary>
        private void gridInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsConnected && (IsSelected == false))
            {
                Color color = (Color)ColorConverter.ConvertFromString("#d9d8d8");
                gridContent.Background =new SolidColorBrush(color);
            }
        }

        private void gridInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsConnected && (IsSelected == false))
            {
                gridContent.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Unlike TriggerItemSelected, a click raises the selection event even for a ringing item,
        /// but not for an item that is already selected.
        /// </summary>
        private void gridInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSelected == false)
            {
                if (OnCallOfferItemSelected != null)
                {
                    OnCallOfferItemSelected(this, EventArgs.Empty);
                }
            }
        }

        private void gridInfo_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        #endregion events
    }
}
