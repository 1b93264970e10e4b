/*
 * Runs a scanning session for one subject. ParseTemplateFile and GetQuestionList turn the template
 * XML into ExamPageList and QuestionList before scanning. AsyncStartScan then runs off the UI
 * thread and takes picture files from a folder or from the Twain scanner; the scanner's window
 * hook feeds a locked queue on the UI thread. Each group of pictures equal to the template's side
 * count is one student: ScanStudent aligns and reads it through PaperScanClass, SaveSheet files it
 * under its admission number or under Error, and AddScanned updates the list and counters on the
 * UI thread. UploadScanData later sends images and objective results to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Interop;
using System.Xml;
using GalaSoft.MvvmLight;
using TorteVo.Core;
using TorteVo.Core.Common;
using TorteVo.Core.CoreOperation.PaperOperation;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using TwainLib;

namespace TorteVo.PaperScanner.ViewModel
{
    /// <summary>
    /// 试卷扫描视图模型
    /// </summary>
    public class PaperScanViewModel : ViewModelBase
    {
        /// <summary>
        /// 主窗口视图模型
        /// </summary>
        public MainWindowViewModel MainVM;

        /// <summary>
        /// 正在核查(重新识别)的试卷
        /// </summary>
        public PaperScanInfoViewModel psiVMTemp;

        /// <summary>
        /// 正在核查的试卷图片，按试卷页序排列
        /// </summary>
        public List<SignDataClass> SignDataClassList = new List<SignDataClass>();

        /// <summary>
        /// 解析后的扫描模板，每张试卷一项
        /// </summary>
        public List<TemplateExamPage> ExamPageList = new List<TemplateExamPage>();

        /// <summary>
        /// 模板中的客观题题号
        /// </summary>
        public List<string> QuestionList = new List<string>();

        /// <summary>
        /// The UI thread's context: list changes and scanner calls are sent there from the scan
        /// thread (null outside a UI thread, where they run in place).
        /// </summary>
        private readonly SynchronizationContext uiContext;

        /// <summary>
        /// 扫描仪传来、尚未识别的图片文件
        /// </summary>
        private readonly Queue<string> scannedPictures = new Queue<string>();

        /// <summary>
        /// Set by StopScanner on the UI thread and polled by the scan thread, which stops waiting
        /// for pictures once it is true and the queue is empty.
        /// </summary>
        private bool isScannerClosed;

        /// <summary>
        /// Must be built on the UI thread for uiContext to be the dispatcher's context; built
        /// elsewhere, Post runs actions in place.
        /// </summary>
        public PaperScanViewModel(MainWindowViewModel mainVM)
        {
            this.MainVM = mainVM;
            this.uiContext = SynchronizationContext.Current;
        }

        #region 属性

        private bool isStartScan;
        /// <summary>
        /// 是否正在扫描
        /// </summary>
        public bool IsStartScan
        {
            get { return isStartScan; }
            // Setting this false is how a running scan is told to stop; the scan loop reads it on
            // each pass.
            set { isStartScan = value; RaisePropertyChanged("IsStartScan"); }
        }

        private bool isScannerConnected;
        /// <summary>
        /// 扫描仪是否已连接
        /// </summary>
        public bool IsScannerConnected
        {
            get { return isScannerConnected; }
            set { isScannerConnected = value; RaisePropertyChanged("IsScannerConnected"); }
        }

        private bool isUseScanner;
        /// <summary>
        /// 使用扫描仪(否则从图片目录读取)
        /// </summary>
        public bool IsUseScanner
        {
            get { return isUseScanner; }
            set { isUseScanner = value; RaisePropertyChanged("IsUseScanner"); }
        }

        private bool showScanConfigWindow;
        /// <summary>
        /// 扫描时显示扫描仪的设置窗口
        /// </summary>
        public bool ShowScanConfigWindow
        {
            get { return showScanConfigWindow; }
            set { showScanConfigWindow = value; RaisePropertyChanged("ShowScanConfigWindow"); }
        }

        private string pictureDirect;
        /// <summary>
        /// 图片读取目录
        /// </summary>
        public string PictureDirect
        {
            get { return pictureDirect; }
            set { pictureDirect = value; RaisePropertyChanged("PictureDirect"); }
        }

        private Twain scanner;
        /// <summary>
        /// 扫描仪
        /// </summary>
        public Twain Scanner
        {
            get { return scanner; }
            set { scanner = value; RaisePropertyChanged("Scanner"); }
        }

        private DetailGradeInfo selectedGrade;
        /// <summary>
        /// 选中的年级
        /// </summary>
        public DetailGradeInfo SelectedGrade
        {
            get { return selectedGrade; }
            set { selectedGrade = value; RaisePropertyChanged("SelectedGrade"); }
        }

        private DetailDisciplineInfo selectedDiscipline;
        /// <summary>
        /// 选中的科目
        /// </summary>
        public DetailDisciplineInfo SelectedDiscipline
        {
            get { return selectedDiscipline; }
            set { selectedDiscipline = value; RaisePropertyChanged("SelectedDiscipline"); }
        }

        private ObservableCollection<PaperScanInfoViewModel> scanInfoList = new ObservableCollection<PaperScanInfoViewModel>();
        /// <summary>
        /// 已扫描的试卷
        /// </summary>
        public ObservableCollection<PaperScanInfoViewModel> ScanInfoList
        {
            get { return scanInfoList; }
            set { scanInfoList = value; RaisePropertyChanged("ScanInfoList"); }
        }

        private IdentifyTemplate templateFile;
        /// <summary>
        /// 扫描模板
        /// </summary>
        public IdentifyTemplate TemplateFile
        {
            get { return templateFile; }
            set { templateFile = value; RaisePropertyChanged("TemplateFile"); }
        }

        private bool controlHitVisible;
        /// <summary>
        /// 扫描中的提示是否显示
        /// </summary>
        public bool ControlHitVisible
        {
            get { return controlHitVisible; }
            set { controlHitVisible = value; RaisePropertyChanged("ControlHitVisible"); }
        }

        private int totalStudentCount;
        /// <summary>
        /// 考生总数
        /// </summary>
        public int TotalStudentCount
        {
            get { return totalStudentCount; }
            set { totalStudentCount = value; RaisePropertyChanged("TotalStudentCount"); }
        }

        private int currentTotalStudentCount;
        /// <summary>
        /// 已扫描的试卷数
        /// </summary>
        public int CurrentTotalStudentCount
        {
            get { return currentTotalStudentCount; }
            set { currentTotalStudentCount = value; RaisePropertyChanged("CurrentTotalStudentCount"); }
        }

        private int totalLackTestCount;
        /// <summary>
        /// 缺考数
        /// </summary>
        public int TotalLackTestCount
        {
            get { return totalLackTestCount; }
            set { totalLackTestCount = value; RaisePropertyChanged("TotalLackTestCount"); }
        }

        private int lastNormalCount;
        /// <summary>
        /// 本次扫描前的正常数
        /// </summary>
        public int LastNormalCount
        {
            get { return lastNormalCount; }
            set { lastNormalCount = value; RaisePropertyChanged("LastNormalCount"); }
        }

        private int totalNormalCount;
        /// <summary>
        /// 正常数
        /// </summary>
        public int TotalNormalCount
        {
            get { return totalNormalCount; }
            set { totalNormalCount = value; RaisePropertyChanged("TotalNormalCount"); }
        }

        private int totalAbnormalCount;
        /// <summary>
        /// 异常数
        /// </summary>
        public int TotalAbnormalCount
        {
            get { return totalAbnormalCount; }
            set { totalAbnormalCount = value; RaisePropertyChanged("TotalAbnormalCount"); }
        }

        #endregion

        /// <summary>
        /// 清空统计数据
        /// </summary>
        public void ClearStaticData()
        {
            TotalStudentCount = 0;
            CurrentTotalStudentCount = 0;
            TotalLackTestCount = 0;
            LastNormalCount = 0;
            TotalNormalCount = 0;
            TotalAbnormalCount = 0;
        }

        #region 模板

        /// <summary>
        /// 解析模板文件(设计器保存的XML)为识别用的区域
        /// </summary>
        /// <returns>false after telling the user</returns>
        public bool ParseTemplateFile()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Any load or parse failure, including a missing or malformed number attribute in
                // ParseTemplateSide, is caught below, logged and reported.
                xmlDoc.Load(TemplateFile.TemplatePath);
                XmlNode root = xmlDoc.SelectSingleNode("root");
                // Without ItemDirect, across (横向) is assumed.
                XmlNode itemDirect = root.SelectSingleNode("TemplateConfig/ItemDirect");
                List<TemplateExamPage> examPageList = new List<TemplateExamPage>();
                foreach (XmlElement pageElement in root.SelectNodes("ExamPageConfig/ExamPage"))
                {
                    TemplateExamPage page = new TemplateExamPage();
                    // A missing or unparsable IsNoAdmission leaves it false.
                    bool.TryParse(pageElement.GetAttribute("IsNoAdmission"), out page.IsNoAdmission);
                    foreach (string sideName in new[] { "Page1", "Page2" })
                    {
                        if (pageElement[sideName] != null)
                        {
                            // isBack is true only for Page2 when Page1 was also present, since
                            // Sides.Count is 1 only then; a lone Page2 counts as a face.
                            page.Sides.Add(ParseTemplateSide(pageElement[sideName], itemDirect != null ? itemDirect.InnerText : "横向", page.Sides.Count == 1));
                        }
                    }
                    // A sheet with no sides, or with any side lacking anchor points, rejects the
                    // whole template.
                    if (page.Sides.Count == 0 || page.Sides.Exists(side => side.Anchors.Count == 0))
                    {
                        ShowTip("扫描模板第" + (examPageList.Count + 1) + "张试卷未定义定位点");
                        return false;
                    }
                    examPageList.Add(page);
                }
                if (examPageList.Count == 0)
                {
                    ShowTip("扫描模板中没有试卷");
                    return false;
                }
                // Replaced only after every sheet parsed, so a failed parse keeps the previous
                // list.
                ExamPageList = examPageList;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Scan_Log", "解析扫描模板失败, 原因如下：" + ex.ToString());
                ShowTip("解析扫描模板失败");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one side (Page1 or Page2). A choice area holds ColumnCount boxes a row; across
        /// (横向) each row is one question, down (纵向) each column is one, numbered on from the
        /// area's QuestionNum, or all with its number as sub-questions 1, 2, ...
        /// </summary>
        private static TemplatePageSide ParseTemplateSide(XmlElement sideElement, string itemDirect, bool isBack)
        {
            TemplatePageSide side = new TemplatePageSide();
            foreach (XmlElement anchor in sideElement.SelectNodes("AnchorPointConfig/AnchorPoint"))
            {
                side.Anchors.Add(MarkRectangle(anchor));
            }
            foreach (XmlElement admission in sideElement.SelectNodes("AdmissionConfig/Admission"))
            {
                // Each Admission element is one column of boxes; empty columns are dropped.
                List<Rectangle> column = new List<Rectangle>();
                foreach (XmlElement item in admission.SelectNodes("AdminItem"))
                {
                    column.Add(MarkRectangle(item));
                }
                if (column.Count != 0)
                {
                    side.AdmissionColumns.Add(column);
                }
            }
            XmlElement lackTest = sideElement.SelectSingleNode("LackTestConfig/LackTest") as XmlElement;
            if (lackTest != null)
            {
                side.LackTest = MarkRectangle(lackTest);
            }
            XmlElement violation = sideElement.SelectSingleNode("ViolationConfig/Violation") as XmlElement;
            if (violation != null)
            {
                side.Violation = MarkRectangle(violation);
            }
            foreach (XmlElement choice in sideElement.SelectNodes("ChoiceConfig/Choice"))
            {
                List<Rectangle> items = new List<Rectangle>();
                foreach (XmlElement item in choice.SelectNodes("ChoiceItem"))
                {
                    items.Add(MarkRectangle(item));
                }
                // int.Parse throws on a missing attribute, which fails the whole template.
                int columnCount = int.Parse(choice.GetAttribute("ColumnCount"));
                int questionNum = int.Parse(choice.GetAttribute("QuestionNum"));
                bool isHasSmallQuestion = choice.GetAttribute("IsHasSmallQuestion") == "True";
                bool down = itemDirect == "纵向";
                // E.g. 8 boxes with ColumnCount 4: across gives 2 questions of 4 options (boxes
                // 0–3 and 4–7); down gives 4 questions of 2 options, question 2 taking boxes 1 and
                // 5. Leftover boxes beyond a multiple of ColumnCount are ignored, and ColumnCount
                // 0 throws.
                int questions = down ? columnCount : items.Count / columnCount;
                int options = down ? items.Count / columnCount : columnCount;
                for (int q = 0; q < questions; q++)
                {
                    ObjectQuestionViewModel question = new ObjectQuestionViewModel();
                    // With QuestionNum 11 and two rows across: without sub-questions 11 and 12;
                    // with them 11 sub 1 and 11 sub 2.
                    question.QuestionNum = isHasSmallQuestion ? questionNum : questionNum + q;
                    question.SmallQuestionNum = isHasSmallQuestion ? q + 1 : 1;
                    question.IsHasSmallQuestion = isHasSmallQuestion;
                    for (int o = 0; o < options; o++)
                    {
                        ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();
                        item.Rec = items[down ? o * columnCount + q : q * columnCount + o];
                        question.ItemList.Add(item);
                    }
                    side.Questions.Add(question);
                }
            }
            foreach (XmlElement subjective in sideElement.SelectNodes("SubjectiveConfig/Subjective"))
            {
                Rectangle rec = MarkRectangle(subjective);
                SubjectRec subject = new SubjectRec();
                int blockNum;
                // A missing or bad QuestionNum gives block 0.
                int.TryParse(subjective.GetAttribute("QuestionNum"), out blockNum);
                subject.BlockNum = blockNum;
                subject.Xbefore = rec.X;
                subject.Ybefore = rec.Y;
                subject.Width = rec.Width;
                subject.Height = rec.Height;
                // Areas on the second side of a two-sided sheet are marked as back.
                subject.IsBack = isBack;
                side.Subjects.Add(subject);
            }
            return side;
        }

        private static Rectangle MarkRectangle(XmlElement mark)
        {
            return new Rectangle(int.Parse(mark.GetAttribute("MarkX")), int.Parse(mark.GetAttribute("MarkY")),
                int.Parse(mark.GetAttribute("MarkWidth")), int.Parse(mark.GetAttribute("MarkHeight")));
        }

        /// <summary>
        /// 取得模板中的客观题题号，并检查科目的每道客观题都在模板中
        /// </summary>
        public bool GetQuestionList()
        {
            QuestionList = new List<string>();
            foreach (TemplateExamPage page in ExamPageList)
            {
                foreach (TemplatePageSide side in page.Sides)
                {
                    foreach (ObjectQuestionViewModel question in side.Questions)
                    {
                        // Each number is kept once, as a string, in template order.
                        if (!QuestionList.Contains(question.QuestionNum.ToString()))
                        {
                            QuestionList.Add(question.QuestionNum.ToString());
                        }
                    }
                }
            }
            // Subject numbers are trimmed and blanks skipped; template numbers not in the
            // subject's list are allowed.
            List<string> missing = SelectedDiscipline.ObjectNumberList.Select(item => item.Trim()).Where(item => item != "" && !QuestionList.Contains(item)).ToList();
            if (missing.Count != 0)
            {
                ShowTip("扫描模板缺少客观题：" + string.Join(",", missing));
                return false;
            }
            return true;
        }

        #endregion

        #region 扫描

        /// <summary>
        /// 扫描线程：从扫描仪或图片目录取得图片，按模板每个考生的图片数分组识别、保存并加入列表；
        /// 停止扫描，或图片目录读完、扫描仪关闭时结束
        /// </summary>
        public void AsyncStartScan()
        {
            // Read once, so the loop and the finally block agree even if the property changes
            // during the scan.
            bool useScanner = IsUseScanner;
            try
            {
                // Taken once, so every sheet of this run goes to the same subject.
                DetailDisciplineInfo discipline = SelectedDiscipline;
                WorkTempManager wtManager = new WorkTempManager(MainWindowViewModel.ExamID, discipline.PaperID);
                // E.g. a two-sided and a one-sided sheet give 3 pictures per student.
                int picturesPerStudent = ExamPageList.Sum(page => page.Sides.Count);
                Queue<string> pictures = new Queue<string>();
                if (useScanner)
                {
                    isScannerClosed = false;
                    // Post waits until StartScanner has run on the UI thread, so the hook is in
                    // place before polling starts.
                    Post(StartScanner);
                }
                else
                {
                    string[] extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff" };
                    // Only these extensions, ordered by name ignoring case; pictures are grouped
                    // by this order, so each student's files must sort together, face before back.
                    foreach (string file in Directory.GetFiles(PictureDirect).Where(file => extensions.Contains(Path.GetExtension(file).ToLower())).OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
                    {
                        pictures.Enqueue(file);
                    }
                }
                ControlHitVisible = true;
                // Keeps the normal count from before this run.
                LastNormalCount = TotalNormalCount;
                // Serial numbers continue after the sheets already in the list.
                int sn = ScanInfoList.Count + 1;
                List<string> studentPictures = new List<string>();
                while (IsStartScan)
                {
                    // The closed flag is read before the queue is drained, so pictures queued
                    // before the scanner closed are still taken in this pass and a break loses
                    // none.
                    bool scannerClosed = isScannerClosed;
                    lock (scannedPictures)
                    {
                        while (scannedPictures.Count != 0)
                        {
                            pictures.Enqueue(scannedPictures.Dequeue());
                        }
                    }
                    // One picture a pass; with none ready, a folder run ends, while a scanner run
                    // waits 200 ms unless the scanner has closed.
                    if (pictures.Count != 0)
                    {
                        studentPictures.Add(pictures.Dequeue());
                    }
                    else if (!useScanner || scannerClosed)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    // A full group becomes one student; scanned temp files are passed on for
                    // deletion, folder files are kept.
                    if (studentPictures.Count == picturesPerStudent)
                    {
                        AddScanned(ScanStudent(studentPictures, sn++, wtManager, discipline.AdmissionNums), discipline, useScanner ? studentPictures : null);
                        studentPictures = new List<string>();
                    }
                }
                // The pictures of a student left incomplete are kept as an abnormal sheet.
                if (studentPictures.Count != 0)
                {
                    AddScanned(ScanStudent(studentPictures, sn, wtManager, discipline.AdmissionNums), discipline, useScanner ? studentPictures : null);
                }
            }
            catch (Exception ex)
            {
                // An error ends the run; sheets already added stay in the list.
                Log.WriteLog("Scan_Log", "扫描试卷失败, 原因如下：" + ex.ToString());
            }
            finally
            {
                // The scanner is closed on the UI thread on every exit, including errors.
                if (useScanner)
                {
                    Post(StopScanner);
                }
                IsStartScan = false;
                ControlHitVisible = false;
            }
        }

        /// <summary>
        /// 识别一个考生的试卷图片并保存到工作目录：正常的存在准考证号目录下，其余存在Error目录下；
        /// 图片存为ExamImage\N_Face.jpg、N_Back.jpg和Admission.jpg
        /// </summary>
        /// <param name="pictures">the student's picture files: each sheet's face, then its back when the template has one</param>
        /// <param name="sn">序号</param>
        /// <param name="wtManager">the subject's work folder</param>
        /// <param name="admissionNums">the subject's students</param>
        public PaperScanInfoViewModel ScanStudent(List<string> pictures, int sn, WorkTempManager wtManager, string[] admissionNums)
        {
            List<PaperImageClass> images = new List<PaperImageClass>();
            // i counts sheets and k pictures: each sheet takes one picture, plus a second when
            // template sheet i has two sides and a picture remains. E.g. template [2 sides, 1
            // side] with 3 pictures gives sheet 0 (pictures 0, 1) and sheet 1 (picture 2); a
            // fourth picture would make a third sheet, which MatchExamPageAndFaceOrBack rejects by
            // count.
            for (int i = 0, k = 0; k < pictures.Count; i++)
            {
                PaperImageClass paper = new PaperImageClass();
                paper.pageCount = i;
                paper.imageFilePath1 = pictures[k];
                paper.examImage1 = LoadPicture(pictures[k++]);
                if (i < ExamPageList.Count && ExamPageList[i].Sides.Count > 1 && k < pictures.Count)
                {
                    paper.imageFilePath2 = pictures[k];
                    paper.examImage2 = LoadPicture(pictures[k++]);
                }
                images.Add(paper);
            }

            PaperScanInfoViewModel psiVM = new PaperScanInfoViewModel(sn, MainVM);
            PaperScanClass scanClass = new PaperScanClass();
            scanClass.psiVMTemp = psiVM;
            scanClass.ParentVM = this;
            scanClass.PaperImageList = images;
            // Alignment comes first; only aligned sheets are matched to the template, and only
            // matched ones are read.
            if (!scanClass.AlignImage())
            {
                psiVM.StateDescribe = "异常";
                psiVM.OtherTip = "对齐考卷失败";
            }
            else if (!MatchExamPageAndFaceOrBack(images))
            {
                psiVM.StateDescribe = "异常";
                psiVM.OtherTip = "匹配模板与考卷失败";
            }
            else
            {
                scanClass.ReadResult();
                // Cuts OtherTip at its last "；", dropping that separator and what follows; e.g.
                // "a；b；" becomes "a；b".
                if (psiVM.OtherTip.Contains("；"))
                {
                    psiVM.OtherTip = psiVM.OtherTip.Remove(psiVM.OtherTip.LastIndexOf("；"));
                }
            }
            psiVM.ScanState = "已扫描";
            // Fields left null get defaults; a sheet that failed above keeps 异常.
            psiVM.StateDescribe = psiVM.StateDescribe ?? "正常";
            psiVM.LackTest = psiVM.LackTest ?? "否";
            psiVM.Violation = psiVM.Violation ?? "否";
            psiVM.ScanTime = DateTime.Now.ToString();
            psiVM.AdmissionState = "未确认";
            psiVM.ProcessState = "未处理";
            psiVM.DistributionState = "未分配";
            psiVM.IsUpLoad = "false";
            psiVM.IsImageUpLoad = "false";
            // Saved before the images are disposed, because SaveSheet writes them as JPEGs.
            SaveSheet(psiVM, wtManager, images, admissionNums);
            foreach (PaperImageClass paper in images)
            {
                paper.examImage1.Dispose();
                if (paper.examImage2 != null)
                {
                    paper.examImage2.Dispose();
                }
            }
            return psiVM;
        }

        /// <summary>
        /// 保存试卷：正常且准考证号在考生名单中、不重复的试卷存在准考证号目录下，其余存在Error目录下；
        /// 已保存过的试卷随之移动。给出图片时图片存为ExamImage\N_Face.jpg、N_Back.jpg和Admission.jpg
        /// </summary>
        /// <returns>false when the sheet could not be written</returns>
        public bool SaveSheet(PaperScanInfoViewModel psiVM, WorkTempManager wtManager, List<PaperImageClass> images, string[] admissionNums)
        {
            // A null name list makes every sheet unmatched.
            psiVM.IsMatched = admissionNums != null && admissionNums.Contains(psiVM.AdmissionNumber) ? "匹配" : "不匹配";
            string admissionPath = wtManager.strWorkTempFilePath + "\\" + psiVM.AdmissionNumber;
            // A normal sheet turns abnormal when its number is not on the list, or when that
            // number's folder exists and is not its own. E.g. two sheets read as 1001: the first
            // gets folder 1001, the second becomes 准考证号重复 and goes under Error.
            if (psiVM.StateDescribe == "正常" && (psiVM.IsMatched != "匹配" || (Directory.Exists(admissionPath) && psiVM.SourcePath != admissionPath)))
            {
                psiVM.StateDescribe = "异常";
                psiVM.OtherTip = psiVM.IsMatched != "匹配" ? "准考证号不在考生名单中" : "准考证号重复";
            }
            bool normal = psiVM.StateDescribe == "正常";

            string savePath = psiVM.SourcePath;
            bool saved;
            // A sheet with no SourcePath is new and written in one step; a saved one is moved if
            // its state now belongs to the other folder, then rewritten in place.
            if (savePath == null)
            {
                PaperScanInfoData psiData = CopyVmDataToDataSource(psiVM);
                saved = normal ? wtManager.SaveResult(psiVM.AdmissionNumber, psiData, out savePath) : wtManager.SaveErrorResult(out savePath, psiData, psiVM.SN);
            }
            else
            {
                saved = true;
                // Now normal but outside its number's folder moves there; now abnormal but outside
                // Error moves into Error.
                if (normal && savePath != admissionPath)
                {
                    saved = wtManager.ChangePathToAdmission(savePath, psiVM.AdmissionNumber, out savePath);
                }
                else if (!normal && !savePath.StartsWith(wtManager.strWorkTempFilePath + "\\Error\\"))
                {
                    saved = wtManager.ChangePathToPath(savePath, out savePath);
                }
                // Set before copying, so the saved data carries the new folder.
                psiVM.SourcePath = savePath;
                saved = saved && wtManager.SaveResultToPath(savePath, CopyVmDataToDataSource(psiVM));
            }
            psiVM.SourcePath = savePath;
            if (saved && images != null)
            {
                // Images are written only when given; with null images only the data is rewritten.
                Directory.CreateDirectory(savePath + "\\ExamImage");
                foreach (PaperImageClass paper in images)
                {
                    SaveJpeg(paper.examImage1, savePath + "\\ExamImage\\" + paper.pageCount + "_Face.jpg");
                    SaveJpeg(paper.examImage2, savePath + "\\ExamImage\\" + paper.pageCount + "_Back.jpg");
                    // Written once per sheet, so the last sheet with a non-null admission image
                    // decides Admission.jpg.
                    SaveJpeg(paper.AdmissionImage, savePath + "\\Admission.jpg");
                }
                wtManager.SaveImageDataToPath(savePath, new PaperImageDateAll(images));
            }
            return saved;
        }

        /// <summary>
        /// 上传试卷：每张试卷的图片经WebSocket上传后通知服务端复制，客观题结果写成UploadData.xml后上传；
        /// 成功的试卷IsImageUpLoad、IsUpLoad为"true"，并保存
        /// </summary>
        /// <returns>the number of the sheets now uploaded with their images</returns>
        public int UploadScanData(string examID, string paperID, List<PaperScanInfoViewModel> sheets)
        {
            WorkTempManager wtManager = new WorkTempManager(examID, paperID);
            WebSocketHelper helper = new WebSocketHelper();
            // One socket for all sheets, closed even if an upload throws.
            helper.Open();
            try
            {
                // Only sheets whose images are not yet uploaded; a sheet without an ExamImage
                // folder stays not uploaded.
                foreach (PaperScanInfoViewModel sheet in sheets.Where(item => item.IsImageUpLoad != "true"))
                {
                    List<string> imagePathList = new List<string>();
                    bool uploaded = Directory.Exists(sheet.SourcePath + "\\ExamImage");
                    // Files go in name order; the first failure stops this sheet, which stays
                    // unflagged for a later call.
                    foreach (string file in uploaded ? Directory.GetFiles(sheet.SourcePath + "\\ExamImage").OrderBy(item => item).ToArray() : new string[0])
                    {
                        string path;
                        if (!helper.UploadFile(new FileInfo(file), examID + "_" + paperID + "_" + sheet.AdmissionNumber + "_" + Path.GetFileName(file), out path))
                        {
                            uploaded = false;
                            break;
                        }
                        imagePathList.Add(path);
                    }
                    HttpResult result;
                    // The server is asked to copy only after every file arrived, and the flag is
                    // set only on an OK reply.
                    if (uploaded && HttpProxy.Proxy.NotifyServerToCopyImage(imagePathList, string.Join(",", imagePathList), out result) && result.StatusCode == HttpStatusCode.OK)
                    {
                        sheet.IsImageUpLoad = "true";
                    }
                }
            }
            finally
            {
                helper.Close();
            }

            PaperScanInfoDataAll psiaData = new PaperScanInfoDataAll();
            psiaData.ExamId = examID;
            psiaData.PaperId = paperID;
            // Objective results of all sheets not yet uploaded go as one XML file; all of them are
            // flagged on success, none on failure.
            List<PaperScanInfoViewModel> answers = sheets.Where(item => item.IsUpLoad != "true").ToList();
            psiaData.Students = answers.Select(CopyVmDataToDataSource).ToList();
            HttpResult answerResult;
            if (answers.Count != 0 && wtManager.SaveUpLoadData(psiaData)
                && HttpProxy.Proxy.UploadObjectResult(File.ReadAllText(wtManager.strWorkTempFilePath + "\\UploadData.xml"), out answerResult))
            {
                answers.ForEach(item => item.IsUpLoad = "true");
            }
            // Every sheet is rewritten, so the flags of both steps are saved.
            foreach (PaperScanInfoViewModel sheet in sheets)
            {
                wtManager.SaveResultToPath(sheet.SourcePath, CopyVmDataToDataSource(sheet));
            }
            // Counts sheets done in both steps, including those done before this call.
            return sheets.Count(item => item.IsUpLoad == "true" && item.IsImageUpLoad == "true");
        }

        /// <summary>
        /// 匹配模板的试卷页与试卷的正反面：每张试卷依次对应模板的一张试卷，正反面数目与模板相同；
        /// 正反面颠倒的试卷(isFace为false)被翻转过来
        /// </summary>
        public bool MatchExamPageAndFaceOrBack(List<PaperImageClass> paperImageList)
        {
            // The sheet count must equal the template's; each sheet must keep its place and have a
            // back exactly when its template sheet has two sides.
            if (paperImageList.Count != ExamPageList.Count)
            {
                return false;
            }
            for (int i = 0; i < paperImageList.Count; i++)
            {
                PaperImageClass paper = paperImageList[i];
                paper.isMatched = paper.pageCount == i && (paper.examImage2 != null) == (ExamPageList[i].Sides.Count > 1);
                if (!paper.isMatched)
                {
                    return false;
                }
                // A sheet read back first is flipped by swapping every per-side field, so later
                // code can treat side 1 as the face.
                if (!paper.isFace)
                {
                    Swap(ref paper.examImage1, ref paper.examImage2);
                    Swap(ref paper.imageFilePath1, ref paper.imageFilePath2);
                    Swap(ref paper.offsetX1, ref paper.offsetX2);
                    Swap(ref paper.offsetY1, ref paper.offsetY2);
                    Swap(ref paper.angle1, ref paper.angle2);
                    Swap(ref paper.anchorP1, ref paper.anchorP2);
                    paper.isFace = true;
                }
            }
            return true;
        }

        /// <summary>
        /// 试卷结果转为保存的数据(缺考、违纪存为"1"/"0"，卷型A存为"1")
        /// </summary>
        public static PaperScanInfoData CopyVmDataToDataSource(PaperScanInfoViewModel psiVM)
        {
            PaperScanInfoData psiData = new PaperScanInfoData();
            psiData.AdmissionNumber = psiVM.AdmissionNumber; psiData.AdmissionNumberList = psiVM.AdmissionNumberList;
            // Any value other than 是 stores "0"; any card type other than A stores "2".
            psiData.LackTest = psiVM.LackTest == "是" ? "1" : "0"; psiData.Violation = psiVM.Violation == "是" ? "1" : "0";
            psiData.CardType = psiVM.CardType == "A" ? "1" : "2"; psiData.ObjectResultList = psiVM.ObjectResultList;
            psiData.ObjectResultStr = psiVM.ObjectResultStr; psiData.OtherTip = psiVM.OtherTip;
            psiData.ScanState = psiVM.ScanState; psiData.StateDescribe = psiVM.StateDescribe;
            psiData.ScanTime = psiVM.ScanTime; psiData.AdmissionState = psiVM.AdmissionState;
            psiData.ProcessState = psiVM.ProcessState; psiData.CheckPerson = psiVM.CheckPerson;
            psiData.CheckTime = psiVM.CheckTime; psiData.DistributionState = psiVM.DistributionState;
            psiData.DistributionTime = psiVM.DistributionTime; psiData.IsUpLoad = psiVM.IsUpLoad;
            psiData.IsImageUpLoad = psiVM.IsImageUpLoad; psiData.IsMatched = psiVM.IsMatched;
            psiData.SourcePath = psiVM.SourcePath; psiData.SubjectRecs = psiVM.SubjectRecs;
            return psiData;
        }

        /// <summary>
        /// 新扫描的试卷加入列表并计数(在界面线程上)；扫描仪传来的图片文件随后删除
        /// </summary>
        private void AddScanned(PaperScanInfoViewModel psiVM, DetailDisciplineInfo discipline, List<string> scannedFiles)
        {
            // The list and counters change on the UI thread; Post waits until this has run.
            Post(() =>
            {
                ScanInfoList.Add(psiVM);
                CurrentTotalStudentCount += 1;
                if (psiVM.StateDescribe == "正常")
                {
                    TotalNormalCount += 1;
                }
                else
                {
                    TotalAbnormalCount += 1;
                }
                if (psiVM.LackTest == "是")
                {
                    TotalLackTestCount += 1;
                }
                if (psiVM.IsMatched == "匹配")
                {
                    discipline.MatchStudentNum += 1;
                }
                discipline.ScanedstudentsNum = CurrentTotalStudentCount;
            });
            if (scannedFiles != null)
            {
                // ScanStudent already read these files into memory and saved them, so the temp
                // copies can go.
                scannedFiles.ForEach(File.Delete);
            }
        }

        #endregion

        #region 扫描仪

        /// <summary>
        /// 开始从扫描仪取图(界面线程)
        /// </summary>
        private void StartScanner()
        {
            // The hook routes the main window's messages through ScannerWndProc; pixel type 2 asks
            // for colour, and passing this turns the feeder on.
            HwndSource.FromHwnd(MainWindowViewModel.hwnd).AddHook(ScannerWndProc);
            Scanner.Acquire(ShowScanConfigWindow ? 1 : 0, 2, this);
        }

        /// <summary>
        /// 关闭扫描仪(界面线程)
        /// </summary>
        private void StopScanner()
        {
            // The hook is removed before the source closes; isScannerClosed is set last, so the
            // scan thread ends only after this.
            HwndSource.FromHwnd(MainWindowViewModel.hwnd).RemoveHook(ScannerWndProc);
            Scanner.CloseSrc();
            isScannerClosed = true;
        }

        /// <summary>
        /// 主窗口的消息处理：扫描仪传来的图片加入待识别队列；不显示扫描仪窗口时传完即关闭扫描仪
        /// </summary>
        private IntPtr ScannerWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            System.Windows.Forms.Message message = new System.Windows.Forms.Message();
            message.HWnd = hwnd;
            message.Msg = msg;
            message.WParam = wParam;
            message.LParam = lParam;
            // Every message is offered to the source first; only TransferReady pulls images.
            TwainCommand cmd = Scanner.PassMessage(ref message);
            if (cmd == TwainCommand.TransferReady)
            {
                // Transfers run on the UI thread inside the hook; the lock keeps the scan thread's
                // draining from interleaving with the enqueue.
                ArrayList files = Scanner.TransferPictures();
                lock (scannedPictures)
                {
                    foreach (string file in files)
                    {
                        scannedPictures.Enqueue(file);
                    }
                }
            }
            // Without the scanner's window one batch ends the session; with it, more can be
            // scanned until the source asks to close.
            if (cmd == TwainCommand.CloseRequest || cmd == TwainCommand.CloseOk || (cmd == TwainCommand.TransferReady && !ShowScanConfigWindow))
            {
                StopScanner();
            }
            // handled stays false, so the window still processes every message.
            return IntPtr.Zero;
        }

        #endregion

        #region 辅助函数

        private void Post(Action action)
        {
            if (uiContext != null)
            {
                // Send rather than Post: the caller waits until the action has run.
                uiContext.Send(state => action(), null);
            }
            else
            {
                action();
            }
        }

        private static void ShowTip(string text)
        {
            System.Windows.MessageBox.Show(text);
        }

        /// <summary>
        /// 读入图片文件(不占用文件)
        /// </summary>
        private static Bitmap LoadPicture(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            using (Bitmap picture = new Bitmap(stream))
            {
                // GDI+ keeps a bitmap built from a stream tied to that stream, so a copy is
                // returned and the file is closed and can be deleted.
                return new Bitmap(picture);
            }
        }

        private static void SaveJpeg(Bitmap bm, string file)
        {
            // Null images, such as a missing back, are skipped.
            if (bm != null)
            {
                using (FileStream stream = File.Create(file))
                {
                    bm.Save(stream, ImageFormat.Jpeg);
                }
            }
        }

        private static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        #endregion
    }
}
