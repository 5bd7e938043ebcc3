/*
 * Shows one file of a chat message and gets it to the user. Setting FileName and FileSize updates
 * the chip's text and icon at once. Open looks for the file at SaveAsFileAbsolutePath, then in the
 * receive folder, and downloads into that folder only when both miss. Save as copies a local file
 * or downloads straight to the chosen path. Fetch reports progress, success and failure through
 * textBlockState.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using AlreVik.Data;
using AlreVik.Service;
using Client.Controls.Utils;

namespace Client.Controls
{
    /// <summary>
    /// File chip in a message bubble: icon, name and size, with Open and Save as.
    /// SaveAsFileAbsolutePath is where the file is: a local path or a web address.
    /// </summary>
    public partial class ControlFileTransfer : UserControl
    {
        private string _fileName;
        /// <summary>
        /// -1 stands for unknown; the constructor shows that text before any size is set.
        /// </summary>
        private long _fileSize = -1;

        public ControlFileTransfer()
        {
            InitializeComponent();
            textBlockSize.Text = FormatSize(_fileSize);
        }

        public CCMessage FileChatMsgInfo { get; set; }

        public string SaveAsFileAbsolutePath { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                textBlockName.Text = value;
                textBlockName.ToolTip = value;
                // The icon lookup is given a FileInfo for the name; if building it or the lookup
                // throws, for instance for a null name, the chip shows no icon instead of failing.
                try
                {
                    imageIcon.Source = CommonUtils.ObtainFileIconByFileInfo(new FileInfo(value));
                }
                catch (Exception)
                {
                    imageIcon.Source = null;
                }
            }
        }

        /// <summary>
        /// Size in bytes; -1 means unknown.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                textBlockSize.Text = FormatSize(value);
            }
        }

        private static string FormatSize(long size)
        {
            // Worked thresholds: 500 gives "500 B", 1536 gives "1.5 KB", 2621440 gives "2.5 MB";
            // everything from 1 MB up, however large, is shown in MB.
            if (size < 0)
            {
                return "未知大小";
            }
            if (size < 1024)
            {
                return size + " B";
            }
            if (size < 1024 * 1024)
            {
                return (size / 1024.0).ToString("0.#") + " KB";
            }
            return (size / 1024.0 / 1024.0).ToString("0.##") + " MB";
        }

        /// <summary>
        /// A local file is opened in place; a remote one is first fetched into the receive folder.
        /// </summary>
        private void hyperlinkOpen_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(SaveAsFileAbsolutePath))
            {
                OpenFile(SaveAsFileAbsolutePath);
                return;
            }
            // Only the name part is used, so a name that carries directories still lands in the
            // receive folder. A copy fetched earlier is opened without downloading again.
            string target = Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir, Path.GetFileName(_fileName));
            if (File.Exists(target))
            {
                OpenFile(target);
                return;
            }
            Fetch(target, true);
        }

        private void hyperlinkSaveAs_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = Path.GetFileName(_fileName);
            dialog.Filter = "所有文件|*.*";
            Window owner = Window.GetWindow(this);
            // ShowDialog returns a nullable bool; anything but true counts as cancelled.
            if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) != true)
            {
                return;
            }
            // A local file is copied, replacing any file at the chosen path; otherwise it is
            // downloaded straight to that path and not opened.
            if (File.Exists(SaveAsFileAbsolutePath))
            {
                try
                {
                    File.Copy(SaveAsFileAbsolutePath, dialog.FileName, true);
                    textBlockState.Text = "已保存";
                }
                catch (Exception ex)
                {
                    textBlockState.Text = "保存失败";
                    FileService.WriteError(new CCException("文件传输", "另存文件", ex));
                }
                return;
            }
            Fetch(dialog.FileName, false);
        }

        private void Fetch(string target, bool openWhenDone)
        {
            Uri source;
            // SaveAsFileAbsolutePath must parse as an absolute URI; otherwise only the state text
            // is set and nothing is fetched.
            if (!Uri.TryCreate(SaveAsFileAbsolutePath, UriKind.Absolute, out source))
            {
                textBlockState.Text = "文件不存在";
                return;
            }
            textBlockState.Text = "下载中";
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, e) => textBlockState.Text = e.ProgressPercentage + "%";
            client.DownloadFileCompleted += (s, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    textBlockState.Text = "下载失败";
                    // A failed download's partial file is removed; a failing delete is ignored so
                    // the error still gets logged.
                    try { File.Delete(target); } catch (Exception) { }
                    FileService.WriteError(new CCException("文件传输", "下载文件", e.Error));
                    return;
                }
                // After opening, the state text is cleared; after Save as, it keeps the saved
                // message.
                textBlockState.Text = openWhenDone ? string.Empty : "已保存";
                if (openWhenDone)
                {
                    OpenFile(target);
                }
            };
            client.DownloadFileAsync(source, target);
        }

        private void OpenFile(string path)
        {
            try
            {
                // Process.Start on a file path opens it with its associated program; a
                // Win32Exception, such as when no program is associated, only sets the state text.
                Process.Start(path);
            }
            catch (Win32Exception)
            {
                textBlockState.Text = "无法打开";
            }
        }
    }
}
