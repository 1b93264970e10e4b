/*
 * Exposes a read-only application title, built once in the constructor from a fixed prefix and the
 * version constant in MainConstantConfig.
 */
using GalaSoft.MvvmLight;
using TorteVo.Core.Config;

namespace TorteVo.ViewModel
{
    public class ControlPanelViewModel:ViewModelBase
    {
        private string appShowName = "";

        public ControlPanelViewModel()
        {
            appShowName = "阅卷系统客户端" + MainConstantConfig.Version;
        }
        public string AppShowName
        {
            get
            {
                return appShowName;
            }
            
        }
    }
}
