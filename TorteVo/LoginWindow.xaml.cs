/*
 * Code-behind for the borderless sign-in window: it creates a LoginWindowViewModel, subscribes to
 * its three events and drives the UI from them. Sign-in runs on a worker thread in the view model,
 * so the event handlers reach the UI only through the Dispatcher. A successful sign-in chains into
 * fetching exam information on that same worker thread. If that succeeds, the code builds a
 * StartWindowViewModel, does one pipe round trip with a helper executable, then swaps this window
 * for a StartWindow. A failure at any stage makes the credential grid visible again with an error
 * message; BeginLogin is what had hidden it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TorteVo.Core.Config;
using TorteVo.ViewModel;
using Hardcodet.Wpf.TaskbarNotification;
using TorteVo.Core;
using System.Windows.Interop;

namespace TorteVo
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            
            LoginWindowViewModel vm = new LoginWindowViewModel();

            // AsyncLogin invokes these events without a null check, so they must be attached
            // before any sign-in can start, including the automatic one that InitData may begin
            // from Window_Loaded.
            vm.HttpLoginComplete += vm_HttpLoginComplete;
            vm.BeginLogin += vm_BeginLogin;
            vm.HttpGetExamInfoComplete += vm_HttpGetExamInfoComplete;

            this.DataContext = vm;
        }

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Raised from the worker thread after a network sign-in, but also synchronously on the UI
        /// thread when AsyncLogin rejects blank input. The failure path works from either thread
        /// because the UI update is queued with BeginInvoke.
        /// </summary>
        private void vm_HttpLoginComplete(bool success, string message) 
        {
            if (success)
            {
                LoginWindowViewModel vm = null;

                // DataContext is a dependency property, so it is read on the UI thread, and Invoke
                // blocks until that read is done. The fetch that follows then runs synchronously
                // on the calling worker thread, which keeps network work off the UI thread.
                this.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        vm = this.DataContext as LoginWindowViewModel;
                    }));

                if (vm != null)
                {
                    vm.AsyncGetExamInformation();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       // Re-shows the credential grid that vm_BeginLogin collapsed, so the user
                       // can try again.
                       gridlogin.Visibility = System.Windows.Visibility.Visible;

                       LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;
                       vm.ErrorTip = message;
                   }));
            }
        }
        /// <summary>
        /// Runs on the same worker thread as the sign-in, since AsyncGetExamInformation calls it
        /// directly, so the blocking pipe wait below does not freeze the UI. It also calls itself
        /// with success false to report that the helper failed to start.
        /// </summary>
        private void vm_HttpGetExamInfoComplete(bool success, string message)
        {
            if (success)
            {
                StartWindowViewModel vm = new StartWindowViewModel();
                // If the fetched exam list cannot be loaded, the helper is never started, and a
                // fixed message is shown instead of the one passed in.
                if (!vm.InitData(HttpProxy.Proxy.ExamInfos))
                {
                    this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       gridlogin.Visibility = System.Windows.Visibility.Visible;

                       LoginWindowViewModel vmlogin = this.DataContext as LoginWindowViewModel;
                       vmlogin.ErrorTip = "获取考试信息失败";
                   }));
                    return;
                }

                // Starts the recognition helper and waits on the pipe named ocrProcessPipe for one
                // round trip before the start screen opens. Connect throws if the helper has not
                // opened the pipe within 3000 ms, and ReadLine blocks until the helper writes a
                // line or closes the pipe; either failure is reported like a failed fetch.
                System.IO.Pipes.NamedPipeClientStream  pipeClient =
                    new System.IO.Pipes.NamedPipeClientStream("127.0.0.1", "ocrProcessPipe",
                        System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.Asynchronous,
                        System.Security.Principal.TokenImpersonationLevel.None);
                System.IO.StreamWriter sw = null;
                System.IO.StreamReader sr = null;

                // Launched before Connect so the helper can create the pipe server while the
                // client is waiting.
                System.Diagnostics.Process  process=System.Diagnostics.Process .Start(System.Windows.Forms.Application.StartupPath + "\\TorteVo.OcrProcesss.exe");

                string request = null;
                try
                {
                    pipeClient.Connect(3000);
                    sw = new System.IO.StreamWriter(pipeClient);
                    sr = new System.IO.StreamReader( pipeClient);
                    sw.AutoFlush = false;
                    // request is null, so WriteLine sends only a line terminator. With AutoFlush off,
                    // the explicit Flush is what actually pushes it through the pipe.
                    sw.WriteLine(request);
                    sw.Flush();
                    sr.ReadLine();
                }
                catch (Exception ex) when (ex is TimeoutException || ex is System.IO.IOException)
                {
                    // Calling itself with success false reuses the failure branch below to show
                    // this message. The finally block still kills the helper and closes the pipe
                    // before the return completes.
                    vm_HttpGetExamInfoComplete(false, "*启动识别程序失败。");
                    return;
                }
                finally
                {
                    // The helper is killed as soon as its reply line is read or the wait fails,
                    // and the pipe is closed. Its process does not outlive the sign-in step.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    process.Dispose();
                    pipeClient.Dispose();
                }

                // Reached only after the helper has replied; the window switch is queued because
                // it must run on the UI thread.
                this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       StartWindow startwindow = new StartWindow();
                       startwindow.DataContext = vm;
                       // Making the start window MainWindow and showing it before this window
                       // closes hands over the main-window role, so closing the login window does
                       // not leave the application without one.
                       Application.Current.MainWindow = startwindow;
                       startwindow.Show();

                       this.Close();
                   }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                  new Action(() =>
                  {
                      gridlogin.Visibility = System.Windows.Visibility.Visible;

                      LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;
                      vm.ErrorTip = message;
                  }));
            }
        }

        /// <summary>
        /// Collapses the credential grid while a sign-in is in progress; every failure handler
        /// makes it visible again.
        /// </summary>
        private void vm_BeginLogin()
        {
            this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        gridlogin.Visibility = System.Windows.Visibility.Collapsed;
                    }), null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs after the native window exists, so the handle is valid here for
            // attaching the message hook.
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            System.Windows.Interop.HwndSource.FromHwnd(hwnd).AddHook(WndProc);

            LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;
            // InitData fills the user name and password from saved settings and may start an
            // automatic sign-in right away.
            vm.InitData();


            if (vm != null)
            {
                this.Title = vm.LoginAppName;
                this.txtAppName.Text = vm.LoginAppName;
                // PasswordBox.Password is not bound, so it is copied by hand. This assignment
                // raises PasswordChanged, which writes the same value back to the view model.
                this.pwbPassword.Password = vm.Password;
            }

            // water is the placeholder text. It shows only when the box is blank, matching the
            // rule in pwbPassword_LostFocus.
            if (string.IsNullOrWhiteSpace(pwbPassword.Password))
            {
                water.Text = "密码";
            }
            else
            {
                water.Text = "";
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button ends the whole application rather than just closing this window.
            Application.Current.Shutdown();
        }
        
        #region pwbPassword Events
        private void pwbPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Hides the placeholder whenever the box has focus, even if it is empty.
            water.Text = "";
        }

        private void pwbPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(pwbPassword.Password))
            {
                water.Text = "密码";
            }
            else
            {
                water.Text = "";
            }
        }

        private void pwbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;

            if (vm != null)
            {
                vm.Password = pwbPassword.Password;
            }
        }
        #endregion pwbPassword Events

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;

            if (vm != null)
            {
                vm.AsyncLogin();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter anywhere in the window starts the same sign-in as the button; AsyncLogin
            // validates the input first.
            if (e.Key == Key.Enter)
            {
                LoginWindowViewModel vm = this.DataContext as LoginWindowViewModel;

                if (vm != null)
                {
                    vm.AsyncLogin();
                }
            }
        }

        /// <summary>
        /// Attached to the native message loop in Window_Loaded. A message whose id equals the
        /// WM_CLOSE constant defined here shuts the application down. handled is never set, so WPF
        /// still processes every message normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_CLOSE = 0x0800;
            switch (msg)
            {
                case WM_CLOSE:
                    Application.Current.Shutdown();
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigWindow configDlg = new ConfigWindow 
            { 
                Owner = this
            };

            // ShowDialog returns true only when the dialog sets DialogResult to true; a cancelled
            // dialog leaves the cache directory unchanged.
            if (configDlg.ShowDialog() == true)
            {
                // The cache location is re-read from MainConstantConfig after the dialog closes,
                // and the folder is created if it does not exist yet.
                ApplicationDataCacheDir.AppDataCacheDir = MainConstantConfig.UserTempDirect;
                if (!System.IO.Directory.Exists(MainConstantConfig.UserTempDirect))
                {
                    System.IO.Directory.CreateDirectory(MainConstantConfig.UserTempDirect);
                }
            }
        }
    }
}
