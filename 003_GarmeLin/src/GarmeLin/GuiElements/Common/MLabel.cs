/*
 * A Label with a Type dependency property that defaults to Item. Each instance looks up and
 * assigns the style registered under the MLabel type key when it is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    public class MLabel : Label
    {
        public enum LabelType
        {
            FontHeadline,
            FontTitle,
            FontSubtitle,
            FontBase,
            FontBody,
            FontBodySmall,
            FontLink,
            FontLinkSmall,
            FontCaption,
            FontNumerals,
            FontNumeralsSmall,
            Group,
            Item,
            ItemValue
        }

        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(LabelType), typeof(MLabel), new PropertyMetadata(LabelType.Item));

        public MLabel()
        {
            // TryFindResource returns null when no resource is found, and the "as" cast yields
            // null when the resource is not a Style. Either null assignment leaves the Style
            // property unset.
            this.Style = this.TryFindResource(typeof(MLabel)) as Style;
        }

        public LabelType Type
        {
            get { return (LabelType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
    }
}
