/*
 * Template selector base that carries a grid column definition for subclasses.
 */
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    public class BaseDataTemplateSelector : DataTemplateSelector
    {
        public ColumnDef ColumnDef { get; set; }
    }
}
