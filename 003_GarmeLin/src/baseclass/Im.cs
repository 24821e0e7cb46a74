/*
 * Request/reply messaging over UDP. Each Im has its own server endpoint and current token, while
 * pending messages, token login data and the send queue are static and shared by all instances.
 * SendText records an ImMessage under a request key and queues the encoded packet; when
 * of_AddBackMsg records a reply, the message is marked answered and its callback runs. of_Wait
 * polls for that mark and removes the message once answered, so callers send first and then wait
 * with the returned key.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using baseclass.IM;
using UdpTools;

namespace baseclass
{
    public class Im
    {
        private static SafeDictionary<long, ServerReturnInfo> idy_LoginMd5 = new SafeDictionary<long, ServerReturnInfo>();
        /// <summary>
        /// Shared by every instance, so request keys must be unique across clients; CreateNewKey
        /// draws on a new GUID for that.
        /// </summary>
        private static SafeDictionary<string, ImMessage> idy_Msg = new SafeDictionary<string, ImMessage>();
        private static UdpSendQueue i_Queue;
        private EndPoint i_Point;
        private long il_Token;
        public SafeDictionary<long, ServerReturnInfo> ImGuidLoginMd5 { get { return idy_LoginMd5; } }

        /// <summary>
        /// A random token with an empty login date is registered at once, so SendText can look up
        /// login data before any login.
        /// </summary>
        public Im()
        {
            of_SetToken(GYstring.GuidToInt64(), string.Empty);
            lock (idy_Msg)
            {
                // The queue is created and bound to the first Im constructed; later instances
                // reuse it, with the lock on idy_Msg guarding the check.
                if (i_Queue == null)
                {
                    i_Queue = new UdpSendQueue();
                    i_Queue.Init(this);
                }
            }
        }

        /// <summary>
        /// Accepts an IP literal or resolves a host name to its first IPv4 address. Any error,
        /// including no IPv4 address or a port that is not a number, is caught and returned as
        /// text; callers compare the result against the success string returned here.
        /// </summary>
        internal string of_SetServer(string as_ip, string as_port)
        {
            try
            {
                IPAddress lip;
                if (!IPAddress.TryParse(as_ip, out lip))
                {
                    lip = Array.Find(Dns.GetHostAddresses(as_ip), a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                i_Point = new IPEndPoint(lip, int.Parse(as_port));
                return p.a(-2072457798);
            }
            catch (Exception ee)
            {
                return "服务器地址错误:" + as_ip + ":" + as_port + " " + ee.Message;
            }
        }

        /// <summary>
        /// Older tokens stay in the shared dictionary; only this instance's il_Token switches.
        /// </summary>
        internal void of_SetToken(long al_Token, string as_LoginDate)
        {
            ServerReturnInfo lsr = new ServerReturnInfo();
            lsr.LoginDate = as_LoginDate;
            idy_LoginMd5[al_Token] = lsr;
            il_Token = al_Token;
        }

        public string CreateNewKey(string as_prefix)
        {
            return "2" + as_prefix + GYstring.of_GetNewGuid();
        }

        public string SendText(string as_cmd, DataTable adt_in, delegate_DealMsg a_DealMsg = null, string as_key = "", int ai_ExpireSecond = 0)
        {
            // Before each send, entries whose insdate plus ExpireSecond has passed are purged,
            // answered or not.
            foreach (string ls_old in idy_Msg.Keys)
            {
                ImMessage lmsg_old = idy_Msg[ls_old];
                if (lmsg_old != null && lmsg_old.insdate.AddSeconds(lmsg_old.ExpireSecond) < DateTime.Now)
                {
                    idy_Msg.Remove(ls_old);
                }
            }
            if (string.IsNullOrEmpty(as_key))
            {
                as_key = CreateNewKey(string.Empty);
            }
            ImMessage lmsg = new ImMessage();
            lmsg.Key = as_key;
            lmsg.SendCmd = as_cmd;
            lmsg.SendCmdDataTable = adt_in;
            lmsg.i_delegate_DealMsg = a_DealMsg;
            // ExpireSecond keeps ImMessage's own value unless a positive one is given.
            if (ai_ExpireSecond > 0)
            {
                lmsg.ExpireSecond = ai_ExpireSecond;
            }
            idy_Msg[as_key] = lmsg;
            // Without an endpoint the message gets an immediate "ERR" reply, so a waiter reads
            // that text instead of timing out.
            if (i_Point == null)
            {
                of_AddBackMsg("ERR", as_key, gydatatable.of_AddColumn(new DataTable(), "msg", "未连接服务器,请先初始化服务器地址"));
                return as_key;
            }
            // The packet carries the login date and number of this instance's current token.
            byte[] lbt = Im2018.of_EN2018(as_key, as_cmd, adt_in ?? new DataTable(), idy_LoginMd5[il_Token].LoginDate, il_Token.ToString());
            i_Queue.UdpSend(i_Point, il_Token, lbt);
            return as_key;
        }

        public void of_AddBackMsg(string as_type, string as_key, DataTable adt_tb)
        {
            // Keys already removed by of_Wait or the purge are ignored.
            ImMessage lmsg = idy_Msg[as_key];
            if (lmsg == null)
            {
                return;
            }
            lmsg.ReturnTable = adt_tb ?? new DataTable();
            lmsg.isErr = as_type == "ERR";
            lmsg.Backdate = DateTime.Now;
            lmsg.HaveBack = true;
            if (lmsg.i_delegate_DealMsg != null)
            {
                // The callback runs on whatever thread records the reply.
                lmsg.i_delegate_DealMsg(as_key, lmsg.SendCmd, lmsg.ReturnTable, lmsg.isErr);
            }
        }

        /// <summary>
        /// A zero-second wait checks once. An answered message is removed; one that times out stays
        /// until the purge in SendText. An "ERR" reply yields its "msg" column and leaves adt_ret
        /// null.
        /// </summary>
        private string of_Wait(string as_key, int ai_Second, out DataTable adt_ret)
        {
            adt_ret = null;
            ImMessage lmsg = idy_Msg[as_key];
            if (lmsg == null)
            {
                return "请求不存在:" + as_key;
            }
            DateTime ldt_end = DateTime.Now.AddSeconds(ai_Second);
            while (!lmsg.HaveBack && DateTime.Now < ldt_end)
            {
                Thread.Sleep(10);
            }
            if (!lmsg.HaveBack)
            {
                return "服务器无响应:" + lmsg.SendCmd;
            }
            idy_Msg.Remove(as_key);
            if (lmsg.isErr)
            {
                return gydatatable.of_GetData(lmsg.ReturnTable, 0, "msg", "服务器返回错误");
            }
            adt_ret = lmsg.ReturnTable;
            return p.a(-2072457798);
        }

        public bool GetDataTableReturn(string as_key, out DataTable adt_ret, out string as_msg)
        {
            as_msg = of_Wait(as_key, 30, out adt_ret);
            // Success is judged by a returned table, since every failure path leaves adt_ret null.
            return adt_ret != null;
        }

        public string GetSelectDataTableReturn(string as_key, out DataTable adt_ret, bool ab_Wait)
        {
            return of_Wait(as_key, ab_Wait ? 30 : 0, out adt_ret);
        }

        public bool SendTextAndWaitTable(string as_cmd, DataTable adt_in, out DataTable adt_ret, out string as_msg)
        {
            return GetDataTableReturn(SendText(as_cmd, adt_in), out adt_ret, out as_msg);
        }

        public string SendTextAndWaitSelectTable(string as_cmd, DataTable adt_in, out DataTable adt_ret, out int ai_RowCount, string as_key, int ai_Second)
        {
            string ls_ret = of_Wait(SendText(as_cmd, adt_in, null, as_key), ai_Second, out adt_ret);
            // The row count comes from the table's "rowcount" extended property when it parses as
            // an integer, otherwise from Rows.Count; -1 means no table came back.
            ai_RowCount = adt_ret == null ? -1 : GyConvert.of_ToInt32(adt_ret.ExtendedProperties["rowcount"]?.ToString(), adt_ret.Rows.Count);
            return ls_ret;
        }
    }
}
