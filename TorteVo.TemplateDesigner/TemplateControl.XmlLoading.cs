/*
 * Reads template XML files into the designer's view models and brings the designer's UI back in
 * line with the loaded template. The button handler picks a file, clears the page, calls
 * LoadXmlDocument, then resets the marking tools and the fill-direction box whether or not the
 * load worked. LoadXmlDocument reads the root's TemplateConfig, Page1 and Page2 children into one
 * view model and rebinds the sign lists. LoadAllXmlDocument reads TemplateConfig into a standalone
 * IdentifyTemplate and passes it to GetExamPageConfig, which builds a view model per ExamPage and
 * copies the shared fields into each. Both loaders catch any exception, log it, show it and return
 * false.
 */
using TorteVo.Core;
using TorteVo.Core.Common;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.TemplateDesigner.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Xml;
using System.Windows.Automation.Peers;
using AForge.Imaging;
using Winform = System.Windows.Forms;
using TorteVo.TemplateDesigner.UserControls;
namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// TemplateControl.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateControl : UserControl
    {
        //模板中心加载模板
        private void btnLoadXml_Click(object sender, RoutedEventArgs e)
        {         
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so picking a file does not change the base for relative paths.
            System.Windows.Forms.OpenFileDialog openFileDialog;
            openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "xml files (*.xml)|*.xml";
            openFileDialog.RestoreDirectory = true;
            // When the user cancels the dialog nothing else in this handler runs, so the current
            // template stays untouched.
            TemplateControlViewModel vm = this.DataContext as TemplateControlViewModel;
            if (openFileDialog.ShowDialog() == Winform.DialogResult.OK)
            {
                // Clearing happens only after OK and before loading, so data from the previous
                // template does not mix into the new one.
                this.PageAllDataClear();
                // Takes everything after the last backslash: for "D:\tpl\exam.xml" LastIndexOf
                // gives 6 and the name is "exam.xml". With no backslash LastIndexOf returns -1,
                // the start index becomes 0 and the whole string is kept.
                string ldTemplateName = openFileDialog.FileName.Substring(openFileDialog.FileName.LastIndexOf(@"\") + 1);  //获取文件名，不带路径
                string ldTemplatePath = openFileDialog.FileName;
                if (this.LoadXmlDocument(vm, ldTemplateName, ldTemplatePath))
                {
                    // Shown only on success; on failure LoadXmlDocument has already shown the
                    // exception text.
                    System.Windows.MessageBox.Show("导入完成"); 
                }
                
                // This reset runs whether or not the load succeeded, so after any import attempt
                // no label is selected and every marking toggle is off.
                vm.CurrentLabel = null;
                vm.CurrentWorkState = TemplateControlViewModel.WorkState.Default;
                vm.CurrentMarkPointType = TemplateControlViewModel.MarkPointType.Default;
                btnAnchorPoint.IsChecked = false;
                btnLackTest.IsChecked = false;
                btnViolation.IsChecked = false;
                btnAdmission.IsChecked = false;
                btnObject.IsChecked = false;
                btnSubject.IsChecked = false;
                this.Cursor = Cursors.Arrow;
                // Marked dirty after every import attempt, including a failed one.
                vm.IsDirty = true;
                //根据导入模板确定当前题签填充方向
                if (vm.TemplateFile.ItemDirect == "纵向")
                {
                    // Only the exact text "纵向" selects index 1; any other text, empty or null,
                    // selects index 0.
                    cbxItemDirect.SelectedIndex = 1;
                }
                else
                {
                    cbxItemDirect.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// 导入模板
        /// </summary>
        /// <returns></returns>
        private bool LoadXmlDocument(TemplateControlViewModel vm, string ldTemplateName, string ldTemplatePath)
        {
            // Any exception below, whether from file access, malformed XML or a missing required
            // node, ends in the catch with a false result. Properties assigned before the failure
            // are not rolled back.
            try
            {
                imagezoomctrl.Restore();
                // These values from the dialog are overwritten by GetTemplateConfig when the file
                // has a TemplateConfig element, because that method reads TemplateName and
                // TemplatePath from the XML itself. They remain only if that element is absent.
                vm.TemplateFile.TemplateName = ldTemplateName;
                vm.TemplateFile.TemplatePath = ldTemplatePath;
                XmlDocument xmlDoc = new XmlDocument();
                XmlReaderSettings xs = new XmlReaderSettings();
                // Skipping comments matters because the loop below casts every child of root to
                // XmlElement, and a comment node there would throw InvalidCastException.
                // Whitespace between elements is dropped by XmlDocument's default whitespace
                // handling, so indented files load as well.
                xs.IgnoreComments = true;                                      //忽略xml注释
                using (XmlReader xmlReader = XmlReader.Create(ldTemplatePath, xs))
                {
                    xmlDoc.Load(xmlReader);
                }
                // SelectSingleNode returns null when the document element is not named root. The
                // next line then throws, and the catch turns that into a false result.
                XmlNode root = xmlDoc.SelectSingleNode("root");
                XmlNodeList nodeList = root.ChildNodes;
                // Children are handled in document order and unknown names are skipped. A repeated
                // TemplateConfig overwrites the fields set by an earlier one.
                foreach (XmlElement xmlElement in nodeList)
                {
                    switch (xmlElement.Name)
                    {
                        case "TemplateConfig":
                            this.GetTemplateConfig(xmlElement, vm);
                            break;
                        case "Page1":
                            this.GetPage1Config(xmlElement, vm);
                            break;
                        case "Page2":
                            this.GetPage2Config(xmlElement, vm);
                            break;
                        default:
                            break;
                    }
                }
                //绑定显示锚点列表、考试科目列表、监考教师科目列表、老师违规情况列表、缺考生特征列表
                vm.AnchorListVisibility = Visibility.Visible;
                // Setting a dependency property to the reference it already holds raises no
                // change, so the list would not rebuild. Clearing it to null first makes each
                // ListBox re-read the collection the parsers just filled.
                lbxAnchorList.ItemsSource = null;
                lbxAnchorList.ItemsSource = vm.CurrentAnchorSignList;

                //绑定考试科目列表
                vm.AdmissionListVisibility = Visibility.Visible;
                lbxAdmissionList.ItemsSource = null;
                lbxAdmissionList.ItemsSource = vm.AdmissionSignList;   
          
                //绑定监考教师科目列表
                lbxSignAreaSignList.ItemsSource = null;                    
                lbxSignAreaSignList.ItemsSource = vm.SignAreaSignList;

                lbxLackTestList.ItemsSource = null;
                lbxLackTestList.ItemsSource = vm.LackTestSignList;
                lbxViolationList.ItemsSource = null;
                lbxViolationList.ItemsSource = vm.ViolationSignList;

                vm.ObjectListVisibility = Visibility.Visible;               
                lbxObjectList.ItemsSource = null;
                lbxObjectList.ItemsSource = vm.CurrentObjectSignList;

                vm.SubjectListVisibility = Visibility.Visible;
                lbxSubjectList.ItemsSource = null;
                lbxSubjectList.ItemsSource = vm.CurrentSubjectSignList;          
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes both to the log and to the
                // message box.
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 综合考试 - 导入模板
        /// </summary>
        /// <returns></returns>
        private bool LoadAllXmlDocument(string ldTemplateName, string ldTemplatePath, MainWindowViewModel mainVM)
        {
            try
            {
                // Unlike LoadXmlDocument, this neither clears existing data nor rebinds any list;
                // each ExamPage adds new view models through mainVM.
                imagezoomctrl.Restore();
                XmlDocument xmlDoc = new XmlDocument();
                XmlReaderSettings xs = new XmlReaderSettings();
                xs.IgnoreComments = true;                                      //忽略xml注释
                using (XmlReader xmlReader = XmlReader.Create(ldTemplatePath, xs))
                {
                    xmlDoc.Load(xmlReader);
                }

                //创建 - 试卷类      
                IdentifyTemplate templateFile = new IdentifyTemplate();
                // The blank IdentifyTemplate created above is only a fallback, because
                // GetTemplateFile replaces it with a new instance. Element order therefore
                // matters: if ExamPageConfig comes before TemplateConfig, its pages copy the
                // defaults of that blank object.
                XmlNode root = xmlDoc.SelectSingleNode("root");
                XmlNodeList nodeList = root.ChildNodes;
                foreach (XmlElement xmlElement in nodeList)
                {
                    switch (xmlElement.Name)
                    {
                        case "TemplateConfig":                          //获取 - 试卷模板字段
                            this.GetTemplateFile(xmlElement, out templateFile);
                            break;
                        case "ExamPageConfig":                         //获取 - 试卷页字段
                            this.GetExamPageConfig(xmlElement, templateFile, mainVM);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Template_Log", "模板功能出错, 原因如下：" + ex.ToString());
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }
     
        /// <summary>
        /// 读取模板文件中 - 模板文件的字段
        /// </summary>
        /// <param name="node"></param>
        /// <param name="vm"></param>
        public void GetTemplateConfig(XmlElement node, TemplateControlViewModel vm)
        {
            //字段
            bool myvalue = false;               //存储解析字段
            // TemplateName, TemplatePath and AdmissionCount are required. If one is missing,
            // SelectSingleNode returns null, InnerText throws and the load aborts. The other
            // fields are optional and keep their current values when absent.
            vm.TemplateFile.TemplateName = node.SelectSingleNode("TemplateName").InnerText;
            vm.TemplateFile.TemplatePath = node.SelectSingleNode("TemplatePath").InnerText;
            XmlNode xNode;
            xNode = node.SelectSingleNode("IsAutoAnchor");
            if (xNode != null) 
            {
                // bool.TryParse accepts "true" or "false" in any letter case with surrounding
                // whitespace, so " True " gives true, while "1" or "yes" fails and leaves the
                // property unchanged. myvalue is reused for every field, but a property is
                // assigned only after a successful parse.
                if (bool.TryParse(xNode.InnerText, out myvalue))
                vm.TemplateFile.IsAutoAnchor = myvalue;                    
            }
            xNode = node.SelectSingleNode("IsNoAdmission");
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                vm.TemplateFile.IsNoAdmission = myvalue;
            }
            xNode = node.SelectSingleNode("IsVerticalBarCode");
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                vm.TemplateFile.IsVerticalBarCode = myvalue;
            }
            xNode = node.SelectSingleNode("IsNotBarCode");    //是否有条形码字段往后                   
            if (xNode != null)  
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    vm.TemplateFile.IsNotBarCode = myvalue;  
            }
            xNode = node.SelectSingleNode("IsFromCompositionExam");        //扫描试卷是否来源于交互式阅卷
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    vm.TemplateFile.IsFromCompositionExam = myvalue;
            }
            xNode = node.SelectSingleNode("IsExamPageHorizontal");  //试卷页横竖排列
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    vm.TemplateFile.IsExamPageHorizontal = myvalue;
            }
            xNode = node.SelectSingleNode("ItemDirect");            //题签填充方向
            if (xNode != null)
                vm.TemplateFile.ItemDirect = xNode.InnerText;
            // PageCount and ItemDirect are stored as raw strings, and their form is not checked.
            xNode = node.SelectSingleNode("PageCount");
            if (xNode != null)
                vm.TemplateFile.PageCount = xNode.InnerText;
            // The AdmissionCount element fills AdmissionNumCount.
            vm.TemplateFile.AdmissionNumCount = node.SelectSingleNode("AdmissionCount").InnerText;    
        }

        /// <summary>
        /// 根据模板文件 - 获取信息字段
        /// </summary>
        /// <param name="node"></param>
        public void GetTemplateFile(XmlElement node, out IdentifyTemplate templateFile)
        {
            // A fresh object is always built, so the caller's earlier instance is discarded.
            // Fields whose element is absent keep IdentifyTemplate's defaults.
            templateFile = new IdentifyTemplate();
            bool myvalue = false;
            templateFile.TemplateName = node.SelectSingleNode("TemplateName").InnerText;
            templateFile.TemplatePath = node.SelectSingleNode("TemplatePath").InnerText;
            XmlNode xNode;
            xNode = node.SelectSingleNode("IsAutoAnchor");
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    templateFile.IsAutoAnchor = myvalue;
            }
            xNode = node.SelectSingleNode("IsFromCompositionExam");
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    templateFile.IsFromCompositionExam = myvalue;
            }
            xNode = node.SelectSingleNode("IsNotBarCode");        //是否检测不到条码
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    templateFile.IsNotBarCode = myvalue;
            }
            xNode = node.SelectSingleNode("IsExamPageHorizontal");  //试卷页横竖排列
            if (xNode != null)
            {
                if (bool.TryParse(xNode.InnerText, out myvalue))
                    templateFile.IsExamPageHorizontal = myvalue;
            }
            xNode = node.SelectSingleNode("ItemDirect");            //题签填充方向
            if (xNode != null)
                templateFile.ItemDirect = xNode.InnerText;
            // AdmissionCount is required here, as in GetTemplateConfig. IsNoAdmission and
            // IsVerticalBarCode are not read at this level; GetExamPageConfig takes them from each
            // ExamPage's attributes instead.
            templateFile.AdmissionNumCount = node.SelectSingleNode("AdmissionCount").InnerText;
            // ExamPageCount is only stored as text and later copied into each page; it does not
            // limit how many ExamPage elements are read.
            xNode = node.SelectSingleNode("ExamPageCount");           //和综合考试分割的总页数
            if (xNode != null)
                templateFile.ExamPageCount = xNode.InnerText;
        }
        /// <summary>
        /// 根据模板文件 - 获取试卷页字段
        /// </summary>
        /// <param name="parentNode"></param>
        public void GetExamPageConfig(XmlElement parentNode, IdentifyTemplate templateFile, MainWindowViewModel mainVM)
        {
            // Only ExamPage children produce pages; anything else under ExamPageConfig is skipped.
            XmlNodeList nodeList = parentNode.ChildNodes;
            foreach (var item in nodeList)
            {
                // Every child is cast to XmlElement. Comments were ignored and whitespace dropped
                // at load, but a text node here would still throw.
                XmlElement node = (XmlElement)item;
                switch (node.Name)
                {
                    case "ExamPage":
                        // Each ExamPage element produces its own view model, added to
                        // TemplateControlVMList in document order. For example, three ExamPage
                        // elements give three entries, whatever ExamPageCount says.
                        // Both page grids and every per-page list are set before parsing starts,
                        // because GetPage1ConfigNoLabel and GetPage2ConfigNoLabel fill slots 0 and
                        // 1 of these arrays.
                        TemplateControlViewModel vm = AddExamPage(mainVM);
                        // The shared settings are copied field by field from templateFile into
                        // this page's TemplateFile. IsNoAdmission and IsVerticalBarCode are taken
                        // per page below.
                        vm.TemplateFile.TemplateName = templateFile.TemplateName;
                        vm.TemplateFile.TemplatePath = templateFile.TemplatePath;
                        vm.TemplateFile.IsAutoAnchor = templateFile.IsAutoAnchor;
                        vm.TemplateFile.IsFromCompositionExam = templateFile.IsFromCompositionExam;
                        vm.TemplateFile.IsNotBarCode = templateFile.IsNotBarCode;
                        vm.TemplateFile.IsExamPageHorizontal = templateFile.IsExamPageHorizontal;
                        vm.TemplateFile.ItemDirect = templateFile.ItemDirect;
                        vm.TemplateFile.AdmissionNumCount = templateFile.AdmissionNumCount;               
                        vm.TemplateFile.ExamPageCount = templateFile.ExamPageCount;//和综合考试分割的总页数
                        // GetAttribute returns an empty string for a missing attribute, so a page
                        // without PageCount or ExamCurrentPageCount stores "".
                        vm.TemplateFile.PageCount = node.GetAttribute("PageCount");
                        vm.TemplateFile.ExamCurrentPageCount = node.GetAttribute("ExamCurrentPageCount");
                        //试卷页区分含不含准考证                      
                        bool myvalue = false;               //存储解析字段
                        // A missing attribute comes back as an empty string, which TryParse
                        // rejects, so the property keeps its current value.
                        if (node.GetAttribute("IsNoAdmission") != null)
                        {
                            if (bool.TryParse(node.GetAttribute("IsNoAdmission"), out myvalue))
                                vm.TemplateFile.IsNoAdmission = myvalue;
                        }
                        if (node.GetAttribute("IsVerticalBarCode") != null)
                        {
                            if (bool.TryParse(node.GetAttribute("IsVerticalBarCode"), out myvalue))
                                vm.TemplateFile.IsVerticalBarCode = myvalue;
                        }
                        
                        // Page1 and Page2 children go to the NoLabel parsers in document order,
                        // and any other children are ignored. Each child is again cast to
                        // XmlElement.
                        foreach (var pageItem in node.ChildNodes)
                        {
                            XmlElement pageNode = (XmlElement)pageItem;
                            switch (pageNode.Name)
                            {
                                case "Page1":
                                    this.GetPage1ConfigNoLabel(pageNode, vm);
                                    break;
                                case "Page2":
                                    this.GetPage2ConfigNoLabel(pageNode, vm);
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
