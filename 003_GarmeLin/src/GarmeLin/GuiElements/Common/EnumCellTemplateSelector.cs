/*
 * Picks the data template for an enum cell by resource key, based on the column's EnumDisplayMode,
 * and looks it up from the container's resources.
 */
using GarmeLin.Utils;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    internal class EnumCellTemplateSelector : BaseDataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var dataTemplateName = "MDataGridEnumCellTemplate";
            if (ColumnDef != null)
            {
                switch (ColumnDef.EnumDisplayMode)
                {
                    case EnumDisplayMode.TextOnly:
                        dataTemplateName = "MDataGridEnumTextOnlyCellTemplate";
                        break;
                    case EnumDisplayMode.IconOnly:
                        dataTemplateName = "MDataGridEnumIconOnlyCellTemplate";
                        break;
                }

            }
            // If the key is not found, or the resource is not a DataTemplate, the result is null
            // rather than an exception.
            return ((FrameworkElement)container).TryFindResource(dataTemplateName) as DataTemplate;
        }
    }
}
