/*
 * Tests FileService's settings persistence, its password cipher and its logging, plus ZipUtility's
 * archive round trip. Settings are saved with SaveSysConfig and read back through a second
 * FileService created by reflection, so the values come from disk rather than from the shared
 * instance. Tests that change shared state restore it in finally blocks: the shipped SysConfig.xml
 * bytes and the error-event subscription.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.Zip;
using Xunit;

namespace AlreVik.Tests.Service
{
    public class FileServiceTests
    {
        public FileServiceTests()
        {
            ServiceEnvironment.Ensure();
        }

        private static CCSysConfig LoadFromDisk()
        {
            // The true argument lets Activator use a non-public constructor, giving an instance
            // separate from Myfileservice.
            var fresh = (FileService)Activator.CreateInstance(typeof(FileService), true);
            return fresh.CCSysConfig;
        }

        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            string before = config.StaffJid;
            string path = Path.Combine(ProfileService.Instance.BinDir, "SysConfig.xml");
            // The file's bytes are kept so finally can restore it exactly, even when an assertion
            // fails.
            byte[] shipped = File.ReadAllBytes(path);
            try
            {
                config.StaffJid = "agent7";
                config.Password = FileService.Encrypt("secret");
                FileService.SaveSysConfig();

                CCSysConfig loaded = LoadFromDisk();
                Assert.Equal("agent7", loaded.StaffJid);
                Assert.Equal("secret", FileService.Decrypt(loaded.Password));
                // A value the test did not change must also survive the save and load.
                Assert.Equal(config.WebPort, loaded.WebPort);
            }
            finally
            {
                config.StaffJid = before;
                config.Password = string.Empty;
                File.WriteAllBytes(path, shipped);
            }
        }

        [Fact]
        public void PasswordCipherIsReversibleAndHidesTheText()
        {
            string password = "p@ss word";
            string cipher = FileService.Encrypt(password);
            Assert.NotEqual(password, cipher);
            Assert.Equal(password, FileService.Decrypt(cipher));
        }

        [Fact]
        public void DecryptRefusesTextItDidNotMake()
        {
            // Text that is not Base64 throws FormatException. Valid Base64 that Encrypt did not
            // produce throws CryptographicException.
            Assert.Throws<FormatException>(() => FileService.Decrypt("plain password"));
            Assert.Throws<CryptographicException>(() => FileService.Decrypt(Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public void OnlyWriteErrorRaisesTheErrorEvent()
        {
            string raised = null;
            // The error text arrives as the event's sender, so the handler keeps the sender cast
            // to a string.
            EventHandler handler = (sender, e) => raised = sender as string;
            FileService.OnWriteCCExceptionErr += handler;
            try
            {
                FileService.WriteLog("plain log line");
                Assert.Null(raised);

                FileService.WriteError(new CCException("模块", "功能", new InvalidOperationException("boom")));
                Assert.Contains("boom", raised);
                Assert.Contains("模块", raised);
            }
            finally
            {
                FileService.OnWriteCCExceptionErr -= handler;
            }
            // Both the plain line and the error text land in the same log file, which is read
            // after the handler is removed.
            string log = File.ReadAllText(Path.Combine(ProfileService.Instance.BinDir, "Log", "AlreVik.App.txt"));
            Assert.Contains("plain log line", log);
            Assert.Contains("boom", log);
        }
    }

    public class ZipUtilityTests
    {
        [Fact]
        public void ZippedFilesUnzipOverExistingOnes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zip" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(dir, "out");
            Directory.CreateDirectory(target);
            try
            {
                string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.log"), zip = Path.Combine(dir, "Log.zip");
                File.WriteAllText(a, "first");
                File.WriteAllText(b, "second");
                // The target already holds an a.txt with other content, so unzipping has to
                // overwrite it.
                File.WriteAllText(Path.Combine(target, "a.txt"), "old");

                // ZipFiles takes the source paths joined with '|', writes the archive to the given
                // path and returns the same bytes it wrote.
                byte[] bytes = ZipUtility.ZipFiles(a + "|" + b, zip);
                Assert.Equal(File.ReadAllBytes(zip), bytes);

                // Afterwards both entries must sit in the target with their zipped content.
                ZipUtility.UnZip2(zip, target);
                Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(target, "b.log")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
