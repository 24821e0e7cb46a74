/*
 * Builds and parses envelope messages that carry a DataTable. An envelope holds a 4-byte total
 * length at offset 8, the Head19f identifier at offset 12, then the command, SPLIT, a header,
 * DATAROW_END, a three-character compression tag and the payload. The first character of the
 * command selects how the Gybyte-serialized table is protected: plain, AES keyed from header and
 * date, AES keyed also with a login guid, or DES. Encoding serializes, encrypts, then zips when
 * the result exceeds NeedZipSize; decoding reverses those steps. Static fields hold the session
 * identity (user, company, password hash, machine number), which every call reads.
 */
using baseclass;
using System;
using System.Data;
namespace baseclass.IM {
    //--2013发送报文
    public class Im2018 {
        /// <summary>
        /// Set by of_DE2018 from envelope validation; empty means the envelope passed.
        /// </summary>
        public static string ErrStr = string.Empty;//--2018业务的错误信息
        /// <summary>
        /// Payloads longer than this many bytes after encryption are zipped and tagged FMT_ZIP;
        /// others are tagged FMT_UNZIP.
        /// </summary>
        public static int NeedZipSize = 4096;//--要大于此数，就进行压缩
        public static bool Add64w = true;//--生成的数据，最后数据增加64
        private static string SPLIT2018 = "<SPLIT_KEY_2018>";
        private static string PUBLISHKEY2018 = "<PUBLISH_KEY_2018>";

        //--调试时用
        public static bool ib_debug = false;
        //
        internal static string _IMGuid2018 = string.Empty;
        //--加大安全性，不对外暴露
        public static int CmdVer = 20160725;//--命令版本


        public static string Password {
            set {
                // UserName is read at assignment time as part of the hash input, so it must be set
                // before Password.
                _IMGuid2018 = DES.of_Md5_Gy(value.Trim(), UserName + SPLIT2018);
            }
        }//--登录密码
        public static string DbName = string.Empty;//-数据库名
        //--文件服务器--指定
        public static string ComName = string.Empty;
        public static string UserName = string.Empty;
        public static string UserID = string.Empty;//--用户名
                                                   //--验证码，如果为空表示未加密
        public static string[] FileServer = new string[3];
        internal static string _DriverNo = string.Empty;

        /// <summary>
        /// Computed once and cached: the machine ID from Core.GetMachID is cut at its first
        /// DATA_SPLIT and stripped of the listed separator strings; an ID without DATA_SPLIT is
        /// kept whole. Exceptions are swallowed, and an empty result falls back to
        /// Core.of_GetClientNo.
        /// </summary>
        public static string DriverNO {
            get {
                int pos;
                if (string.IsNullOrEmpty(_DriverNo)) {
                    try {
                        string ls_tmp = Core.GetMachID();
                        _DriverNo = ls_tmp;
                        pos = _DriverNo.IndexOf(Pre_Str.DATA_SPLIT);
                        if (pos >= 0) {
                            string ls_val = GYstring.of_LeftStr(_DriverNo, pos);
                            _DriverNo = ls_val;
                            _DriverNo = _DriverNo.Replace(Pre_Str.DATA_SPLIT_RCHAR, string.Empty);
                            _DriverNo = _DriverNo.Replace(Pre_Str.DATA_SPLIT_RN, string.Empty);
                            _DriverNo = _DriverNo.Replace(Pre_Str.DATA_SPLIT_FLAG, string.Empty);
                        }
                    } catch { }
                    if (string.IsNullOrEmpty(_DriverNo)) {
                        _DriverNo = Core.of_GetClientNo();
                    }
                }
                return _DriverNo;

            }
        }

        //---得到解析
        /*
         * @-8----协议标识
        @+4字节（int）长度----整体长度受限
        @1字节----标识符
        @cmd标识------（命令首字符为压缩加密格式标识符）+分隔符+命令头
                      3：AES密钥+lodate
                      2：DES加密标识符
                      1：AES加密标识符
                      0：未加密未压缩标识符
    */
        //---md5是使用与用户名相关的一个密钥
        //---到具体解析
        private static DataTable temp_of_DE2018(GyStream ms, out string as_Cmd, out string as_Head,
              string as_Date, string as_IMGuid2018) {
            // Validates the envelope, extracts the command and header, unzips the payload when the
            // tag says so, then decrypts it according to the command's first character and parses
            // it with Gybyte. Any failure returns an empty table.
            ErrStr = string.Empty;
            as_Cmd = string.Empty;
            as_Head = string.Empty;
            DataTable adt_tb = new DataTable();

            int li_f, li_Count, li_BeginPos, li_EndPos;
            byte[] lbt_values;
            string ls_value;
            byte[] lbt;
            ErrStr = of_DE2018_isValidByte(ms, out li_BeginPos, out li_EndPos);
            if (ErrStr != string.Empty) {
                return adt_tb;
            }

            //--得到命令头标识符，由于只是获取，所以长度偏移为0
            li_f = ms.IndexOf(Pre_Str.Head19f, li_BeginPos);
            if (li_f < 0) {
                return adt_tb;
            }

            //--得到命令
            li_Count = ms.IndexOf(Pre_Str.SPLIT, li_f);
            if (li_Count < 0) {
                return adt_tb;
            }
            //
            as_Cmd = ms.Read(li_f + 1, li_Count - li_f - 1);
            int li_i = as_Cmd.IndexOf(Pre_Str.Head19f);
            if (li_i > 0) {
                as_Cmd = GYstring.of_MidStr(as_Cmd, li_i + 1);
            }
            li_f = ms.IndexOf(Pre_Str.DATAROW_END, li_Count + 1);
            if (li_f < 0) {
                return adt_tb;
            }
            //--得到命令头
            as_Head = ms.Read(li_Count + 1, li_f - li_Count - 1);
            //--获取压缩方式
            string ls_tmp = ms.Read(li_f + 1, 3);
            li_f = li_f + 3;
            // This is the same first-character rule the encoder applies, so both sides select the
            // same cipher.
            string ls_pack = as_Cmd.Substring(0, 1);
            int li_vallen = li_EndPos - (li_f + 1);
            if (ls_tmp.ToUpper() == Pre_Str.FMT_ZIP) {
                //--压缩方式
                lbt_values = new byte[li_vallen];
                ms.Read(lbt_values, li_f + 1, li_vallen);
                lbt = zip.UnZipBtye(lbt_values);
            }
            else {
                lbt = new byte[li_vallen];
                ms.Read(lbt, li_f + 1, li_vallen);
            }
            switch (ls_pack) {
                case Pre_Str.FMT_NO:
                    //"0":未加密未压缩标识符
                    //--第一种方式:不加密及压缩
                    adt_tb = Gybyte.GyImByteToDataTable(lbt);
                    break;
                case Pre_Str.FMT_AES://"1":
                    //--使用AES加密
                    //--得到AES数据
                    ls_tmp = DES.of_DE(as_Head + Pre_Str.SPLIT2018 + as_Date);
                    // The key comes from the header plus the sender's login date; a different
                    // as_Date gives a different key.
                    lbt_values = AES.AESDecryPtoByte(lbt, ls_tmp);
                    adt_tb = Gybyte.GyImByteToDataTable(lbt_values);
                    break;
                case Pre_Str.FMT_AES_LODATE:
                    //--使用AES加密
                    //--得到AES数据
                    ls_tmp = DES.of_DE(as_Head + Pre_Str.SPLIT2018 + as_Date + Pre_Str.SPLIT2018 + as_IMGuid2018);

                    // Adds the login guid to the key input and uses the first 16 characters of a
                    // second transform as the AES key.
                    ls_value = GYstring.of_LEFT(DES.of_DE(ls_tmp, true), 16);
                    lbt_values = AES.AESDecryPtoByte(lbt, ls_value);
                    adt_tb = Gybyte.GyImByteToDataTable(lbt_values);
                    break;
                default:
                    //DES加密
                    ls_tmp = DES.of_DE(as_Head + Pre_Str.SPLIT2018 + as_IMGuid2018);
                    lbt_values = DES.DecryPtoByte(lbt, ls_tmp);
                    adt_tb = Gybyte.GyImByteToDataTable(lbt_values);
                    break;
            }
            return adt_tb;

        }

        public static DataTable of_DE2018(GyStream ms, out string as_Cmd, out string as_Head,
            string as_Date, string as_IMGuid2018) {

            return temp_of_DE2018(ms, out as_Cmd, out as_Head, as_Date, as_IMGuid2018);
        }
        //--得到2013法则的有效返回值
        public static string of_DE2018_isValidByte(GyStream ms, out int ai_BeginPos, out int ai_EndPos) {
            // Requires the IM2018MaxLen marker, reads the total length from fixed offset 8 and the
            // identifier from offset 12, caps the length at 16777216 bytes, and requires begin +
            // length to fit in the stream. Returns an error message, or an empty string on
            // success.
            ai_EndPos = -1;
            ai_BeginPos = ms.IndexOf(Pre_Str.IM2018MaxLen, 0);
            if (ai_BeginPos < 0) {
                return "@-8不存在!";
            }
            //--得到整体长度
            byte[] lbt_int = new byte[4];
            ms.Read(lbt_int, 8, 4);
            int li_len = GyStream.bytesToInt(lbt_int);

            string ls_f = ms.Read(12, 1);
            if (ls_f != Pre_Str.Head19f) {
                return "@-1标识符不正确" + ls_f;
            }
            if (li_len > 16777216) {
                return "@+4(整体长度)大于" + 16777216.ToString();
            }
            ai_EndPos = ai_BeginPos + li_len;
            if (ai_EndPos > ms.Count) {
                return "@+4(整体长度)越界" + ai_EndPos.ToString();
            }

            return string.Empty;
        }

        //------发送报文
        private static byte[] temp_of_EN2018(string as_Cmd, string Head,
            DataTable adt_tb, string as_LoginDate, string as_ImGuid2018) {
            //--2013之后统一使用1这个格式
            GyStream ms = new GyStream(8192);
            // The envelope text is written first; the length at offset 8 is filled in only after
            // the payload is appended.
            ms.Write(Pre_Str.Head19 + as_Cmd + Pre_Str.SPLIT +
                        Head + Pre_Str.DATAROW_END);
            //---压缩及加密方式
            string ls_t = GYstring.of_LEFT(as_Cmd, 1);
            byte[] bt_des;
            string ls_tmp;
            switch (ls_t) {
                case Pre_Str.FMT_NO://"0":未加密未压缩标识符
                    bt_des = Gybyte.DataTableToGyImByte(adt_tb);
                    break;
                case Pre_Str.FMT_AES://1
                    ls_tmp = DES.of_DE(Head + Pre_Str.SPLIT2018 + as_LoginDate);
                    bt_des = AES.AESEncryIntoByte(Gybyte.DataTableToGyImByte(adt_tb), ls_tmp);
                    break;
                case Pre_Str.FMT_AES_LODATE:
                    //增加用户支持
                    adt_tb = gydatatable.of_AddColumn(adt_tb, Pre_Str.C_ComName, ComName);
                    adt_tb = gydatatable.of_AddColumn(adt_tb, Pre_Str.C_USERNAME, UserName);
                    adt_tb = gydatatable.of_AddColumn(adt_tb, Pre_Str.C_DriverNO, DriverNO);
                    adt_tb = gydatatable.of_AddColumn(adt_tb, Pre_Str.LoginDate, as_ImGuid2018);
                    if (!string.IsNullOrEmpty(Im2018._IMGuid2018)) {
                        string ls_m = DES.of_Md5_Gy(DES.of_DE(UserName + Pre_Str.SPLIT + ComName + as_ImGuid2018 + DriverNO),
                        Im2018._IMGuid2018);
                        adt_tb = gydatatable.of_AddColumn(adt_tb, Pre_Str.C_ValidateVCode, ls_m);
                    }


                    ls_tmp = DES.of_DE(Head + Pre_Str.SPLIT2018 + as_LoginDate + Pre_Str.SPLIT2018 + as_ImGuid2018);
                    ls_tmp = GYstring.of_LEFT(DES.of_DE(ls_tmp, true), 16);
                    bt_des = AES.AESEncryIntoByte(Gybyte.DataTableToGyImByte(adt_tb), ls_tmp);
                    break;
                default:
                    ls_tmp = DES.of_DE(Head + Pre_Str.SPLIT2018 + as_ImGuid2018);
                    bt_des = DES.EncryIntoByte(Gybyte.DataTableToGyImByte(adt_tb), ls_tmp);
                    break;
            }
            //---总长度
            if (bt_des.Length > NeedZipSize) {
                ms.Write(Pre_Str.FMT_ZIP);
                byte[] lbt = zip.ZipBtye(bt_des);
                ms.Write(lbt);
            }
            else {
                ms.Write(Pre_Str.FMT_UNZIP);

                ms.Write(bt_des);
            }
            int li_i = ms.Count;
            // The full message length, envelope included, goes to offset 8, where
            // of_DE2018_isValidByte reads it.
            ms.Write(li_i, 8);
            return ms.ToArray();

        }
        public static byte[] of_EN2018(string as_Cmd, string Head,
           DataTable adt_tb, string as_LoginDate, string as_ImGuid2018) {

            return temp_of_EN2018(as_Cmd, Head, adt_tb, as_LoginDate, as_ImGuid2018);
        }
    }

}
