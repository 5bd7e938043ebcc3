/*
 * A dialog that lists a portal ("大厅") entry followed by the supplied agents, and tells the caller
 * which one the user picked. Each ListBoxItem carries its CCAgent in Tag. GetSelectedAgent reads
 * that Tag back, and IsSwitch2Portal checks whether the selected row is the portal row by
 * reference. OK and double-click close the dialog with DialogResult true only when a row is
 * selected, and Cancel closes it with false, so the caller reads the two properties after
 * ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlreVik.Data;

namespace AlreVik.App
{
    /// <summary>
    /// 选择转接/邀请的客服，或接待员大厅
    /// </summary>
    public partial class WindowsSelectAgent : Window
    {
        /// <summary>
        /// 列表首项：接待员大厅（门户）
        /// </summary>
        private ListBoxItem _portalItem;

        public WindowsSelectAgent(List<CCAgent> listAgent)
        {
            InitializeComponent();
            // Only Jid and Name are set on this portal agent.
            CCAgent portal = new CCAgent();
            portal.Jid = CCAccount.Instance.PortalJid;
            portal.Name = "接待员大厅";
            _portalItem = new ListBoxItem() { Content = portal.Name, Tag = portal };
            listBoxAgents.Items.Add(_portalItem);
            // A null list still leaves the portal row, so the dialog always has at least one
            // choice.
            if (listAgent != null)
            {
                foreach (CCAgent agent in listAgent)
                {
                    // An empty Name falls back to the JID's user name. A non-empty status text is
                    // appended in full-width parentheses, so an agent named "Li" with status text
                    // S shows as "Li（S）".
                    string name = string.IsNullOrEmpty(agent.Name) ? agent.Jid.UserName : agent.Name;
                    string status = CCAgent.GetStatusDescribe(agent.Status);
                    if (!string.IsNullOrEmpty(status))
                    {
                        name += "（" + status + "）";
                    }
                    listBoxAgents.Items.Add(new ListBoxItem() { Content = name, Tag = agent });
                }
            }
        }

        /// <summary>
        /// 选中的客服；选接待员大厅时为门户
        /// </summary>
        public CCAgent GetSelectedAgent
        {
            get
            {
                ListBoxItem item = listBoxAgents.SelectedItem as ListBoxItem;
                return item == null ? null : item.Tag as CCAgent;
            }
        }

        /// <summary>
        /// 是否转接到接待员大厅
        /// </summary>
        public bool IsSwitch2Portal
        {
            // A reference comparison, so an agent row whose data matches the portal's JID still
            // gives false.
            get { return listBoxAgents.SelectedItem == _portalItem; }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the dialog stays open and shows a hint instead of closing.
            if (GetSelectedAgent == null)
            {
                textBlockInfo.Text = "请选择客服！";
                return;
            }
            this.DialogResult = true;
        }

        private void listBoxAgents_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking while no row is selected does nothing.
            if (GetSelectedAgent != null)
            {
                this.DialogResult = true;
            }
        }

        private void gridTitle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    // WPF's DragMove throws InvalidOperationException if the left button is no
                    // longer down when it runs, so the exception is swallowed.
                    this.DragMove();
                }
                catch
                {
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
