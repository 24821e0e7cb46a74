/*
 * Shows image details. CreateDataContext turns an MImageInformation into a form group and adds
 * preformatted size and resolution entries for the XAML to bind to.
 */
using GarmeLin.Model.Transform;
using GarmeLin.Utils;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    /// <summary>
    /// Interaction logic for MImageViewerInfo.xaml
    /// </summary>
    public partial class MImageViewerInfo : UserControl
    {
        public MImageViewerInfo()
        {
            InitializeComponent();
        }

        public void CreateDataContext(MImageInformation imageInfo)
        {
            var formGroup = Dto2Model.CreateFormGroup(imageInfo);

            string fileSizeFormat = StringUtil.GetResourceText("MImageViewerInfoFileSizeFormat");
            // Divides by 1024.0 to get kilobytes, e.g. 2048 bytes becomes 2.0. The format string
            // receives the kilobyte value as argument 0 and the raw byte count as argument 1.
            double fileSizeKBytes = imageInfo.FileSize / 1024.0;
            var formElementSize = Dto2Model.CreateFormElement(string.Format(fileSizeFormat, fileSizeKBytes, imageInfo.FileSize));
            formGroup.Properties["FormattedFileSize"] = formElementSize;

            var formElementResolution = Dto2Model.CreateFormElement(string.Format(StringUtil.GetResourceText("MImageViewerInfoResolutionFormat"), imageInfo.ImageWidth, imageInfo.ImageHeight));
            formGroup.Properties["FormattedResolution"] = formElementResolution;

            // The data context is set on the inner root element rather than on the control.
            _layoutRoot.DataContext = formGroup;
        }
    }
}
