/*
 * Passes an existing file on disk to the Android print framework byte for byte. OnLayout reports
 * one document titled with the stored path. OnWrite copies the file into the destination
 * descriptor in 1 KB chunks and then reports all pages as written. The requested page ranges are
 * ignored, so the whole file is always sent. FileToPrint is set by the constructor and must name a
 * readable file by the time the framework calls OnWrite.
 */
using Android.OS;
using Android.Print;
using Java.IO;
using System;

namespace PDFPrintingSample
{
    class CustomPrintDocumentAdapter : PrintDocumentAdapter
    {
        /// <summary>
        /// Fie PATH And Name
        /// </summary>
        internal string FileToPrint { get; set; }

        /// <summary>
        /// Constructer
        /// </summary>
        /// <param name="fileDesc"></param>
        internal CustomPrintDocumentAdapter(string fileDesc)
        {
            FileToPrint = fileDesc;
        }

        /// <summary>
        ///  layout
        /// </summary>
        /// <param name="oldAttributes"></param>
        /// <param name="newAttributes"></param>
        /// <param name="cancellationSignal"></param>
        /// <param name="callback"></param>
        /// <param name="extras"></param>
        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            // If the job is cancelled before layout, report the cancellation and return without
            // building document info; OnLayoutFinished must not be called after OnLayoutCancelled.
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            //PATH/NAME设置标题
            PrintDocumentInfo pdi = new PrintDocumentInfo.Builder(FileToPrint).SetContentType(PrintContentType.Document).Build();

            //回调给系统
            callback.OnLayoutFinished(pdi, true);
        }

        /// <summary>
        /// write
        /// </summary>
        /// <param name="pages"></param>
        /// <param name="destination"></param>
        /// <param name="cancellationSignal"></param>
        /// <param name="callback"></param>
        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            InputStream input = null;
            OutputStream output = null;

            try
            {
                // The file is opened inside the try, so a missing path becomes a
                // FileNotFoundException and is reported through OnWriteFailed rather than escaping
                // to the framework.
                input = new FileInputStream(FileToPrint);
                output = new FileOutputStream(destination.FileDescriptor);

                var buf = new byte[1024];
                int bytesRead;

                // Java Read returns -1 at end of stream, which ends the loop. bytesRead limits
                // each write: a 1324-byte file is written as 1024 bytes and then 300, so the last
                // chunk is not padded.
                while ((bytesRead = input.Read(buf)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                // The pages argument is not consulted, so completion is always reported as
                // AllPages.
                callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });

            }
            catch (FileNotFoundException ex)
            {
                //Catch error
                callback.OnWriteFailed(ex.Message);
            }
            catch (Exception ex)
            {
                //Catch error
                callback.OnWriteFailed(ex.Message);
            }
            finally
            {
                // Close failures are only printed, so a result already sent through the callback
                // stands. The null-conditional calls skip any stream that was never opened because
                // an earlier constructor threw.
                try
                {
                    input?.Close();
                    output?.Close();

                }
                catch (IOException ex)
                {
                    ex.PrintStackTrace();
                }
            }
        }
    }
}
