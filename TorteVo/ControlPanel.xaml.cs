/*
 * Tray-icon control whose context menu shows or hides the application's main window, turns
 * auto-login on or off in the held login window's view model, and exits the application. Each time
 * the menu opens, every item's visibility is recomputed from three things: whether a main window
 * exists, whether it is visible, and the login view model's AutoLogin flag. As a result, only the
 * applicable item of each show/hide pair is offered. Items are matched by their Header text in
 * both the click and open handlers, so these strings must match the menu's headers exactly. A
 * static field holds the instance that App builds at startup.
 */
using System.Windows;
using System.Windows.Controls;
using TorteVo.ViewModel;

namespace TorteVo
{
    /// <summary>
    /// ControlPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ControlPanel : UserControl
    {
        /// <summary>
        /// Set by App during startup, right after the login window is created.
        /// </summary>
        public static ControlPanel cp;

        /// <summary>
        /// 控制面板用于控制登录界面是否自动登录，故需要持有登录界面
        /// </summary>
        LoginWindow _loginWin;
        /// <summary>
        /// The window itself is kept rather than its view model, so its DataContext is read fresh
        /// on every click and menu opening.
        /// </summary>
        public ControlPanel(LoginWindow loginWin)
        {
            InitializeComponent();
            this.DataContext = new ControlPanelViewModel();
            _loginWin = loginWin;
        }

        /// <summary>
        /// 设置控制面板登陆窗口
        /// </summary>
        /// <param name="loginWin"></param>
        public void SetLoginWin(LoginWindow loginWin)
        {
            // Replaces the window whose view model the auto-login items read and write.
            _loginWin = loginWin;
        }

        /// <summary>
        /// Single handler for every menu item, dispatched on Header text. If the sender is not a
        /// MenuItem or the login window's DataContext is not a LoginWindowViewModel, nothing runs,
        /// not even Exit.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            LoginWindowViewModel lwVM = _loginWin.DataContext as LoginWindowViewModel;
            if (item != null && lwVM != null)
            {
                switch (item.Header.ToString())
                {
                    case "显示主界面":
                        Application.Current.MainWindow.Show();
                        // A minimized window is set back to Normal so that Activate brings it onto
                        // the screen, not just into focus on the taskbar.
                        if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }

                        Application.Current.MainWindow.Activate();
                        break;
                    case "隐藏主界面":
                        Application.Current.MainWindow.Hide();
                        break;
                    case "下次自动登录":
                        // The flag is assigned before SetAutoLogin is called, so that call sees
                        // the new value.
                        lwVM.AutoLogin = true;
                        lwVM.SetAutoLogin();
                        break;
                    case "取消自动登录":
                        lwVM.AutoLogin = false;
                        lwVM.SetAutoLogin();
                        break;
                    case "退出":
                        // Shutdown ends the application even while the main window is hidden.
                        App.Current.Shutdown();
                        break;
                }
            }
        }

        /// <summary>
        /// Items whose header matches none of the five strings keep whatever visibility they had.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cMenu = sender as ContextMenu;
            // With no main window, only Exit is offered, because showing, hiding and the
            // auto-login pair all depend on it.
            if (Application.Current.MainWindow == null)
            {
                // Each item is cast to MenuItem without a check, so any other element placed in
                // this menu throws InvalidCastException when it opens.
                foreach (var item in cMenu.Items)
                {
                    if (((MenuItem)item).Header.ToString() == "显示主界面")
                    {
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    }
                    if (((MenuItem)item).Header.ToString() == "隐藏主界面")
                    {
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    }
                    if (((MenuItem)item).Header.ToString() == "下次自动登录")
                    {
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    }
                    if (((MenuItem)item).Header.ToString() == "取消自动登录")
                    {
                        ((MenuItem)item).Visibility = Visibility.Collapsed;
                    }
                    //退出按钮一直显示
                    if (((MenuItem)item).Header.ToString() == "退出")
                    {
                        ((MenuItem)item).Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                foreach (var item in cMenu.Items)
                {
                    if (((MenuItem)item).Header.ToString() == "显示主界面")
                    {
                        // Show and Hide are mutually exclusive: a visible window offers only Hide,
                        // and a hidden one only Show.
                        if (Application.Current.MainWindow.IsVisible == false)
                        {
                            ((MenuItem)item).Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ((MenuItem)item).Visibility = Visibility.Collapsed;
                        }
                    }
                    if (((MenuItem)item).Header.ToString() == "隐藏主界面")
                    {
                        if (Application.Current.MainWindow.IsVisible == false)
                        {
                            ((MenuItem)item).Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ((MenuItem)item).Visibility = Visibility.Visible;
                        }
                    }
                    if (((MenuItem)item).Header.ToString() == "下次自动登录")
                    {
                        // Example: with AutoLogin true, this item is collapsed and the cancel item
                        // below is shown. If the DataContext is not the expected view model, both
                        // are collapsed.
                        LoginWindowViewModel vm = _loginWin.DataContext as LoginWindowViewModel;
                        if (vm != null)
                        {
                            if (vm.AutoLogin == true)
                            {
                                ((MenuItem)item).Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                ((MenuItem)item).Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            ((MenuItem)item).Visibility = Visibility.Collapsed;
                        }
                    }
                    if (((MenuItem)item).Header.ToString() == "取消自动登录")
                    {
                        LoginWindowViewModel vm = _loginWin.DataContext as LoginWindowViewModel;
                        if (vm != null)
                        {
                            if (vm.AutoLogin == false)
                            {
                                ((MenuItem)item).Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                ((MenuItem)item).Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            ((MenuItem)item).Visibility = Visibility.Collapsed;
                        }
                    }
                    //退出按钮一直显示
                    if (((MenuItem)item).Header.ToString() == "退出")
                    {
                        ((MenuItem)item).Visibility = Visibility.Visible;
                    }
                }
            }

        }

        /// <summary>
        ///双击 TaskbarIcon --> 显示/恢复 MainWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void taskbarIcon1_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Same show, restore and activate sequence as the show-main-window menu item, which
            // the menu offers only while there is a main window.
            if (Application.Current.MainWindow == null)
            {
                // No main window means there is nothing to show or restore.
                return;
            }
            Application.Current.MainWindow.Show();
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            Application.Current.MainWindow.Activate();
        }
    }
}
