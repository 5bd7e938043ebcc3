/*
 * Portal web API called here. Base URL: http://{WebAddress}:{WebPort} from CCSysConfig (WebAddress may
 * already start with http:// or https://; no port when WebPort is empty). Every call is an HTTP GET with
 * URL-encoded query parameters, except the two uploads (POST, body = the raw file bytes). JIDs are sent
 * as bare JIDs (user@domain); times as yyyy-MM-ddTHH:mm:ss. Answers are UTF-8 XML read with System.Xml.
 * Any status other than 200 (403 for a token the portal did not issue, 404 for an unknown portal) or
 * no answer at all makes the call return null/false.
 *
 *  GET /portal/server?portal={portal user name}
 *      -> <server address="127.0.0.1" port="5222"/>      (written to XmppAdress/XmppPort)
 *  GET /portal/acd?portal={portal bare jid}
 *      -> <acd jid="acd@domain/resource" token="..."/>   (the token becomes CCAccount.Instance.Token)
 *  GET /portal/notices?portal=&staff=&token=&since={time}      (only notices created after since)
 *      -> <notices><notice id="" title="" author="" creator="" createTime="">content</notice>...</notices>
 *  GET /portal/projects?portal=&token=
 *      -> <projects><project id="" name=""/>...</projects>
 *  GET /portal/types?portal=&token=&project={project path id}
 *      -> <types><type pathId="" type="" typeName="" subname=""/>...</types>
 *  GET /portal/items?portal=&token=&pathId=&type=&subtype=     (subtype "root" = root folder)
 *      -> <items><item pathId="" type="" subType="" url="">content</item>...</items>
 *  GET /portal/clients?portal=&token=
 *      -> <clients><client name="" customerId="" ip="" browser="" businessId="" startTime="" state=""/>...</clients>
 *  GET /portal/callclient?portal=&staff=&token=&customer=&type={chat|invite}   -> <result>true</result>
 *  GET /portal/leavemsgs?portal=&token=
 *      -> <leavemsgs><leavemsg id="" name="" time="">content</leavemsg>...</leavemsgs>   (messages customers left)
 *  GET /portal/chatroom?portal=&staff=&token=&room={room bare jid}           -> <result>true</result>
 *  GET /portal/baseinfo?portal=&staff=&token=
 *      -> <agent jid="" name="" jobno="" nickname="" agentTypeId="" agentRole="" presence="" state=""
 *                maxSessions="" maxActiveSessions="" loginTime=""/>
 *  GET /portal/workstate?portal=&staff=&token=
 *      -> <workstate currPresence="" currState="{CCStatus name}" calls="" currCalls="" msgs="" missedCalls=""
 *                    worktime="" awaytime="" offlinetime="" awayCount="" timeoutCount="" reconnectCount=""/>
 *  GET /portal/agents?portal=&token=
 *      -> <agents><agent jid="" name="" namePinYin="" nickname="" agentTypeId="" jobno="" agentRole=""
 *                        state="" tenantId="" status="{CCStatus name}"/>...</agents>
 *  GET /portal/uploadurl?token=               -> <url>http://.../files/{id}</url>   (a fresh upload address)
 *  POST {that url}?name={file name}           -> 200; the bytes are then served back by GET {that url}
 *  POST {data-file url}?name={file name}      -> <url>http://.../files/{id}</url>
 *      (UploadDataFile; callers pass CCSysConfig.FileStoreURL)
 *
 * Management platform (ClientManagePlatformService), base URL = CCSysConfig.RjgxUrl
 * (http:// is added when missing), same rules:
 *  GET  /cmp/login?staff={staff bare jid}               -> <session>id</session>
 *  GET  /cmp/version?session=&version=                  -> <result>success</result>
 *  POST /cmp/log  (form: session, version, gatherType, title, content, fileUrl, fileLength, img repeated "url:size")
 *                                                        -> <result>success</result>
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using AlreVik.Data;

namespace AlreVik.Service.media
{
    /// <summary>
    /// 门户网站的HTTP服务
    /// </summary>
    public class HttpService
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";
        private static HttpService instance;
        private string _serverUrl;

        private HttpService()
        {
            ReloadServerUrl();
        }

        public static HttpService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HttpService();
                }
                return instance;
            }
        }

        /// <summary>
        /// 根据配置的WEB地址和端口重新生成门户地址
        /// </summary>
        public void ReloadServerUrl()
        {
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            _serverUrl = BaseUrl(config.WebAddress);
            if (!string.IsNullOrEmpty(config.WebPort))
            {
                _serverUrl += ":" + config.WebPort;
            }
        }

        internal static string BaseUrl(string address)
        {
            address = (address ?? string.Empty).TrimEnd('/');
            return address.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? address : "http://" + address;
        }

        /// <summary>
        /// 获取门户对应的XMPP服务器地址和端口，写入系统配置
        /// </summary>
        public void GetServerAddress(string portalUsername)
        {
            XmlElement e = Get("/portal/server", "portal", portalUsername);
            if (e != null)
            {
                FileService.Myfileservice.CCSysConfig.XmppAdress = e.GetAttribute("address");
                FileService.Myfileservice.CCSysConfig.XmppPort = e.GetAttribute("port");
            }
        }

        /// <summary>
        /// 获取门户的ACD，同时取得门户发放的Token
        /// </summary>
        public CCJid GetMyACD(string portalBareJid)
        {
            XmlElement e = Get("/portal/acd", "portal", portalBareJid);
            if (e == null || string.IsNullOrEmpty(e.GetAttribute("jid")))
            {
                return null;
            }
            CCAccount.Instance.Token = e.GetAttribute("token");
            return new CCJid(e.GetAttribute("jid"));
        }

        public List<CCNotice> GetNotice(CCJid portalJid, CCJid staffJid, string token, DateTime lastCreateTime)
        {
            XmlElement e = Get("/portal/notices", "portal", portalJid.BareJid(), "staff", staffJid.BareJid(), "token", token,
                "since", lastCreateTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
            return Items(e, "notice", n => new CCNotice
            {
                ID = n.GetAttribute("id"),
                MyJid = staffJid,
                PortalJid = portalJid,
                Title = n.GetAttribute("title"),
                Content = n.InnerText,
                Author = n.GetAttribute("author"),
                Creator = n.GetAttribute("creator"),
                CreateTime = Time(n.GetAttribute("createTime"))
            });
        }

        public List<CCCommoInfoProject> GetCommonInfoProject(CCJid portalJid, string token)
        {
            XmlElement e = Get("/portal/projects", "portal", portalJid.BareJid(), "token", token);
            return Items(e, "project", n => new CCCommoInfoProject { Id = n.GetAttribute("id"), Name = n.GetAttribute("name") });
        }

        public List<CCCommoInfoType> GetCommoInfoType(CCJid portalJid, string token, string projectPathId)
        {
            XmlElement e = Get("/portal/types", "portal", portalJid.BareJid(), "token", token, "project", projectPathId);
            return Items(e, "type", n => new CCCommoInfoType
            {
                PathId = n.GetAttribute("pathId"),
                Type = n.GetAttribute("type"),
                TypeName = n.GetAttribute("typeName"),
                Subname = n.GetAttribute("subname")
            });
        }

        public List<CCCommoInfo> GetCommoInfo(CCJid portalJid, string token, string pathId, string type, string subtype)
        {
            XmlElement e = Get("/portal/items", "portal", portalJid.BareJid(), "token", token, "pathId", pathId, "type", type, "subtype", subtype);
            return Items(e, "item", n => new CCCommoInfo
            {
                PathId = n.GetAttribute("pathId"),
                Type = n.GetAttribute("type"),
                SubType = n.GetAttribute("subType"),
                Url = n.GetAttribute("url"),
                Content = n.InnerText
            });
        }

        public List<CCClientInfo> GetPotentialClientInfo(CCJid portalJid, string token)
        {
            XmlElement e = Get("/portal/clients", "portal", portalJid.BareJid(), "token", token);
            return Items(e, "client", n => new CCClientInfo
            {
                Name = n.GetAttribute("name"),
                CustomerId = n.GetAttribute("customerId"),
                Ip = n.GetAttribute("ip"),
                Browser = n.GetAttribute("browser"),
                BusinessId = n.GetAttribute("businessId"),
                StartTime = n.GetAttribute("startTime"),
                State = n.GetAttribute("state")
            });
        }

        /// <summary>
        /// 客户给门户的留言：Id、FromName（留言人）、TimeStamp、Body（内容）
        /// </summary>
        public List<CCMessage> GetLeaveMessage(CCJid portalJid, string token)
        {
            XmlElement e = Get("/portal/leavemsgs", "portal", portalJid.BareJid(), "token", token);
            return Items(e, "leavemsg", n => new CCMessage
            {
                Id = n.GetAttribute("id"),
                FromName = n.GetAttribute("name"),
                TimeStamp = Time(n.GetAttribute("time")),
                Body = n.InnerText
            });
        }

        /// <summary>
        /// 呼叫客户，callType为"chat"或"invite"
        /// </summary>
        public bool CallClient(CCJid portalJid, CCJid staffJid, string customerId, string token, string callType)
        {
            XmlElement e = Get("/portal/callclient", "portal", portalJid.BareJid(), "staff", staffJid.BareJid(), "token", token,
                "customer", customerId, "type", callType);
            return e != null && "true".Equals(e.InnerText);
        }

        public string SetChatroom(CCJid portalJid, CCJid staffJid, string token, CCJid roomJid)
        {
            XmlElement e = Get("/portal/chatroom", "portal", portalJid.BareJid(), "staff", staffJid.BareJid(), "token", token,
                "room", roomJid.BareJid());
            return e == null ? null : e.InnerText;
        }

        public CCAgentBaseInfo GetAgentBaseInfo(CCJid portalJid, CCJid staffJid, string token)
        {
            XmlElement n = Get("/portal/baseinfo", "portal", portalJid.BareJid(), "staff", staffJid.BareJid(), "token", token);
            if (n == null)
            {
                return null;
            }
            return new CCAgentBaseInfo
            {
                Jid = new CCJid(n.GetAttribute("jid")),
                Name = n.GetAttribute("name"),
                Jobno = n.GetAttribute("jobno"),
                Nickname = n.GetAttribute("nickname"),
                AgentTypeId = n.GetAttribute("agentTypeId"),
                AgentRole = n.GetAttribute("agentRole"),
                Presence = n.GetAttribute("presence"),
                State = n.GetAttribute("state"),
                MaxSessions = Int(n, "maxSessions"),
                MaxActiveSessions = Int(n, "maxActiveSessions"),
                LoginTime = Time(n.GetAttribute("loginTime"))
            };
        }

        public CCAgentWorkState GetAgentWorkState(CCJid portalJid, CCJid staffJid, string token)
        {
            XmlElement n = Get("/portal/workstate", "portal", portalJid.BareJid(), "staff", staffJid.BareJid(), "token", token);
            if (n == null)
            {
                return null;
            }
            return new CCAgentWorkState
            {
                CurrPresence = n.GetAttribute("currPresence"),
                CurrState = Status(n.GetAttribute("currState")),
                Calls = Int(n, "calls"),
                CurrCalls = Int(n, "currCalls"),
                Msgs = Int(n, "msgs"),
                MissedCalls = Int(n, "missedCalls"),
                Worktime = Int(n, "worktime"),
                Awaytime = Int(n, "awaytime"),
                Offlinetime = Int(n, "offlinetime"),
                AwayCount = Int(n, "awayCount"),
                TimeoutCount = Int(n, "timeoutCount"),
                ReconnectCount = Int(n, "reconnectCount")
            };
        }

        public List<CCAgent> GetAllAgent(CCJid portalJid, string token)
        {
            XmlElement e = Get("/portal/agents", "portal", portalJid.BareJid(), "token", token);
            return Items(e, "agent", n => new CCAgent
            {
                Jid = new CCJid(n.GetAttribute("jid")),
                Name = n.GetAttribute("name"),
                NamePinYin = n.GetAttribute("namePinYin"),
                Nickname = n.GetAttribute("nickname"),
                AgentTypeId = n.GetAttribute("agentTypeId"),
                Jobno = n.GetAttribute("jobno"),
                AgentRole = n.GetAttribute("agentRole"),
                State = n.GetAttribute("state"),
                TenantId = n.GetAttribute("tenantId"),
                Status = Status(n.GetAttribute("status"))
            });
        }

        /// <summary>
        /// 向门户申请一个文件上传地址，上传成功后文件即在该地址
        /// </summary>
        public string GetUploadFileUrl()
        {
            XmlElement e = Get("/portal/uploadurl", "token", CCAccount.Instance.Token);
            return e == null ? null : e.InnerText;
        }

        public bool UploadFile(FileInfo file, string url, string uploadName)
        {
            return !string.IsNullOrEmpty(url) && Post(url + Query("name", uploadName ?? file.Name), File.ReadAllBytes(file.FullName), "application/octet-stream") != null;
        }

        /// <summary>
        /// 上传数据文件，返回文件的访问地址
        /// </summary>
        public string UploadDataFile(string url, string filePath)
        {
            XmlElement e = Post(url + Query("name", Path.GetFileName(filePath)), File.ReadAllBytes(filePath), "application/octet-stream");
            return e == null ? null : e.InnerText;
        }

        private XmlElement Get(string path, params string[] nameValues)
        {
            return Request(_serverUrl + path + Query(nameValues), null, null);
        }

        internal static XmlElement Post(string url, byte[] body, string contentType)
        {
            return Request(url, body, contentType);
        }

        internal static string Query(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                sb.Append(i == 0 ? "?" : "&").Append(nameValues[i]).Append('=').Append(Uri.EscapeDataString(nameValues[i + 1] ?? string.Empty));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 发送请求并读取XML应答；失败（无应答、非200、非XML）时返回null
        /// </summary>
        internal static XmlElement Request(string url, byte[] body, string contentType)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 15000;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream s = response.GetResponseStream())
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(s);
                    return doc.DocumentElement;
                }
            }
            catch (Exception ex)
            {
                FileService.WriteLog(url + " " + ex.Message);
                return null;
            }
        }

        private static List<T> Items<T>(XmlElement e, string name, Func<XmlElement, T> read)
        {
            if (e == null)
            {
                return null;
            }
            List<T> list = new List<T>();
            foreach (XmlElement n in e.GetElementsByTagName(name))
            {
                list.Add(read(n));
            }
            return list;
        }

        private static int Int(XmlElement e, string name)
        {
            int.TryParse(e.GetAttribute(name), out int value);
            return value;
        }

        private static DateTime Time(string text)
        {
            DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value);
            return value;
        }

        private static CCStatus Status(string text)
        {
            return Enum.TryParse(text, true, out CCStatus status) ? status : CCStatus.UNKNOWN;
        }
    }
}
