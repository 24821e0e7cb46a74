/*
 * Static front end for two Im clients: Client_YW for the login server and Client_ERP for an
 * accounting set. A caller points Client_YW at a server with of_initYW and logs in with Login_YW,
 * which stores company, user and password. Login_ERP then reuses those credentials and remembers
 * server and account so ReLogin can repeat it. Later requests go to Client_ERP as "E-runsrc"
 * commands; each send returns a request key that the wait methods use, and progress text is raised
 * through DispStepHandle.
 */
using System;
using System.Data;
using baseclass.IM;

namespace baseclass
{
    public static class ERPcommClient
    {
        public delegate string DelegateDispStep(string as_Hint);
        public static event DelegateDispStep DispStepHandle;
        /// <summary>
        /// Called by ReLogin with a reconnect notice before the login is repeated.
        /// </summary>
        public static IPSet.delegate_ConnectInfo ConnectInfo;
        public static Im Client_ERP = new Im();
        public static Im Client_YW = new Im();
        public static string YwIP = string.Empty;
        /// <summary>
        /// Default port, replaced by of_initYW whenever the server entry carries a port; the
        /// replaced value then stays as the default for later calls.
        /// </summary>
        public static ushort YwPort = 8885;
        public static string ClientToken = string.Empty;
        /// <summary>
        /// Filled by Login_YW (password) and by a successful Login_ERP (server, port, account);
        /// ReLogin reads them back.
        /// </summary>
        private static string is_Password, is_ErpIP, is_ErpPort, is_Account;

        private static void of_DispStep(string as_Hint)
        {
            DispStepHandle?.Invoke(as_Hint);
        }

        /// <summary>
        /// Splits the IPSet entry at its last colon: "host:9000" gives YwIP "host" and YwPort 9000.
        /// With no colon, or a colon at index 0, the whole entry is the address and YwPort is left
        /// as is; a port that does not parse as an integer also keeps the current YwPort. Returns
        /// of_SetServer's message.
        /// </summary>
        public static string of_initYW(int ai_index)
        {
            string ls_server = IPSet.GetServerIP(ai_index);
            int li_pos = ls_server.LastIndexOf(':');
            YwIP = li_pos > 0 ? ls_server.Substring(0, li_pos) : ls_server;
            if (li_pos > 0)
            {
                YwPort = (ushort)GyConvert.of_ToInt32(ls_server.Substring(li_pos + 1), YwPort);
            }
            return Client_YW.of_SetServer(YwIP, YwPort.ToString());
        }

        public static bool Login_YW(string as_comname, string as_username, string as_password, string as_appid, string as_module,
            string as_clientver, out DataTable adt_param, out DataTable adt_appparam, out string as_err)
        {
            // The out tables stay null on every failure path.
            adt_param = null;
            adt_appparam = null;
            of_DispStep("正在登录服务器...");
            // The credentials are stored before sending, so they persist even if this login fails,
            // and Login_ERP reads them later.
            Im2018.ComName = as_comname;
            Im2018.UserName = as_username;
            Im2018.Password = as_password;
            is_Password = as_password;
            DataTable ldt_in = new DataTable();
            ldt_in = gydatatable.of_AddColumn(ldt_in, "comname", as_comname);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "username", as_username);
            // The password is sent only as its MD5 hex digest.
            ldt_in = gydatatable.of_AddColumn(ldt_in, "password", DES.of_Md5(as_password));
            ldt_in = gydatatable.of_AddColumn(ldt_in, "appid", as_appid);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "module", as_module);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "clientver", as_clientver);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "driverno", Im2018.DriverNO);
            DataTable ldt_ret;
            // Blocks up to 30 seconds for the reply through Client_YW.GetDataTableReturn.
            if (!Client_YW.SendTextAndWaitTable("Login_YW", ldt_in, out ldt_ret, out as_err))
            {
                return false;
            }
            // A missing token gives "0"; token and login date become this client's current token
            // for later packets.
            Client_YW.of_SetToken(Convert.ToInt64(gydatatable.of_GetData(ldt_ret, 0, "token", "0")), gydatatable.of_GetData(ldt_ret, 0, "logindate"));
            adt_param = gydatatable.of_GetDataTable(ldt_ret, 0, "param");
            adt_appparam = gydatatable.of_GetDataTable(ldt_ret, 0, "appparam");
            of_DispStep("登录成功");
            return true;
        }

        /// <summary>
        /// Uses company and user from the last Login_YW and the stored password, MD5-hashed, or an
        /// empty password if Login_YW never ran. It fails early when of_SetServer returns anything
        /// but its success string, passing that error out in as_msg. On success as_msg holds the
        /// token text rather than a status string, and server, port and account are saved for
        /// ReLogin; a failed attempt leaves the earlier ones.
        /// </summary>
        public static bool Login_ERP(string as_ip, string as_port, string as_account, out string as_msg, out DataTable adt_myuser)
        {
            adt_myuser = null;
            of_DispStep("正在登录套帐" + as_account + "...");
            as_msg = Client_ERP.of_SetServer(as_ip, as_port);
            if (as_msg != p.a(-2072457798))
            {
                return false;
            }
            DataTable ldt_in = new DataTable();
            ldt_in = gydatatable.of_AddColumn(ldt_in, "comname", Im2018.ComName);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "username", Im2018.UserName);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "password", DES.of_Md5(is_Password ?? string.Empty));
            ldt_in = gydatatable.of_AddColumn(ldt_in, "account", as_account);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "driverno", Im2018.DriverNO);
            DataTable ldt_ret;
            if (!Client_ERP.SendTextAndWaitTable("Login_ERP", ldt_in, out ldt_ret, out as_msg))
            {
                return false;
            }
            ClientToken = gydatatable.of_GetData(ldt_ret, 0, "token", "0");
            Client_ERP.of_SetToken(Convert.ToInt64(ClientToken), gydatatable.of_GetData(ldt_ret, 0, "logindate"));
            adt_myuser = gydatatable.of_GetDataTable(ldt_ret, 0, "myuser");
            as_msg = ClientToken;
            is_ErpIP = as_ip;
            is_ErpPort = as_port;
            is_Account = as_account;
            of_DispStep("套帐登录成功");
            return true;
        }

        /// <summary>
        /// Needs an earlier successful Login_ERP; repeats it with the saved server and account,
        /// overwrites gnv_app.MyUser (null on failure), and returns the success string or the error
        /// text.
        /// </summary>
        public static string ReLogin()
        {
            if (string.IsNullOrEmpty(is_Account))
            {
                return "未登录套帐";
            }
            ConnectInfo?.Invoke("正在重新连接服务器...");
            string ls_msg;
            return Login_ERP(is_ErpIP, is_ErpPort, is_Account, out ls_msg, out gnv_app.MyUser) ? p.a(-2072457798) : ls_msg;
        }

        public static DataTable GetSelectTable(DataTable adt_tb, string as_name)
        {
            // Reads the nested table in column as_name of row 0; a null input gives null.
            return adt_tb == null ? null : gydatatable.of_GetDataTable(adt_tb, 0, as_name);
        }

        public static bool GetDataTableReturn(string as_key, out DataTable adt_ret, out string as_msg)
        {
            return Client_ERP.GetDataTableReturn(as_key, out adt_ret, out as_msg);
        }

        /// <summary>
        /// Every "E-runsrc" request starts from these three columns; callers then add their own.
        /// </summary>
        private static DataTable of_RunTable(string as_classname, string as_funcname, string as_demo)
        {
            DataTable ldt_in = new DataTable();
            ldt_in = gydatatable.of_AddColumn(ldt_in, "classname", as_classname);
            ldt_in = gydatatable.of_AddColumn(ldt_in, "funcname", as_funcname);
            return gydatatable.of_AddColumn(ldt_in, "demo", as_demo);
        }

        /// <summary>
        /// Each parameter becomes a further column named by its key. The request is sent without
        /// waiting; the returned key goes to GetDataTableReturn or GetReturnInfo, and a_DealMsg, if
        /// given, is called when the reply is recorded.
        /// </summary>
        public static string RunSrc(string as_classname, string as_funcname, SafeDictionary<string, string> ady_param, string as_demo, delegate_DealMsg a_DealMsg = null)
        {
            DataTable ldt_in = of_RunTable(as_classname, as_funcname, as_demo);
            foreach (string ls_key in ady_param.Keys)
            {
                ldt_in = gydatatable.of_AddColumn(ldt_in, ls_key, ady_param[ls_key]);
            }
            return Client_ERP.SendText("E-runsrc", ldt_in, a_DealMsg);
        }

        public static string RunSrcMult(string as_classname, string as_funcname, SafeDictionary<string, string> ady_param, string as_demo, delegate_DealMsg a_DealMsg = null)
        {
            return RunSrc(as_classname, as_funcname, ady_param, as_demo, a_DealMsg);
        }

        public static string RunSrcStr(string as_classname, string as_funcname, SafeDictionary<string, string> ady_param, string as_demo, delegate_DealMsg a_DealMsg = null)
        {
            return RunSrc(as_classname, as_funcname, ady_param, as_demo, a_DealMsg);
        }

        /// <summary>
        /// Waits up to 30 seconds; on success as_msg is the reply's "rcstr" value, with the success
        /// string as the default passed to of_GetData.
        /// </summary>
        public static bool GetReturnInfo(string as_key, out string as_msg)
        {
            DataTable ldt_ret;
            if (!Client_ERP.GetDataTableReturn(as_key, out ldt_ret, out as_msg))
            {
                return false;
            }
            as_msg = gydatatable.of_GetData(ldt_ret, 0, "rcstr", p.a(-2072457798));
            return true;
        }

        /// <summary>
        /// Sends and waits in one step; returns the wait's error text, or the success string with
        /// adt_ret set to the reply's nested "table".
        /// </summary>
        public static string RunSrc_ReturnDatatable(string as_classname, string as_funcname, SafeDictionary<string, string> ady_param, string as_demo, out DataTable adt_ret)
        {
            DataTable ldt_ret;
            string ls_msg;
            adt_ret = null;
            if (!Client_ERP.GetDataTableReturn(RunSrc(as_classname, as_funcname, ady_param, as_demo), out ldt_ret, out ls_msg))
            {
                return ls_msg;
            }
            adt_ret = GetSelectTable(ldt_ret, "table");
            return p.a(-2072457798);
        }

        /// <summary>
        /// Each input table is stored in a column named by its key through of_AddColumn_byte. After
        /// a 30-second wait, each reply column of type byte[] is read back as a table under its
        /// column name. Returns the error text on failure, leaving ady_ret empty, or the reply's
        /// "rcstr", which defaults to the success string.
        /// </summary>
        private static string of_RunDict(string as_classname, string as_funcname, SafeDictionary<string, DataTable> ady_in, string as_demo, out SafeDictionary<string, DataTable> ady_ret)
        {
            ady_ret = new SafeDictionary<string, DataTable>();
            DataTable ldt_in = of_RunTable(as_classname, as_funcname, as_demo);
            foreach (string ls_key in ady_in.Keys)
            {
                ldt_in = gydatatable.of_AddColumn_byte(ldt_in, ls_key, ady_in[ls_key]);
            }
            DataTable ldt_ret;
            string ls_msg;
            if (!Client_ERP.SendTextAndWaitTable("E-runsrc", ldt_in, out ldt_ret, out ls_msg))
            {
                return ls_msg;
            }
            foreach (DataColumn ldc in ldt_ret.Columns)
            {
                if (ldc.DataType == typeof(byte[]))
                {
                    ady_ret[ldc.ColumnName] = gydatatable.of_GetDataTable(ldt_ret, 0, ldc.Ordinal);
                }
            }
            return gydatatable.of_GetData(ldt_ret, 0, "rcstr", p.a(-2072457798));
        }

        public static string RunSrc_DictDatatable(string as_classname, string as_funcname, SafeDictionary<string, DataTable> ady_in, string as_demo, out SafeDictionary<string, DataTable> ady_ret)
        {
            return of_RunDict(as_classname, as_funcname, ady_in, as_demo, out ady_ret);
        }

        /// <summary>
        /// Sends the same request as RunSrc_DictDatatable.
        /// </summary>
        public static string PDABillSave(string as_classname, string as_funcname, SafeDictionary<string, DataTable> ady_in, string as_demo, out SafeDictionary<string, DataTable> ady_ret)
        {
            return of_RunDict(as_classname, as_funcname, ady_in, as_demo, out ady_ret);
        }

        /// <summary>
        /// Runs as_sql through n_findby_From with PageSize -1, limited by ai_top.
        /// </summary>
        public static DataTable ExecuteDataTable(string as_sql, string as_type, string as_dbname, string as_demo, int ai_top)
        {
            n_findby_From lnv_find = new n_findby_From();
            lnv_find.PageSize = -1;
            lnv_find.SetSQL(as_sql);
            return lnv_find.ExecuteDataTable(ai_top);
        }

        /// <summary>
        /// Builds a select from comma-separated key columns and values paired by position, stopping
        /// at the shorter list, so a value cannot itself contain a comma. Single quotes in values
        /// are doubled: keycols "a,b" with values "1,O'K" gives "... where 1=1 and a='1' and
        /// b='O''K'". Returns the first cell of the first row, with as_default passed as
        /// of_GetData's default.
        /// </summary>
        public static string GetValue(string as_table, string as_column, string as_keycols, string as_keyvalues, string as_default)
        {
            string[] ls_cols = as_keycols.Split(',');
            string[] ls_vals = as_keyvalues.Split(',');
            string ls_sql = "select " + as_column + " from " + as_table + " where 1=1";
            for (int i = 0; i < ls_cols.Length && i < ls_vals.Length; i++)
            {
                ls_sql += " and " + ls_cols[i] + "='" + GYstring.SQLEncode(ls_vals[i]) + "'";
            }
            return gydatatable.of_GetData(ExecuteDataTable(ls_sql, "select", string.Empty, as_table, 0), 0, 0, as_default);
        }
    }
}
