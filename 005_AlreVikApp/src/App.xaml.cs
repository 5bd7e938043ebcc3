using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using AlreVik.BusinessLogic;
using AlreVik.Data;

namespace AlreVik.App
{
    /// <summary>
    /// 程序启动：软件更新、登录，然后主窗口
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ShutdownMode is OnExplicitShutdown until the main window is shown, so closing the
            // update dialog or the login window does not end the application.
            LoadLanguage();
            CMPlatformBusinessLogic.Instance.RegisterListenWriteCCExceptionErr();

            DialogUpdate dialogUpdate = new DialogUpdate();
            dialogUpdate.ShowDialog();
            if (dialogUpdate.StartMode == QydStartMode.Restart)
            {
                // The new files wait in NewVersionDirectory; the shell puts them in place and starts
                // the client again.
                string shell = Path.Combine(System.Windows.Forms.Application.StartupPath, "AlreVik.Shell.exe");
                if (File.Exists(shell))
                {
                    Process.Start(shell);
                    Shutdown();
                    return;
                }
            }

            WindowLogin windowLogin = new WindowLogin();
            if (windowLogin.ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            WindowMain windowMain = WindowMain.Instance;
            MainWindow = windowMain;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            windowMain.Show();
        }

        /// <summary>
        /// 加载语言资源：Language/{SysConfig.Language}.xaml, zh_CN when the setting names no
        /// CCLanguageType.
        /// </summary>
        private void LoadLanguage()
        {
            CCLanguageType language;
            if (!Enum.TryParse(FileBusinessLogic.Instance.SysConfig.Language, out language) || !Enum.IsDefined(typeof(CCLanguageType), language))
            {
                language = CCLanguageType.zh_CN;
            }
            Uri uri = new Uri(string.Format("/AlreVik.Win.App;component/Language/{0}.xaml", language), UriKind.Relative);
            Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(uri));
        }
    }
}
