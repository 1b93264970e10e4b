/*
 * Applies the Telerik Windows8 theme process-wide, gives that palette one font family and a
 * uniform size of 12, and sets its base color. When an application is passed, it then merges three
 * XAML resource dictionaries from the TorteVo.ResourceDictionary assembly into that application's
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace TorteVo.ResourceDictionary
{
    public class ThemeSetting
    {
        public static void SetTheme(Application app)
        {
            StyleManager.ApplicationTheme = new Windows8Theme();//主题设置
            //设置特定Theme的字体样式，Palette字体的通用字体全局设置
            Windows8Palette.Palette.FontFamily = new FontFamily("Microsoft YaHei");
            Windows8Palette.Palette.FontFamilyLight = new FontFamily("Microsoft YaHei");
            Windows8Palette.Palette.FontFamilyStrong = new FontFamily("Microsoft YaHei");
            // Every size variant from XS to XXXL is set to 12, so the palette's size variants
            // render alike.
            Windows8Palette.Palette.FontSize = 12;
            Windows8Palette.Palette.FontSizeL = 12;
            Windows8Palette.Palette.FontSizeS = 12;
            Windows8Palette.Palette.FontSizeXL = 12;
            Windows8Palette.Palette.FontSizeXS = 12;
            Windows8Palette.Palette.FontSizeXXL = 12;
            Windows8Palette.Palette.FontSizeXXXL = 12;
            //设置特定Theme的基色
            Windows8Palette.Palette.BasicColor = (Color)ColorConverter.ConvertFromString("#77C1DAFF");

            // A null app skips only the dictionary merge, because the theme and palette settings
            // above are static.
            if(app != null)
            {
                var systemWindowsDict = new System.Windows.ResourceDictionary();
                // The "assembly;component/path" relative URI loads the XAML file embedded in that
                // named assembly.
                systemWindowsDict.Source = new Uri("TorteVo.ResourceDictionary;component/System.Windows.xaml", UriKind.Relative);
                app.Resources.MergedDictionaries.Add(systemWindowsDict);

                System.Windows.ResourceDictionary telerikControlsDict = new System.Windows.ResourceDictionary();
                telerikControlsDict.Source = new Uri("TorteVo.ResourceDictionary;component/Telerik.Windows.Controls.xaml", UriKind.Relative);
                // Later merged dictionaries win key lookups, so the Telerik dictionaries override
                // duplicate keys from System.Windows.xaml. Each call adds these dictionaries
                // again.
                app.Resources.MergedDictionaries.Add(telerikControlsDict);

                System.Windows.ResourceDictionary telerikInputDict = new System.Windows.ResourceDictionary();
                telerikInputDict.Source = new Uri("TorteVo.ResourceDictionary;component/Telerik.Windows.Controls.Input.xaml", UriKind.Relative);
                app.Resources.MergedDictionaries.Add(telerikInputDict);
            }
            
        }
    }
}
