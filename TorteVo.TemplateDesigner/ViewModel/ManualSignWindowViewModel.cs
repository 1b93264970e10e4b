/*
 * Exposes the position and size of one selected Label so they can be edited through binding. The
 * position is kept in the label's Margin Left/Top, and the size in its Width/Height. Each setter
 * refuses to let the label reach MaxWidth or MaxHeight. When no label is selected, the getters
 * return fixed defaults and the setters do nothing. Changing CurrentLabel raises notifications for
 * all four values, so bound fields refresh together.
 */
using System.Windows.Controls;
using System.Windows;

using GalaSoft.MvvmLight;


namespace TorteVo.TemplateDesigner.ViewModel
{
    public class ManualSignWindowViewModel :ViewModelBase
    {
        /// <summary>
        /// Bounds for the label. A position plus size must stay strictly below them; they are 0
        /// until set, which makes every setter fail.
        /// </summary>
        public double MaxHeight;
        public double MaxWidth;
        public Point MouseDownPoint;
        public Point MarkPointPosition;

        private Label currentLabel;
        public Label CurrentLabel
        {
            get 
            { return this.currentLabel; }
            set
            {
                // Switching labels changes all four values at once, so each is announced.
                currentLabel = value;
                RaisePropertyChanged("CurrentLabel");
                RaisePropertyChanged("MarkX");
                RaisePropertyChanged("MarkY");
                RaisePropertyChanged("MarkWidth");
                RaisePropertyChanged("MarkHeight");
            }
        }

        public int MarkX
        {
            get 
            {
                if (currentLabel == null)
                {
                    return 0;
                }
                return (int)(currentLabel.Margin.Left);
            }
            set
            {
                // The check uses the current width. Example: with MaxWidth 100 and MarkWidth 20,
                // MarkX 79 is accepted and 80 is rejected, since 100 >= 100.
                if(value<0||currentLabel==null||(value+MarkWidth)>=MaxWidth)
                    return;
                // The right and bottom margins are reset to 0 each time; only left and top carry
                // the position.
                currentLabel.Margin = new Thickness(value, currentLabel.Margin.Top, 0, 0);
                RaisePropertyChanged("MarkX");
            }
        }
        public int MarkY
        {
            get 
            {
                if (currentLabel == null)
                {
                    return 0;
                }
                return (int)(currentLabel.Margin.Top); 
            }
            set
            {
                if (value < 0 || currentLabel == null || (value + MarkHeight) >= MaxHeight)
                    return;
                currentLabel.Margin = new Thickness(currentLabel.Margin.Left, value, 0, 0);
                RaisePropertyChanged("MarkY");
            }
        }
        public int MarkWidth
        {
            get 
            {
                if (currentLabel == null)
                {
                    // With no label, 20×16 is reported. This keeps the bounds checks meaningful,
                    // but the setters still refuse because there is no label.
                    return 20;
                }
                return (int)(currentLabel.Width); 
            }
            set 
            {
                // The minimum size is 2, and the right edge must stay below MaxWidth using the
                // current MarkX.
                if (value < 2 || currentLabel == null || (value + MarkX) >= MaxWidth)
                    return;
                currentLabel.Width = value;
                RaisePropertyChanged("MarkWidth");
            }
        }
        public int MarkHeight
        {
            get
            {
                if (currentLabel == null)
                {
                    return 16;
                }
                return (int)(currentLabel.Height); 
            }
            set
            {
                // Same rule as MarkWidth, checked along the vertical axis against MarkY and
                // MaxHeight.
                if (value < 2 || currentLabel == null || (value + MarkY) >= MaxHeight)
                    return;
                currentLabel.Height = value;
                RaisePropertyChanged("MarkHeight");
            }
        }
    }
}
