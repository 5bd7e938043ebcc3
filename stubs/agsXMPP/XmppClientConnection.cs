// Stand-in for the XMPP client library with the call-centre extensions: only what XmppService calls,
// talking to the stand-in ACD server in stubs/AcdServer over TCP.
//
// Wire format (both sides): one stanza per line, UTF-8 XML ending in "\n"; line breaks inside text are
// written as &#xA;/&#xD;. Each side reads lines on a reader thread and handles every line as one stanza.
// "to"/"from" are JIDs (user@server/resource). Client -> server:
//   <iq type="set" id to="acd"><login xmlns="cc:login" user server resource password portal/></iq>
//   <presence type="unavailable"/>                                  logout (the socket is closed after it)
//   <iq type="set" id><signin|signout xmlns="cc:presence"><split id/>..</signin|signout></iq>
//   <iq type="set" id><status xmlns="cc:presence" value="FREE|AUX|ACW" reason/></iq>
//   <iq type="get" id><ping xmlns="cc:ping"/></iq>                  heartbeat and ping
//   <iq type="set" id><addacd xmlns="cc:login" jid/></iq>
//   <iq type="get" id><agents xmlns="cc:agentinfo"><jid>..</jid><jobno>..</jobno><split>..</split></agents></iq>
//   <iq type="get" id><calls xmlns="cc:calloption" status><split id/></calls></iq>
//   <iq type="set" id><accept|reject xmlns="cc:offer" callid [timeout="true|false"]/></iq>
//   <iq type="set" id><switch|changehands|invite xmlns="cc:calloption" callid agent reason [type]/></iq>
//   <presence to="room@muc.../nick"><x xmlns="http://jabber.org/protocol/muc"/></presence>   enter a room
//   <message type="chat|groupchat" to id><body/><html><body>xhtml</body></html></message>
//   <message type="chat" to="portal" id><body/><event xmlns="cc:event" urgent="true|false"/></message>
// Server -> client:
//   <iq type="result|error" id from><login xmlns="cc:login" status><split id name sign="SIGNIN|SIGNOUT"
//       available level/>..</login></iq>                           login answer (error = refused)
//   <iq type="set" id from><offsite xmlns="cc:login"/></iq>       same agent logged in elsewhere
//   <iq type="result" id><signin|signout|status xmlns="cc:presence" result="true|false"/></iq>
//   <iq type="set" id><update xmlns="cc:presence" jid="bare" status><split ../>..</update></iq>
//   <iq type="result" id><agents xmlns="cc:agentinfo"><agent jid name jobno status><split ../></agent>..</agents></iq>
//   <iq type="result" id><calls xmlns="cc:calloption"><call callid room split status/>..</calls></iq>
//   <iq type="result" id/>                                          ping, addacd answer
//   <iq type="set" id><offer xmlns="cc:offer" jid callid room split clienttype timeout type="ACD_OFFER|
//       JOIN_ROOM|AGENT_OFFER"><x xmlns="cc:agent"><field var="first|last" value/></x><crm customerid/></offer></iq>
//   <iq type="result|error" id><accept|reject xmlns="cc:offer" callid room/></iq>
//   <iq type="result" id><switch|changehands|invite xmlns="cc:calloption" callid result="true|false"/></iq>
//   <iq type="set" id><depart xmlns="cc:offer" callid reason="close|appoint"/></iq>
//   <iq type="set" id><revoke xmlns="cc:offer" callid reason/></iq>
//   <message type="chat" from to id><body/><html><body/></html><thread/><delay xmlns="urn:xmpp:delay" stamp/>
//       <notify xmlns="cc:notify" code/><received xmlns="urn:xmpp:receipts" id/></message>
//   <message type="groupchat" from="room@muc.../nick" to id><body/><html/><call xmlns="cc:call" callid/>
//       <properties xmlns="cc:messageextent"><property name value/></properties></message>
//   <presence [type="unavailable"] from="room@muc.../nick"><x xmlns="http://jabber.org/protocol/muc#user">
//       <item nick role affiliation><reason/></item></x></presence>
//   <iq|message|presence type="error" id><error>text</error></iq|message|presence>   a refused request
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.ccagentinfo;
using agsXMPP.protocol.iq.cclogin;
using agsXMPP.protocol.iq.ccoffer;
using agsXMPP.protocol.iq.ccpresence;
using agsXMPP.protocol.iq.calloption;

namespace agsXMPP
{
    public delegate void XmlHandler(object sender, string xml);
    public delegate void ObjectHandler(object sender);
    public delegate void AgentLoginSuccessHander(object sender, AgentLogin agentLogin);
    public delegate void ObtainAgentsSuccessHander(object sender, List<Agent> listAgent);
    public delegate void RecvAgentStatusUpdateHandler(object sender, AgentStatusUpdate agentStatusUpdate);
    public delegate void CallOptionEventHandler(object sender, string callId, bool result);
    public delegate void RecvAcdOfferHander(object sender, Offer offer);
    public delegate void OfferRevokeEventHandler(object sender, OfferRevoke offerRevoke);
    public delegate void DepartOfferCallEventHandler(object sender, DepartOffer departOffer);

    public enum XmppConnectionState { Disconnected, Connected }

    public class Jid
    {
        public Jid(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0) { Resource = jid.Substring(slash + 1); jid = jid.Substring(0, slash); }
            int at = jid.IndexOf('@');
            if (at >= 0) { User = jid.Substring(0, at); Server = jid.Substring(at + 1); }
            else Server = jid;
        }

        public string User { get; }
        public string Server { get; }
        public string Resource { get; }
        public string Bare => string.IsNullOrEmpty(User) ? Server : User + "@" + Server;
        public override string ToString() => string.IsNullOrEmpty(Resource) ? Bare : Bare + "/" + Resource;
    }

    internal static class Wire
    {
        public static string Text(XElement x) =>
            x.ToString(SaveOptions.DisableFormatting).Replace("\r", "&#xD;").Replace("\n", "&#xA;");

        public static string A(XElement x, string name) => (string)x.Attribute(name);

        public static T Enum<T>(XElement x, string name, T otherwise) where T : struct =>
            System.Enum.TryParse(A(x, name), out T v) ? v : otherwise;

        public static XElement Child(XElement x, string name) => Children(x, name).FirstOrDefault();
        public static IEnumerable<XElement> Children(XElement x, string name) => x.Elements().Where(e => e.Name.LocalName == name);
    }

    public class XmppClientConnection
    {
        public delegate void MessageHandler(object sender, Message msg);
        public delegate void PresenceHandler(object sender, Presence pres);

        private readonly TcpClient _tcp;
        private readonly StreamWriter _writer;
        private int _nextId;
        private Jid _me;

        /// <summary>
        /// Unlike agsXMPP, whose constructor only stores server and port and which connects in
        /// Open, this stub connects here. If that fails, the connection stays Disconnected and
        /// every later stanza is dropped without an error.
        /// </summary>
        public XmppClientConnection(string server, int port)
        {
            try
            {
                _tcp = new TcpClient();
                _tcp.Connect(server, port);
                NetworkStream stream = _tcp.GetStream();
                _writer = new StreamWriter(stream, new UTF8Encoding(false));
                XmppConnectionState = XmppConnectionState.Connected;
                new Thread(() => ReadLoop(new StreamReader(stream, new UTF8Encoding(false)))) { IsBackground = true }.Start();
            }
            catch (SocketException)
            {
                XmppConnectionState = XmppConnectionState.Disconnected;
            }
        }

        public Jid AcdJid { get; set; }
        public XmppConnectionState XmppConnectionState { get; private set; }

        public event XmlHandler OnWriteXml, OnReadXml;
        public event AgentLoginSuccessHander OnAgentLoginSuccess;
        public event EventHandler OnAgentLoginFailed;
        public event ObjectHandler OnSigninSplitResult, OnSignoutSplitResult, OnChangeStatusResult, OnOffsiteLogin;
        public event ObtainAgentsSuccessHander OnObtainAgentsSuccess;
        public event RecvAgentStatusUpdateHandler OnRecvAgentStatusUpdate;
        public event MessageHandler OnMessage, OnRoomMessage;
        public event PresenceHandler OnPresence;
        public event CallOptionEventHandler OnSwitchCall, OnChangeHandsCall, OnInviteAgentJoinCall;
        public event RecvAcdOfferHander OnRecvAcdOffer, OnAcceptOfferResult, OnRejectOfferResult;
        public event DepartOfferCallEventHandler OnRecvDepartOfferCall;
        public event OfferRevokeEventHandler OnRecvOfferRevoke;
        public event Xml.StreamHandler OnIq;

        public void Open(string user, string server, string password, string resource, string portalBareJid)
        {
            _me = new Jid(user + "@" + server + "/" + resource);
            Iq("set", Ns("cc:login", "login", new XAttribute("user", user), new XAttribute("server", server),
                new XAttribute("resource", resource ?? ""), new XAttribute("password", password ?? ""), new XAttribute("portal", portalBareJid)));
        }

        public void Close()
        {
            XmppConnectionState = XmppConnectionState.Disconnected;
            _tcp.Close();
        }

        public void Logout()
        {
            Send(new XElement("presence", new XAttribute("type", "unavailable")));
            Close();
        }

        public void SigninSplit(List<string> splitIds) => Iq("set", Ns("cc:presence", "signin", Splits(splitIds)));
        public void SignoutSplit(List<string> splitIds) => Iq("set", Ns("cc:presence", "signout", Splits(splitIds)));

        public void ChangeMyStatus(AgentStatus status, string reasonId) =>
            Iq("set", Ns("cc:presence", "status", new XAttribute("value", status), new XAttribute("reason", reasonId ?? "")));

        public void SendHeartBeat() => SendHeartBeatPing();
        public string SendHeartBeatPing() => Iq("get", Ns("cc:ping", "ping"));
        public void AddACD(string jid) => Iq("set", Ns("cc:login", "addacd", new XAttribute("jid", jid)));
        public void GetAgentList() => GetAgentList(null, null, null);

        public void GetAgentList(List<string> bareJids, List<string> jobnos, List<string> splitIds) =>
            Iq("get", Ns("cc:agentinfo", "agents", Values("jid", bareJids), Values("jobno", jobnos), Values("split", splitIds)));

        public void GetCalls(List<string> splitIds, CallStatus status) =>
            Iq("get", Ns("cc:calloption", "calls", new XAttribute("status", status), Splits(splitIds)));

        public void AcceptOffer(string callId) => Iq("set", Ns("cc:offer", "accept", new XAttribute("callid", callId)));

        public void RejectOffer(string callId, bool isTimeOut) =>
            Iq("set", Ns("cc:offer", "reject", new XAttribute("callid", callId), new XAttribute("timeout", isTimeOut ? "true" : "false")));

        public void EnterRoom(string roomBareJid) =>
            Send(new XElement("presence", new XAttribute("to", roomBareJid + "/" + _me.User),
                new XElement(XName.Get("x", "http://jabber.org/protocol/muc"))));

        public void SwitchCall(string callId, Jid agent, string reasonId, int type) =>
            Iq("set", CallOption("switch", callId, agent, reasonId, new XAttribute("type", type)));

        public void ChangeHands(string callId, Jid agent, string reasonId) => Iq("set", CallOption("changehands", callId, agent, reasonId));
        public void CallJoin(string callId, Jid agent, string reasonId) => Iq("set", CallOption("invite", callId, agent, reasonId));

        public void SendChatMessage(string body, Jid to, string id, string html) => SendMessage("chat", body, to, id, html);
        public void SendRoomMessage(string body, Jid to, string id, string html) => SendMessage("groupchat", body, to, id, html);

        public void ReportEvent(string messageId, string body, Jid portal, bool urgent) =>
            Send(new XElement("message", new XAttribute("type", "chat"), new XAttribute("to", portal), new XAttribute("id", messageId ?? NewId()),
                new XElement("body", body ?? ""), Ns("cc:event", "event", new XAttribute("urgent", urgent ? "true" : "false"))));

        private void SendMessage(string type, string body, Jid to, string id, string html)
        {
            var m = new XElement("message", new XAttribute("type", type), new XAttribute("to", to), new XAttribute("id", id ?? NewId()),
                new XElement("body", body ?? ""));
            if (!string.IsNullOrEmpty(html))
                m.Add(new XElement("html", XElement.Parse("<body>" + html + "</body>")));
            Send(m);
        }

        private static XElement CallOption(string name, string callId, Jid agent, string reasonId, params object[] more) =>
            Ns("cc:calloption", name, new XAttribute("callid", callId), new XAttribute("agent", agent), new XAttribute("reason", reasonId ?? ""), more);

        private static XElement Ns(string ns, string name, params object[] content)
        {
            var e = new XElement(XName.Get(name, ns), content);
            foreach (XElement d in e.Descendants().Where(d => d.Name.Namespace == XNamespace.None)) d.Name = XName.Get(d.Name.LocalName, ns);
            return e;
        }

        private static IEnumerable<XElement> Splits(List<string> ids) =>
            (ids ?? new List<string>()).Select(i => new XElement("split", new XAttribute("id", i)));

        private static IEnumerable<XElement> Values(string name, List<string> values) =>
            (values ?? new List<string>()).Select(v => new XElement(name, v));

        private string NewId() => "c" + Interlocked.Increment(ref _nextId);

        private string Iq(string type, XElement child)
        {
            string id = NewId();
            var iq = new XElement("iq", new XAttribute("type", type), new XAttribute("id", id), child);
            if (AcdJid != null) iq.Add(new XAttribute("to", AcdJid));
            Send(iq);
            return id;
        }

        private void Send(XElement stanza)
        {
            if (_me != null && stanza.Attribute("from") == null) stanza.Add(new XAttribute("from", _me));
            string text = Wire.Text(stanza);
            lock (_tcp)
            {
                if (XmppConnectionState != XmppConnectionState.Connected) return;
                try { _writer.Write(text + "\n"); _writer.Flush(); }
                catch (IOException) { XmppConnectionState = XmppConnectionState.Disconnected; return; }
            }
            OnWriteXml?.Invoke(this, text);
        }

        private void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    OnReadXml?.Invoke(this, line);
                    try { Dispatch(XElement.Parse(line)); }
                    catch (Exception ex) { Console.Error.WriteLine("agsXMPP stand-in: stanza handler failed: " + ex); }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            XmppConnectionState = XmppConnectionState.Disconnected;
        }

        private void Dispatch(XElement x)
        {
            switch (x.Name.LocalName)
            {
                case "message":
                    var msg = new Message(x);
                    if (msg.Type == MessageType.groupchat) OnRoomMessage?.Invoke(this, msg);
                    else OnMessage?.Invoke(this, msg);
                    break;
                case "presence":
                    OnPresence?.Invoke(this, new Presence(x));
                    break;
                case "iq":
                    var iq = new IQ(x);
                    XElement c = x.Elements().FirstOrDefault(e => e.Name.LocalName != "error");
                    if (c != null) DispatchIq(Wire.A(x, "type"), c);
                    OnIq?.Invoke(this, iq);
                    break;
            }
        }

        private void DispatchIq(string type, XElement c)
        {
            bool ok = type != "error";
            bool result = Wire.A(c, "result") == "true";
            string callId = Wire.A(c, "callid");
            switch (c.Name.NamespaceName + " " + c.Name.LocalName)
            {
                case "cc:login login":
                    if (ok) OnAgentLoginSuccess?.Invoke(this, new AgentLogin(c));
                    else OnAgentLoginFailed?.Invoke(this, EventArgs.Empty);
                    break;
                case "cc:login offsite": OnOffsiteLogin?.Invoke(this); break;
                case "cc:presence signin": OnSigninSplitResult?.Invoke(result); break;
                case "cc:presence signout": OnSignoutSplitResult?.Invoke(result); break;
                case "cc:presence status": OnChangeStatusResult?.Invoke(result ? "true" : "false"); break;
                case "cc:presence update": OnRecvAgentStatusUpdate?.Invoke(this, new AgentStatusUpdate(c)); break;
                case "cc:agentinfo agents":
                    if (ok) OnObtainAgentsSuccess?.Invoke(this, Wire.Children(c, "agent").Select(a => new Agent(a)).ToList());
                    break;
                case "cc:calloption switch": OnSwitchCall?.Invoke(this, callId, result); break;
                case "cc:calloption changehands": OnChangeHandsCall?.Invoke(this, callId, result); break;
                case "cc:calloption invite": OnInviteAgentJoinCall?.Invoke(this, callId, result); break;
                case "cc:offer offer": OnRecvAcdOffer?.Invoke(this, new Offer(c)); break;
                case "cc:offer accept": if (ok) OnAcceptOfferResult?.Invoke(this, new Offer(c)); break;
                case "cc:offer reject": if (ok) OnRejectOfferResult?.Invoke(this, new Offer(c)); break;
                case "cc:offer depart": OnRecvDepartOfferCall?.Invoke(this, new DepartOffer(c)); break;
                case "cc:offer revoke": OnRecvOfferRevoke?.Invoke(this, new OfferRevoke(c)); break;
            }
        }
    }
}

namespace agsXMPP.Xml
{
    public delegate void StreamHandler(object sender, Dom.Node e);
}
