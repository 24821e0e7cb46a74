/*
 * Holds the application-wide log window instance for other code to reach.
 */
using GarmeLin.GuiElements.Windows;

namespace GarmeLin.Startup
{
    public static class StartupManager
    {
        public static LogWindow LogWindow { get; set; }
    }
}
