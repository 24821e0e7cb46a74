/*
 * Converts ints and longs to and from bytes in the machine's BitConverter order, slices byte
 * arrays, and gives Unix-epoch timestamps in whole seconds. The packet classes use the write and
 * read helpers to build and parse headers at fixed offsets. GetTimeLong stamps each send and is
 * used to age out cached entries.
 */
using System;
using System.Data;

namespace UdpTools
{

    public static class ByteTools
    {
        private static DateTime Day1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Seconds added by GetTimeLong only; GetNowTimeLong ignores it, so the two results differ
        /// by exactly this value.
        /// </summary>
        public static long ServerLocalTimeSpan = 0;

        public static byte[] SubByte(byte[] sb, int ai_begin, int ai_length = 0)
        {

            // A length of zero or less means everything from ai_begin to the end, e.g. a 10-byte
            // array with ai_begin 4 yields 6 bytes.
            if (ai_length <= 0)
                ai_length = sb.Length - ai_begin;
            byte[] bInfo = new byte[ai_length];
            Array.Copy(sb, ai_begin, bInfo, 0, ai_length);
            return bInfo;
        }

        #region int
        public static byte[] intToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }
        public static int intWriteToBytes(ref byte[] aby_Src, int ai_begin, int value)
        {
            byte[] by = intToBytes(value);
            // Copies the four bytes in the same order BitConverter produced them, so bytesToInt at
            // the same offset reads the value back; returns 4 so callers can advance their offset.
            aby_Src[ai_begin + 3] = by[3];
            aby_Src[ai_begin + 2] = by[2];
            aby_Src[ai_begin + 1] = by[1];
            aby_Src[ai_begin + 0] = by[0];
            return 4;
        }
        public static int bytesToInt(byte[] src, int offset = 0)
        {
            return BitConverter.ToInt32(src, offset);
        }
        #endregion
        #region long
        public static byte[] LongToBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }
        public static int LongWriteToBytes(ref byte[] aby_Src, int ai_begin, long value)
        {
            byte[] by = LongToBytes(value);
            aby_Src[ai_begin + 7] = by[7];
            aby_Src[ai_begin + 6] = by[6];
            aby_Src[ai_begin + 5] = by[5];
            aby_Src[ai_begin + 4] = by[4];
            aby_Src[ai_begin + 3] = by[3];
            aby_Src[ai_begin + 2] = by[2];
            aby_Src[ai_begin + 1] = by[1];
            aby_Src[ai_begin + 0] = by[0];
            return 8;
        }
        public static long bytesToLong(byte[] src, int offset = 0)
        {
            return BitConverter.ToInt64(src, offset);
        }
        #endregion

        public static long GetTimeLong()
        {
            // The elapsed seconds are rounded to the nearest whole second, not truncated, and then
            // shifted by ServerLocalTimeSpan.
            return Convert.ToInt64((DateTime.UtcNow - Day1970).TotalSeconds) + ServerLocalTimeSpan;
        }
        public static long GetNowTimeLong()
        {
            return Convert.ToInt64((DateTime.UtcNow - Day1970).TotalSeconds);
        }
    }
}
