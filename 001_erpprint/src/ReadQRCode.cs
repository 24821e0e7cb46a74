/*
 * Validates scanned codes of two kinds: a goods QR code made of semicolon-separated key=value
 * pairs, and a plain location code. Both methods report problems through the static ErrStr, which
 * is cleared at the start of each call, so callers read it right afterwards. ReadGoods also makes
 * sure the goods code exists in the local goodsno table, downloading it when absent.
 */
using System;
using System.Collections;

using baseclass;

namespace erp.print
{
    class ReadQRCode
    {
        public static string ErrStr { get; private set; }

        /// <summary>
        /// Returns false only when the input has a single segment, meaning it is not goods data;
        /// ErrStr then says whether it looks like a barcode. Every other path returns true, and an
        /// empty ErrStr is what marks success, with table holding lowercased keys plus specnum,
        /// batchseq and validdate.
        /// </summary>
        public static bool ReadGoods(string qrcode, out Hashtable table)
        {
            ErrStr = "";
            table = new Hashtable();
            string[] strs = qrcode.Split(';', StringSplitOptions.RemoveEmptyEntries);
            // A lone "id=1" also lands here, since a single segment is never treated as goods
            // data.
            if (strs.Length == 1)
            {
                // The barcode hint needs no separator characters and a length from 4 to 19.
                if (qrcode.IndexOf("&") == -1
                    && qrcode.IndexOf("=") == -1
                    && qrcode.IndexOf(":") == -1
                    && qrcode.IndexOf(";") == -1
                    && qrcode.IndexOf("+") == -1
                    && qrcode.IndexOf(",") == -1
                    && qrcode.Length > 3
                    && qrcode.Length < 20)
                {
                    //条码
                    ErrStr = $"可能是条码:【{qrcode}】";
                }
                return false;
            }

            foreach (string str in strs)
            {
                // Each pair needs exactly one "="; keys are trimmed and lowercased, so "ID" and "
                // id" count as duplicates.
                string[] kv = str.Split('=');
                if (kv.Length != 2)
                {
                    ErrStr = $"二维码信息不正确,缺少参数:\r\n【{qrcode}】";
                    return true;
                }
                if (table.ContainsKey(kv[0].Trim().ToLower()))
                {
                    ErrStr = $"二维码信息不正确,键重复:\r\n【{qrcode}】";
                    return true;
                }
                //否则添加到哈希表中               
                table.Add(kv[0].Trim().ToLower(), kv[1].Trim());
            }
            // All seven keys must be present, but only id, code, num and seq are checked for empty
            // values below, so s, b and v may be empty.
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

            string id = table["id"]?.ToString();
            string code = table["code"]?.ToString();
            string num = table["num"]?.ToString();
            string seq = table["seq"]?.ToString();
            string specnum = table["s"]?.ToString();
            string batchseq = table["b"]?.ToString();
            string validdate = table["v"]?.ToString();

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

            // Looks up the code in the local SQLite table through a parameter; a count of zero
            // triggers a download of that single goods number, and a download error becomes
            // ErrStr.
            int I_goodsno = SqliteHelper.ExecuteScalarNum("select count(*) from goodsno where goo_code=@code", $"@code={code}");
            if (I_goodsno <= 0)
            {
                //从服务器上新增该货号
                if (!BillUpdate.DownGoodsNoOne(code, out string downErr))
                {
                    ErrStr = $"{downErr}\r\n二维码信息:\r\n【{qrcode}】";
                    return true;
                }
            }

            // id, code, num and seq were already required, so in practice this block adds
            // long-named copies of s, b and v unless the code carried those names itself. Example:
            // "id=7;code=A1;num=2;seq=1;s=10;b=3;v=x" ends with specnum 10, batchseq 3 and
            // validdate x.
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
                table.Add("specnum", specnum);
            }
            if (!table.Contains("batchseq"))
            {
                table.Add("batchseq", batchseq);
            }
            if (!table.Contains("validdate"))
            {
                table.Add("validdate", validdate);
            }

            return true;
        }

        /// <summary>
        /// Accepts 4 to 20 characters with no link scheme, no space and none of &amp; = : ; + ,.
        /// The checks run in that order, so a long link is reported as a link, not as too long.
        /// </summary>
        public static bool ReadLocation(string qrcode)
        {
            ErrStr = "";
            if (qrcode.IndexOf("http://") != -1
                    || qrcode.IndexOf("https://") != -1
                    || qrcode.IndexOf("ftp://") != -1)
            {
                ErrStr = $"扫描的是链接:\r\n【{qrcode}】";
                return false;
            }
            if (qrcode.IndexOf("&") != -1
                    || qrcode.IndexOf("=") != -1
                    || qrcode.IndexOf(":") != -1
                    || qrcode.IndexOf(";") != -1
                    || qrcode.IndexOf("+") != -1
                    || qrcode.IndexOf(",") != -1
                    || qrcode.IndexOf(" ") != -1
                    )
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
