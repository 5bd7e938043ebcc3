// Stand-in ACD server: the portal web API and the management-platform API, as documented at the top of
// 004_AlreVikService/src/media/HttpService.cs, answered from Data/acd.xml and the live state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AcdServer
{
    public partial class Server
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();   // token -> portal bare JID
        private readonly Dictionary<string, string> _cmpSessions = new Dictionary<string, string>(); // session -> staff bare JID
        private readonly Dictionary<string, string> _uploads = new Dictionary<string, string>();  // file id -> file name ("" = not yet uploaded)
        private HttpListener _http;

        private void StartHttp()
        {
            HttpPort = HttpPort == 0 ? FreePort() : HttpPort;
            CmpPort = CmpPort == 0 ? FreePort() : CmpPort < 0 ? HttpPort : CmpPort;
            _http = new HttpListener();
            _http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            if (CmpPort != HttpPort) _http.Prefixes.Add("http://127.0.0.1:" + CmpPort + "/");
            _http.Start();
            new Thread(HttpLoop) { IsBackground = true }.Start();
        }

        private void StopHttp() => _http.Close();

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private string UploadDir => Path.Combine(_dataDir, "Uploads");

        private void HttpLoop()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = _http.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
                }
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException) { }
        }

        private void Answer(HttpListenerContext ctx)
        {
            int status = 200;
            object body;
            try
            {
                byte[] posted = null;
                if (ctx.Request.HttpMethod == "POST")
                    using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); posted = ms.ToArray(); }
                lock (_gate) body = Route(ctx.Request, posted, ref status);
            }
            catch (Exception ex)
            {
                status = 500;
                body = new XElement("error", ex.Message);
            }
            ctx.Response.StatusCode = status;
            byte[] bytes = body as byte[];
            if (bytes == null)
            {
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                bytes = Encoding.UTF8.GetBytes(((XElement)body).ToString(SaveOptions.DisableFormatting));
            }
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private object Route(HttpListenerRequest req, byte[] posted, ref int status)
        {
            NameValueCollection q = req.QueryString;
            string path = req.Url.AbsolutePath, baseUrl = "http://" + req.Url.Authority;
            if (path.StartsWith("/files/"))
            {
                string id = path.Substring(7);
                if (!_uploads.ContainsKey(id) || (posted == null && _uploads[id] == "")) { status = 404; return new XElement("error", "no such file"); }
                if (posted == null) return File.ReadAllBytes(Path.Combine(UploadDir, id));
                Store(id, q["name"], posted);
                return new XElement("url", baseUrl + path);
            }
            if (path == "/onlinecall/update/UpdateControl.xml") return UpdateControl();
            if (path.StartsWith(UpdateFiles + "/"))
            {
                byte[] zip = UpdateZip(Uri.UnescapeDataString(path.Substring(UpdateFiles.Length + 1)));
                if (zip == null) status = 404;
                return zip ?? (object)new XElement("error", "no such file");
            }
            if (path.Replace("//", "/") == "/XQRobot/services/Search" && posted != null) return SearchFaq(posted);
            switch (path)
            {
                case "/media/uploadFiles.htm" when posted != null:
                    {
                        string id = NewId("f");
                        Store(id, q["name"], posted);
                        return new XElement("url", baseUrl + "/files/" + id);
                    }
                case "/cmp/login":
                    {
                        AgentState ag = _agents.FirstOrDefault(a => a.Bare == q["staff"]);
                        if (ag == null) { status = 404; return new XElement("error", "unknown staff"); }
                        string session = NewId("S");
                        _cmpSessions[session] = ag.Bare;
                        return new XElement("session", session);
                    }
                case "/cmp/version":
                case "/cmp/log":
                    {
                        NameValueCollection f = path == "/cmp/log" ? Form(posted) : q;
                        if (f["session"] == null || !_cmpSessions.ContainsKey(f["session"])) { status = 403; return new XElement("error", "bad session"); }
                        AgentState ag = FindAgent(_cmpSessions[f["session"]]);
                        if (path == "/cmp/version") ag.Data.SetAttributeValue("clientVersion", f["version"]);
                        else ag.Data.Add(new XElement("log", new XAttribute("time", DateTime.Now.ToString("s")),
                            f.AllKeys.Where(k => k != "session" && k != "img").Select(k => new XAttribute(k, f[k] ?? "")),
                            (f.GetValues("img") ?? new string[0]).Select(i => new XElement("img", i))));
                        return new XElement("result", "success");
                    }
            }
            if (path == "/portal/server")
            {
                XElement p = _data.Elements("portal").FirstOrDefault(e => A(e, "user") == q["portal"]);
                if (p == null) { status = 404; return new XElement("error", "unknown portal"); }
                return new XElement("server", new XAttribute("address", Domain), new XAttribute("port", XmppPort));
            }
            if (path == "/portal/uploadurl")
            {
                if (q["token"] == null || !_tokens.ContainsKey(q["token"])) { status = 403; return new XElement("error", "bad token"); }
                string id = NewId("f");
                _uploads[id] = "";
                return new XElement("url", baseUrl + "/files/" + id);
            }
            string portalJid = q["portal"];
            XElement portal = _data.Elements("portal").FirstOrDefault(e => A(e, "user") + "@" + Domain == portalJid);
            if (portal == null) { status = 404; return new XElement("error", "unknown portal"); }
            if (path == "/portal/acd")
            {
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = portalJid;
                return new XElement("acd", new XAttribute("jid", AcdJid), new XAttribute("token", token));
            }
            if (q["token"] == null || !_tokens.TryGetValue(q["token"], out string tokenPortal) || tokenPortal != portalJid)
            {
                status = 403;
                return new XElement("error", "bad token");
            }
            AgentState staff = q["staff"] == null ? null : _agents.FirstOrDefault(a => a.Bare == q["staff"] && a.Portal == portalJid);
            if (q["staff"] != null && staff == null) { status = 404; return new XElement("error", "unknown staff"); }
            switch (path)
            {
                case "/portal/notices":
                    {
                        DateTime.TryParseExact(q["since"], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime since);
                        return new XElement("notices", portal.Elements("notice").Where(n => Time(A(n, "createTime")) > since).Select(n => new XElement(n)));
                    }
                case "/portal/projects":
                    return new XElement("projects", portal.Elements("project").Select(p => new XElement("project", p.Attribute("id"), p.Attribute("name"))));
                case "/portal/types":
                    return new XElement("types", portal.Elements("project").Where(p => A(p, "id") == q["project"]).SelectMany(p => p.Elements("type")
                        .Select(t => new XElement("type", new XAttribute("pathId", A(p, "id")), t.Attribute("type"), t.Attribute("typeName"), t.Attribute("subname")))));
                case "/portal/items":
                    return new XElement("items", portal.Elements("project").Where(p => A(p, "id") == q["pathId"]).SelectMany(p => p.Elements("item")
                        .Where(i => A(i, "type") == q["type"] && (string.IsNullOrEmpty(q["subtype"]) || A(i, "subType") == q["subtype"]))
                        .Select(i => new XElement("item", new XAttribute("pathId", A(p, "id")), i.Attributes(), i.Value))));
                case "/portal/clients":
                    return new XElement("clients", portal.Elements("client").Select(c => new XElement(c)));
                case "/portal/callclient":
                    {
                        XElement client = portal.Elements("client").FirstOrDefault(c => A(c, "customerId") == q["customer"]);
                        if (client == null || staff.Session == null) return new XElement("result", "false");
                        client.SetAttributeValue("state", q["type"] == "chat" ? "chatting" : "invited");
                        if (q["type"] == "chat")
                        {
                            string id = NewId("call");
                            var call = new Call
                            {
                                Id = id, Room = "room" + id.Substring(4) + "@muc." + Domain, Split = staff.Splits.Keys.First(), Customer = q["customer"],
                                First = A(client, "name"), ClientType = "normal", Crm = q["customer"]
                            };
                            _calls.Add(call);
                            Offer(call, staff, "AGENT_OFFER");
                        }
                        return new XElement("result", "true");
                    }
                case "/portal/leavemsgs":
                    return new XElement("leavemsgs", portal.Elements("leavemsg").Select(m => new XElement(m)));
                case "/portal/chatroom":
                    {
                        Call call = _calls.FirstOrDefault(k => k.Room == q["room"] && !k.Ended);
                        bool ok = call != null && call.Occupants.ContainsValue(staff.Bare);
                        if (ok) staff.Room = call.Room;
                        return new XElement("result", ok ? "true" : "false");
                    }
                case "/portal/baseinfo":
                    return new XElement("agent", new XAttribute("jid", staff.Bare), staff.Data.Attributes().Where(a => a.Name != "user" && a.Name != "password"),
                        new XAttribute("presence", staff.Status), new XAttribute("loginTime", staff.Session == null ? "" : staff.LoginTime.ToString(TimeFormat)));
                case "/portal/workstate":
                    {
                        double since = staff.Session == null ? 0 : (DateTime.Now - staff.LoginTime).TotalSeconds;
                        double away = staff.AwaySeconds + (staff.Status == "AUX" ? (DateTime.Now - staff.AwaySince).TotalSeconds : 0);
                        return new XElement("workstate", new XAttribute("currPresence", staff.Session == null ? "offline" : "online"),
                            new XAttribute("currState", ClientStatus(staff.Status)), new XAttribute("calls", staff.Calls),
                            new XAttribute("currCalls", _calls.Count(k => !k.Ended && k.Allowed.Contains(staff.Bare))), new XAttribute("msgs", staff.Msgs),
                            new XAttribute("missedCalls", staff.Missed), new XAttribute("worktime", (int)since), new XAttribute("awaytime", (int)away),
                            new XAttribute("offlinetime", staff.Session != null || staff.Logins == 0 ? 0 : (int)(DateTime.Now - staff.LogoutTime).TotalSeconds), new XAttribute("awayCount", staff.AwayCount), new XAttribute("timeoutCount", staff.Timeouts),
                            new XAttribute("reconnectCount", Math.Max(0, staff.Logins - 1)));
                    }
                case "/portal/agents":
                    return new XElement("agents", _agents.Where(a => a.Portal == portalJid).Select(a => new XElement("agent", new XAttribute("jid", a.Bare),
                        a.Data.Attributes().Where(x => x.Name != "user" && x.Name != "password" && x.Name != "clientVersion"),
                        new XAttribute("tenantId", A(portal, "tenantId") ?? ""), new XAttribute("status", ClientStatus(a.Status)))));
            }
            status = 404;
            return new XElement("error", "unknown path");
        }

        /// <summary>The client's status name for a server status (READY is the client's IDLE).</summary>
        private static string ClientStatus(string status) => status == "READY" ? "IDLE" : status;

        private static DateTime Time(string text)
        {
            DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t);
            return t;
        }

        private void Store(string id, string name, byte[] bytes)
        {
            Directory.CreateDirectory(UploadDir);
            File.WriteAllBytes(Path.Combine(UploadDir, id), bytes);
            _uploads[id] = string.IsNullOrEmpty(name) ? id : name;
        }

        private static NameValueCollection Form(byte[] posted)
        {
            var f = new NameValueCollection();
            foreach (string pair in Encoding.UTF8.GetString(posted ?? new byte[0]).Split('&').Where(p => p.Length > 0))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                f.Add(Uri.UnescapeDataString(kv[0].Replace('+', ' ')), kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "");
            }
            return f;
        }
    }
}
