/*
 * A WPF user control that fetches potential customers from HttpBusinessLogic and lists those in
 * the free state under a fixed header row. The operator can invite a selected customer or open a
 * chat with them. Each action calls CallClient, flashes a result message on a lazily created
 * prompt overlay, and then reloads the list. Instance gives one shared copy, created lazily under
 * a lock. The public constructor can still build separate copies. Customer is a plain holder for
 * one list row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlreVik.BusinessLogic;
using Client.Controls;
using AlreVik.Data;

namespace AlreVik.App {
    /// <summary>
    /// ContainerAddBusinessInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ContainerAddBusinessInfo : UserControl {
        private HttpBusinessLogic httpBusinessLogic;
        private static object syncRoot = new object();
        private static ContainerAddBusinessInfo instance = null;
        public static ContainerAddBusinessInfo Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        // The second check inside the lock means two threads that both pass the
                        // outer check still create only one control.
                        if (instance == null)
                            instance = new ContainerAddBusinessInfo();
                    }
                }
                return instance;
            }
        }
        private CSFlashPrompt _csFlashPrompt;
        /// <summary>
        /// Builds the overlay on first use and adds it to gridContent across two rows, so later
        /// calls reuse that same element. A Width of NaN lets WPF size it to its content.
        /// </summary>
        private CSFlashPrompt GetCSFlashPrompt {
            get {
                if (_csFlashPrompt == null) {
                    _csFlashPrompt = new CSFlashPrompt();
                    _csFlashPrompt.Height = 30;
                    _csFlashPrompt.Width = double.NaN;
                    _csFlashPrompt.HorizontalAlignment = HorizontalAlignment.Center;
                    _csFlashPrompt.VerticalAlignment = VerticalAlignment.Center;
                    Grid.SetRowSpan(_csFlashPrompt, 2);
                    gridContent.Children.Add(_csFlashPrompt);
                }
                return _csFlashPrompt;
            }
        }
        public ContainerAddBusinessInfo() {
            InitializeComponent();
            httpBusinessLogic = HttpBusinessLogic.Instance;
            // The list is fetched during construction. A null result is treated as a failed fetch
            // and gets a message. An empty list just leaves the header row.
            List<CCClientInfo> lstClientInfo = httpBusinessLogic.GetPotentialClientInfo();
            if (lstClientInfo != null) {
                ShowPotentialClient(lstClientInfo);
            }
            else {
                GetCSFlashPrompt.FlashShow("拉取潜在客户失败！");
            } 
        }
        /// <summary>
        /// 展示潜在用户
        /// </summary>
        /// <param name="listClientInfo"></param>
        private void ShowPotentialClient(List<CCClientInfo> listClientInfo) {
            // The header row always sits at index 0 after this clear, which is why the click
            // handlers treat index 0 like having no selection.
            listViewCustomer.Items.Clear();
            listViewCustomer.Items.Add(new Customer("名称", "客户ID", "IP", "进入时间"));
            if (listClientInfo != null && listClientInfo.Count > 0) {
                foreach (CCClientInfo clientInfo in listClientInfo) {
                    // Clients in any state other than STATE_FREE are skipped, so the view can show
                    // fewer rows than the fetch returned.
                    if (CCClientInfo.STATE_FREE.Equals(clientInfo.State)) {
                        Customer customer = new Customer(clientInfo.Name, clientInfo.CustomerId, clientInfo.Ip, clientInfo.StartTime);
                        listViewCustomer.Items.Add(customer);
                    }
                }
            }
        }

        private void buttonYaoQing_Click(object sender, RoutedEventArgs e) {
            // -1 means nothing is selected and 0 is the header row, so only rows from index 1 on
            // can be acted on.
            if (listViewCustomer.SelectedIndex == -1 || listViewCustomer.SelectedIndex == 0) {
                GetCSFlashPrompt.FlashShow("请选择要邀请的客户");
                return;
            }
            Customer customer = listViewCustomer.SelectedItem as Customer;
            if (customer != null) {
                // The handlers differ in this call only by this flag: false here for an invite,
                // true in buttonBuildChat for opening a chat.
                bool isSuccess = httpBusinessLogic.CallClient(false, customer.Id);
                string strMsg = "邀请失败！";
                if (isSuccess) { strMsg = "邀请成功！"; }
                GetCSFlashPrompt.FlashShow(strMsg);
                List<CCClientInfo> lstClientInfo = httpBusinessLogic.GetPotentialClientInfo();
                // The list is reloaded whether or not the call succeeded. A null fetch here leaves
                // only the header row, with no failure prompt, unlike buttonRefresh_Click.
                ShowPotentialClient(lstClientInfo);
            }
        }

        private void buttonBuildChat_Click(object sender, RoutedEventArgs e) {
            if (listViewCustomer.SelectedIndex == -1 || listViewCustomer.SelectedIndex == 0) {
                GetCSFlashPrompt.FlashShow("请选择要开启对话的客户");
                return;
            }
            Customer customer = listViewCustomer.SelectedItem as Customer;
            if (customer != null) {
                bool isSuccess = httpBusinessLogic.CallClient(true, customer.Id);
                string strMsg = "开启对话失败！";
                if (isSuccess) { strMsg = "开启对话成功！"; }
                GetCSFlashPrompt.FlashShow(strMsg);
                List<CCClientInfo> lstClientInfo = httpBusinessLogic.GetPotentialClientInfo();
                ShowPotentialClient(lstClientInfo);
            }
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e) {
            List<CCClientInfo> lstClientInfo = httpBusinessLogic.GetPotentialClientInfo();
            if (lstClientInfo != null) {
                ShowPotentialClient(lstClientInfo);
            }
            else {
                GetCSFlashPrompt.FlashShow("拉取潜在客户失败！");
            } 
        }
    }

    /// <summary>
    /// 客户实体
    /// </summary>
    class Customer {
        /// <summary>
        /// The header row is also built with this constructor, passing column titles in the same
        /// name, id, IP, start-time order.
        /// </summary>
        public Customer(string name, string id, string ip, string startTime) {
            this.Name = name;
            this.Id = id;
            this.Ip = ip;
            this.StartTime = startTime;
        }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Ip { get; set; }
        public string StartTime { get; set; }
    }



}
