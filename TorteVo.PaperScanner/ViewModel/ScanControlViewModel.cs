/*
 * Creates the scan, check and process view models around one shared MainWindowViewModel, and
 * starts the scan view model marked as disconnected.
 */
using GalaSoft.MvvmLight;
using TorteVo.Core.ViewModel;

namespace TorteVo.PaperScanner.ViewModel {
    public class ScanControlViewModel : ViewModelBase {
        public MainWindowViewModel MainVM;
        public PaperScanViewModel paperScanVM;
        public PaperCheckViewModel paperCheckVM;
        public PaperProcessViewModel paperProcessVM;
        public ScanControlViewModel(MainWindowViewModel mainVM){
            this.MainVM = mainVM;
            this.paperScanVM = new PaperScanViewModel(mainVM);
            this.paperCheckVM = new PaperCheckViewModel(mainVM);
            this.paperProcessVM = new PaperProcessViewModel(mainVM);
            // This runs after the constructor, so the scan view model always starts disconnected.
            paperScanVM.IsScannerConnected = false;

        }
    }
}
