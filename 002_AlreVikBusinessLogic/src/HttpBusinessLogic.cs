/*
 * Serves notices and HTTP lookups for the logged-in staff account. Notices are read from and
 * changed in the local notice store. RefreshNoticeFromServer fetches notices newer than the latest
 * stored one on a background thread, saves them and raises OnReceiveNewNoticeNotify, so callers
 * can reload them with LoadNotice. The other methods pass the portal jid, staff jid and token from
 * CCAccount, read at call time, to HttpService and return its result with little or no change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using AlreVik.Data;
using AlreVik.Service.DatabaseDao;
using AlreVik.Service.media;

namespace AlreVik.BusinessLogic
{
    public class HttpBusinessLogic
    {
        /// <summary>
        /// Raised from the refresh thread with this instance as sender, so handlers that touch the
        /// UI have to switch threads themselves.
        /// </summary>
        private EventHandler receiveNewNoticeNotify;

        public event EventHandler OnReceiveNewNoticeNotify
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                receiveNewNoticeNotify += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                receiveNewNoticeNotify -= value;
            }
        }

        private HttpBusinessLogic()
        {
        }

        private PackageBusinessLogic _packageBusinessLogic;

        private static object syncRoot = new object();
        private static HttpBusinessLogic instance;

        /// <summary>
        /// Created once on first access. It is checked again inside the lock so that two threads
        /// cannot both create it.
        /// </summary>
        public static HttpBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new HttpBusinessLogic();
                        }
                    }
                }

                return instance;
            }
        }


        public List<CCNotice> LoadNotice()
        {
            return NoticeRecordDao.Instance.GetRecord(CCAccount.Instance.StaffJid, CCAccount.Instance.PortalJid);
        }

        /// <summary>
        /// Returns at once; the new notices arrive later through OnReceiveNewNoticeNotify.
        /// </summary>
        public void RefreshNoticeFromServer()
        {
            Thread thread = new Thread(new ThreadStart(ThreadRefreshNoticeFromServer));
            thread.IsBackground = true;
            thread.Start();
        }

        private void ThreadRefreshNoticeFromServer()
        {
            // The creation time of the latest stored notice bounds the request, so only notices
            // after it are asked for.
            System.DateTime dtLastNoticeCreateTime = NoticeRecordDao.Instance.GetNoticeLastCreateTime(CCAccount.Instance.StaffJid,
                                                                                       CCAccount.Instance.PortalJid);

            List<CCNotice> listNotice = HttpService.Instance.GetNotice(CCAccount.Instance.PortalJid,
                                                                       CCAccount.Instance.StaffJid,
                                                                       CCAccount.Instance.Token,
                                                                       dtLastNoticeCreateTime);

            // A null list skips both the save and the event. An empty list is still saved and
            // still raises the event.
            if (listNotice != null)
            {
                NoticeRecordDao.Instance.SaveRecord(listNotice);
                EventHandler handler = receiveNewNoticeNotify;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public bool DeleteNotice(int dbId)
        {
            return NoticeRecordDao.Instance.DeleteReacord(dbId);
        }

        public bool SetNoticeIsRead(int dbId, bool isRead)
        {
            return NoticeRecordDao.Instance.SetRecordIsRead(dbId, isRead);
        }

        public List<CCCommoInfoProject> GetCommoInfoProjects()
        {
            return HttpService.Instance.GetCommonInfoProject(CCAccount.Instance.PortalJid, CCAccount.Instance.Token);
        }

        public List<CCCommoInfoType> GetCommoInfoType(string projectPathId)
        {
            return HttpService.Instance.GetCommoInfoType(CCAccount.Instance.PortalJid, CCAccount.Instance.Token, projectPathId);
        }

        public List<CCCommoInfo> CommoInfo(string pathid, string type, string subtype)
        {
            // The label 根目录 is sent as "root"; any other subtype is sent as given.
            if ("根目录".Equals(subtype))
            {
                subtype = "root";
            }
            return HttpService.Instance.GetCommoInfo(CCAccount.Instance.PortalJid, CCAccount.Instance.Token, pathid, type, subtype);
        }

        public List<CCClientInfo> GetPotentialClientInfo()
        {
            return HttpService.Instance.GetPotentialClientInfo(CCAccount.Instance.PortalJid, CCAccount.Instance.Token);
        }

        public bool CallClient(bool isStartCall, string customerId)
        {
            // isStartCall true sends the call type "chat"; false sends "invite".
            string callType = "invite";
            if (isStartCall)
            {
                callType = "chat";
            }

            return HttpService.Instance.CallClient(CCAccount.Instance.PortalJid,
                                            CCAccount.Instance.StaffJid,
                                            customerId,
                                            CCAccount.Instance.Token,
                                            callType);
        }

        public bool SetChatroom(CCJid roomJid)
        {
            string result = HttpService.Instance.SetChatroom(CCAccount.Instance.PortalJid,
                 CCAccount.Instance.StaffJid,
                 CCAccount.Instance.Token,
                 roomJid);
            // Only the exact reply "true" counts as success, so "True", null or any other text
            // returns false.
            if ("true".Equals(result))
                return true;
            return false;
        }
    }
}
