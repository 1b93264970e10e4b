/*
 * Loading fills the box from MainConstantConfig.PictureDirect, Browse can replace it, and OK
 * checks the trimmed text before it is stored and the dialog closes; a folder that does not exist
 * keeps the window open.
 */
using System;
using System.IO;
using System.Windows;
using TorteVo.Core.Config;
using TorteVo.Core.Data;
using TorteVo.Core.Helper;

namespace TorteVo.TemplateDesigner
{
    /// <summary>
    /// Asked before a template sheet is scanned: the folder for scanned pictures
    /// (MainConstantConfig.PictureDirect). ShowDialog is true once the user confirms a folder, which
    /// is kept in the configuration; Cancel gives false.
    /// </summary>
    public partial class TemplateScanImageWindow : Window
    {
        public TemplateScanImageWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtPicDir.Text = MainConstantConfig.PictureDirect;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog filebrowser = new System.Windows.Forms.FolderBrowserDialog();
            // The browser opens at the typed folder only if that folder exists; a cancelled browse
            // leaves the text as it was.
            if (Directory.Exists(txtPicDir.Text.Trim()))
            {
                filebrowser.SelectedPath = txtPicDir.Text.Trim();
            }
            if (filebrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPicDir.Text = filebrowser.SelectedPath;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A missing folder stops here with DialogResult unset, so the window stays open for
            // another try.
            if (!Directory.Exists(txtPicDir.Text.Trim()))
            {
                MessageBox.Show("图片保存路径不存在");
                return;
            }
            // cfg goes to MainConstantConfig both before and after its folder is set, then is
            // written as XML under the user's roaming application data folder.
            ConfigData cfg = new ConfigData();
            MainConstantConfig.SetConfigData(cfg);
            cfg.PictureDirect = txtPicDir.Text.Trim();
            MainConstantConfig.GetConfigData(cfg);
            XmlSerializerHelper<ConfigData>.Serialize(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TorteVo\ConfigData.xml", cfg);
            DialogResult = true;
        }
    }
}
