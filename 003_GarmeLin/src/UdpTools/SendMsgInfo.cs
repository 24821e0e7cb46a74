/*
 * Builds one outgoing datagram from a 37-byte header and a payload slice, with a checksum in the
 * first four bytes. It also keeps the retry state that the resend loop in UdpSendQueue reads and
 * updates.
 */
using System;
using System.Net;
using System.Security.Cryptography;

namespace UdpTools
{
    public class SendMsgInfo
    {
        public byte Type = 1;
        public EndPoint Point;

        public int Total, Page, HaveTry = 1;
        public long Token, MsgID;
        public byte[] ByteValue;
        public long Date;
        public bool HaveReceive;
        public long LastDate;



        public string GetMsgidPageBytes()
        {
            return MsgID.ToString() + Page.ToString();
        }
        public int GetHeaderSize(out byte ai_ver, int ai_ByteLen)
        {
            ai_ver = this.Type;
            // Checksum 4, type 1, token 8, message id 8, total 4, page 4 and date 8 bytes: 37
            // bytes before the payload.
            return 4 + 1 + 8 + 8 + 4 + 4 + 8;

        }
        public void ToBytes(byte[] a_bytes, int ai_Begin, int ai_Len)
        {
            if (ai_Begin < 0) ai_Begin = 0;
            // The slice is clipped to the end of the source, e.g. 2000 bytes sent in 870-byte
            // pages gives slice lengths 870, 870 and 260.
            if (ai_Len <= 0 || ai_Begin + ai_Len >= a_bytes.Length)
                ai_Len = a_bytes.Length - ai_Begin;


            byte bt_ver;
            int il_Size = this.GetHeaderSize(out bt_ver, a_bytes.Length);

            ByteValue = new byte[ai_Len + il_Size];

            int offset = 4;
            ByteValue[offset] = bt_ver;
            offset++;
            offset += ByteTools.LongWriteToBytes(ref ByteValue, offset, Token);
            offset += ByteTools.LongWriteToBytes(ref ByteValue, offset, MsgID);
            offset += ByteTools.intWriteToBytes(ref ByteValue, offset, Total);
            offset += ByteTools.intWriteToBytes(ref ByteValue, offset, Page);

            // Building the packet counts as its first send: Date and LastDate are set to now and
            // the try count starts at 1.
            Date = ByteTools.GetTimeLong();
            LastDate = Date;
            HaveTry = 1;
            offset += ByteTools.LongWriteToBytes(ref ByteValue, offset, Date);

            Array.Copy(a_bytes, ai_Begin, ByteValue, il_Size, ai_Len);


            MD5CryptoServiceProvider ins_MD5 = new MD5CryptoServiceProvider();
            // Bytes 4 to 7 of the MD5 of everything after the checksum field go into bytes 0 to 3,
            // matching the check in RcvMsgInfo.FromBytes.
            byte[] md5 = ins_MD5.ComputeHash(ByteValue, 4, ByteValue.Length - 4);
            Array.Copy(md5, 4, ByteValue, 0, 4);
        }
    }
}
