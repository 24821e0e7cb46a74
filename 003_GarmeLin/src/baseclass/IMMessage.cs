/*
 * Holds the state of one command exchange: request data, returned and select results, send and
 * reply times, status flags, an expiry in seconds and a callback.
 */
using System;
using System.Data;
namespace baseclass
{


    public class ImMessage
    {
        public string Key;//hash      
        public string SendCmd;
        public DataTable SendCmdDataTable;
        public DataTable ReturnTable;
        public DataTable SelectDataTable;//--有些命令会返回select的结果集
        public bool HaveGetSelect;//是否已经返回select
        public DateTime insdate = DateTime.Now;//--加入时间，后续要清除队列
        public DateTime Backdate;
        public bool HaveBack;
        public bool isErr;
        public int ExpireSecond = 180;
        public delegate_DealMsg i_delegate_DealMsg;
    }

}
