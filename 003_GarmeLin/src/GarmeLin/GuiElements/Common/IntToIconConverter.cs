using GarmeLin.Icons.FontIcon;
using GarmeLin.ValueConverters;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GarmeLin.GuiElements.Common
{
  /// <summary>
  /// this special value converter converts an int value (passed by Svg) to a FontIconType.
  /// </summary>
  [ValueConversion(typeof(int), typeof(FontIconType))]
  public class IntToIconConverter : BaseValueConverter<IntToIconConverter>
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any int is cast, even one with no named FontIconType member; every other value, null
      // included, gives null.
      if (value is int)
        return (FontIconType)(int)value;

      return null;
    }
  }
}
