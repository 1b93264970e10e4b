// Stand-in for the Telerik theming types (Telerik.Windows.Controls), which are not to be had here.
// The theme and palette only keep the values they are given.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    public class Windows8Palette
    {
        public static readonly Windows8Palette Palette = new Windows8Palette();

        public FontFamily FontFamily { get; set; }
        public FontFamily FontFamilyLight { get; set; }
        public FontFamily FontFamilyStrong { get; set; }
        public double FontSize { get; set; }
        public double FontSizeL { get; set; }
        public double FontSizeS { get; set; }
        public double FontSizeXL { get; set; }
        public double FontSizeXS { get; set; }
        public double FontSizeXXL { get; set; }
        public double FontSizeXXXL { get; set; }
        public Color BasicColor { get; set; }
    }
}
