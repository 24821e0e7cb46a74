/*
 * Maps icon glyph values to the font that draws them: the bits above the low 16 select the icon
 * set, which indexes Families. Example: 0x1f0b0 shifted right by 16 is 1, FONT_AWESOME, while
 * IconNone gives 0, UNDEFINED, whose family is null.
 */
global using FontIcon = GarmeLin.Icons.FontIcon;
using System.Windows.Media;

namespace GarmeLin.Icons.FontIcon
{
    public enum FontIconSet
    {
        UNDEFINED,
        FONT_AWESOME
    }

    public enum FontIconType
    {
        IconNone = 0,
        None = IconNone,
        IconFilterApply = 0x1f0b0,
        IconWindowClose = 0x1f410,
        IconFitHeight = 0x1f338,
        IconFitWidth = 0x1f337
    }

    public static class FontIconUtil
    {
        private static readonly FontFamily[] Families = { null, new FontFamily("Font Awesome 5 Free") };

        public static FontIconSet GetFontIconSet(FontIconType type) => (FontIconSet)((int)type >> 16);

        public static FontFamily GetFontIconFamily(FontIconType type) => Families[(int)GetFontIconSet(type)];
    }
}
