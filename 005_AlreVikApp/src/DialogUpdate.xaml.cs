/*
 * Checks for and installs software updates at startup, in a dialog whose work runs on a background
 * thread. The worker downloads an update control XML from the configured root URL. It compares
 * each listed file with the local copy by version, CRC or size, then downloads and unzips every
 * file that differs. The package whose name matches the shell file is unpacked straight over the
 * startup folder, and all others go into NewVersionDirectory. The result is read from StartMode:
 * Restart when any file was fetched, Normal when none was, and Exception with ExceptionMessage on
 * failure. The worker then closes the dialog from the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Windows.Threading;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using System.Threading;
using System.Xml;
using Application = System.Windows.Forms.Application;


namespace AlreVik.App
{
    public partial class DialogUpdate : Window
    {
        private string subUrl;
        /// <summary>
        /// DownListFile sets this to false, and each completed DownFile sets it to true, so it ends
        /// true only when at least one file was downloaded and unpacked.
        /// </summary>
        public bool RestartQyd = false;
        private QydStartMode startMode;
        /// <summary>
        /// Turned on by the StartMode setter, which marks that the worker has recorded an outcome.
        /// </summary>
        public bool StartQydEventFinished = false;
        public string ExceptionMessage = null;

        public DialogUpdate()
        {
            InitializeComponent();
        }
        private void SetProgressMessage(string message)
        {
            // BeginInvoke queues the text change without waiting, so the download thread is not
            // held up by the UI.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                SetMessage(message);
            }));
        }

        private void SetMessage(string str)
        {
            textBlockMessage.Text = str;
        }

        private List<FileItem> GetUpdateFileList()
        {
            string listFile = Path.Combine(tempDirectory, "UpdateList");
            // The list is decoded as GB2312. The finally block closes the reader even if ReadToEnd
            // throws.
            StreamReader sr = new StreamReader(listFile, System.Text.Encoding.GetEncoding("gb2312"));
            string xmlStr = "";
            try
            {
                xmlStr = sr.ReadToEnd();
            }
            finally
            {
                sr.Close();
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external DTDs or entities while
            // parsing.
            doc.XmlResolver = null;
            doc.LoadXml(xmlStr);
            List<FileItem> updateFileList = new List<FileItem>();
            // FILENAME, CLIENT_PATH, VER, SERVER_PATH and CRC must be present in each FILE
            // element, or InnerText throws on a null node. SIZE is optional and stays 0 when
            // missing.
            foreach (XmlNode xmlNode in doc.DocumentElement.SelectNodes("/AlreVikGXXY/FILE"))
            {
                var file = new FileItem();
                file.FILENAME = xmlNode["FILENAME"].InnerText;
                file.CLIENT_PATH = xmlNode["CLIENT_PATH"].InnerText;
                file.VER = xmlNode["VER"].InnerText;
                file.SERVER_PATH = xmlNode["SERVER_PATH"].InnerText;
                if (xmlNode["SIZE"] != null)
                {
                    file.SIZE = long.Parse(xmlNode["SIZE"].InnerText);
                }
                file.CRC = xmlNode["CRC"].InnerText;

                string clientPath = file.CLIENT_PATH;
                // An empty CLIENT_PATH puts the file directly in the startup folder. Otherwise it
                // is relative, so "plugins" gives StartupPath\plugins\FILENAME.
                if (clientPath == null || clientPath == string.Empty)
                {
                    clientPath = Application.StartupPath;
                }
                else
                {
                    clientPath = Path.Combine(Application.StartupPath, clientPath);
                }
                string localFile = Path.Combine(clientPath, file.FILENAME);
                // A missing file is always downloaded. With no VER, the CRC is compared if one is
                // given, or else the size. For example, no CRC, no SIZE and a 1024-byte local file
                // gives 0 != 1024, so the file is fetched.
                bool needDown = false;
                if (!File.Exists(localFile))
                {
                    needDown = true;
                }
                else if (string.IsNullOrEmpty(file.VER))
                {
                    if (!string.IsNullOrEmpty(file.CRC))
                    {
                        string crc = Client.Controls.Utils.CommonUtils.GetCRC(localFile);
                        // Both CRC strings are upper-cased, so hex case differences don't force a
                        // download.
                        needDown = !file.CRC.ToUpper().Equals(crc.ToUpper());
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(localFile);
                        needDown = file.SIZE != fi.Length;
                    }
                }
                else
                {
                    FileVersionInfo myFileVersion = FileVersionInfo.GetVersionInfo(localFile);
                    if (myFileVersion.FileVersion != file.VER)
                    {
                        needDown = true;
                    }
                    else if (!string.IsNullOrEmpty(file.CRC))
                    {
                        string crc = Client.Controls.Utils.CommonUtils.GetCRC(localFile);
                        needDown = !file.CRC.ToUpper().Equals(crc.ToUpper());
                    }
                }
                file.NeedDown = needDown;
                if (file.NeedDown)
                {
                    updateFileList.Add(file);
                }
            }
            return updateFileList;
        }


        private void DownFileByFullUrl(string fileurl, string filename)
        {
            Uri uri;
            subUrl = fileurl;

            // Any URL containing "http" in any case is used as absolute, and everything else is
            // prefixed with GetRjgxUrl. DownFile already prefixes GetRjgxUrl, which always starts
            // with "http", so its calls take the first branch.
            if (subUrl.ToLower().IndexOf(@"http") != -1)
            {
                uri = new Uri(subUrl, UriKind.Absolute);
            }
            else
            {
                uri = new Uri(GetRjgxUrl + subUrl);
            }
            // DownloadFile blocks until the file is written and overwrites an existing target.
            // Network failures surface as WebException in StartQyd.
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(uri, filename);
            }
        }

        private void DownFile(FileItem fileitem)
        {
            string serverPath = fileitem.SERVER_PATH;
            // An empty SERVER_PATH means the file sits at the server root. Otherwise Path.Combine
            // joins them, so "pkg" and "a.zip" become "pkg" + separator + "a.zip" before the root
            // URL is prepended.
            if (serverPath == null || serverPath == string.Empty)
            {
                serverPath = fileitem.FILENAME;
            }
            else
            {
                serverPath = Path.Combine(serverPath, fileitem.FILENAME);
            }
            SetProgressMessage("正在下载 " + fileitem.FILENAME);
            // The FILENAME comes from the downloaded list, so it is resolved through
            // GetPathInsideDirectory to keep the saved file inside the temp folder.
            string downloadFile = GetPathInsideDirectory(tempDirectory, fileitem.FILENAME);
            DownFileByFullUrl(GetRjgxUrl + serverPath, downloadFile);

            //如果是下载壳文件的话，需要全覆盖的形式
            if (fileitem.FILENAME.ToUpper() == "ALREVIK.SHELL.EXE")
            {
                System.Threading.Thread.Sleep(10);
                Service.Zip.ZipUtility.UnZip2(downloadFile, Application.StartupPath);
                System.Threading.Thread.Sleep(10);
                //覆盖壳后，删除该文件
                File.Delete(downloadFile);
            }
            else
            {
                Service.Zip.ZipUtility.UnZip2(downloadFile, newVersionDirectory);
            }

            // Reached only after both the download and the unzip succeed. Any exception before
            // this point goes up to StartQyd with the flag unchanged.
            RestartQyd = true;
        }

        private static string GetPathInsideDirectory(string baseDirectory, string relativePath)
        {
            // The base path gets exactly one trailing separator before the prefix test, so a base
            // of C:\App\Temp does not accept C:\App\TempX\f. GetFullPath resolves "..", so
            // "..\x.dll" becomes C:\App\x.dll and is rejected.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("文件名无效: " + relativePath);
            }
            return fullPath;
        }

        public static string GetRjgxUrl
        {
            get
            {
                if (string.IsNullOrEmpty(FileBusinessLogic.Instance.SysConfig.RjgxUrl))
                {
                    return "http://update-server.example";
                }

                string rootUrl = FileBusinessLogic.Instance.SysConfig.RjgxUrl;

                if (!rootUrl.StartsWith("http"))
                {
                    rootUrl = string.Format("http://{0}", rootUrl);
                }

                return rootUrl;
            }
        }

        public static string GetRjgxListFileUrl
        {
            get
            {
                return GetRjgxUrl + "/onlinecall/update/UpdateControl.xml";
            }
        }

        private void DownListFile()
        {
            // Reset before anything is fetched, so the flag reflects only this run.
            RestartQyd = false;

            DownFileByFullUrl(GetRjgxListFileUrl, UpdateListFile);
        }

        private string tempDirectory
        {
            get
            {
                // Every access recreates the folder if it is missing, so callers can use it right
                // after StartQyd deletes it.
                string tempDir = Path.Combine(Application.StartupPath, "TempDownLoadFile");

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                return tempDir;
            }
        }

        private string UpdateListFile
        {
            get { return Path.Combine(tempDirectory, "updatelist"); }
        }

        private string newVersionDirectory
        {
            get
            {
                string nvd = Path.Combine(Application.StartupPath, "NewVersionDirectory");
                if (!Directory.Exists(nvd))
                {
                    Directory.CreateDirectory(nvd);
                }
                return nvd;
            }
        }

        private void UpdateSoftware()
        {
            SetProgressMessage("正在检测服务器软件版本...");
            Service.FileService.WriteLog(" ==================开始检测更新:");
            // The list must be downloaded before GetUpdateFileList reads it from the temp folder.
            // The files are then fetched in list order, with a 200 ms pause between them.
            DownListFile();
            List<FileItem> updatefilelist = GetUpdateFileList();
            Service.FileService.WriteLog(" ==================需要更新文件的数量:" + updatefilelist.Count.ToString());
            if (updatefilelist != null && updatefilelist.Count > 0)
            {
                foreach (FileItem fileitem in updatefilelist)
                {
                    Service.FileService.WriteLog(" ==================更新文件:" + fileitem.FILENAME);
                    DownFile(fileitem);
                    System.Threading.Thread.Sleep(200);
                }
                if (!RestartQyd)
                {
                    if (File.Exists(UpdateListFile))
                    {
                        File.Delete(UpdateListFile);
                    }
                }
            }
        }

        #region Prop
        private bool needUpdateSoftware = true;
        /// <summary>
        /// 是否需要更新软件
        /// </summary>
        public bool NeedUpdateSoftware
        {
            get { return needUpdateSoftware; }
            set { needUpdateSoftware = value; }
        }

        /// <summary>
        /// 需要启动的方式
        /// </summary>
        public QydStartMode StartMode
        {
            get { return startMode; }
            set
            {
                startMode = value;
                // Setting StartMode always raises this flag, even when the same mode is assigned
                // again.
                StartQydEventFinished = true;
            }
        }
        #endregion

        private void StartQyd()
        {
            // Stays true on every path, including failures, so the outcome is carried by StartMode
            // and ExceptionMessage rather than DialogResult.
            bool dialogResult = true;
            try
            {
                if (!NeedUpdateSoftware)
                {
                    StartMode = QydStartMode.Normal;
                    dialogResult = true;
                }
                else
                {
                    //删除原来的文件
                    DirectoryInfo tempDownLoadDirectory = new DirectoryInfo(tempDirectory);
                    // Each folder is wiped only if it directly holds files. Delete(true) also
                    // removes its subfolders, and the properties recreate the folder on the next
                    // access.
                    if (tempDownLoadDirectory.GetFiles().Length > 0)
                    {
                        tempDownLoadDirectory.Delete(true);
                    }

                    DirectoryInfo newVerDirectory = new DirectoryInfo(newVersionDirectory);
                    if (newVerDirectory.GetFiles().Length > 0)
                    {
                        newVerDirectory.Delete(true);
                    }

                    UpdateSoftware();
                    if (RestartQyd)
                    {
                        StartMode = QydStartMode.Restart;
                    }
                    else
                    {
                        StartMode = QydStartMode.Normal;
                    }
                    dialogResult = true;
                }
            }
            catch (WebException ex)
            {
                // Cleanup is best-effort and its own errors are swallowed, so the update exception
                // is the one that gets logged. Both catch blocks do the same work.
                try
                {
                    Directory.Delete(tempDirectory, true);
                    Directory.Delete(newVersionDirectory, true);
                    File.Delete(UpdateListFile);
                }
                catch { }

                Service.FileService.WriteError(new CCException("启动闪屏", "软件更新", ex));

                ExceptionMessage = "未能完成软件更新！";
                StartMode = AlreVik.BusinessLogic.QydStartMode.Exception;
            }
            catch (Exception ex)
            {
                try
                {
                    Directory.Delete(tempDirectory, true);
                    Directory.Delete(newVersionDirectory, true);
                    File.Delete(UpdateListFile);
                }
                catch { }

                Service.FileService.WriteError(new CCException("启动闪屏", "软件更新", ex));
                StartMode = AlreVik.BusinessLogic.QydStartMode.Exception;
                ExceptionMessage = "未能完成软件更新！";
            }

            if (!string.IsNullOrEmpty(ExceptionMessage))
            {
                SetProgressMessage(ExceptionMessage);
                // The failure text stays on screen for half a second before the dialog closes.
                Thread.Sleep(500);
            }

            // Invoke blocks the worker until the UI thread has stopped the animation and set
            // DialogResult, which closes a window opened with ShowDialog.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                {
                    csLoading.Stop();
                    this.DialogResult = dialogResult;
                }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            csLoading.Start();
            this.Opacity = 1.0;
            var thread = new Thread(new ThreadStart(StartQyd));
            // As a background thread it will not keep the process alive if the application exits
            // while the update is running.
            thread.IsBackground = true;
            thread.Start();
        }
    }

    /// <summary>
    /// Holds one FILE entry from the update list. SIZE is 0 when the list omits it, and NeedDown
    /// records the result of the local comparison.
    /// </summary>
    public class FileItem
    {
        public string FILENAME;
        public string FILETYPE;
        public string VER;
        public long SIZE;
        public string CRC;
        public string SERVER_PATH;
        public string CLIENT_PATH;
        public bool NeedDown;
    }
}
