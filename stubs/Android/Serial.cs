// Stand-in for the Bluetooth serial input of a device (the scale): lines that the console or a test gives reach every connected RFCOMM socket's InputStream
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Android.Bluetooth;

namespace Android.App
{
    public static partial class Host
    {
        public static void Scale(string line) => SerialInput.Feed(line);
    }
}

namespace Android.Bluetooth
{
    internal class SerialInput : Stream
    {
        static readonly List<SerialInput> open = new();
        readonly BlockingCollection<byte[]> chunks = new();
        readonly CancellationTokenSource closed = new();
        byte[] rest = Array.Empty<byte>();
        int pos;

        public SerialInput() { lock (open) open.Add(this); }

        internal static void Feed(string line)
        {
            var b = Encoding.UTF8.GetBytes(line);
            lock (open) foreach (var s in open) s.chunks.Add(b);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (pos == rest.Length)
            {
                try { rest = chunks.Take(closed.Token); } catch (OperationCanceledException) { return 0; }
                pos = 0;
            }
            int n = Math.Min(count, rest.Length - pos);
            Array.Copy(rest, pos, buffer, offset, n);
            pos += n;
            return n;
        }

        protected override void Dispose(bool disposing)
        {
            lock (open) open.Remove(this);
            closed.Cancel();
            base.Dispose(disposing);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
