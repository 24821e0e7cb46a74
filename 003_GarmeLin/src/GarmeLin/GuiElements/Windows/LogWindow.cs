/*
 * Read-only, scrolling text window for log output.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Windows
{
    public class LogWindow : Window
    {
        private readonly TextBox _logText = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public LogWindow()
        {
            Title = "Log";
            Content = _logText;
        }

        /// <summary>
        /// Text is appended exactly as given, with no line break added, then the view scrolls to
        /// the end so the latest output stays visible.
        /// </summary>
        public void AddLogLine(string line)
        {
            _logText.AppendText(line);
            _logText.ScrollToEnd();
        }
    }
}
