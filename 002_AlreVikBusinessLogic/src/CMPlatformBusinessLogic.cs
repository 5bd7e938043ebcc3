/*
 * Sends this client's version and its error or feedback reports to a client-management platform,
 * each on its own lowest-priority background thread. VersionUpload and InfoFeed both log in lazily
 * with the staff jid, keep the returned session id in SessionId and reuse it on later calls.
 * InfoFeed zips the given log files and uploads the zip and any images to the configured file
 * store. It then sends the report with the resulting URLs, and feedback results reach subscribers
 * of OnInfoFeedResult. After RegisterListenWriteCCExceptionErr, each non-empty exception text
 * raised through FileService becomes an error report with the application log attached.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.DatabaseDao;
using AlreVik.Service.media;
using AlreVik.Service.Zip;

namespace AlreVik.BusinessLogic
{
    public class CMPlatformBusinessLogic
    {
        /// <summary>
        /// Report type for automatic error reports; InfoFeed raises no result on success for this
        /// type.
        /// </summary>
        private const string DEMAND_TYPE_REPORT = "01";
        private const string DEMAND_TYPE_FEEBACK = "02";

        /// <summary>
        /// Handlers get the outcome as a boxed bool in the sender argument, with EventArgs.Empty,
        /// and are called on the worker thread.
        /// </summary>
        private System.EventHandler infoFeedResult;

        /// <summary>
        /// Created once on first access under syncRoot. The null check before the lock lets later
        /// reads skip locking, and the check inside it stops two threads from both creating an
        /// instance.
        /// </summary>
        public static CMPlatformBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CMPlatformBusinessLogic();
                        }
                    }
                }

                return instance;

            }
        }

        /// <summary>
        /// Read from the file service configuration on every use, so a changed store URL applies to
        /// the next upload.
        /// </summary>
        private string FileUploadUrl { get { return FileService.Myfileservice.CCSysConfig.FileStoreURL; } }
        /// <summary>
        /// Stays empty until a platform login returns a non-empty id. While it is empty, the next
        /// call tries to log in again, and a report that still finds it empty is neither sent nor
        /// answered.
        /// </summary>
        private string SessionId = string.Empty;

        /// <summary>
        /// The constructor is public, so instances other than Instance can exist, each with its own
        /// SessionId and listeners.
        /// </summary>
        public CMPlatformBusinessLogic()
        {
        }

        public void RegisterListenWriteCCExceptionErr()
        {
            // Removing before adding keeps a single subscription however often this is called.
            FileService.OnWriteCCExceptionErr -= FileService_OnWriteCCExceptionErr;
            FileService.OnWriteCCExceptionErr += FileService_OnWriteCCExceptionErr;
        }

        private void FileService_OnWriteCCExceptionErr(object sender, System.EventArgs e)
        {
            // The exception text arrives as the sender, and a non-string or empty sender sends
            // nothing. Text longer than 200 characters is cut to its first 200.
            string exContent = sender as string;
            if (!string.IsNullOrEmpty(exContent))
            {
                if (exContent.Length > 200)
                {
                    exContent = exContent.Substring(0, 200);
                }

                // The application log under the startup folder is attached only if it exists;
                // otherwise the report goes without a log file.
                string csAppLogPath = Path.Combine(Application.StartupPath, "Log\\AlreVik.App.txt");
                List<string> fileUrlList = null;
                if (File.Exists(csAppLogPath))
                {
                    fileUrlList = new List<string>() { csAppLogPath };
                }

                InfoFeed(Application.ProductVersion, DEMAND_TYPE_REPORT, "异常", exContent, fileUrlList, null);
            }
        }

        #region 数据库版本
        public string GetDBCacheAppVersion
        {
            get
            {
                return SysInfoDao.Instance.GetCurrentAppVersion();
            }
        }
        #endregion
        #region CMPlatform平台
        /// <summary>
        /// 版本上传
        /// </summary>
        /// <param name="currVersion"></param>
        public void VersionUpload(string currVersion)
        {
            // Only a "success" reply records currVersion in the local database, where
            // GetDBCacheAppVersion reads it back. Any other reply leaves the stored version
            // unchanged, and an exception is only logged.
            ThreadStart threadStart = delegate
            {
                try
                {
                    if (string.IsNullOrEmpty(SessionId))
                    {
                        SessionId = ClientManagePlatformService.CMPlatformLogin(CCAccount.Instance.StaffJid);
                    }

                    if (!string.IsNullOrEmpty(SessionId))
                    {
                        string result = ClientManagePlatformService.VersionUpload(SessionId, currVersion);
                        if ("success".Equals(result))
                        {
                            SysInfoDao.Instance.UpdateAppCurrentVersiong(currVersion);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog(ex.ToString());
                }
            };

            Thread thread = new Thread(threadStart) { IsBackground = true, Priority = ThreadPriority.Lowest };
            thread.Start();
        }

        /// <summary>
        /// 信息反馈 需要上传文件
        /// </summary>
        /// <param name="currVersion"></param>
        /// <param name="gatherType"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="logFileListurl"></param>
        /// <param name="imgFileList"></param>
        public void InfoFeed(string currVersion,
                             string gatherType,
                             string title,
                             string content,
                             List<string> logFileListurl,
                             List<string> imgFileList)
        {
            ThreadStart threadStart = delegate
            {
                try
                {
                    if (string.IsNullOrEmpty(SessionId))
                    {
                        SessionId = ClientManagePlatformService.CMPlatformLogin(CCAccount.Instance.StaffJid);
                    }

                    if (!string.IsNullOrEmpty(SessionId))
                    {
                        string fileUrl = null;
                        int fileLength = 0;
                        if (logFileListurl != null && logFileListurl.Count > 0)
                        {
                            // Each thread zips into a file of its own, so two reports at once do not
                            // write, upload and delete the same file.
                            string logzipPath = Path.Combine(Application.StartupPath, "Log" + Thread.CurrentThread.ManagedThreadId + ".zip");
                            StringBuilder stringBuilder = new StringBuilder();
                            // Builds one string of paths separated by "|" with no trailing
                            // separator: ["a.txt", "b.txt"] gives "a.txt|b.txt".
                            for (int i = 0; i < logFileListurl.Count; i++)
                            {
                                if (i == logFileListurl.Count - 1)
                                {
                                    stringBuilder.Append(logFileListurl[i]);
                                }
                                else
                                {
                                    stringBuilder.Append(logFileListurl[i] + "|");
                                }
                            }

                            byte[] upByte = ZipUtility.ZipFiles(stringBuilder.ToString(), logzipPath);
                            // The length sent is that of the zipped bytes, not of the source logs.
                            // With no log files, fileUrl stays null and the length sent is "0".
                            fileLength = upByte.Length;
                            fileUrl = HttpService.Instance.UploadDataFile(FileUploadUrl, logzipPath);

                            try
                            {
                                // The temporary zip is removed after the upload attempt. A failed
                                // delete is ignored, so the report still goes on.
                                File.Delete(logzipPath);
                            }
                            catch { }

                            // If the zip upload returns no URL the whole report is dropped, image
                            // uploads included, and a feedback listener is told it failed.
                            if (string.IsNullOrEmpty(fileUrl))
                            {
                                System.EventHandler feedResult = infoFeedResult;
                                if (gatherType == DEMAND_TYPE_FEEBACK && feedResult != null)
                                {
                                    feedResult(false, System.EventArgs.Empty);
                                }
                                return;
                            }
                        }

                        List<string> imgUrlList = null;
                        if (imgFileList != null && imgFileList.Count > 0)
                        {
                            imgUrlList = new List<string>(imgFileList.Count);
                            foreach (string img in imgFileList)
                            {
                                var fileInfo = new FileInfo(img);
                                string tempFileUrl = HttpService.Instance.UploadDataFile(FileUploadUrl, img);

                                // Each image is sent as its upload URL, a colon and its size in
                                // bytes; a 2048-byte image gives "<url>:2048".
                                imgUrlList.Add(string.Format("{0}:{1}", tempFileUrl, fileInfo.Length));
                            }
                        }

                        string ret = ClientManagePlatformService.SendLog(SessionId, currVersion, gatherType, title, content, fileUrl, fileLength.ToString(), imgUrlList);
                        // Only feedback reports tell the listener the outcome, which is true when
                        // the platform replies exactly "success".
                        if (gatherType == DEMAND_TYPE_FEEBACK && infoFeedResult != null)
                        {
                            infoFeedResult("success".Equals(ret), System.EventArgs.Empty);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog(ex.ToString());
                    // On an exception the listener is told false for any report type, error
                    // reports included.
                    if (infoFeedResult != null)
                    {
                        infoFeedResult(false, System.EventArgs.Empty);
                    }
                }
            };

            Thread thread = new Thread(threadStart) { IsBackground = true, Priority = ThreadPriority.Lowest };
            thread.Start();
        }

        public event System.EventHandler OnInfoFeedResult
        {
            // The synchronized accessors lock on this instance while handlers are added or
            // removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                infoFeedResult += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                infoFeedResult -= value;
            }
        }
        #endregion

        private static object syncRoot = new object();
        private static CMPlatformBusinessLogic instance;
    }
}
