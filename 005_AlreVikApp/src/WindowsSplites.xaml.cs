/*
 * A dialog that signs answering splits in or out. The constructor lists, as checkboxes, the splits
 * from SplitBusinessLogic.Instance whose status is the opposite of the chosen action. OK collects
 * the checked split IDs, subscribes to the singleton's matching result event, and then starts the
 * request. The result handler runs on the UI thread through the Dispatcher and unsubscribes. On
 * success it closes the dialog with true; on failure it re-enables OK for a retry. Closing the
 * window sets _closed and unsubscribes, so a late result does not touch the closed window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using Client.Controls;

namespace AlreVik.App
{
    /// <summary>
    /// 签入/签出接听分支
    /// </summary>
    public partial class WindowsSplites : Window
    {
        /// <summary>
        /// SigninSplit：列出未签入的分支供签入；SignoutSplit：列出已签入的分支供签出
        /// </summary>
        private CCOptionType _optionType;
        /// <summary>
        /// The verb shown in the title, the hints and the result messages.
        /// </summary>
        private string _optionName;
        /// <summary>
        /// Set in the Closed handler and checked by the queued result callback.
        /// </summary>
        private bool _closed;

        public WindowsSplites(CCOptionType optionType)
        {
            InitializeComponent();
            _optionType = optionType;
            // Any option type other than SignoutSplit is treated as sign-in.
            _optionName = optionType == CCOptionType.SignoutSplit ? "签出" : "签入";
            this.Title = _optionName + "分支";
            textBlockTitle.Text = this.Title;

            // Signing out offers the splits that are currently IN, and signing in offers those
            // that are OUT.
            CCSigninStatus listStatus = optionType == CCOptionType.SignoutSplit ? CCSigninStatus.IN : CCSigninStatus.OUT;
            List<CCSplit> splits = SplitBusinessLogic.Instance.GetTotalSplits();
            if (splits != null)
            {
                foreach (CCSplit split in splits)
                {
                    if (split.SignStatus == listStatus)
                    {
                        CSCheckBox checkBox = new CSCheckBox();
                        // The label falls back to the split ID when the name is empty, while Tag
                        // always holds the ID that OK sends.
                        checkBox.Content = string.IsNullOrEmpty(split.Name) ? split.ID : split.Name;
                        checkBox.Tag = split.ID;
                        checkBox.Margin = new Thickness(0, 4, 0, 4);
                        stackPanelSplits.Children.Add(checkBox);
                    }
                }
            }
            // Also covers a null split list. With nothing to act on, OK is disabled and a hint is
            // shown.
            if (stackPanelSplits.Children.Count == 0)
            {
                textBlockInfo.Text = "没有可" + _optionName + "的分支！";
                buttonOK.IsEnabled = false;
            }
            this.Closed += WindowsSplites_Closed;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            List<string> splitIds = new List<string>();
            foreach (object item in stackPanelSplits.Children)
            {
                CSCheckBox checkBox = item as CSCheckBox;
                // IsChecked is nullable, so == true leaves out both unchecked and indeterminate
                // boxes.
                if (checkBox != null && checkBox.IsChecked == true)
                {
                    splitIds.Add(checkBox.Tag.ToString());
                }
            }
            if (splitIds.Count == 0)
            {
                textBlockInfo.Text = "请选择要" + _optionName + "的分支！";
                return;
            }

            // OK stays disabled while the request is pending, so it cannot be submitted twice. It
            // is re-enabled only when the result is a failure.
            buttonOK.IsEnabled = false;
            textBlockInfo.Text = "正在" + _optionName + "分支...";
            SplitBusinessLogic splitBusinessLogic = SplitBusinessLogic.Instance;
            if (_optionType == CCOptionType.SignoutSplit)
            {
                // The handler is attached before the request starts, so a result raised during the
                // call is not missed.
                splitBusinessLogic.OnSignOutResult += splitBusinessLogic_OnResult;
                splitBusinessLogic.SignOut(splitIds);
            }
            else
            {
                splitBusinessLogic.OnSignInResult += splitBusinessLogic_OnResult;
                splitBusinessLogic.SigninSplit(splitIds);
            }
        }

        /// <summary>
        /// 签入/签出结果（非UI线程）
        /// </summary>
        private void splitBusinessLogic_OnResult(object sender, bool result)
        {
            // The result may arrive on another thread, so all UI work is queued onto the window's
            // Dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Both events are detached because only one was attached. Removing a handler that
                // was never added has no effect.
                SplitBusinessLogic.Instance.OnSignInResult -= splitBusinessLogic_OnResult;
                SplitBusinessLogic.Instance.OnSignOutResult -= splitBusinessLogic_OnResult;
                // The window may have closed while the request was running, and then the result is
                // dropped.
                if (_closed)
                {
                    return;
                }
                if (result)
                {
                    MessageBox.Show(this, _optionName + "分支成功！");
                    this.DialogResult = true;
                }
                else
                {
                    textBlockInfo.Text = _optionName + "分支失败！";
                    buttonOK.IsEnabled = true;
                }
            }));
        }

        private void WindowsSplites_Closed(object sender, EventArgs e)
        {
            // This flag covers a callback that was already queued before the handlers below were
            // detached.
            _closed = true;
            SplitBusinessLogic.Instance.OnSignInResult -= splitBusinessLogic_OnResult;
            SplitBusinessLogic.Instance.OnSignOutResult -= splitBusinessLogic_OnResult;
        }

        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    // WPF's DragMove throws InvalidOperationException if the left button is
                    // released before it runs, and that exception is ignored here.
                    this.DragMove();
                }
                catch
                {
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
