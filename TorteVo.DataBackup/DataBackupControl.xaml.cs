/*
 * Lists exam-data backups in a DataGrid and lets the user create a backup, create an automatic
 * one, restore, copy elsewhere, delete, clear all and edit a record's description. InitData must
 * run first: it stores the main view model and loads the stored records through
 * BackupManager.ReadBackupList into backupViewModelList, which is the grid's ItemsSource. Each
 * long-running action validates the selection and checks whether any discipline is marked
 * Isworking. It then shows the busy indicator, disables hit testing and runs BackupManager work on
 * a new thread. Dispatcher.Invoke brings control back to re-enable the control, update the list
 * and report the result. After any change the whole list is rebuilt into BackupExamData objects
 * through copyDataToDataSource and handed to SaveBackupList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Threading;
using TorteVo.Core.ViewModel;
using TorteVo.History;
using TorteVo.Core.Data;
using TorteVo.DataBackup.ViewModel;

namespace TorteVo.DataBackup
{
    /// <summary>
    /// DataBackupControl.xaml 的交互逻辑
    /// </summary>
    public partial class DataBackupControl : UserControl
    {
        #region  变量

        /// <summary>
        /// MainWindow的ViewModel
        /// </summary>
        public MainWindowViewModel MainVM;
        /// <summary>
        /// 数据备份视图模型
        /// </summary>
        private List<DataBackupViewModel> backupViewModelList = new List<DataBackupViewModel>();

        /// <summary>
        /// 备份数据清单
        /// </summary>
        public List<DataBackupViewModel> BackupViewModelList
        {
            get { return backupViewModelList; }
            // Replacing the list here does not rebind dgBackupList; the grid keeps whichever list
            // a handler last assigned to ItemsSource.
            set { backupViewModelList = value; }
        }

        #endregion

        #region  初始化

        /// <summary>
        /// 数据备份控制类构造函数
        /// </summary>
        public DataBackupControl()
        {
            // Creates dgBackupList and busyIndicator from the XAML, which InitData and every
            // handler use.
            InitializeComponent();
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="mainVM"></param>
        public void InitData(MainWindowViewModel mainVM)
        {
            // The backup, auto-backup, restore and clear handlers read MainVM.DetailGradeInfoList
            // directly, so InitData must be called before those buttons are used.
            MainVM = mainVM;
            //清空现有清单
            backupViewModelList.Clear();
            //读取考试备份数据清单，返回读取结果，并将数据放置在备份数据清单中。
            BackupManager bgr = new BackupManager();
            // Records are loaded only if the read reports success and both backupData and its
            // ExamDatas are non-null; otherwise the grid is bound to an empty list.
            BackupData backupData;
            //读取备份信息，写入backupViewModelList
            if (bgr.ReadBackupList(out backupData) && backupData != null && backupData.ExamDatas != null)
            {
                //依次写入备份数据清单待用户查看
                for (int i = 0; i < backupData.ExamDatas.Count; i++)
                {
                    // Numbers are 1-based positions in the stored list, so the third stored record
                    // is shown as 3.
                    DataBackupViewModel backupVM = new DataBackupViewModel(i + 1, backupData.ExamDatas[i]);
                    backupViewModelList.Add(backupVM);
                }
            }

            // Assigning ItemsSource here binds the freshly filled list even if it was already
            // bound, so a repeated InitData call shows the reloaded records.
            dgBackupList.ItemsSource = backupViewModelList;
        }

        #endregion

        #region  附属功能

        /// <summary> 
        /// 备份按钮
        /// </summary> 
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            //获得本适应现考试各试卷的试卷编号
            List<string> paperIDList = new List<string>();
            // Collects the PaperID of every discipline in every grade, in order and without
            // removing duplicates. The first discipline with Isworking set aborts the backup
            // before the folder dialog opens.
            if (MainVM.DetailGradeInfoList != null && MainVM.DetailGradeInfoList.Count != 0)
            {
                foreach (DetailGradeInfo dgi in MainVM.DetailGradeInfoList)
                {
                    if (dgi.DetailDisciplineInfoList != null && dgi.DetailDisciplineInfoList.Count != 0)
                    {
                        foreach (DetailDisciplineInfo ddi in dgi.DetailDisciplineInfoList)
                        {
                            if (ddi.Isworking)
                            {
                                MessageBox.Show("检测到试卷扫描模块正在使用考试数据，请先停止相关工作");
                                return;
                            }
                            paperIDList.Add(ddi.PaperID);
                        }
                    }
                }
            }

            //使用folderDialog获得选中的路径
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // Only an OK result continues; cancelling the dialog changes nothing.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Rejects a folder already used by a listed backup. This is a plain string
                // comparison, so the same folder written with different letter case is not caught.
                if (backupViewModelList.Where(path => path.SavePath == fbd.SelectedPath).Count() !=0 )
                {
                    MessageBox.Show("该路径已存在备份文件，请更换路径");
                    return;
                }

                // A non-empty existing folder needs confirmation. A folder that does not exist
                // yet, or an empty one, skips the prompt.
                if (Directory.Exists(fbd.SelectedPath))
                {
                    if ((Directory.GetFiles(fbd.SelectedPath) != null && Directory.GetFiles(fbd.SelectedPath).Length != 0) ||
                        (Directory.GetDirectories(fbd.SelectedPath) != null && Directory.GetDirectories(fbd.SelectedPath).Length != 0))
                    {
                        if (MessageBox.Show("该路径下已存在文件，备份会覆盖此路径下的同名文件夹，是否继续", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            return;
                    }
                }

                // The busy indicator and disabled hit testing block further clicks until the
                // Dispatcher callback below restores them.
                busyIndicator.BusyContent = "正在备份数据，请稍后...";
                busyIndicator.IsBusy = true;
                this.IsHitTestVisible = false;

                // Set by the worker thread and read only in the Dispatcher callback that runs
                // after the work.
                bool isSuccess = false;
                // The worker builds the new record, drops paper IDs that have no data, copies the
                // data and then rewrites the record list.
                Thread thread = new Thread(() =>
                {  
                    //保存备份文件到文件夹
                    BackupExamData beData = new BackupExamData();
                    beData.ExamId = MainWindowViewModel.ExamID;
                    beData.BackupTime = DateTime.Now.ToString();
                    beData.SavePath = fbd.SelectedPath;
                    //通过与History所包含文件比较，将实际存在的文件列入
                    BackupManager bgr = new BackupManager();
                    // Walks backwards so RemoveAt does not skip entries. For [A, B, C] with B
                    // missing: i=2 keeps C, i=1 removes B, i=0 keeps A, giving [A, C]. Going
                    // forward, C would slide into index 1 and be skipped.
                    if (paperIDList.Count != 0)
                        for (int i = paperIDList.Count - 1; i >= 0; i--)
                            if (!bgr.IsExistFile(MainWindowViewModel.ExamID, paperIDList[i]))
                                paperIDList.RemoveAt(i);
                    //对paperIDList进行修改即可，寄存完成之后再赋值给beData.PaperIDList
                    beData.PaperIDList = paperIDList;
                    // Numbered as the next position after the current records, e.g. 4 existing
                    // records give number 5. The record is not yet in backupViewModelList.
                    DataBackupViewModel dbVM = new DataBackupViewModel(backupViewModelList.Count + 1, beData);
                    try
                    {
                        // isSuccess first takes the result of copying the data. The list is
                        // rewritten only if that copy succeeded, and then isSuccess is replaced by
                        // the list-save result, so both must succeed.
                        if (isSuccess = bgr.SaveBackupData(MainWindowViewModel.ExamID, fbd.SelectedPath, paperIDList))
                        {
                            //将备份数据菜单写入BackupDataSet.xml
                            BackupData backupData = new BackupData();
                            backupData.ExamDatas = new List<BackupExamData>();
                            // Rebuilds the whole record list from the existing view models, then
                            // appends the new record at the end.
                            foreach (DataBackupViewModel backupVM in backupViewModelList)
                            {
                                BackupExamData bed = new BackupExamData();
                                copyDataToDataSource(backupVM, bed);
                                backupData.ExamDatas.Add(bed);
                            }
                            BackupExamData newbed = new BackupExamData();
                            copyDataToDataSource(dbVM, newbed);
                            backupData.ExamDatas.Add(newbed);
                            isSuccess = bgr.SaveBackupList(backupData);
                        }
                    }
                    finally
                    {
                        // Runs in finally so the control is re-enabled and a message is shown
                        // whether the worker finishes normally or throws.
                        Dispatcher.Invoke(new Action(() =>
                                {
                                    // GetSize is called before the success check, so it also runs
                                    // for a failed backup.
                                    dbVM.GetSize();
                                    busyIndicator.IsBusy = false;
                                    this.IsHitTestVisible = true;
                                    if (isSuccess)
                                    {
                                        // The new record joins the in-memory list only when both
                                        // the data copy and the list save succeeded.
                                        backupViewModelList.Add(dbVM);
                                        // Clearing and reassigning ItemsSource forces the grid to
                                        // re-read the List, which raises no change notifications
                                        // of its own.
                                        dgBackupList.ItemsSource = null;
                                        dgBackupList.ItemsSource = backupViewModelList;
                                        MessageBox.Show("备份完成");
                                    }
                                    else
                                    {
                                        MessageBox.Show("备份失败");
                                    }
                                }));
                    }
                });
                thread.Start();
            }
        }

        /// <summary>
        /// 将备份视图模型的数据复制到备份数据对象
        /// </summary>
        private void copyDataToDataSource(DataBackupViewModel dbVM, BackupExamData beData)
        {
            // Only these five fields are stored. The record's number and any size from GetSize are
            // not carried into BackupExamData.
            beData.BackupTime = dbVM.BackupTime;
            beData.Discription = dbVM.Discription;
            beData.ExamId = dbVM.ExamId;
            beData.SavePath = dbVM.SavePath;
            beData.PaperIDList = dbVM.PaperIDList;
        }

        /// <summary>
        /// 恢复按钮
        /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Restore needs exactly one selected row; an empty selection and a multiple selection
            // get different messages.
            if (dgBackupList.SelectedItem == null)
            {
                MessageBox.Show("请先从列表中选定要恢复的项目");
                return;
            }
            else if (dgBackupList.SelectedItems.Count != 1)
            {
                MessageBox.Show("恢复功能一次只能选择一条记录");
                return;
            }

            DataBackupViewModel dbVM = (dgBackupList.SelectedItem) as DataBackupViewModel;
            // The selection must be a DataBackupViewModel whose SavePath folder still exists.
            if (dbVM == null || (!Directory.Exists(dbVM.SavePath)))
            {
                MessageBox.Show("所选项目已失效");
                return;
            }

            //检测恢复目录中的备份文件是否存在
            List<string> paperList = new List<string>(Directory.GetDirectories(dbVM.SavePath));
            foreach (string PaperID in dbVM.PaperIDList)
            {
                // Takes the text after the last backslash as the folder name, e.g. D:\bak\P01
                // gives P01. Every paper ID of the record must match a subfolder name exactly. A
                // record with an empty PaperIDList passes this check.
                IEnumerable<string> filter = paperList.Where(path => path.Remove(0, path.LastIndexOf(@"\") + 1) == PaperID);
                if (filter == null || filter.Count() == 0)
                {
                    MessageBox.Show("所选项目中的部分目录已丢失，无法进行恢复");
                    return;
                }
            }

            //检测考试数据扫描模块是否正在工作
            if (MainVM.DetailGradeInfoList != null && MainVM.DetailGradeInfoList.Count != 0 &&
                MainWindowViewModel.ExamID == dbVM.ExamId)
            {
                // Scanning activity is checked only when the backup belongs to the current exam,
                // so restoring another exam's backup is not blocked by an active scan.
                foreach (DetailGradeInfo dgi in MainVM.DetailGradeInfoList)
                {
                    if (dgi.DetailDisciplineInfoList != null && dgi.DetailDisciplineInfoList.Count != 0)
                    {
                        foreach (DetailDisciplineInfo ddi in dgi.DetailDisciplineInfoList)
                        {
                            if (ddi.Isworking)
                            {
                                MessageBox.Show("检测到试卷扫描模块正在使用考试数据，请先停止相关工作");
                                return;
                            }
                        }
                    }
                }
            }

            //提示是否覆盖现有的数据库
            if (MessageBox.Show("现有的数据将全部被覆盖，确定恢复吗？", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                // Declining the overwrite prompt leaves everything untouched.
                return;
            }

            // Blocks further input while the worker thread restores the data.
            busyIndicator.BusyContent = "正在恢复数据，请稍后...";
            busyIndicator.IsBusy = true;
            this.IsHitTestVisible = false;

            bool isSuccess = false;
            Thread restoreData = new Thread(() =>
            {
                try
                {
                    BackupManager bgr = new BackupManager();
                    // The restore does not change the record list, so only the result message
                    // reflects it.
                    isSuccess = bgr.RestoreBackupData(dbVM.ExamId, dbVM.SavePath, dbVM.PaperIDList);
                }
                finally
                {
                    // Runs in finally so the busy state is cleared even if RestoreBackupData
                    // throws.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        busyIndicator.IsBusy = false;
                        this.IsHitTestVisible = true;
                        if (isSuccess)
                        {
                            MessageBox.Show("恢复数据成功");
                        }
                        else
                        {
                            MessageBox.Show("恢复数据失败");
                        }
                    }));
                }
            });
            restoreData.Start();
        }

        /// <summary>
        /// 备份另存
        /// </summary>
        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Save-as follows the same single-selection rule as restore.
            if (dgBackupList.SelectedItem == null)
            {
                MessageBox.Show("请先从列表中选定要另存的项目");
                return;
            }
            else if (dgBackupList.SelectedItems.Count != 1)
            {
                MessageBox.Show("另存功能一次只能选择一条记录");
                return;
            }

            DataBackupViewModel dbVM = (dgBackupList.SelectedItem) as DataBackupViewModel;
            // The source folder must still exist before a target is chosen.
            if (dbVM == null || (!Directory.Exists(dbVM.SavePath)))
            {
                MessageBox.Show("所选项目已失效");
                return;
            }

            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The target may not be the folder of any listed backup, using the same exact
                // string comparison as in btnBackup_Click.
                IEnumerable<DataBackupViewModel> backups = backupViewModelList.Where(path => path.SavePath == fbd.SelectedPath);
                if (backups != null && backups.Count() != 0)
                {
                    MessageBox.Show("该路径已存在备份文件，请更换路径");
                    return;
                }
                
                // Asks for confirmation only when the target exists and already contains files or
                // folders.
                if (Directory.Exists(fbd.SelectedPath))
                {
                    if ((Directory.GetFiles(fbd.SelectedPath) != null && Directory.GetFiles(fbd.SelectedPath).Length != 0) ||
                        (Directory.GetDirectories(fbd.SelectedPath) != null && Directory.GetDirectories(fbd.SelectedPath).Length != 0))
                    {
                        if (MessageBox.Show("该路径下已存在文件，另存会覆盖此路径下的所有同名文件夹，是否继续", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            return;
                    }
                }

                // Disables the control while the copy runs on a worker thread.
                busyIndicator.BusyContent = "正在另存数据，请稍后...";
                busyIndicator.IsBusy = true;
                this.IsHitTestVisible = false;

                bool isSuccess = false;
                Thread newThread = new Thread(() =>
                {
                    try
                    {
                        BackupManager bgr = new BackupManager();
                        // Copies from the record's folder to the chosen folder for the record's
                        // paper IDs. The copy is not added to backupViewModelList, so it does not
                        // appear in the grid.
                        isSuccess = bgr.SaveBackupdataPathToPath(dbVM.SavePath, fbd.SelectedPath, dbVM.PaperIDList);
                    }
                    finally
                    {
                        // Restores input and reports the copy result on the UI thread.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            busyIndicator.IsBusy = false;
                            this.IsHitTestVisible = true;
                            if (isSuccess)
                            {
                                MessageBox.Show("另存数据成功");
                            }
                            else
                            {
                                MessageBox.Show("另存数据失败");
                            }
                        }));
                    }
                });
                newThread.Start();
            }
        }

        /// <summary>
        /// 删除按钮
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            // Checks the grid's item count rather than backupViewModelList, since the grid is what
            // the user sees.
            if (dgBackupList == null || dgBackupList.Items.Count == 0)
            {
                MessageBox.Show("当前尚无备份记录");
                return;
            }
            else if (dgBackupList.SelectedItems == null || dgBackupList.SelectedItems.Count == 0)
            {
                MessageBox.Show("请先从列表中选定要删除的项目");
                return;
            }

            List<DataBackupViewModel> dbVMList = new List<DataBackupViewModel>();
            // Selected rows are copied into dbVMList before the worker starts, so the worker never
            // reads the grid's SelectedItems.
            foreach (Object o in dgBackupList.SelectedItems)
            {
                DataBackupViewModel dbVM = o as DataBackupViewModel;
                if (dbVM != null)
                {
                    dbVMList.Add(dbVM);
                }
            }

            // Confirmation comes after the selection is captured but before any work is done.
            if (MessageBox.Show("数据删除后将无法恢复，确定删除吗", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // Blocks input while the list is rewritten and the data deleted.
            busyIndicator.BusyContent = "正在删除数据，请稍后...";
            busyIndicator.IsBusy = true;
            this.IsHitTestVisible = false;

            bool isSuccess = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    BackupManager bgr = new BackupManager();
                    //重新写入BackupDataSet.xml
                    BackupData backupData = new BackupData();
                    backupData.ExamDatas = new List<BackupExamData>();
                    // Builds the list of records to keep: each record that does not equal (==) any
                    // selected one.
                    foreach (DataBackupViewModel backupVM in backupViewModelList)
                    {
                        IEnumerable<DataBackupViewModel> filter = dbVMList.Where(finditem => finditem == backupVM);
                        if (filter == null || filter.Count() == 0)
                        {
                            BackupExamData bed = new BackupExamData();
                            copyDataToDataSource(backupVM, bed);
                            backupData.ExamDatas.Add(bed);
                        }
                    }
                    // The shortened list is saved before any backup data is deleted. If the save
                    // fails, no data is removed and the in-memory list is unchanged, and the
                    // finally block still runs.
                    if (!bgr.SaveBackupList(backupData))
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            busyIndicator.IsBusy = false;
                            this.IsHitTestVisible = true;
                        }));

                        MessageBox.Show("储存备份列表失败");
                        return;
                    }

                    //写入成功则对backupViewModelList进行更新并刷新界面，同时删除备份数据
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Removal and deletion run on the UI thread. isSuccess is combined with
                        // &=, so every selected record is still processed after a failure, but one
                        // failure makes the whole result a failure, e.g. true & true & false gives
                        // false.
                        isSuccess = true;
                        foreach (DataBackupViewModel dbVM in dbVMList)
                        {
                            backupViewModelList.Remove(dbVM);
                            isSuccess &= bgr.DeleteBackupData(dbVM.SavePath, dbVM.PaperIDList);
                        }
                        // Rebinds so the grid drops the removed rows.
                        dgBackupList.ItemsSource = null;
                        dgBackupList.ItemsSource = backupViewModelList;
                    }));
                }
                finally
                {
                    // Runs after both the success path and the early return above.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        busyIndicator.IsBusy = false;
                        this.IsHitTestVisible = true;
                        if (isSuccess)
                        {
                            MessageBox.Show("删除数据成功");
                        }
                        else
                        {
                            MessageBox.Show("删除数据失败");
                        }
                    }));
                }
            });
            thread.Start();
        }

        /// <summary>
        /// 添加自动备份按钮
        /// </summary>
        private void btnAutoBackup_Click(object sender, RoutedEventArgs e)
        {
            //获得本适应现考试各试卷的试卷编号
            List<string> paperIDList = new List<string>();
            // Same collection and Isworking check as in btnBackup_Click; one working discipline
            // stops the auto-backup.
            if (MainVM.DetailGradeInfoList != null && MainVM.DetailGradeInfoList.Count != 0)
            {
                foreach (DetailGradeInfo dgi in MainVM.DetailGradeInfoList)
                {
                    if (dgi.DetailDisciplineInfoList != null && dgi.DetailDisciplineInfoList.Count != 0)
                    {
                        foreach (DetailDisciplineInfo ddi in dgi.DetailDisciplineInfoList)
                        {
                            if (ddi.Isworking)
                            {
                                MessageBox.Show("检测到试卷扫描模块正在使用考试数据，请先停止相关工作");
                                return;
                            }
                            paperIDList.Add(ddi.PaperID);
                        }
                    }
                }
            }

            // No folder dialog is shown; the target folder comes from AutoSaveBackupData through
            // its out parameter.
            busyIndicator.BusyContent = "正在自动备份数据，请稍后...";
            busyIndicator.IsBusy = true;
            this.IsHitTestVisible = false;

            // Written by the worker and read in the Dispatcher callback.
            bool isSuccess = false;
            Thread thread = new Thread(() =>
            {               
                //保存备份文件到文件夹
                BackupExamData beData = new BackupExamData();
                beData.ExamId = MainWindowViewModel.ExamID;
                // DateTime.Now.ToString uses the current culture's format, so the stored time text
                // follows the machine settings.
                beData.BackupTime = DateTime.Now.ToString();
                // Unlike btnBackup_Click, the paper IDs are not filtered with IsExistFile here.
                beData.PaperIDList = paperIDList;
                // Numbered as the next position after the current records; SavePath is still unset
                // at this point.
                DataBackupViewModel dbVM = new DataBackupViewModel(backupViewModelList.Count + 1, beData);
                try
                {
                    BackupManager bgr = new BackupManager();
                    string path;
                    // isSuccess first holds the data-save result and is then replaced by the
                    // list-save result, so both must succeed.
                    if (isSuccess = bgr.AutoSaveBackupData(MainWindowViewModel.ExamID, out path, paperIDList))
                    {
                        // SavePath is set before the record is copied into the list so the stored
                        // record has the chosen folder.
                        dbVM.SavePath = path;
                        //将备份数据菜单写入BackupDataSet.xml
                        BackupData backupData = new BackupData();
                        backupData.ExamDatas = new List<BackupExamData>();
                        // Rebuilds the full record list with the new record appended at the end.
                        foreach (DataBackupViewModel backupVM in backupViewModelList)
                        {
                            BackupExamData bed = new BackupExamData();
                            copyDataToDataSource(backupVM, bed);
                            backupData.ExamDatas.Add(bed);
                        }
                        BackupExamData newbed = new BackupExamData();
                        copyDataToDataSource(dbVM, newbed);
                        backupData.ExamDatas.Add(newbed);
                        isSuccess = bgr.SaveBackupList(backupData);
                    }
                }
                finally
                {
                    // Runs in finally so the control is always re-enabled.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        busyIndicator.IsBusy = false;
                        this.IsHitTestVisible = true;
                        if (isSuccess)
                        {
                            // Here GetSize runs only on success, unlike btnBackup_Click.
                            dbVM.GetSize();
                            backupViewModelList.Add(dbVM);
                            dgBackupList.ItemsSource = null;
                            dgBackupList.ItemsSource = backupViewModelList;
                            MessageBox.Show("自动备份完成");
                        }
                        else
                        {
                            MessageBox.Show("自动备份失败");
                        }
                    }));
                }
            });
            thread.Start();
        }

        /// <summary>
        /// 清空备份
        /// </summary>
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is refused when the grid shows no records.
            if (dgBackupList == null || dgBackupList.Items.Count == 0)
            {
                MessageBox.Show("当前尚无备份记录");
                return;
            }

			// Scanning activity matters only if at least one record belongs to the current exam.
			// The check does not depend on which record it is, so the loop stops with break after
			// the first match.
			foreach (DataBackupViewModel dbVM in backupViewModelList)
			{
				if (MainVM.DetailGradeInfoList != null && MainVM.DetailGradeInfoList.Count != 0 &&
					dbVM.ExamId == MainWindowViewModel.ExamID)
				{
					foreach (DetailGradeInfo dgi in MainVM.DetailGradeInfoList)
					{
						if (dgi.DetailDisciplineInfoList != null && dgi.DetailDisciplineInfoList.Count != 0)
						{
							foreach (DetailDisciplineInfo ddi in dgi.DetailDisciplineInfoList)
							{
								if (ddi.Isworking)
								{
									MessageBox.Show("检测到试卷扫描模块正在使用考试数据，请先停止相关工作");
									return;
								}
							}
						}
					}
					break;
				}
			}

			// Confirmation is asked after the scanning check passes.
			if (MessageBox.Show("数据删除后将无法恢复，确定删除吗", "操作提示", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // Blocks input while every backup is removed.
            busyIndicator.BusyContent = "正在清理备份数据，请稍后...";
            busyIndicator.IsBusy = true;
            this.IsHitTestVisible = false;

            bool isSuccess = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    BackupManager bgr = new BackupManager();
                    //删除所有文件
                    List<BackupExamData> backupExamData = new List<BackupExamData>();
                    foreach (DataBackupViewModel backupVM in backupViewModelList)
                    {
                        BackupExamData bed = new BackupExamData();
                        copyDataToDataSource(backupVM, bed);
                        backupExamData.Add(bed);
                    }
                    // The record list is rewritten only if the file deletion succeeded; isSuccess
                    // then reflects the list save.
                    if (isSuccess = bgr.DeleteAllFile(backupExamData))
                    {
                        //将备份数据菜单写入BackupDataSet.xml
                        BackupData backupData = new BackupData();
                        // The BackupData is passed with its ExamDatas left unassigned.
                        isSuccess = bgr.SaveBackupList(backupData);
                    }
                }
                finally
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        busyIndicator.IsBusy = false;
                        this.IsHitTestVisible = true;
                        if (isSuccess)
                        {
                            // The in-memory list is cleared only after both steps succeed, so a
                            // failure leaves the grid showing the old records.
                            backupViewModelList.Clear();
                            dgBackupList.ItemsSource = null;
                            dgBackupList.ItemsSource = backupViewModelList;
                            MessageBox.Show("清理备份文件成功");
                        }
                        else
                        {
                            MessageBox.Show("清理备份文件失败");
                        }
                    }));
                }
            });
            thread.Start();
        }

        /// <summary>
        /// 当右键菜单中无项目可选时，对菜单进行隐藏
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            // Collapsing the menu when no row is selected means MenuItem_Click is reached only
            // with at least one selected row.
            if (dgBackupList.SelectedItem == null)
            {
                cm.Visibility = Visibility.Collapsed;
            }
            else
            {
                cm.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 右键菜单功能，对选中的项目进行编辑
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only one description can be edited at a time; more than one selected row is
            // rejected.
            if (dgBackupList.SelectedItems.Count > 1)
            {
                MessageBox.Show("每次只能编辑一条描述信息，请重新选择要编辑的项目");
                return;
            }
            DataBackupViewModel dbVM = dgBackupList.SelectedItem as DataBackupViewModel;
            // The main window is the dialog's owner. A true result from ShowDialog means the edit
            // was confirmed.
            EditDiscriptionWindow eDW = new EditDiscriptionWindow(dbVM, Application.Current.MainWindow);
            if (eDW.ShowDialog() == true)
            {
                // The list is written out only after a confirmed edit, with whatever Discription
                // dbVM holds after the window closes. This runs on the UI thread without the busy
                // indicator.
                BackupManager bgr = new BackupManager();
                //重新写入BackupDataSet.xml
                BackupData backupData = new BackupData();
                backupData.ExamDatas = new List<BackupExamData>();
                foreach (DataBackupViewModel backupVM in backupViewModelList)
                {
                    BackupExamData bed = new BackupExamData();
                    copyDataToDataSource(backupVM, bed);
                    backupData.ExamDatas.Add(bed);
                }
                // A failed save only shows a message; the edited description stays in the view
                // model.
                if (!bgr.SaveBackupList(backupData))
                {
                    MessageBox.Show("保存描述信息失败");
                }
            }
        }

        /// <summary>
        /// 对DataGrid的表头添加箭头
        /// </summary>
        private void dgBackupList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only a DataGrid sender is handled.
            DataGrid dg = sender as DataGrid;
            if (dg == null)
            {
                return;
            }
            // The grid sets the new sort directions after this event, so the arrows are drawn
            // once it has.
            dg.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each column header has any arrow stripped, then gets ▲ or ▼ if that column is
                // sorted. For example, Name▲ sorted again becomes Name, then Name▼; columns that
                // are not sorted are left as plain text.
                for (int i = 0; i < dg.Columns.Count; i++)
                {
                    // Stripping first keeps arrows from piling up on repeated sorts. Header is
                    // rewritten with its ToString text, so it ends up as a string.
                    dg.Columns[i].Header = dg.Columns[i].Header.ToString().Replace("▲", "").Replace("▼", "");
                    if (dg.Columns[i].SortDirection == ListSortDirection.Ascending)
                    {
                        dg.Columns[i].Header = dg.Columns[i].Header.ToString() + "▲";
                    }
                    else if (dg.Columns[i].SortDirection == ListSortDirection.Descending)
                    {
                        dg.Columns[i].Header = dg.Columns[i].Header.ToString() + "▼";
                    }
                }
            }));
        }

        #endregion

    }
}
