// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls), which is not to be had here.
// Only the members TorteVo touches, as plain subclasses of the WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadSlider : Slider
    {
    }

    /// <summary>A list box whose containers are RadListBoxItem.</summary>
    public class RadListBox : ListBox
    {
        public RadListBox()
        {
            VirtualizingPanel.SetIsVirtualizing(this, false);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadListBoxItem;
        }
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    /// <summary>A text box showing WatermarkContent while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadWatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((RadWatermarkTextBox)d).ShowWatermark()));

        public object WatermarkContent
        {
            get { return GetValue(WatermarkContentProperty); }
            set { SetValue(WatermarkContentProperty, value); }
        }

        public RadWatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (string.IsNullOrEmpty(Text) && WatermarkContent != null)
            {
                Background = new VisualBrush(new TextBlock { Text = WatermarkContent.ToString(), Foreground = Brushes.Gray })
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left
                };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }
    }

    /// <summary>Shows BusyContent over its content while IsBusy is set.</summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator), new PropertyMetadata(null));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        static RadBusyIndicator()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            grid.AppendChild(content);

            FrameworkElementFactory overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
            overlay.SetValue(UIElement.VisibilityProperty, new TemplateBindingExtension(IsBusyProperty) { Converter = new BooleanToVisibilityConverter() });
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BusyContentProperty));
            text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            overlay.AppendChild(text);
            grid.AppendChild(overlay);

            TemplateProperty.OverrideMetadata(typeof(RadBusyIndicator),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = grid }));
        }
    }
}
