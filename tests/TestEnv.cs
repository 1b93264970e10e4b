using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteVo.Tests
{
    /// <summary>
    /// Points the application data folder (Mono: XDG_CONFIG_HOME) at a temporary folder before any
    /// TorteVo class is first used, so tests never touch the user's own settings.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string AppData;

        static TestEnv()
        {
            AppData = Path.Combine(Path.GetTempPath(), "TorteVoTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(AppData, "TorteVo"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        /// <summary>%APPDATA%\TorteVo as the program sees it.</summary>
        public static string TorteVoDir
        {
            get { return Path.Combine(AppData, "TorteVo"); }
        }

        /// <summary>A new empty folder under the temporary application data folder.</summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(AppData, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// The scoring server stand-in started in-process on a free loopback port, with ConfigData.xml
    /// pointing the client at it; Dispose stops it and puts the previous settings back.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        readonly string configFile = Path.Combine(TestEnv.TorteVoDir, "ConfigData.xml");
        readonly ConfigData saved = new ConfigData();
        public readonly ScoringServer.Server Server = new ScoringServer.Server();

        public TestServer(bool upload = false)
        {
            MainConstantConfig.SetConfigData(saved);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server.Start(port);
            if (upload)
            {
                try
                {
                    Server.StartUpload(ScoringServer.Server.UploadPort);
                }
                catch (Exception)
                {
                    // Another test run may hold the fixed port for a moment.
                    Thread.Sleep(3000);
                    Server.StartUpload(ScoringServer.Server.UploadPort);
                }
            }

            ConfigData cfg = new ConfigData();
            MainConstantConfig.SetConfigData(cfg);
            cfg.HttpServerIP = "127.0.0.1";
            cfg.HttpServerPort = port.ToString();
            XmlSerializerHelper<ConfigData>.Serialize(configFile, cfg);
            MainConstantConfig.InitConfig();
        }

        public void Dispose()
        {
            Server.Stop();
            MainConstantConfig.GetConfigData(saved);
            XmlSerializerHelper<ConfigData>.Serialize(configFile, saved);
        }
    }
}
