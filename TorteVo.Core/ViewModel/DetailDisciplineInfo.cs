/*
 * Per-subject row for a scanning overview. The constructor splits the objective question numbers,
 * then looks for the subject's work folder (cache dir\ExamID\paperID) and counts scan records
 * there. GetCorrectData and GetAllErrorData read ScanResult.xml files from the subfolders of the
 * work folder and of its Error subfolder. Those records set the scanned, matched, uploaded and
 * checked state. Derived display properties (remaining count, percentages, state texts, brush)
 * compute from the backing fields. For that reason the setters also raise change notifications for
 * the derived names that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using System.IO;
using TorteVo.Core.Data;
using TorteVo.Core.Common;
using TorteVo.Core.Helper;

namespace TorteVo.Core.ViewModel
{
    public class DetailDisciplineInfo : ViewModelBase
    {
        /// <summary>
        /// 科目的工作路径
        /// </summary>
        public string DisciplineWorkPath;

        /// <summary>
        /// 序号
        /// </summary>
        private int sn;
        /// <summary>
        /// 科目所属的年级
        /// </summary>
        private string ownGrade;
        /// <summary>
        /// 科目
        /// </summary>
        private string discipline;
        /// <summary>
        /// 样卷
        /// </summary>
        private IdentifyTemplate templateFile;
        /// <summary>
        /// 学号列表
        /// </summary>
        private string[] admissionNums;
        /// <summary>
        /// 学生数
        /// </summary>
        private int studentsNum;
        /// <summary>
        /// 匹配的学生数
        /// </summary>
        public int matchStudentNum;
        /// <summary>
        /// 已经扫描的学生数
        /// </summary>
        private int scanedstudentsNum;
        /// <summary>
        /// 已经上传的学生数
        /// </summary>
        private int uploadedStuNum;
        /// <summary>
        /// 是否完成校验
        /// </summary>
        private bool isChecked;
        /// <summary>
        /// 分到扫描员的学生列表
        /// </summary>
        private string[] distributedAdmissions;
        /// <summary>
        /// 客观题学号列表
        /// </summary>
        private List<string> objectNumberList = new List<string>();
        /// <summary>
        /// Filled from thtmlx_1 and thtmlx_2 respectively. ObjectNumberList is their concatenation,
        /// built once in the constructor and not rebuilt when these are replaced.
        /// </summary>
        private List<string> singleObjectNumberList = new List<string>();
        private List<string> multipleObjectNumberList = new List<string>();
        /// <summary>
        /// 试卷ID
        /// </summary>
        private string paperID = "";
        /// <summary>
        /// 是否正在工作
        /// </summary>
        private bool isWorking;
        /// <summary>
        /// 高亮显示
        /// </summary>
        private bool isHightLight;
        /// <summary>
        /// The two brushes ShowBackGround switches between, depending on IsHightLight.
        /// </summary>
        Brush normalbrush = Brushes.Transparent;
        Brush highlightbrush = Brushes.LightSteelBlue;

        public DetailDisciplineInfo(string grade, DisciplineDetail disciplineDetail, string[] stu)
        {
            OwnGrade = grade;
            Discipline = disciplineDetail.Kcmc;
            // A null student array gives 0 students and leaves AdmissionNums null.
            if (stu == null)
            {
                StudentsNum = 0;
            }
            else
            {
                StudentsNum = stu.Count();
            }
            // PaperID must be set before DisciplineWorkPath is built, because the path uses the
            // paperID field.
            PaperID = disciplineDetail.PaperID;
            AdmissionNums = stu;
            singleObjectNumberList.Clear();
            if (!string.IsNullOrWhiteSpace(disciplineDetail.thtmlx_1))
            {
                // The split neither trims nor drops empty entries: "1,2,,5" gives
                // ["1","2","","5"], and " 1" keeps its space. A blank or null value leaves the
                // list empty.
                singleObjectNumberList = new List<string>(disciplineDetail.thtmlx_1.Split(new char[] { ',' }));
            }
            multipleObjectNumberList.Clear();
            if (!string.IsNullOrWhiteSpace(disciplineDetail.thtmlx_2))
            {
                multipleObjectNumberList = new List<string>(disciplineDetail.thtmlx_2.Split(new char[] { ',' }));
            }
            objectNumberList.Clear();
            // Single-choice numbers come first, then multiple-choice ones: "1,2" and "3" give
            // [1,2,3]. Duplicates are kept.
            objectNumberList.AddRange(singleObjectNumberList);
            objectNumberList.AddRange(multipleObjectNumberList);


            //判断是否已经有临时工作目录，更新扫描数及上传数
            DisciplineWorkPath = ApplicationDataCacheDir.AppDataCacheDir + "\\" + MainWindowViewModel.ExamID + "\\" + paperID;
            if (Directory.Exists(DisciplineWorkPath))
            {
                //有目录
                //已应用的模板保存在工作目录中（模板制作“应用模板”）
                string templatePath = DisciplineWorkPath + "\\" + Discipline + ".xml";
                if (File.Exists(templatePath))
                {
                    templateFile = new IdentifyTemplate() { TemplateName = Discipline + ".xml", TemplatePath = templatePath };
                }
                // The counters are written through their fields, so no notifications fire.
                // uploadedStuNum is not reset here; it starts at 0 because the object is new.
                scanedstudentsNum = 0;
                matchStudentNum = 0;
                int currentStuNum = 0;
                List<PaperScanInfoData> ps = new List<PaperScanInfoData>();
                // The out parameter replaces ps with a fresh list. On false (an exception), the
                // partly read records are skipped and nothing is counted from that folder.
                if (GetCorrectData(out ps, DisciplineWorkPath))
                {
                    foreach (PaperScanInfoData it in ps)
                    {
                        scanedstudentsNum++;
                        // Every record counts as scanned. A record counts as matched only when
                        // IsMatched is exactly "匹配", as processed only when ProcessState is "已处理",
                        // and as uploaded only when IsUpLoad is "true". All are case-sensitive
                        // string comparisons.
                        if (it.IsMatched == "匹配")
                        {
                            matchStudentNum++;
                        }
                        if (it.ProcessState == "已处理")
                        {
                            currentStuNum++;
                        }
                        if (it.IsUpLoad == "true")
                        {
                            uploadedStuNum++;
                        }
                    }
                }
                // Error records count as scanned, processed and uploaded but never as matched, so
                // each one adds to UnmatchStudenNum.
                if (GetAllErrorData(out ps, DisciplineWorkPath))
                {
                    foreach (PaperScanInfoData it in ps)
                    {
                        scanedstudentsNum++;
                        if (it.ProcessState == "已处理")
                        {
                            currentStuNum++;
                        }
                        if (it.IsUpLoad == "true")
                        {
                            uploadedStuNum++;
                        }
                    }
                }
                // The subject counts as checked only when the processed count equals StudentsNum
                // exactly. With 30 students, 28 correct and 2 error records processed gives 30, so
                // it is checked; 31 is not. A folder with no records and 0 students also counts as
                // checked.
                if (currentStuNum == StudentsNum)//校验完成
                {
                    IsChecked = true;
                }
                else//校验未完成
                {
                    IsChecked = false;
                }
            }
            else
            {
                // With no work folder, the counts stay zero, the subject is unchecked and no
                // template is set.
                scanedstudentsNum = 0;
                matchStudentNum = 0;
                IsChecked = false;
            }
        }

       
        /// <summary>
        /// 序号
        /// </summary>
        public int SN
        {
            get
            {
                return sn;
            }
            set
            {
                sn = value;
                RaisePropertyChanged("SN");
            }
        }
        /// <summary>
        /// 科目所属的年级
        /// </summary>
        public string OwnGrade
        {
            get
            {
                return ownGrade;
            }
            set
            {
                ownGrade = value;
                RaisePropertyChanged("OwnGrade");
            }
        }
        /// <summary>
        /// 科目
        /// </summary>
        public string Discipline
        {
            get
            {
                return discipline;
            }
            set 
            {
                discipline = value;
                RaisePropertyChanged("Discipline");
            }
        }
        public string ShowDisciplineName
        {
            get
            {
                // The grade and subject are joined with no separator, for example "Grade 7" +
                // "Math" gives "Grade 7Math". The setter ignores its value, and no notification
                // fires when either part changes.
                return ownGrade + discipline;
            }
            set
            { }
        }
        /// <summary>
        /// 样卷
        /// </summary>
        public IdentifyTemplate TemplateFile
        {
            get
            {
                return templateFile;
            }
            set
            {
                templateFile = value;
                RaisePropertyChanged("TemplateFile");
                RaisePropertyChanged("TemplateFilePercent");
                RaisePropertyChanged("TemplateFileState");
            }
        }
        /// <summary>
        /// 模板加载进度
        /// </summary>
        public string TemplateFilePercent
        {
            get
            {
                // Only two values exist: "0" without a template and "100" with one.
                if (templateFile == null)
                {
                    return "0";
                }
                return "100";
            }
        }
        /// <summary>
        /// 模板加载状态
        /// </summary>
        public string TemplateFileState
        {
            get
            {
                if (templateFile == null)
                {
                    return "未加载";
                }
                return "已加载";
            }
        }
        /// <summary>
        /// 学号列表
        /// </summary>
        public string[] AdmissionNums
        {
            get
            {
                return admissionNums;
            }
            // Replacing the list does not update StudentsNum, which is set only in the constructor
            // or through its own setter.
            set
            {
                admissionNums = value;
            }
        }
        /// <summary>
        /// 客观题学号列表
        /// </summary>
        public List<string> ObjectNumberList
        {
            get
            {
                return objectNumberList;
            }
            set
            {
                objectNumberList = value;
            }
        }
        public List<string> SingleObjectNumberList
        {
            get
            {
                return singleObjectNumberList;
            }
            set
            {
                singleObjectNumberList = value;
            }
        }
        public List<string> MultipleObjectNumberList
        {
            get
            {
                return multipleObjectNumberList;
            }
            set
            {
                multipleObjectNumberList = value;
            }
        }
        /// <summary>
        /// 学生数
        /// </summary>
        public int StudentsNum
        {
            get
            {
                return studentsNum;
            }
            set
            {
                studentsNum = value;
                RaisePropertyChanged("StudentsNum");
            }
        }
        /// <summary>
        /// 匹配的学生数
        /// </summary>
        public int MatchStudentNum
        {
            get
            {
                return matchStudentNum;
            }
            set
            {
                matchStudentNum = value;
                RaisePropertyChanged("MatchStudentNum");
                RaisePropertyChanged("UnmatchStudenNum");
            }
        }
        /// <summary>
        /// 不匹配的学生数(计算)
        /// </summary>
        public int UnmatchStudenNum
        {
            get
            {
                // Scanned minus matched, so error records count as unmatched: 30 scanned with 25
                // matched gives 5.
                return scanedstudentsNum - matchStudentNum;
            }
           
        }
        /// <summary>
        /// 已经扫描的学生数
        /// </summary>
        public int ScanedstudentsNum
        {
            get
            {
                return scanedstudentsNum;
            }
            set
            {
                scanedstudentsNum = value;
                RaisePropertyChanged("ScanedstudentsNum");
                RaisePropertyChanged("ScanedPercent");
                // Also refreshes every derived value that reads scanedstudentsNum.
                RaisePropertyChanged("MatchStudentNum");
                RaisePropertyChanged("UnscanedstudentNum");
                RaisePropertyChanged("UnmatchStudenNum");
            }
        }

        /// <summary>
        /// 未扫学生人数
        /// </summary>
        public int UnscanedstudentNum
        {
            get
            {
                // Clamped at 0: 30 students with 32 scanned gives 0, not -2.
                if (studentsNum - scanedstudentsNum <= 0)
                {
                    return 0;
                }
                return studentsNum - scanedstudentsNum;
            }
           
        }
        /// <summary>
        /// 扫描进度 
        /// </summary>
        public string ScanedPercent
        {
            get
            {
                if (studentsNum == 0)
                {
                    return "0%";
                }
                else
                {
                    // Integer division truncates, so 2 of 3 gives "66%". More scans than students
                    // go past 100%: 32 of 30 gives "106%".
                    return (scanedstudentsNum * 100 / studentsNum).ToString() + "%";
                }
            }
        }
        /// <summary>
        /// 已经上传的学生数
        /// </summary>
        public int UploadedStuNum
        {
            get
            {
                return uploadedStuNum;
            }
            set
            {
                uploadedStuNum = value;
                RaisePropertyChanged("UploadedStuNum");
                RaisePropertyChanged("UploadedStuPercent");
            }
        }
        /// <summary>
        /// 试卷ID
        /// </summary>
        public string PaperID
        {
            get
            {
                return paperID;
            }
            set
            {
                paperID = value;
            }
        }
        /// <summary>
        /// 上传完成的百分比
        /// </summary>
        public string UploadedStuPercent
        {
            get
            {
                if (studentsNum == 0)
                {
                    return "0%";
                }
                else
                {
                    // Same truncating arithmetic as ScanedPercent, applied to uploaded students.
                    return (uploadedStuNum * 100 / studentsNum).ToString() + "%";
                }
            }
        }

        /// <summary>
        /// 是否完成校验
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
                RaisePropertyChanged("CheckedPercent");
                RaisePropertyChanged("CheckedState");
            }
        }
        /// <summary>
        /// 校验的百分比文字
        /// </summary>
        public string CheckedPercent
        {
            get
            {
                // Only "100" or "0"; there is no partial progress.
                if (isChecked)
                {
                    return "100";
                }
                else
                {
                    return "0";
                }
            }
        }
        /// <summary>
        /// 校验的状态
        /// </summary>
        public string CheckedState
        {
            get
            {
                if (isChecked)
                {
                    return "已校验";
                }
                else
                {
                    return "未校验";
                }
            }
        }
      
        /// <summary>
        ///  学号列表
        /// </summary>
        public string[] DistributedAdmissions
        {
            get
            {
                return distributedAdmissions;
            }
            // Raises no notification, unlike most setters here.
            set
            {
                distributedAdmissions = value;
            }
        }
        
        /// <summary>
        /// 是否正在工作
        /// </summary>
        public bool Isworking
        {
            get
            {
                return isWorking;
            }
            set
            {
                isWorking = value;
                RaisePropertyChanged("Isworking");
            }
        }
        /// <summary>
        /// 是否高亮
        /// </summary>
        public bool IsHightLight
        {
            get
            {
                return isHightLight;
            }
            set
            {
                isHightLight = value;
                RaisePropertyChanged("IsHightLight");
                RaisePropertyChanged("ShowBackGround");
            }
        }
        /// <summary>
        /// 显示的背景色
        /// </summary>
        public Brush ShowBackGround
        {
            get
            {
                if (IsHightLight)
                {
                    return highlightbrush;
                }
                else
                {
                    return normalbrush;
                }
            }
        }
        //获得校验信息
        #region 获得参考信息
        public bool GetCorrectData(out List<PaperScanInfoData> paperDataList, string strWorkTempFilePath)
        {
            // The out list is assigned first, so callers get a non-null list even when false is
            // returned.
            paperDataList = new List<PaperScanInfoData>();
            try
            {
                // A missing folder is treated as success with no records.
                if (!Directory.Exists(strWorkTempFilePath))
                {
                    return true;
                }
                DirectoryInfo basepathinfo = new DirectoryInfo(strWorkTempFilePath);
                // Only files directly inside each immediate subfolder are read. The Error folder
                // is one of these, but only loose files in it are examined, so records in
                // Error\<paper> folders are left to GetAllErrorData.
                DirectoryInfo[] paperInfos = basepathinfo.GetDirectories();
                foreach (DirectoryInfo pathinfo in paperInfos)
                {
                    FileInfo[] fles = pathinfo.GetFiles();
                    foreach (FileInfo finfo in fles)
                    {
                        // The file name must match exactly, including case.
                        if (finfo.Name == "ScanResult.xml")
                        {
                            //加载一个xml文件
                            PaperScanInfoData info = new PaperScanInfoData();
                            // Records the helper leaves null are skipped, not counted.
                            XmlSerializerHelper<PaperScanInfoData>.DeSerialize(finfo.FullName, out info);
                            if (info != null)
                            {
                                paperDataList.Add(info);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the whole walk. The failure is logged and false is returned,
                // with whatever was read so far left in the list.
                Log.WriteLog("History_Log", "获得正确数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }
        #endregion
        #region 获得全部错误信息
        public bool GetAllErrorData(out List<PaperScanInfoData> paperDataList, string strWorkTempFilePath)
        {
            paperDataList = new List<PaperScanInfoData>();
            try
            {
                // Reads only Work\Error\<subfolder>\ScanResult.xml, one level below Error.
                if (!Directory.Exists(strWorkTempFilePath + "\\Error"))
                {
                    return true;
                }
                DirectoryInfo basepathinfo = new DirectoryInfo(strWorkTempFilePath + "\\Error");

                DirectoryInfo[] paperInfos = basepathinfo.GetDirectories();

                foreach (DirectoryInfo pathinfo in paperInfos)
                {
                    FileInfo[] fles = pathinfo.GetFiles();
                    foreach (FileInfo finfo in fles)
                    {
                        if (finfo.Name == "ScanResult.xml")
                        {
                            //加载一个xml文件
                            PaperScanInfoData info = new PaperScanInfoData();
                            XmlSerializerHelper<PaperScanInfoData>.DeSerialize(finfo.FullName, out info);
                            if (info != null)
                            {
                                paperDataList.Add(info);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("History_Log", "获得错误数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }
        #endregion
    }
}
