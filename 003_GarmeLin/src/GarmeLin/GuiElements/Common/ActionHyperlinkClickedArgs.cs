using System;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    /// <summary>
    /// Event data for a hyperlink in the DataGrid that was clicked.
    /// </summary>
    public class ActionHyperlinkClickedArgs : EventArgs
    {
        /// <summary>
        /// Gets the column definition.
        /// </summary>
        public ColumnDef ColumnDef { get; private set; }

        /// <summary>
        /// Gets the associated data object.
        /// </summary>
        public object Dto { get; private set; }

        /// <summary>
        /// Gets the clicked link text.
        /// </summary>
        public string LinkText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ActionHyperlinkClickedArgs class.
        /// </summary>
        public ActionHyperlinkClickedArgs(ColumnDef columnDef, object dto, string linkText)
        {
            // Values are stored exactly as passed, with no null checks. The private setters keep
            // every handler seeing what the raiser supplied.
            ColumnDef = columnDef;
            Dto = dto;
            LinkText = linkText;
        }
    }
}
