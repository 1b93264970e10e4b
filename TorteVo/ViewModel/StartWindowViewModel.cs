/*
 * Holds the data the start window binds to: a numbered list of exam view models, two ExamItem
 * arrays, the new-exam choices and a title. The constructor sets the title, starts both arrays
 * empty and loads NewExam from an XML file. InitData then fills ExamInfoList from a server
 * response.
 */
using GalaSoft.MvvmLight;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;
using TorteVo.Core.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CoreConfig = TorteVo.Core.Config;

namespace TorteVo.ViewModel {
    public class StartWindowViewModel:ViewModelBase {
        private ObservableCollection<ExamInfoViewModel> examInfoList = new ObservableCollection<ExamInfoViewModel>();
        private ExamItem[] groupSystem;
        private ExamItem[] testAnalysis;
        private string appShowName = "";
        private TorteVo.Core.Data.ExamNew newExam;

        /// <summary>
        /// Assigning a new collection raises a notification here, while items added to the existing
        /// one are announced by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ExamInfoViewModel> ExamInfoList {
            get { return examInfoList; }
            set {
                examInfoList = value;
                RaisePropertyChanged("ExamInfoList");
            }
        }
        public ExamItem[] GroupSystem
        {
            get { return groupSystem; }
            set {
                groupSystem = value;
                RaisePropertyChanged("GroupSystem");
            }
        }

        public ExamItem[] TestAnalysis
        {
            get { return testAnalysis; }
            set
            {
                testAnalysis = value;
                RaisePropertyChanged("TestAnalysis");
            }
        }

        public ExamNew NewExam {
            get { return newExam; }
            set {
                newExam = value;
                RaisePropertyChanged("NewExam");
            }
        }


        public StartWindowViewModel() 
        {
            appShowName = "阅卷系统客户端" + CoreConfig.MainConstantConfig.Version;
            // No server call lists the exams of the paper system or of the item analysis, so both
            // sources are empty; the choices of a new exam come from NewExam.xml beside the exe.
            groupSystem = new ExamItem[0];
            testAnalysis = new ExamItem[0];
            // The path is built from the application's base directory, so loading does not depend
            // on the process's current working directory.
            XmlSerializerHelper<ExamNew>.DeSerialize(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NewExam.xml"), out newExam);
        }

        /// <summary>
        /// Returns false only for a null json; a json whose ExamItems is null still returns true
        /// and adds nothing. Rows are appended, not replaced, and numbering restarts at 1 on each
        /// call, so for three items the rows get 1, 2 and 3, and a second call adds another 1, 2
        /// and 3 after them.
        /// </summary>
        public bool InitData(ExamJson json) 
        {
            if (json != null)
            {

                if (json.ExamItems != null) {
                    int i = 1;
                    ExamInfoViewModel examModel;
                    foreach (var item in json.ExamItems)
                    {
                        examModel = new ExamInfoViewModel(i, item);
                        ExamInfoList.Add(examModel);
                        i++;
                    }
                }
              
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Has no setter and raises no notification, since the title is fixed once the constructor
        /// has run.
        /// </summary>
        public string AppShowName
        {
            get
            {
                return appShowName;
            }
        }

    }
}
