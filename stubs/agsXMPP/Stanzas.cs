// Stand-in: stanza classes of the XMPP client library, read from the wire format described at the
// top of XmppClientConnection.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using agsXMPP.protocol.iq.cclogin;
using agsXMPP.protocol.iq.ccmessageextent;
using agsXMPP.protocol.x;
using agsXMPP.protocol.x.agent;
using agsXMPP.protocol.x.call;

namespace agsXMPP.Xml.Dom
{
    public class Node { }

    public class Element : Node
    {
        protected readonly XElement Xml;
        internal Element(XElement xml) { Xml = xml; }

        public string Namespace => Xml.Name.NamespaceName;
        public string Value => Xml.Value;
        public string Attribute(string name) => Wire.A(Xml, name);

        public Element SelectSingleElement(string name)
        {
            XElement c = Wire.Child(Xml, name);
            return c == null ? null : new Element(c);
        }
    }
}

namespace agsXMPP.protocol.client
{
    public enum MessageType { normal, chat, groupchat, error }
    public enum PresenceType { available, unavailable, error }

    public class IQ : Xml.Dom.Element
    {
        internal IQ(XElement xml) : base(xml) { }
        public string Id => Attribute("id");
    }

    public class Presence : Xml.Dom.Element
    {
        internal Presence(XElement xml) : base(xml) { }
        public Jid From => Attribute("from") == null ? null : new Jid(Attribute("from"));
        public PresenceType Type => Wire.Enum(Xml, "type", PresenceType.available);
    }

    public class Message : Xml.Dom.Element
    {
        internal Message(XElement xml) : base(xml) { }
        public MessageType Type => Wire.Enum(Xml, "type", MessageType.normal);
        public string Id => Attribute("id");
        public Jid From => Attribute("from") == null ? null : new Jid(Attribute("from"));
        public Jid To => Attribute("to") == null ? null : new Jid(Attribute("to"));
        public string Body => Wire.Child(Xml, "body")?.Value;
        public string Thread => Wire.Child(Xml, "thread")?.Value;
        public Html Html => Part(x => new Html(x), "html");
        public Delay XDelay => Part(x => new Delay(x), "delay");
        public Notify Notify => Part(x => new Notify(x), "notify");
        public Received Received => Part(x => new Received(x), "received");
        public Properties Properties => Part(x => new Properties(x), "properties");
        public Call Call => Part(x => new Call(x), "call");

        private T Part<T>(Func<XElement, T> make, string name) where T : class
        {
            XElement c = Wire.Child(Xml, name);
            return c == null ? null : make(c);
        }
    }

    public class Html
    {
        internal Html(XElement x) { XElement b = Wire.Child(x, "body"); Body = b == null ? null : new HtmlBody(b); }
        public HtmlBody Body { get; }
    }

    public class HtmlBody
    {
        internal HtmlBody(XElement x) { InnerHtml = string.Concat(x.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting))); }
        public string InnerHtml { get; }
    }

    public class Notify
    {
        internal Notify(XElement x) { Code = Wire.A(x, "code"); }
        public string Code { get; }
    }

    public class Received
    {
        internal Received(XElement x) { Id = Wire.A(x, "id"); }
        public string Id { get; }
    }
}

namespace agsXMPP.protocol.x
{
    public class Delay
    {
        internal Delay(XElement x)
        {
            try { Stamp = XmlConvert.ToDateTime(Wire.A(x, "stamp") ?? "", XmlDateTimeSerializationMode.Local); }
            catch (FormatException) { Stamp = DateTime.MinValue; }
        }

        public DateTime Stamp { get; }
    }
}

namespace agsXMPP.protocol.x.call
{
    public class Call
    {
        internal Call(XElement x) { Callid = Wire.A(x, "callid"); }
        public string Callid { get; }
    }
}

namespace agsXMPP.protocol.iq.ccmessageextent
{
    public class Property
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class Properties
    {
        private readonly XElement _x;
        internal Properties(XElement x) { _x = x; }

        public List<Property> GetProperties() =>
            Wire.Children(_x, "property").Select(p => new Property { Name = Wire.A(p, "name"), Value = Wire.A(p, "value") }).ToList();
    }
}

namespace agsXMPP.protocol.iq.cclogin
{
    public enum AgentStatus { READY, LOGOUT, FREE, AUX, ACW, RGMIS, AWMIS, CONEXCP }
    public enum SignStatus { SIGNIN, SIGNOUT }

    public class SplitItem
    {
        internal SplitItem(XElement x)
        {
            Id = Wire.A(x, "id");
            Name = Wire.A(x, "name");
            SignStatus = Wire.Enum(x, "sign", SignStatus.SIGNOUT);
            Available = Wire.A(x, "available");
            int.TryParse(Wire.A(x, "level"), out int level);
            SplitLevel = level;
        }

        public string Id { get; }
        public string Name { get; }
        public SignStatus SignStatus { get; }
        public string Available { get; }
        public int SplitLevel { get; }

        internal static SplitItem[] Of(XElement x) => Wire.Children(x, "split").Select(s => new SplitItem(s)).ToArray();
    }

    public class SplitItems
    {
        private readonly XElement _x;
        internal SplitItems(XElement x) { _x = x; }
        public SplitItem[] GetSplitItems() => SplitItem.Of(_x);
    }

    public class AgentLogin
    {
        internal AgentLogin(XElement x)
        {
            AgentStatus = Wire.Enum(x, "status", AgentStatus.READY);
            SplitItems = new SplitItems(x);
        }

        public AgentStatus AgentStatus { get; }
        public SplitItems SplitItems { get; }
    }
}

namespace agsXMPP.protocol.iq.ccpresence
{
    public class AgentStatusUpdate
    {
        private readonly XElement _x;
        internal AgentStatusUpdate(XElement x) { _x = x; }
        public string Jid => Wire.A(_x, "jid");
        public AgentStatus StatusDetail => Wire.Enum(_x, "status", AgentStatus.LOGOUT);
        public SplitItem[] GetSplitItems() => SplitItem.Of(_x);
    }
}

namespace agsXMPP.protocol.iq.ccagentinfo
{
    public class Agent
    {
        private readonly XElement _x;
        internal Agent(XElement x) { _x = x; }
        public string Jid => Wire.A(_x, "jid");
        public string Name => Wire.A(_x, "name");
        public string Jobno => Wire.A(_x, "jobno");
        public AgentStatus Status => Wire.Enum(_x, "status", AgentStatus.LOGOUT);
        public SplitItem[] GetSplitItems() => SplitItem.Of(_x);
    }
}

namespace agsXMPP.protocol.iq.calloption
{
    public enum CallStatus { all, waiting, talking, free, end }
}

namespace agsXMPP.protocol.x.agent
{
    public class Filed
    {
        public string Var { get; internal set; }
        public string Value { get; internal set; }
    }

    public class XData
    {
        private readonly XElement _x;
        internal XData(XElement x) { _x = x; }
        public Filed[] GetFileds() => Wire.Children(_x, "field").Select(f => new Filed { Var = Wire.A(f, "var"), Value = Wire.A(f, "value") }).ToArray();
    }
}

namespace agsXMPP.protocol.iq.ccoffer
{
    public enum OfferType { ACD_OFFER, JOIN_ROOM, AGENT_OFFER }
    public enum DepartOfferReasonCode { appoint, close }

    public class Crm
    {
        internal Crm(XElement x) { CustomerId = Wire.A(x, "customerid"); }
        public string CustomerId { get; }
    }

    public class Offer
    {
        internal Offer(XElement x)
        {
            Jid = Wire.A(x, "jid");
            CallId = Wire.A(x, "callid");
            ClientType = Wire.A(x, "clienttype");
            RoomJid = Wire.A(x, "room");
            SplitId = Wire.A(x, "split");
            int.TryParse(Wire.A(x, "timeout"), out int timeOut);
            TimeOut = timeOut;
            OfferType = Wire.Enum(x, "type", OfferType.ACD_OFFER);
            XElement fields = Wire.Child(x, "x"), crm = Wire.Child(x, "crm");
            X = fields == null ? null : new XData(fields);
            Crm = crm == null ? null : new Crm(crm);
        }

        public string Jid { get; }
        public string CallId { get; }
        public string ClientType { get; }
        public string RoomJid { get; }
        public string SplitId { get; }
        public int TimeOut { get; }
        public OfferType OfferType { get; }
        public XData X { get; }
        public Crm Crm { get; }
    }

    public class DepartOffer
    {
        internal DepartOffer(XElement x)
        {
            CallId = Wire.A(x, "callid");
            ReasonCode = Wire.Enum(x, "reason", DepartOfferReasonCode.close);
        }

        public string CallId { get; }
        public DepartOfferReasonCode ReasonCode { get; }
    }

    public class OfferRevoke
    {
        internal OfferRevoke(XElement x)
        {
            CallId = Wire.A(x, "callid");
            Reason = Wire.A(x, "reason");
        }

        public string CallId { get; }
        public string Reason { get; }
    }
}
