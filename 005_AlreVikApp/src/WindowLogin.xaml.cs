/*
 * Drives the login window: it validates the three input fields, saves them to the system config
 * and starts a login through the shared LoginBusinessLogic instance. The outcome comes back
 * through its success, failed or cancel events. Each handler marshals onto the window's
 * dispatcher, stops the loading animation and either closes the dialog or shows the input panel
 * again. Saved names, the encrypted password and the remember/auto-login flags are loaded in
 * Window_Loaded, which may start a login at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using Client.Controls;
using AlreVik.Service;
using AlreVik.Service.media;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Client.Controls.Utils;

namespace AlreVik.App
{
    /// <summary>
    /// WindowLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WindowLogin : Window
    {
        /// <summary>
        /// Loading animation, started by ButtonLogin and stopped by each of the three login result
        /// handlers.
        /// </summary>
        private ConvertAnimateImage _animateImage = null;
        /// <summary>
        /// Shared singletons kept for the window's lifetime; the constructor subscribes to this
        /// instance's events and only the success handler unsubscribes.
        /// </summary>
        private LoginBusinessLogic loginBusinessLogic = null;
        private FileBusinessLogic fileBusinessLogic = null;
        public WindowLogin()
        {
            InitializeComponent();
            loginBusinessLogic = LoginBusinessLogic.Instance;
            fileBusinessLogic = FileBusinessLogic.Instance;
            loginBusinessLogic.OnLoginSuccess += new LoginBusinessLogic.LoginSuccessHandler(loginBusinessLogic_OnLoginSuccess);
            loginBusinessLogic.OnLoginFailed += new LoginBusinessLogic.LoginFailedHandler(loginBusinessLogic_OnLoginFailed);
            loginBusinessLogic.OnLoginCancel += new EventHandler(loginBusinessLogic_OnLoginCancel);
            // The checkbox is set here, before Window_Loaded calls LoadSaveInfo, because
            // LoadSaveInfo reads it to decide whether to restore the password. Any value other
            // than "T" counts as unchecked.
            if (fileBusinessLogic.SysConfig.SaveUserInfo != "T")
            {
                checkBoxRemeberPassword.IsChecked = false;
            }
            else
            {
                checkBoxRemeberPassword.IsChecked = true;
            }

            BitmapImage loadingImage = ImageConvertor.GetBitmapImage("pack://application:,,,/AlreVik.Win.App;component/img/WindowLogin_Logining.gif", UriKind.RelativeOrAbsolute);
            _animateImage = new ConvertAnimateImage();
            _animateImage.AnimatedImageControl(loadingImage);
            this._animateImage.Stretch = Stretch.UniformToFill;
            borderLogining.Child = this._animateImage;
        }

        void loginBusinessLogic_OnLoginSuccess(CCLoginSuccess dataLoginSuccess)
        {
            // BeginInvoke queues the UI changes on the window's dispatcher thread, whatever thread
            // raises the event.
            this.Dispatcher.BeginInvoke(
                new ThreadStart(
                    () =>
                    {
                        //回归主窗口
                        _animateImage.StopAnimate();
                        Application.Current.MainWindow = null;
                        // The tray icon is released here because this window is about to close.
                        notifyIcon.Dispose();
                        // Removal works with a fresh delegate because delegates compare equal by
                        // target and method, so the singleton no longer holds this window after it
                        // closes.
                        loginBusinessLogic.OnLoginSuccess -= new LoginBusinessLogic.LoginSuccessHandler(loginBusinessLogic_OnLoginSuccess);
                        loginBusinessLogic.OnLoginFailed -= new LoginBusinessLogic.LoginFailedHandler(loginBusinessLogic_OnLoginFailed);
                        loginBusinessLogic.OnLoginCancel -= new EventHandler(loginBusinessLogic_OnLoginCancel);
                        // Setting DialogResult closes a window shown with ShowDialog and hands
                        // true back to its caller.
                        DialogResult = true;
                        return;
                    }
                )
            );
        }

        void loginBusinessLogic_OnLoginFailed(CCLoginFailed dataLoginFailed)
        {
            this.Dispatcher.BeginInvoke(
            new ThreadStart(
                () =>
                {
                    // The failed outcome returns the user to the input panel and shows a reason in
                    // the warning border.
                    _animateImage.StopAnimate();
                    stackpanelLogining.Visibility = Visibility.Collapsed;
                    stackpanelLoginInput.Visibility = Visibility.Visible;
                    borderWarning.Visibility = System.Windows.Visibility.Visible;
                    // The reason is read from the CCLoginFailed singleton. If it matches none of
                    // the three cases, the border shows whatever text it held before.
                    if (CCLoginFailed.Instance.FailedReason == failedReason.potoalManagerFailed)
                    {
                        textBlockWarning.Text = "登录portoalmanager失败！";
                    }
                    if (CCLoginFailed.Instance.FailedReason == failedReason.portoalFiled)
                    {
                        textBlockWarning.Text = Application.Current.Resources["login_ReEnter"] as string;
                    }
                    if (CCLoginFailed.Instance.FailedReason == failedReason.acdFailed)
                    {
                        textBlockWarning.Text = "登录acd失败！";
                    }
                })
            );
        }

        void loginBusinessLogic_OnLoginCancel(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
            new ThreadStart(
                () =>
                {
                    // Restores the input panel without a warning. This is the only place a
                    // cancelled login switches the panels back.
                    _animateImage.StopAnimate();
                    stackpanelLogining.Visibility = Visibility.Collapsed;
                    stackpanelLoginInput.Visibility = Visibility.Visible;
                })
            );
        }

        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Enter anywhere inside gridContent submits, so Window_Loaded focuses the grid so that
        /// keys reach this handler.
        /// </summary>
        private void gridContent_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string name = this.waterTextBoxClientName.InputText;
                string phone = this.waterTextBoxClientPhone.InputText;
                string password = this.waterPasswordClientPassword.Password;
                ButtonLogin(name, phone, password);
            }
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            string name = this.waterTextBoxClientName.InputText;
            string phone = this.waterTextBoxClientPhone.InputText;
            string password = this.waterPasswordClientPassword.Password;
            ButtonLogin(name, phone, password);
        }

        /// <summary>
        /// Fields are checked in order: portal name, then staff name, then password, and only the
        /// first empty one is reported. A null password passes this check because it is compared
        /// only with string.Empty.
        /// </summary>
        private void ButtonLogin(string portalUsername, string staffUsername, string password)
        {
            if (string.IsNullOrEmpty(portalUsername))
            {
                borderWarning.Visibility = System.Windows.Visibility.Visible;
                textBlockWarning.Text = Application.Current.Resources["login_EnterPortalJid"] as string;
                return;
            }
            if (string.IsNullOrEmpty(staffUsername))
            {
                borderWarning.Visibility = System.Windows.Visibility.Visible;
                textBlockWarning.Text = Application.Current.Resources["login_EnterTel"] as string;
                return;
            }
            if (password == string.Empty)
            {
                borderWarning.Visibility = System.Windows.Visibility.Visible;
                textBlockWarning.Text = "请输入密码";
                return;
            }
            borderWarning.Visibility = System.Windows.Visibility.Collapsed;
            // Saving happens before the login attempt, so the typed names persist even if the
            // login later fails.
            SaveUser();
            HttpService.Instance.GetServerAddress(portalUsername);
            // The domain is read only after GetServerAddress has run for the portal name. Both
            // JIDs share this domain and differ only in their third argument: "seat" for the staff
            // JID, empty for the portal JID.
            string portalUserDomain = CCSysConfig.GetXmppAddressDomain(fileBusinessLogic.SysConfig.XmppAdress);
            CCJid staffJid = new CCJid(staffUsername, portalUserDomain, "seat");
            CCJid portalJid = new CCJid(portalUsername, portalUserDomain, string.Empty);
            // The loading panel replaces the input panel until one of the three login events
            // switches it back or closes the window.
            _animateImage.StartAnimate();
            stackpanelLoginInput.Visibility = Visibility.Collapsed;
            stackpanelLogining.Visibility = Visibility.Visible;
            loginBusinessLogic.Login(staffJid, password, portalJid);
        }

        private void SaveUser()
        {
            string name = this.waterTextBoxClientName.InputText;
            string phone = this.waterTextBoxClientPhone.InputText;
            string password = this.waterPasswordClientPassword.Password;
            fileBusinessLogic.SysConfig.PortalJid = name;
            fileBusinessLogic.SysConfig.StaffJid = phone;
            // With remember checked, only the encrypted form is stored. With it cleared, an empty
            // password is saved, so the next LoadSaveInfo has nothing to restore.
            if (checkBoxRemeberPassword.IsChecked.Value)
            {
                fileBusinessLogic.SysConfig.Password = FileService.Encrypt(password);
            }
            else
            {
                fileBusinessLogic.SysConfig.Password = string.Empty;
            }
            // This is the only shown call that writes the config. The checkbox handlers change it
            // only in memory until the next login attempt.
            fileBusinessLogic.SaveSysConfig();      //保存系统配置信息
        }

        private void LoadSaveInfo()
        {
            waterTextBoxClientName.InputText = fileBusinessLogic.SysConfig.PortalJid;
            waterTextBoxClientPhone.InputText = fileBusinessLogic.SysConfig.StaffJid;
            // The password box is filled only when remember is checked. If Decrypt throws, the
            // stored value is put into the box as it is.
            if (checkBoxRemeberPassword.IsChecked.Value)
            {
                try
                {
                    waterPasswordClientPassword.Password = FileService.Decrypt(fileBusinessLogic.SysConfig.Password);
                }
                catch
                {
                    waterPasswordClientPassword.Password = fileBusinessLogic.SysConfig.Password;
                }
            }
        }

        private void buttonCancelLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag. The panels are switched back later by
            // loginBusinessLogic_OnLoginCancel.
            XmppService.Instance.LoginIsCancel = true;
        }

        private void buttonImgMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void buttonImgClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void labelPasswordFore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void labelSetting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Show opens the setup window modelessly, so the login window stays usable alongside
            // it.
            windowLoginSetup windowLoginSetup = new windowLoginSetup();
            windowLoginSetup.Show();
        }

        /// <summary>
        /// The four checkbox handlers store "T" or "F", the same strings the constructor and
        /// Window_Loaded compare against.
        /// </summary>
        private void checkBoxRemeberPassword_Checked(object sender, RoutedEventArgs e)
        {
            fileBusinessLogic.SysConfig.SaveUserInfo = "T";
        }

        private void checkBoxRemeberPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            fileBusinessLogic.SysConfig.SaveUserInfo = "F";
        }

        private void checkBoxAutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            fileBusinessLogic.SysConfig.AutoLogin = "T";
        }

        private void checkBoxAutoLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            fileBusinessLogic.SysConfig.AutoLogin = "F";
        }

        private void notifyIcon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        private void MenuItemLogin_Click(object sender, RoutedEventArgs e)
        {
            // The login panel is visible while a login is running, so the tray menu cannot start a
            // second login at the same time.
            if (stackpanelLogining.Visibility == Visibility.Collapsed)
            {
                buttonLogin_Click(this.buttonLogin, new RoutedEventArgs());
            }

        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // After closing, the process is ended outright with exit code 0 by Environment.Exit,
            // whatever other windows or threads remain.
            System.Windows.Forms.Application.Exit();
            System.Environment.Exit(0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.gridContent.Focus();
            LoadSaveInfo();
            // Auto-login submits the fields just filled by LoadSaveInfo. If remember is unchecked,
            // the password box is not restored and ButtonLogin may stop at its password check.
            if (fileBusinessLogic.SysConfig.AutoLogin == "T")
            {
                checkBoxAutoLogin.IsChecked = true;
                ButtonLogin(waterTextBoxClientName.InputText, waterTextBoxClientPhone.InputText, waterPasswordClientPassword.Password);
            }
        }
    }
}
