/*
 * Pins down parsing and conversion helpers in the data layer. CCJid splits and rebuilds
 * user@domain/resource strings, and CCSysConfig reduces a server address to its domain. The
 * contact-type and message-info-type converters map between enums and integers and must
 * round-trip.
 */
using AlreVik.Data;
using Xunit;

namespace AlreVik.Tests.Data
{
    public class CCJidTests
    {
        [Fact]
        public void ParsesUserDomainAndResource()
        {
            var jid = new CCJid("agent1@acd.local/desk");
            Assert.Equal("agent1", jid.UserName);
            Assert.Equal("acd.local", jid.Domain);
            Assert.Equal("desk", jid.Resource);
            Assert.Equal("agent1@acd.local", jid.BareJid());
            Assert.Equal("agent1@acd.local/desk", jid.FullJid());
        }

        [Fact]
        public void FullJidWithoutResourceIsTheBareJid()
        {
            Assert.Equal("agent1@acd.local", new CCJid("agent1", "acd.local", "").FullJid());
        }

        [Theory]
        [InlineData("no-at-sign")]
        [InlineData("two@at@signs")]
        public void NotAJidLeavesEveryPartEmpty(string text)
        {
            var jid = new CCJid(text);
            Assert.Equal("", jid.UserName);
            Assert.Equal("", jid.Domain);
            Assert.Equal("", jid.Resource);
            Assert.Equal("@", jid.BareJid());
        }
    }

    public class SysConfigTests
    {
        /// <summary>
        /// The scheme, the port and a leading host label are dropped, leaving the last two labels.
        /// A bare IP address comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("http://www.acd.local:5222", "acd.local")]
        [InlineData("https://tigase.acd.local", "acd.local")]
        [InlineData("127.0.0.1", "127.0.0.1")]
        public void XmppAddressDomainStripsSchemePortAndPrefixes(string address, string domain)
        {
            Assert.Equal(domain, CCSysConfig.GetXmppAddressDomain(address));
        }
    }

    public class ConvertTests
    {
        [Theory]
        [InlineData(CCContactType.Friend)]
        [InlineData(CCContactType.Huddle)]
        public void ContactTypeRoundTrips(CCContactType type)
        {
            Assert.Equal(type, ContactTypeConvert.ConvertInt2ContactType(ContactTypeConvert.ConvertContactType2Int(type)));
        }

        /// <summary>
        /// An integer the converter does not map, such as 5, falls back to Friend rather than
        /// failing.
        /// </summary>
        [Fact]
        public void UnknownContactTypeNumberIsFriend()
        {
            Assert.Equal(CCContactType.Friend, ContactTypeConvert.ConvertInt2ContactType(5));
        }

        [Fact]
        public void MessageInfoTypeRoundTrips()
        {
            Assert.Equal(CCMessageInfoType.Chat,
                MessageInfoTypeConvert.ConvertInt2MessageInfoType(MessageInfoTypeConvert.ConvertMessageInfoType2Int(CCMessageInfoType.Chat)));
        }
    }
}
