/*
 * Shows one of two settings panels inside a single border, switching between a shortcut-key panel
 * and a ring-remind panel when the matching entry is clicked. Each panel is created on first
 * access and then reused, so switching back shows the same instance. Each click handler moves the
 * selection marker and foreground brush between the entries before swapping the panel. The title
 * grid drags the window, and two image buttons minimise or close it.
 */
using AlreVik.App.Settings;
using Client.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlreVik.App
{
    /// <summary>
    /// WindowSetting.xaml 的交互逻辑
    /// </summary>
    public partial class WindowSetting : Window
    {
        #region 变量
        ControlShortcutKeySetting ucShortcutKeySetting;
        /// <summary>
        /// Creates the panel only on first read and returns that same instance afterwards, so its
        /// contents are kept across switches.
        /// </summary>
        ControlShortcutKeySetting UcShortcutKeySetting
        {
            get
            {
                if (ucShortcutKeySetting == null)
                {
                    ucShortcutKeySetting = new ControlShortcutKeySetting();
                }

                return ucShortcutKeySetting;
            }
        }

        ControlRingRemindSetting ucRingRemindSetting;
        /// <summary>
        /// Same lazy creation as the shortcut-key panel, reused on every later switch.
        /// </summary>
        ControlRingRemindSetting UcRingRemindSetting
        {
            get
            {
                if (ucRingRemindSetting == null)
                {
                    ucRingRemindSetting = new ControlRingRemindSetting();
                }

                return ucRingRemindSetting;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造
        /// </summary>
        public WindowSetting()
        {
            // Must run before borderSetting is used, because that element is created here.
            InitializeComponent();

            //设置border中content为快捷键设置界面
            borderSetting.Child = UcShortcutKeySetting;
        }
        #endregion

        #region 方法

        private void borderShortcutKey_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Skips everything when this panel is already shown. A repeat click would otherwise
            // copy the grey brush onto this entry and leave both entries grey.
            if (borderSetting.Child is ControlShortcutKeySetting == false)
            {
                // Only the right edge gets a 1-unit line, marking the selected entry. The other
                // entry's border is cleared below.
                borderShortcutKey.BorderThickness = new Thickness(0, 0, 1, 0);
                // Copy the highlight brush from the other entry before it is overwritten with
                // grey. Reversing these steps would leave both entries grey.
                textBlockShortcutKey.Foreground = textBlockRingRemind.Foreground;

                borderRingRemind.BorderThickness = new Thickness(0);
                textBlockRingRemind.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));

                borderSetting.Child = UcShortcutKeySetting;
            }
        }

        private void borderRingRemind_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (borderSetting.Child is ControlRingRemindSetting == false)
            {
                borderRingRemind.BorderThickness = new Thickness(0, 0, 1, 0);
                // This must run before the shortcut-key brush is replaced. Otherwise the
                // highlight colour is lost.
                textBlockRingRemind.Foreground = textBlockShortcutKey.Foreground;

                borderShortcutKey.BorderThickness = new Thickness(0);
                textBlockShortcutKey.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));

                borderSetting.Child = UcRingRemindSetting;
            }
        }

        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws when the left button is not down, so it is only called while it is
            // pressed, and any exception it raises is ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    this.DragMove();
                }
                catch
                {
                }
            }
        }

        private void ImageButtonMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ImageButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
