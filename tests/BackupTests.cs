using System.Collections.Generic;
using System.IO;
using TorteVo.Core;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.History;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// The backup jobs of DataBackupControl through BackupManager. Under Mono only SaveBackupList
    /// runs: the other methods name MessageBox (PresentationFramework) in their catch blocks.
    /// </summary>
    public class BackupTests
    {
        public BackupTests()
        {
            Assert.NotNull(TestEnv.AppData);
        }

        private static BackupExamData Backup(string examId, string savePath, params string[] paperIds)
        {
            return new BackupExamData { ExamId = examId, BackupTime = "2015-01-02 10:00:00", SavePath = savePath, PaperIDList = new List<string>(paperIds) };
        }

        [Fact]
        public void BackupListIsWrittenWholeAsBackupAndDeleteLeaveIt()
        {
            string listFile = Path.Combine(TestEnv.TorteVoDir, "BackupData.xml");
            BackupExamData first = Backup("exam1", TestEnv.NewFolder("backup1"), "paperA", "paperB");
            BackupExamData second = Backup("exam1", TestEnv.NewFolder("backup2"), "paperA");

            // 备份: the entries already listed plus the new one.
            BackupManager manager = new BackupManager();
            Assert.True(manager.SaveBackupList(new BackupData { ExamDatas = new List<BackupExamData> { first, second } }));
            BackupData read;
            Assert.True(XmlSerializerHelper<BackupData>.DeSerialize(listFile, out read));
            Assert.Equal(2, read.ExamDatas.Count);
            Assert.Equal(first.SavePath, read.ExamDatas[0].SavePath);
            Assert.Equal(new[] { "paperA", "paperB" }, read.ExamDatas[0].PaperIDList);

            // 删除: the list is rewritten with the entries that remain.
            Assert.True(manager.SaveBackupList(new BackupData { ExamDatas = new List<BackupExamData> { second } }));
            Assert.True(XmlSerializerHelper<BackupData>.DeSerialize(listFile, out read));
            Assert.Equal(second.SavePath, Assert.Single(read.ExamDatas).SavePath);
        }

        [Fact]
        public void OnTheFirstRunTheFolderOfTheBackupListIsMade()
        {
            // The cache folder set in the settings, away from %AppData%\TorteVo, which is not made yet.
            string cache = ApplicationDataCacheDir.AppDataCacheDir;
            string aside = TestEnv.TorteVoDir + "_aside";
            ApplicationDataCacheDir.AppDataCacheDir = TestEnv.NewFolder("cache");
            Directory.Move(TestEnv.TorteVoDir, aside);
            try
            {
                Assert.True(new BackupManager().SaveBackupList(new BackupData { ExamDatas = new List<BackupExamData> { Backup("exam1", "backup1", "paperA") } }));
                Assert.True(File.Exists(Path.Combine(TestEnv.TorteVoDir, "BackupData.xml")));
            }
            finally
            {
                ApplicationDataCacheDir.AppDataCacheDir = cache;
                if (Directory.Exists(TestEnv.TorteVoDir))
                {
                    Directory.Delete(TestEnv.TorteVoDir, true);
                }
                Directory.Move(aside, TestEnv.TorteVoDir);
            }
        }
    }
}
