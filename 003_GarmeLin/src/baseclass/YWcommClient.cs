/*
 * Sends a remote-call request through ERPcommClient.Client_YW and can fetch a DataTable result.
 * All RunSrc overloads end in the string overload. The dictionary overload turns its parameters
 * into a line string with Json.SafeDictionaryToLineStr, and the shortest overload reuses the class
 * name as the library name. The string overload validates the names, packs every field into the
 * columns of a one-row DataTable and sends it with SendText. RunSrc_ReturnDatatable then passes
 * the returned string as a key to GetSelectDataTableReturn. Failures are reported through the
 * static ErrStr rather than by exceptions.
 */
using System.Data;
using System.Net.Sockets;
using System.Security.Cryptography;
namespace baseclass{
    public static class YWcommClient{
        /// <summary>
        /// Sent with every request as the GetNewVer column, after conversion by
        /// publicfuns.of_BoolToChar; because it is static, setting it affects every later call.
        /// </summary>
        public static bool RunSrcGetNewVer=false;
        public static bool ib_Stop=false;
        /// <summary>
        /// Holds the reason for the last failure; RunSrc clears it at the start of each call, so
        /// read it right after the call that failed.
        /// </summary>
        public static string ErrStr=string.Empty;
        public static string RunSrc_ReturnDatatable(string as_classname, string as_funcname,SafeDictionary<string, string> ldy_StrLine, string as_demo, out DataTable adt_Select)
        {
            adt_Select=null;
            // Calls the short overload, so as_classname serves as both the library name and the
            // class name.
            string ls_upret = RunSrc(as_classname,as_funcname, ldy_StrLine, as_demo);
            // An empty reply can come from a validation failure or from SendText itself; in the
            // second case ErrStr may also be empty.
            if (string.IsNullOrEmpty(ls_upret))
            {
                return ErrStr;
            }
            return GetSelectDataTableReturn(ls_upret, out adt_Select);
        }
        public static string RunSrc(string as_lib, string as_classname, string as_funcname,string as_StrLine, string as_demo, delegate_DealMsg a_DispEvent = null)
        {
            // The checks run in the order lib, class, func, demo and stop at the first empty
            // value; as_StrLine is not checked.
            ErrStr = string.Empty;
            if (string.IsNullOrEmpty(as_lib))
            {
                ErrStr = GYstring.of_Format("{0}不能为空", new object[] {"{YW_PARAM_libname}"});
                return string.Empty; 
            }   
            if (string.IsNullOrEmpty(as_classname))
            {
                ErrStr =GYstring.of_Format("{0}不能为空", new object[] { "{YW_PARAM_classname}" });
                return string.Empty;
            }
            if (string.IsNullOrEmpty(as_funcname))
            {
                ErrStr = GYstring.of_Format("{0}不能为空", new object[] { "{YW_PARAM_funcname}" });
                return string.Empty;
            }
            if (string.IsNullOrEmpty(as_demo))
            {
                ErrStr = GYstring.of_Format("{0}不能为空", new object[] { "{YW_PARAM_demo}" });
                return string.Empty;
            }
            //取一个KEY
            string callBack = ERPcommClient.Client_YW.CreateNewKey("RunSrc");
            DataTable ldt_in = new DataTable();
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_module}", IM.Im2018.ComName);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_type}", "server_notic");
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_libname}", as_lib);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_classname}", as_classname);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_funcname}", as_funcname);//func_mlchart1
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_paramStr}", as_StrLine);//#in_id=1#canshu2=1;
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_demo}", as_demo);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "{YW_PARAM_GetNewVer}",publicfuns.of_BoolToChar(RunSrcGetNewVer));
            callBack = ERPcommClient.Client_YW.SendText("IM_DBKEY", ldt_in, a_DispEvent, callBack, 0);
            return callBack;
        }
        public static string RunSrc(string as_lib, string as_classname, string as_funcname, SafeDictionary<string, string> ldy_StrLine, string as_demo, delegate_DealMsg a_DispEvent = null)
        {
            return RunSrc(as_lib, as_classname, as_funcname, Json.SafeDictionaryToLineStr(ldy_StrLine,true), as_demo, a_DispEvent);
        }
        public static string RunSrc(string as_classname, string as_funcname, SafeDictionary<string, string> ldy_StrLine,string as_demo, delegate_DealMsg a_DispEvent = null)
        {
            return RunSrc(as_classname, as_classname, as_funcname, ldy_StrLine, as_demo, a_DispEvent);
        }

        public static string GetSelectDataTableReturn(string as_key, out DataTable ab_table)
        {
            return ERPcommClient.Client_YW.GetSelectDataTableReturn(as_key, out ab_table, true);
        }




    }
}
