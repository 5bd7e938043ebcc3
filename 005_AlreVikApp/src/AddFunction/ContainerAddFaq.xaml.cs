/*
 * Runs a FAQ search panel. Typing non-blank text brings back the search button. Clicking it or
 * pressing Enter hands the text to the shared FaqManager and swaps in the cancel button. Results
 * come back through FaqManager's result event and are passed on the UI thread to the shared
 * ContainerSearchResult, which the constructor places in borderContent. Cancelling clears the text
 * and the results and restores the search button, so the visibility of the two buttons records
 * whether a search is showing.
 */
using AlreVik.BusinessLogic;
using AlreVik.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ContainerAddFaq.xaml 的交互逻辑
    /// </summary>
    public partial class ContainerAddFaq : UserControl
    {
        private static object syncRoot = new object();

        private static ContainerAddFaq instance;

        #region 单例

        public static ContainerAddFaq Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // each creating a control.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerAddFaq();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region 构造函数
        public ContainerAddFaq()
        {
            InitializeComponent();

            // Every constructed control subscribes to the shared FaqManager event, and all of them
            // forward results to the same ContainerSearchResult instance.
            FaqManager.Instance.OnSearchQuestionResult +=
                new FaqManager.SearchQuestionResult(FaqManager_OnSearchQuestionResult);

            //默认为搜索工单库
            borderContent.Child = ContainerSearchResult.Instance;
        }

        void FaqManager_OnSearchQuestionResult(List<FaqQuestionAnswerPair> listQuestionAndAnswer, string errMsg)
        {
            // Dispatcher.Invoke runs the update on this control's UI thread and blocks the raising
            // thread until it finishes, since WPF controls throw when touched from another thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
            {
                ContainerSearchResult.Instance.ShowSearchResult(listQuestionAndAnswer);
            }));
        }
        #endregion

        #region 事件
        private void textBoxSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Whitespace-only text is ignored, and the buttons are swapped only when the search
            // button is hidden, so editing after a search re-enables searching.
            if (!string.IsNullOrEmpty(textBoxSearch.Text.Trim()))
            {
                if (buttonSearch.Visibility == System.Windows.Visibility.Collapsed)
                {
                    buttonSearch.Visibility = Visibility.Visible;
                    buttonCancelSearch.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void buttonSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(textBoxSearch.Text.Trim()))
            {
                buttonCancelSearch.Visibility = Visibility.Visible;
                buttonSearch.Visibility = Visibility.Collapsed;
                // Trimming only decides whether to search, and the untrimmed text is what gets
                // sent.
                FaqManager.Instance.SearchQuestion(textBoxSearch.Text);
            }
        }

        private void buttonSearchCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CancelSearch(true);
        }


        /// <summary>
        /// 取消搜索
        /// </summary>
        private void CancelSearch(bool needSwitchTip)
        {
            buttonSearch.Visibility = Visibility.Visible;
            buttonCancelSearch.Visibility = Visibility.Collapsed;

            // Setting the text raises TextChanged, but with empty text that handler does nothing,
            // so the search button stays visible.
            textBoxSearch.Text = string.Empty;
            ContainerSearchResult.Instance.Clear();
        }

        private void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter searches only while the search button is visible, so pressing Enter again
                // does not resend the query until the text changes or the search is cancelled.
                if (buttonSearch.Visibility == System.Windows.Visibility.Visible && !string.IsNullOrEmpty(textBoxSearch.Text.Trim()))
                {
                    buttonCancelSearch.Visibility = Visibility.Visible;
                    buttonSearch.Visibility = Visibility.Collapsed;
                    FaqManager.Instance.SearchQuestion(textBoxSearch.Text);
                }
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxSearch.Focus();
        }
    }
}
