/*
 * A WPF image viewer control that loads a BitmapImage from a file, stream, URL download, byte
 * array or the clipboard, and lets the user zoom, rotate, pan, print, save and inspect it. Every
 * loader hands the shared _imageInfo to ImageUtil.GetBitmapSourceFromStream and stores the result
 * in Image. GetImageInformation and PrintImage read _imageInfo back later, and setting Image to
 * null resets it. Zoom, fit and rotation only change the ZoomPercent, Angle and FitButtonIcon
 * dependency properties, which the XAML binds to. While page controls are enabled and no toolbar
 * is shown, user interaction fades an overlay in, and a one-shot timer fades it out again.
 */
using GarmeLin.Icons;
using GarmeLin.Utils;
using GarmeLin.Workspace;
using GarmeLin.GuiElements.Util;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GarmeLin.GuiElements.Common
{
    public partial class MImageViewer : UserControl
    {
        private static readonly IGuiLog Log = GuiLog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Bounds in percent for ZoomPercent, 10 to 1000 by default; the ZoomPercent setter clamps
        /// against them.
        /// </summary>
        public static readonly DependencyProperty ZoomMinProperty =
            DependencyProperty.Register("ZoomMin", typeof(double), typeof(MImageViewer), new PropertyMetadata(10.0));

        public static readonly DependencyProperty ZoomMaxProperty =
            DependencyProperty.Register("ZoomMax", typeof(double), typeof(MImageViewer), new PropertyMetadata(1000.0));

        public static readonly DependencyProperty ZoomPercentProperty =
            DependencyProperty.Register("ZoomPercent", typeof(double), typeof(MImageViewer), new PropertyMetadata(100.0));

        /// <summary>
        /// Rotation in degrees; the rotate methods keep it at 0, 90, 180 or 270, and SaveImageAsync
        /// applies it as a clockwise RotateTransform.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(int), typeof(MImageViewer), new PropertyMetadata(0));

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(BitmapImage), typeof(MImageViewer), new PropertyMetadata(null));

        public static readonly DependencyProperty HasToolbarProperty =
            DependencyProperty.Register("HasToolbar", typeof(bool), typeof(MImageViewer), new PropertyMetadata(false));

        public static readonly DependencyProperty HasPageControlProperty =
            DependencyProperty.Register("HasPageControl", typeof(bool), typeof(MImageViewer), new PropertyMetadata(true));

        /// <summary>
        /// Icon for the single fit button, which also records which fit ToggleFitImage performs
        /// next: IconFitWidth means fit to width.
        /// </summary>
        public static readonly DependencyProperty FitButtonIconProperty =
            DependencyProperty.Register("FitButtonIcon", typeof(FontIcon.FontIconType), typeof(MImageViewer), new PropertyMetadata(FontIcon.FontIconType.IconFitWidth));

        public static readonly DependencyProperty InputBackgroundProperty =
            DependencyProperty.Register("InputBackground", typeof(Brush), typeof(MImageViewer), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Multiplier per zoom step: from 100, one ZoomIn gives 120 and a second gives 144, and one
        /// ZoomOut gives about 83.33.
        /// </summary>
        public const double DefaultZoomFactor = 1.2;

        /// <summary>
        /// Pointer position and scroll offsets saved at the start of a mouse drag; the move handler
        /// measures the drag against them.
        /// </summary>
        private Point _scrollMousePoint;
        private double _hOffset;
        private double _vOffset;
        private ImageInfo _imageInfo = new ImageInfo();

        /// <summary>
        /// Created lazily by showControls and reused, so one timer counts down the hide delay for
        /// the overlay.
        /// </summary>
        private System.Timers.Timer controlsHideTimer;
        /// <summary>
        /// Tracks whether the overlay is shown, so a fade-in starts only after the fade-out has
        /// finished and hidden it.
        /// </summary>
        private bool isControlsVisible = false;

        public MImageViewer()
        {
            InitializeComponent();
            // The XAML bindings inside the layout root resolve against this control's own
            // dependency properties.
            this._layoutRoot.DataContext = this;
            // The same handler on KeyDown and KeyUp refreshes the cursor whenever Ctrl is pressed
            // or released.
            this.ImageScrollViewer.KeyDown += KeyHandler();
            this.ImageScrollViewer.KeyUp += KeyHandler();
        }

        /// <summary>
        /// Button handlers call showControls where the button should also restart the overlay's
        /// hide countdown.
        /// </summary>
        private void ButtonFit_Click(object sender, RoutedEventArgs e)
        {
            showControls();
            ToggleFitImage();
        }

        private void ButtonRotate_Click(object sender, RoutedEventArgs e)
        {
            showControls();
            RotateRight();
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintImage();
        }

        private void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowImageInfoDialog();
        }

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        private void ButtonRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            RotateLeft();
        }

        private void ButtonRotateRight_Click(object sender, RoutedEventArgs e)
        {
            RotateRight();
        }

        private void ButtonFitHeight_Click(object sender, RoutedEventArgs e)
        {
            FitHeight();
        }

        private void ButtonFitWidth_Click(object sender, RoutedEventArgs e)
        {
            FitWidth();
        }

        /// <summary>
        /// Returns a handler that shows the ScrollAll cursor while Ctrl is held and the arrow
        /// otherwise. This hints that Ctrl plus the wheel zooms.
        /// </summary>
        private KeyEventHandler KeyHandler()
        {
            return (s, e) =>
            {
                bool ctrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                this.ImageScrollViewer.Cursor = ctrlPressed
                    ? Cursors.ScrollAll
                    : Cursors.Arrow;
            };
        }

        private void ZoomIn()
        {
            // The ZoomPercent setter clamps the result, so repeated zooming stops at ZoomMax or
            // ZoomMin.
            ZoomPercent *= DefaultZoomFactor;
        }

        private void ZoomOut()
        {
            ZoomPercent /= DefaultZoomFactor;
        }

        private void ImageMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            showControls();

            // With Ctrl held, the wheel direction picks zoom in or out, one step per event
            // whatever the size of Delta.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }

                e.Handled = true;
            }
            else
            {
                // Without Ctrl the wheel scrolls vertically by Delta; a positive Delta (wheel away
                // from the user) moves the content up. Both branches mark the event handled so the
                // ScrollViewer does not scroll a second time.
                this.ImageScrollViewer.ScrollToVerticalOffset(this.ImageScrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        // drag image with mouse
        private void ImageScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when the press lands inside the viewport minus its 10-pixel
            // margin. Presses on the scrollbars to the right or below are left to the
            // ScrollViewer.
            this._scrollMousePoint = e.GetPosition(this.ImageScrollViewer);

            if (this._scrollMousePoint.X < this.GetViewportWidth()
                && this._scrollMousePoint.Y < this.GetViewportHeight())
            {
                this._hOffset = this.ImageScrollViewer.HorizontalOffset;
                this._vOffset = this.ImageScrollViewer.VerticalOffset;

                // Capturing the mouse keeps move events arriving when the pointer leaves the
                // viewport during the drag, and the move handler scrolls only while capture is
                // held.
                this.ImageScrollViewer.CaptureMouse();
                this.ImageScrollViewer.Cursor = Cursors.ScrollAll;

                showControls();
            }
        }

        private void ImageScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.ImageScrollViewer.IsMouseCaptured)
            {
                // New offset = start offset + (start point - current point). Dragging the pointer
                // 50 pixels left scrolls 50 pixels further right, so the image follows the
                // pointer.
                this.ImageScrollViewer.ScrollToHorizontalOffset(this._hOffset + (this._scrollMousePoint.X - e.GetPosition(this.ImageScrollViewer).X));
                this.ImageScrollViewer.ScrollToVerticalOffset(this._vOffset + (this._scrollMousePoint.Y - e.GetPosition(this.ImageScrollViewer).Y));
            }
        }

        private void ImageScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs on every left button release, whether or not a drag was started.
            this.ImageScrollViewer.ReleaseMouseCapture();
            this.ImageScrollViewer.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Picks the smaller of the width and height ratios so the whole image fits in the
        /// viewport. With a usable viewport of 800x600 and a 1600x800 image, the ratios are 50 and
        /// 75, so zoom becomes 50. The icon is then set to offer the other fit next. Image.Width
        /// and Height are used as they are, without regard to Angle.
        /// </summary>
        public void FitImage()
        {
            if (this.Image != null)
            {
                double hundredScaleWidth = (this.GetViewportWidth() / this.Image.Width) * 100;
                double hundredScaleHeight = (this.GetViewportHeight() / this.Image.Height) * 100;

                if (hundredScaleWidth < hundredScaleHeight)
                {
                    this.ZoomPercent = hundredScaleWidth;
                    FitButtonIcon = FontIcon.FontIconType.IconFitHeight;
                }
                else
                {
                    this.ZoomPercent = hundredScaleHeight;
                    FitButtonIcon = FontIcon.FontIconType.IconFitWidth;
                }
            }
        }

        /// <summary>
        /// Alternates the fits: FitWidth sets the icon to IconFitHeight and FitHeight sets it back
        /// to IconFitWidth, so successive clicks switch between fitting the width and fitting the
        /// height.
        /// </summary>
        public void ToggleFitImage()
        {
            if (this.Image != null)
            {
                if (FitButtonIcon == FontIcon.FontIconType.IconFitWidth)
                {
                    FitWidth();
                }
                else
                {
                    FitHeight();
                }
            }
        }

        private void FitWidth()
        {
            if (this.Image == null) return;

            FitButtonIcon = FontIcon.FontIconType.IconFitHeight;

            // At 90 or 270 degrees the image's height lies across the screen, so it is measured
            // against the viewport width. With a usable width of 800 and a 400x1000 image at 90,
            // zoom becomes 80.
            if (this.Angle == 0 || this.Angle == 180)
            {
                this.ZoomPercent = (this.GetViewportWidth() / this.Image.Width) * 100;
            }
            else
            {
                this.ZoomPercent = (this.GetViewportWidth() / this.Image.Height) * 100;
            }
        }

        private void FitHeight()
        {
            if (this.Image == null) return;

            FitButtonIcon = FontIcon.FontIconType.IconFitWidth;

            // Mirror of FitWidth: at 90 or 270 degrees the image width is what runs vertically on
            // screen.
            if (this.Angle == 0 || this.Angle == 180)
            {
                this.ZoomPercent = (this.GetViewportHeight() / this.Image.Height) * 100;
            }
            else
            {
                this.ZoomPercent = (this.GetViewportHeight() / this.Image.Width) * 100;
            }
        }

        /// <summary>
        /// Keeps 10 pixels of slack so a fitted image stays clear of the edge. A viewport smaller
        /// than 10 yields a negative size, and the ZoomPercent clamp then turns it into ZoomMin.
        /// </summary>
        private double GetViewportHeight()
        {
            return this.ImageScrollViewer.ViewportHeight - 10;
        }

        private double GetViewportWidth()
        {
            return this.ImageScrollViewer.ViewportWidth - 10;
        }

        /// <summary>
        /// Steps clockwise through 0, 90, 180, 270 and wraps back to 0. Any value of 270 or more
        /// wraps to 0.
        /// </summary>
        public void RotateRight()
        {
            if (this.Angle >= 270)
            {
                this.Angle = 0;
            }
            else
            {
                this.Angle += 90;
            }
        }

        /// <summary>
        /// Steps the other way, wrapping any value of 0 or less to 270.
        /// </summary>
        public void RotateLeft()
        {
            if (this.Angle <= 0)
            {
                this.Angle = 270;
            }
            else
            {
                this.Angle -= 90;
            }
        }

        public double ZoomMin
        {
            get { return (double)this.GetValue(ZoomMinProperty); }
            set { this.SetValue(ZoomMinProperty, value); }
        }

        public double ZoomMax
        {
            get { return (double)this.GetValue(ZoomMaxProperty); }
            set { this.SetValue(ZoomMaxProperty, value); }
        }

        public double ZoomPercent
        {
            get { return (double)this.GetValue(ZoomPercentProperty); }
            set
            {
                // Clamps to the range ZoomMin to ZoomMax: with the defaults, 5 becomes 10 and 1500
                // becomes 1000. Only assignments through this CLR wrapper are clamped, because WPF
                // bindings call SetValue on the dependency property directly.
                double correctedValue = Math.Min(Math.Max(value, ZoomMin), ZoomMax);
                this.SetValue(ZoomPercentProperty, correctedValue);
            }
        }

        public int Angle
        {
            get { return (int)this.GetValue(AngleProperty); }
            set { this.SetValue(AngleProperty, value); }
        }

        public BitmapImage Image
        {
            get { return this.GetValue(ImageProperty) as BitmapImage; }
            set {
                this.SetValue(ImageProperty, value);

                // Clearing the image also clears the recorded source details, so
                // GetImageInformation then shows no stale file data.
                if (value == null)
                {
                    _imageInfo.ResetImageInfo();
                }
            }
        }

        public bool HasToolbar
        {
            get { return (bool)this.GetValue(HasToolbarProperty); }
            set { this.SetValue(HasToolbarProperty, value); }
        }

        public bool HasPageControl
        {
            get { return (bool)this.GetValue(HasPageControlProperty); }
            set { this.SetValue(HasPageControlProperty, value); }
        }

        public FontIcon.FontIconType FitButtonIcon
        {
            get { return (FontIcon.FontIconType)this.GetValue(FitButtonIconProperty); }
            set { this.SetValue(FitButtonIconProperty, value); }
        }

        public Brush InputBackground
        {
            get { return this.GetValue(InputBackgroundProperty) as Brush; }
            set { this.SetValue(InputBackgroundProperty, value); }
        }

        /*
         *  Stage BitmapImage from different sources 
         */

        public async Task<bool> OpenDocumentAsync(string filePath)
        {
            // A null, empty or whitespace path returns false without touching the current image.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            Log.Debug("Open image file: " + filePath);

            // Loading runs on the control's dispatcher because it assigns Image. Any exception is
            // logged and turned into false, and the previous image stays in place.
            return await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // FileShare.Read and FileShare.Delete let other processes read or delete the
                    // file while it is open. The stream is closed as soon as the helper returns.
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                    {
                        this.Image = ImageUtil.GetBitmapSourceFromStream(filePath, fs, _imageInfo);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("EXCEPTION: Open image file from file " + filePath + " failed", ex);
                }

                return false;
            });
        }

        /// <summary>
        /// The caller keeps ownership of the stream: it is not disposed here, and name is used only
        /// for logging and as the source name handed to the helper.
        /// </summary>
        public async Task<bool> OpenFromStreamAsync(Stream stream, string name)
        {
            if (stream == null)
            {
                return false;
            }

            Log.Debug("Open image from stream: " + name);

            return await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    this.Image = ImageUtil.GetBitmapSourceFromStream(name, stream, _imageInfo);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("EXCEPTION: Open Image from stream " + name + " failed", ex);
                }

                return false;
            });
        }

        /// <summary>
        /// Unlike the other loaders, this one first downloads the bytes asynchronously and then
        /// loads them from memory.
        /// </summary>
        public async Task<bool> OpenFromUrlAsync(string sourceUrl)
        {
            if (!string.IsNullOrWhiteSpace(sourceUrl))
            {
                Log.Debug("Open image from url: " + sourceUrl);

                try
                {
                    byte[] downloadedData = await DownloadUtil.DownloadDataAsync(DownloadUtil.DownloadMethod.DEFAULT, sourceUrl, null, null);

                    // Null or empty download data falls through to false, just as an exception
                    // does.
                    if (downloadedData != null && downloadedData.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(downloadedData))
                        {
                            // If the URL ends in an accepted image extension, its last path
                            // segment becomes the recorded name, for example "b.png" for a URL
                            // ending in "/b.png". Otherwise the marker name for web sources is
                            // recorded.
                            string fileNameOrUrl = ImageInfo.FILEPATH_FROM_WEB;

                            if (StringUtil.EndsWithIgnoreCaseAny(sourceUrl, FileUtil.ACCEPTED_IMAGE_FORMATS))
                            {
                                fileNameOrUrl = Path.GetFileName(sourceUrl);
                            }

                            this.Image = ImageUtil.GetBitmapSourceFromStream(fileNameOrUrl, ms, _imageInfo);
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("EXCEPTION: Open Image from URL: " + sourceUrl + " failed", ex);
                }

                return false;
            }

            return false;
        }

        public async Task<bool> OpenImageFromByteArrayAsync(byte[] byteArray)
        {
            // A null or empty array returns false at once. Otherwise the bytes are loaded under
            // the byte-array marker name.
            if (byteArray == null || byteArray.Length == 0)
            {
                return false;
            }

            Log.Debug("Open image from byte array size: " + byteArray.Length);

            return await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(byteArray))
                    {
                        this.Image = ImageUtil.GetBitmapSourceFromStream(ImageInfo.FILEPATH_FROM_BYTEARRAY, ms, _imageInfo);
                    }

                    return true;
                }
                catch (FormatException ex)
                {
                    Log.Error("EXCEPTION: Open image file from byte array failed:", ex);
                }

                return false;
            });
        }

        public async Task<string> PasteImageFromClipboardAsync()
        {
            // The Windows Forms clipboard check gates the whole paste. The WPF clipboard is read
            // afterwards to choose among PNG data, a file drop list and a plain bitmap, in that
            // order.
            if (System.Windows.Forms.Clipboard.ContainsImage())
            {
                Log.Debug("Paste image from clipboard");

                return await this.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        string fileNameOrUrl = ImageInfo.FILEPATH_FROM_CLIPBOARD;
                        DataObject data = (DataObject)Clipboard.GetDataObject();
                        string[] formats = data.GetFormats();

                        // PNG data is preferred. The stream is rewound before loading, and the
                        // recorded name gets a .png suffix.
                        if (Array.Exists(formats, (e) => e == "PNG"))
                        {
                            MemoryStream ms = data.GetData("PNG") as MemoryStream;
                            ms.Position = 0;
                            fileNameOrUrl = ImageInfo.FILEPATH_FROM_CLIPBOARD + ".png";

                            this.Image = ImageUtil.GetBitmapSourceFromStream(fileNameOrUrl, ms, _imageInfo);
                        }
                        else if (Array.Exists(formats, (e) => e == DataFormats.FileDrop))
                        {
                            // Only the first dropped file is loaded, opened with the same sharing
                            // flags as OpenDocumentAsync. The returned name is that file's path.
                            string[] data2 = data.GetData(DataFormats.FileDrop) as string[];

                            if (data2 != null)
                            {
                                fileNameOrUrl = data2[0];

                                using (FileStream fs = File.Open(fileNameOrUrl, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                                {
                                    this.Image = ImageUtil.GetBitmapSourceFromStream(fileNameOrUrl, fs, _imageInfo);
                                }
                            }
                        }
                        else
                        {
                            // Fallback: the Windows Forms image is re-encoded as PNG into memory,
                            // and the stream is rewound so the decoder reads it from the start.
                            System.Drawing.Image image = System.Windows.Forms.Clipboard.GetImage();

                            using (MemoryStream ms = new MemoryStream())
                            {
                                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                ms.Position = 0;

                                this.Image = ImageUtil.GetBitmapSourceFromStream(fileNameOrUrl, ms, _imageInfo);
                            }
                        }

                        Log.Debug("Paste image from clipboard: " + fileNameOrUrl);

                        // The caller receives the recorded name or path. Null means no image was
                        // on the clipboard or a FormatException occurred.
                        return fileNameOrUrl;
                    }
                    catch (FormatException ex)
                    {
                        Log.Error("EXCEPTION: Image file open from clipboard failed:", ex);
                    }

                    return null;
                });
            }

            return null;
        }

        /// <summary>
        /// Copies the current Image unrotated. It returns false if no image is loaded or a
        /// FormatException is caught.
        /// </summary>
        public async Task<bool> CopyImageToClipboardAsync()
        {
            if (this.Image != null)
            {
                Log.Debug("Copy image to clipboard");

                return await this.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        System.Windows.Clipboard.SetImage(this.Image);
                        return true;
                    }
                    catch (FormatException ex)
                    {
                        Log.Error("EXCEPTION: Image file copy to clipboard failed:", ex);
                    }

                    return false;
                });
            }

            return false;
        }

        /* 
         * Save image to file
         */

        public async Task<bool> SaveImageAsync(string fileName)
        {
            if (this.Image == null)
            {
                return false;
            }

            Log.Debug("Save image to " + fileName);

            return await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    BitmapEncoder encoder;
                    // The extension is compared case-insensitively. JPEG extensions get a JPEG
                    // encoder at quality 90, and anything else, including no extension, is written
                    // as PNG under the given name.
                    string ext = Path.GetExtension(fileName)?.ToLowerInvariant();
                    switch (ext)
                    {
                        case ".jpg":
                        case ".jpeg":
                        case ".jpe":
                            encoder = new JpegBitmapEncoder { QualityLevel = 90 };
                            break;
                        case ".png":
                        default:
                            encoder = new PngBitmapEncoder();
                            break;
                    }

                    BitmapSource image;
                    // A non-zero Angle is baked into the saved pixels with a TransformedBitmap, so
                    // the file matches the on-screen orientation. Zoom is not applied.
                    if (this.Angle != 0)
                    {
                        TransformedBitmap tbmp = new TransformedBitmap();
                        tbmp.BeginInit();
                        tbmp.Source = this.Image;
                        tbmp.Transform = new RotateTransform(this.Angle);
                        tbmp.EndInit();

                        image = tbmp;
                    }
                    else
                    {
                        image = this.Image;
                    }

                    encoder.Frames.Add(BitmapFrame.Create(image));
                    // File.Create replaces an existing file with this name.
                    using (var stream = File.Create(fileName))
                    {
                        encoder.Save(stream);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("EXCEPTION: Image file save to file " + fileName + " failed:", ex);
                    return false;
                }
            });
        }

        /* 
         * Show and hide page controls
         */

        private void showControls()
        {
            // The overlay is only shown when page controls are enabled and no toolbar is present.
            if (!this.HasPageControl || this.HasToolbar)
            {
                return;
            }

            if (controlsHideTimer == null)
            {
                // A 3-second one-shot timer. Stop then Start restarts the countdown, so the
                // overlay hides 3 seconds after the last interaction.
                controlsHideTimer = new System.Timers.Timer(3000);
                controlsHideTimer.AutoReset = false;
                controlsHideTimer.Elapsed += new System.Timers.ElapsedEventHandler(ControlsHideTimer_Elapsed);
            }

            controlsHideTimer.Stop();
            controlsHideTimer.Start();

            // The fade-in only starts when the overlay is hidden, so repeated interaction just
            // keeps extending the timer.
            if (!isControlsVisible)
            {
                isControlsVisible = true;
                pageControlsBorder.Visibility = Visibility.Visible;
                Storyboard sb = (Storyboard)FindResource("FadeInBorder");
                sb.Begin();
            }
        }

        private void ControlsHideTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the storyboard is
            // started through the application dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Storyboard sb = (Storyboard)FindResource("FadeOutBorder");
                sb.Begin();
                sb.Completed += new EventHandler(FadeOutBorder_Completed);
            }));
        }

        /// <summary>
        /// Hides the overlay once the fade-out ends and clears the flag, so the next interaction
        /// fades it in again.
        /// </summary>
        private void FadeOutBorder_Completed(object sender, EventArgs e)
        {
            pageControlsBorder.Visibility = Visibility.Hidden;
            isControlsVisible = false;
        }

        /// <summary>
        /// Prints the unrotated source in a fresh Image element. The margin is 48
        /// device-independent units (half an inch at 96 per inch) unless the print ticket is
        /// borderless.
        /// </summary>
        public void PrintImage()
        {
            if (Image == null) return;

            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                var imageToPrint = new Image() { Source = Image, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
                if (dialog.PrintTicket.PageBorderless == PageBorderless.Borderless)
                    imageToPrint.Margin = new Thickness(0.0);
                else
                    imageToPrint.Margin = new Thickness(48.0);
                // Measuring against the printable area and arranging at the desired size lays out
                // the element, since it is never shown on screen. The file name from _imageInfo
                // becomes the print job description.
                imageToPrint.Measure(new System.Windows.Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                imageToPrint.Arrange(new Rect(new System.Windows.Point(0, 0), imageToPrint.DesiredSize));

                string name = Path.GetFileName(_imageInfo.ImagePath);
                dialog.PrintVisual(imageToPrint, name);
            }
        }

        /// <summary>
        /// File details come from _imageInfo. Name and full path are filled only when a path was
        /// recorded, and pixel size and bits per pixel only when an image is loaded.
        /// </summary>
        public MImageInformation GetImageInformation()
        {
            MImageInformation imageInfo = new MImageInformation();
            imageInfo.FileFormat = _imageInfo.ImageFormat;
            imageInfo.FileSize = _imageInfo.ImageFileSize;

            if (!string.IsNullOrEmpty(_imageInfo.ImagePath))
            {
                imageInfo.FileName = Path.GetFileName(_imageInfo.ImagePath);
                imageInfo.FilePath = Path.GetFullPath(_imageInfo.ImagePath);
            }

            if (this.Image != null)
            {
                imageInfo.ImageHeight = this.Image.PixelHeight;
                imageInfo.ImageWidth = this.Image.PixelWidth;
                imageInfo.ColorDepth = this.Image.Format.BitsPerPixel;
            }

            return imageInfo;
        }

        /// <summary>
        /// Does nothing without an image. Otherwise it wraps the gathered information in an
        /// MImageViewerInfo view and shows it in a custom dialog, with a resource-text header and a
        /// close button label.
        /// </summary>
        private void ShowImageInfoDialog()
        {
            if (this.Image == null)
            {
                return;
            }

            MImageInformation imageInfo = GetImageInformation();
            MImageViewerInfo mfci = new MImageViewerInfo();
            mfci.CreateDataContext(imageInfo);

            DialogManager.Instance.ShowCustomDialog(
                StringUtil.GetResourceText("MImageViewerInfoDialogHeader"),
                null,
                null,
                StringUtil.GetResourceText("DialogButtonClose"),
                mfci,
                null,
                512
            );
        }
    }
}
