using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlreVik.Service;
using AlreVik.Data;
using Xunit;

// The services keep process-wide singletons (CCAccount, the DAOs, PackageService), so test classes must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlreVik.Tests.Service
{
    /// <summary>
    /// The Service looks for its files under ProfileService.BinDir (Application.StartupPath), which in the test host is the
    /// host's own folder, not the test output folder: the shipped files are laid there once per run,
    /// with a fresh copy of the empty database.
    /// </summary>
    internal static class ServiceEnvironment
    {
        private static bool ready;

        public static void Ensure()
        {
            if (ready)
            {
                return;
            }
            string from = AppDomain.CurrentDomain.BaseDirectory;
            string to = ProfileService.Instance.BinDir;
            if (Path.GetFullPath(from).TrimEnd('/') != Path.GetFullPath(to).TrimEnd('/'))
            {
                Directory.CreateDirectory(Path.Combine(to, "Data"));
                Directory.CreateDirectory(Path.Combine(to, "Ring"));
                foreach (string file in Directory.GetFiles(Path.Combine(from, "Ring")).Concat(new[] { Path.Combine(from, "Data", "AlreVik.Win.App0.dat"), Path.Combine(from, "SysConfig.xml") }))
                {
                    File.Copy(file, Path.Combine(to, file.Substring(from.Length).TrimStart('/')), true);
                }
            }
            // A fresh database, unless an earlier test has already opened the one there.
            if (typeof(DbService).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            {
                File.Delete(Path.Combine(to, "Data", "AlreVik.Win.App.dat"));
            }
            ready = true;
        }

        /// <summary>Logs in a new staff/portal pair in CCAccount, so each test sees only its own rows.</summary>
        public static CCJid NewStaff()
        {
            Ensure();
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            CCAccount.Instance.StaffJid = new CCJid("staff" + id, "127.0.0.1", "seat");
            CCAccount.Instance.PortalJid = new CCJid("portal" + id, "127.0.0.1", "");
            return CCAccount.Instance.StaffJid;
        }
    }
}
