/*
 * Hosts the agent's main window as one lazily created instance that connects the login, presence,
 * split sign-in, agent-info and chat singletons and shows their results on the UI thread.
 * Construction loads the layout, applies shortcut gestures from the stored settings, subscribes to
 * business events and signs splits back in. Window_Loaded then reads the screen DPI, sets the
 * status to AUX and starts a background loop that polls work state, agent info and notices while
 * ticking the chat container. Tab buttons swap the content border among the chat container, the
 * address book and nothing, saving and restoring the right column's width, and a DispatcherTimer
 * animates that column closed and open. A WndProc hook answers non-client hit tests so the
 * custom-framed window can be resized from thin bands along its edges, using the DPI values read
 * at load.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Client.Controls.Utils;
using Client.Controls;
using AlreVik.Data;
using AlreVik.BusinessLogic;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using AlreVik.Service;

namespace AlreVik.App
{
    /// <summary>
    /// 主程序窗口
    /// </summary>
    public partial class WindowMain : Window
    {
        /// <summary>
        /// 窗口消息报文
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;

        /// <summary>
        /// Native handle of this window, captured in Window_Loaded once the handle exists and
        /// copied into the flash settings as the window to flash.
        /// </summary>
        private IntPtr _mainWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Taskbar flash settings built in Window_Loaded and exposed through FLASHWinInfo; until
        /// then the field holds default values.
        /// </summary>
        private FLASHWINFO _flashinfo;

        /// <summary>
        /// Horizontal screen DPI, read in Window_Loaded. WndProc divides cursor pixels by _dpiX /
        /// 96, so this default of 96 leaves coordinates unscaled for any hit test that runs before
        /// load.
        /// </summary>
        private float _dpiX = 96;

        /// <summary>
        /// Vertical screen DPI, used the same way as _dpiX but for the Y coordinate.
        /// </summary>
        private float _dpiY = 96;

        #region 业务逻辑

        private PresenceBusinessLogic presenceBusinessLogic;

        private FileBusinessLogic fileBusinessLogic;

        /// <summary>
        /// Chat container singleton, set by init. The constructor, the tab handler, the refresh
        /// loop and the shortcut handlers all use it, so init must run before any of them.
        /// </summary>
        private ContainerCalls containerCalls;

        private ChatBusinessLogic chatBusinessLogic;

        private AgentBusinessLogic agentBusinessLogic;

        #endregion

        /// <summary>
        /// 单件
        /// </summary>
        private static WindowMain instance;

        /// <summary>
        /// 原始右边宽度
        /// </summary>
        private double orginalRightToolWidth = 350;

        /// <summary>
        /// 装载mainWindow主界面 
        /// </summary>
        private WindowMain()
        {
            // InitializeComponent must come first: ChangeSystemHotKey indexes the input bindings,
            // and init touches named elements such as gridChat, gridTool and the avatar's context
            // menu.
            this.InitializeComponent();

            //设置系统快捷键
            ChangeSystemHotKey();

            // init assigns containerCalls, so the event subscription and the borderContent
            // assignment below depend on it having run. The chat container is the content shown at
            // start.
            this.init();
            this.containerCalls.OnUnReadMessageNumberChanged += containerCalls_OnUnReadMessageNumberChanged;
            //装入聊天窗口
            borderContent.Child = containerCalls;

            // Both router events are attached once per instance, so contact double-clicks and
            // shortcut-setting changes reach this window.
            ApplicationEventRouter.OnSendMessage += ApplicationEventRouter_OnSendMessage;
            ApplicationEventRouter.OnSystemShortcutKeyChanged += ApplicationEventRouter_OnSystemShortcutKeyChanged;
        }

        /// <summary>
        /// 多态装入主窗口
        /// </summary>
        public static WindowMain Instance
        {
            // The window is created on first access and reused afterwards. The constructor is
            // private, so every caller shares this one window, and the first access does all of
            // the constructor's wiring.
            get
            {
                if (instance == null)
                {
                    instance = new WindowMain();
                }
                return instance;
            }
        }

        /// <summary>
        /// 任务栏闪烁内容
        /// </summary>
        public FLASHWINFO FLASHWinInfo
        {
            get { return _flashinfo; }
        }

        #region 事件

        /// <summary>
        /// 初始化一些固定的变量
        /// </summary>
        private void init()
        {
            this.fileBusinessLogic = FileBusinessLogic.Instance;

            // The chat container is given this window's gridChat as its GridMainBody before it is
            // shown.
            this.containerCalls = ContainerCalls.Instance;
            this.containerCalls.GridMainBody = gridChat;

            // The add-function panel is appended to gridTool. buttonOpen_Click and the collapse
            // timer later show and hide gridTool.Children[2] by index, so the order of gridTool's
            // children matters.
            this.gridTool.Children.Add(ControlAddFunction.Instance);

            this.chatBusinessLogic = ChatBusinessLogic.Instance;
            this.presenceBusinessLogic = PresenceBusinessLogic.Instance;
            this.agentBusinessLogic = AgentBusinessLogic.Instance;


            // Items 3 and 4 of the avatar menu are hidden by position. Reordering the menu entries
            // changes which items this hides, and anything other than a MenuItem at either
            // position gives null here.
            var item = borderAgentAvatar.ContextMenu.Items[3] as MenuItem;
            item.Visibility = System.Windows.Visibility.Hidden;
            var item1 = borderAgentAvatar.ContextMenu.Items[4] as MenuItem;
            item1.Visibility = System.Windows.Visibility.Hidden;

            //签到分支
            this.AutoCheckIn();

            // Login outcomes are handled for the life of the window: success clears the warning
            // and sets AUX, failure and ACD loss start a new login, and an offsite login asks
            // whether to restart.
            LoginBusinessLogic.Instance.OnLoginSuccess += LoginBusinessLogic_OnLoginSuccess;
            LoginBusinessLogic.Instance.OnLoginFailed += LoginBusinessLogic_OnLoginFailed;
            LoginBusinessLogic.Instance.OnOffsiteLogin += LoginBusinessLogic_OnOffsiteLogin;
            LoginBusinessLogic.Instance.OnAcdServerOver += LoginBusinessLogic_OnAcdServerOver;

            //reigister presencestatus
            this.presenceBusinessLogic.OnRecvMyStatus += recvMyStatus_Change;
            // Agent info and work-state results, requested in Window_Loaded and by the refresh
            // loop, reach the screen through these two handlers.
            AgentBusinessLogic.Instance.OnObtainAgentBaseInfoResult += AgentBusinessLogic_OnObtainAgentBaseInfoResult;
            AgentBusinessLogic.Instance.OnObtainAgentWorkStateResult += AgentBusinessLogic_OnObtainAgentWorkStateResult;
        }

        /// <summary>
        /// Switches the content area among the chat container, the address book and nothing.
        /// Clicking the button that is already selected returns at once and leaves the layout and
        /// badge untouched. Leaving chat stores the right column's width and collapses the column;
        /// returning to chat restores that width with a minimum of 13.
        /// </summary>
        private void ImageButtonChat_Click(object sender, RoutedEventArgs e)
        {
            CSImageButton btn = sender as CSImageButton;
            if (btn.Name.Equals(ImageButtonChat.Name))
            {
                if (ImageButtonChat.IsSelected)
                {
                    return;
                }
                else
                {
                    //右边内容区域宽度为0
                    gridContent.ColumnDefinitions[2].MinWidth = 13D;
                    // Restores the width saved when chat was left, which is 350 the first time.
                    // MinWidth goes back to 13 because leaving chat set it to 0.
                    gridContent.ColumnDefinitions[2].Width = new GridLength(orginalRightToolWidth);
                    //装入聊天窗口
                    borderContent.Child = containerCalls;
                }
            }
            else if (btn.Name.Equals(ImageButtonBookAddress.Name))
            {
                if (ImageButtonBookAddress.IsSelected)
                {
                    return;
                }
                else
                {
                    //右边内容区域宽度为0
                    if (gridContent.ColumnDefinitions[2].Width.Value > 0)
                    {
                        // The width is saved only while the column is open. Going from the address
                        // book to More finds width 0 and skips this, so the 350 or user-sized
                        // width survives for the return to chat.
                        orginalRightToolWidth = gridContent.ColumnDefinitions[2].Width.Value;
                        gridContent.ColumnDefinitions[2].MinWidth = 0D;
                        gridContent.ColumnDefinitions[2].Width = new GridLength(0D);
                    }

                    // The address book is given the chat grid once, on its first display.
                    if (ContainerAdressBooks.Instance.GridMainBody == null)
                    {
                        ContainerAdressBooks.Instance.GridMainBody = gridChat;
                    }

                    //装入通讯录窗口
                    borderContent.Child = ContainerAdressBooks.Instance;
                }
            }
            else if (btn.Name.Equals(ImageButtonMore.Name))
            {
                if (ImageButtonMore.IsSelected)
                {
                    return;
                }
                else
                {
                    //右边内容区域宽度为0
                    if (gridContent.ColumnDefinitions[2].Width.Value > 0)
                    {
                        orginalRightToolWidth = gridContent.ColumnDefinitions[2].Width.Value;
                        gridContent.ColumnDefinitions[2].MinWidth = 0D;
                        gridContent.ColumnDefinitions[2].Width = new GridLength(0D);
                    }
                    
                    // More clears the content border, so no content is shown under this tab.
                    borderContent.Child = null;
                }
            }

            // Away from chat, the badge shows the unread counts split into forbid-notify and
            // allow-notify; on chat it is zeroed. containerCalls_OnUnReadMessageNumberChanged
            // keeps the badge current only while chat is not selected.
            if (btn != ImageButtonChat)
            {
                int forbidNotifyNum, allowNotifyNum;
                this.containerCalls.GetUnReadMsgNum(out forbidNotifyNum, out allowNotifyNum);
                this.csMsgFlagPrompt.SetNotifyMsgNum(forbidNotifyNum, allowNotifyNum);
            }
            else
            {
                this.csMsgFlagPrompt.SetNotifyMsgNum(0, 0);
            }

            // All three buttons are cleared and the clicked one is set, so exactly one is selected
            // after any click that gets this far.
            ImageButtonChat.IsSelected = false;
            ImageButtonBookAddress.IsSelected = false;
            ImageButtonMore.IsSelected = false;
            btn.IsSelected = true;
        }

        /// <summary>
        /// 展示通知内容
        /// </summary>
        /// <param name="item"></param>
        private void ContainerNotices_ShowNotice(ControlNoticeItem item)
        {
            //隐藏内容窗口
            gridChat.Visibility = System.Windows.Visibility.Hidden;

            ControlNoticeItemShow show = new ControlNoticeItemShow();
            show.NoticeContent = item.NoticeContent;
            show.NoticeTitle = item.NoticeTitle;
            show.NoticeTime = item.NoticeTime;
            show.Author = item.GetAuthor;
        }

        #endregion

        #region 我的状态变更

        /// <summary>
        /// 我的状态发生变更
        /// </summary>   
        /// <param name="status"></param>
        private void recvMyStatus_Change(object sender, CCStatus status)
        {
            // BeginInvoke queues the update on the window's thread without blocking the caller;
            // the brushes and text belong to that thread.
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    // The warning is hidden for every status and shown again only for BUZY, IDLE
                    // and RGMIS/AWMIS (no answer). Any other status leaves the dot's colour as it was.
                    stackPanelWarn.Visibility = System.Windows.Visibility.Hidden;
                    if (status == CCStatus.AUX) // 小休
                    {
                        // AUX, the busy-like statuses below and the server-loss warning all use
                        // this same colour, while ACW and FREE each have their own.
                        borderStatus.Background = new SolidColorBrush(Color.FromRgb(243, 145, 17));
                    }
                    else if (status == CCStatus.ACW) // 整理
                    {
                        borderStatus.Background = new SolidColorBrush(Color.FromRgb(245, 64, 39));
                    }
                    else if (status == CCStatus.FREE) // 就绪
                    {
                        if (containerCalls != null)
                        {
                            // Going FREE first calls ClearTimeoutNoAnswerCalls on the chat
                            // container, then sets the ready colour.
                            containerCalls.ClearTimeoutNoAnswerCalls();
                        }

                        borderStatus.Background = new SolidColorBrush(Color.FromRgb(27, 185, 52));
                    }
                    else if (status == CCStatus.BUZY || status == CCStatus.IDLE || status == CCStatus.RGMIS || status == CCStatus.AWMIS)
                    {
                        stackPanelWarn.Visibility = System.Windows.Visibility.Visible;
                        // The warning text is the status description. Clicking the warning panel
                        // requests FREE, and the FREE notification that comes back hides the panel
                        // again.
                        textBlockWarnInfo.Text = CCAgent.GetStatusDescribe(status);
                        borderStatus.Background = new SolidColorBrush(Color.FromRgb(243, 145, 17));
                    }
                }));
        }

        /// <summary>
        /// Any click on the warning asks for FREE. The visuals change only when presence reports
        /// the new status through recvMyStatus_Change.
        /// </summary>
        private void stackPanelWarn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.presenceBusinessLogic.ChangeMyStatus(CCStatus.FREE);
        }

        /// <summary>
        /// The three status menu items only request a change. The dot and the warning follow when
        /// the resulting status comes back to recvMyStatus_Change.
        /// </summary>
        private void menuItemACW_Click(object sender, RoutedEventArgs e)
        {
            this.presenceBusinessLogic.ChangeMyStatus(CCStatus.ACW);
        }

        private void menuItemAUX_Click(object sender, RoutedEventArgs e)
        {
            this.presenceBusinessLogic.ChangeMyStatus(CCStatus.AUX);
        }

        private void menuItemFREE_Click(object sender, RoutedEventArgs e)
        {
            this.presenceBusinessLogic.ChangeMyStatus(CCStatus.FREE);
        }

        #endregion

        #region 自动签到

        /// <summary>
        /// 自动签到
        /// </summary>
        private void AutoCheckIn()
        {
            // Splits whose SignStatus is anything but OUT are signed in again at startup.
            // With no splits at all, nothing is requested and no handler is attached.
            List<CCSplit> totalSplits = SplitBusinessLogic.Instance.GetTotalSplits();
            if (totalSplits != null && totalSplits.Count > 0)
            {
                List<string> needcheckin = new List<string>();
                foreach (CCSplit item in totalSplits)
                {
                    // Any status other than OUT counts. If every split is OUT the list is empty,
                    // but SigninSplit is still called and both result handlers are still attached.
                    if (item.SignStatus != CCSigninStatus.OUT)
                    {
                        needcheckin.Add(item.ID);
                    }
                }
                //接听分支签到
                var splitBusinessLogic = SplitBusinessLogic.Instance;
                // Each handler removes itself on its first result, so later sign-in or sign-out
                // results reach no handler in this window.
                splitBusinessLogic.OnSignInResult += splitBusinessLogic_OnSignInResult;
                splitBusinessLogic.OnSignOutResult += splitBusinessLogic_OnSignOutResult;
                splitBusinessLogic.SigninSplit(needcheckin);
            }
        }

        private void splitBusinessLogic_OnSignInResult(object sender, bool result)
        {
            // On the UI thread the handler detaches itself first. Success only pauses 200 ms;
            // failure shows a message box owned by this window.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    var splitBusinessLogic = SplitBusinessLogic.Instance;
                    splitBusinessLogic.OnSignInResult -= splitBusinessLogic_OnSignInResult;
                    if (result)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        MessageBox.Show(this, "签到接听分支失败！");
                    }
                }));
        }

        private void menuItemResiger_Click(object sender, RoutedEventArgs e)
        {
            // The sign-in and sign-out items open the same split window modally, differing only in
            // the CCOptionType passed; ShowDialog blocks until it closes.
            var window = new WindowsSplites(CCOptionType.SigninSplit) { Owner = this };
            window.ShowDialog();
        }

        private void menuItemOut_Click(object sender, RoutedEventArgs e)
        {
            var window = new WindowsSplites(CCOptionType.SignoutSplit) { Owner = this };
            window.ShowDialog();
        }

        /// <summary>
        /// Mirrors splitBusinessLogic_OnSignInResult for sign-out: it detaches on the first result,
        /// pauses on success and shows a message on failure.
        /// </summary>
        private void splitBusinessLogic_OnSignOutResult(object sender, bool result)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                var splitBusinessLogic = SplitBusinessLogic.Instance;
                splitBusinessLogic.OnSignOutResult -= splitBusinessLogic_OnSignOutResult;
                if (result)
                {
                    Thread.Sleep(200);
                }
                else
                {
                    MessageBox.Show(this, "签退接听分支失败！");
                }
            }));
        }

        #endregion

        #region 联系人双击发消息

        /// <summary>
        /// Only a single contact starts a message, as a Friend. For any non-null list, including an
        /// empty one or several contacts, the chat tab is still brought up. For example, two jids
        /// select no contact but still switch to chat if another tab was showing.
        /// </summary>
        private void ApplicationEventRouter_OnSendMessage(object sender, List<CCJid> jids)
        {
            if (jids != null)
            {
                if (jids.Count == 1)
                {
                    MessageBusinessLogic.Instance.SelectOneContactSendMessage(jids[0], CCContactType.Friend);
                }

                if (!ImageButtonChat.IsSelected)
                {
                    // Reuses the tab handler with the chat button as sender, so the width restore
                    // and badge reset happen exactly as they do on a click.
                    this.ImageButtonChat_Click(this.ImageButtonChat, new RoutedEventArgs());
                }
            }

            
        }        

        #endregion

        #region 退出客户端
        private void menuItemClose_Click(object sender, RoutedEventArgs e)
        {
            //全局只有在这退出登出
            // Environment.Exit ends the process without raising Window_Closing, so logout happens
            // here first, and RestoreSelectedModules does not run on this path.
            LoginBusinessLogic.Instance.LoginOut();

            Environment.Exit(0);
        }

        #endregion

        #region 事件函数

        /// <summary>
        /// 未读消息数变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void containerCalls_OnUnReadMessageNumberChanged(object sender, EventArgs e)
        {
            // The badge is refreshed only while another tab is showing, matching
            // ImageButtonChat_Click, which zeroes it on the chat tab.
            if (!ImageButtonChat.IsSelected)
            {
                int forbidNotifyNum, allowNotifyNum;
                this.containerCalls.GetUnReadMsgNum(out forbidNotifyNum, out allowNotifyNum);
                this.csMsgFlagPrompt.SetNotifyMsgNum(forbidNotifyNum, allowNotifyNum);
            }
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //退出签到
            //全局只有在这退出登出
            // Every close of the window logs out, including the close in
            // LoginBusinessLogic_OnOffsiteLogin that comes before the client restarts itself.
            LoginBusinessLogic.Instance.LoginOut();

            //恢复模块选择
            ControlAddFunction.Instance.RestoreSelectedModules();
        }

        #endregion

        #region 对话头像右键菜单

        private void borderAgentAvatar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (borderAgentAvatar.ContextMenu != null)
            {
                borderAgentAvatar.ContextMenu.IsOpen = true;
            }
        }

        private void buttonMore_Click(object sender, RoutedEventArgs e)
        {
            if (buttonMore.ContextMenu != null)
            {
                buttonMore.ContextMenu.IsOpen = true;
            }
        }

        #endregion

        #region 窗体自定义标题

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which logs out and restores the module selection.
            this.Close();
        }

        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButtonMax_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal. Maximizing drops the template grid's margin to
            // 0 and restoring sets it back to 3 units, the same inset WndProc measures its resize
            // bands from. The button images swap so the button shows restore while maximized and
            // maximize otherwise.
            if (this.WindowState != System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                // FindName returns null if the template has no gridTemplate, and the type check
                // then skips the margin change.
                object gridReSize = this.Template.FindName("gridTemplate", this);
                if (gridReSize is System.Windows.Controls.Grid)
                {
                    Grid grid = gridReSize as Grid;
                    grid.Margin = new Thickness(0);
                }

                ImageButtonMax.NormalImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Normal_default.png", UriKind.Absolute));
                ImageButtonMax.FocusedImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Normal_enter.png", UriKind.Absolute));
                ImageButtonMax.PressedImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Normal_click.png", UriKind.Absolute));
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
                object gridReSize = this.Template.FindName("gridTemplate", this);
                if (gridReSize is System.Windows.Controls.Grid)
                {
                    Grid grid = gridReSize as Grid;
                    grid.Margin = new Thickness(3D);
                }

                ImageButtonMax.NormalImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Max_default.png", UriKind.Absolute));
                ImageButtonMax.FocusedImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Max_enter.png", UriKind.Absolute));
                ImageButtonMax.PressedImage = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/WindowMain_Max_click.png", UriKind.Absolute));
            }
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButtonMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is held, since it requires a pressed
            // left button; dragging anywhere on this grid moves the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        #endregion

        #region 自定义边框

        /// <summary>
        /// The hook needs the native handle, which exists once the source is initialized, so it is
        /// added here after the base call.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Hook WndProc.
            base.OnSourceInitialized(e);
            WindowMain_SourceInitialized(this, EventArgs.Empty);
        }

        private void WindowMain_SourceInitialized(object sender, EventArgs e)
        {
            // FromHwnd gives null when no HwndSource wraps the handle, and the hook is then not
            // added.
            var source = System.Windows.Interop.HwndSource.FromHwnd(
                  new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (source != null)
                source.AddHook(WndProc);
        }

        private const int cornerGripWidth = 3;//设置上下左右边缘鼠标拉伸区域为3个象素
        private const int edgeGripWidth = 2;//设置单方向,鼠标拉伸区域为2个象素
        /// <summary>
        /// Reused by each hit test to hold the cursor position in device-independent units; only
        /// WndProc writes it.
        /// </summary>
        private System.Windows.Point mousePoint;
        /// <summary>
        /// 窗口消息响应
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
            ref bool handled)
        {
            // Only WM_NCHITTEST is answered. Every other message returns zero with handled left
            // false, so WPF's default processing continues.
            switch (msg)
            {
                case WM_NCHITTEST:
                    // The window rectangle is inset 3 units on each side: left and top add 3, and
                    // the width and height lose 6, so the right edge is Left + ActualWidth − 3.
                    // For example, Left 100 and ActualWidth 800 give left 103 and a right edge at
                    // 897.
                    double bottomHeight = this.ActualHeight - cornerGripWidth * 2;
                    double rightWidth = this.ActualWidth - cornerGripWidth * 2;
                    double left = this.Left + 3;
                    double top = this.Top + 3;

                    // lParam carries screen coordinates in physical pixels, with X in the low 16
                    // bits and Y in the next 16 bits, each signed, so a monitor left of or above the
                    // primary gives negative values. Dividing by dpi/96 turns them into the
                    // device-independent units of Left and Top, so at 144 DPI a pixel X of 300
                    // becomes 200.
                    mousePoint.X = (short)(lParam.ToInt64() & 0xffff) / (_dpiX / 96);
                    mousePoint.Y = (short)((lParam.ToInt64() >> 16) & 0xffff) / (_dpiY / 96);

                    // Setting handled first means each return below hands its hit-test code to
                    // Windows. Corners are tested first with the 3-unit band, then each edge with
                    // 2 units. Differences past the inset edge go negative and still pass, so the
                    // 3-unit margin outside the inset rectangle also resizes. Example: Left 100,
                    // Top 50 and size 800×600 give left 103, top 53 and bottom 647; at X 105, Y
                    // 500 no corner matches, and X − left = 2 picks the left edge.
                    handled = true;
                    //____________________判断____左上角_______________________________
                    if (mousePoint.Y - top <= cornerGripWidth
                        && mousePoint.X - left <= cornerGripWidth)
                        return new IntPtr(13); //上左
                    //____________________判断____左下角_______________________________
                    if ((int)(bottomHeight + top - mousePoint.Y) <= cornerGripWidth
                        &&
                        mousePoint.X - (left) <= cornerGripWidth)
                        return new IntPtr(16); //下左
                    //____________________判断____右上角_______________________________
                    if ((int)(mousePoint.Y - top) <= cornerGripWidth
                        &&
                        (int)(rightWidth + left - mousePoint.X) <= cornerGripWidth)
                        return new IntPtr(14); //上右
                    //____________________判断____右下角_______________________________
                    if ((int)(rightWidth + left - mousePoint.X) <= cornerGripWidth
                        &&
                        (int)(bottomHeight + top - mousePoint.Y) <= cornerGripWidth)
                        return new IntPtr(17);//下右

                    //左
                    if ((int)(mousePoint.X - left) <= edgeGripWidth)
                        return new IntPtr(10);
                    //右
                    if ((int)(left + rightWidth - mousePoint.X) <= edgeGripWidth)
                        return new IntPtr(11);
                    //上
                    if ((int)(mousePoint.Y - top) <= edgeGripWidth)
                        return new IntPtr(12);
                    //下
                    if ((int)(top + bottomHeight - mousePoint.Y) <= edgeGripWidth)
                        return new IntPtr(15);

                    // No band matched, so handled goes back to false: WPF then ignores the
                    // returned value and the message gets default handling.
                    handled = false;
                    //其他
                    return new IntPtr(2);
            }
            return IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// 加载方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 窗体容器时使用
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // Graphics.FromHwnd with a zero handle measures the screen, so these are the
                // system DPI values WndProc uses from here on.
                _dpiX = g.DpiX;
                _dpiY = g.DpiY;
            }

            var contextMenu = this.borderAgentAvatar.ContextMenu;
            if (contextMenu != null)
            {
                var offset = contextMenu.HorizontalOffset;
                // Above 96 DPI, a positive horizontal offset on the avatar menu is reset to 0. A
                // zero or negative offset, or a 96 DPI screen, leaves the offset as set in the
                // layout.
                if (_dpiX > 96 && offset > 0)
                {
                    contextMenu.HorizontalOffset = 0;
                }
            }

            // Every load starts the agent in AUX; LoginBusinessLogic_OnLoginSuccess does the same
            // after a re-login.
            PresenceBusinessLogic.Instance.ChangeMyStatus(CCStatus.AUX);

            //最大高度是工作区域的高度 
            MaxHeight = SystemParameters.WorkArea.Height;

            // The handle exists at Loaded, so it can be captured here for the flash settings.
            _mainWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // cbSize is filled from Marshal.SizeOf of the struct itself after hwnd is set, and the
            // struct is then read through FLASHWinInfo.
            _flashinfo = new FLASHWINFO();
            //设置结构块的大小 
            _flashinfo.hwnd = _mainWindowHandle;
            //要闪烁的窗口的句柄 
            _flashinfo.cbSize = (UInt32)Marshal.SizeOf(_flashinfo);
            //结构的大小 
            _flashinfo.uCount = 0;
            //闪烁的次数 
            _flashinfo.dwTimeout = 0;//闪烁的频度也就是时间间隔, 0就是使用当前的默认设置

            // Chat is the content the constructor shows, so its button is marked selected to match
            // and its image is refreshed.
            ImageButtonChat.IsSelected = true;
            ImageButtonChat.RefreshBackImage();

            //取得坐席信息和工作状态
            AgentBusinessLogic.Instance.GetLoginAgentBaseInfo();
            // The loop below does none of these requests at runSeconds 0, so these immediate
            // calls, together with the notice refresh, cover the start.
            AgentBusinessLogic.Instance.GetLoginAgentWorkState();

            HttpBusinessLogic.Instance.RefreshNoticeFromServer();

            // A background thread does not keep the process alive; the loop itself never exits.
            Thread ts = new Thread(RefreshBaseInfoAndWorkState);
            ts.IsBackground = true;
            ts.Start();
        }

        //运行秒数
        private long runSeconds = 0;

        /// <summary>
        /// The loop ticks roughly once per second: each pass waits for RefreshUI through the
        /// synchronous Invoke and then sleeps 1000 ms, so runSeconds counts passes, not exact
        /// seconds. Multiples of 3 refresh work state and other multiples of 5 refresh base info,
        /// so at 15, 30 or 45 only work state is requested. Notices refresh every 120 passes, and
        /// RefreshUI gets true at 0 and on every 50th pass.
        /// </summary>
        private void RefreshBaseInfoAndWorkState()
        {
            while (true)
            {
                //每3秒刷新工作状态
                if (runSeconds > 0 && runSeconds % 3 == 0)
                {
                    AgentBusinessLogic.Instance.GetLoginAgentWorkState();
                }
                else if (runSeconds > 0 && runSeconds % 5 == 0)//每5秒刷新基础信息
                {
                    AgentBusinessLogic.Instance.GetLoginAgentBaseInfo();
                }

                //每2分钟刷新通知
                if (runSeconds > 0 && runSeconds % 120 == 0)
                {
                    HttpBusinessLogic.Instance.RefreshNoticeFromServer();
                }

                // Invoke blocks until the lambda runs, so it reads the same runSeconds this pass
                // tested, and the chat container is touched only on the UI thread.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    //每50秒
                    this.containerCalls.RefreshUI(runSeconds%50 == 0);
                }));
                Thread.Sleep(1000);
                runSeconds++;
            }
        }

        private void AgentBusinessLogic_OnObtainAgentBaseInfoResult(object sender, EventArgs e)
        {
            // The name is read from CCAccount, not from the event args. Invoke runs the label
            // change on the window's thread and blocks the raiser until it is done; the label
            // reads as Name-Jobno.
            if (CCAccount.Instance.BaseInfo != null)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    textBlockClientName.Text = string.Format("{0}-{1}", CCAccount.Instance.BaseInfo.Name, CCAccount.Instance.BaseInfo.Jobno);
                }));
            }
        }

        private void AgentBusinessLogic_OnObtainAgentWorkStateResult(object sender, EventArgs e)
        {
            // The work-state display is rebuilt on the window's thread, and only when a work state
            // is present; ShowWorkState also needs the base info.
            if (CCAccount.Instance.WorkState != null)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowWorkState();
                }));
            }
        }

        /// <summary>
        /// 展示工作状态
        /// </summary>
        private void ShowWorkState()
        {
            // Both the base info and the work state must be present, or the block is emptied. The
            // total is Worktime + Awaytime + Offlinetime taken as seconds and printed unpadded
            // from the hour, minute and second parts: 3725 gives 1:2:5. Days are dropped from the
            // hours, so 90000 gives 1:0:0.
            if (CCAccount.Instance.BaseInfo != null && CCAccount.Instance.WorkState != null)
            {
                textBlockWorkState.Inlines.Clear();

                TimeSpan current = new TimeSpan(0, 0,
                                                CCAccount.Instance.WorkState.Worktime + CCAccount.Instance.WorkState.Awaytime + CCAccount.Instance.WorkState.Offlinetime);
                string currentStr = string.Format("{0}:{1}:{2}", current.Hours, current.Minutes, current.Seconds);

                // Away and offline time are each split by 60 into two unpadded numbers: 125 gives
                // 2:5.
                string awayStr = string.Format("{0}:{1}", CCAccount.Instance.WorkState.Awaytime / 60,
                                               CCAccount.Instance.WorkState.Awaytime % 60);
                string offlineStr = string.Format("{0}:{1}", CCAccount.Instance.WorkState.Offlinetime / 60,
                                               CCAccount.Instance.WorkState.Offlinetime % 60);

                string headText = string.Format("公司名：示例公司，服务号：电子申报，工号：{0}，姓名：{1}，状态：",
                    CCAccount.Instance.BaseInfo.Jobno, CCAccount.Instance.BaseInfo.Name);
                this.textBlockWorkState.Inlines.Add(headText);

                // The current state's description goes in as a separate red Run between the header
                // and the counts, so the block is rebuilt from Inlines on each refresh after the
                // Clear above.
                Run runStateValue = new Run(CCAgent.GetStatusDescribe(CCAccount.Instance.WorkState.CurrState));
                runStateValue.Foreground = System.Windows.Media.Brushes.Red;
                this.textBlockWorkState.Inlines.Add(runStateValue);
                string countsText = string.Format(
                    "，通话数：{0}，消息数：{1}，总时：{2}，隐身：{3}，离线：{4}，超时：{5}，未接：{6}，重入数：{7}，接听数：{8}",
                    CCAccount.Instance.WorkState.CurrCalls, CCAccount.Instance.WorkState.Msgs,
                    currentStr,
                    awayStr, offlineStr, CCAccount.Instance.WorkState.TimeoutCount,
                    CCAccount.Instance.WorkState.MissedCalls,
                    CCAccount.Instance.WorkState.ReconnectCount, CCAccount.Instance.WorkState.Calls
                    );
                this.textBlockWorkState.Inlines.Add(countsText);
            }
            else
            {
                textBlockWorkState.Inlines.Clear();
                // Clear followed by an empty Text leaves the block blank until both values are
                // present again.
                textBlockWorkState.Text = string.Empty;
            }
        }

        /// <summary>
        /// 异地登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoginBusinessLogic_OnOffsiteLogin(object sender, EventArgs e)
        {
            // This runs on the UI thread and blocks the raiser until the dialog is answered.
            // Either answer closes the window, which logs out through Window_Closing; a true
            // result then starts a new process from this executable. A null result counts as no.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                var dialog = new CSConfirmDialog { Owner = this };
                var dResult = dialog.ShowDialog();
                if (dResult!=null &&(bool)dResult)
                {
                    //进行重新登录

                    //关闭当前窗口
                    this.Close();

                    // Closing runs inside Close, so logout has already happened when the new
                    // instance starts.
                    Process.Start(System.Windows.Forms.Application.ExecutablePath);
                }
                else
                {
                    //关闭当前窗口
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// ACD服务器异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoginBusinessLogic_OnAcdServerOver(object sender, EventArgs e)
        {
            // Clears the chat container's calls, shows the reconnect warning in the AUX colour,
            // then logs in again with the stored staff JID, password and portal JID. Success hides
            // the warning and sets AUX; failure retries through LoginBusinessLogic_OnLoginFailed.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.containerCalls.ClearCalls();
                textBlockWarnInfo.Text = "服务器异常，正在重新登录...";
                stackPanelWarn.Visibility = System.Windows.Visibility.Visible;
                //设置状态栏背景色
                borderStatus.Background = new SolidColorBrush(Color.FromRgb(243, 145, 17));
                //重新登录
                LoginBusinessLogic.Instance.Login(CCAccount.Instance.StaffJid, CCAccount.Instance.Password,
                                              CCAccount.Instance.PortalJid);
            }));
        }

        /// <summary>
        /// 登录成功
        /// </summary>
        /// <param name="dataLoginSuccess"></param>
        void LoginBusinessLogic_OnLoginSuccess(CCLoginSuccess dataLoginSuccess)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Clears and hides the warning left by a failure or a server loss, then puts the
                // agent back in AUX.
                textBlockWarnInfo.Text = string.Empty;
                stackPanelWarn.Visibility = System.Windows.Visibility.Hidden;
                PresenceBusinessLogic.Instance.ChangeMyStatus(CCStatus.AUX);
            }));
        }

        /// <summary>
        /// 登录失败
        /// </summary>
        /// <param name="dataLoginFailed"></param>
        void LoginBusinessLogic_OnLoginFailed(CCLoginFailed dataLoginFailed)
        {
            // Each failure waits 2 seconds on the notifying thread, not the UI thread, and starts
            // another login, and its failure comes back here, so attempts repeat for as long as
            // login keeps failing.
            Thread.Sleep(2000);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                textBlockWarnInfo.Text = "登录失败、正在重新尝试登录...";
                //重新登录
                LoginBusinessLogic.Instance.Login(CCAccount.Instance.StaffJid, CCAccount.Instance.Password,
                                              CCAccount.Instance.PortalJid);
            }));
        }

        #region 隐藏/展开通讯录
        
        /// <summary>
        /// 记录收起之前的宽度
        /// </summary>
        private double beforeHiddeWidth = 350D;

        /// <summary>
        /// Records the open width before collapsing so the reopen animation has a target, then
        /// disables this button until a reopen finishes. The single timer is created lazily and
        /// shared with buttonOpen_Click.
        /// </summary>
        private void buttonHidden_Click(object sender, RoutedEventArgs e)
        {
            beforeHiddeWidth = gridContent.ColumnDefinitions[2].ActualWidth;
            this.buttonHidden.IsEnabled = false;
            if (this.contactsAreaTimer == null)
            {
                this.contactsAreaTimer = new DispatcherTimer(DispatcherPriority.Normal);
                // With a 10 ms interval and a 10-unit step per tick, collapsing from 350 takes
                // about 35 ticks.
                this.contactsAreaTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                this.contactsAreaTimer.Tick += contactsAreaTimer_Tick;
            }
            this.contactsAreaTimer.Start();
        }

        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            // Restores the splitter border and gridTool.Children[2] before widening starts,
            // reversing what the end of the collapse hid. The timer's direction comes from
            // assistAreaIsShow, not from which button started it.
            this.buttonOpen.Visibility = System.Windows.Visibility.Hidden;
            this.buttonHidden.Visibility = System.Windows.Visibility.Visible;
            this.gridSplitterAssist.BorderThickness = new Thickness(2D, 0D, 2D, 0D);
            this.gridTool.Children[2].Visibility = System.Windows.Visibility.Visible;
            this.buttonOpen.IsEnabled = false;
            if (this.contactsAreaTimer == null)
            {
                this.contactsAreaTimer = new DispatcherTimer(DispatcherPriority.Normal);
                this.contactsAreaTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                this.contactsAreaTimer.Tick += contactsAreaTimer_Tick;
            }
            this.contactsAreaTimer.Start();
        }

        /// <summary>
        /// Shared between collapse and expand, and created on first use by either button.
        /// </summary>
        DispatcherTimer contactsAreaTimer;

        /// <summary>
        /// 隐藏联系人
        /// </summary>
        private bool assistAreaIsShow = true;

        /// <summary>
        /// Moves column 2 one step per tick in the direction set by assistAreaIsShow, and stops the
        /// timer and flips that flag when the end is reached.
        /// </summary>
        void contactsAreaTimer_Tick(object sender, EventArgs e)
        {
            //右边内容区域宽度
            double rightContentWidth = gridContent.ColumnDefinitions[2].ActualWidth;
            if (assistAreaIsShow)
            {
                // Collapse example with MinWidth 0: 350, 340 … 10, then 0 falls below 10 and is
                // set to MinWidth 0, which matches, so the end step runs. With MinWidth 13, a
                // width set to 10 is held at an actual width of 13; the next tick gives 3, which
                // is set to 13, and the end step runs.
                if (rightContentWidth >= gridContent.ColumnDefinitions[2].MinWidth)
                {
                    rightContentWidth -= 10;
                    if (rightContentWidth < 10)
                    {
                        rightContentWidth = gridContent.ColumnDefinitions[2].MinWidth;
                    }

                    //右边内容区域宽度改变
                    gridContent.ColumnDefinitions[2].Width = new GridLength(rightContentWidth);

                    //当GridSplitter最小化的时候同时也隐藏右边的GridSplitter
                    if (rightContentWidth == gridContent.ColumnDefinitions[2].MinWidth)
                    {
                        this.buttonOpen.Visibility = System.Windows.Visibility.Visible;
                        this.buttonHidden.Visibility = System.Windows.Visibility.Hidden;
                        this.gridSplitterAssist.BorderThickness = new Thickness(0D, 0D, 0D, 0D);
                        this.gridTool.Children[2].Visibility = System.Windows.Visibility.Hidden;
                        this.contactsAreaTimer.Stop();
                        this.buttonOpen.IsEnabled = true;
                        assistAreaIsShow = false;
                        this.buttonOpen.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                }
            }
            else
            {
                // Expand example from 13 to 350: 23, 33 … 343, then 353 is clamped to 350, which
                // equals beforeHiddeWidth and stops the timer.
                if (rightContentWidth < beforeHiddeWidth)
                {
                    rightContentWidth += 10;
                    if (rightContentWidth > beforeHiddeWidth)
                    {
                        rightContentWidth = beforeHiddeWidth;
                    }

                    gridContent.ColumnDefinitions[2].Width = new GridLength(rightContentWidth);
                    if (rightContentWidth == beforeHiddeWidth)
                    {
                        this.contactsAreaTimer.Stop();
                        assistAreaIsShow = true;
                        this.buttonHidden.IsEnabled = true;
                        this.buttonHidden.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 窗体抖动
        /// </summary>    
        public void ShakeScreen()
        {
            #region 窗体抖动

            // The start position is captured on the calling thread before the worker starts and is
            // restored at the end, so the random steps do not leave the window displaced.
            double recordx = this.Left;
            double recordy = this.Top;
            Thread shakeThread = new Thread(new ThreadStart(() =>
            {
                Random rd = new Random();
                // 30 steps 50 ms apart take about 1.5 seconds. Each step moves 4 units on each
                // axis, right or down when Next(10) is even and left or up when it is odd.
                for (int i = 0; i < 30; i++)
                {
                    int rdx = rd.Next(10);
                    int rdy = rd.Next(10);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (rdx % 2 == 0)
                        {
                            this.Left += 4;
                        }
                        else
                        {
                            this.Left -= 4;
                        }
                        if (rdy % 2 == 0)
                        {
                            this.Top += 4;
                        }
                        else
                        {
                            this.Top -= 4;
                        }
                    }));

                    Thread.Sleep(50);
                }
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.Left = recordx;
                    this.Top = recordy;
                }));
            }));
            // As a background thread it does not hold the process open if the app exits mid-shake.
            shakeThread.IsBackground = true;
            shakeThread.Start();

            #endregion
        }

        /// <summary>
        /// 设置系统快捷键
        /// </summary>
        private void ChangeSystemHotKey()
        {
            //截屏
            this.InputBindings[0].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.ScreenshotsShortcutKey);

            //发送文件
            this.InputBindings[1].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.SendFileShortcutKey);

            //选择表情
            this.InputBindings[2].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.EmotionShortcutKey);

            //智能服务
            this.InputBindings[3].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.ZnfzShotcutKey);

            //常用语仅限
            this.InputBindings[4].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.CyyShotcutKey);

            //历史信息
            this.InputBindings[5].Gesture = this.GetFunctionShortcutKey(CCAccount.Instance.SysSetting.LsxxShotcutKey);
        }

        /// <summary>
        /// 获取功能快捷键
        /// </summary>
        /// <param name="shortcutKey"></param>
        /// <returns></returns>
        private KeyGesture GetFunctionShortcutKey(string shortcutKey)
        {
            // Parses a setting such as "Ctrl + Shift + S" into a gesture. Spaces are removed, the
            // part after the last '+' becomes the Key, and every earlier part becomes a modifier
            // ORed into one value, so the example gives Control|Shift with S.
            KeyGesture keyGesture = null;
            try
            {
                Key key = Key.None;
                ModifierKeys[] modifierKeys = null;
                if (!string.IsNullOrEmpty(shortcutKey))
                {
                    // Removing spaces lets "Ctrl + S" parse. A value made only of spaces becomes
                    // empty and falls through to a Key.None gesture.
                    shortcutKey = shortcutKey.Replace(" ", "");
                    if (!string.IsNullOrEmpty(shortcutKey))
                    {
                        if (shortcutKey.Contains("+"))
                        {
                            string[] collections = shortcutKey.Split('+');
                            // Enum.Parse is case-sensitive here, so names must match the Key and
                            // ModifierKeys members exactly, and a trailing '+' leaves an empty
                            // last part that fails to parse.
                            key = (Key)Enum.Parse(typeof(Key), collections[collections.Length - 1]);
                            modifierKeys = new ModifierKeys[collections.Length - 1];
                            for (int i = 0; i < collections.Length - 1; i++)
                            {
                                string item = collections[i];
                                // Ctrl is mapped to Control, the ModifierKeys member name; names
                                // such as Shift and Alt already match.
                                if ("Ctrl".Equals(item))
                                {
                                    item = "Control";
                                }
                                modifierKeys[i] = (ModifierKeys)Enum.Parse(typeof(ModifierKeys), item);
                            }
                        }
                        else
                        {
                            // A single part is a bare key such as F5; 无 maps to Key.None, the same
                            // as an empty setting.
                            if ("无".Equals(shortcutKey))
                            {
                                key = Key.None;
                            }
                            else
                            {
                                key = (Key)Enum.Parse(typeof(Key), shortcutKey);
                            }
                        }
                    }
                }

                // Null or empty modifiers mean a bare key with no modifier.
                if (modifierKeys == null || modifierKeys.Length == 0)
                {
                    keyGesture = new KeyGesture(key);
                }
                else
                {
                    ModifierKeys modifier = ModifierKeys.None;
                    foreach (ModifierKeys modifierKey in modifierKeys)
                    {
                        modifier = modifier | modifierKey;
                    }
                    keyGesture = new KeyGesture(key, modifier);
                }
            }
            catch (Exception)
            {
                keyGesture = new KeyGesture(Key.None);
            }
            
            // An unknown name, or a combination KeyGesture refuses, ends in the catch, which gives
            // the Key.None gesture that "无" gives, so the binding is left without a shortcut.
            return keyGesture;
        }

        /// <summary>
        /// 系统热键变更事件监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ApplicationEventRouter_OnSystemShortcutKeyChanged(object sender, EventArgs e)
        {
            //从新设置系统热键
            ChangeSystemHotKey();
        }

        //截屏
        void ExcuteCutScreenAction(object sender, ExecutedRoutedEventArgs e)
        {
            // The command handlers from here on only forward to the chat container or
            // ControlAddFunction; ChangeSystemHotKey sets the gestures on the first six input
            // bindings by position.
            this.containerCalls.WhenExcuteCutScreenShortcutKey();
        }

        //发送文件
        void ExcuteSendFileAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSendFileShortcutKey();
        }

        //打开表情窗口
        void ExcuteSelectEmotionAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectEmotionShortcutKey();
        }

        //选中首位的聊天对象
        void ExcuteSelectFirstChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            // The chat selectors pass 1-based positions: the first chat is 1 and the ninth is 9.
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(1);
        }

        //选中第二位的聊天对象
        void ExcuteSelectSecondChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(2);
        }

        //选中第三位的聊天对象
        void ExcuteSelectThirdChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(3);
        }

        //选中第四位的聊天对象
        void ExcuteSelectFourthChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(4);
        }

        //选中第五位的聊天对象
        void ExcuteSelectFifthChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(5);
        }

        //选中第六位的聊天对象
        void ExcuteSelectSixthChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(6);
        }

        //选中第七位的聊天对象
        void ExcuteSelectSeventhChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(7);
        }

        //选中第八位的聊天对象
        void ExcuteSelectEighthChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(8);
        }

        //选中第九位的聊天对象
        void ExcuteSelectNinthChatorAction(object sender, ExecutedRoutedEventArgs e)
        {
            this.containerCalls.WhenExcuteSelectOneChatorShortcutKey(9);
        }

        //显示知识库
        void ExcuteShowKnowledgebaseAction(object sender, ExecutedRoutedEventArgs e)
        {
            ControlAddFunction.Instance.WhenExcuteShowKnowledgebaseShortcutKey();
        }

        //显示常用信息库
        void ExcuteShowCommonInfoAction(object sender, ExecutedRoutedEventArgs e)
        {
            ControlAddFunction.Instance.WhenExcuteShowCommonInfoShortcutKey();
        }

        //显示历史聊天信息库
        void ExcuteShowChatHistoryAction(object sender, ExecutedRoutedEventArgs e)
        {
            ControlAddFunction.Instance.WhenExcuteShowChatHistoryShortcutKey();
        }

        /// <summary>
        /// 系统设置菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemXTSZ_Click(object sender, RoutedEventArgs e)
        {
            // Opened modeless and with no owner, so each click creates another settings window.
            WindowSetting window = new WindowSetting();
            window.Show();
        }

        /// <summary>
        /// 托盘图标单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            // A click restores a minimized window before activating it; otherwise it only
            // activates the window.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.Activate();
            }
            else
            {
                this.Activate();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the right column so the first column's width and the middle column's minimum
            // still fit. For example, a 1000-unit grid with a 60-unit first column and a 300-unit
            // middle minimum gives a cap of 640.
            this.gridContent.ColumnDefinitions[2].MaxWidth = this.gridContent.ActualWidth - this.gridContent.ColumnDefinitions[0].Width.Value -
                                                             this.gridContent.ColumnDefinitions[1].MinWidth;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Each activation of the main window is passed on to the chat container.
            this.containerCalls.WhenMainWindowActivated();
        }
    }
}
