using System;
using System.Xml.Serialization;

namespace AlreVik.Data
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class CCSysConfig
    {
        private string rjgxUrl;
        // <Summary>
        // 软件更新地址
        // </Summary>
        public string RjgxUrl
        {
            get { return rjgxUrl; }
            set { rjgxUrl = value; }
        }

        private string autoShowAfterStartFiled;
        // <Summary>
        // 启动后是否保持到系统托盘
        // </Summary>
        public string AutoShowAfterStart
        {
            get { return autoShowAfterStartFiled; }
            set { autoShowAfterStartFiled = value; }
        }

        private string languageFiled;
        // <Summary>
        // 语言
        // <Summary>
        public string Language
        {
            get { return languageFiled; }
            set { languageFiled = value; }
        }

        private string portalJid;
        // <Summary>
        // porlal地址
        // <Summary>
        public string PortalJid
        {
            get { return portalJid; }
            set { portalJid = value; }
        }

        private string staffJid;
        // <Summary>
        // 工号
        // <Summary>
        public string StaffJid
        {
            get { return staffJid; }
            set { staffJid = value; }
        }

        private string password;
        // <Summary>
        // 密码
        // </Summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string saveUserInfo;
        // <Summary>
        // 记住密码
        // </Summary>
        public string SaveUserInfo
        {
            get { return saveUserInfo; }
            set { saveUserInfo = value; }
        }

        private string autoLogin;
        // <Summary>
        // 自动登录
        // </Summary>
        public string AutoLogin
        {
            get { return autoLogin; }
            set { autoLogin = value; }
        }

        private string webAddress;
        // <Summary>
        // TEL IP
        // </Summary>
        public string WebAddress
        {
            get { return webAddress; }
            set { webAddress = value; }
        }

        private string webPort;
        // <Summary>
        // WEB端口
        // </Summary>
        public string WebPort
        {
            get { return webPort; }
            set { webPort = value; }
        }

        private string xmppAddress;
        // <Summary>
        // xmpp IP
        // </Summary>
        public string  XmppAdress
        {
            get { return xmppAddress; }
            set { xmppAddress = value; }
        }

        private string xmppport;
        // <Summary>
        // xmpp端口
        // </Summary>
        public string XmppPort
        {
            get { return xmppport; }
            set { xmppport = value; }
        }

        private string fileStoreURL;
        // <Summary>
        // 文件存储地址
        // </Summary>
        public string FileStoreURL
        {
            get { return fileStoreURL; }
            set { fileStoreURL = value; }
        }

        private string knowledgeBaseUrl;
        // <Summary>
        // 知识库访问地址
        // </Summary>
        public string KnowledgeBaseUrl
        {
            get { return knowledgeBaseUrl; }
            set { knowledgeBaseUrl = value; }
        }

        private string autoCheckIn;
        // <Summary>
        // 是否自动示闲
        // </Summary>
        public string AutoCheckIn
        {
            get { return autoCheckIn; }
            set { autoCheckIn = value; }
        }
        
        /// <Summary>
        /// 屏幕显示配置
        /// </Summary>
        public ScreenDisplayInfo ScreenDisplayInfo { get; set; }

        public static string GetXmppAddressDomain(string xmppAddress)
        {
            string domain = xmppAddress;
            if (!string.IsNullOrEmpty(xmppAddress))
            {
                domain = xmppAddress.Replace("http://", "").Replace("https://", "");
                if (domain.IndexOf(":") > 1)
                {
                    domain = domain.Substring(0, domain.IndexOf(":"));
                }
                if (domain.Length > 4)
                {
                    string head = domain.Substring(0, 4);
                    if ("www.".Equals(head.ToLower()))
                    {
                        domain = domain.Substring(4);
                    }
                }
            }
            if (!string.IsNullOrEmpty(domain) && domain.StartsWith("tigase."))
            {
                domain = domain.Substring(7);
            }
            return domain;
        }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ScreenDisplayInfo
    {
        public string ScreenWidth;
        public string ScreenHeight;
    }
}
