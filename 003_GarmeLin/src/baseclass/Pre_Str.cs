/*
 * String constants for the baseclass namespace: a header built from text and NUL characters, begin
 * and end marker pairs made of control characters around a three-letter tag, single-character
 * separators, format codes, configuration key names, a config file path and server names. The
 * class holds no logic. Every member is const, so other assemblies that read these values compile
 * them in and must be rebuilt when one changes.
 */
namespace baseclass
{
    public static class Pre_Str
    {
        public const string IM2018MaxLen = "GYIM2018";
        public const string Head19f = "^";
        /// <summary>
        /// A constant expression made of the eight characters of IM2018MaxLen, four NUL characters
        /// and the one-character Head19f, 13 characters in all.
        /// </summary>
        public const string Head19 = IM2018MaxLen + "\0\0\0\0" + Head19f;
        public const string SPLIT = "\u0014";
        public const string SPLIT2018 = "<SPLIT_KEY_2018>";
        public const string DATAROW_END = "\u0015";
        public const string FMT_ZIP = "ZIP";
        public const string FMT_UNZIP = "UNZ";
        public const string FMT_NO = "0";
        public const string FMT_AES = "1";
        public const string FMT_AES_LODATE = "3";
        public const string C_ComName = "comname";
        public const string C_USERNAME = "username";
        public const string C_DriverNO = "driverno";
        public const string C_ValidateVCode = "validatevcode";
        public const string LoginDate = "logindate";

        /// <summary>
        /// Each BEG/END pair shares a tag. The start marker is U+0001, the tag, then U+0002, and
        /// the end marker is U+0003, the tag, then U+0004, so the two markers of a pair never equal
        /// each other.
        /// </summary>
        public const string DATA_COL_BEG = "\u0001COL\u0002";
        public const string DATA_COL_END = "\u0003COL\u0004";
        public const string DATA_COLB_BEG = "\u0001CLB\u0002";
        public const string DATA_COLB_END = "\u0003CLB\u0004";
        public const string FILED_EXT_BEG = "\u0001EXT\u0002";
        public const string FILED_EXT_END = "\u0003EXT\u0004";
        public const string FILED_DWNAME_BEG = "\u0001DWN\u0002";
        public const string FILED_DWNAME_END = "\u0003DWN\u0004";
        public const string DATAROW_BEG = "\u0001ROW\u0002";
        public const string ROW_COL_BEG = "\u0005";
        public const string ROW_COL_END = "\u0006";
        public const string ROW_COL_AUTO = "\0\0\0\0";
        /// <summary>
        /// ROWS_SPLIT and DATA_SPLIT_RN hold the same newline character.
        /// </summary>
        public const string ROWS_SPLIT = "\n";
        public const string ROWS_EXT_SPLIT = "\u001E";
        public const string DATA_SPLIT = "|";
        public const string DATA_SPLIT_RCHAR = "\r";
        public const string DATA_SPLIT_RN = "\n";
        public const string DATA_SPLIT_FLAG = "\t";
        public const string DATA_COL_BACKTYPE_BEG = "<";
        public const string DATA_COL_BACKTYPE_END = ">";
        public const string GY_COL_BACKTYPE = "gybacktype";
        public const string GY_COL_STYPE = "System.String";
        public const string GY_COL_BTYPE = "System.Byte[]";

        public const string FILE_MCONFIG = "config/mconfig.ini";
        public const string DEFAULT_WEBPAGE = "";
        public const string SER_NAME = "server";
        public const string SER_CHINA = "china";
        public const string SER_CHINAT = "chinat";
        public const string SER_USA = "usa";
        public const string SER_KOREA = "korea";
        public const string SER_ASIA = "asia";
        public const string SER_HSERVER01 = "app1.example";
        public const string SER_HSERVER01S = "app2.example";
        public const string SER_HSERVER02 = "app3.example";
        public const string SER_HSERVER03 = "im2.example";
        public const string SER_HSERVER04 = "im3.example";
    }
}
