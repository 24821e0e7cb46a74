/*
 * Prints a stream by first saving it under the given file name in the app's personal folder, then
 * giving that path to CustomPrintDocumentAdapter and starting a job through the activity's
 * PrintManager. The file is written and closed before the job starts, because the adapter reads it
 * back from disk later. Dispose holds no resources and does nothing.
 */
using Android.App;
using Android.Content;
using Android.Print;
using System;
using System.IO;

namespace PDFPrintingSample
{
    class PrintService : IPrintService, IDisposable
    {
        /// <summary>
        /// Needed only to get the PrintManager system service, since that lookup requires a
        /// Context.
        /// </summary>
        private Activity activity;

        public PrintService(Activity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="fileName"></param>
        public void Print(Stream inputStream, string fileName)
        {
            //检查stream
            if (inputStream.CanSeek)
            {
                // Rewinds seekable streams so a stream that was already read, for example hashed,
                // is copied from its start. A non-seekable stream is copied from its current
                // position.
                inputStream.Position = 0;
            }
            //得到本机唯一的路径
            string docPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            //组合路径
            string filePath = System.IO.Path.Combine(docPath, fileName);

            //使用FileStream写到本地
            using (var fileStream = System.IO.File.Create(filePath))
            {
                // File.Create overwrites any earlier file with the same name. The using block
                // closes the file so the adapter can open it.
                inputStream.CopyTo(fileStream);
            }

            //主要
            string path1 = filePath;//从写的本地的读取的路径

            //get a print manager instance
            PrintManager printManager = (PrintManager)activity.GetSystemService(Context.PrintService);


            //传的内容
            string FilePath = path1;


            // The adapter stores only the path and opens the file when the framework calls
            // OnWrite, so the saved file must still exist then.
            PrintDocumentAdapter printAdapter = new CustomPrintDocumentAdapter(FilePath);

            //还是用的Print开启
            printManager.Print(fileName, printAdapter, null);

        }

    }
}
