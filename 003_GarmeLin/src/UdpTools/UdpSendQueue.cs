/*
 * Sends byte arrays over one UDP socket as numbered pages with acknowledgement and limited
 * resending, and reassembles incoming pages into whole messages. UdpSend splits, sends and queues
 * pages. The receive loop clears a pending page when its type-0 reply arrives, answers each data
 * page and hands completed messages to the decoder. The resend loop retries pending pages, and the
 * cleanup loop drops stale entries. Init must run first, since it creates the socket and starts
 * all three loops.
 */
using baseclass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UdpTools
{
    public class UdpSendQueue
    {
        /// <summary>
        /// Keys of pages awaiting acknowledgement, formed as MsgID followed by Page, e.g. id 42
        /// page 3 gives "423"; idy_HaveSend holds the matching packets.
        /// </summary>
        public SafedQueue<string> SendQueue = new SafedQueue<string>();
        public SafeDictionary<long, ServerReturnInfo> ImGuidLoginMd5 = new SafeDictionary<long, ServerReturnInfo>();
        public SafeDictionary<string, SendMsgInfo> idy_HaveSend = new SafeDictionary<string, SendMsgInfo>();
        /// <summary>
        /// Partly or fully received messages keyed by message id; completed ones stay here until
        /// the cleanup loop removes them.
        /// </summary>
        public SafeDictionary<long, RcvMsgPack> ServerReturnInfo = new SafeDictionary<long, RcvMsgPack>();

        /// <summary>
        /// Static, so every instance shares one socket and UdpBackPackStatus can send without an
        /// instance.
        /// </summary>
        static Socket Client;
        /// <summary>
        /// Payload bytes per page; with the 37-byte header a datagram is at most 907 bytes, within
        /// the 1024-byte receive buffer.
        /// </summary>
        static int PackageSize = 870;
        static int ClientPort;



        baseclass.Im i_im;
        public int Init(baseclass.Im a_Im)
        {
            i_im = a_Im;
            ClientPort = GetPort.GetRandomPort();
            Client = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            // Binds on every IPv4 interface at the chosen port; the three workers started next run
            // until Stop is set.
            Client.Bind(new IPEndPoint(IPAddress.Parse("0.0.0.0"), ClientPort));

            ThreadPool.QueueUserWorkItem(new WaitCallback(ReciveMsg), "0");
            ThreadPool.QueueUserWorkItem(new WaitCallback(NeedTrySend), "0");
            ThreadPool.QueueUserWorkItem(new WaitCallback(TimeOut), "0");
            return 1;
        }
        public bool Stop;
        public void TimeOut(object obj)
        {
            while (!Stop)
            {
                // Runs every ten minutes and removes entries more than 600 seconds old; keys are
                // copied to a list first so nothing is removed while the dictionary is being
                // enumerated.
                Thread.Sleep(600000);
                try
                {
                    long ll_Date = ByteTools.GetTimeLong() - 600;
                    List<long> all = new List<long>();
                    foreach (long dkey in ServerReturnInfo.Keys)
                    {
                        all.Add(dkey);
                    }

                    for (int i = 0; i < all.Count; i++)
                    {
                        if (ServerReturnInfo[all[i]].insDate < ll_Date)
                            ServerReturnInfo.Remove(all[i]);
                    }

                    ll_Date = ByteTools.GetTimeLong() - 600;
                    List<string> ali = new List<string>();
                    foreach (string skey in idy_HaveSend.Keys)
                    {
                        ali.Add(skey);
                    }

                    for (int i = 0; i < ali.Count; i++)
                    {
                        if (idy_HaveSend[ali[i]].Date < ll_Date)
                            idy_HaveSend.Remove(ali[i]);
                    }
                }
                catch { }
            }
        }
        public void NeedTrySend(object obj)
        {
            while (!Stop)
            {
                Thread.Sleep(1000);
                if (SendQueue.Count == 0) continue;
                long ll_now = ByteTools.GetTimeLong();
                long ll_Minu = ll_now - 30;
                long ll_Minu10s = ll_now - 5;
                string ls_first = "";
                // Each one-second pass handles at most 10 plus half the queued keys, e.g. 40
                // queued gives 30.
                int il_total = 10 + SendQueue.Count / 2;
                for (var i = 0; i < il_total; i++)
                {
                    string ls_Key;
                    try
                    {
                        ls_Key = (string)SendQueue.Dequeue();
                        if (ls_Key == null) continue;
                    }
                    catch
                    {
                        break;
                    }

                    if (ls_Key == ls_first)
                    {
                        SendQueue.Enqueue(ls_Key);
                        break;
                    }
                    if (ls_first == null)
                        ls_first = ls_Key;

                    // A key whose packet was acknowledged, removed by cleanup, null or flagged
                    // HaveReceive is not queued again, which drops it from the resend cycle.
                    if (idy_HaveSend.ContainsKey(ls_Key))
                    {
                        SendMsgInfo sendInfo = idy_HaveSend[ls_Key];
                        if (sendInfo == null || sendInfo.HaveReceive)
                        {
                            idy_HaveSend.Remove(ls_Key);
                        }
                        else
                        {
                            // A page is resent only within 30 seconds of its first send, while
                            // fewer than 3 sends have been made (so at most two resends), and at
                            // least 5 seconds after the previous send; keys still in the 30-second
                            // window go back on the queue even when not resent this pass.
                            if (sendInfo.Date >= ll_Minu && sendInfo.HaveTry < 3)
                            {
                                if (sendInfo.LastDate <= ll_Minu10s)
                                {
                                    sendInfo.LastDate = ByteTools.GetTimeLong();
                                    sendInfo.HaveTry = sendInfo.HaveTry + 1;
                                    idy_HaveSend[ls_Key] = sendInfo;
                                    Client.SendTo(sendInfo.ByteValue, sendInfo.Point);
                                }
                                SendQueue.Enqueue(ls_Key);
                            }
                        }
                    }
                }

            }
        }
        public void ReciveMsg(object obj)
        {
            EndPoint Point = new IPEndPoint(IPAddress.Any, 0);//用来保存发送方的ip和端口号
            byte[] buffer = new byte[1024];
            while (!Stop)
            {
                RcvMsgInfo rcv;
                int RcvByteLen;
                try
                {
                    RcvByteLen = Client.ReceiveFrom(buffer, ref Point);//接收数据报
                }
                catch (SocketException)
                {
                    continue;
                }

                rcv = new RcvMsgInfo();
                if (rcv.FromBytes(Point, buffer, RcvByteLen) < 0)
                {
                    // A rejected packet gets a type-0 reply carrying the error text and whatever
                    // id and page were parsed.
                    UdpBackPackStatus(Point, rcv.Token, rcv.MsgID, rcv.Page, rcv.ErrStr);
                    continue;
                }


                // Type 0 is an acknowledgement or status reply: removing the matching pending page
                // stops its resends.
                if (rcv.Type == 0)
                {
                    string value = rcv.GetMsgidPageBytes();
                    if (idy_HaveSend.ContainsKey(value))
                    {
                        idy_HaveSend.Remove(value);
                    }
                    continue;
                }


                // Only type-1 data pages with an index below Total go on; each is acknowledged
                // with "OK" before reassembly, so duplicates are acknowledged again and the sender
                // stops retrying.
                if (rcv.Type != 1) continue;
                if (rcv.Page >= rcv.Total) continue;

                //返回已收状态
                UdpBackPackStatus(Point, rcv.Token, rcv.MsgID, rcv.Page, "OK");


                RcvMsgPack rcvMsgPack;
                if (!ServerReturnInfo.ContainsKey(rcv.MsgID))
                {
                    rcvMsgPack = new RcvMsgPack();
                    rcvMsgPack.SetTotal(rcv.MsgID, rcv.Total);

                    ServerReturnInfo.Add(rcv.MsgID, rcvMsgPack);
                }
                else
                {
                    rcvMsgPack = ServerReturnInfo[rcv.MsgID];
                }


                // A duplicate page, including one arriving after its message was completed, is
                // logged in debug mode and not delivered again.
                if (rcvMsgPack.AddNewPage(rcv.Page, rcv) <= 0)
                {
                    if (baseclass.Log.DebugLog)
                    {
                        baseclass.Log.WriteTextLog("udp-receive3", "udp2", baseclass.GYstring.of_Format("page:{0} id:{1} !=null", rcv.Page, rcv.MsgID), 3);
                    }
                    continue;
                }
                else
                {
                    ServerReturnInfo[rcv.MsgID] = rcvMsgPack;
                }
                // Delivers only on the arrival that makes Count equal Total, so each message is
                // decoded once.
                if (rcvMsgPack.Count != rcvMsgPack.Total) continue;


                vf_AddDatagramQueue(rcvMsgPack);
            }
        }

        /// <summary>
        /// Joins page payloads in page order, decodes them with the login date found in the Im
        /// object's table under the token of the last added page, and passes the result to
        /// of_AddBackMsg; decoding errors are logged and "OK" is still returned.
        /// </summary>
        string vf_AddDatagramQueue(RcvMsgPack a_MsgPack)
        {
            long ll_token = a_MsgPack.Token;
            baseclass.GyStream lsb_Send = new baseclass.GyStream(a_MsgPack.Total * 1024);
            for (int i = 0; i < a_MsgPack.RcvMsg.Length; i++)
            {
                lsb_Send.Write(a_MsgPack.RcvMsg[i].ByteValue);
            }

            string ls_date = i_im.ImGuidLoginMd5[ll_token].LoginDate;
            string ls_reciveid, is_type;
            DataTable ldt_data;
            try
            {
                ldt_data = baseclass.IM.Im2018.of_DE2018(lsb_Send, out ls_reciveid, out is_type, ls_date, ll_token.ToString());
                i_im.of_AddBackMsg(is_type, ls_reciveid, ldt_data);
            }
            catch (Exception ee)
            {
                baseclass.Log.WriteTextLog("ResolveBuffer-of_DE2018", "err", ee.ToString(), 3);
            }
            return "OK";
        }




        /// <summary>
        /// Sends one type-0 reply whose payload is the UTF-8 text, e.g. "OK" makes a 39-byte
        /// datagram; it is not tracked for resending, and text over 800 bytes is refused without
        /// sending.
        /// </summary>
        public static string UdpBackPackStatus(EndPoint a_point, long al_token, long al_MsgID, int ai_Pgae, string as_text)
        {
            byte[] sb = Encoding.UTF8.GetBytes(as_text);
            if (sb.Length > 800) return "Data Length>800";

            SendMsgInfo lSend = new SendMsgInfo();
            lSend.Type = 0;
            lSend.MsgID = al_MsgID;
            lSend.Token = al_token;
            lSend.Total = 0;
            lSend.Point = a_point;
            lSend.Page = ai_Pgae;
            lSend.ToBytes(sb, 0, PackageSize);


            Client.SendTo(lSend.ByteValue, a_point);
            return "OK";
        }
        /// <summary>
        /// All pages share one message id and the page count rounds up, e.g. 2000 bytes gives 2
        /// full pages plus 1 for the 260-byte remainder, while an empty array sends nothing. Each
        /// page is sent at once, then recorded and queued for the resend loop.
        /// </summary>
        public void UdpSend(EndPoint a_point, long al_token, byte[] aby_bytes)
        {
            long ll_MsgID = GYstring.GuidToInt64();
            int il_total = aby_bytes.Length / PackageSize;

            if (aby_bytes.Length % PackageSize != 0)
                il_total++;

            SendMsgInfo lSend;
            for (int i = 0; i < il_total; i++)
            {
                lSend = new SendMsgInfo();
                lSend.MsgID = ll_MsgID;
                lSend.Token = al_token;
                lSend.Total = il_total;
                lSend.Point = a_point;
                lSend.Page = i;
                lSend.ToBytes(aby_bytes, i * PackageSize, PackageSize);
                string key = lSend.GetMsgidPageBytes();
                Client.SendTo(lSend.ByteValue, a_point);
                idy_HaveSend.Add(key, lSend);
                SendQueue.Enqueue(key);
            }
        }

    }
}
