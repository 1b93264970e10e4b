using System;
using System.IO;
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
}
