/*
 * Bindable row for one scanned answer sheet. Most setters store the value and raise
 * PropertyChanged for their own name, and also for the display property that depends on them.
 * Status is kept as display strings, such as "true" upload flags and match texts, and
 * IsUoloadShowStr combines the two upload flags into one label. The row also holds the main window
 * view model passed to the constructor and a public image data field that the caller fills.
 */
using GalaSoft.MvvmLight;
using TorteVo.Core.Data;
using System.Collections.Generic;

namespace TorteVo.Core.ViewModel
{
    public class PaperScanInfoViewModel : ViewModelBase
    {
        public MainWindowViewModel MainVM;

        public PaperImageDateAll paperImageDateAll;

        /// <summary>
        /// The sequence number is written to the field, so no notification is raised during
        /// construction.
        /// </summary>
        public PaperScanInfoViewModel(int number, MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
            sn = number;
        }

        /// <summary>
        /// 序号
        /// </summary>
        private int sn;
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
        /// 准考证号
        /// </summary>
        private string admissionNumber;
        public string AdmissionNumber
        {
            get
            {
                return admissionNumber;
            }
            set
            {
                admissionNumber = value;
                RaisePropertyChanged("AdmissionNumber");
            }
        }

        /// <summary>
        /// 所有识别出来的准考证号的集合
        /// </summary>
        private List<string> admissionNumberList = new List<string>();
        /// <summary>
        /// Replacing or changing this list raises no notification.
        /// </summary>
        public List<string> AdmissionNumberList
        {
            get
            {
                return admissionNumberList;
            }
            set
            {
                admissionNumberList = value;
            }
        }

        /// <summary>
        /// 缺考标记
        /// </summary>
        private string lackTest;
        public string LackTest
        {
            get
            {
                return lackTest;
            }
            set
            {
                lackTest = value;
                RaisePropertyChanged("LackTest");
            }
        }
        /// <summary>
        /// 违纪
        /// </summary>
        private string violation;
        public string Violation
        {
            get
            {
                return violation;
            }
            // Raises no notification, unlike most setters here.
            set
            {
                violation = value;
            }
        }


        /// <summary>
        /// 客观题结果集
        /// </summary>
        private List<ObjectResult> objectResultList = new List<ObjectResult>();
        public List<ObjectResult> ObjectResultList
        {
            get
            {
                return objectResultList;
            }
            // Also raises ObjectResultStr, but that text is a separate stored field, not computed
            // from the list. The caller must set ObjectResultStr for the text to change.
            set
            {

                objectResultList = value;
                RaisePropertyChanged("ObjectResultList");
                RaisePropertyChanged("ObjectResultStr");
            }
        }
        private string objectResultStr;
        public string ObjectResultStr
        {
            get
            {
                return objectResultStr;
            }
            set
            {
                objectResultStr = value;
                RaisePropertyChanged("ObjectResultStr");
            }
        }

        /// <summary>
        /// 重新识别客观题答案
        /// </summary>
        private List<ObjectResult> objectResultListReCheck = new List<ObjectResult>();
        public List<ObjectResult> ObjectResultListReCheck
        {
            get
            {
                return objectResultListReCheck;
            }
            // Replacing this list raises no notification.
            set
            {
                objectResultListReCheck = value;
            }
        }

        /// <summary>
        /// 扫描状态
        /// </summary>
        private string scanState = "正在扫描";
        public string ScanState
        {
            get
            {
                return scanState;
            }
            set
            {
                scanState = value;
                RaisePropertyChanged("ScanState");
            }
        }

        /// <summary>
        /// 状态描述
        /// </summary>
        private string stateDescribe;
        public string StateDescribe
        {
            get { return stateDescribe; }
            set
            {
                stateDescribe = value;
                RaisePropertyChanged("StateDescribe");
            }
        }

        /// <summary>
        /// 试卷类型 A B C
        /// </summary>
        private string cardType = "A";
        public string CardType
        {
            get
            {
                return cardType;
            }
            set
            {
                cardType = value;
                RaisePropertyChanged("CardType");
            }
        }
        /// <summary>
        /// 其它提示
        /// </summary>
        private string otherTip;
        public string OtherTip
        {
            get
            {
                return otherTip;
            }
            set
            {
                otherTip = value;
                RaisePropertyChanged("OtherTip");
            }
        }
        /// <summary>
        /// 重新识别描述
        /// </summary>
        private string reIdentifyTip;
        public string ReIdentifyTip
        {
            get
            {
                return reIdentifyTip;
            }
            set
            {
                reIdentifyTip = value;
                RaisePropertyChanged("ReIdentifyTip");
            }
        }
        /// <summary>
        /// 扫描时间
        /// </summary>
        private string scanTime;
        public string ScanTime
        {
            get
            {
                return scanTime;
            }
            set
            {
                scanTime = value;
                RaisePropertyChanged("ScanTime");
            }
        }

        /// <summary>
        /// 学号状态（看字符的置信度及题型识别逻辑，匹配，不匹配）
        /// </summary>
        private string admissionState;
        public string AdmissionState
        {
            get
            {
                return admissionState;
            }
            set
            {
                admissionState = value;
                RaisePropertyChanged("AdmissionState");
            }
        }

        /// <summary>
        /// 处理状态 未处理 已处理 已上传
        /// </summary>
        private string processState;
        public string ProcessState
        {
            get
            {
                return processState;
            }
            set
            {
                processState = value;
                RaisePropertyChanged("ProcessState");
            }
        }

        /// <summary>
        /// 校验人
        /// </summary>
        private string checkPerson;
        public string CheckPerson
        {
            get
            {
                return checkPerson;
            }
            set
            {
                checkPerson = value;
                RaisePropertyChanged("CheckPerson");
            }
        }
        /// <summary>
        /// 校验时间
        /// </summary>
        private string checkTime;
        public string CheckTime
        {
            get
            {
                return checkTime;
            }
            set
            {
                checkTime = value;
                RaisePropertyChanged("CheckTime");
            }
        }

        /// <summary>
        /// 通告分发(成功，重复，分数冲突)
        /// </summary>
        private string distributionState;
        public string DistributionState
        {
            get
            {
                return distributionState;
            }
            set
            {
                distributionState = value;
                RaisePropertyChanged("DistributionState");
            }
        }

        /// <summary>
        /// 分发时间
        /// </summary>
        private string distributionTime;
        public string DistributionTime
        {
            get
            {
                return distributionTime;
            }
            set
            {
                distributionTime = value;
                RaisePropertyChanged("DistributionTime");
            }
        }
        /// <summary>
        /// 数据是否已经上传
        /// </summary>
        private string isUpLoad;
        public string IsUpLoad
        {
            get
            {
                return isUpLoad;
            }
            set
            {
                isUpLoad = value;
                RaisePropertyChanged("IsUpLoad");
                // Also refreshes IsUoloadShowStr, which reads this flag; IsImageUpLoad does the
                // same.
                RaisePropertyChanged("IsUoloadShowStr");
            }
        }
        /// <summary>
        /// 图像是否已经上传
        /// </summary>
        private string isImageUpLoad;
        public string IsImageUpLoad
        {
            get
            {
                return isImageUpLoad;
            }
            set
            {
                isImageUpLoad = value;
                RaisePropertyChanged("IsImageUpLoad");
                RaisePropertyChanged("IsUoloadShowStr");
            }
        }
        public string IsUoloadShowStr
        {
            get
            {
                // Shows "uploaded" only when both flags are exactly "true". "True", null or any
                // other value shows "not uploaded".
                if (isUpLoad == "true" && isImageUpLoad == "true")
                {
                    return "已上传";
                }
                else
                {
                    return "未上传";
                }
            }
            // The empty setter discards assigned values; the text always comes from the two flags.
            set
            {
            }
        }
        /// <summary>
        /// 学号是否匹配(匹配，不匹配)
        /// </summary>
        private string isMatched;
        public string IsMatched
        {
            get
            {
                return isMatched;
            }
            set
            {
                isMatched = value;
                RaisePropertyChanged("IsMatched");
            }
        }

        /// <summary>
        /// 图像来源
        /// </summary>
        private string sourcePath;
        public string SourcePath
        {
            get
            {
                return sourcePath;
            }
            set
            {
                sourcePath = value;
                RaisePropertyChanged("SourcePath");
            }
        }
        /// <summary>
        /// 是否是旧数据
        /// </summary>
        public bool isOldData = false;
        /// <summary>
        /// 主观题识别结果的集合
        /// </summary>
        private List<SubjectRec> subjectRecs = new List<SubjectRec>();
        public List<SubjectRec> SubjectRecs
        {
            get
            {
                return subjectRecs;
            }
            set
            {
                subjectRecs = value;
            }
        }
    }
}
