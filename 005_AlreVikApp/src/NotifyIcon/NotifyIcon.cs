/*
 * Wraps a Windows Forms tray icon in an invisible WPF element so it can be declared in XAML. The
 * tray icon becomes visible when the element is initialized. Once loaded, the element hooks its
 * window's Closed event, and Dispose removes the icon when that window closes. Mouse-downs on the
 * Forms icon are turned into WPF actions: a bubbling routed event or the element's own
 * ContextMenu.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace AlreVik.App.NotifyIcon
{
    /// <summary>
    /// 系统托盘图标：placed in a window's XAML, shown while that window lives. A left click raises
    /// TrayLeftMouseDown, a right click opens ContextMenu at the mouse.
    /// </summary>
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayLeftMouseDownEvent = EventManager.RegisterRoutedEvent(
            "TrayLeftMouseDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private Uri icon;

        public NotifyIcon()
        {
            // Collapsed so the element takes no layout space; only the tray icon is seen.
            Visibility = Visibility.Collapsed;
            notifyIcon.MouseDown += notifyIcon_MouseDown;
            Loaded += NotifyIcon_Loaded;
        }

        public event RoutedEventHandler TrayLeftMouseDown
        {
            add { AddHandler(TrayLeftMouseDownEvent, value); }
            remove { RemoveHandler(TrayLeftMouseDownEvent, value); }
        }

        /// <summary>
        /// 图标（.ico 的 pack URI）
        /// </summary>
        public Uri Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                // The icon is built from the resource stream as soon as the URI is set, and the
                // using block then closes the stream.
                using (var stream = Application.GetResourceStream(value).Stream)
                {
                    notifyIcon.Icon = new System.Drawing.Icon(stream);
                }
            }
        }

        /// <summary>
        /// 鼠标停留时的提示文字
        /// </summary>
        public string Text
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            notifyIcon.Visible = true;
        }

        private void NotifyIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // The icon leaves the tray with its window.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // Removing before adding keeps the window from getting the handler twice when
                // Loaded fires more than once.
                window.Closed -= Window_Closed;
                window.Closed += Window_Closed;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Dispose();
        }

        private void notifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(TrayLeftMouseDownEvent, this));
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                // MousePoint places the menu at the cursor rather than at the collapsed element.
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu must be the foreground window, or a click elsewhere does not close it.
                HwndSource source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
                if (source != null)
                {
                    SetForegroundWindow(source.Handle);
                }
            }
        }

        /// <summary>
        /// 移除托盘图标
        /// </summary>
        public void Dispose()
        {
            // Hiding first takes the icon out of the tray before the Forms object is released.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
