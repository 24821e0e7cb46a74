/*
 * Multi-binding converter that turns an item and a dotted member path into display text. It walks
 * public instance properties or fields by name, ignoring case, and calls ToString on whatever it
 * reaches. A missing item gives an empty string, and an empty path gives the item's own text.
 */
using System;
using System.Globalization;
using System.Reflection;
using GarmeLin.ValueConverters;

namespace GarmeLin.GuiElements.Common
{
    public class DisplayMemberPathMultiConverter : BaseMultiValueConverter<DisplayMemberPathMultiConverter>
    {
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var item = values.Length > 0 ? values[0] : null;
            var memberPath = values.Length > 1 ? values[1] as string : null;

            if (item == null)
                return string.Empty;

            if (string.IsNullOrWhiteSpace(memberPath))
                return item.ToString() ?? string.Empty;

            object current = item;
            // For example, the path "Owner.Name" reads Owner on the item and then Name on that
            // result. A null anywhere along the way stops the walk and yields an empty string.
            foreach (var memberName in memberPath.Split('.'))
            {
                if (current == null)
                    break;

                var type = current.GetType();

                var property = type.GetProperty(memberName, MemberFlags);
                if (property != null)
                {
                    current = property.GetValue(current, null);
                    continue;
                }

                var field = type.GetField(memberName, MemberFlags);
                if (field != null)
                {
                    current = field.GetValue(current);
                    continue;
                }

                // A segment that matches neither a property nor a field falls back to the whole
                // item, so a wrong path shows item.ToString() rather than nothing.
                current = item;
                break;
            }

            return current?.ToString() ?? string.Empty;
        }
    }
}
