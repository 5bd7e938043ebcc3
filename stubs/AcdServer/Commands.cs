// Stand-in ACD server: the text commands read from standard input (or passed to Server.Command by tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AcdServer
{
    public partial class Server
    {
        public const string Usage =
            "customer SPLIT [FIRST|-] [LAST|-] [type=normal|web] [crm=ID] [user=NAME]  -> CALLID ROOM AGENT|waiting\n" +
            "say ROOM|CALLID TEXT                 customer message to the room\n" +
            "system ROOM|CALLID true|false TEXT   message from the room's ACD resource with property agent=true|false\n" +
            "notify AGENT CODE [TEXT]             notify 5001..5005 to an online agent (user or bare JID)\n" +
            "revoke CALLID [REASON]               withdraw the pending offer; the call ends\n" +
            "depart CALLID [close|appoint]        the customer leaves; the call ends\n" +
            "kick ROOM|CALLID NICK [REASON]       remove an occupant from the room\n" +
            "notice PORTAL TITLE [TEXT]           new portal notice created now\n" +
            "state                                agents and calls";

        /// <summary>Runs one command line and returns its answer (an "error: ..." line when refused).</summary>
        public string Command(string line)
        {
            string[] w = (line ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string Rest(int from) => string.Join(" ", w.Skip(from));
            lock (_gate)
            {
                switch (w[0])
                {
                    case "customer" when w.Length >= 2: return Customer(w.Skip(1).ToList());
                    case "say" when w.Length >= 3:
                        {
                            Call call = FindCall(w[1]);
                            if (call == null || call.Ended) return "error: no room " + w[1];
                            return ToRoom(call, RoomMessage(Rest(2)), call.Customer).ToString();
                        }
                    case "system" when w.Length >= 4:
                        {
                            Call call = FindCall(w[1]);
                            if (call == null || call.Ended) return "error: no room " + w[1];
                            XElement m = RoomMessage(Rest(3));
                            m.Add(Ns("cc:messageextent", "properties", new XElement("property", new XAttribute("name", "agent"), new XAttribute("value", w[2]))));
                            return ToRoom(call, m, "ACD").ToString();
                        }
                    case "notify" when w.Length >= 3:
                        {
                            AgentState ag = FindAgent(w[1]);
                            if (ag == null) return "error: no agent " + w[1];
                            var m = new XElement("message", new XAttribute("type", "chat"), new XAttribute("from", AcdJid), new XAttribute("id", NewId("n")),
                                new XElement("body", Rest(3)), Ns("cc:notify", "notify", new XAttribute("code", w[2])));
                            return Deliver(ag, m, false) ? "sent" : "error: agent offline";
                        }
                    case "revoke" when w.Length >= 2:
                        {
                            Call call = FindCall(w[1]);
                            if (call == null || call.Offered == null) return "error: no pending offer for " + w[1];
                            AgentState ag = FindAgent(call.Offered);
                            Push(ag, Ns("cc:offer", "revoke", new XAttribute("callid", call.Id), new XAttribute("reason", Rest(2))));
                            call.Offered = null;
                            call.Ended = call.Owner == null;
                            return ag.Bare;
                        }
                    case "depart" when w.Length >= 2:
                        {
                            Call call = FindCall(w[1]);
                            if (call == null || call.Ended) return "error: no call " + w[1];
                            string reason = w.Length > 2 ? w[2] : "close";
                            List<AgentState> told = call.Allowed.Select(FindAgent).Where(a => a.Session != null).ToList();
                            told.ForEach(a => Push(a, Ns("cc:offer", "depart", new XAttribute("callid", call.Id), new XAttribute("reason", reason))));
                            if (call.Offered != null) Push(FindAgent(call.Offered), Ns("cc:offer", "revoke", new XAttribute("callid", call.Id), new XAttribute("reason", "对方已关闭")));
                            call.Ended = true;
                            call.Offered = null;
                            return told.Count.ToString();
                        }
                    case "kick" when w.Length >= 3:
                        {
                            Call call = FindCall(w[1]);
                            if (call == null || !call.Occupants.ContainsKey(w[2])) return "error: no occupant " + w[2];
                            AgentState ag = FindAgent(call.Occupants[w[2]]);
                            call.Occupants.Remove(w[2]);
                            call.Allowed.Remove(ag.Bare);
                            RoomPresence(call, w[2], "unavailable", "none", "none", Rest(3), ag.Session == null ? null : ag);
                            return ag.Bare;
                        }
                    case "notice" when w.Length >= 3:
                        {
                            XElement portal = _data.Elements("portal").FirstOrDefault(p => A(p, "user") == w[1]);
                            if (portal == null) return "error: no portal " + w[1];
                            string id = NewId("N");
                            portal.Add(new XElement("notice", new XAttribute("id", id), new XAttribute("title", w[2]), new XAttribute("author", "ACD"),
                                new XAttribute("creator", "acd"), new XAttribute("createTime", DateTime.Now.ToString("s")), Rest(3)));
                            return id;
                        }
                    case "state":
                        return string.Join("\n", _agents.Select(a => $"{a.Bare} {a.Status} signed-in:{string.Join(",", a.SignedIn)}")
                            .Concat(_calls.Select(k => $"{k.Id} {k.Room} split:{k.Split} {CallStatus(k)} owner:{k.Owner} offered:{k.Offered} occupants:{string.Join(",", k.Occupants.Keys)}")));
                    default:
                        return "error: unknown command\n" + Usage;
                }
            }
        }

        private AgentState FindAgent(string key) => _agents.FirstOrDefault(a => a.Bare == key || a.User == key);

        private XElement RoomMessage(string text) =>
            new XElement("message", new XAttribute("type", "groupchat"), new XAttribute("id", NewId("m")), new XElement("body", text));

        private string Customer(List<string> w)
        {
            if (!_data.Elements("split").Any(e => A(e, "id") == w[0])) return "error: no split " + w[0];
            Dictionary<string, string> opts = w.Where(x => x.Contains("=")).ToDictionary(x => x.Split('=')[0], x => x.Substring(x.IndexOf('=') + 1));
            List<string> names = w.Skip(1).Where(x => !x.Contains("=")).Select(x => x == "-" ? null : x).ToList();
            string id = NewId("call");
            var call = new Call
            {
                Id = id,
                Room = "room" + id.Substring(4) + "@muc." + Domain,
                Split = w[0],
                Customer = opts.TryGetValue("user", out string user) ? user : "guest" + id.Substring(4),
                First = names.ElementAtOrDefault(0),
                Last = names.ElementAtOrDefault(1),
                ClientType = opts.TryGetValue("type", out string type) ? type : "normal",
                Crm = opts.TryGetValue("crm", out string crm) ? crm : null
            };
            _calls.Add(call);
            Dispatch();
            return $"{call.Id} {call.Room} {call.Offered ?? "waiting"}";
        }
    }
}
