/*
 * Edits the web server address and port held in the shared FileBusinessLogic system config. The
 * text boxes are filled from that config when the window opens and again by the default button.
 * Confirm writes both values back, saves the config, asks HttpService to reload its server URL and
 * closes the window.
 */
using Client.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlreVik.BusinessLogic;
using AlreVik.Service.media;
namespace AlreVik.App
{
    /// <summary>
    /// windowLoginSetup.xaml 的交互逻辑
    /// </summary>
    public partial class windowLoginSetup : Window
    {
        FileBusinessLogic fileBusinessLogic;

        public windowLoginSetup()
        {
            InitializeComponent();
            fileBusinessLogic = FileBusinessLogic.Instance;
            LoadSysConfig();
        }

        public void LoadSysConfig()
        {
           textInputWebIp.InputText= fileBusinessLogic.SysConfig.WebAddress;
           textInputWebPort.InputText = fileBusinessLogic.SysConfig.WebPort;
        }

        /// <summary>
        /// Dragging the title area with the left button pressed moves the window.
        /// </summary>
        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonImgClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonImgMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The values are written and saved before HttpService is asked to reload its URL. The
        /// close buttons save nothing.
        /// </summary>
        private void buttonConfirm_Click(object sender, RoutedEventArgs e)
        {
            fileBusinessLogic.SysConfig.WebAddress = textInputWebIp.InputText;
            fileBusinessLogic.SysConfig.WebPort = textInputWebPort.InputText;
            fileBusinessLogic.SaveSysConfig();
            HttpService.Instance.ReloadServerUrl();
            this.Close();
        }

        /// <summary>
        /// This does not restore built-in defaults; it re-reads the currently saved config and
        /// discards unsaved edits in the text boxes.
        /// </summary>
        private void buttonDefault_Click(object sender, RoutedEventArgs e)
        {
            LoadSysConfig();
        }
    }
}
