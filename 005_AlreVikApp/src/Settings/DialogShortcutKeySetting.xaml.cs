/*
 * A modal dialog that records a new key combination for one shortcut setting. A window-level key
 * handler turns each key press into a text such as "Ctrl + Shift + A" and shows it. It then checks
 * that text through reflection against every other shortcut property of the account's settings,
 * and disables Confirm on a clash. The caller reads GetNewShortcutKey once the dialog returns
 * true.
 */
using AlreVik.BusinessLogic;
using Client.Controls;
using AlreVik.Data;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlreVik.App.Settings
{
    /// <summary>
    /// DialogShortcutKeySetting.xaml 的交互逻辑
    /// </summary>
    public partial class DialogShortcutKeySetting : Window
    {
        /// <summary>
        /// Name of the settings property being edited. The clash check skips it, so entering the
        /// current key again is not treated as a clash.
        /// </summary>
        string shortcutKeyName = string.Empty;
        public DialogShortcutKeySetting(string shortcutKey,string shortcutKeyName)
        {
            #region 实现
            InitializeComponent();
            textBlockShortcutKey.Text = shortcutKey;
            this.shortcutKeyName = shortcutKeyName;
            // Registered with handledEventsToo set to true, so the handler still sees keys that a
            // child control has already marked handled.
            this.AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(Window_PreviewKeyDown), true);
            #endregion
        }
        /// <summary>
        /// Holds the last recorded text, or the text passed to the constructor if no key was
        /// pressed.
        /// </summary>
        public string GetNewShortcutKey
        {
            get 
            {
                return textBlockShortcutKey.Text;
            }
        }
      
        private void buttonConfirm_Click(object sender, RoutedEventArgs e)
        {
            #region 实现
            DialogResult = true;
            #endregion
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            #region 实现
            DialogResult = false;
            #endregion
        }

        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            #region 实现
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws if the left button is no longer pressed when it starts; such
                // failures are ignored.
                try
                {
                    DragMove();
                }
                catch
                {
                }
            }
            #endregion
        }

        #region OnPreviewKeyDown行为
        /// <summary>
        /// Turns each key press into the shortcut text. For example, Ctrl, Shift and A held
        /// together give "Ctrl + Shift + A".
        /// </summary>
        void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            #region 禁用快捷键
            //禁用单独的Ctrl、Alt、Shift
            if (e.Key == Key.LeftCtrl
                || e.Key == Key.RightCtrl
                || e.Key == Key.LeftAlt
                || e.Key == Key.RightAlt
                || e.Key == Key.LeftShift
                || e.Key == Key.RightShift)
            {
                // A bare modifier is swallowed without changing the text, so the user can keep
                // holding it and then press the main key.
                e.Handled = true;
                return;
            }
                    //禁用菜单
            else if (e.Key == Key.System)
            {
                if (e.SystemKey == Key.LeftCtrl
                    || e.SystemKey == Key.RightCtrl
                    || e.SystemKey == Key.LeftAlt
                    || e.SystemKey == Key.RightAlt
                    || e.SystemKey == Key.LeftShift
                    || e.SystemKey == Key.RightShift)
                {
                    e.Handled = true;
                    return;
                }
            }
            #endregion
            // Modifiers are read from the keyboard state at the time of the press, not taken from
            // the event.
            ModifierKeys controlKeys = Keyboard.Modifiers;
            #region 键值相加
            bool hasControl = (controlKeys & ModifierKeys.Control) == ModifierKeys.Control;
            bool hasAlt = (controlKeys & ModifierKeys.Alt) == ModifierKeys.Alt;
            bool hasShift = (controlKeys & ModifierKeys.Shift) == ModifierKeys.Shift;

            // Modifiers are appended in a fixed order of Ctrl, Alt, Shift, joined by " + ".
            String keyValue = String.Empty;
            if (hasControl)
                keyValue += "Ctrl";
            if (hasAlt)
                keyValue = String.IsNullOrEmpty(keyValue) ? "Alt" : keyValue + " + Alt";
            if (hasShift)
                keyValue = String.IsNullOrEmpty(keyValue) ? "Shift" : keyValue + " + Shift";
            #endregion

            #region +Alt
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example Alt plus F yields "Alt + F".
            if (e.Key == Key.System && e.SystemKey != Key.System)
            {
                String tempKeyValue = e.SystemKey.ToString("G");
                //Win键和数字不能做值
                if ((e.SystemKey >= Key.D0 && e.SystemKey <= Key.D9)
                    || tempKeyValue.StartsWith("NumPad")
                    || e.SystemKey == Key.LWin || e.SystemKey == Key.RWin)
                {
                    // This placeholder marks a key that cannot be used as a shortcut. It is shown
                    // as is and skips the clash check.
                    keyValue = "无";
                }
                else
                {
                    keyValue = String.IsNullOrEmpty(keyValue) ? tempKeyValue : keyValue + " + " + tempKeyValue;
                }
            }
            #endregion
            #region +非Alt
            else
            {
                String tempKeyValue = e.Key.ToString("G");
                //Win键和数字不能做值
                if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                    || tempKeyValue.StartsWith("NumPad")
                    || e.Key == Key.LWin || e.Key == Key.RWin
                    || tempKeyValue.StartsWith("ImeProcessed"))
                {
                    keyValue = "无";
                }
                else
                {
                    keyValue = String.IsNullOrEmpty(keyValue) ? tempKeyValue : keyValue + " + " + tempKeyValue;
                }
            }
            #endregion
            // Enter, with or without Ctrl, confirms the dialog instead of being recorded, so
            // neither can ever be saved as a shortcut; while a clash keeps Confirm disabled it
            // confirms nothing and the warning stays.
            if ("Enter" == keyValue|| "Return" == keyValue || "Ctrl + Enter" == keyValue || "Ctrl + Return" == keyValue)
            {
                if (buttonConfirm.IsEnabled)
                {
                    DialogResult = true;
                }
                e.Handled = true;
                return;
            }
            // Each other key press starts a new check, so any earlier clash warning and disabled
            // Confirm are reset.
            textBlockWarnInfo.Text = string.Empty;
            buttonConfirm.IsEnabled = true;
            #region 组合键存在冲突
            if (keyValue != "无")
            {
                var sysSetting = CCAccount.Instance.SysSetting;
                // Every public property of CCUseSysrSetting is treated as a shortcut, and its
                // ToString value is compared with the new text. The first match stops the loop.
                PropertyInfo[] properties = typeof(CCUseSysrSetting).GetProperties();
                string currentKey;
                foreach (PropertyInfo p in properties)
                {
                    if (p.Name != shortcutKeyName)
                    {
                        currentKey = p.GetValue(sysSetting, null).ToString();
                        if (keyValue.Equals(currentKey))
                        {
                            textBlockWarnInfo.Text = "该快捷键与软件其他快捷键冲突，请重新设置。";
                            buttonConfirm.IsEnabled = false;
                            break;
                        }
                    }
                }
            }
            #endregion
            // The text is shown even when it clashes, so the user sees what was pressed next to
            // the warning.
            textBlockShortcutKey.Text = keyValue;
            e.Handled = true;
        }
        #endregion

    }
}
