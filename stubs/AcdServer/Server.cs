// Stand-in for the call centre's ACD/XMPP server and its portal web API (Portal.cs). It speaks the wire
// format written at the top of stubs/agsXMPP/XmppClientConnection.cs and keeps its data in Data/acd.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace AcdServer
{
    internal sealed class Session
    {
        public TcpClient Tcp;
        public StreamWriter Writer;
        public AgentState Agent;
        public string FullJid;

        public void Send(XElement stanza)
        {
            lock (this)
            {
                try { Writer.Write(Server.Text(stanza) + "\n"); Writer.Flush(); }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
            }
        }

        public void Close() => Tcp.Close();
    }

    internal sealed class AgentState
    {
        public XElement Data;
        public string User, Bare, Password, Portal;
        public Dictionary<string, int> Splits = new Dictionary<string, int>();
        public string Status = "LOGOUT";
        public HashSet<string> SignedIn;
        public Session Session;
        public List<XElement> Offline = new List<XElement>();
        public DateTime LoginTime, LogoutTime, AwaySince;
        public int Logins, Calls, Msgs, Missed, Timeouts, AwayCount;
        public double AwaySeconds;
        public string Room;
        public string this[string attribute] => (string)Data.Attribute(attribute) ?? "";
    }

    internal sealed class Call
    {
        public string Id, Room, Split, Customer, First, Last, ClientType, Crm, Owner, Offered, OfferType;
        public bool Ended;
        public int OfferSeq;
        public Timer Ring;
        public HashSet<string> Tried = new HashSet<string>(), Allowed = new HashSet<string>();
        public Dictionary<string, string> Occupants = new Dictionary<string, string>();
    }

    public partial class Server
    {
        private static readonly string[] Settable = { "READY", "FREE", "AUX", "ACW" };
        private readonly object _gate = new object();
        private readonly string _dataDir;
        private readonly XElement _data;
        private readonly List<AgentState> _agents;
        private readonly List<Call> _calls = new List<Call>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly string _run = Guid.NewGuid().ToString("N").Substring(0, 6);
        private int _seq;
        private TcpListener _listener;

        /// <summary>dataDir holds acd.xml (uploads go to dataDir/Uploads). Port 0 picks a free port; cmpPort -1 serves
        /// the management platform on the portal's HTTP port. The chosen ports are readable after Start.</summary>
        public Server(string dataDir, int xmppPort, int httpPort, int cmpPort = -1)
        {
            _dataDir = dataDir;
            XmppPort = xmppPort;
            HttpPort = httpPort;
            CmpPort = cmpPort;
            _data = XElement.Load(Path.Combine(dataDir, "acd.xml"));
            Domain = (string)_data.Attribute("domain");
            AcdJid = (string)_data.Attribute("user") + "@" + Domain;
            _agents = _data.Elements("portal").SelectMany(p => p.Elements("agent").Select(a => new AgentState
            {
                Data = a,
                User = (string)a.Attribute("user"),
                Bare = (string)a.Attribute("user") + "@" + Domain,
                Password = (string)a.Attribute("password"),
                Portal = (string)p.Attribute("user") + "@" + Domain,
                Splits = a.Elements("split").ToDictionary(s => (string)s.Attribute("id"), s => (int?)s.Attribute("level") ?? 1),
                SignedIn = new HashSet<string>(a.Elements("split").Where(s => (bool?)s.Attribute("signin") == true).Select(s => (string)s.Attribute("id")))
            })).ToList();
        }

        /// <summary>The program's folder + Data (where Data/acd.xml is copied, also into projects that reference this one).</summary>
        public static string DefaultDataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public int XmppPort { get; private set; }
        public int HttpPort { get; private set; }
        public int CmpPort { get; private set; }
        public string Domain { get; }
        public string AcdJid { get; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, XmppPort);
            _listener.Start();
            XmppPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            StartHttp();
        }

        public void Stop()
        {
            _listener.Stop();
            StopHttp();
            lock (_gate) _sessions.ToList().ForEach(s => s.Close());
        }

        /// <summary>
        /// Each stanza goes out as one line of XML ended by "\n". Carriage returns and line feeds
        /// inside it are escaped so that a stanza never spans two lines, and ReadLoop parses each
        /// non-blank line on its own. A standard XMPP server instead exchanges stanzas inside one
        /// continuous XML stream opened by a stream header; this stub has no stream header at all.
        /// </summary>
        internal static string Text(XElement x) =>
            x.ToString(SaveOptions.DisableFormatting).Replace("\r", "&#xD;").Replace("\n", "&#xA;");

        private static string A(XElement x, string name) => (string)x.Attribute(name);
        private static string Bare(string jid) => jid == null ? null : jid.Split('/')[0];
        private string NewId(string prefix) => prefix + Interlocked.Increment(ref _seq) + "-" + _run;

        private static XElement Ns(string ns, string name, params object[] content)
        {
            var e = new XElement(XName.Get(name, ns), content);
            foreach (XElement d in e.Descendants().Where(d => d.Name.Namespace == XNamespace.None)) d.Name = XName.Get(d.Name.LocalName, ns);
            return e;
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = _listener.AcceptTcpClient();
                    var s = new Session { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) };
                    lock (_gate) _sessions.Add(s);
                    new Thread(() => ReadLoop(s)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void ReadLoop(Session s)
        {
            try
            {
                var reader = new StreamReader(s.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    XElement x;
                    try { x = XElement.Parse(line); }
                    catch (XmlException) { continue; }
                    lock (_gate) Handle(s, x);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException) { }
            lock (_gate)
            {
                GoOffline(s);
                _sessions.Remove(s);
            }
            s.Close();
        }

        private void Handle(Session s, XElement x)
        {
            switch (x.Name.LocalName)
            {
                case "iq": HandleIq(s, x); break;
                case "presence":
                    // Presence with a "to" and no type joins a room. Presence to a room with type
                    // "unavailable" matches neither branch and is ignored, so in this stub an
                    // agent leaves a room only by going offline (GoOffline). In an XEP-0045 room,
                    // unavailable presence sent to the room JID makes the occupant exit.
                    if (A(x, "to") != null && A(x, "type") == null) EnterRoom(s, x);
                    else if (A(x, "to") == null && A(x, "type") == "unavailable") GoOffline(s);
                    break;
                case "message":
                    if (s.Agent != null) HandleMessage(s, x);
                    break;
            }
        }

        private XElement Iq(Session to, string type, string id, params object[] content) =>
            new XElement("iq", new XAttribute("type", type), new XAttribute("id", id), new XAttribute("from", AcdJid),
                to.FullJid == null ? null : new XAttribute("to", to.FullJid), content);

        private void Push(AgentState ag, XElement child)
        {
            if (ag.Session != null) ag.Session.Send(Iq(ag.Session, "set", NewId("s"), child));
        }

        private XElement SplitItem(AgentState ag, string id)
        {
            XElement split = _data.Elements("split").FirstOrDefault(e => A(e, "id") == id);
            return new XElement("split", new XAttribute("id", id), new XAttribute("name", split == null ? "" : A(split, "name")),
                new XAttribute("sign", ag.SignedIn.Contains(id) ? "SIGNIN" : "SIGNOUT"),
                new XAttribute("available", split == null ? "false" : A(split, "available") ?? "true"), new XAttribute("level", ag.Splits[id]));
        }

        private IEnumerable<XElement> SplitItems(AgentState ag) => ag.Splits.Keys.Select(id => SplitItem(ag, id));

        private void HandleIq(Session s, XElement x)
        {
            string id = A(x, "id");
            XElement c = x.Elements().FirstOrDefault();
            string key = c == null ? "" : c.Name.NamespaceName + " " + c.Name.LocalName;
            AgentState ag = s.Agent;
            if (key == "cc:ping ping") { s.Send(Iq(s, "result", id)); return; }
            if (key == "cc:login login") { Login(s, id, c); return; }
            if (ag == null)
            {
                // In this stub an error carries its condition as the text of a bare error element.
                // RFC 6120 instead puts an empty condition element, in the
                // urn:ietf:params:xml:ns:xmpp-stanzas namespace, inside an error element that has
                // a type attribute.
                s.Send(Iq(s, "error", id, new XElement("error", "not-authorized")));
                return;
            }
            switch (key)
            {
                case "cc:login addacd":
                    s.Send(Iq(s, Bare(A(c, "jid")) == AcdJid ? "result" : "error", id));
                    break;
                case "cc:presence signin":
                case "cc:presence signout":
                    {
                        List<string> ids = c.Elements().Select(e => A(e, "id")).ToList();
                        bool ok = ids.Count > 0 && ids.All(ag.Splits.ContainsKey);
                        if (ok) ids.ForEach(i => { if (c.Name.LocalName == "signin") ag.SignedIn.Add(i); else ag.SignedIn.Remove(i); });
                        s.Send(Iq(s, "result", id, Ns("cc:presence", c.Name.LocalName, new XAttribute("result", ok ? "true" : "false"))));
                        if (ok) { PushStatus(ag); Dispatch(); }
                        break;
                    }
                case "cc:presence status":
                    {
                        string value = A(c, "value");
                        bool ok = Settable.Contains(value);
                        if (ok) SetStatus(ag, value);
                        s.Send(Iq(s, "result", id, Ns("cc:presence", "status", new XAttribute("result", ok ? "true" : "false"))));
                        if (ok) { PushStatus(ag); Dispatch(); }
                        break;
                    }
                case "cc:agentinfo agents":
                    {
                        Func<string, List<string>> values = n => c.Elements().Where(e => e.Name.LocalName == n).Select(e => e.Value).ToList();
                        List<string> jids = values("jid"), jobnos = values("jobno"), splits = values("split");
                        var found = _agents.Where(a => a.Portal == ag.Portal && (jids.Count == 0 || jids.Contains(a.Bare))
                            && (jobnos.Count == 0 || jobnos.Contains(a["jobno"])) && (splits.Count == 0 || splits.Any(a.Splits.ContainsKey)));
                        s.Send(Iq(s, "result", id, Ns("cc:agentinfo", "agents", found.Select(a => new XElement("agent", new XAttribute("jid", a.Bare),
                            new XAttribute("name", a["name"]), new XAttribute("jobno", a["jobno"]), new XAttribute("status", a.Status), SplitItems(a))))));
                        break;
                    }
                case "cc:calloption calls":
                    {
                        List<string> splits = c.Elements().Select(e => A(e, "id")).ToList();
                        string status = A(c, "status");
                        var found = _calls.Where(k => (splits.Count == 0 || splits.Contains(k.Split)) && (status == "all" || CallStatus(k) == status));
                        s.Send(Iq(s, "result", id, Ns("cc:calloption", "calls", found.Select(k => new XElement("call", new XAttribute("callid", k.Id),
                            new XAttribute("room", k.Room), new XAttribute("split", k.Split), new XAttribute("status", CallStatus(k)))))));
                        break;
                    }
                case "cc:offer accept":
                    {
                        Call call = FindCall(A(c, "callid"));
                        bool ok = call != null && !call.Ended && call.Offered == ag.Bare;
                        if (ok)
                        {
                            call.Offered = null;
                            call.Allowed.Add(ag.Bare);
                            if (call.OfferType != "JOIN_ROOM") call.Owner = ag.Bare;
                            ag.Calls++;
                        }
                        s.Send(Iq(s, ok ? "result" : "error", id, Ns("cc:offer", "accept", new XAttribute("callid", A(c, "callid") ?? ""),
                            new XAttribute("room", call?.Room ?? ""))));
                        break;
                    }
                case "cc:offer reject":
                    {
                        Call call = FindCall(A(c, "callid"));
                        bool ok = call != null && !call.Ended && call.Offered == ag.Bare;
                        if (ok)
                        {
                            call.Offered = null;
                            call.Tried.Add(ag.Bare);
                            ag.Missed++;
                            if (A(c, "timeout") == "true") ag.Timeouts++;
                        }
                        s.Send(Iq(s, ok ? "result" : "error", id, Ns("cc:offer", "reject", new XAttribute("callid", A(c, "callid") ?? ""))));
                        if (ok) Dispatch();
                        break;
                    }
                case "cc:calloption switch":
                case "cc:calloption changehands":
                case "cc:calloption invite":
                    {
                        bool ok = Transfer(ag, c.Name.LocalName, FindCall(A(c, "callid")), Bare(A(c, "agent")));
                        s.Send(Iq(s, "result", id, Ns("cc:calloption", c.Name.LocalName, new XAttribute("callid", A(c, "callid") ?? ""),
                            new XAttribute("result", ok ? "true" : "false"))));
                        break;
                    }
                default:
                    s.Send(Iq(s, "error", id, new XElement("error", "feature-not-implemented")));
                    break;
            }
        }

        private void Login(Session s, string id, XElement c)
        {
            string bare = A(c, "user") + "@" + A(c, "server");
            AgentState ag = _agents.FirstOrDefault(a => a.Bare == bare);
            if (ag == null || ag.Password != A(c, "password") || ag.Portal != Bare(A(c, "portal")))
            {
                s.Send(Iq(s, "error", id, Ns("cc:login", "login"), new XElement("error", "not-authorized")));
                return;
            }
            if (ag.Session != null && ag.Session != s)
            {
                Session old = ag.Session;
                old.Send(Iq(old, "set", NewId("s"), Ns("cc:login", "offsite")));
                old.Agent = null;
                old.Close();
            }
            else if (ag.Session == null)
            {
                ag.Logins++;
                ag.LoginTime = DateTime.Now;
            }
            ag.Session = s;
            s.Agent = ag;
            s.FullJid = bare + "/" + A(c, "resource");
            ag.Status = "READY";
            s.Send(Iq(s, "result", id, Ns("cc:login", "login", new XAttribute("status", ag.Status), SplitItems(ag))));
            foreach (XElement m in ag.Offline)
            {
                m.SetAttributeValue("to", s.FullJid);
                s.Send(m);
            }
            ag.Offline.Clear();
        }

        private void GoOffline(Session s)
        {
            AgentState ag = s.Agent;
            s.Agent = null;
            if (ag == null || ag.Session != s) return;
            ag.Session = null;
            ag.LogoutTime = DateTime.Now;
            SetStatus(ag, "LOGOUT");
            foreach (Call call in _calls)
            {
                foreach (string nick in call.Occupants.Where(o => o.Value == ag.Bare).Select(o => o.Key).ToList())
                {
                    call.Occupants.Remove(nick);
                    RoomPresence(call, nick, "unavailable", "participant", "member", null);
                }
                if (call.Offered == ag.Bare) { call.Offered = null; call.Tried.Add(ag.Bare); }
            }
            Dispatch();
        }

        private void SetStatus(AgentState ag, string status)
        {
            if (ag.Status == "AUX" && status != "AUX") ag.AwaySeconds += (DateTime.Now - ag.AwaySince).TotalSeconds;
            if (ag.Status != "AUX" && status == "AUX") { ag.AwayCount++; ag.AwaySince = DateTime.Now; }
            ag.Status = status;
        }

        private void PushStatus(AgentState ag) =>
            Push(ag, Ns("cc:presence", "update", new XAttribute("jid", ag.Bare), new XAttribute("status", ag.Status), SplitItems(ag)));

        private string CallStatus(Call k) =>
            k.Ended ? "end" : k.Owner == null ? "waiting" : FindAgent(k.Owner).Status == "FREE" || FindAgent(k.Owner).Status == "READY" ? "talking" : "free";

        private Call FindCall(string key) =>
            _calls.LastOrDefault(k => k.Id == key || k.Room == key || k.Room.Split('@')[0] == key);

        private bool Transfer(AgentState ag, string kind, Call call, string target)
        {
            if (call == null || call.Ended || !call.Allowed.Contains(ag.Bare) || call.Offered != null || target == ag.Bare) return false;
            if (target == ag.Portal)
            {
                if (kind == "invite") return false;
                call.Owner = null;
                call.Tried.Clear();
                call.Tried.Add(ag.Bare);
                Dispatch();
                return true;
            }
            AgentState to = _agents.FirstOrDefault(a => a.Bare == target && a.Portal == ag.Portal);
            if (to == null || to.Session == null) return false;
            Offer(call, to, kind == "invite" ? "JOIN_ROOM" : "AGENT_OFFER");
            return true;
        }

        private void Dispatch()
        {
            foreach (Call call in _calls.Where(k => !k.Ended && k.Owner == null && k.Offered == null).ToList())
            {
                AgentState to = _agents.Where(a => a.Session != null && (a.Status == "FREE" || a.Status == "READY") && a.SignedIn.Contains(call.Split)
                        && !call.Tried.Contains(a.Bare) && !_calls.Any(k => k.Offered == a.Bare))
                    .OrderBy(a => _calls.Count(k => !k.Ended && k.Owner == a.Bare)).ThenBy(a => a.Splits[call.Split]).FirstOrDefault();
                if (to != null) Offer(call, to, "ACD_OFFER");
            }
        }

        private void Offer(Call call, AgentState to, string type)
        {
            call.Offered = to.Bare;
            call.OfferType = type;
            XElement split = _data.Elements("split").FirstOrDefault(e => A(e, "id") == call.Split);
            string timeout = (string)split?.Attribute("timeout") ?? "30";
            int seq = ++call.OfferSeq;
            call.Ring?.Dispose();
            call.Ring = new Timer(_ => RingTimeout(call, seq), null, int.Parse(timeout) * 1000, Timeout.Infinite);
            var offer = Ns("cc:offer", "offer", new XAttribute("jid", call.Customer + "@" + Domain), new XAttribute("callid", call.Id),
                new XAttribute("room", call.Room), new XAttribute("split", call.Split), new XAttribute("clienttype", call.ClientType),
                new XAttribute("timeout", timeout), new XAttribute("type", type));
            if (call.First != null || call.Last != null)
                offer.Add(Ns("cc:agent", "x", Field("first", call.First), Field("last", call.Last)));
            if (call.Crm != null) offer.Add(new XElement(XName.Get("crm", "cc:offer"), new XAttribute("customerid", call.Crm)));
            Push(to, offer);
        }

        /// <summary>An offer still ringing when its split's timeout ends is revoked, and the call goes to the next agent.</summary>
        private void RingTimeout(Call call, int seq)
        {
            lock (_gate)
            {
                if (call.Ended || call.Offered == null || call.OfferSeq != seq) return;
                AgentState ag = FindAgent(call.Offered);
                Push(ag, Ns("cc:offer", "revoke", new XAttribute("callid", call.Id), new XAttribute("reason", "等待超时")));
                call.Offered = null;
                call.Tried.Add(ag.Bare);
                ag.Missed++;
                ag.Timeouts++;
                Dispatch();
            }
        }

        private static XElement Field(string var, string value) =>
            value == null ? null : new XElement("field", new XAttribute("var", var), new XAttribute("value", value));

        private void EnterRoom(Session s, XElement x)
        {
            string to = A(x, "to");
            Call call = _calls.FirstOrDefault(k => k.Room == Bare(to) && !k.Ended);
            string nick = to.Contains("/") ? to.Substring(to.IndexOf('/') + 1) : s.Agent?.User;
            if (s.Agent == null || call == null || !call.Allowed.Contains(s.Agent.Bare))
            {
                s.Send(new XElement("presence", new XAttribute("type", "error"), new XAttribute("from", to), new XElement("error", "forbidden")));
                return;
            }
            call.Occupants[nick] = s.Agent.Bare;
            s.Agent.Room = call.Room;
            // Only the newcomer's presence goes out, and it goes to every occupant, the newcomer
            // included. In this stub the newcomer gets no presence from those already in the room,
            // and its own presence carries no status code 110. XEP-0045 has a room send both on
            // join.
            RoomPresence(call, nick, null, "participant", "member", null);
        }

        private void RoomPresence(Call call, string nick, string type, string role, string affiliation, string reason, AgentState also = null)
        {
            var item = new XElement("item", new XAttribute("nick", nick), new XAttribute("role", role), new XAttribute("affiliation", affiliation),
                reason == null ? null : new XElement("reason", reason));
            foreach (AgentState ag in Occupants(call).Concat(also == null ? new AgentState[0] : new[] { also }))
                ag.Session.Send(new XElement("presence", type == null ? null : new XAttribute("type", type), new XAttribute("from", call.Room + "/" + nick),
                    new XAttribute("to", ag.Session.FullJid), Ns("http://jabber.org/protocol/muc#user", "x", item)));
        }

        private IEnumerable<AgentState> Occupants(Call call) =>
            call.Occupants.Values.Distinct().Select(b => _agents.First(a => a.Bare == b)).Where(a => a.Session != null).ToList();

        private void HandleMessage(Session s, XElement x)
        {
            AgentState ag = s.Agent;
            string to = Bare(A(x, "to"));
            var copy = new XElement(x);
            if (A(x, "type") == "groupchat")
            {
                Call call = _calls.FirstOrDefault(k => k.Room == to && !k.Ended);
                string nick = call?.Occupants.FirstOrDefault(o => o.Value == ag.Bare).Key;
                if (nick == null) { Error(s, x, "not-acceptable"); return; }
                ag.Msgs++;
                ToRoom(call, copy, nick);
                return;
            }
            XElement ev = x.Elements().FirstOrDefault(e => e.Name == XName.Get("event", "cc:event"));
            if (ev != null && to == ag.Portal)
            {
                _data.Elements("portal").First(p => A(p, "user") + "@" + Domain == ag.Portal).Add(new XElement("event",
                    new XAttribute("id", A(x, "id") ?? ""), new XAttribute("from", ag.Bare), new XAttribute("urgent", A(ev, "urgent") ?? "false"),
                    new XAttribute("time", DateTime.Now.ToString("s")), (string)x.Element("body") ?? ""));
                s.Send(new XElement("message", new XAttribute("type", "chat"), new XAttribute("from", ag.Portal), new XAttribute("to", s.FullJid),
                    new XAttribute("id", NewId("r")), new XElement(XName.Get("received", "urn:xmpp:receipts"), new XAttribute("id", A(x, "id") ?? ""))));
                return;
            }
            AgentState target = _agents.FirstOrDefault(a => a.Bare == to);
            if (target == null) { Error(s, x, "item-not-found"); return; }
            ag.Msgs++;
            copy.SetAttributeValue("from", s.FullJid);
            Deliver(target, copy, true);
        }

        private void Error(Session s, XElement x, string condition) =>
            s.Send(new XElement("message", new XAttribute("type", "error"), new XAttribute("from", A(x, "to") ?? ""), new XAttribute("to", s.FullJid),
                new XAttribute("id", A(x, "id") ?? ""), new XElement("error", condition)));

        private bool Deliver(AgentState target, XElement msg, bool keepOffline)
        {
            if (target.Session != null)
            {
                msg.SetAttributeValue("to", target.Session.FullJid);
                target.Session.Send(msg);
                return true;
            }
            if (keepOffline)
            {
                msg.Add(new XElement(XName.Get("delay", "urn:xmpp:delay"), new XAttribute("stamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"))));
                target.Offline.Add(msg);
            }
            return false;
        }

        private int ToRoom(Call call, XElement msg, string nick)
        {
            msg.SetAttributeValue("from", call.Room + "/" + nick);
            msg.SetAttributeValue("type", "groupchat");
            msg.Add(Ns("cc:call", "call", new XAttribute("callid", call.Id)));
            List<AgentState> occupants = Occupants(call).ToList();
            occupants.ForEach(a => Deliver(a, new XElement(msg), false));
            return occupants.Count;
        }
    }
}
