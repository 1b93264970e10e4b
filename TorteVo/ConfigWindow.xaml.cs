using System;
using System.Windows;
using System.Windows.Input;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;

namespace TorteVo
{
    /// <summary>
    /// Server address, port, context path and cache folder, read from MainConstantConfig and saved
    /// to ConfigData.xml; the dialog result is true once they are saved.
    /// </summary>
    public partial class ConfigWindow : Window
    {
        public ConfigWindow()
        {
            InitializeComponent();
        }

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigData cfg = new ConfigData();
            MainConstantConfig.SetConfigData(cfg);

            txtServerIP.Text = cfg.HttpServerIP;
            txtServerPort.Text = cfg.HttpServerPort;
            txtContextPath.Text = cfg.SERVER_CONTEXTPATH;
            txtTempDir.Text = cfg.UserTempDirect;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog filebrowser = new System.Windows.Forms.FolderBrowserDialog();
            filebrowser.SelectedPath = txtTempDir.Text.Trim();
            if (filebrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtTempDir.Text = filebrowser.SelectedPath;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// As SelectScannerWindow saves its settings: cfg starts from the current configuration, so
        /// the settings not shown here keep their values; Login reloads the file.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string configFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TorteVo\ConfigData.xml";

            ConfigData cfg = new ConfigData();
            MainConstantConfig.SetConfigData(cfg);

            cfg.HttpServerIP = txtServerIP.Text.Trim();
            cfg.HttpServerPort = txtServerPort.Text.Trim();
            cfg.SERVER_CONTEXTPATH = txtContextPath.Text.Trim();
            cfg.UserTempDirect = txtTempDir.Text.Trim();

            MainConstantConfig.GetConfigData(cfg);
            XmlSerializerHelper<ConfigData>.Serialize(configFileName, cfg);

            this.DialogResult = true;
        }
    }
}
