/*
 * Validates scanned codes for two uses. ReadGoods parses a goods code made of semicolon-separated
 * key=value pairs into a Hashtable, checks the required keys, and makes sure the goods code exists
 * in the local goodsno table, downloading it when absent. ReadLocation accepts only short plain
 * strings as location codes. Both clear and then set the static ErrStr, which callers must read,
 * because ReadGoods reports most failures there while still returning true.
 */
using System;
using System.Collections;
using erp.MyClass;

namespace erp.print
{
    internal class ReadQRCode
    {
        /// <summary>
        /// Shared by both methods, so it reflects only the most recent call.
        /// </summary>
        public static string ErrStr { get; private set; }
        /// <summary>读取二维码里面的值 </summary>
        /// <param name="qrcode">二维码</param>
        /// <param name="table">如果读取成功则table有数据</param>
        /// <returns> 读取成功返回true,如果扫的码不是二维码则返回false  条码返回false 同时错误文本提示是条码</returns>
        public static bool ReadGoods(string qrcode, out Hashtable table)
        {
            ErrStr = "";
            table = new Hashtable();
            // Empty segments are dropped, so a trailing ';' adds nothing: "abc;" gives one segment
            // and ends at the check below.
            string[] v1 = qrcode.Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (v1.Length == 1)
            {//如果拆分出来没有;
                // A single segment with none of these separator characters and a length of 4 to 19
                // is flagged as a likely barcode. Any other single segment returns false with
                // ErrStr left empty.
                if (qrcode.IndexOf("&") == -1 && qrcode.IndexOf("=") == -1 && qrcode.IndexOf(":") == -1 && qrcode.IndexOf(";") == -1 && qrcode.IndexOf("+") == -1 && qrcode.IndexOf(",") == -1 && qrcode.Length > 3 && qrcode.Length < 20)
                {
                    ErrStr = $"可能是条码:【{qrcode}】";
                }
                return false;
            }
            foreach (var item in v1)
            {
                // Each segment must hold exactly one '=', so a value containing '=' also fails
                // here. Keys are trimmed and lower-cased, which makes "ID" and "id" duplicates.
                var v2 = item.Split('=');
                if (v2.Length != 2)
                {
                    ErrStr = $"二维码信息不正确,缺少参数:\r\n【{qrcode}】";
                    return true;
                }
                if (table.ContainsKey(v2[0].Trim().ToLower()))
                {
                    ErrStr = $"二维码信息不正确,键重复:\r\n【{qrcode}】";
                    return true;
                }
                table.Add(v2[0].Trim().ToLower(), v2[1].Trim());
            }
            // Presence is checked in a fixed order and only the first absent key is reported. s, b
            // and v may be empty, unlike the four keys checked after this.
            if (!table.Contains("id"))
            {
                ErrStr = $"二维码参数不完整,缺少id:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("code"))
            {
                ErrStr = $"二维码参数不完整,缺少code:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("num"))
            {
                ErrStr = $"二维码参数不完整,缺少num:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("seq"))
            {
                ErrStr = $"二维码参数不完整,缺少seq:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("s"))
            {
                ErrStr = $"二维码参数不完整,缺少s:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("b"))
            {
                ErrStr = $"二维码参数不完整,缺少b:\r\n【{qrcode}】";
                return true;
            }
            if (!table.Contains("v"))
            {
                ErrStr = $"二维码参数不完整,缺少v:\r\n【{qrcode}】";
                return true;
            }
            var id = table["id"]?.ToString();
            var code = table["code"]?.ToString();
            var num = table["num"]?.ToString();
            var seq = table["seq"]?.ToString();
            var s = table["s"]?.ToString();
            var b = table["b"]?.ToString();
            var v = table["v"]?.ToString();
            if (string.IsNullOrEmpty(id))
            {
                ErrStr = $"该二维码id为空:\r\n【{qrcode}】";
                return true;
            }
            if (string.IsNullOrEmpty(code))
            {
                ErrStr = $"该二维码code为空:\r\n【{qrcode}】";
                return true;
            }
            if (string.IsNullOrEmpty(num))
            {
                ErrStr = $"该二维码num为空:\r\n【{qrcode}】";
                return true;
            }
            if (string.IsNullOrEmpty(seq))
            {
                ErrStr = $"该二维码seq为空:\r\n【{qrcode}】";
                return true;
            }
            // Looks up the goods code locally. When no row matches, it fetches that single record
            // through BillUpdate.DownGoodsNoOne, whose error text is put ahead of the code in
            // ErrStr.
            var get = baseclass.SqliteHelper.ExecuteScalarNum($"select count(*) from goodsno where goo_code=@code", $"@code={code}");
            if (get <= 0)
            {
                if (!BillUpdate.DownGoodsNoOne(code,out string errStr))
                {
                    ErrStr = $"{errStr}\r\n二维码信息:\r\n【{qrcode}】";
                    return true;
                }

            }
            // id, code, num and seq were required above, so only the last three adds can take
            // effect. They copy s, b and v under specnum, batchseq and validdate when the code did
            // not already carry those keys.
            if (!table.Contains("id"))
            {
                table.Add("id", id);
            }
            if (!table.Contains("code"))
            {
                table.Add("code", code);
            }
            if (!table.Contains("num"))
            {
                table.Add("num", num);
            }
            if (!table.Contains("seq"))
            {
                table.Add("seq", seq);
            }
            if (!table.Contains("specnum"))
            {
                table.Add("specnum", s);
            }
            if (!table.Contains("batchseq"))
            {
                table.Add("batchseq", b);
            }
            if (!table.Contains("validdate"))
            {
                table.Add("validdate", v);
            }
            return true;
        }
        /// <summary>读取是否库位码</summary>
        public static bool ReadLocation(string qrcode)
        {
            ErrStr = "";
            // Checks run in order and stop at the first failure: a link scheme, then any separator
            // or space, then length. Accepted codes are 4 to 20 characters long, e.g. "A-01".
            if (qrcode.IndexOf("http://") != -1 || qrcode.IndexOf("https://") != -1 || qrcode.IndexOf("ftp://") != -1)
            {
                ErrStr = $"扫描的是链接:\r\n【{qrcode}】";
                return false;
            }
            if (qrcode.IndexOf("&") != -1 || qrcode.IndexOf("=") != -1 || qrcode.IndexOf(":") != -1 || qrcode.IndexOf(";") != -1 || qrcode.IndexOf("+") != -1 || qrcode.IndexOf(",") != -1 || qrcode.IndexOf(" ") != -1)
            {
                ErrStr = $"不正确的库位码:\r\n【{qrcode}】";
                return false;
            }
            if (qrcode.Length < 4)
            {
                ErrStr = $"过短的库位码:\r\n【{qrcode}】";
                return false;
            }
            if (qrcode.Length > 20)
            {
                ErrStr = $"过长的库位码:\r\n【{qrcode}】";
                return false;
            }
            return true;
        }            
    }
}
