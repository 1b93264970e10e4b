using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TorteVo.Core.Common;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.Core.Imaging;
using TorteVo.History;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// Every test writes its settings under TestEnv.TorteVoDir, so a later test reads what an
    /// earlier one left unless that file is written back.
    /// </summary>
    public class CoreTests
    {
        public CoreTests()
        {
            // Every test needs TestEnv.AppData; this fails the test while it is being built if
            // AppData is null.
            Assert.NotNull(TestEnv.AppData);
        }

        [Fact]
        public void LoginSettingsAreKeptAndThePasswordOnlyWithAutoLogin()
        {
            LoginManager manager = new LoginManager();
            Assert.True(manager.SaveLoginConfig("teacher1", "secret", true));
            string user, password;
            bool auto;
            Assert.True(new LoginManager().GetLoginConfig(out user, out password, out auto));
            Assert.Equal("teacher1", user);
            Assert.Equal("secret", password);
            Assert.True(auto);
            // The user name must not appear as plain text in LoginSetting.xml.
            Assert.DoesNotContain("teacher1", File.ReadAllText(Path.Combine(TestEnv.TorteVoDir, "LoginSetting.xml")));

            Assert.True(manager.SaveLoginConfig("teacher1", "secret", false));
            Assert.True(new LoginManager().GetLoginConfig(out user, out password, out auto));
            Assert.Equal("teacher1", user);
            // With auto-login off, the password is not kept and reads back as empty, while the
            // user name still is.
            Assert.Equal("", password);
            Assert.False(auto);
        }

        [Fact]
        public void ConfigurationIsReadFromConfigDataXml()
        {
            ConfigData saved = new ConfigData();
            MainConstantConfig.SetConfigData(saved);
            try
            {
                ConfigData cfg = new ConfigData();
                MainConstantConfig.SetConfigData(cfg);
                cfg.HttpServerIP = "localhost";
                cfg.HttpServerPort = "9123";
                cfg.SERVER_CONTEXTPATH = "scoring";
                Assert.True(XmlSerializerHelper<ConfigData>.Serialize(Path.Combine(TestEnv.TorteVoDir, "ConfigData.xml"), cfg));

                MainConstantConfig.InitConfig();
                Assert.Equal("http://localhost:9123", MainConstantConfig.Server);
                Assert.Equal("http://localhost:9123/scoring", MainConstantConfig.SERVER_CONTEXTPATH);
                Assert.StartsWith("http://localhost:9123/scoring/", MainConstantConfig.ScoringSystemLogin);
            }
            finally
            {
                // The finally block writes saved back to ConfigData.xml, so later tests do not see
                // this test's address.
                MainConstantConfig.GetConfigData(saved);
                XmlSerializerHelper<ConfigData>.Serialize(Path.Combine(TestEnv.TorteVoDir, "ConfigData.xml"), saved);
            }
        }

        [Fact]
        public void AFolderIsZippedUnlessAFileInItCannotBeRead()
        {
            string folder = TestEnv.NewFolder("zip");
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            string zip;
            new CusZip().ZipFolder(folder, out zip);
            Assert.Equal(folder + ".zip", zip);

            // FileShare.None stops the file from being read while the zip runs, and ZipFolder then
            // gives a null path.
            using (File.Open(Path.Combine(folder, "a.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                new CusZip().ZipFolder(folder, out zip);
            }
            Assert.Null(zip);
        }

        [Fact]
        public void ExtractionCopiesThePixelsOfA32bppImage()
        {
            using (Bitmap image = new Bitmap(5, 4, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < 5; x++)
                {
                    for (int y = 0; y < 4; y++)
                    {
                        // Every pixel gets its own colour (red up to 160, green up to 180), so a
                        // copy taken from the wrong offset fails the check.
                        image.SetPixel(x, y, Color.FromArgb(255, x * 40, y * 60, 200));
                    }
                }

                // With these arguments the result is 3 by 2, and its (0, 0) is the source's (1,
                // 1).
                using (Bitmap part = new RotateExtraction().RotateAndExtractionImage(0, 0, 1, 1, 3, 2, 0, 0, 0, image))
                {
                    for (int x = 0; x < 3; x++)
                    {
                        for (int y = 0; y < 2; y++)
                        {
                            Assert.Equal(image.GetPixel(x + 1, y + 1), part.GetPixel(x, y));
                        }
                    }
                }
            }
        }
    }
}
