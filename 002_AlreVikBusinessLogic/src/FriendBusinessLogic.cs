/*
 * Resolves display names for colleagues from a lazily loaded, cached list of all portal agents.
 * GetFriends fetches the list over HttpService once, mirrors it to the local AgentsDao store, and
 * falls back to that store when the HTTP call returns null. GetFirendShowName reuses the cached
 * list.
 */
using System.Collections.Generic;
using AlreVik.Service.media;
using AlreVik.Service.DatabaseDao;
using AlreVik.Data;

namespace AlreVik.BusinessLogic
{
    public class FriendBusinessLogic : BaseBusinessLogic
    {
        static object syncRoot = new object();
        private static FriendBusinessLogic instance;
        public static FriendBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new FriendBusinessLogic();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Stays null until a load yields a list; once set, it is returned on every later call and
        /// never refreshed.
        /// </summary>
        List<CCAgent> _listPortalAgent;
        private FriendBusinessLogic() { }

        public string GetFirendShowName(CCJid friendJid)
        {
            // Falls back to the jid's user name when no cached agent matches or the match has an
            // empty Name.
            string name = friendJid.UserName;
            GetFriends();
            if (_listPortalAgent != null)
            {
                CCAgent agentInfo = _listPortalAgent.Find(a => a.Jid.BareJid() == friendJid.BareJid());
                if (agentInfo != null && !string.IsNullOrEmpty(agentInfo.Name))
                {
                    name = agentInfo.Name;
                }
            }  

            return name;
        }
        public List<CCAgent> GetFriends() 
        {
            if (_listPortalAgent == null)
            {
                _listPortalAgent = HttpService.Instance.GetAllAgent(CCAccount.Instance.PortalJid, CCAccount.Instance.Token);
                if (_listPortalAgent != null)
                {
                    AgentsDao.Instance.SaveRecordList(CCAccount.Instance.StaffJid, CCAccount.Instance.PortalJid, _listPortalAgent);
                }
                else
                {
                    // If the local store also gives null, the field stays null and the next call
                    // tries HTTP again.
                    _listPortalAgent = AgentsDao.Instance.GetAgentRecords(CCAccount.Instance.StaffJid, CCAccount.Instance.PortalJid);
                }
            }
          
            return _listPortalAgent;
        }
    }
}
