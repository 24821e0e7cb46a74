using GarmeLin.Icons.FontIcon;
using GarmeLin.ValueConverters;
using System;
using System.Globalization;
using System.Windows;

namespace GarmeLin.GuiElements.Common
{
    /// <summary>
	/// this special value converter converts a FontIconType value to a visibility so we can show or hide a FontIcon
    /// accordingly.
	/// </summary>
    public class IconToVisibilityConverter : BaseValueConverter<IconToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed rather than Hidden, so an icon of None takes no layout space.
            return (FontIconType)value == FontIconType.None ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
