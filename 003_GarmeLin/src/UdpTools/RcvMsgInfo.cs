/*
 * Parses one received datagram into header fields and payload, and verifies it against the
 * checksum stored at its front. It reads the layout SendMsgInfo.ToBytes writes: 4 checksum bytes,
 * a type byte, token, message id, total, page and date, then the payload.
 */
using System;
using System.Net;
using System.Security.Cryptography;

namespace UdpTools
{
    public class RcvMsgInfo
    {
        public int Size;
        public EndPoint point;

        public byte Type;
        public long Token;
        public int Total;
        public long Date;

        public int Md5;
        public byte[] ByteValue;


        public string ErrStr = "";
        /// <summary>
        /// MsgID and Page stay -1 if parsing stops before they are read, and those values then go
        /// into the error reply.
        /// </summary>
        public long MsgID = -1;
        public int Page = -1;

        public RcvMsgInfo()
        {

        }


        public static int PackSize = 35;
        /// <summary>
        /// Returns 1 on success and -1 on failure with ErrStr set; point and Size are recorded
        /// first so the caller can still reply to the sender of a rejected packet.
        /// </summary>
        public int FromBytes(EndPoint a_point, byte[] sb, int ai_len)
        {
            point = a_point;
            Size = ai_len;
            if (ai_len < PackSize)
            {
                ErrStr = string.Format("pack is less {0}", PackSize.ToString());
                return -1;
            }

            try
            {

                int offset = 0;
                Md5 = ByteTools.bytesToInt(sb, offset);
                offset += 4;

                Type = sb[offset];
                offset += 1;

                Token = ByteTools.bytesToLong(sb, offset);
                offset += 8;

                MsgID = ByteTools.bytesToLong(sb, offset);
                offset += 8;

                Total = ByteTools.bytesToInt(sb, offset);
                offset += 4;

                Page = ByteTools.bytesToInt(sb, offset);
                offset += 4;

                Date = ByteTools.bytesToLong(sb, offset);
                offset += 8;

                MD5CryptoServiceProvider ins_MD5 = new MD5CryptoServiceProvider();
                // The hash covers everything after the checksum field, and its bytes 4 to 7 read
                // as an int must equal the stored value; the payload is only copied once this
                // check passes.
                byte[] md5 = ins_MD5.ComputeHash(sb, 4, ai_len - 4);
                if (ByteTools.bytesToInt(md5, 4) != Md5)
                {
                    ErrStr = string.Format("the md5 is not equal");
                    return -1;
                }

                ByteValue = ByteTools.SubByte(sb, offset, ai_len - offset);
            }
            catch
            {
                ErrStr = "udp pack error -9 ";
                return -1;
            }

            return 1;

        }

        public string GetMsgidPageBytes()
        {
            return MsgID.ToString() + Page.ToString();
        }

    }
}
