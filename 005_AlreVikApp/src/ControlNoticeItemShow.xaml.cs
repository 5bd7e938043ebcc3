/*
 * Shows one notice: title and content map straight to text blocks, the time is formatted into text
 * when it is assigned, and the author row can be hidden. When the content block resizes, the
 * author's right margin is recomputed so the author lines up with the content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlreVik.Data;
using Client.Controls.Utils;


namespace AlreVik.App
{
    /// <summary>
    /// ControlNoticeItemShow.xaml 的交互逻辑
    /// </summary>
    public partial class ControlNoticeItemShow : UserControl
    {
        public ControlNoticeItemShow()
        {
            InitializeComponent();
        }

        #region 公告标题

        /// <summary>
        /// 公告标题
        /// </summary>
        public string NoticeTitle
        {
            get { return textBlockTitle.Text; }
            set
            {
                textBlockTitle.Text = value;
            }
        }

        #endregion

        #region 公告内容

        /// <summary>
        /// 公告内容
        /// </summary>
        public string NoticeContent
        {
            get { return textBlockContent.Text; }
            set
            {
                textBlockContent.Text = value;
            }

        }

        #endregion

        #region 公告时间

        /// <summary>
        /// Write-only; the text is built once against the clock at the moment of setting, so it
        /// does not refresh as time passes.
        /// </summary>
        public DateTime NoticeTime
        {
            set
            {
                this.textBlockTime.Text = CommonUtils.CreateTimeStampStrWithLanguage(value, DateTime.Now, CCLanguageType.zh_CN);
            }
        }

        #endregion

        #region 发布者

        /// <summary>
        /// 发布者
        /// </summary>
        public string Author
        {
            set
            {
                // Null or empty hides the author row, leaving the text as before; a later
                // non-empty value shows it again.
                if (string.IsNullOrEmpty(value))
                {
                    textBlockAuthor.Visibility = Visibility.Collapsed;
                    return;
                }
                textBlockAuthor.Visibility = Visibility.Visible;
                textBlockAuthor.Text = value;
            }
        }

        #endregion

        /// <summary>
        /// 内容改变，Author右对齐以内容一致
        /// </summary>
        private void textBlockContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A collapsed author keeps its old margin; if Author is made visible later, that
            // margin stays as it is until the content resizes again.
            if (textBlockAuthor.Visibility == Visibility.Visible)
            {
                // Half the width the content leaves free in the grid, plus 30: a 600-wide grid
                // with 400-wide content gives 100 + 30 = 130.
                double right = (gridBody.ActualWidth - textBlockContent.ActualWidth) / 2+30;
                textBlockAuthor.Margin = new Thickness(0, 10, right, 10);
            }
        }
    }
}
