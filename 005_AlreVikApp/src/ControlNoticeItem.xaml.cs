/*
 * Shows one notice as a list item: its title, its content, a relative creation time and an unread
 * badge. Selection is two-way: a click on an unselected item only raises OnNoticeItemSelected, and
 * the visible state changes when IsSelected is set. Setting IsSelected to true on an unread notice
 * asks HttpBusinessLogic to mark it read. The badge is hidden only if that call returns true. The
 * hover colours apply only while the item is unselected, so they never replace the selection
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using Client.Controls.Utils;

namespace AlreVik.App
{
    /// <summary>
    /// ControlNoticeItem.xaml 的交互逻辑
    /// </summary>
    public partial class ControlNoticeItem : UserControl
    {
        /// <summary>
        /// Holds the notice shown by this item; it also supplies the NoticeTime getter and
        /// GetAuthor.
        /// </summary>
        CCNotice _notice;

        bool _isSelected = false;

        /// <summary>
        /// Raised only by a click on an unselected item; raising it does not change this item's
        /// selection, which stays as it is until IsSelected is set.
        /// </summary>
        public event System.EventHandler OnNoticeItemSelected;

        public ControlNoticeItem(CCNotice notice)
        {
            InitializeComponent();
            _notice = notice;
            // Read notices start with the badge collapsed; unread ones keep it and have it filled
            // by SetNotifyMsgNum.
            if (_notice.IsRead)
            {
                this.csMsgFlagPromptUnRead.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.csMsgFlagPromptUnRead.SetNotifyMsgNum(1, 0);
            }
            this.NoticeTitle = _notice.Title;

            this.NoticeContent = _notice.Content;


            // The setter formats against DateTime.Now at this moment, so the relative time text
            // stays as it was at construction and does not refresh by itself.
            this.NoticeTime = _notice.CreateTime;
        }

        public CCNotice GetNotice
        {
            get { return _notice; }
        }

        public string NoticeTitle
        {
            get { return this.textBlockTitle.Text; }
            set { this.textBlockTitle.Text = value; }
        }

        public string NoticeContent
        {
            get { return this.textBlockContent.Text; }
            set { this.textBlockContent.Text = value; }
        }

        public DateTime NoticeTime
        {
            // The getter returns the notice's own time, not the shown text, so assigning another
            // value changes only the text and not what is read back.
            get { return _notice.CreateTime; }
            set { this.textBlockTime.Text = CommonUtils.CreateTimeStampStrWithLanguage(value, DateTime.Now, CCLanguageType.zh_CN); }
        }

        public string GetAuthor
        {
            get { return _notice.Author; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                // Acts only on a change from unselected to selected, so setting true again repeats
                // neither the read call nor the brush change.
                if (value && !_isSelected)
                {
                    //选中项发生变化 是否已读标记

                    //更新数据库
                    if (!_notice.IsRead)
                    {
                        // IsRead takes the call's return value, so a false result leaves the
                        // notice unread with its badge showing, and the next selection tries
                        // again.
                        _notice.IsRead = HttpBusinessLogic.Instance.SetNoticeIsRead(_notice.DbId, true);
                        if (_notice.IsRead)
                        {
                            this.csMsgFlagPromptUnRead.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                    Color color = (Color)ColorConverter.ConvertFromString("#B5B5B5");
                    this.gridNotice.Background = new SolidColorBrush(color);
                }
                // IsSelected still returns the old _isSelected here, so this branch is the change
                // from selected to unselected.
                if (!value && this.IsSelected)
                {
                    //没选中则鼠标离开后有背影色
                    this.gridNotice.Background = Brushes.Transparent;
                }
                // Assigned last so that both checks above compare against the previous state.
                _isSelected = value; 
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                Color color = (Color)ColorConverter.ConvertFromString("#d9d8d8");
                this.gridNotice.Background = new SolidColorBrush(color);
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                this.gridNotice.Background = Brushes.Transparent;
            }
        }

        private void gridNotice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsSelected)
            {
                if (this.OnNoticeItemSelected != null)
                {
                    OnNoticeItemSelected(this, new EventArgs());
                }
            }
        }
    }
}
