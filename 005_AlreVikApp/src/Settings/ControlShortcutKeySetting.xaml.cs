/*
 * Shows the signed-in account's shortcut key settings and lets the user change them: one button
 * per setting, plus a combo box for the send key. Each change is written into the shared
 * CCAccount.Instance.SysSetting object, and the whole object is then saved through
 * UserSysSettingDao. On success ApplicationEventRouter.SystemShortcutKeyChanged is raised; on
 * failure the in-memory value is put back. The constructor fills the controls before attaching the
 * combo box handler, and the reset handler detaches it around its own change, so neither triggers
 * a separate save.
 */
using System;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.DatabaseDao;
using System.Windows;
using System.Windows.Controls;

namespace AlreVik.App.Settings
{
    /// <summary>
    /// 快捷键设置子界面
    /// </summary>
    public partial class ControlShortcutKeySetting : UserControl
    {
        /// <summary>
        /// Reference taken in the constructor for the initial display only; the handlers go through
        /// CCAccount.Instance.SysSetting directly.
        /// </summary>
        private CCUseSysrSetting _sysSetting;

        //constructor
        #region ControlShortcutKeySetting()
        public ControlShortcutKeySetting()
        {
            InitializeComponent();

            _sysSetting = CCAccount.Instance.SysSetting;
            // Only the exact string "Enter" selects the first item; any other stored value,
            // including null, shows the second.
            if ("Enter".Equals(_sysSetting.SendShortcutKey))
            {
                comboBoxSendShortcutKey.SelectedIndex = 0;
            }
            else
            {
                comboBoxSendShortcutKey.SelectedIndex = 1;
            }
            buttonEmotionShortcutKey.Content = _sysSetting.EmotionShortcutKey;
            buttonFileShortcutKey.Content = _sysSetting.SendFileShortcutKey;
            buttonScreenShotShortcutKey.Content = _sysSetting.ScreenshotsShortcutKey;
            buttonCyyShortcutKey.Content = _sysSetting.CyyShotcutKey;
            buttonZnfzShortcutKey.Content = _sysSetting.ZnfzShotcutKey;
            buttonLsxxShortcutKey.Content = _sysSetting.LsxxShotcutKey;
            buttonSwitchChatorShortcutKey.Content = _sysSetting.SwitchChatorShotcutKey;
            // Attached after SelectedIndex is set, so the initial selection neither saves the
            // setting nor raises the changed event.
            comboBoxSendShortcutKey.SelectionChanged += new SelectionChangedEventHandler(comboBoxSendShortcutKey_SelectionChanged);
        }
        #endregion
        #region comboBoxSendShortcutKey_SelectionChanged
        void comboBoxSendShortcutKey_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Kept so a failed save can restore the previous value; in that case the combo box
            // itself keeps the new selection.
            string lastKey = CCAccount.Instance.SysSetting.SendShortcutKey;
            // Index 0 maps to "Enter" and any other index to "Ctrl + Enter", the same mapping the
            // constructor reads back.
            if (comboBoxSendShortcutKey.SelectedIndex == 0)
            {
                CCAccount.Instance.SysSetting.SendShortcutKey = "Enter";
            }
            else
            {
                CCAccount.Instance.SysSetting.SendShortcutKey = "Ctrl + Enter";
            }
            if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
            {
                ApplicationEventRouter.SystemShortcutKeyChanged();
            }
            else
            {
                CCAccount.Instance.SysSetting.SendShortcutKey = lastKey;
            }
        }
        #endregion

        #region buttonEmotionShortcutKey_Click

        private void buttonEmotionShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            // The second argument names the setting being edited, and the current button text is
            // passed as the starting key.
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonEmotionShortcutKey.Content.ToString(), "EmotionShortcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            // Disabled while the modal dialog is open and re-enabled after it closes, whatever the
            // dialog result.
            buttonEmotionShortcutKey.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                // Saving is skipped when the dialog returns the key already shown, so an unchanged
                // key causes no database write and no event.
                if (!buttonEmotionShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    // The new key is set on the shared settings object before saving because
                    // UpdateUserSetting persists that whole object. On failure the old key is
                    // restored so memory matches what was stored, and the button keeps its old
                    // text.
                    string oldKey = CCAccount.Instance.SysSetting.EmotionShortcutKey;
                    CCAccount.Instance.SysSetting.EmotionShortcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonEmotionShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        CCAccount.Instance.SysSetting.EmotionShortcutKey = oldKey;
                    }

                }
            }
            buttonEmotionShortcutKey.IsEnabled = true;
        }

        #endregion
        #region buttonFileShortcutKey_Click

        private void buttonFileShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog, compare, save and rollback steps as the emotion key handler, applied to
            // SendFileShortcutKey.
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonFileShortcutKey.Content.ToString(), "SendFileShortcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            buttonFileShortcutKey.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                // Compares the dialog result with the button text, which each successful save in
                // this control keeps equal to the stored setting.
                if (!buttonFileShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    string oldKey = CCAccount.Instance.SysSetting.SendFileShortcutKey;
                    CCAccount.Instance.SysSetting.SendFileShortcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonFileShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        CCAccount.Instance.SysSetting.SendFileShortcutKey = oldKey;
                    }
                }
            }
            buttonFileShortcutKey.IsEnabled = true;
        }

        #endregion
        #region buttonScreenShotShortcutKey_Click

        private void buttonScreenShotShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonScreenShotShortcutKey.Content.ToString(), "ScreenshotsShortcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            buttonScreenShotShortcutKey.IsEnabled = false;
            // A cancelled dialog, where ShowDialog returns false or null, leaves both the setting
            // and the button untouched.
            if (dialog.ShowDialog() == true)
            {
                if (!buttonScreenShotShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    string oldKey = CCAccount.Instance.SysSetting.ScreenshotsShortcutKey;
                    CCAccount.Instance.SysSetting.ScreenshotsShortcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonScreenShotShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        // Restores only the in-memory value; no event is raised, so listeners keep
                        // using the previous key.
                        CCAccount.Instance.SysSetting.ScreenshotsShortcutKey = oldKey;
                    }
                }
            }
            buttonScreenShotShortcutKey.IsEnabled = true;
        }

        #endregion

        private void buttonCyyShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            // Edits CyyShotcutKey through the same dialog, compare, save and rollback steps.
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonCyyShortcutKey.Content.ToString(), "CyyShotcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            buttonCyyShortcutKey.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                if (!buttonCyyShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    string oldKey = CCAccount.Instance.SysSetting.CyyShotcutKey;
                    CCAccount.Instance.SysSetting.CyyShotcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonCyyShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        CCAccount.Instance.SysSetting.CyyShotcutKey = oldKey;
                    }
                }
            }
            buttonCyyShortcutKey.IsEnabled = true;
        }

        private void buttonZnfzShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            // Edits ZnfzShotcutKey the same way; the button text is updated only after the save
            // succeeds.
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonZnfzShortcutKey.Content.ToString(), "ZnfzShotcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            buttonZnfzShortcutKey.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                if (!buttonZnfzShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    string oldKey = CCAccount.Instance.SysSetting.ZnfzShotcutKey;
                    CCAccount.Instance.SysSetting.ZnfzShotcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonZnfzShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        CCAccount.Instance.SysSetting.ZnfzShotcutKey = oldKey;
                    }
                }
            }
            buttonZnfzShortcutKey.IsEnabled = true;
        }

        private void buttonLsxxShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            // Edits LsxxShotcutKey the same way, passing its setting name to the dialog.
            DialogShortcutKeySetting dialog = new DialogShortcutKeySetting(buttonLsxxShortcutKey.Content.ToString(), "LsxxShotcutKey");
            dialog.Owner = Client.Controls.Utils.CommonUtils.FindParent<Window>(this);
            buttonLsxxShortcutKey.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                if (!buttonLsxxShortcutKey.Content.ToString().Equals(dialog.GetNewShortcutKey))
                {
                    string oldKey = CCAccount.Instance.SysSetting.LsxxShotcutKey;
                    CCAccount.Instance.SysSetting.LsxxShotcutKey = dialog.GetNewShortcutKey;
                    if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
                    {
                        buttonLsxxShortcutKey.Content = dialog.GetNewShortcutKey;
                        ApplicationEventRouter.SystemShortcutKeyChanged();
                    }
                    else
                    {
                        CCAccount.Instance.SysSetting.LsxxShotcutKey = oldKey;
                    }
                }
            }
            buttonLsxxShortcutKey.IsEnabled = true;
        }

        private void buttonBackDefaultSetting_Click(object sender, RoutedEventArgs e)
        {
            // Detached so setting SelectedIndex below does not run the combo handler, which would
            // save and raise the event on its own before the other defaults are applied.
            this.comboBoxSendShortcutKey.SelectionChanged -= comboBoxSendShortcutKey_SelectionChanged;

            // Written directly because the handler that normally maps the index to a key string is
            // detached at this point.
            CCAccount.Instance.SysSetting.SendShortcutKey = "Enter";
            comboBoxSendShortcutKey.SelectedIndex = 0;

            this.comboBoxSendShortcutKey.SelectionChanged += comboBoxSendShortcutKey_SelectionChanged;

            // Each default is written to the shared settings and mirrored on its button, and a
            // single save follows at the end; SwitchChatorShotcutKey is not reset here.
            CCAccount.Instance.SysSetting.EmotionShortcutKey = "Alt + B";
            buttonEmotionShortcutKey.Content = CCAccount.Instance.SysSetting.EmotionShortcutKey;

            CCAccount.Instance.SysSetting.SendFileShortcutKey = "Alt + F";
            buttonFileShortcutKey.Content = CCAccount.Instance.SysSetting.SendFileShortcutKey;

            CCAccount.Instance.SysSetting.ScreenshotsShortcutKey = "Alt + E";
            buttonScreenShotShortcutKey.Content = CCAccount.Instance.SysSetting.ScreenshotsShortcutKey;

            CCAccount.Instance.SysSetting.CyyShotcutKey = "Ctrl + J";
            buttonCyyShortcutKey.Content = CCAccount.Instance.SysSetting.CyyShotcutKey;

            CCAccount.Instance.SysSetting.ZnfzShotcutKey = "Ctrl + F";
            buttonZnfzShortcutKey.Content = CCAccount.Instance.SysSetting.ZnfzShotcutKey;

            CCAccount.Instance.SysSetting.LsxxShotcutKey = "Ctrl + H";
            buttonLsxxShortcutKey.Content = CCAccount.Instance.SysSetting.LsxxShotcutKey;

            // One save persists the whole settings object. The buttons already show the defaults
            // whether or not it succeeds, and the event is raised only on success.
            if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
            {
                ApplicationEventRouter.SystemShortcutKeyChanged();
            }
        }

    }
}
