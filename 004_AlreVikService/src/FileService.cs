/*
 * Keeps one lazily created instance whose constructor reads the system configuration XML from the
 * bin directory, or starts from defaults when no file exists. SaveSysConfig writes that same
 * instance back over the file. The folder properties create their directories on every read.
 * Encrypt and Decrypt build their AES setup from fixed constants, so text encrypted in one run
 * decrypts in a later one. All logging goes through one locked helper that timestamps each line,
 * and WriteError also raises a static event.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using AlreVik.Data;

namespace AlreVik.Service
{
    /// <summary>
    /// 系统配置、日志及本地文件目录服务
    /// </summary>
    public class FileService
    {
        private const string SysConfigFileName = "SysConfig.xml";
        /// <summary>
        /// Changing this salt changes the derived key and IV, so previously saved encrypted text no
        /// longer decrypts.
        /// </summary>
        private static readonly byte[] CipherSalt = Encoding.UTF8.GetBytes("AlreVik.Win.App");
        /// <summary>
        /// Static, so every Append call on any thread waits on the same lock and writes to a log
        /// file never overlap.
        /// </summary>
        private static readonly object logLock = new object();
        private static FileService instance;

        /// <summary>
        /// WriteError时触发，sender为异常文本
        /// </summary>
        public static event EventHandler OnWriteCCExceptionErr;

        private FileService()
        {
            // This is the only place the configuration is assigned, so later edits to the file are
            // not seen by the running instance. In-memory changes reach disk only through
            // SaveSysConfig.
            CCSysConfig = LoadSysConfig();
        }

        public static FileService Myfileservice
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileService();
                }
                return instance;
            }
        }

        public CCSysConfig CCSysConfig { get; private set; }

        /// <summary>
        /// 接收文件目录
        /// </summary>
        public string CurrentReceiveFilesDir
        {
            // CreateDirectory does nothing when the folder already exists, so each read makes sure
            // the folder is there and returns its absolute path.
            get { return Directory.CreateDirectory(Path.Combine(ProfileService.Instance.DataDir, "ReceiveFiles")).FullName; }
        }

        /// <summary>
        /// 截图文件目录
        /// </summary>
        public string CurrentScreenCutFilesDir
        {
            get { return Directory.CreateDirectory(Path.Combine(ProfileService.Instance.DataDir, "ScreenCut")).FullName; }
        }

        private static string SysConfigPath
        {
            get { return Path.Combine(ProfileService.Instance.BinDir, SysConfigFileName); }
        }

        private static CCSysConfig LoadSysConfig()
        {
            // A missing file yields a default config. A malformed file makes Deserialize throw
            // InvalidOperationException.
            if (!File.Exists(SysConfigPath))
            {
                return new CCSysConfig();
            }
            using (FileStream stream = File.OpenRead(SysConfigPath))
            {
                return (CCSysConfig)new XmlSerializer(typeof(CCSysConfig)).Deserialize(stream);
            }
        }

        /// <summary>
        /// 保存系统配置
        /// </summary>
        public static void SaveSysConfig()
        {
            // File.Create truncates any existing file. Myfileservice loads the config first if it
            // has not been loaded yet.
            using (FileStream stream = File.Create(SysConfigPath))
            {
                new XmlSerializer(typeof(CCSysConfig)).Serialize(stream, Myfileservice.CCSysConfig);
            }
        }

        private static SymmetricAlgorithm CreateCipher()
        {
            Aes aes = Aes.Create();
            // Successive GetBytes calls continue one PBKDF2 output stream, so the key is the first
            // 32 bytes and the IV the next 16. Swapping the two calls would change both values.
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes("AlreVik.SysConfig.Password", CipherSalt, 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        /// <summary>
        /// 加密（记住的密码）
        /// </summary>
        public static string Encrypt(string text)
        {
            using (SymmetricAlgorithm aes = CreateCipher())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                // Aes defaults to CBC with PKCS7 padding, so 5 UTF-8 bytes pad to 16, which is 24
                // Base64 characters.
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密；不是Encrypt生成的文本会抛出异常
        /// </summary>
        public static string Decrypt(string text)
        {
            using (SymmetricAlgorithm aes = CreateCipher())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // Text that is not Base64 throws FormatException. Bytes whose padding does not
                // check out throw CryptographicException.
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static void Append(string fileName, string text)
        {
            lock (logLock)
            {
                string dir = Directory.CreateDirectory(Path.Combine(ProfileService.Instance.BinDir, "Log")).FullName;
                // Each line starts with local time to the second, then a space, the text and a
                // newline.
                File.AppendAllText(Path.Combine(dir, fileName), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
            }
        }

        /// <summary>
        /// 写程序日志
        /// </summary>
        public static void WriteLog(string text)
        {
            Append("AlreVik.App.txt", text);
        }

        /// <summary>
        /// 写异常日志，并通知OnWriteCCExceptionErr
        /// </summary>
        public static void WriteError(CCException ccException)
        {
            string text = string.Format("[{0}][{1}] {2}", ccException.ModuleName, ccException.FunctionName, ccException.Exception);
            Append("AlreVik.App.txt", text);
            // The sender is the formatted string, not this service, so handlers must cast sender
            // to string.
            OnWriteCCExceptionErr?.Invoke(text, EventArgs.Empty);
        }

        /// <summary>
        /// 写XMPP报文日志，direction：0 接收，1 发送
        /// </summary>
        public static void WriteXmppLog(string xml, int direction)
        {
            // Any direction other than 0 is logged as "Send: ".
            Append("AlreVik.Xmpp.txt", (direction == 0 ? "Recv: " : "Send: ") + xml);
        }
    }
}
