/*
 * Renders one entry in a chat list for a friend or group chat: its avatar, title, last message,
 * timestamp, unread badge and, for groups, a member count. Setters push values straight into the
 * named XAML elements, and Logo and TitleName apply only when the contact type is Friend or
 * Huddle. Clicks and TriggerSelectedEvent raise OnChatorItemSelected only while the item is
 * unselected. Neither sets IsSelected, so the selected background changes only when IsSelected is
 * assigned from outside. The context menu raises OnDeleteChator.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlreVik.Data;
using AlreVik.Service;
using Client.Controls.Utils;
using Client.Controls;

namespace AlreVik.App
{
    /// <summary>
    /// 当前聊天用户的子界面
    /// </summary>
    public partial class ControlChatorItem : UserControl
    {
        //变量
        #region Variables...

        public event EventHandler OnChatorItemSelected;
        /// <summary>
        /// Raised by the delete menu item with this control as sender; the item does not remove
        /// itself from any list.
        /// </summary>
        public event EventHandler OnDeleteChator;

        private CCChator _chator;
        private int dbId = -1;
        /// <summary>
        /// Chooses which argument of SetNotifyMsgNum receives the unread count in NotReadMsgNum,
        /// and how far the badge sits from the right edge.
        /// </summary>
        private bool ifForbidNotify = false;
        private int notReadMsgNum = 0;
        private DateTime? time = null;
        private string latestMessage = string.Empty;

        private int huddleTotalPartnerNumber = 0;
        private bool _isSelected = false;
        //聊天人的LOGO路径
        private string logoSource = string.Empty;

        #endregion

        public ControlChatorItem(CCChator chator)
        {
            InitializeComponent();
            csMsgFlagPrompt.WhenShowPointMinWidthAndHeight = 12;
            _chator = chator;
            // Huddle items get a rounded square avatar border and show the member count label;
            // HuddleTotalPartnerNumber may collapse that label again.
            if (_chator.ContactType == CCContactType.Huddle)
            {
                borderAvatar.CornerRadius = new System.Windows.CornerRadius(3);
                textBlockHuddleMemberNumber.Visibility = Visibility.Visible;
            }
        }
        public CCChator GetChator
        {
            get { return _chator; }
        }

        public int NotReadMsgNum
        {
            get { return notReadMsgNum; }
            set
            {
                notReadMsgNum = value;
                // When ifForbidNotify is set, the count goes into the first argument with a
                // 6-pixel right margin; otherwise it goes into the second with a 10-pixel margin.
                // The other argument is 0 in both cases.
                if (ifForbidNotify)
                {
                    csMsgFlagPrompt.Margin = new Thickness(0, 5, 6, 0);
                    csMsgFlagPrompt.SetNotifyMsgNum(notReadMsgNum, 0);
                }
                else
                {
                    csMsgFlagPrompt.Margin = new Thickness(0, 5, 10, 0);
                    csMsgFlagPrompt.SetNotifyMsgNum(0,notReadMsgNum);
                }
            }
        }

        public int DbId
        {
            get { return dbId; }
            set { dbId = value; }
        }

        /// <summary>
        /// 最后一句话的时间
        /// </summary>
        public DateTime? Time
        {
            get { return time; }
            set {
                try
                {
                    // Formats the time relative to the current clock in Chinese. Assigning null
                    // makes value.Value throw, and the empty catch swallows it, so the label and
                    // the stored time both stay as they were; a formatting failure likewise leaves
                    // them unchanged.
                    textBlockTime.Text = CommonUtils.CreateTimeStampStrWithLanguage(value.Value, DateTime.Now, CCLanguageType.zh_CN);
                    time = value;
                }
                catch (Exception){ }
            }
        }

        /// <summary>
        /// 最后一句话
        /// </summary>
        public string LatestMessage
        {
            get { return latestMessage; }
            set 
            {
                textBlockPartMessage.Text = value;
                // Reads the text back from the TextBlock, so the getter returns what the label
                // actually holds.
                latestMessage = textBlockPartMessage.Text;
            }
        }
        public string Logo
        {
            get {
                return logoSource;
            }
            set
            {
                // Other contact types ignore the assignment, and so do null or empty values, so
                // the previous avatar stays.
                if (_chator.ContactType == CCContactType.Friend
                    || _chator.ContactType == CCContactType.Huddle)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Relative paths that do not exist as given are resolved against the
                        // program's bin directory. For example, "img/a.png" becomes
                        // BinDir\img\a.png; pack URIs are kept for the branch below.
                        if (!File.Exists(value) && !value.StartsWith(ProfileService.Instance.BinDir) && !value.StartsWith("pack"))
                        {
                            value = Path.Combine(ProfileService.Instance.BinDir, value);
                        }
                        // The avatar and logoSource change only when the file yields non-empty
                        // bytes that convert to an image; otherwise the old avatar remains.
                        if (File.Exists(value))
                        {
                            var logo = CommonUtils.GetPictureData(value);
                            if (logo != null && logo.Length > 0)
                            {
                                var img = CommonUtils.ByteArrayToBitmapImage(logo);
                                if (img != null)
                                {
                                    imageBrushAvatar.ImageSource = img;
                                    logoSource = value;
                                }
                            }
                        }
                        else if (value.StartsWith("pack"))
                        {
                            var img = ImageConvertor.GetBitmapImage(value, UriKind.Absolute);
                            imageBrushAvatar.ImageSource = img;
                            logoSource = value;
                        }
                    }

                }
            }
        }

        public string TitleName
        {
            get
            {
                return textBlockName.Text;
            }
            set
            {
                if (_chator.ContactType == CCContactType.Friend
                    || _chator.ContactType == CCContactType.Huddle)
                {
                    textBlockName.Text = value;
                }
            }
        }

        public int HuddleTotalPartnerNumber
        {
            get { return huddleTotalPartnerNumber; }
            set {
                // Two or fewer members hide the count, and larger counts take this control's own
                // visibility. For example, 5 shows "(5)"; 2 still sets the text to "(2)" but
                // collapses it.
                if (value <= 2)
                {
                    textBlockHuddleMemberNumber.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlockHuddleMemberNumber.Visibility = this.Visibility;
                }
                textBlockHuddleMemberNumber.Text = string.Format("({0})", value);
                huddleTotalPartnerNumber = value;
            }
        }

        public CCJid ChatorJid { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only a change of state repaints: false to true paints the selected grey, and
                // true to false clears it. Assigning the same value again leaves the background,
                // including any hover colour, as it is.
                if (value == true && _isSelected == false)
                {
                    var color = (Color)ColorConverter.ConvertFromString("#B5B5B5");
                    gridContent.Background = new SolidColorBrush(color);
                } 
                if (value == false && this.IsSelected == true)
                {
                    gridContent.Background = Brushes.Transparent;
                }
                _isSelected = value;
            }
        }

        public void TriggerSelectedEvent()
        {
            // Does nothing when the item is already selected, and does not change _isSelected
            // itself.
            if (this._isSelected == false)
            {
                if (OnChatorItemSelected != null)
                {
                    OnChatorItemSelected(this, new EventArgs());
                }
            }
        }
        private void gridContent_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover colour applies only to unselected items, so it never overwrites the
            // selected grey.
            if (this._isSelected == false)
            {
                var color = (Color)ColorConverter.ConvertFromString("#d9d8d8");
                gridContent.Background = new SolidColorBrush(color);
            }
        }

        private void gridContent_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears only unselected items, so leaving a selected item keeps its highlight.
            if (this._isSelected == false)
            {
                gridContent.Background = Brushes.Transparent;
            }
        }

        private void gridContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an already selected item raises nothing, the same as TriggerSelectedEvent.
            if (this._isSelected == false)
            {
                if (OnChatorItemSelected != null)
                {
                    OnChatorItemSelected(this, new EventArgs());
                }
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            if (OnDeleteChator!=null)
            {
                OnDeleteChator(this,new EventArgs());
            }
        }
    }
}
