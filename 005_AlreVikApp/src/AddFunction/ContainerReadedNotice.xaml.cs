/*
 * Fetches all notices through the business logic and adds a record control for each one marked
 * read, in the order the loader returns them. LoadReadedNotice rebuilds the list on the Loaded
 * event and on refresh clicks, so the single shared instance always shows fresh data.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlreVik.BusinessLogic;
using AlreVik.Data;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// 查询已读通知
    /// </summary>
    public partial class ContainerReadedNotice : UserControl
    {
        private static ContainerReadedNotice instance;
        private static object syncRoot = new object();

        private ContainerReadedNotice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor does no loading, so the first fetch waits until the control raises
        /// Loaded.
        /// </summary>
        public static ContainerReadedNotice Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ContainerReadedNotice();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 加载已读通知（按创建时间倒序）
        /// </summary>
        private void LoadReadedNotice()
        {
            // The panel is cleared before the fetch, so a null result leaves it empty with the
            // empty-state text rather than showing the old list.
            stackPanelNotice.Children.Clear();
            List<CCNotice> notices = HttpBusinessLogic.Instance.LoadNotice();
            if (notices != null)
            {
                foreach (CCNotice notice in notices)
                {
                    // Unread notices are skipped, so the count checked below covers read ones
                    // only. With none read, the empty text appears; otherwise the text is cleared.
                    if (notice.IsRead)
                    {
                        ControlReadedNoticeRecord record = new ControlReadedNoticeRecord();
                        record.DbId = notice.DbId;
                        record.Title = notice.Title;
                        record.TimeStamp = notice.CreateTime;
                        record.Content = notice.Content;
                        record.Author = notice.Author;
                        stackPanelNotice.Children.Add(record);
                    }
                }
            }
            textBlockEmpty.Text = stackPanelNotice.Children.Count == 0 ? "没有已读通知" : string.Empty;
        }

        /// <summary>
        /// 每次显示时重新加载，新读过的通知随之出现
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadReadedNotice();
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadReadedNotice();
        }
    }
}
