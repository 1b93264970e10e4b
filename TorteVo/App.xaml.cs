using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;

using TorteVo.ResourceDictionary;
using System.Windows.Interop;

namespace TorteVo
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// 互斥类
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// 初始化App
        /// </summary>
        public App()
        {
            this.Startup += new StartupEventHandler(this.App_Startup);
        }

        /// <summary>
        /// 启动主界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void App_Startup(object sender, StartupEventArgs e)
        {
            //注册Mutex，防止软件重复开启
            bool createNew;
            // Holding the mutex in a field keeps it referenced for the app's lifetime, so the name
            // stays owned while this copy runs; createNew is false when another process already
            // owns it.
            this.mutex = new System.Threading.Mutex(true, "TorteVoMutex", out createNew);
            if (!createNew)
            {
                // A second copy exits here, before any theme or window is created, so only the
                // first copy ever shows UI.
                System.Environment.Exit(0);
            }
   
            //设置皮肤
            ThemeSetting.SetTheme(this);

            LoginWindow loginWindow = new LoginWindow();
            // The control panel is given the login window so the tray menu can read and change its
            // auto-login setting.
            //保存控制面板实例
            ControlPanel.cp = new ControlPanel(loginWindow);

            loginWindow.Show();
        }
    }
}
