/*
 * Holds an image file's name, path, size in bytes, format, pixel dimensions and color depth for
 * the image info view.
 */
namespace GarmeLin.GuiElements.Common
{
    public class MImageInformation
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public string FileFormat { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public int ColorDepth { get; set; }
    }
}
