/*
 * Shows one notice record, whose title, date, author and content are written straight into the
 * XAML elements as the properties are set. Its delete menu item asks the server to delete the
 * notice by DbId, and on success removes the control from its parent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlreVik.BusinessLogic;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ControlReadedNoticeRecord.xaml 的交互逻辑
    /// </summary>
    public partial class ControlReadedNoticeRecord : UserControl
    {
        public ControlReadedNoticeRecord()
        {
            InitializeComponent();
        }

        #region 公共属性

        /// <summary>
        /// Identifies the notice to the server, so it must be set before the delete menu item is
        /// used.
        /// </summary>
        public int DbId { get; set; }

        public string Title
        {
            get { return this.textBlockTitle.Text; }
            set
            {
                this.textBlockTitle.Text = value;
            }
        }

        private DateTime _timeStamp = DateTime.Now;
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                _timeStamp = value;
                // Only year-month-day is displayed; the time of day stays in the field but is not
                // shown.
                this.textBlockTime.Text = _timeStamp.ToString("yyyy-MM-dd");
            }
        }

        private string _content = string.Empty;
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                // AppendText adds to the existing text, so setting Content twice shows both texts
                // while the getter returns only the latest.
                this.richTextboxContent.AppendText(_content);
            }
        }

        public string Author
        {
            get { return this.textBlockAuthor.Text; }
            set
            {
                this.textBlockAuthor.Text = value;
                // A null or empty author collapses the block so it takes no layout space.
                if (string.IsNullOrEmpty(value))
                {
                    this.textBlockAuthor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.textBlockAuthor.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            bool requestResult = HttpBusinessLogic.Instance.DeleteNotice(this.DbId);
            // A false result leaves the control in place.
            if (requestResult)
            {
                // Removal only happens when the direct parent is a StackPanel; under any other
                // parent the control stays visible after a successful delete.
                if (this.Parent != null && this.Parent is StackPanel)
                {
                    (this.Parent as StackPanel).Children.Remove(this);
                }
            }
        }
    }
}
