// Stands in for the ERP server and the portal ("YW") server: their UDP protocol, HTTP endpoints and file server, with data in SQLite.
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using baseclass;
using baseclass.IM;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UdpTools;

namespace ErpServer
{
    public record Req(DataTable In, DataRow S)
    {
        public string Str(string name) => gydatatable.of_GetData(In, 0, name, "");
        public DataTable Tb(string name) => In.Columns.Contains(name) ? gydatatable.of_GetDataTable(In, 0, name) : null;
    }

    public partial class Server : IDisposable
    {
        public readonly int UdpPort, HttpPort;
        readonly SqliteConnection Db;
        readonly Socket Udp;
        public readonly WebApplication Web;
        readonly Dictionary<string, RcvMsgPack> Packs = new();
        readonly Dictionary<string, TaskCompletionSource> Acks = new();
        readonly Dictionary<string, (string kind, Func<Req, DataTable> fn)> Commands;
        readonly Dictionary<string, Func<Call, string>> Funcs;
        volatile bool Stopped;

        public Server(string dbPath, int udpPort, int httpPort)
        {
            UdpPort = udpPort;
            HttpPort = httpPort;
            bool isNew = !File.Exists(dbPath);
            Db = new SqliteConnection("Data Source=" + dbPath);
            Db.Open();
            if (isNew) Exec(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
            Db.CreateFunction("len", (string s) => s == null ? 0 : s.TrimEnd().Length);
            Db.CreateFunction("getdate", () => Now());
            Commands = CommandTable();
            Funcs = FuncTable();
            Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Udp.Bind(new IPEndPoint(IPAddress.Loopback, udpPort));
            new Thread(Receive) { IsBackground = true }.Start();
            var b = WebApplication.CreateSlimBuilder();
            b.Logging.ClearProviders();
            b.WebHost.UseUrls($"http://127.0.0.1:{httpPort}");
            Web = b.Build();
            MapHttp(Web);
            Web.StartAsync().Wait();
        }

        public void Dispose()
        {
            Stopped = true;
            Udp.Close();
            Web.StopAsync().Wait();
            lock (Db) Db.Close();
            SqliteConnection.ClearAllPools();
        }

        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        SqliteCommand Cmd(string sql, object[] args)
        {
            var c = Db.CreateCommand();
            c.CommandText = sql;
            for (int i = 0; i < args.Length; i++) c.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return c;
        }

        public int Exec(string sql, params object[] args)
        {
            lock (Db) using (var c = Cmd(sql, args)) return c.ExecuteNonQuery();
        }

        public string Scalar(string sql, params object[] args)
        {
            lock (Db) using (var c = Cmd(sql, args)) return Convert.ToString(c.ExecuteScalar(), CultureInfo.InvariantCulture) ?? "";
        }

        public DataTable Query(string sql, params object[] args)
        {
            lock (Db) return Read(sql, args);
        }

        DataTable Read(string sql, object[] args)
        {
            using var c = Cmd(sql, args);
            using var r = c.ExecuteReader();
            var t = new DataTable();
            t.ExtendedProperties[Pre_Str.GY_COL_BACKTYPE] = "Y";
            var rows = new List<object[]>();
            while (r.Read()) rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? DBNull.Value : r.GetValue(i)).ToArray());
            for (int i = 0; i < r.FieldCount; i++)
            {
                string n = r.GetName(i);
                while (t.Columns.Contains(n)) n += "_1";
                bool num = rows.Any(v => v[i] is long or double) && rows.All(v => v[i] is long or double or DBNull);
                t.Columns.Add(n, !num ? typeof(string) : rows.Any(v => v[i] is double) ? typeof(decimal) : typeof(long));
            }
            foreach (var v in rows)
            {
                var row = t.NewRow();
                for (int i = 0; i < r.FieldCount; i++) row[i] = v[i] is DBNull || t.Columns[i].DataType != typeof(string) ? v[i] : Convert.ToString(v[i], CultureInfo.InvariantCulture);
                t.Rows.Add(row);
            }
            return t;
        }

        static DataTable One(params object[] pairs)
        {
            var t = new DataTable();
            for (int i = 0; i < pairs.Length; i += 2)
                t = pairs[i + 1] is DataTable d ? gydatatable.of_AddColumn_byte(t, (string)pairs[i], d) : gydatatable.of_AddColumn(t, (string)pairs[i], Convert.ToString(pairs[i + 1]));
            return t;
        }

        static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, "--[^\r\n]*", "");
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bdbo\.fun_getspecnum\s*\(([^()]*)\)", "(select ifnull(nullif(specnum,0),1)*1.0 from goodsno where goo_code=$1)", RegexOptions.IgnoreCase);
            sql = sql.Replace("*=", "=");
            var top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success) sql = "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value;
            var alias = new Regex(@"(?<=(\bselect|,)\s*)(\w+)\s*=\s*\(", RegexOptions.IgnoreCase);
            for (var m = alias.Match(sql); m.Success; m = alias.Match(sql))
            {
                int open = m.Index + m.Length - 1, end = open, depth = 0;
                for (; end < sql.Length; end++) if (sql[end] == '(') depth++; else if (sql[end] == ')' && --depth == 0) break;
                sql = sql.Substring(0, m.Index) + sql.Substring(open, end - open + 1) + " as " + m.Groups[2].Value + sql.Substring(end + 1);
            }
            return sql;
        }

        void Receive()
        {
            byte[] buf = new byte[2048];
            while (!Stopped)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = Udp.ReceiveFrom(buf, ref from); } catch (SocketException) { continue; } catch (ObjectDisposedException) { return; }
                var rcv = new RcvMsgInfo();
                if (rcv.FromBytes(from, buf, n) < 0) continue;
                if (rcv.Type == 0)
                {
                    lock (Acks) if (Acks.Remove(rcv.GetMsgidPageBytes(), out var t)) t.TrySetResult();
                    continue;
                }
                SendPage(from, rcv.Token, rcv.MsgID, 0, rcv.Page, 0, Encoding.UTF8.GetBytes("OK"));
                RcvMsgPack pack;
                lock (Packs)
                {
                    if (!Packs.TryGetValue(from + "/" + rcv.MsgID, out pack))
                    {
                        pack = new RcvMsgPack();
                        pack.SetTotal(rcv.MsgID, rcv.Total);
                        Packs[from + "/" + rcv.MsgID] = pack;
                    }
                }
                if (pack.AddNewPage(rcv.Page, rcv) > 0 && pack.Count == pack.Total) Task.Run(() => Handle(from, pack));
            }
        }

        void SendPage(EndPoint to, long token, long msgId, int total, int page, byte type, byte[] data, int begin = 0)
        {
            var s = new SendMsgInfo { Type = type, Token = token, MsgID = msgId, Total = total, Page = page };
            s.ToBytes(data, begin, 870);
            Udp.SendTo(s.ByteValue, to);
        }

        void Handle(EndPoint from, RcvMsgPack pack)
        {
            var ms = new GyStream(pack.Total * 870);
            foreach (var r in pack.RcvMsg) ms.Write(r.ByteValue);
            string token = pack.Token.ToString(), type = "OK";
            DataTable inTb = Im2018.of_DE2018(ms, out string key, out string cmd, "", token), reply;
            if (string.IsNullOrEmpty(key)) return;
            try
            {
                if (!Commands.TryGetValue(cmd, out var c)) throw new Exception("未知命令:" + cmd);
                lock (Db)
                {
                    DataRow s = c.kind == "" ? null : Query("select * from session where token=@p0 and kind=@p1", token, c.kind).Rows.Cast<DataRow>().FirstOrDefault();
                    if (c.kind != "" && s == null) throw new Exception("未登录或登录已过期,请重新登录");
                    reply = c.fn(new Req(inTb ?? new DataTable(), s));
                }
            }
            catch (Exception e)
            {
                type = "ERR";
                reply = One("msg", e.Message);
            }
            byte[] data = Im2018.of_EN2018(key, type, reply, "", token);
            long id = GYstring.GuidToInt64();
            int total = (data.Length + 869) / 870;
            for (int i = 0; i < total; i++)
            {
                var acked = new TaskCompletionSource();
                lock (Acks) Acks[id.ToString() + i] = acked;
                int tries = 0;
                do SendPage(from, pack.Token, id, total, i, 1, data, i * 870);
                while (!acked.Task.Wait(1000) && ++tries < 5);
                if (!acked.Task.IsCompleted) return;
            }
        }

        void MapHttp(WebApplication app)
        {
            static string Arg(HttpContext c, string n) => c.Request.HasFormContentType && c.Request.Form.ContainsKey(n) ? c.Request.Form[n].ToString() : c.Request.Query[n].ToString();
            app.Map("/{**path}", (HttpContext c) =>
            {
                string path = c.Request.Path.Value;
                lock (Db)
                {
                    if (path.EndsWith("/login4/of_get.ashx")) return Results.Text(OfGet(Arg(c, "action"), n => Arg(c, n)));
                    if (path.EndsWith("/login4/get.ashx")) return Results.Text(Get(Arg(c, "action"), Arg(c, "json")));
                    if (path.EndsWith("/apperp/cusqrcode/update.ashx")) return Results.Text(UpdateJson(Arg(c, "appid")));
                    if (path.EndsWith("/push/appregister")) return Results.Text(AppRegister(n => Arg(c, n)));
                    using var cmd = Cmd("select content from httpfile where path=@p0", new object[] { path });
                    return cmd.ExecuteScalar() is byte[] body ? Results.Bytes(body, "application/octet-stream", enableRangeProcessing: true) : Results.NotFound();
                }
            });
        }

        string OfGet(string action, Func<string, string> arg)
        {
            if (action == "getdate") return "OK" + Now();
            if (action != "driver") return "-1未知操作:" + action;
            if (Scalar("select count(*) from company where comname=@p0", arg("comname")) == "0") return "公司代码不存在:" + arg("comname");
            if (Scalar("select count(*) from device where driverno=@p0 and comname=@p1", arg("driverno"), arg("comname")) != "0") return "OK设备已注册";
            Exec("insert into devicereq(driverno,comname,myname,mobile,company,reqdate,state) values(@p0,@p1,@p2,@p3,@p4,@p5,'N')",
                arg("driverno"), arg("comname"), arg("myname"), arg("mobile"), arg("company"), Now());
            return "OK已提交,等待审核";
        }

        string AppRegister(Func<string, string> arg)
        {
            if (arg("action") != "register") return "-1未知操作:" + arg("action");
            if (Scalar("select count(*) from appuser where mobile=@p0", arg("mobile")) != "0") return "手机号已注册:" + arg("mobile");
            Exec("insert into appuser(mobile,username,password,comname,driverno,regdate) values(@p0,@p1,@p2,@p3,@p4,@p5)",
                arg("mobile"), arg("username"), arg("pass"), arg("comname"), arg("driverno"), Now());
            return "OK注册成功";
        }

        string Get(string action, string json)
        {
            if (action != "of_getupdatefiles") return "-1未知操作:" + action;
            var rows = new DataTable();
            foreach (var item in JArray.Parse(json))
                rows.Merge(Query("select isall,memo,servername,filename,guid,itemname,ver,httpurl from adfile where appname=@p0 and ver>@p1 order by ver",
                    item["appname"]?.ToString(), item["ver"]?.ToString()));
            return rows.Rows.Count == 0 ? "ok" : JsonConvert.SerializeObject(rows);
        }

        string UpdateJson(string appid)
        {
            var t = Query("select filename,filesize,ver,memo,ismust,downloadurl from appver where appid=@p0 and ifnull(downloadurl,'')<>'' order by ver desc limit 1", appid);
            if (t.Rows.Count == 0) return JsonConvert.SerializeObject(new { errcode = "1", errmsg = "没有版本信息:" + appid });
            var o = JObject.FromObject(new { errcode = "0" });
            foreach (DataColumn col in t.Columns) o[col.ColumnName] = t.Rows[0][col].ToString();
            return o.ToString();
        }
    }
}
