/*
 * Shows a contact card with a name, nickname and job number, and offers a button that starts a
 * message to the card's contact. Nickname and Jobno keep the raw value in a field while the label
 * shows it behind a Chinese prefix, so their getters return the value without the prefix.
 */
using AlreVik.Data;

namespace AlreVik.App {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// 联系人卡片控件
    /// </summary>
    public partial class ControlContactCard : UserControl {
        private string nickname = string.Empty;
        private string jobno = string.Empty;

        public ControlContactCard() {
            this.InitializeComponent();
        }

        public CCJid Jid { get; set; } 

        public string XingM {
            get { return this.textBlockXingM.Text; }
            set { this.textBlockXingM.Text = value; }
        }

        public string Nickname {
            get { return this.nickname; }
            set {
                this.nickname = value;
                this.textBlockNickname.Text = string.Format("昵称：{0}", this.nickname);
            }
        }

        public string Jobno {
            get { return this.jobno; }
            set {
                this.jobno = value;
                this.textBlockJobNo.Text = string.Format("工号：{0}", this.jobno);
            }
        }

        private void buttonSendMsg_Click(object sender, RoutedEventArgs e)
        {
            // Jid is read at click time, so a Jid assigned after construction is the one used,
            // wrapped in a one-element list.
            ApplicationEventRouter.SendMessage(this, new List<CCJid>() { Jid });
        }
    }
}
