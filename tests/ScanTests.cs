using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using TorteVo.PaperScanner.ViewModel;
using Xunit;

namespace TorteVo.Tests
{
    /// <summary>
    /// A small one-sided answer sheet: three anchors, an eight-digit admission grid, the lack-test and
    /// violation boxes, three four-option questions from number 1 (across) and one written
    /// answer. The template is saved as the designer saves it; sheets are drawn to it.
    /// </summary>
    public static class TestSheets
    {
        /// <summary>
        /// The first anchor's centre, (42, 42), is the pivot that DrawSheet turns the sheet about.
        /// </summary>
        static readonly Rectangle[] Anchors = { new Rectangle(30, 30, 24, 24), new Rectangle(546, 30, 24, 24), new Rectangle(30, 746, 24, 24) };
        static readonly Rectangle LackTest = new Rectangle(340, 100, 20, 14);
        static readonly Rectangle Violation = new Rectangle(340, 130, 20, 14);

        static Rectangle AdmissionBox(int column, int digit)
        {
            // Columns step 25 across and digits step 22 down, so the 20-by-14 boxes never touch.
            // Column 7, digit 9 sits at (275, 298).
            return new Rectangle(100 + 25 * column, 100 + 22 * digit, 20, 14);
        }

        static Rectangle ChoiceBox(int question, int option)
        {
            // Options step 30 across and questions step 22 down. Question 2, option 3 sits at
            // (190, 444).
            return new Rectangle(100 + 30 * option, 400 + 22 * question, 20, 14);
        }

        public static IdentifyTemplate SaveTemplate(string folder)
        {
            string path = Path.Combine(folder, "数学.xml");
            XmlDocument doc = new XmlDocument();
            // XmlDocument.Save writes the file in the encoding this declaration names.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "gb2312", "yes"));
            XmlElement root = doc.CreateElement("root");
            XmlElement config = Add(root, "TemplateConfig");
            Add(config, "TemplateName").InnerText = "数学.xml";
            Add(config, "TemplatePath").InnerText = path;
            Add(config, "AdmissionCount").InnerText = "8";
            Add(config, "ExamPageCount").InnerText = "1";
            Add(config, "ItemDirect").InnerText = "横向";
            XmlElement page = Add(Add(root, "ExamPageConfig"), "ExamPage");
            page.SetAttribute("PageCount", "1");
            page.SetAttribute("IsNoAdmission", "False");
            XmlElement page1 = Add(page, "Page1");
            XmlElement anchors = Add(page1, "AnchorPointConfig");
            foreach (Rectangle anchor in Anchors)
            {
                Mark(anchors, "AnchorPoint", anchor);
            }
            Mark(Add(page1, "LackTestConfig"), "LackTest", LackTest);
            Mark(Add(page1, "ViolationConfig"), "Violation", Violation);
            XmlElement admissions = Add(page1, "AdmissionConfig");
            for (int column = 0; column < 8; column++)
            {
                // The column's region spans its digit 0 and digit 9 boxes. For column 0 that is
                // (100, 100, 20, 212).
                XmlElement admission = Mark(admissions, "Admission", Rectangle.Union(AdmissionBox(column, 0), AdmissionBox(column, 9)));
                for (int digit = 0; digit < 10; digit++)
                {
                    Mark(admission, "AdminItem", AdmissionBox(column, digit));
                }
            }
            // The region spans all twelve boxes, from (100, 400) to (210, 458).
            XmlElement choice = Mark(Add(page1, "ChoiceConfig"), "Choice", Rectangle.Union(ChoiceBox(0, 0), ChoiceBox(2, 3)));
            // Questions are numbered from 1; the scan tests expect 1, 2 and 3.
            choice.SetAttribute("QuestionNum", "1");
            choice.SetAttribute("IsHasSmallQuestion", "False");
            choice.SetAttribute("ColumnCount", "4");
            for (int question = 0; question < 3; question++)
            {
                for (int option = 0; option < 4; option++)
                {
                    Mark(choice, "ChoiceItem", ChoiceBox(question, option));
                }
            }
            // The written answer is numbered 4, after the three choice questions. Its region holds
            // the "4." text that DrawSheet writes at (105, 505).
            Mark(Add(page1, "SubjectiveConfig"), "Subjective", new Rectangle(100, 500, 300, 150)).SetAttribute("QuestionNum", "4");
            // The root goes in after the declaration, which must stay the first child.
            doc.AppendChild(root);
            doc.Save(path);
            return new IdentifyTemplate { TemplateName = "数学.xml", TemplatePath = path };
        }

        static XmlElement Add(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        /// <summary>
        /// Writes the rectangle as the MarkX, MarkY, MarkWidth and MarkHeight attributes, with
        /// MarkName repeating the element name.
        /// </summary>
        static XmlElement Mark(XmlElement parent, string name, Rectangle rec)
        {
            XmlElement mark = Add(parent, name);
            mark.SetAttribute("MarkName", name);
            mark.SetAttribute("MarkX", rec.X.ToString());
            mark.SetAttribute("MarkY", rec.Y.ToString());
            mark.SetAttribute("MarkWidth", rec.Width.ToString());
            mark.SetAttribute("MarkHeight", rec.Height.ToString());
            return mark;
        }

        /// <summary>
        /// Draws a filled-in sheet, moved by (dx, dy) and turned by angle degrees about the first
        /// anchor, and saves it as a JPEG. answers holds the chosen letters of questions 1 to 3.
        /// </summary>
        public static string DrawSheet(string file, string admission, string[] answers, bool violation,
            int dx = 0, int dy = 0, float angle = 0, bool withAnchors = true)
        {
            using (Bitmap sheet = new Bitmap(600, 800, PixelFormat.Format24bppRgb))
            using (Graphics g = Graphics.FromImage(sheet))
            {
                g.Clear(Color.White);
                // These three transforms turn the sheet about (42, 42) and then move it by (dx,
                // dy). Later drawing calls give unturned sheet coordinates.
                g.TranslateTransform(42 + dx, 42 + dy);
                g.RotateTransform(angle);
                g.TranslateTransform(-42, -42);
                List<Rectangle> filled = new List<Rectangle>();
                // Without anchors the sheet cannot be aligned.
                if (withAnchors)
                {
                    filled.AddRange(Anchors);
                }
                for (int column = 0; column < admission.Length; column++)
                {
                    // admission must hold digits only. Each character picks its row, with '0' the
                    // top one.
                    filled.Add(AdmissionBox(column, admission[column] - '0'));
                }
                for (int question = 0; question < answers.Length; question++)
                {
                    // Letters 'A' to 'D' pick options 0 to 3. An empty string fills no box, and
                    // several letters fill several boxes.
                    filled.AddRange(answers[question].Select(letter => ChoiceBox(question, letter - 'A')));
                }
                if (violation)
                {
                    filled.Add(Violation);
                }
                // All 94 boxes are outlined, filled or not, so unmarked boxes are on the sheet
                // too. The fill comes after the outlines so it covers them.
                List<Rectangle> boxes = new List<Rectangle> { LackTest, Violation };
                for (int i = 0; i < 80; i++)
                {
                    boxes.Add(AdmissionBox(i / 10, i % 10));
                }
                for (int i = 0; i < 12; i++)
                {
                    boxes.Add(ChoiceBox(i / 4, i % 4));
                }
                boxes.ForEach(box => g.DrawRectangle(Pens.Black, box));
                filled.ForEach(box => g.FillRectangle(Brushes.Black, box));
                g.DrawString("4. 解答", SystemFonts.DefaultFont, Brushes.Black, 105, 505);
                sheet.Save(file, ImageFormat.Jpeg);
            }
            return file;
        }

        /// <summary>
        /// The scan view model with the template parsed, as the start button leaves it.
        /// </summary>
        public static PaperScanViewModel ScanViewModel(string folder)
        {
            PaperScanViewModel vm = new PaperScanViewModel(null);
            vm.TemplateFile = SaveTemplate(folder);
            // Every scan depends on the template parsing; a failure stops here.
            Assert.True(vm.ParseTemplateFile());
            return vm;
        }
    }

    public class ScanTests
    {
        readonly string folder;
        readonly PaperScanViewModel vm;
        readonly WorkTempManager wtManager;
        /// <summary>
        /// Only these admission numbers are known students; any other makes the sheet abnormal.
        /// </summary>
        readonly string[] students = { "10001001", "10001002" };

        public ScanTests()
        {
            folder = TestEnv.NewFolder("scan");
            vm = TestSheets.ScanViewModel(folder);
            // xUnit builds a new instance for each test, and a new exam id keeps sheets saved by
            // other tests out of the lists checked.
            wtManager = new WorkTempManager("exam" + Guid.NewGuid().ToString("N"), "paper1");
        }

        [Fact]
        public void ASheetIsAlignedReadAndSavedWhereTheCorrectListFindsIt()
        {
            string picture = TestSheets.DrawSheet(Path.Combine(folder, "001.jpg"), "10001001", new[] { "A", "C", "BD" }, true);

            PaperScanInfoViewModel sheet = vm.ScanStudent(new List<string> { picture }, 1, wtManager, students);

            Assert.Equal("正常", sheet.StateDescribe);
            Assert.Equal("匹配", sheet.IsMatched);
            List<PaperScanInfoData> correct;
            Assert.True(wtManager.GetCorrectData(out correct));
            PaperScanInfoData saved = Assert.Single(correct);
            Assert.Equal("10001001", saved.AdmissionNumber);
            Assert.Equal(new[] { "1:A", "2:C", "3:B|D" }, saved.ObjectResultList.Select(q => q.QuestionNum + ":" + string.Join("|", q.QuestionResult)));
            // The lack-test box is not filled, so it reads "0"; the violation box is filled, so it
            // reads "1".
            Assert.Equal("0", saved.LackTest);
            Assert.Equal("1", saved.Violation);
            Assert.Equal(4, saved.SubjectRecs.Single().BlockNum);
            Assert.True(File.Exists(saved.SourcePath + "\\ExamImage\\0_Face.jpg"));
            Assert.True(File.Exists(saved.SourcePath + "\\Admission.jpg"));
        }

        [Fact]
        public void AMovedAndTurnedSheetStillAligns()
        {
            string picture = TestSheets.DrawSheet(Path.Combine(folder, "001.jpg"), "10001002", new[] { "D", "", "AB" }, false, 25, -14, 1.5f);

            PaperScanInfoViewModel sheet = vm.ScanStudent(new List<string> { picture }, 1, wtManager, students);

            Assert.Equal("正常", sheet.StateDescribe);
            Assert.Equal("10001002", sheet.AdmissionNumber);
            // An unanswered question gives an empty result, not a missing one.
            Assert.Equal(new[] { "D", "", "A|B" }, sheet.ObjectResultList.Select(q => string.Join("|", q.QuestionResult)));
            Assert.Equal("否", sheet.Violation);
            // The corner (100, 500) lies at (58, 458) from the pivot. Turned 1.5 degrees it is
            // about (46.0, 459.4). Moved to (42 + 25, 42 - 14), that is about (113, 487).
            SubjectRec written = sheet.SubjectRecs.Single();
            // (100, 500) turned 1.5 degrees about the first anchor's centre (42, 42), then moved.
            Assert.InRange(written.Xnow, 111, 115);
            Assert.InRange(written.Ynow, 485, 490);
        }

        [Fact]
        public void SheetsThatCannotBeReadAreKeptAsAbnormal()
        {
            string noAnchors = TestSheets.DrawSheet(Path.Combine(folder, "001.jpg"), "10001001", new[] { "A", "B", "C" }, false, withAnchors: false);
            string twoDigitsInAColumn = TestSheets.DrawSheet(Path.Combine(folder, "002.jpg"), "10001001", new[] { "A", "B", "C" }, false);
            using (Bitmap bm = new Bitmap(twoDigitsInAColumn))
            using (Bitmap copy = new Bitmap(bm))
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    // This fills digit 0 of column 0 beside the drawn digit 1, giving two marks in
                    // one column.
                    g.FillRectangle(Brushes.Black, 100, 100, 20, 14);
                }
                copy.Save(twoDigitsInAColumn, ImageFormat.Jpeg);
            }
            // 99999999 is drawn like any other number but is not in students.
            string unknownStudent = TestSheets.DrawSheet(Path.Combine(folder, "003.jpg"), "99999999", new[] { "A", "B", "C" }, false);

            PaperScanInfoViewModel first = vm.ScanStudent(new List<string> { noAnchors }, 1, wtManager, students);
            PaperScanInfoViewModel second = vm.ScanStudent(new List<string> { twoDigitsInAColumn }, 2, wtManager, students);
            PaperScanInfoViewModel third = vm.ScanStudent(new List<string> { unknownStudent }, 3, wtManager, students);

            Assert.Equal(new[] { "异常", "异常", "异常" }, new[] { first.StateDescribe, second.StateDescribe, third.StateDescribe });
            Assert.Equal(new[] { "对齐考卷失败", "准考证号识别失败", "准考证号不在考生名单中" }, new[] { first.OtherTip, second.OtherTip, third.OtherTip });
            List<PaperScanInfoData> errors;
            Assert.True(wtManager.GetAllErrorData(out errors));
            Assert.Equal(3, errors.Count);
            List<PaperScanInfoData> correct;
            Assert.True(wtManager.GetCorrectData(out correct));
            // None of the three sheets reaches the correct list.
            Assert.Empty(correct);
        }
    }
}
