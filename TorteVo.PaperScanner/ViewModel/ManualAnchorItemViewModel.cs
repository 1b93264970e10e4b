/*
 * Keeps two anchor boxes and a sign-area box as red-bordered WPF labels, and exposes each box's
 * position and size as whole-number properties for binding. X and Y read and write the label's
 * left and top margin. Width and Height read and write the label's size. Setters ignore negative
 * values and clamp the box so it stays inside a MaxWidth by MaxHeight area. PageCount decides
 * whether the sign area shows: even counts collapse it and odd counts show it. Each setter that
 * applies a value raises PropertyChanged with its own property name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace TorteVo.PaperScanner.ViewModel{
    public class ManualAnchorItemViewModel : ViewModelBase{
        public Label AnchorPoint1;
        private int pageCount;
        public Label AnchorPoint2;
        public Label SignArea;
        private Visibility signAreaGroupVisibility;

        public Point MouseDownPoint;
        public Point MarkPointPosition;
        /// <summary>
        /// These bound every clamp below. Changing them later does not re-clamp boxes that are
        /// already placed.
        /// </summary>
        public int MaxWidth = 200;
        public int MaxHeight = 200;
        public string ImagePath;

        /// <summary>
        /// The three boxes start side by side at left 5, 45 and 85. Each is 30 by 20, which leaves
        /// a 10-unit gap between them.
        /// </summary>
        public ManualAnchorItemViewModel(int pageCount){
            AnchorPoint1 = new Label();
            AnchorPoint1.Margin = new Thickness(5, 5, 0, 0);
            AnchorPoint1.Width = 30;
            AnchorPoint1.Height = 20;
            AnchorPoint1.BorderBrush = Brushes.Red;
            AnchorPoint1.BorderThickness = new Thickness(1.5);
            AnchorPoint1.HorizontalAlignment = HorizontalAlignment.Left;
            AnchorPoint1.VerticalAlignment = VerticalAlignment.Top;

            AnchorPoint2 = new Label();
            AnchorPoint2.Margin = new Thickness(45, 5, 0, 0);
            AnchorPoint2.Width = 30;
            AnchorPoint2.Height = 20;
            AnchorPoint2.BorderBrush = Brushes.Red;
            AnchorPoint2.BorderThickness = new Thickness(1.5);
            AnchorPoint2.HorizontalAlignment = HorizontalAlignment.Left;
            AnchorPoint2.VerticalAlignment = VerticalAlignment.Top;

            SignArea = new Label();
            SignArea.Margin = new Thickness(85, 5, 0, 0);
            SignArea.Width = 30;
            SignArea.Height = 20;
            SignArea.BorderBrush = Brushes.Red;
            SignArea.BorderThickness = new Thickness(1.5);
            SignArea.HorizontalAlignment = HorizontalAlignment.Left;
            SignArea.VerticalAlignment = VerticalAlignment.Top;
            
            // The stored count is one more than the argument. An argument of 0 stores 1, which is
            // odd, so the sign area shows. An argument of 1 stores 2, which collapses it. An
            // argument of -1 stores 0, which the setter ignores, so both visibilities keep their
            // Visible defaults.
            PageCount= pageCount+1;
        }

        public int PageCount{
            get { return pageCount; }
            set{
                // Values below 1 are dropped without a notification, so the sign-area visibility
                // keeps its previous state.
                if (value < 1)
                    return;
                pageCount = value;
                // Both visibilities are set together. The group property is for other bound
                // controls, while the label's own Visibility hides the box itself.
                if (pageCount%2 == 0){
                    SignAreaGroupVisibility = Visibility.Collapsed;
                    SignArea.Visibility = Visibility.Collapsed;
                }else{
                    SignAreaGroupVisibility = Visibility.Visible;
                    SignArea.Visibility = Visibility.Visible;
                }
                RaisePropertyChanged("PageCount");
            }
        }

        public Visibility SignAreaGroupVisibility{
            get { return signAreaGroupVisibility; }
            set{
                signAreaGroupVisibility = value;
                RaisePropertyChanged("SignAreaGroupVisibility");
            }
        }

        public int AnchorPoint1X{
            // The margin is a double, and the cast truncates any fraction when it is read.
            get { return (int) AnchorPoint1.Margin.Left; }
            set{
                if (value < 0)
                    return;
                // Thickness is a struct, so this is a copy. The label only moves once the copy is
                // assigned back.
                var margin = AnchorPoint1.Margin;
                // The left edge is clamped against the current width. With width 30 and MaxWidth
                // 200, setting X to 190 stores 170.
                margin.Left = System.Math.Min(value, MaxWidth - AnchorPoint1Width);
                AnchorPoint1.Margin = margin;
                RaisePropertyChanged("AnchorPoint1X");
            }
        }

        public int AnchorPoint1Y{
            get { return (int) AnchorPoint1.Margin.Top; }
            set{
                if (value < 0)
                    return;
                var margin = AnchorPoint1.Margin;
                margin.Top = System.Math.Min(value, MaxHeight - AnchorPoint1Height);
                AnchorPoint1.Margin = margin;
                RaisePropertyChanged("AnchorPoint1Y");
            }
        }

        public int AnchorPoint1Width{
            get { return (int) AnchorPoint1.Width; }
            set{
                if (value < 0)
                    return;
                // Width is clamped against the current X, so the order of calls matters. At X 150,
                // setting width 80 stores 50. If X is moved to 100 first, the full 80 fits.
                AnchorPoint1.Width = System.Math.Min(value, MaxWidth - AnchorPoint1X);
                RaisePropertyChanged("AnchorPoint1Width");
            }
        }

        public int AnchorPoint1Height{
            get { return (int) AnchorPoint1.Height; }
            set{
                if (value < 0)
                    return;
                AnchorPoint1.Height = System.Math.Min(value, MaxHeight - AnchorPoint1Y);
                RaisePropertyChanged("AnchorPoint1Height");
            }
        }

        /// <summary>
        /// The second anchor follows the same ignore-negative and clamp rules as the first, using
        /// its own margin and size.
        /// </summary>
        public int AnchorPoint2X{
            get { return (int) AnchorPoint2.Margin.Left; }
            set{
                if (value < 0)
                    return;
                var margin = AnchorPoint2.Margin;
                margin.Left = System.Math.Min(value, MaxWidth - AnchorPoint2Width);
                AnchorPoint2.Margin = margin;
                RaisePropertyChanged("AnchorPoint2X");
            }
        }

        public int AnchorPoint2Y{
            get { return (int) AnchorPoint2.Margin.Top; }
            set{
                if (value < 0)
                    return;
                var margin = AnchorPoint2.Margin;
                margin.Top = System.Math.Min(value, MaxHeight - AnchorPoint2Height);
                AnchorPoint2.Margin = margin;
                RaisePropertyChanged("AnchorPoint2Y");
            }
        }

        public int AnchorPoint2Width{
            get { return (int) AnchorPoint2.Width; }
            set{
                if (value < 0)
                    return;
                AnchorPoint2.Width = System.Math.Min(value, MaxWidth - AnchorPoint2X);
                RaisePropertyChanged("AnchorPoint2Width");
            }
        }

        public int AnchorPoint2Height{
            get { return (int) AnchorPoint2.Height; }
            set{
                if (value < 0)
                    return;
                AnchorPoint2.Height = System.Math.Min(value, MaxHeight - AnchorPoint2Y);
                RaisePropertyChanged("AnchorPoint2Height");
            }
        }

        /// <summary>
        /// The sign area keeps being moved and clamped even while it is collapsed on even page
        /// counts.
        /// </summary>
        public int SignAreaX{
            get { return (int) SignArea.Margin.Left; }
            set{
                if (value < 0)
                    return;
                var margin = SignArea.Margin;
                margin.Left = System.Math.Min(value, MaxWidth - SignAreaWidth);
                SignArea.Margin = margin;
                RaisePropertyChanged("SignAreaX");
            }
        }

        public int SignAreaY{
            get { return (int) SignArea.Margin.Top; }
            set{
                if (value < 0)
                    return;
                var margin = SignArea.Margin;
                margin.Top = System.Math.Min(value, MaxHeight - SignAreaHeight);
                SignArea.Margin = margin;
                RaisePropertyChanged("SignAreaY");
            }
        }

        public int SignAreaWidth{
            get { return (int) SignArea.Width; }
            set{
                if (value < 0)
                    return;
                SignArea.Width = System.Math.Min(value, MaxWidth - SignAreaX);
                RaisePropertyChanged("SignAreaWidth");
            }
        }

        public int SignAreaHeight{
            get { return (int) SignArea.Height; }
            set{
                if (value < 0)
                    return;
                SignArea.Height = System.Math.Min(value, MaxHeight - SignAreaY);
                RaisePropertyChanged("SignAreaHeight");
            }
        }
    }
}
