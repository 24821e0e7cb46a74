/*
 * Growable byte buffer: _buf holds the capacity and _count the bytes written so far, and every
 * append lands at _count. Count and Length both report _count, and ToArray copies just that many
 * bytes.
 */
using System;
using System.Text;

namespace baseclass
{
    public class GyStream
    {
        private byte[] _buf;
        private int _count;

        public GyStream(int ai_size)
        {
            // Capacity is at least 16 bytes.
            _buf = new byte[Math.Max(ai_size, 16)];
        }

        public GyStream(byte[] abt_values)
        {
            // Wraps the given array itself without copying and treats all of it as written.
            _buf = abt_values;
            _count = abt_values.Length;
        }

        public int Count { get { return _count; } }
        public int Length { get { return _count; } }

        public void Write(string as_value)
        {
            Write(Encoding.UTF8.GetBytes(as_value));
        }

        public void Write(byte[] abt_value)
        {
            if (_count + abt_value.Length > _buf.Length)
            {
                // Grows to double the capacity or to the exact size needed, whichever is larger.
                Array.Resize(ref _buf, Math.Max(_buf.Length * 2, _count + abt_value.Length));
            }
            Buffer.BlockCopy(abt_value, 0, _buf, _count, abt_value.Length);
            _count += abt_value.Length;
        }

        /// <summary>
        /// Overwrites four bytes at ai_pos in the platform's byte order without moving _count, so
        /// it shows in ToArray only when ai_pos + 4 is within _count.
        /// </summary>
        public void Write(int ai_value, int ai_pos)
        {
            BitConverter.GetBytes(ai_value).CopyTo(_buf, ai_pos);
        }

        public byte[] ToArray()
        {
            return _buf.AsSpan(0, _count).ToArray();
        }

        public int IndexOf(string as_find, int ai_from, int ai_to = -1)
        {
            if (ai_to < 0 || ai_to > _count) ai_to = _count;
            if (ai_from < 0) ai_from = 0;
            if (ai_from >= ai_to) return -1;
            // Searches the UTF-8 bytes of as_find within [ai_from, ai_to), with ai_to clamped to
            // _count and ai_from to 0, and returns the absolute index or -1.
            int li_pos = _buf.AsSpan(ai_from, ai_to - ai_from).IndexOf(Encoding.UTF8.GetBytes(as_find));
            return li_pos < 0 ? -1 : li_pos + ai_from;
        }

        public string Read(int ai_pos, int ai_len)
        {
            if (ai_pos < 0 || ai_len <= 0 || ai_pos >= _count) return string.Empty;
            // The length is clamped to the bytes written; a negative or past-the-end start gives
            // an empty string.
            return Encoding.UTF8.GetString(_buf, ai_pos, Math.Min(ai_len, _count - ai_pos));
        }

        public void Read(byte[] abt_to, int ai_pos, int ai_len)
        {
            // Copies into abt_to from index 0 without range checks of its own.
            Buffer.BlockCopy(_buf, ai_pos, abt_to, 0, ai_len);
        }

        public static int bytesToInt(byte[] abt_value)
        {
            return BitConverter.ToInt32(abt_value, 0);
        }
    }
}
