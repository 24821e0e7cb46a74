/*
 * Shows a font icon in a TextBlock. When Icon changes, the callback looks up the icon's font set
 * and switches FontFamily only when that set differs from the one recorded in _iconSet. Setting
 * IconNone returns early and leaves the current font and the recorded set unchanged.
 */
using GarmeLin.Icons.FontIcon;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    public class MIcon : TextBlock
    {
        #region Properties

        /// <summary>
        /// Starts as UNDEFINED, so the first icon whose set differs from it applies a font family.
        /// </summary>
        private FontIconSet _iconSet = FontIconSet.UNDEFINED;

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontIconType), typeof(MIcon), new FrameworkPropertyMetadata(FontIconType.IconNone, new PropertyChangedCallback(OnIconChanged)));

        public FontIconType Icon
        {
            get { return (FontIconType)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        static MIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MIcon), new FrameworkPropertyMetadata(typeof(MIcon)));

        }
        #endregion

        private static void OnIconChanged(object sender, DependencyPropertyChangedEventArgs o)
        {
            if (sender is MIcon ico)
            {
                FontIconType fIconType = (FontIconType)o.NewValue;
                if(fIconType == FontIconType.IconNone)
                {
                    return;
                }

                FontIconSet fontIconSet = FontIconUtil.GetFontIconSet(fIconType);
                // Icons from the same set reuse the font already applied, and FontFamily is not
                // reassigned.
                if (fontIconSet != ico._iconSet)
                {
                    ico._iconSet = fontIconSet;
                    ico.FontFamily = FontIconUtil.GetFontIconFamily(fIconType);
                }
            }
        }
    }
}
