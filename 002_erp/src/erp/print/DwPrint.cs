using Android.Content;
using Android.Graphics;
using Android.OS;
using Java.IO;

namespace erp.print
{
    /// <summary>
    ///  类型：自定义
    /// </summary>
    public class DwPrint
    {
    }
}
