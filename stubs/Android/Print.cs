// Stand-in for Mono.Android's Android.Print framework (the system print service writes each job's document to a file in ANDROID_BT_OUT) and the Java.IO streams it uses
using System.IO;
using Android.App;

namespace Android.Content
{
    public partial class Context
    {
        public const string PrintService = "print";
    }
}

namespace Android.Print
{
    public enum PrintContentType { Document = 0 }

    public class PrintAttributes : Java.Lang.Object { }

    public class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new();
    }

    public class PrintDocumentInfo : Java.Lang.Object
    {
        internal string name;
        internal PrintContentType type;
        public class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info = new();
            public Builder(string name) { info.name = name; }
            public Builder SetContentType(PrintContentType type) { info.type = type; return this; }
            public PrintDocumentInfo Build() => info;
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, Android.OS.CancellationSignal cancellationSignal, LayoutResultCallback callback, Android.OS.Bundle extras);
        public abstract void OnWrite(PageRange[] pages, Android.OS.ParcelFileDescriptor destination, Android.OS.CancellationSignal cancellationSignal, WriteResultCallback callback);

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal PrintDocumentInfo info;
            public void OnLayoutFinished(PrintDocumentInfo info, bool changed) => this.info = info;
            public void OnLayoutCancelled() { }
        }
        public class WriteResultCallback : Java.Lang.Object
        {
            internal bool written;
            public void OnWriteFinished(PageRange[] pages) => written = true;
            public void OnWriteFailed(string error) { }
        }
    }

    public class PrintManager : Java.Lang.Object
    {
        /// <summary>
        /// Runs the job through Host.Post with no print dialog and no printer choice, and returns
        /// nothing, unlike Android's PrintManager.print, which shows the system print UI and
        /// returns a PrintJob.
        /// </summary>
        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes) => Host.Post(() =>
        {
            var signal = new Android.OS.CancellationSignal();
            var layout = new PrintDocumentAdapter.LayoutResultCallback();
            documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), signal, layout, null);
            if (layout.info == null) return;
            Directory.CreateDirectory(Host.PrinterDir);
            var fd = new Android.OS.ParcelFileDescriptor(Path.Combine(Host.PrinterDir, Path.GetFileName(printJobName)));
            var write = new PrintDocumentAdapter.WriteResultCallback();
            documentAdapter.OnWrite(new[] { PageRange.AllPages }, fd, signal, write);
            // A job whose adapter never calls OnWriteFinished leaves no output file.
            if (!write.written) File.Delete(fd.FileDescriptor.path);
        });
    }
}

namespace Android.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; internal set; }
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor { path = path }; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object { internal string path; }

    public class InputStream : Java.Lang.Object
    {
        internal Stream s;
        /// <summary>
        /// An empty buffer gives -1 here, where Java's read(byte[]) returns 0 for a zero-length
        /// array.
        /// </summary>
        public int Read(byte[] b) { int n = s.Read(b, 0, b.Length); return n == 0 ? -1 : n; }
        public void Close() => s.Dispose();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string name) { s = System.IO.File.Exists(name) ? System.IO.File.OpenRead(name) : throw new FileNotFoundException(); }
    }

    public class OutputStream : Java.Lang.Object
    {
        internal Stream s;
        public void Write(byte[] b, int off, int len) => s.Write(b, off, len);
        public void Close() => s.Dispose();
    }

    public class FileOutputStream : OutputStream
    {
        /// <summary>
        /// Opens the path and truncates it, unlike Java, which writes to the already open
        /// descriptor without reopening it.
        /// </summary>
        public FileOutputStream(FileDescriptor fd) { s = new FileStream(fd.path, FileMode.Create); }
    }
}
