using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using TorteVo.Core;
using TorteVo.Core.Data;
using TorteVo.Core.ViewModel;
using TorteVo.ViewModel;

namespace TorteVo
{
    /// <summary>
    /// The exam list shown after sign-in; its DataContext is the StartWindowViewModel that
    /// LoginWindow filled. An exam is entered from its row, and a new one is made in CreateExamWindow.
    /// </summary>
    public partial class StartWindow : Window
    {
        public StartWindow()
        {
            InitializeComponent();
        }

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnCreateExam_Click(object sender, RoutedEventArgs e)
        {
            StartWindowViewModel vm = this.DataContext as StartWindowViewModel;
            if (vm != null)
            {
                CreateExamWindow.ShowWindow(vm);
            }
        }

        /// <summary>
        /// The button's Tag is the row's ExamInfoViewModel. The exam detail is read on a worker
        /// thread, with the window disabled; then the exam's main window replaces this one.
        /// </summary>
        private void btnEnterExam_Click(object sender, RoutedEventArgs e)
        {
            ExamInfoViewModel exam = ((FrameworkElement)sender).Tag as ExamInfoViewModel;
            if (exam == null)
            {
                return;
            }

            this.IsEnabled = false;
            Thread th = new Thread(() =>
            {
                ExamDetailInfo examDetailInfo = null;
                HttpResult httpresult = null;
                bool success = HttpProxy.Proxy.GetExamDetailInformation(exam.ExamItem, out examDetailInfo, out httpresult);

                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.IsEnabled = true;
                        if (!success)
                        {
                            MessageBox.Show("获取考试详细信息失败");
                            return;
                        }

                        MainWindow mainWindow = new MainWindow(new MainWindowViewModel(exam, examDetailInfo));
                        // The tray menu shows and hides Application.Current.MainWindow.
                        Application.Current.MainWindow = mainWindow;
                        mainWindow.Show();
                        this.Close();
                    }));
            });
            th.Start();
        }
    }
}
