/*
 * Holds a template bitmap and seven colour-threshold settings for data binding. Each setter takes
 * only values from 0 to 255. A value outside that range is dropped without notice: the old value
 * stays and no PropertyChanged is raised. The bitmap is a plain field, so replacing it notifies no
 * one.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Drawing;
using System.Drawing.Imaging;

namespace TorteVo.TemplateDesigner.ViewModel
{
    public class ImageParaViewModel : ViewModelBase
    {
        /// <summary>
        /// Public field, not a property: assigning a new bitmap raises no change notification.
        /// </summary>
        public Bitmap TemplateImage;
        private int redThreshold;
        public int RedThreshold
        {
            get { return redThreshold; }
            set 
            {
                // Out-of-range input returns early, so a bound control setting 300 leaves the
                // stored value and the UI unchanged until it re-reads.
                if (value < 0 || value > 255)
                    return;
                redThreshold = value;
                RaisePropertyChanged("RedThreshold");            
            }
        }
        private int greenThreshold;
        public int GreenThreshold
        {
            get { return greenThreshold; }
            set 
            {
                if (value < 0 || value > 255)
                    return;
                greenThreshold = value;
                RaisePropertyChanged("GreenThreshold"); 
            }
        }
        private int blueThreshold;
        public int BlueThreshold
        {
            get { return blueThreshold; }
            set
            {
                if (value < 0 || value > 255)
                    return;
                blueThreshold = value;
                RaisePropertyChanged("BlueThreshold");
            }
        }
        /// <summary>
        /// The "Hard" thresholds are separate values with the same 0 to 255 range, checked
        /// independently of the ordinary ones.
        /// </summary>
        private int hardRedThreshold;
        public int HardRedThreshold
        {
            get { return hardRedThreshold; }
            set
            {
                if (value < 0 || value > 255)
                    return;
                hardRedThreshold = value;
                RaisePropertyChanged("HardRedThreshold");
            }
        }
        private int hardGreenThreshold;
        public int HardGreenThreshold
        {
            get { return hardGreenThreshold; }
            set
            {
                if (value < 0 || value > 255)
                    return;
                hardGreenThreshold = value;
                RaisePropertyChanged("HardGreenThreshold");
            }
        }
        private int hardBlueThreshold;
        public int HardBlueThreshold
        {
            get { return hardBlueThreshold; }
            set
            {
                if (value < 0 || value > 255)
                    return;
                hardBlueThreshold = value;
                RaisePropertyChanged("HardBlueThreshold");
            }
        }
        private int compensation;
        public int Compensation
        {
            get { return compensation; }
            set
            {
                // Compensation is limited to the same 0 to 255 range as the colour thresholds.
                if (value < 0 || value > 255)
                    return;
                compensation = value;
                RaisePropertyChanged("Compensation");
            }
        }
    }
}
