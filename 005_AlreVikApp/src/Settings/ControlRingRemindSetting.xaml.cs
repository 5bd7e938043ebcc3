/*
 * Lets the user switch ring reminders on or off and choose a wav file for each ring type, saving
 * each change at once. Each ComboBox in gridRing is bound by reflection: its Tag names the string
 * property of the account's CCUseSysrSetting that it edits. The handlers write the new value to
 * the in-memory setting and save it through the DAO. They reload the ring players on success and
 * restore the old value on failure.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.DatabaseDao;

namespace AlreVik.App.Settings
{
    /// <summary>
    /// 铃声提醒设置子界面
    /// </summary>
    public partial class ControlRingRemindSetting : UserControl
    {
        public ControlRingRemindSetting()
        {
            InitializeComponent();

            CCUseSysrSetting sysSetting = CCAccount.Instance.SysSetting;
            checkBoxIsRingRemind.IsChecked = sysSetting.IsRingRemind;

            // 可选铃声为 Ring 目录下的 wav 文件
            string ringDir = Path.Combine(System.Windows.Forms.Application.StartupPath, "Ring");
            // A missing Ring folder gives no files, so each combo holds only its saved value, if
            // there is one.
            string[] ringFiles = Directory.Exists(ringDir) ? Directory.GetFiles(ringDir, "*.wav") : new string[0];
            foreach (UIElement element in gridRing.Children)
            {
                ComboBox comboBox = element as ComboBox;
                if (comboBox != null)
                {
                    foreach (string file in ringFiles)
                    {
                        comboBox.Items.Add(Path.GetFileName(file));
                    }
                    string current = RingProperty(comboBox).GetValue(sysSetting, null) as string;
                    // A saved ring that is no longer on disk is added as an item so it still shows
                    // as selected. A null or empty value leaves nothing selected.
                    if (!string.IsNullOrEmpty(current) && !comboBox.Items.Contains(current))
                    {
                        comboBox.Items.Add(current);
                    }
                    comboBox.SelectedItem = current;
                    // 初始值设好后才订阅，加载时不保存
                    comboBox.SelectionChanged += comboBoxRing_SelectionChanged;
                }
            }
            checkBoxIsRingRemind.Checked += checkBoxIsRingRemind_Changed;
            checkBoxIsRingRemind.Unchecked += checkBoxIsRingRemind_Changed;
        }

        private static PropertyInfo RingProperty(ComboBox comboBox)
        {
            // Tag must hold a property name of CCUseSysrSetting. A missing Tag, or a name that
            // matches no property, makes the later GetValue call fail.
            return typeof(CCUseSysrSetting).GetProperty(comboBox.Tag.ToString());
        }

        /// <summary>
        /// 保存设置并重新加载铃声；保存失败时内存中的值恢复原值
        /// </summary>
        private bool SaveSetting()
        {
            if (UserSysSettingDao.Instance.UpdateUserSetting(CCAccount.Instance.SysSetting))
            {
                SystemRingService.Instance.ReloadRingSoundPlayer();
                return true;
            }
            return false;
        }

        private void checkBoxIsRingRemind_Changed(object sender, RoutedEventArgs e)
        {
            bool oldValue = CCAccount.Instance.SysSetting.IsRingRemind;
            // Checked and Unchecked share this handler, and IsChecked already holds the new state
            // when it runs.
            CCAccount.Instance.SysSetting.IsRingRemind = checkBoxIsRingRemind.IsChecked == true;
            if (!SaveSetting())
            {
                CCAccount.Instance.SysSetting.IsRingRemind = oldValue;
            }
        }

        private void comboBoxRing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            PropertyInfo property = RingProperty(comboBox);
            object oldValue = property.GetValue(CCAccount.Instance.SysSetting, null);
            // A selection that is not a string is stored as null.
            property.SetValue(CCAccount.Instance.SysSetting, comboBox.SelectedItem as string, null);
            if (!SaveSetting())
            {
                property.SetValue(CCAccount.Instance.SysSetting, oldValue, null);
            }
        }
    }
}
