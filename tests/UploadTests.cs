/*
 * Exercises the upload of scanned sheets and the check view's saving of corrected sheets. xUnit
 * makes a new UploadTests object for each test. Its field initializers start a TestServer with the
 * image upload on, and the constructor then logs in, clears the work temp data and builds a scan
 * view model. Dispose stops the server again. The upload tests scan one drawn sheet, then compare
 * the server's Complete count, its stored and moved files, and the flags WorkTempManager keeps.
 * CheckTests corrects two identical unreadable sheets to the same admission number and checks
 * which list each one ends up in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorteVo.Core;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using TorteVo.PaperScanner.ViewModel;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// Upload of scanned sheets against the scoring server stand-in, started in-process: HTTP on a
    /// free port that ConfigData.xml points the client at, the image upload on the fixed port 2425.
    /// </summary>
    public class UploadTests : IDisposable
    {
        const string ExamId = "5cb38327b6f84370b754a553ddbb81f2";
        const string PaperId = "0d9d98850556405481344b7107a96572";
        readonly string[] students = { "10001001", "10001002", "10001003", "10001004" };
        /// <summary>
        /// Field initializers run in declaration order before the constructor body, so the server
        /// is listening and ConfigData.xml points at it before the login and scanning below.
        /// </summary>
        readonly TestServer testServer = new TestServer(true);
        ScoringServer.Server server { get { return testServer.Server; } }
        readonly string folder = TestEnv.NewFolder("upload");
        readonly WorkTempManager wtManager = new WorkTempManager(ExamId, PaperId);
        readonly PaperScanViewModel vm;

        public UploadTests()
        {
            HttpResult result;
            Assert.True(HttpProxy.Proxy.Login("wangfang", "123456", out result));

            // ExamId and PaperId are constants shared by every test, so earlier correct and error
            // records are cleared. Without this, the later Single() calls on GetCorrectData would
            // see more than one record.
            wtManager.ClearTempFile();
            vm = TestSheets.ScanViewModel(folder);
        }

        public void Dispose()
        {
            testServer.Dispose();
        }

        PaperScanInfoViewModel ScanOneSheet()
        {
            string picture = TestSheets.DrawSheet(Path.Combine(folder, "001.jpg"), "10001003", new[] { "B", "A", "CD" }, false);
            // The scan is compared against the four known students, and "正常" confirms that
            // admission number 10001003 was read.
            PaperScanInfoViewModel sheet = vm.ScanStudent(new List<string> { picture }, 1, wtManager, students);
            Assert.Equal("正常", sheet.StateDescribe);
            return sheet;
        }

        string Complete()
        {
            ExamDetailInfo detail;
            HttpResult result;
            Assert.True(HttpProxy.Proxy.GetExamDetailInformation(new ExamItem { ID = ExamId }, out detail, out result));
            // Single throws if the first grade lists this PaperId zero times or more than once, so
            // a malformed detail fails the test here.
            return detail.GradeDetals[0].Kc.Single(kc => kc.PaperID == PaperId).Complete;
        }

        [Fact]
        public void AnUploadedSheetIsHeldByTheServerAndMarkedUploaded()
        {
            PaperScanInfoViewModel sheet = ScanOneSheet();
            Assert.Equal("0", Complete());
            string name = ExamId + "_" + PaperId + "_10001003_0_Face.jpg";
            Directory.CreateDirectory(server.UploadFolder);
            // Because the file name is the same on every run, a snapshot is taken first. The
            // Except below then finds only the image this upload adds.
            string[] before = Directory.GetFiles(server.UploadFolder, name, SearchOption.AllDirectories);

            // One sheet is passed in, and the result is 1 here but 0 in the server-down test.
            Assert.Equal(1, vm.UploadScanData(ExamId, PaperId, new List<PaperScanInfoViewModel> { sheet }));

            Assert.Equal("1", Complete());
            string image = Assert.Single(Directory.GetFiles(server.UploadFolder, name, SearchOption.AllDirectories).Except(before));
            Assert.Equal(image, Assert.Single(server.MovedFiles));
            List<PaperScanInfoData> correct;
            Assert.True(wtManager.GetCorrectData(out correct));
            // The upload flags are stored as the strings "true" and "false", not as booleans.
            Assert.Equal(new[] { "true", "true" }, new[] { correct.Single().IsUpLoad, correct.Single().IsImageUpLoad });
            Assert.Equal("已上传", sheet.IsUoloadShowStr);
        }

        [Fact]
        public void WithTheServerDownTheSheetStaysNotUploaded()
        {
            PaperScanInfoViewModel sheet = ScanOneSheet();
            // The server is stopped after scanning, so the sheet is read normally and only the
            // upload fails.
            server.Stop();

            Assert.Equal(0, vm.UploadScanData(ExamId, PaperId, new List<PaperScanInfoViewModel> { sheet }));

            List<PaperScanInfoData> correct;
            Assert.True(wtManager.GetCorrectData(out correct));
            Assert.Equal(new[] { "false", "false" }, new[] { correct.Single().IsUpLoad, correct.Single().IsImageUpLoad });
            Assert.Equal("未上传", sheet.IsUoloadShowStr);
        }

        [Fact]
        public void AnUploadAfterAFailedOneStoresTheFileUnchanged()
        {
            // Over one announced chunk, so each reply the server sends asks for a chunk.
            byte[] data = new byte[1500000];
            // The fixed seed makes the file content the same on every run.
            new Random(4).NextBytes(data);
            string file = Path.Combine(folder, "big.jpg");
            File.WriteAllBytes(file, data);
            WebSocketHelper helper = new WebSocketHelper();
            helper.Open();
            string path;
            // FileShare.None keeps the helper from reading the file, so the first upload returns
            // false. The using releases the lock before the second attempt.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.False(helper.UploadFile(new FileInfo(file), "big.jpg", out path));
            }

            Assert.True(helper.UploadFile(new FileInfo(file), "big.jpg", out path));
            helper.Close();
            // The retry must store the exact bytes, with nothing left over from the failed
            // attempt.
            Assert.Equal(data, File.ReadAllBytes(path));
        }
    }

    /// <summary>
    /// The check view's saving of a corrected sheet (PaperCheckViewModel itself, and so
    /// CheckExamResult, cannot load under Mono: it holds a WPF Visibility).
    /// </summary>
    public class CheckTests
    {
        [Fact]
        public void ACorrectedSheetMovesFromTheErrorListToTheCorrectListUnlessItsNumberIsTaken()
        {
            string folder = TestEnv.NewFolder("check");
            // A fresh exam id gives this test its own empty work temp data, so no ClearTempFile is
            // needed.
            WorkTempManager wtManager = new WorkTempManager("exam" + Guid.NewGuid().ToString("N"), "paper1");
            string[] students = { "10001001", "10001002" };
            PaperScanViewModel vm = TestSheets.ScanViewModel(folder);
            List<PaperScanInfoViewModel> sheets = new List<PaperScanInfoViewModel>();
            for (int i = 0; i < 2; i++)
            {
                // The same picture twice: the first two admission digits are not readable.
                string picture = TestSheets.DrawSheet(Path.Combine(folder, i + ".jpg"), "88001001", new[] { "A", "B", "C" }, false);
                sheets.Add(vm.ScanStudent(new List<string> { picture }, i + 1, wtManager, students));
                Assert.Equal("异常", sheets[i].StateDescribe);
            }

            // As the check view does after ManualAdmissionWindow.
            foreach (PaperScanInfoViewModel sheet in sheets)
            {
                sheet.AdmissionNumber = "10001001";
                sheet.StateDescribe = "正常";
                sheet.OtherTip = "";
                // Both saves report true, even though the second number is already taken by the
                // first.
                Assert.True(vm.SaveSheet(sheet, wtManager, null, students));
            }

            List<PaperScanInfoData> errors, correct;
            Assert.True(wtManager.GetAllErrorData(out errors));
            Assert.True(wtManager.GetCorrectData(out correct));
            // Only the first sheet reaches the correct list. The second stays among the errors,
            // tagged with the duplicate tip checked below.
            Assert.Equal("10001001", correct.Single().AdmissionNumber);
            Assert.Equal("A|B|C", string.Join("|", correct.Single().ObjectResultList.SelectMany(q => q.QuestionResult)));
            Assert.True(File.Exists(correct.Single().SourcePath + "\\ExamImage\\0_Face.jpg"));
            Assert.Equal("准考证号重复", errors.Single().OtherTip);

            // A sheet whose folder is gone gets its admission number's folder.
            string savePath;
            // The "gone" folder is never created, yet the call must succeed and return a folder
            // that exists for 10001002.
            Assert.True(wtManager.ChangePathToAdmission(Path.Combine(folder, "gone"), "10001002", out savePath));
            Assert.True(Directory.Exists(savePath));
        }
    }
}
