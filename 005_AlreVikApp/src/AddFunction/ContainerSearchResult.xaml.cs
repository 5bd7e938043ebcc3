/*
 * Shows FAQ search results as a paged list inside one shared control. ShowSearchResult stores the
 * result list and draws a first page of up to PAGE_MAX_COUNT records, and ShowSearchResultMorePage
 * appends one record control per entry, plus a reusable "show more" button while entries remain.
 * Clicking that button removes it and appends the next page, starting from the number of children
 * already in the panel. The stored list is the caller's own list object, so Clear empties it as
 * well as the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreVik.Data;
using System.Windows.Controls;
using Client.Controls;
using System.Windows;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ContainerSearchResult.xaml 的交互逻辑
    /// </summary>
    public partial class ContainerSearchResult : UserControl
    {
        #region Literal Constant
        private readonly int PAGE_MAX_COUNT = 20;
        #endregion

        #region Filed Definition
        private List<FaqQuestionAnswerPair> listSearchRecord;
        /// <summary>
        /// Reused for every page: it is added at the end of the panel and removed before the next
        /// page is appended.
        /// </summary>
        private FtButtonShowMoreRecord buttonShowMoreRecord = new FtButtonShowMoreRecord();
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Private so callers go through Instance; the click handler is attached once, for the
        /// lifetime of the shared button.
        /// </summary>
        private ContainerSearchResult()
        {
            InitializeComponent();
            buttonShowMoreRecord.Click += new RoutedEventHandler(buttonShowMoreRecord_Click);
        }
        #endregion

        #region Singleton Definition
        private static object syncObj = new object();
        private static ContainerSearchResult instance = null;
        /// <summary>
        /// Double-checked lock: the inner check stops two threads that both saw null from creating
        /// two controls.
        /// </summary>
        public static ContainerSearchResult Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncObj)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerSearchResult();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Method...
        /// <summary>
        /// 显示搜索结果的一页，每页20条记录
        /// </summary>
        /// <param name="startIndex">起始开始序号</param>
        public void ShowSearchResultMorePage(int startIndex, int count)
        {
            // startIndex + count must not exceed listSearchRecord.Count or the indexer throws;
            // displayed numbers are one-based (i + 1).
            for (int i = startIndex; i < startIndex + count; i++)
            {
                FaqQuestionAnswerPair answerPair = listSearchRecord[i];
                ControlFaqQuestionAndAnswerPair cRecord = new ControlFaqQuestionAndAnswerPair(i + 1, answerPair.Question);
                cRecord.onLookDetailInfo += new ControlFaqQuestionAndAnswerPair.OnLookDetailInfo(cRecord_LookDetailInfo);
                cRecord.TextAnswer = answerPair.Answer;
                cRecord.SearchContent = answerPair.SearchContent;
                cRecord.SearchTime = answerPair.SearchTime;
                cRecord.SelectedIndex = answerPair.SelectIndex;
                // Only the first record of a result set gets focus; later pages start above index
                // 0.
                if (i == 0)
                {
                    cRecord.Focus();
                }
                stackPanelContent.Children.Add(cRecord);
            }

            // With 45 results the first page covers 0..19, and 20 < 45 adds the button.
            if (startIndex + count < listSearchRecord.Count)
            {
                stackPanelContent.Children.Add(buttonShowMoreRecord);
            }
        }

        public void Clear()
        {
            stackPanelContent.Children.Clear();
            if (listSearchRecord != null)
            {
                listSearchRecord.Clear();
            }
        }

        /// <summary>
        /// Runs when any record asks for details; SetgridAnswerVis is called on every record
        /// control in the panel, not just the sender, and non-record children such as the button
        /// are skipped.
        /// </summary>
        private void cRecord_LookDetailInfo()
        {
            foreach (Control ct in stackPanelContent.Children)
            {
                if (ct is ControlFaqQuestionAndAnswerPair)
                {
                    ControlFaqQuestionAndAnswerPair item = ct as ControlFaqQuestionAndAnswerPair;
                    item.SetgridAnswerVis();
                }
            }
        }
        /// <summary>
        /// 显示搜索结果，每页20条记录
        /// </summary>
        public void ShowSearchResult(List<FaqQuestionAnswerPair> listSearchRecord)
        {
            this.listSearchRecord = listSearchRecord;
            stackPanelContent.Children.Clear();
            // A null or empty list shows the no-match image instead of the scroll area.
            if (this.listSearchRecord != null && this.listSearchRecord.Count > 0)
            {
                imageNoMatchRecord.Visibility = Visibility.Collapsed;
                scrollViewerContent.Visibility = Visibility.Visible;
                int displayCount = this.listSearchRecord.Count > PAGE_MAX_COUNT ? PAGE_MAX_COUNT : this.listSearchRecord.Count;
                ShowSearchResultMorePage(0, displayCount);
                scrollViewerContent.ScrollToTop();
            }
            else
            {
                scrollViewerContent.Visibility = Visibility.Collapsed;
                imageNoMatchRecord.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region Event Handler...
        private void buttonShowMoreRecord_Click(object sender, RoutedEventArgs e)
        {
            // Removing the button first makes Children.Count equal the number of records shown,
            // which then serves as the next start index.
            stackPanelContent.Children.Remove(buttonShowMoreRecord);
            //搜索结果的数量减去已经显示的结果数量
            int moreResultCount = listSearchRecord.Count - stackPanelContent.Children.Count > PAGE_MAX_COUNT ? PAGE_MAX_COUNT : listSearchRecord.Count - stackPanelContent.Children.Count;
            // With 45 results, after two pages 40 records are in the panel; 45 − 40 = 5 is under
            // 20, so indexes 40..44 are added and no button follows.
            ShowSearchResultMorePage(stackPanelContent.Children.Count, moreResultCount);
        }
        #endregion
    }
}
