/*
 * Extends the scan view model to re-check one already scanned sheet, psiVMTemp. LoadSignData reads
 * the sheet's stored face and back images page by page into SignDataClassList. CheckExamResult
 * then aligns these pages, matches them to template pages, reads results through PaperScanClass
 * and writes the sheet's state fields. Two counters feed SuccessPercent, and each counter setter
 * refreshes it.
 */
using TorteVo.Core.Common;
using TorteVo.Core.CoreOperation.PaperOperation;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;

namespace TorteVo.PaperScanner.ViewModel
{
    /// <summary>
    /// 核查管理窗口视图模型
    /// </summary>
    public class PaperCheckViewModel:PaperScanViewModel
    {
        /// <summary>
        /// 总扫描数
        /// </summary>
        private int allDataCount;

        /// <summary>
        /// 总扫描数
        /// </summary>
        public int AllDataCount
        {
            get { return allDataCount; }
            set 
            { 
                allDataCount = value; 
                // SuccessPercent is derived from both counters, so each setter also raises its
                // change.
                RaisePropertyChanged("AllDataCount");
                RaisePropertyChanged("SuccessPercent");
            }
        }

        /// <summary>
        /// 成功扫描数
        /// </summary>
        private int successDataCount;

        /// <summary>
        /// 成功扫描数
        /// </summary>
        public int SuccessDataCount
        {
            get { return successDataCount; }
            set
            {
                successDataCount = value;
                RaisePropertyChanged("SuccessDataCount");
                RaisePropertyChanged("SuccessPercent");
            }
        }

        /// <summary>
        /// 成功百分比
        /// </summary>
        public string SuccessPercent
        {
            // A count pair, not a percentage: 7 successes out of 10 gives "7/10".
            get { return successDataCount.ToString() + "/" + allDataCount.ToString(); }
        }

        /// <summary>
        /// 进度显示状态
        /// </summary>
        public Visibility ProcessVisibility
        {
            get { return processVisibility; }
            set
            {
                processVisibility = value;
                RaisePropertyChanged("ProcessVisibility");
            }
        }

        /// <summary>
        /// 进度显示状态
        /// </summary>
        private Visibility processVisibility = Visibility.Collapsed;

        /// <summary>
        /// 构造函数,初始化主窗口视图模型类的引用
        /// </summary>
        /// <param name="mainVM">主窗口视图模型类</param>
        public PaperCheckViewModel(MainWindowViewModel mainVM) : base(mainVM)
        {
            this.MainVM = mainVM;
        }

        /// <summary>
        /// 从试卷目录读入正在核查的试卷(psiVMTemp)的图片：ExamImage\N_Face.jpg、N_Back.jpg
        /// </summary>
        /// <returns>false when the sheet has no pictures</returns>
        public bool LoadSignData()
        {
            // The list is rebuilt on each call, so pages from an earlier sheet do not carry over.
            this.SignDataClassList = new List<SignDataClass>();
            WorkTempManager wtManager = new WorkTempManager("", "");
            System.Drawing.Bitmap face;
            // Loading stops at the first index without a face image, so pages must run from 0
            // without gaps; with faces at 0, 1 and 3, only pages 0 and 1 load.
            for (int k = 0; wtManager.GetFaceImageWithIndex(psiVMTemp.SourcePath, k, out face); k++)
            {
                SignDataClass signData = new SignDataClass();
                signData.paperImageClass = new PaperImageClass();
                signData.paperImageClass.pageCount = k;
                signData.paperImageClass.examImage1 = face;
                System.Drawing.Bitmap back;
                // A missing back image leaves examImage2 unset, but the page is still added.
                if (wtManager.GetBackImageWithIndex(psiVMTemp.SourcePath, k, out back))
                {
                    signData.paperImageClass.examImage2 = back;
                }
                this.SignDataClassList.Add(signData);
            }
            // False only when page 0 has no face image.
            return this.SignDataClassList.Count != 0;
        }

        /// <summary>
        /// 核查试卷结果
        /// </summary>
        /// <returns>核查是否成功</returns>
        public bool CheckExamResult()
        {
            try
            {
                #region 考试结果识别

                PaperScanClass scanClass = new PaperScanClass();

                scanClass.psiVMTemp = psiVMTemp;

                scanClass.ParentVM = this;

                // Pages go in list order, so page k sits at position k, as LoadSignData built
                // them.
                scanClass.PaperImageList = new List<PaperImageClass>();
                for (int i = 0; i < this.SignDataClassList.Count; i++)
                {
                    scanClass.PaperImageList.Add(this.SignDataClassList[i].paperImageClass);
                }

                // On alignment or match failure the sheet is marked scanned but abnormal, the
                // reason goes in both tip fields, and reading is skipped.
                if (!scanClass.AlignImage())
                {
                    psiVMTemp.ScanState = "已扫描";
                    psiVMTemp.StateDescribe = "异常";
                    psiVMTemp.OtherTip = "对齐考卷失败";
                    psiVMTemp.ReIdentifyTip = "对齐考卷失败";
                    return false;
                }

                if (!MatchExamPageAndFaceOrBack(scanClass.PaperImageList))
                {
                    psiVMTemp.ScanState = "已扫描";
                    psiVMTemp.StateDescribe = "异常";
                    psiVMTemp.OtherTip = "匹配模板与考卷失败";
                    psiVMTemp.ReIdentifyTip = "匹配模板与考卷失败";
                    return false;
                }

                scanClass.ReadResult();


                // The ?? defaults fill only null fields and keep any value already present.
                psiVMTemp.LackTest = psiVMTemp.LackTest ?? "否";
                psiVMTemp.ScanState = "已扫描";
                psiVMTemp.StateDescribe = psiVMTemp.StateDescribe ?? "正常";
                psiVMTemp.Violation = psiVMTemp.Violation ?? "否";
                psiVMTemp.ScanTime = DateTime.Now.ToString();

                // Confirmation, review, distribution and upload fields are reset to their starting
                // values whatever they held before.
                psiVMTemp.AdmissionState = "未确认";
                psiVMTemp.ProcessState = "未处理";
                psiVMTemp.CheckPerson = null;
                psiVMTemp.CheckTime = null;
                psiVMTemp.DistributionState = "未分配";
                psiVMTemp.DistributionTime = null;
                psiVMTemp.IsUpLoad = "false";
                psiVMTemp.IsImageUpLoad = "false";

                // Everything from the last "；" on is removed: "A；B；" becomes "A；B", and "A；B"
                // becomes "A".
                if (psiVMTemp.OtherTip.Contains("；"))
                {
                    psiVMTemp.OtherTip = psiVMTemp.OtherTip.Remove(psiVMTemp.OtherTip.LastIndexOf("；"));
                }

                // Each page object is copied back from scanClass by its pageCount; an unmatched
                // page keeps its old object, and with several matches the last one wins.
                for (int k = 0; k < this.SignDataClassList.Count; k++)
                {
                    foreach (var paperImageClass in scanClass.PaperImageList)
                    {
                        if (paperImageClass.pageCount == k)
                        {
                            this.SignDataClassList[k].paperImageClass = paperImageClass;
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is shown, logged under "Check_Log" and returns false, and
                // psiVMTemp keeps whatever fields were set before it.
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Check_Log", "读取试卷结果失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }
    }
}
