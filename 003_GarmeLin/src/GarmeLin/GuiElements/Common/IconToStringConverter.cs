using GarmeLin.Icons.FontIcon;
using GarmeLin.ValueConverters;
using System;
using System.Globalization;

namespace GarmeLin.GuiElements.Common
{
    /// <summary>
	/// this special value converter converts a FontIconType to a string containing the character that represents
    /// this icon within the FontAwsome font.
	/// </summary>
    public class IconToStringConverter : BaseValueConverter<IconToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontIconType type = (FontIconType)value;
            // None maps to null, so no glyph is drawn.
            if (type == FontIconType.None)
                return null;
            // Only the low 16 bits are kept, the range of one UTF-16 char; for example 0x1F015
            // becomes 0xF015.
            return System.Convert.ToChar((int)type & 0xffff).ToString();
        }
    }
}
