/*
 * Runs one local ACD/portal server for every test class in the AcdServer collection and points the
 * shared service settings at it. The constructor first lays out the service files and starts the
 * server with zero ports, so its listeners take free ports. It then writes those ports into
 * CCSysConfig and reloads HttpService's server URL. Dispose stops the server once the collection
 * is done.
 */
using System;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Service.media;
using Xunit;

namespace AlreVik.Tests.Service
{
    /// <summary>
    /// One stand-in ACD/portal server for the collection, on free ports of 127.0.0.1; the settings the
    /// Service reads are pointed at it.
    /// </summary>
    public sealed class AcdServerFixture : IDisposable
    {
        public AcdServerFixture() : this(AcdServer.Server.DefaultDataDir)
        {
        }

        internal AcdServerFixture(string dataDir)
        {
            ServiceEnvironment.Ensure();
            Server = new AcdServer.Server(dataDir, 0, 0, 0);
            Server.Start();
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            config.WebAddress = "127.0.0.1";
            config.WebPort = Server.HttpPort.ToString();
            config.RjgxUrl = "http://127.0.0.1:" + Server.CmpPort;
            config.XmppAdress = "127.0.0.1";
            config.XmppPort = Server.XmppPort.ToString();
            config.FileStoreURL = "http://127.0.0.1:" + Server.HttpPort + "/media/uploadFiles.htm";
            // This runs after the settings change so HttpService picks up the new web address and
            // port.
            HttpService.Instance.ReloadServerUrl();
        }

        public AcdServer.Server Server { get; }

        public static CCJid Portal => new CCJid("demo", "127.0.0.1", "");

        public static CCJid Staff(string user) => new CCJid(user, "127.0.0.1", "seat");

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("AcdServer")]
    public class AcdServerCollection : ICollectionFixture<AcdServerFixture>
    {
    }
}
