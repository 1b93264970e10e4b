using System.Windows;

namespace TorteVo.OcrProcesss
{
    /// <summary>
    /// App.xaml 的交互逻辑: starts the hidden window that serves the pipe ocrProcessPipe.
    /// </summary>
    public partial class App : Application
    {
    }
}
