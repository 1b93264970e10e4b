/*
 * Holds the designer state for one exam-sheet template with up to two sides. Most per-side data
 * sits in two-slot arrays indexed by CurrentPage (0 for the front or only side, 1 for the back),
 * exposed through properties that read or write the current slot. Computed Can... and
 * ...Visibility properties derive tool availability from the template file and the page, and the
 * CurrentPage setter re-raises them after a side switch. CancelCreat undoes the last created
 * marker. GetQuestionNumber, or the two WithCount methods that share a cross-sheet list, turn
 * marked areas into numbered questions, objective before subjective. CheckMarkSignBoundary and the
 * rescaling methods work from each marker's original-pixel fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteVo.Core.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Xml.Serialization;

using Telerik.Windows.Controls;
using System.Drawing;

using System.Drawing.Imaging;
using TorteVo.Core.ViewModel;
using TorteVo.Core.Common;
using System.Windows.Threading;
using System.Windows.Media;
using Emgu.CV;


namespace TorteVo.TemplateDesigner.ViewModel
{
    /// <summary>
    /// 模板处理类
    /// </summary>
    public class TemplateControlViewModel : ViewModelBase
    {
        #region 定义常用对象

        /// <summary>
        /// 主窗体VM
        /// </summary>
        public MainWindowViewModel mainVM;

        /// <summary>
        /// 主Label，记录当前ListBox中被选中的MarkPoint
        /// </summary>
        public System.Windows.Controls.Label CurrentLabel;

        /// <summary>
        /// 子Label，记录当前LabelSelect中被选中的MarkPoint
        /// </summary>
        public System.Windows.Controls.Label CurrentItemLabel;

        /// <summary>
        /// 鼠标按下位置时指针的X和Y
        /// </summary>
        public System.Windows.Point MouseDownPoint;

        /// <summary>
        /// 创建标记点矩形的左上角位置坐标
        /// </summary>
        public System.Windows.Point MarkPointPosition;

        /// <summary>
        /// 创建标记点的矩形大小
        /// </summary>
        public System.Windows.Size MarkPointZize;

        /// <summary>
        /// 标记当前ListBox的类型特征码
        /// </summary>
        public enum MarkPointType
        {
            /// <summary>
            /// Names the kind of marker a ListBox or tool is working with. In the members here,
            /// only Default is used, as the starting value of CurrentMarkPointType, so code that
            /// assigns CurrentMarkPointType gives each of the other values its meaning.
            /// </summary>
            AnchorPoint,
            LackTest,
            Violation,
            Admission,
            Object,
            Subjective,
            /// <summary>
            /// The two Item values cover sub-areas that sit inside a parent admission or objective
            /// area. CancelCreat handles these through AdmissionItemViewModel and
            /// ObjectItemViewModel, while the plain values cover parent areas.
            /// </summary>
            AdmissionItem,
            ObjectItem,
            SignArea,
            /// <summary>
            /// Initial value, meaning no marker type is selected yet.
            /// </summary>
            Default
        };

        /// <summary>
        /// 目前的操作状态
        /// CreateMarkPoint主/子 表示已经添加新的区域，并创建Label标记；
        /// MoveMarkPoint主/子 表示正在移动区域；
        /// ResizeMarkPoint主/子 表示已经改变区域，并且已经应用到Label上；
        /// </summary>
        public enum WorkState
        {
           /// <summary>
           /// CancelCreat treats this state and ResizeMarkPoint the same way: in both, the parent
           /// marker held in CurrentLabel is removed entirely.
           /// </summary>
           CreateMarkPoint,
           /// <summary>
           /// CancelCreat has no branch for this state, so a call made while a move is recorded
           /// leaves everything unchanged.
           /// </summary>
           MoveMarkPoint,
           ResizeMarkPoint,
           /// <summary>
           /// Marks that a sub-item inside an admission or objective area was just added.
           /// CancelCreat then removes only the item held in CurrentItemLabel and leaves its parent
           /// alone.
           /// </summary>
           CreateItemMarkPoint,
           /// <summary>
           /// No pending operation. CancelCreat does nothing while this state is set.
           /// </summary>
           Default

        };

        /// <summary>
        /// 当前的MarkPoint类型
        /// </summary>
        public MarkPointType CurrentMarkPointType = MarkPointType.Default;

        /// <summary>
        /// 当前操作状态
        /// </summary>
        public WorkState CurrentWorkState = WorkState.Default;

        
               #endregion

        #region 构造函数

        /// <summary>
        /// 根据当前科目的状态初始化各模板工具是否可用
        /// </summary>
        public TemplateControlViewModel(MainWindowViewModel mainVM, bool loadTemplateFile = true)
        {
            // The reference is stored before the checks below. If mainVM is null, or has no
            // selected grade or discipline, none of the branches run, so canLoadPicture and every
            // per-page flag keep their default of false and no tool is available.
            this.mainVM = mainVM;

            // The backing arrays are written directly instead of through the properties, because
            // the properties index by CurrentPage and would only touch one side.
            if (mainVM != null && mainVM.SelectGrade != null && mainVM.SelectGrade.SelectDiscipline != null)
            {
                // Design tools can only be switched on when the discipline already has a template
                // file and the caller asked for it to be loaded. Passing loadTemplateFile as false
                // takes the else branch even when a template file exists.
                if (mainVM.SelectGrade.SelectDiscipline.TemplateFile != null && loadTemplateFile)
                {
                    // A discipline flagged Isworking locks the template. Loading pictures, every
                    // design tool and saving are all turned off, on both sides.
                    if (mainVM.SelectGrade.SelectDiscipline.Isworking)
                    {
                        // These writes go to the backing fields, so the constructor raises no
                        // change notifications for any of the flags.
                        canLoadPicture = false;
                        canDesignerTemplate[0] = false;
                        canDesignerTemplate[1] = false;
                        canDesignerFaceTemplate[0] = false;
                        canDesignerFaceTemplate[1] = false;
                        canDesignerObjectTemplate[0] = false;
                        canDesignerObjectTemplate[1] = false;
                        canDesignerSignArea[0] = false;
                        canDesignerSignArea[1] = false;
                        canDesignerAdmission[0] = false;
                        canDesignerAdmission[1] = false;
                        // Saving is turned off as well, so while the discipline is working neither
                        // side can be saved through CanSaveTemplate.
                        canSaveTemplate[0] = false;
                        canSaveTemplate[1] = false;
                    }
                    else
                    {
                        // Not working: the front gets every tool, and the back gets only the
                        // general template, objective and save tools.
                        canLoadPicture = true;
                        canDesignerTemplate[0] = true;
                        canDesignerTemplate[1] = true;
                        canDesignerFaceTemplate[0] = true;
                        // The back page never gets face, signature or admission tools. The setters
                        // for those properties also ignore writes unless CurrentPage is 0.
                        canDesignerFaceTemplate[1] = false;
                        // Objective areas are the only region type allowed on both sides, and
                        // their setter below is the only one of the four tool setters that stores
                        // a value for the back.
                        canDesignerObjectTemplate[0] = true;
                        canDesignerObjectTemplate[1] = true;
                        canDesignerSignArea[0] = true;
                        canDesignerSignArea[1] = false;
                        canDesignerAdmission[0] = true;
                        canDesignerAdmission[1] = false;
                        // With a template loaded and not locked, both sides start out saveable.
                        canSaveTemplate[0] = true;
                        canSaveTemplate[1] = true;
                    }
                }
                else
                {
                    // There is no template file yet, or loading was not asked for. Pictures can be
                    // loaded and both sides saved, but every design tool starts disabled until a
                    // caller enables it through the properties.
                    canLoadPicture = true;
                    canSaveTemplate[0] = true;
                    canSaveTemplate[1] = true;
                    canDesignerTemplate[0] = false;
                    canDesignerTemplate[1] = false;
                    canDesignerFaceTemplate[0] = false;
                    canDesignerFaceTemplate[1] = false;
                    canDesignerObjectTemplate[0] = false;
                    canDesignerObjectTemplate[1] = false;
                    canDesignerSignArea[0] = false;
                    canDesignerSignArea[1] = false;
                    canDesignerAdmission[0] = false;
                    canDesignerAdmission[1] = false;
                }
            }
        }

        #endregion

        #region 其他属性

        /// <summary>
        /// Only read and written by callers. The setter raises no change notification, so a binding
        /// on IsDirty does not refresh when it changes.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// 是否存在脏数据
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
            }
        }

        /// <summary>
        /// Unlike the tool flags below, this is a single flag shared by both sides.
        /// </summary>
        private bool canLoadPicture;
        /// <summary>
        /// 是否可以导入图片
        /// </summary>
        public bool CanLoadPicture
        {
            get { return canLoadPicture; }
            set
            {
                // CanChangeExamPage, CanChangeAdmissionNumCount and CanChooseNoBar all read
                // CanLoadPicture, so their bindings are refreshed here as well. CanUseAutoAnchor,
                // which depends on CanChangeExamPage, is refreshed only through the
                // CanChangeExamPage setter.
                canLoadPicture = value;
                RaisePropertyChanged("CanLoadPicture");
                RaisePropertyChanged("CanChangeExamPage");
                RaisePropertyChanged("CanChangeAdmissionNumCount");
                RaisePropertyChanged("CanChooseNoBar");
            }
        }

        /// <summary>
        /// This is computed: true only when pictures can be loaded and the template has no barcode.
        /// The setter stores nothing and only refreshes the binding.
        /// </summary>
        public bool CanChangeAdmissionNumCount
        {
            get
            {
                // Reads the templateFile field directly, which is the same object that
                // TemplateFile returns. For example, with pictures loadable and IsNotBarCode true
                // this returns true. If IsNotBarCode is false, the result is false whatever
                // CanLoadPicture says.
                if (CanLoadPicture && templateFile.IsNotBarCode == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                RaisePropertyChanged("CanChangeAdmissionNumCount");
            }
        }

        /// <summary>
        /// 是否可以更改考卷页码设置
        /// </summary>
        public bool CanChangeExamPage
        {
            get
            {
                // ExamCurrentPageCount is a string, so the match is textual: "1" passes, while
                // "01" or "2" do not. Exam page settings can therefore only change on the first
                // sheet, and only while pictures can be loaded.
                if (CanLoadPicture && templateFile.ExamCurrentPageCount == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Nothing is stored. The setter refreshes this binding together with
                // CanChooseNoBar and CanUseAutoAnchor, whose getters also depend on
                // ExamCurrentPageCount, so one assignment after changing the page count refreshes
                // all three.
                RaisePropertyChanged("CanChangeExamPage");
                RaisePropertyChanged("CanChooseNoBar");

                RaisePropertyChanged("CanUseAutoAnchor");
            }
        }

        /// <summary>
        /// Auto-anchoring needs the conditions of CanChangeExamPage and a template that does not
        /// come from a composition exam.
        /// </summary>
        public bool CanUseAutoAnchor
        {
            get
            {
                // For example, sheet "1" with pictures loadable and IsFromCompositionExam false
                // gives true. Any later sheet gives false even outside a composition exam, because
                // CanChangeExamPage is already false there.
                if (CanChangeExamPage == true && templateFile.IsFromCompositionExam == false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // The assigned value is ignored. Assigning any value only makes bindings re-read
                // the getter.
                RaisePropertyChanged("CanUseAutoAnchor");
            }
        }

        /// <summary>
        /// The constructor does not set this flag, so it stays false until a caller assigns it.
        /// </summary>
        private bool canLoadTemplate;
        /// <summary>
        /// 是否可以使用模板工具
        /// </summary>
        public bool CanLoadTemplate
        {
            get { return canLoadTemplate; }
            set
            {
                canLoadTemplate = value;
                RaisePropertyChanged("CanLoadTemplate");
            }
        }

        /// <summary>
        /// 是否可以选择无准考证号 = 不是第一张试卷且不是组合考试
        /// </summary>
        public bool CanChooseNoAdmission
        {
            get
            {
                // For example, sheet "2" outside a composition exam gives true, while sheet "1"
                // never offers the no-admission option.
                if (templateFile.ExamCurrentPageCount == "1" || templateFile.IsFromCompositionExam)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // CanChooseNoBar and CanChangeBarDirect are raised too, because both getters read
                // IsNoAdmission, so they must be re-evaluated whenever this option's binding
                // refreshes.
                RaisePropertyChanged("CanChooseNoAdmission");
                RaisePropertyChanged("CanChooseNoBar");
                RaisePropertyChanged("CanChangeBarDirect");
            }
        }

        /// <summary>
        /// 是否可以选择条码方向 = 有条码、有准考证号且不是组合考试
        /// </summary>
        public bool CanChangeBarDirect
        {
            // Barcode direction can only be chosen when there is a barcode, there is an admission
            // number, and the template is not from a composition exam.
            get
            {
                // The conditions are tested one after another and the first that holds returns
                // false. The order only decides which test short-circuits, not the result.
                if (templateFile.IsNotBarCode)
                {
                    return false;
                }
                else if (templateFile.IsNoAdmission == true)
                {
                    return false;
                }
                else if (templateFile.IsFromCompositionExam == true)
                {
                    return false;
                }
                else
                {
                    // Reached only with a barcode, an admission number and a template that is not
                    // from a composition exam.
                    return true;
                }
            }
            set
            {
                // The assigned value is ignored, and only the binding is refreshed.
                RaisePropertyChanged("CanChangeBarDirect");
            }
        }

        /// <summary>
        /// 是否可以选择无条码 = 可导入图片、第一张试卷、有准考证号且不是组合考试
        /// </summary>
        public bool CanChooseNoBar
        {
            // All four conditions must hold at once. The setter only re-raises the binding.
            get
            {
                // For example, sheet "1" with pictures loadable, an admission number present and
                // no composition exam gives true. Turning on IsNoAdmission makes it false even on
                // the first sheet.
                if (CanLoadPicture == true && templateFile.ExamCurrentPageCount == "1" && templateFile.IsNoAdmission == false && templateFile.IsFromCompositionExam == false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                RaisePropertyChanged("CanChooseNoBar");
            }
        }

        /// <summary>
        /// 各页面是否可以使用模板工具
        /// </summary>
        public bool[] canDesignerTemplate = new bool[2];
        /// <summary>
        /// 单前页面是否可以使用模板工具
        /// </summary>
        public bool CanDesignerTemplate
        {
            get
            {
                // CurrentPage must be 0 or 1, since any other value indexes outside the
                // two-element array and throws.
                return canDesignerTemplate[CurrentPage];
            }

            set
            {
                // Writes only the slot of the side currently shown. To change the other side,
                // switch CurrentPage first or write the array directly, as the constructor does.
                canDesignerTemplate[CurrentPage] = value;
                RaisePropertyChanged("CanDesignerTemplate");
            }
        }

        /// <summary>
        /// 各页面是否可以使用面部切片
        /// </summary>
        public bool[] canDesignerFaceTemplate = new bool[2];
        /// <summary>
        /// 单前页面是否可以使用面部切片
        /// </summary>
        public bool CanDesignerFaceTemplate
        {
            get
            {
                // Returns the stored flag for the current side. Because the setter below never
                // stores a value for the back, slot 1 keeps whatever the constructor put there.
                return canDesignerFaceTemplate[CurrentPage];
            }

            // The value is stored only for the front of the first sheet (ExamCurrentPageCount
            // "1"). Any other write is dropped, but a change notification is still raised.
            set
            {
                if (CurrentPage == 0)
                { 
                    if (templateFile.ExamCurrentPageCount == "1")
                    {
                        canDesignerFaceTemplate[CurrentPage] = value;
                    }                    
                }                
                // Raised even when the write was dropped, so the view re-reads the unchanged
                // stored value and any toggle shown on screen snaps back.
                RaisePropertyChanged("CanDesignerFaceTemplate");
            }
        }

        /// <summary>
        /// 各页面是否可以使用定位点
        /// </summary>
        public bool[] canDesignerObjectTemplate = new bool[2];
        /// <summary>
        /// 单前页面是否可以使用定位点
        /// </summary>
        public bool CanDesignerObjectTemplate
        {
            get
            {
                // Reads the current side's slot, so after a page switch the value comes from the
                // other slot once the CurrentPage setter raises this name.
                return canDesignerObjectTemplate[CurrentPage];
            }

            set
            {
                // Objective areas are allowed on both sides, so this setter stores for either
                // page, unlike the face, signature and admission setters.
                canDesignerObjectTemplate[CurrentPage] = value;
                RaisePropertyChanged("CanDesignerObjectTemplate");
            }
        }

        /// <summary>
        /// 各页面是否可以使用签名区域
        /// </summary>
        public bool[] canDesignerSignArea = new bool[2];
        /// <summary>
        /// 单前页面是否可以使用签名区域
        /// </summary>
        public bool CanDesignerSignArea
        {
            get
            {
                // The back slot is only ever set by the constructor, where it is always false.
                return canDesignerSignArea[CurrentPage];
            }

            // Only the front stores the value. Writes made while the back is shown are ignored.
            set
            {
                if (CurrentPage == 0)
                {
                    canDesignerSignArea[CurrentPage] = value;
                }
                // Raised even when a write on the back was dropped, so the binding falls back to
                // the stored value.
                RaisePropertyChanged("CanDesignerSignArea");
            }
        }

        /// <summary>
        /// 各页面是否可以使用考生信息
        /// </summary>
        public bool[] canDesignerAdmission= new bool[2];
        /// <summary>
        /// 单前页面是否可以使用考生信息
        /// </summary>
        public bool CanDesignerAdmission
        {
            // Admission tools are also disabled whenever the template is marked as having no
            // admission number, whatever the stored flag says.
            get
            {
                if (canDesignerAdmission[CurrentPage] && !templateFile.IsNoAdmission)
                {
                     // True needs both the stored front flag and an admission number. For example,
                     // a stored true with IsNoAdmission true still gives false.
                     return true;
                }
                else
                {
                     return false;
                }
            }

            // Only the front stores the value. Writes made while the back is shown are ignored.
            set
            {
                if (CurrentPage == 0)
                {
                    canDesignerAdmission[CurrentPage] = value;
                }
                // Raised whether or not the value was stored, so the view always re-reads the
                // combined getter.
                RaisePropertyChanged("CanDesignerAdmission");
            }
        }

        /// <summary>
        /// Private, unlike the other per-page flag arrays, so outside this class the save state can
        /// only be reached through CanSaveTemplate for the current side.
        /// </summary>
        private bool[] canSaveTemplate = new bool[2];
        /// <summary>
        /// 当前页面是否可以保存模板文件
        /// </summary>
        public bool CanSaveTemplate
        {
            get
            {
                // Reflects the constructor's choice for the current side until a caller writes
                // through the setter.
                return canSaveTemplate[CurrentPage];
            }

            set
            {
                // Only the slot for the side currently shown is changed.
                canSaveTemplate[CurrentPage] = value;
                RaisePropertyChanged("CanSaveTemplate");
            }
        }

        /// <summary>
        /// The constructor does not touch this array, so export starts disabled on both sides until
        /// a caller enables it through CanExportPicture.
        /// </summary>
        public bool[] canExportPicture = new bool[2];

        public bool CanExportPicture
        {
            get
            {
                // Like the other per-page flags, this throws if CurrentPage is outside 0 and 1.
                return canExportPicture[CurrentPage];
            }

            set
            {
                // Writes the current side only. The CurrentPage setter raises this name, so the
                // view picks up the other slot after a switch.
                canExportPicture[CurrentPage] = value;
                RaisePropertyChanged("CanExportPicture");
            }
        }

        /// <summary>
        /// Starts at 0, so every per-page property first shows the front.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// 当前页面是试卷正面还是背面，0正面和试卷只有一面，1背面
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            // Every binding that reads a per-page slot must be refreshed here, or the UI keeps
            // showing the other side's data after a page switch. A property that reads CurrentPage
            // must be added to this list.
            set
            {
                // The field is stored before any notification, so each handler that re-reads a
                // property sees the new side.
                currentPage = value;
                RaisePropertyChanged("CurrentPage");
                RaisePropertyChanged("CanDesignerTemplate");
                RaisePropertyChanged("CanSaveTemplate");

                RaisePropertyChanged("CurrentAnchorSignList");
                RaisePropertyChanged("LackTestSignVisibility");
                RaisePropertyChanged("ViolationSignVisibility");
                RaisePropertyChanged("AdmissionListVisibility");
                RaisePropertyChanged("ObjectListVisibility");
                RaisePropertyChanged("SubjectListVisibility");
                RaisePropertyChanged("ObjectListBoxVisibility");
                RaisePropertyChanged("AdmissionListBoxVisibility");
                RaisePropertyChanged("CanDesignerFaceTemplate");
                RaisePropertyChanged("CanDesignerObjectTemplate");
                RaisePropertyChanged("CanExportPicture");
                RaisePropertyChanged("CanDesignerSignArea");
                RaisePropertyChanged("CanDesignerAdmission");
                RaisePropertyChanged("SignAreaSignVisibility");
                RaisePropertyChanged("AnchorListVisibility");
                RaisePropertyChanged("CanChooseNoAdmission");
            }
        }

        /// <summary>
        /// Created at construction so the computed getters above can read its fields before any
        /// template is assigned.
        /// </summary>
        private IdentifyTemplate templateFile = new IdentifyTemplate();
        /// <summary>
        /// 模板文件信息
        /// </summary>
        public IdentifyTemplate TemplateFile
        {
            get
            {
                return templateFile;
            }
            set
            {
                // Only TemplateFile itself is raised. The computed Can... properties that read the
                // template are refreshed only when their own setters are assigned.
                templateFile = value;
                RaisePropertyChanged("TemplateFile");
            }
        }

        /// <summary>
        /// Display images per side. A slot stays null until an image is assigned for that side.
        /// </summary>
        public BitmapImage[] pageImage = new BitmapImage[2];
        /// <summary>
        /// 当前页的试卷图片
        /// </summary>
        public BitmapImage PageImage
        {
            // This returns null for a page whose image has not been loaded.
            get
            {
                return pageImage[CurrentPage];
            }
            set
            {
                // Stores into the slot of the side currently shown, so loading the back image
                // requires CurrentPage to be 1 first.
                pageImage[CurrentPage] = value;
                RaisePropertyChanged("PageImage");
            }
        }

        /// <summary>
        /// Bitmaps whose pixel Width and Height are the bounds used by CheckMarkSignBoundary, with
        /// the same 0 front and 1 back indexing.
        /// </summary>
        public Bitmap[] pageImageSource = new Bitmap[2];
        /// <summary>
        /// 当前页的试卷图片数据源
        /// </summary>
        public Bitmap PageImageSource
        {
            get
            {
                return pageImageSource[CurrentPage];
            }
            set
            {
                // Only the current slot is written. CheckMarkSignBoundary reads both slots
                // directly through the array.
                pageImageSource[CurrentPage] = value;
                RaisePropertyChanged("PageImageSource");
            }
        }

        /// <summary>
        /// 显示图片和MarkPoint的网格
        /// </summary>
        public Grid[] PageGrid = new Grid[2];

        /// <summary>
        /// 当前页的网格
        /// </summary>
        public Grid CurrentGrid
        {
            // CancelCreat removes labels from this grid, so an undo works only while the side that
            // holds the undone label is shown.
            get
            {
                return PageGrid[CurrentPage];
            }
            set
            {
                // Writes the grid for the side currently shown.
                PageGrid[CurrentPage] = value;
                RaisePropertyChanged("CurrentGrid");
            }
        }

        /// <summary>
        /// Both slots start null. UpdateAllSignPointPositionAndWH and CheckMarkSignBoundary skip a
        /// null slot, but CancelCreat calls Remove on the current slot, so that slot must hold a
        /// list before an anchor can be undone.
        /// </summary>
        private List<AnchorViewModel>[] anchorSignList = new List<AnchorViewModel>[2];
        /// <summary>
        /// 定位点集合
        /// </summary>
        public List<AnchorViewModel>[] AnchorSignList
        {
            get
            {
                return anchorSignList;
            }
            set
            {
                // Replaces the whole two-slot array. Per-side bindings such as
                // CurrentAnchorSignList are not raised here.
                anchorSignList = value;
                RaisePropertyChanged("AnchorSignList");
            }
        }

        /// <summary>
        /// 当前页的定位点
        /// </summary>
        public List<AnchorViewModel> CurrentAnchorSignList
        {
            // The slot can be null until an anchor list is assigned for that page.
            get
            {
                return AnchorSignList[CurrentPage];
            }
            set
            {
                // Assigns the list for the side currently shown only.
                AnchorSignList[CurrentPage] = value;
                RaisePropertyChanged("CurrentAnchorSignList");
            }
        }

        /// <summary>
        /// Per-side contour results of type Emgu CV Contour, indexed like the marker lists: 0
        /// front, 1 back.
        /// </summary>
        private List<Contour<System.Drawing.Point>>[] contourList = new List<Contour<System.Drawing.Point>>[2];
        /// <summary>
        /// 定位点自动识别列表
        /// </summary>
        public List<Contour<System.Drawing.Point>>[] ContourList
        {
            get
            {
                return contourList;
            }
            set
            {
                contourList = value;
                // The notification name does not match this property, so bindings to ContourList
                // are not refreshed by this setter.
                RaisePropertyChanged("AnchoContourListrSignList");
            }
        }

        /// <summary>
        /// Per-side contour information, with the same two-slot indexing as ContourList.
        /// </summary>
        private List<ContourInfo>[] contourInfoList = new List<ContourInfo>[2];
        /// <summary>
        /// 定位点自动识别列表
        /// </summary>
        public List<ContourInfo>[] ContourInfoList
        {
            get
            {
                return contourInfoList;
            }
            set
            {
                contourInfoList = value;
                RaisePropertyChanged("ContourInfoList");
            }
        }


        /// <summary>
        /// A single contour rather than a per-side array, in line with the signature area existing
        /// only on the front.
        /// </summary>
        private Contour<System.Drawing.Point> signAreaContour;
        /// <summary>
        /// 手写签名区自动识别列表
        /// </summary>
        public Contour<System.Drawing.Point> SignAreaContour
        {
            get
            {
                return signAreaContour;
            }
            set
            {
                signAreaContour = value;
                RaisePropertyChanged("SignAreaContour");
            }
        }

        /// <summary>
        /// Created at construction, so readers get an empty ContourInfo rather than null until one
        /// is assigned.
        /// </summary>
        private ContourInfo signAreaContourInfo = new ContourInfo();
        /// <summary>
        /// 手写签名区自动识别列表
        /// </summary>
        public ContourInfo SignAreaContourInfo
        {
            get
            {
                return signAreaContourInfo;
            }
            set
            {
                signAreaContourInfo = value;
                RaisePropertyChanged("SignAreaContourInfo");
            }
        }

        /// <summary>
        /// 定位点界面是否可见
        /// </summary>
        public Visibility AnchorListVisibility
        {
            get
            {
                // A null or empty list on the current page collapses the anchor panel.
                if (CurrentAnchorSignList != null && CurrentAnchorSignList.Count != 0)
                {
                    return Visibility.Visible;                
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and the getter recomputes visibility from the
                // current side's anchor list.
                RaisePropertyChanged("AnchorListVisibility");
            }
        }

        /// <summary>
        /// A plain stored value, unlike AnchorListVisibility, which is computed. Its default is
        /// Visible, because Visible is the zero value of the WPF Visibility enum.
        /// </summary>
        private Visibility anchorListBoxVisibility;
        public Visibility AnchorListBoxVisibility
        {
            get { return anchorListBoxVisibility; }
            // Stores the value as given, with no dependence on CurrentPage.
            set { anchorListBoxVisibility = value; RaisePropertyChanged("AnchorListBoxVisibility"); }
        }

        private SignAreaViewModel signAreaSign;
        /// <summary>
        /// 试卷正面签名区
        /// </summary>
        public SignAreaViewModel SignAreaSign
        {
            get
            {
                return signAreaSign;
            }
            // The single instance is mirrored into a one-element list for ListBox binding.
            // Assigning null leaves the old entry in the list, and only the visibility binding
            // reflects the removal.
            set
            {
                signAreaSign = value;
                if (value != null)
                {
                    // Clearing before adding keeps the list at exactly one element, however often
                    // a new area is assigned.
                    signAreaSignList.Clear();
                    signAreaSignList.Add(signAreaSign);
                }
                RaisePropertyChanged("SignAreaSign");
                // The visibility getter tests signAreaSign for null, so it has to be re-evaluated
                // whenever the area changes.
                RaisePropertyChanged("SignAreaSignVisibility");
            }
        }

        /// <summary>
        /// Starts empty, so a front without a signature area binds to an empty ListBox.
        /// </summary>
        List<SignAreaViewModel> signAreaSignList = new List<SignAreaViewModel>();
        /// <summary>
        /// 试卷正面签名区集合，使其与ListBox的数据绑定
        /// </summary>
        public List<SignAreaViewModel> SignAreaSignList
        {
            get
            {
                return signAreaSignList;
            }
            set
            {
                // Replacing the list does not touch signAreaSign, so the list and the single area
                // only line up again after SignAreaSign is next set to a non-null value.
                signAreaSignList = value;
                RaisePropertyChanged("SignAreaSignList");
            }
        }

        /// <summary>
        /// 签名区界面是否可见：单页且定义签名区
        /// </summary>
        public Visibility SignAreaSignVisibility
        {
            get
            {
                // The signature area is shown only on the front, even when one is defined.
                if (signAreaSign != null 
                    && CurrentPage == 0)
                {
                    // For example, a defined signature area on page 1 gives Collapsed; switching
                    // back to page 0 gives Visible once CurrentPage raises this name.
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and the getter recomputes from signAreaSign and
                // CurrentPage.
                RaisePropertyChanged("SignAreaSignVisibility");
            }
        }

        private LackTestViewModel lackTestSign;
        /// <summary>
        /// 漏考预警
        /// </summary>
        public LackTestViewModel LackTestSign
        {
            get
            {
                return lackTestSign;
            }
            // The single instance is mirrored into a one-element list for ListBox binding.
            // Assigning null leaves the old entry in the list.
            set
            {
                lackTestSign = value;
                if (value != null)
                {
                    // Same one-element mirroring as the signature area: clearing first keeps at
                    // most one entry.
                    lackTestSignList.Clear();
                    lackTestSignList.Add(lackTestSign);
                }
                RaisePropertyChanged("LackTestSign");
                // Raised because LackTestSignVisibility is computed from lackTestSign.
                RaisePropertyChanged("LackTestSignVisibility");
            }
        }

        /// <summary>
        /// Starts empty, so the ListBox shows nothing until an absence-warning area is assigned.
        /// </summary>
        List<LackTestViewModel> lackTestSignList = new List<LackTestViewModel>();
        /// <summary>
        /// 漏考预警，试卷只有一个，使其与ListBox的数据绑定
        /// </summary>
        public List<LackTestViewModel> LackTestSignList
        {
            get
            {
                return lackTestSignList;
            }
            set
            {
                lackTestSignList = value;
                RaisePropertyChanged("LackTestSignList");
            }
        }

        /// <summary>
        /// 漏考预警界面是否可见：单页且定义漏考预警
        /// </summary>
        public Visibility LackTestSignVisibility
        {
            get
            {
                // Shown only on the front. For example, with CurrentPage 1 this is Collapsed even
                // when an area is defined.
                if (lackTestSign != null && CurrentPage == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and only the binding is refreshed.
                RaisePropertyChanged("LackTestSignVisibility");
            }
        }

        private ViolationViewModel violationSign;
        /// <summary>
        /// 违规预警
        /// </summary>
        public ViolationViewModel ViolationSign
        {
            get
            {
                return violationSign;
            }
            // The single instance is mirrored into a one-element list for ListBox binding.
            // Assigning null leaves the old entry in the list.
            set
            {
                violationSign = value;
                if (value != null)
                {
                    // Clearing first keeps the violation list at one entry.
                    violationSignList.Clear();
                    violationSignList.Add(violationSign);
                }
                RaisePropertyChanged("ViolationSign");
                // Raised because the visibility getter reads violationSign.
                RaisePropertyChanged("ViolationSignVisibility");
            }
        }

        /// <summary>
        /// Starts empty, so nothing is listed until a violation area is assigned.
        /// </summary>
        List<ViolationViewModel> violationSignList = new List<ViolationViewModel>();
        /// <summary>
        /// 违规预警区域，试卷只有一个，使其与ListBox的数据绑定
        /// </summary>
        public List<ViolationViewModel> ViolationSignList
        {
            get
            {
                return violationSignList;
            }
            set
            {
                violationSignList = value;
                RaisePropertyChanged("ViolationSignList");
            }
        }

        /// <summary>
        /// 违规预警界面是否可见：单页且定义违规预警
        /// </summary>
        public Visibility ViolationSignVisibility
        {
            get
            {
                // Front only, as with the other single-area markers.
                if (violationSign != null && CurrentPage == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and only the binding is refreshed.
                RaisePropertyChanged("ViolationSignVisibility");
            }
        }

        /// <summary>
        /// A single list rather than a per-side array. Admission areas belong to the front, and
        /// both admission visibility getters hide them when CurrentPage is 1.
        /// </summary>
        private List<AdmissionViewModel> admissionSignList = new List<AdmissionViewModel>();
        /// <summary>
        /// 考生信息标记点信息
        /// </summary>
        public List<AdmissionViewModel> AdmissionSignList
        {
            get
            {
                return admissionSignList;
            }
            set
            {
                // Replacing the list raises only AdmissionSignList. The visibility is re-read when
                // AdmissionListVisibility is assigned or when CurrentPage changes.
                admissionSignList = value;
                RaisePropertyChanged("AdmissionSignList");
            }
        }

        /// <summary>
        /// 考生信息界面是否可见：单页且定义考生信息
        /// </summary>
        public Visibility AdmissionListVisibility
        {
            get
            {
                // Admission areas belong to the front, so the panel collapses on the back even
                // when areas exist.
                if (AdmissionSignList != null && AdmissionSignList.Count != 0 && CurrentPage == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and the getter recounts AdmissionSignList.
                RaisePropertyChanged("AdmissionListVisibility");
            }
        }

        /// <summary>
        /// Defaults to Visible, the zero value of Visibility, so on the front the admission ListBox
        /// is shown until a caller stores something else.
        /// </summary>
        private Visibility admissionListBoxVisibility;
        /// <summary>
        /// 考生信息列表是否可见：仅正面显示
        /// </summary>
        public Visibility AdmissionListBoxVisibility
        {
            get
            {
                // The stored value is honoured only on the front. On the back this always returns
                // Collapsed.
                if (CurrentPage == 0 && admissionListBoxVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            // Stores the value as given. The page check is applied only when reading.
            set { admissionListBoxVisibility = value; RaisePropertyChanged("AdmissionListBoxVisibility"); }
        }

        /// <summary>
        /// 当前页面的客观题定位点
        /// </summary>
        public List<ObjectViewModel> CurrentObjectSignList
        {
            get
            {
                // The slot can be null until a list is assigned for the page.
                return ObjectSignList[CurrentPage];
            }
            set
            {
                // Assigns the objective list for the side currently shown only.
                ObjectSignList[CurrentPage] = value;
                RaisePropertyChanged("CurrentObjectSignList");
            }
        }

        /// <summary>
        /// 客观题定位点信息
        /// </summary>
        public List<ObjectViewModel>[] ObjectSignList = new List<ObjectViewModel>[2];
        /// <summary>
        /// 界面是否可见：客观题有定位点
        /// </summary>
        public Visibility ObjectListVisibility
        {
            get
            {
                // A null or empty list on the current page collapses the objective panel.
                if (CurrentObjectSignList != null && CurrentObjectSignList.Count != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored. Callers assign it after changing the list so that
                // the count is re-read.
                RaisePropertyChanged("ObjectListVisibility");
            }
        }

        /// <summary>
        /// Stored value with no page logic, defaulting to Visible.
        /// </summary>
        private Visibility objectListBoxVisibility;
        public Visibility ObjectListBoxVisibility
        {
            get { return objectListBoxVisibility; }
            // Stores the value as given and raises its binding.
            set { objectListBoxVisibility = value; RaisePropertyChanged("ObjectListBoxVisibility"); }
        }

        /// <summary>
        /// 当前页面的主观题定位点
        /// </summary>
        public List<SubjectViewModel> CurrentSubjectSignList
        {
            get
            {
                // May return null until a list is assigned for the side, and SubjectListVisibility
                // checks for that.
                return SubjectSignList[CurrentPage];
            }
            set
            {
                // Assigns the subjective list for the side currently shown only.
                SubjectSignList[CurrentPage] = value;
                RaisePropertyChanged("CurrentSubjectSignList");
            }
        }

        /// <summary>
        /// 主观题定位点信息
        /// </summary>
        public List<SubjectViewModel>[] SubjectSignList = new List<SubjectViewModel>[2];
        /// <summary>
        /// 界面是否可见：主观题有定位点
        /// </summary>
        public Visibility SubjectListVisibility
        {
            get
            {
                // A null or empty list on the current page collapses the subjective panel.
                if (CurrentSubjectSignList != null && CurrentSubjectSignList.Count != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                // The assigned value is ignored, and the getter recounts the current side's
                // subjective list.
                RaisePropertyChanged("SubjectListVisibility");
            }
        }

        /// <summary>
        /// Stored value with no page logic, defaulting to Visible.
        /// </summary>
        private Visibility subjectListBoxVisibility;
        public Visibility SubjectListBoxVisibility
        {
            get { return subjectListBoxVisibility; }
            // Stores the value as given and raises its binding.
            set { subjectListBoxVisibility = value; RaisePropertyChanged("SubjectListBoxVisibility"); }
        }

        #endregion

        #region 实现撤销上一动

        /// <summary>
        /// Undoes the most recent create or resize by removing its model from its list and its
        /// label from the current grid. For areas with items, the item labels are removed too.
        /// While an item is being created, only that item is removed. Any other state does nothing.
        /// CurrentLabel must be set in the create and resize states.
        /// </summary>
        public void CancelCreat()
        {

            // The label's DataContext decides which list and which counter are touched. A resize
            // is undone the same way as a create, by removing the marker entirely rather than
            // restoring its earlier size.
            if (CurrentWorkState == WorkState.CreateMarkPoint || CurrentWorkState == WorkState.ResizeMarkPoint)
            {
                // The types are tested in order and the first match wins. A DataContext of any
                // other type leaves everything unchanged.
                if (CurrentLabel.DataContext is AnchorViewModel)
                {
                    AnchorViewModel am = CurrentLabel.DataContext as AnchorViewModel;

                    if (am != null)
                    {
                        // Removes from the list of the side currently shown, so an undo must
                        // happen before switching sides.
                        CurrentAnchorSignList.Remove(am);

                        // AddCountTemp is the static counter used to number the next marker of
                        // this type. It is stepped back so the next created marker reuses the
                        // number of the one just undone.
                        AnchorViewModel.AddCountTemp--;

                        // The model and its label are separate, so the label must also leave the
                        // grid or the rectangle stays drawn.
                        CurrentGrid.Children.Remove(CurrentLabel);
                    }
                }
                else if (CurrentLabel.DataContext is SignAreaViewModel)
                {
                    SignAreaViewModel sa = CurrentLabel.DataContext as SignAreaViewModel;

                    if (sa != null)
                    {
                        // The property notifies the visibility binding; the list is emptied so the
                        // rebound list box no longer shows the removed area.
                        SignAreaSign = null;
                        // SignAreaSign set to null leaves the list untouched, so it is cleared
                        // here to drop the old entry from the bound ListBox.
                        SignAreaSignList.Clear();

                        CurrentGrid.Children.Remove(CurrentLabel);
                    }
                }
                else if (CurrentLabel.DataContext is LackTestViewModel)
                {
                    LackTestViewModel vm = CurrentLabel.DataContext as LackTestViewModel;

                    if (vm != null)
                    {
                        // Setting null raises LackTestSignVisibility, whose getter then returns
                        // Collapsed.
                        LackTestSign = null;

                        CurrentGrid.Children.Remove(CurrentLabel);
                    }
                }
                else if (CurrentLabel.DataContext is ViolationViewModel)
                {
                    ViolationViewModel vm = CurrentLabel.DataContext as ViolationViewModel;

                    if (vm != null)
                    {
                        // Setting null raises ViolationSignVisibility, which then reports
                        // Collapsed.
                        ViolationSign = null;

                        CurrentGrid.Children.Remove(CurrentLabel);
                    }
                }
                else if (CurrentLabel.DataContext is AdmissionViewModel)
                {
                    AdmissionViewModel am = CurrentLabel.DataContext as AdmissionViewModel;

                    if (am != null)
                    {
                        // Admission areas sit in one front-only list, so this branch does not
                        // depend on CurrentPage for the list, only for the grid.
                        AdmissionSignList.Remove(am);

                        // For example, a counter at 3 becomes 2, so the next admission area
                        // created takes the undone area's number again.
                        AdmissionViewModel.AddCountTemp--;

                        CurrentGrid.Children.Remove(CurrentLabel);

                        // Item labels are separate children of the grid, not nested in the parent
                        // label, so each is removed on its own. The items themselves stay in
                        // am.AdmissionItemList on the discarded model.
                        foreach (AdmissionItemViewModel item in am.AdmissionItemList)
                        {
                            CurrentGrid.Children.Remove(item.LabelControl);
                        }
                        // Once no admission areas remain, numbering restarts from 1.
                        if (AdmissionSignList != null && AdmissionSignList.Count == 0)
                        {
                            AdmissionViewModel.AddCountTemp = 1;
                        }
                    }
                }
                else if (CurrentLabel.DataContext is ObjectViewModel)
                {
                    ObjectViewModel om = CurrentLabel.DataContext as ObjectViewModel;

                    if (om != null)
                    {
                        // Removes from the current side's objective list, which must therefore be
                        // the side the area was created on.
                        CurrentObjectSignList.Remove(om);

                        // The setter ignores the value and only raises the change notification, so
                        // the getter recomputes visibility from the list count.
                        ObjectListVisibility = Visibility.Visible;

                        // The counter is stepped back like the anchor and admission counters, so
                        // the next objective area reuses the undone number.
                        ObjectViewModel.AddCountTemp--;

                        CurrentGrid.Children.Remove(CurrentLabel);

                        // Each item label is a separate grid child and must be removed explicitly.
                        foreach (ObjectItemViewModel item in om.ObjectItemList)
                        {
                            CurrentGrid.Children.Remove(item.LabelControl);
                        }
                        // Same reset as for admission areas, but it only looks at the current
                        // side's list, so objective areas still present on the other side do not
                        // stop numbering from restarting at 1.
                        if (CurrentObjectSignList != null && CurrentObjectSignList.Count == 0)
                        {
                            ObjectViewModel.AddCountTemp = 1;
                        }
                    }
                }
                else if (CurrentLabel.DataContext is SubjectViewModel)
                {
                    SubjectViewModel sm = CurrentLabel.DataContext as SubjectViewModel;

                    if (sm != null)
                    {
                        CurrentSubjectSignList.Remove(sm);

                        // As in the objective branch, the assigned value is ignored and the getter
                        // recounts the list.
                        SubjectListVisibility = Visibility.Visible;

                        // Stepped back so the next subjective area reuses the undone number.
                        SubjectViewModel.AddCountTemp--;

                        // The counter never goes below 1, even after undoing more areas than were
                        // counted.
                        if (SubjectViewModel.AddCountTemp <= 0)
                        {
                            SubjectViewModel.AddCountTemp = 1;
                        }
                        CurrentGrid.Children.Remove(CurrentLabel);
                    }
                }
            }
            else if (CurrentWorkState == WorkState.CreateItemMarkPoint && CurrentItemLabel != null)
            {
                // In this state CurrentItemLabel, not CurrentLabel, holds the item, and it must be
                // a child of the grid currently shown.
                if (CurrentItemLabel.DataContext is AdmissionItemViewModel)
                {
                    // The item must have its Parent set, because removal goes through the parent's
                    // item list.
                    AdmissionItemViewModel ai = CurrentItemLabel.DataContext as AdmissionItemViewModel;
                    // Only the item is removed from its parent area. The parent and its label stay
                    // on the grid.
                    ai.Parent.AdmissionItemList.Remove(ai);
                    CurrentGrid.Children.Remove(CurrentItemLabel);
                }
                else if (CurrentItemLabel.DataContext is ObjectItemViewModel)
                {
                    ObjectItemViewModel oi = CurrentItemLabel.DataContext as ObjectItemViewModel;
                    // Same as the admission case: only the item leaves its parent's list.
                    oi.Parent.ObjectItemList.Remove(oi);

                    // The parent objective area and its label stay on the grid.
                    CurrentGrid.Children.Remove(CurrentItemLabel);
                }
            }
        }
        #endregion

        #region 防止记录已有的题号

        /// <summary>
        /// Per-side objective questions, rebuilt by GetQuestionNumber and
        /// GetObjectQuestionNumberWithCount. Both slots start null and are created lazily by those
        /// methods.
        /// </summary>
        private List<ObjectQuestionViewModel>[] objectQuestionList = new List<ObjectQuestionViewModel>[2];
        /// <summary>
        /// 客观题题号数据
        /// </summary>
        public List<ObjectQuestionViewModel>[] ObjectQuestionList
        {
            get { return objectQuestionList; }
            set
            {
                objectQuestionList = value;
                RaisePropertyChanged("ObjectQuestionList");
            }
        }
        
        /// <summary>
        /// One list for both sides. Each item's IsBack flag records which side it came from.
        /// </summary>
        private List<SubjectQuestionViewModel> subjectQuestionList = new List<SubjectQuestionViewModel>();
        /// <summary>
        /// 主观题题号数据
        /// </summary>
        public List<SubjectQuestionViewModel> SubjectQuestionList
        {
            get { return subjectQuestionList; }
            // Replacing the list raises its binding. The question methods clear and refill
            // whatever list is current.
            set { subjectQuestionList = value; RaisePropertyChanged("SubjectQuestionList"); }
        }

        /// <summary>
        /// 获取试卷的题号集合
        /// </summary>
        public bool GetQuestionNumber()
        {
            // A false return follows either a message about the first bad area or a logged
            // exception, and the two question lists may then be left partly filled. True means
            // both lists were fully rebuilt.
            try
            {
                #region 客观题题号
                // Creates both slots lazily so that the lookups in the subjective section can
                // always enumerate them.
                if (ObjectQuestionList[0] == null)
                {
                    // Both slots are created here before anything else, so the subjective checks
                    // further down can always enumerate them.
                    ObjectQuestionList[0] = new List<ObjectQuestionViewModel>();
                }

                if (ObjectQuestionList[1] == null)
                {
                    ObjectQuestionList[1] = new List<ObjectQuestionViewModel>();
                }

                //避免重复读取
                ObjectQuestionList[0].Clear();
                ObjectQuestionList[1].Clear();

                //取第一张试卷正面客观题数据
                if (ObjectSignList[0] != null && ObjectSignList[0].Count != 0)
                {
                    foreach (ObjectViewModel om in ObjectSignList[0])
                    {
                        // Reset for each area. The start number is read from the area below.
                        int questionNum = 0;
                        //存储子项数量等小于0的错误
                        if (om.ObjectItemList == null || om.ObjectItemList.Count == 0 || om.ObjectItemList.Count % om.ColumnCount != 0)
                        {
                            // The item count must be a whole multiple of ColumnCount. For example,
                            // 10 items with ColumnCount 4 fail here. A ColumnCount of 0 throws
                            // DivideByZeroException at the modulo and ends in the catch instead.
                            MessageBox.Show(om.MarkPointName + "子项个数错误");
                            return false;
                        }

                        //获取客观题区域的起始题号
                        questionNum = int.Parse(om.QuestionNum);

                        //先判断选择方向
                        if (templateFile.ItemDirect == "横向")
                        {
                            int sqn = 1;
                            // Horizontal layout: items are stored row by row, and each run of
                            // ColumnCount items is one question. For example, 12 items with
                            // ColumnCount 4 give three questions, built from indices 0-3, 4-7 and
                            // 8-11.
                            for (int i = 0; i < om.ObjectItemList.Count; i = i + om.ColumnCount)
                            {
                                int qn = questionNum;
                                // The duplicate check only runs while sqn is 1. With small
                                // questions, only the first sub-question of the area is checked,
                                // because its siblings share that number. Without small questions,
                                // sqn stays 1, so every generated number is checked.
                                var result = from p in ObjectQuestionList[0] where p.QuestionNum == qn && sqn == 1 select p;
                                // A LINQ query is never null, so the null test always passes, and
                                // Count() is what runs the query.
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                // One question per row. The items below are its answer options.
                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;

                                // Reads ColumnCount consecutive items starting at i, so each
                                // question's options keep their stored order.
                                for (int j = 0; j < om.ColumnCount; j++)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    // Coordinates are stored as strings on each item. int.Parse
                                    // throws on empty or non-numeric text, which ends in the catch
                                    // and makes the method return false.
                                    item.Rec.X = int.Parse(om.ObjectItemList[i + j].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[i + j].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[i + j].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[i + j].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // The question is added before SmallQuestionNum is set. The list
                                // holds the same object, so it sees the later assignment.
                                ObjectQuestionList[0].Add(objectQuestion);

                                // With small questions, the whole area keeps one question number
                                // and its sub-questions are numbered 1, 2, 3 and so on. Otherwise
                                // each row takes the next question number, so a start of 5 gives
                                // questions 5, 6 and 7.
                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    // Moves to the next question number for the next row.
                                    questionNum++;
                                }
                            }
                        }
                        else
                        {
                            int sqn = 1;
                            // Vertical layout: each column is one question, built from every
                            // ColumnCount-th item. For example, 12 items with ColumnCount 4 give
                            // four questions, and question 0 uses indices 0, 4 and 8.
                            for (int i = 0; i < om.ColumnCount; i++)
                            {
                                int qn = questionNum;
                                // Same duplicate rule as the horizontal case: a number is only
                                // checked while sqn is 1.
                                var result = from p in ObjectQuestionList[0] where p.QuestionNum == qn && sqn == 1 select p;
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;

                                // j steps by ColumnCount, so the indices j + i take one item from
                                // each row. With 12 items and ColumnCount 4, column i = 1 uses
                                // indices 1, 5 and 9.
                                for (int j = 0; j < om.ObjectItemList.Count; j = j + om.ColumnCount)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[j + i].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[j + i].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[j + i].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[j + i].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Front questions always go to slot 0.
                                ObjectQuestionList[0].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                    }
                }
                //取第一张试卷背面客观题数据
                if (TemplateFile.PageCount == "2" && ObjectSignList[1] != null && ObjectSignList[1].Count != 0)
                {
                    // The back is read only for a two-page template. Back objective areas on a
                    // one-page template are left out of the question list.
                    foreach (ObjectViewModel om in ObjectSignList[1])
                    {
                        int questionNum = 0;
                        //存储子项数量等小于0的错误
                        if (om.ObjectItemList == null || om.ObjectItemList.Count == 0 || om.ObjectItemList.Count % om.ColumnCount != 0)
                        {
                            // Same item-count rule as on the front.
                            MessageBox.Show(om.MarkPointName + "子项个数错误");
                            return false;
                        }

                        //获取客观题区域的起始题号
                        questionNum = int.Parse(om.QuestionNum);

                        //先判断选择方向
                        if (templateFile.ItemDirect == "横向")
                        {
                            int sqn = 1;
                            for (int i = 0; i < om.ObjectItemList.Count; i = i + om.ColumnCount)
                            {
                                int qn = questionNum;
                                // Back-page objective numbers are checked against both the front
                                // list and the back numbers gathered so far, so numbering must be
                                // unique across both sides.
                                var result = from p in ObjectQuestionList[0] where p.QuestionNum == qn && sqn == 1 select p;

                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                // This second check catches a clash with a back question produced
                                // earlier in this same loop, including by an earlier back area.
                                var resultBack = from p in ObjectQuestionList[1] where p.QuestionNum == qn && sqn == 1 select p;

                                if (resultBack != null && resultBack.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;

                                for (int j = 0; j < om.ColumnCount; j++)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[i + j].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[i + j].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[i + j].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[i + j].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Back questions go to slot 1, which the back duplicate check and
                                // the subjective checks below read.
                                ObjectQuestionList[1].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                        else
                        {
                            int sqn = 1;
                            for (int i = 0; i < om.ColumnCount; i++)
                            {
                                int qn = questionNum;
                                // Vertical layout on the back applies the same two-list duplicate
                                // check as the horizontal case.
                                var result = from p in ObjectQuestionList[0] where p.QuestionNum == qn && sqn == 1 select p;
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }
                                var resultBack = from p in ObjectQuestionList[1] where p.QuestionNum == qn && sqn == 1 select p;
                                if (resultBack != null && resultBack.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }
                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;

                                for (int j = 0; j < om.ObjectItemList.Count; j = j + om.ColumnCount)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[j + i].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[j + i].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[j + i].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[j + i].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Each back column question goes to slot 1.
                                ObjectQuestionList[1].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 主观题题号
                // Subjective questions are rebuilt from scratch on every call. Several areas that
                // share a number, on either side, are merged into one SubjectQuestionViewModel
                // with several items. IsBack records which side each item came from.
                SubjectQuestionList.Clear();
                //取第一张试卷正面主观题数据
                if (SubjectSignList[0] != null && SubjectSignList[0].Count != 0)
                {
                    foreach (SubjectViewModel sm in SubjectSignList[0])
                    {
                        // QuestionNum is parsed as an int. A blank or non-numeric number throws
                        // and the method returns false through the catch.
                        int questionNum = int.Parse(sm.QuestionNum);
                        // A subjective number must not reuse any objective number on either side.
                        // The objective lists built above must therefore already be filled before
                        // this check runs.
                        var result = from question in ObjectQuestionList[0] where question.QuestionNum == questionNum select question;
                        if (result != null && result.Count() != 0)
                        {
                            MessageBox.Show(sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        // Back objective numbers are checked too, so a front subjective area may
                        // not reuse a number that appears only on the back.
                        var resultBack = from question in ObjectQuestionList[1] where question.QuestionNum == questionNum select question;
                        if (resultBack != null && resultBack.Count() != 0)
                        {
                            MessageBox.Show(sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        // Each subjective area becomes one rectangle item. IsBack false marks it
                        // as coming from the front image.
                        SubjectQuestionItemViewModel item = new SubjectQuestionItemViewModel();
                        item.IsBack = false;
                        item.Rec.X = int.Parse(sm.MarkPointX);
                        item.Rec.Y = int.Parse(sm.MarkPointY);
                        item.Rec.Width = int.Parse(sm.MarkPointWidth);
                        item.Rec.Height = int.Parse(sm.MarkPointHeight);

                        // Looks for an existing subjective question with this number. If one
                        // exists, the area is appended to it as an extra item. If not, a new
                        // question is created.
                        var sameNumber = from p in SubjectQuestionList where p.QuestionNum == questionNum select p;

                        if (sameNumber != null && sameNumber.Count() != 0)
                        {
                            // ElementAt(0) takes the first match. New numbers are only added when
                            // no match exists, so each number has exactly one question.
                            SubjectQuestionViewModel sq = sameNumber.ElementAt(0);
                            sq.ItemList.Add(item);
                        }
                        else
                        {
                            SubjectQuestionViewModel sq = new SubjectQuestionViewModel();
                            sq.QuestionNum = questionNum;
                            sq.ItemList.Add(item);
                            // New numbers are appended in the order their first area is met.
                            SubjectQuestionList.Add(sq);
                        }
                    }
                }
                //取第一张试卷背面主观题数据
                if (TemplateFile.PageCount == "2")
                {
                    // For a two-sided template the back must have at least one subjective area,
                    // while the back objective areas may be absent.
                    if (SubjectSignList[1] == null || SubjectSignList[1].Count == 0)
                    {
                        MessageBox.Show("背面主观题未定义");
                        return false;
                    }
                    // Back areas merge into the same SubjectQuestionList as the front, so a
                    // question split across sides ends up with one front item and one back item.
                    foreach (SubjectViewModel sm in SubjectSignList[1])
                    {
                        int questionNum = int.Parse(sm.QuestionNum);
                        var result = from question in ObjectQuestionList[0] where question.QuestionNum == questionNum select question;
                        if (result != null && result.Count() != 0)
                        {
                            MessageBox.Show(sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        var resultBack = from question in ObjectQuestionList[1] where question.QuestionNum == questionNum select question;
                        if (resultBack != null && resultBack.Count() != 0)
                        {
                            MessageBox.Show(sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        SubjectQuestionItemViewModel item = new SubjectQuestionItemViewModel();
                        // IsBack true ties this rectangle to the back image.
                        item.IsBack = true;
                        item.Rec.X = int.Parse(sm.MarkPointX);
                        item.Rec.Y = int.Parse(sm.MarkPointY);
                        item.Rec.Width = int.Parse(sm.MarkPointWidth);
                        item.Rec.Height = int.Parse(sm.MarkPointHeight);

                        // A back area can join a question first created from a front area with the
                        // same number.
                        var sameNumber = from p in SubjectQuestionList where p.QuestionNum == questionNum select p;

                        if (sameNumber != null && sameNumber.Count() != 0)
                        {
                            SubjectQuestionViewModel sq = sameNumber.ElementAt(0);
                            sq.ItemList.Add(item);
                        }
                        else
                        {
                            SubjectQuestionViewModel sq = new SubjectQuestionViewModel();
                            sq.QuestionNum = questionNum;
                            sq.ItemList.Add(item);
                            SubjectQuestionList.Add(sq);
                        }
                    }
                }
                #endregion                
            }
            catch (Exception ex)
            {
                // Any parse, index or division error in the block above ends here and is reported
                // as a plain false.
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                return false;
            }
            // Reached only when every check in both sections passed.
            return true;
        }

        /// <summary>
        /// 统计及判断题号
        /// </summary>
        public bool GetObjectQuestionNumberWithCount(List<ObjectQuestionViewModel> objectQuestionAll)
        {
            // Numbers are checked against objectQuestionAll, which the caller shares across
            // sheets, and every new question is appended to it. On a false return, questions added
            // before the failure stay in that list. Each side's slot is cleared only when that
            // side has objective areas, and the back only for a two-page template.
            try
            {
                if (ObjectSignList[0] != null && ObjectSignList[0].Count != 0)
                {
                    if (ObjectQuestionList[0] == null)
                    {
                        // Created lazily, only when the front actually has objective areas.
                        ObjectQuestionList[0] = new List<ObjectQuestionViewModel>();
                    }

                    //避免重复读取
                    ObjectQuestionList[0].Clear();

                    foreach (ObjectViewModel om in ObjectSignList[0])
                    {
                        int questionNum = 0;
                        //存储子项数量等小于0的错误
                        if (om.ObjectItemList == null || om.ObjectItemList.Count == 0 || om.ObjectItemList.Count % om.ColumnCount != 0)
                        {
                            // Same rule as in GetQuestionNumber: the item count must be a non-zero
                            // multiple of ColumnCount.
                            MessageBox.Show(om.MarkPointName + "子项个数错误");
                            return false;
                        }

                        //获取客观题区域的起始题号
                        questionNum = int.Parse(om.QuestionNum);

                        //先判断选择方向
                        if (templateFile.ItemDirect == "横向")
                        {
                            // sqn counts sub-questions within one area. It restarts at 1 for every
                            // area.
                            int sqn = 1;
                            for (int i = 0; i < om.ObjectItemList.Count; i = i + om.ColumnCount)
                            {
                                int qn = questionNum;
                                // This checks objectQuestionAll only, not ObjectQuestionList,
                                // because the shared list already holds this sheet's earlier areas
                                // as well as other sheets.
                                var result = from p in objectQuestionAll where p.QuestionNum == qn && sqn == 1 select p;
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;
                                // This variant also copies IsHasSmallQuestion onto each question.
                                objectQuestion.IsHasSmallQuestion = om.IsHasSmallQuestion;

                                for (int j = 0; j < om.ColumnCount; j++)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[i + j].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[i + j].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[i + j].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[i + j].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // The question is added to both the shared cross-sheet list and
                                // this page's own list.
                                objectQuestionAll.Add(objectQuestion);
                                ObjectQuestionList[0].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    // Without small questions, each row takes the next number.
                                    questionNum++;
                                }
                            }
                        }
                        else
                        {
                            int sqn = 1;
                            for (int i = 0; i < om.ColumnCount; i++)
                            {
                                int qn = questionNum;
                                // Same shared-list duplicate check for the vertical layout, only
                                // while sqn is 1.
                                var result = from p in objectQuestionAll where p.QuestionNum == qn && sqn == 1 select p;
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;
                                objectQuestion.IsHasSmallQuestion = om.IsHasSmallQuestion;

                                for (int j = 0; j < om.ObjectItemList.Count; j = j + om.ColumnCount)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[j + i].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[j + i].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[j + i].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[j + i].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Added to the shared list first, so later columns and areas in
                                // this same call see it in their duplicate check.
                                objectQuestionAll.Add(objectQuestion);
                                ObjectQuestionList[0].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                    }
                }
                //取第一张试卷背面客观题数据
                if (TemplateFile.PageCount == "2" && ObjectSignList[1] != null && ObjectSignList[1].Count != 0)
                {
                    // Created lazily only when the back has objective areas. Otherwise the slot
                    // keeps whatever an earlier call left there, or stays null.
                    if (ObjectQuestionList[1] == null)
                    {
                        ObjectQuestionList[1] = new List<ObjectQuestionViewModel>();
                    }

                    //避免重复读取
                    ObjectQuestionList[1].Clear();

                    foreach (ObjectViewModel om in ObjectSignList[1])
                    {
                        int questionNum = 0;
                        //存储子项数量等小于0的错误
                        if (om.ObjectItemList == null || om.ObjectItemList.Count == 0 || om.ObjectItemList.Count % om.ColumnCount != 0)
                        {
                            MessageBox.Show(om.MarkPointName + "子项个数错误");
                            return false;
                        }

                        //获取客观题区域的起始题号
                        questionNum = int.Parse(om.QuestionNum);

                        //先判断选择方向
                        if (templateFile.ItemDirect == "横向")
                        {
                            int sqn = 1;
                            for (int i = 0; i < om.ObjectItemList.Count; i = i + om.ColumnCount)
                            {
                                int qn = questionNum;
                                // Back numbers are checked only against objectQuestionAll. That
                                // list already holds this sheet's front questions added above, so
                                // a separate front check is not needed.
                                var result = from p in objectQuestionAll where p.QuestionNum == qn && sqn == 1 select p;

                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;
                                objectQuestion.IsHasSmallQuestion = om.IsHasSmallQuestion;

                                for (int j = 0; j < om.ColumnCount; j++)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[i + j].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[i + j].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[i + j].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[i + j].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Appended to both the shared list and the back slot.
                                objectQuestionAll.Add(objectQuestion);
                                ObjectQuestionList[1].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                        else
                        {
                            int sqn = 1;
                            for (int i = 0; i < om.ColumnCount; i++)
                            {
                                int qn = questionNum;
                                // Vertical layout on the back uses the same shared-list check.
                                var result = from p in objectQuestionAll where p.QuestionNum == qn && sqn == 1 select p;
                                if (result != null && result.Count() != 0)
                                {
                                    MessageBox.Show(om.MarkPointName + "区域的题号与之前重复");
                                    return false;
                                }

                                ObjectQuestionViewModel objectQuestion = new ObjectQuestionViewModel();
                                objectQuestion.QuestionNum = qn;
                                objectQuestion.IsHasSmallQuestion = om.IsHasSmallQuestion;

                                for (int j = 0; j < om.ObjectItemList.Count; j = j + om.ColumnCount)
                                {
                                    ObjectQuestionItemViewModel item = new ObjectQuestionItemViewModel();

                                    item.Rec.X = int.Parse(om.ObjectItemList[j + i].MarkPointX);
                                    item.Rec.Y = int.Parse(om.ObjectItemList[j + i].MarkPointY);
                                    item.Rec.Width = int.Parse(om.ObjectItemList[j + i].MarkPointWidth);
                                    item.Rec.Height = int.Parse(om.ObjectItemList[j + i].MarkPointHeight);


                                    objectQuestion.ItemList.Add(item);
                                }

                                // Each back column question is added to both lists.
                                objectQuestionAll.Add(objectQuestion);
                                ObjectQuestionList[1].Add(objectQuestion);

                                if (om.IsHasSmallQuestion)
                                {
                                    objectQuestion.SmallQuestionNum = sqn;
                                    sqn++;
                                }
                                else
                                {
                                    questionNum++;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                return false;
            }
            // True only when every objective area on the sides read passed its checks.
            return true;
        }

        /// <summary>
        /// 统计及判断题号，同时获取主观题数据
        /// </summary>
        public bool GetSubjectQuestionNumberWithCount(List<ObjectQuestionViewModel> objectQuestionAll)
        {
            // Must run after GetObjectQuestionNumberWithCount has added the objective numbers of
            // every sheet to be excluded, because objectQuestionAll is only read here. Subjective
            // numbers are merged within this sheet's SubjectQuestionList and are not compared with
            // other sheets' subjective numbers.
            try
            {

                #region 主观题题号
                // Cleared on every call, so only this sheet's subjective questions remain.
                SubjectQuestionList.Clear();
                //取第一张试卷正面主观题数据
                if (SubjectSignList[0] != null && SubjectSignList[0].Count != 0)
                {
                    foreach (SubjectViewModel sm in SubjectSignList[0])
                    {
                        int questionNum = int.Parse(sm.QuestionNum);
                        // One check against the shared list replaces the separate front and back
                        // checks used by GetQuestionNumber.
                        var result = from question in objectQuestionAll where question.QuestionNum == questionNum select question;
                        if (result != null && result.Count() != 0)
                        {
                            // The message includes ExamCurrentPageCount to identify which sheet
                            // failed.
                            MessageBox.Show("第" + templateFile.ExamCurrentPageCount + "张试卷的" + sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        SubjectQuestionItemViewModel item = new SubjectQuestionItemViewModel();
                        item.IsBack = false;
                        item.Rec.X = int.Parse(sm.MarkPointX);
                        item.Rec.Y = int.Parse(sm.MarkPointY);
                        item.Rec.Width = int.Parse(sm.MarkPointWidth);
                        item.Rec.Height = int.Parse(sm.MarkPointHeight);

                        // Areas sharing a number on this sheet are merged into one question, as in
                        // GetQuestionNumber.
                        var sameNumber = from p in SubjectQuestionList where p.QuestionNum == questionNum select p;

                        if (sameNumber != null && sameNumber.Count() != 0)
                        {
                            SubjectQuestionViewModel sq = sameNumber.ElementAt(0);
                            sq.ItemList.Add(item);
                        }
                        else
                        {
                            SubjectQuestionViewModel sq = new SubjectQuestionViewModel();
                            sq.QuestionNum = questionNum;
                            sq.ItemList.Add(item);
                            SubjectQuestionList.Add(sq);
                        }
                    }
                }
                //取第一张试卷背面主观题数据
                if (TemplateFile.PageCount == "2")
                {
                    // A two-page sheet still needs at least one back subjective area, even when it
                    // has back objective areas.
                    if (SubjectSignList[1] == null || SubjectSignList[1].Count == 0)
                    {
                        MessageBox.Show("第" + templateFile.ExamCurrentPageCount + "张试卷的背面主观题未定义");
                        return false;
                    }
                    foreach (SubjectViewModel sm in SubjectSignList[1])
                    {
                        int questionNum = int.Parse(sm.QuestionNum);
                        var result = from question in objectQuestionAll where question.QuestionNum == questionNum select question;
                        if (result != null && result.Count() != 0)
                        {
                            MessageBox.Show("第" + templateFile.ExamCurrentPageCount + "张试卷的" + sm.MarkPointName + "区域的题号与客观题重复");
                            return false;

                        }

                        SubjectQuestionItemViewModel item = new SubjectQuestionItemViewModel();
                        // IsBack true marks rectangles taken from the back image.
                        item.IsBack = true;
                        item.Rec.X = int.Parse(sm.MarkPointX);
                        item.Rec.Y = int.Parse(sm.MarkPointY);
                        item.Rec.Width = int.Parse(sm.MarkPointWidth);
                        item.Rec.Height = int.Parse(sm.MarkPointHeight);

                        var sameNumber = from p in SubjectQuestionList where p.QuestionNum == questionNum select p;

                        if (sameNumber != null && sameNumber.Count() != 0)
                        {
                            SubjectQuestionViewModel sq = sameNumber.ElementAt(0);
                            sq.ItemList.Add(item);
                        }
                        else
                        {
                            SubjectQuestionViewModel sq = new SubjectQuestionViewModel();
                            sq.QuestionNum = questionNum;
                            sq.ItemList.Add(item);
                            SubjectQuestionList.Add(sq);
                        }
                    }
                }
                #endregion                
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                // Exceptions from parsing or indexing are logged and turned into a false return.
                return false;
            }
            return true;
        }

        #endregion

        #region 防止定位点等区域超出边界

        /// <summary>
        /// 防止定位点等区域超出边界
        /// </summary>
        public bool CheckMarkSignBoundary()
        {
            // An area passes when left and top are not negative and its right and bottom edges
            // stay within the bitmap. An edge exactly on the width or height is accepted. For
            // example, on an image 2480 pixels wide, left 2400 with width 80 passes, but width 81
            // fails. The labeloriginal fields are in original image pixels, not screen units.
            try
            {
                // Every front-page check compares against this bitmap's size, so a missing front
                // image stops validation before any area is examined.
                if (pageImageSource[0] == null)
                {
                    MessageBox.Show("获取试卷正面图片失败，请导入图像后重试");
                    return false;
                }

                // Signature, violation and absence areas exist only on the front, so they are
                // checked against the front image alone.
                if (SignAreaSign != null)
                {
                    // The four edges are tested together. Any one out of range stops validation
                    // with a message naming the area.
                    if (SignAreaSign.labeloriginalleft < 0 || SignAreaSign.labeloriginaltop < 0
                        || (SignAreaSign.labeloriginalleft + SignAreaSign.labeloriginalwidth) > pageImageSource[0].Width
                        || (SignAreaSign.labeloriginaltop + SignAreaSign.labeloriginalheight) > pageImageSource[0].Height)
                    {                        
                        MessageBox.Show(SignAreaSign.MarkPointShowName + "的位置超出图像边界");
                        return false;
                    }
                }

                // The null test on the array only matters if it has been replaced by null. The
                // slot check covers a front with no anchors.
                if (AnchorSignList != null && AnchorSignList[0] != null)
                {
                    // Front anchors are compared with the front bitmap's size.
                    foreach (AnchorViewModel am in AnchorSignList[0])
                    {
                        if (am.labeloriginalleft < 0 || am.labeloriginaltop < 0
                        || (am.labeloriginalleft + am.labeloriginalwidth) > pageImageSource[0].Width
                        || (am.labeloriginaltop + am.labeloriginalheight) > pageImageSource[0].Height)
                        {
                            MessageBox.Show(am.MarkPointShowName + "的位置超出图像边界");
                            return false;
                        }
                    }
                }

                if (ViolationSign != null)
                {
                    if (ViolationSign.labeloriginalleft < 0 || ViolationSign.labeloriginaltop < 0
                        || (ViolationSign.labeloriginalleft + ViolationSign.labeloriginalwidth) > pageImageSource[0].Width
                        || (ViolationSign.labeloriginaltop + ViolationSign.labeloriginalheight) > pageImageSource[0].Height)
                    {
                        MessageBox.Show(ViolationSign.MarkPointShowName + "的位置超出图像边界");
                        return false;
                    }
                }

                if (LackTestSign != null)
                {
                    if (LackTestSign.labeloriginalleft < 0 || LackTestSign.labeloriginaltop < 0
                        || (LackTestSign.labeloriginalleft + LackTestSign.labeloriginalwidth) > pageImageSource[0].Width
                        || (LackTestSign.labeloriginaltop + LackTestSign.labeloriginalheight) > pageImageSource[0].Height)
                    {
                        MessageBox.Show(LackTestSign.MarkPointShowName + "的位置超出图像边界");
                        return false;
                    }
                }

                // Front objective areas are checked against the front bitmap. Their items are not
                // checked separately here.
                if (ObjectSignList != null && ObjectSignList[0] != null)
                {
                    foreach (ObjectViewModel item in ObjectSignList[0])
                    {
                        if (item.labeloriginalleft < 0 || item.labeloriginaltop < 0
                        || (item.labeloriginalleft + item.labeloriginalwidth) > pageImageSource[0].Width
                        || (item.labeloriginaltop + item.labeloriginalheight) > pageImageSource[0].Height)
                        {
                            MessageBox.Show(item.MarkPointShowName + "的位置超出图像边界");
                            return false;
                        }
                    }
                }

                // Front subjective areas are checked against the front bitmap.
                if (SubjectSignList != null && SubjectSignList[0] != null)
                {
                    foreach (SubjectViewModel item in SubjectSignList[0])
                    {
                        if (item.labeloriginalleft < 0 || item.labeloriginaltop < 0
                        || (item.labeloriginalleft + item.labeloriginalwidth) > pageImageSource[0].Width
                        || (item.labeloriginaltop + item.labeloriginalheight) > pageImageSource[0].Height)
                        {
                            MessageBox.Show(item.MarkPointShowName + "的位置超出图像边界");
                            return false;
                        }
                    }
                }

                // The back side is validated only when the template declares two pages. The back
                // image is then required.
                if (templateFile.PageCount == "2")
                {
                    if (pageImageSource[1] == null)
                    {
                        MessageBox.Show("获取试卷背面图片失败，请导入图像后重试");
                        return false;
                    }

                    // Back anchors are compared with the back bitmap, which may differ in size
                    // from the front one.
                    if (AnchorSignList != null && AnchorSignList[1] != null)
                    {
                        foreach (AnchorViewModel am in AnchorSignList[1])
                        {
                            if (am.labeloriginalleft < 0 || am.labeloriginaltop < 0
                            || (am.labeloriginalleft + am.labeloriginalwidth) > pageImageSource[1].Width
                            || (am.labeloriginaltop + am.labeloriginalheight) > pageImageSource[1].Height)
                            {
                                MessageBox.Show(am.MarkPointShowName + "的位置超出图像边界");
                                return false;
                            }
                        }
                    }                    

                    // Back objective areas are bounded by the back bitmap.
                    if (ObjectSignList != null && ObjectSignList[1] != null)
                    {
                        foreach (ObjectViewModel item in ObjectSignList[1])
                        {
                            if (item.labeloriginalleft < 0 || item.labeloriginaltop < 0
                            || (item.labeloriginalleft + item.labeloriginalwidth) > pageImageSource[1].Width
                            || (item.labeloriginaltop + item.labeloriginalheight) > pageImageSource[1].Height)
                            {
                                MessageBox.Show(item.MarkPointShowName + "的位置超出图像边界");
                                return false;
                            }
                        }
                    }

                    // Back subjective areas are bounded by the back bitmap.
                    if (SubjectSignList != null && SubjectSignList[1] != null)
                    {
                        foreach (SubjectViewModel item in SubjectSignList[1])
                        {
                            if (item.labeloriginalleft < 0 || item.labeloriginaltop < 0
                            || (item.labeloriginalleft + item.labeloriginalwidth) > pageImageSource[1].Width
                            || (item.labeloriginaltop + item.labeloriginalheight) > pageImageSource[1].Height)
                            {
                                MessageBox.Show(item.MarkPointShowName + "的位置超出图像边界");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the checks is logged and treated as a failed validation.
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                return false;
            }

            // Reached only when every checked area fits inside its side's image.
            return true;
        }

        /// <summary>
        /// 实现大小改变后自动改变定位点的大小及位置
        /// </summary>
        public void UpdateAllSignPointPositionAndWH(double oldscale, double newscale)
        {
            // Only newscale is used. Each label is recomputed from its original-pixel fields, so
            // the result does not depend on oldscale or on earlier scaling, and applying the same
            // scale twice gives the same layout.
            if (AdmissionSignList != null && AdmissionSignList.Count != 0)
            {
                foreach (AdmissionViewModel ad in AdmissionSignList)
                {
                    // Parents and their items are scaled independently, each from its own original
                    // fields.
                    SetLabelPositionAndWH(ad, newscale);
                    if (ad.AdmissionItemList != null && ad.AdmissionItemList.Count != 0)
                    {
                        foreach (AdmissionItemViewModel adi in ad.AdmissionItemList)
                        {
                            SetLabelPositionAndWH(adi, newscale);
                        }
                    }
                }
            }

            // Anchors on both sides are rescaled, including the side not currently shown.
            if (AnchorSignList != null && AnchorSignList.Length != 0)
            {
                // Each page's anchor list is enumerated; a slot with no list yet is skipped.
                foreach (var item in AnchorSignList.Where(item => item != null))
                {
                    foreach (AnchorViewModel am in item)
                    {
                        SetLabelPositionAndWH(am, newscale);
                    }
                }                
            }

            // The front-only markers are reached through their one-element lists rather than
            // through the LackTestSign, ViolationSign and SignAreaSign properties.
            if (LackTestSignList != null && LackTestSignList.Count != 0)
            {
                foreach (LackTestViewModel lm in LackTestSignList)
                {
                    SetLabelPositionAndWH(lm, newscale);
                }
            }

            // SelectMany flattens both sides' objective lists into one sequence of areas.
            if (ObjectSignList != null && ObjectSignList.Length != 0)
            {
                // Each page's objective list is enumerated; a slot with no list yet is skipped.
                foreach (ObjectViewModel om in ObjectSignList.Where(item => item != null).SelectMany(item => item))
                {
                    SetLabelPositionAndWH(om, newscale);

                    // Objective items carry their own original coordinates and labels, so each is
                    // scaled separately.
                    if (om.ObjectItemList != null && om.ObjectItemList.Count != 0)
                    {
                        foreach (ObjectItemViewModel oi in om.ObjectItemList)
                        {
                            SetLabelPositionAndWH(oi, newscale);
                        }
                    }
                }
            }

            // Reached through the mirror list, as with the absence-warning marker.
            if (SignAreaSignList != null && SignAreaSignList.Count != 0)
            {
                foreach (SignAreaViewModel sa in SignAreaSignList)
                {
                    SetLabelPositionAndWH(sa, newscale);
                }
            }

            // Subjective areas on both sides are rescaled.
            if (SubjectSignList != null && SubjectSignList.Length != 0)
            {
                // Each page's subjective list is enumerated; a slot with no list yet is skipped.
                foreach (var item in SubjectSignList.Where(item => item != null))
                {
                    foreach (SubjectViewModel sm in item)
                    {
                        SetLabelPositionAndWH(sm, newscale);
                    }
                }
            }
            // The violation marker is handled through its mirror list like the other single-area
            // markers.
            if (ViolationSignList != null && ViolationSignList.Count != 0)
            {
                foreach (ViolationViewModel am in ViolationSignList)
                {
                    SetLabelPositionAndWH(am, newscale);
                }
            }
        }

        /// <summary>
        /// Maps original image coordinates to screen coordinates. For example, with an original
        /// left of 200, a width of 60 and a scale of 0.5, the label gets Margin.Left 100 and Width
        /// 30. Markers without a label are skipped.
        /// </summary>
        public void SetLabelPositionAndWH(MarkPointViewModel markpoint, double newscale)
        {
            // A marker with no LabelControl is left unchanged.
            if (markpoint != null && markpoint.LabelControl != null)
            {
                // Width and height use the same factor as the margin below, so each rectangle
                // keeps its shape and its position relative to the image.
                markpoint.LabelControl.Width = markpoint.labeloriginalwidth * newscale;
                markpoint.LabelControl.Height = markpoint.labeloriginalheight * newscale;

                // Margin is a struct, so it is copied, edited, and then assigned back as a whole.
                // Editing it in place would not reach the control.
                var margin = markpoint.LabelControl.Margin;
                // Only Left and Top are rescaled. Right and Bottom keep whatever the copied margin
                // already held.
                margin.Left = markpoint.labeloriginalleft * newscale;
                margin.Top = markpoint.labeloriginaltop * newscale;

                markpoint.LabelControl.Margin = margin;
            }
        }
        #endregion

    }

}
