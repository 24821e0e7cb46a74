/*
 * Holds a piece of log text together with a System.Drawing.Color for it.
 */
namespace baseclass
{
    public class LogTextColor
    {
        public System.Drawing.Color TextColor;
        public string Text;
    }
}
