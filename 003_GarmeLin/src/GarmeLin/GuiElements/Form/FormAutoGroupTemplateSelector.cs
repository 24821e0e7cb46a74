namespace GarmeLin.GuiElements.Form {

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using GarmeLin.Model;
    using GarmeLin.Model.FormElements;
    using GarmeLin.Model.Transform;


    /// <summary>
    /// 
    /// </summary>
    public class FormAutoGroupTemplateSelector : DataTemplateSelector {

        /// <summary>
        /// 
        /// </summary>
        public override DataTemplate SelectTemplate(Object item, DependencyObject container) {

            // Fallback key for items that are neither a pair nor a FormGroup, and for pair values
            // that match none of the four branches.
            string templateName = "FormAutoGroupEmptyTemplate";

            if ( item is KeyValuePair<String, FormElement> ) {
                KeyValuePair<String, FormElement> formElementPair = (KeyValuePair<String, FormElement>)item;

                if ( formElementPair.Value is FormField ) {
                    templateName = SelectFormFieldTemplateName((FormField)formElementPair.Value);
                } else if ( formElementPair.Value is FormGroup ) {
                    templateName = SelectFormGroupTemplateName((FormGroup)formElementPair.Value);
                } else if ( formElementPair.Value is FormList ) {
                    templateName = "FormAutoGroupEmptyTemplate";
                } else if ( formElementPair.Value is FormDictionary ) {
                    templateName = "FormAutoGroupEmptyTemplate";
                }


            } else if ( item is FormGroup ) {
                templateName = SelectFormGroupTemplateName((FormGroup)item);

            }

            // TryFindResource searches the container's resource scope upward and returns null
            // instead of throwing when the key is absent; the as-cast also yields null if the
            // resource is not a DataTemplate.
            return ((FrameworkElement)container).TryFindResource(templateName) as DataTemplate;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="formGroup"></param>
        /// <returns></returns>
        private string SelectFormGroupTemplateName(FormGroup formGroup) {

            string templateName;

            // Exact type comparison, so a subclass of MinMaxRange or MinTypMax gets the empty
            // template.
            if ( formGroup.DtoType == typeof(MinMaxRange) ) {
                templateName = "FormAutoFieldMinMaxRangeTemplate";
            } else if ( formGroup.DtoType == typeof(MinTypMax) ) {

                // Equals is called on the constant, so a null SubType simply selects the MinTypMax
                // template.
                if ( MinTypMax.DIMENSION_SUBTYPE.Equals(formGroup.SubType) ) {
                    templateName = "FormAutoFieldDimensionTemplate";
                } else {
                    templateName = "FormAutoFieldMinTypMaxTemplate";
                }
            } else {
                templateName = "FormAutoGroupEmptyTemplate"; ;
            }

            return templateName;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="formField"></param>
        /// <returns></returns>
        private string SelectFormFieldTemplateName(FormField formField) {

            string templateName = "FormAutoFieldEmptyTemplate";

            // determine the type of the FormField
            Type itemType = formField.GetType().GetGenericArguments()[0];

            // Boolean and DateTime are tested before Dto2Model.IsBaseType, so they get the check
            // box or date picker even if that check would accept them too; plain and nullable
            // forms both match.
            if ( itemType == typeof(Boolean?) || itemType == typeof(Boolean) ) {
                templateName = "FormAutoFieldCheckBoxTemplate";

            } else if ( itemType == typeof(DateTime?) || itemType == typeof(DateTime) ) {
                templateName = "FormAutoFieldFormDatePickerTemplate";

            } else if ( Dto2Model.IsBaseType(itemType, null) ) {
                // A non-null ComboItemsSource turns a plain field into a combo box; types rejected
                // by IsBaseType keep FormAutoFieldEmptyTemplate.
                if ( formField.ComboItemsSource != null ) {
                    templateName = "FormAutoFieldComboBoxTemplate";
                } else {
                    templateName = "FormAutoFieldTextBoxTemplate";
                }
            }

            return templateName;
        }
    }
}
