/*
 * Separator that, when constructed, looks up the style keyed by its own type and applies it. If
 * none is found, Style is set to null.
 */
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    public class MContextMenuSeparator : Separator
    {
        static MContextMenuSeparator()
        {
        }

        public MContextMenuSeparator()
        {
            Style = TryFindResource(typeof(MContextMenuSeparator)) as System.Windows.Style;
        }
    }
}
