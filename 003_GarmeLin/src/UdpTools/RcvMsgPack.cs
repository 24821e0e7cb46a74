/*
 * Collects the pages of one multi-page message by page index until all of them have arrived.
 */
namespace UdpTools
{
    public class RcvMsgPack
    {
        public long MsgId;
        public RcvMsgInfo[] RcvMsg;
        public int[] Page;
        public long insDate;

        public int Total = 0;
        public int Count = 0;
        public long Token = 0;



        public void SetTotal(long al_MsgId, int ai_Total)
        {
            // Only the first call sizes the arrays; later calls for the same message are ignored
            // once Total is positive.
            if (Total > 0) return;

            Total = ai_Total;
            MsgId = al_MsgId;
            RcvMsg = new RcvMsgInfo[ai_Total];
            Page = new int[ai_Total];
            insDate = ByteTools.GetTimeLong();
            for (int i = 0; i < ai_Total; i++)
            {
                Page[i] = 0;
            }
        }

        public int AddNewPage(int ai_Page, RcvMsgInfo a_RcvMsgInfo)
        {
            // Returns -1 for a page beyond Total, 0 for a page already stored and 1 for a new one;
            // Count reaches Total once every page is in.
            if (ai_Page >= Total) return -1;
            if (Page[ai_Page] == 1) return 0;

            RcvMsg[ai_Page] = a_RcvMsgInfo;
            Page[ai_Page] = 1;
            Token = a_RcvMsgInfo.Token;
            Count++;
            return 1;
        }
    }
}
