// Stands in for the server functions of the ERP and portal servers: one method per command and per RunSrc function, each on its SQLite tables.
using System.Data;
using System.Text;
using baseclass;
using Newtonsoft.Json;

namespace ErpServer
{
    public class Call
    {
        public readonly Dictionary<string, string> P = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, DataTable> T = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, DataTable> Out = new();
        public DataRow S;
        public string this[string name] => P.TryGetValue(name, out var v) ? v : "";
    }

    public partial class Server
    {
        Dictionary<string, (string kind, Func<Req, DataTable> fn)> CommandTable() => new()
        {
            ["Login_YW"] = ("", LoginYW),
            ["Login_ERP"] = ("", LoginERP),
            ["1B-companylist"] = ("", q => Registered(q, "select comname as comName from device where driverno=@p0", q.Str("driverno"))),
            ["1B-mygroup"] = ("", q => Registered(q, "select gid,groupname from mygroup where comname=@p0 order by gid", q.Str("comname"))),
            ["1B-myuser"] = ("", q => Registered(q, "select uid,gid,username from myuser where comname=@p0 order by uid", q.Str("comname"))),
            ["T-getcanexerun"] = ("yw", q => One("rcstr", "OK", "canexerun", Query("select name,dbname from erpaccount where comname=@p0", q.S["comname"]))),
            ["T-downserverlist"] = ("", q => One("rcstr", "OK", "serverlist", Query("select ifnull(ip,@p0) as ip,http,ftp,myusername,mypassword from downserver", "127.0.0.1:" + HttpPort))),
            ["T-getupdatefiles"] = ("", q => UpdateFiles(q.Str("appid"), q.Str("clientver"))),
            ["E-getmenu"] = ("erp", q => One("rcstr", "OK", "menu2", Query("select parentId,id,MenuText,winname,pictureName,visible,netwinname from menu where appname=@p0 order by disporder", q.Str("appname")))),
            [p.a(-2072447228)] = ("erp", FindBy),
            ["E-runsrc"] = ("erp", RunSrc),
            ["IM_DBKEY"] = ("yw", YwRunSrc),
            ["C-barcodeout"] = ("erp", q => Barcode(q, "C-barcodeout", "id,seq")),
            ["C-barcodegetmater"] = ("erp", q => Barcode(q, "C-barcodegetmater", "gm_detailid,id,seq")),
            ["C-barcodeoutone"] = ("erp", q => Barcode(q, "C-barcodeoutone", "outmanyid,barcode,type")),
            ["C-barcodecheck"] = ("erp", q => Barcode(q, "C-barcodecheck", "no,id,seq")),
        };

        Dictionary<string, Func<Call, string>> FuncTable() => new(StringComparer.OrdinalIgnoreCase)
        {
            ["n_batch_find.of_GetBath_Num"] = c => BatchPrint(c, "firstcheck"),
            ["n_batch_find.of_GetBath_BackMater"] = c => BatchPrint(c, "backmater"),
            ["n_batch_find.of_GetCheckNotice_Detail"] = CheckNoticeDetail,
            ["n_batch_find.of_BatchStockNum"] = BatchStockNum,
            ["n_cst_stockchange_ch.of_retrieve_datatable"] = StockChange,
            ["n_cst_getMaterPlan.Of_GetPlanDetail"] = PlanDetailBatches,
            ["n_cst_getmaterplanmain.Of_GetMaterPlan"] = MaterPlan,
            ["n_goodsno_photo.of_GoodsImg_User"] = c => Table(c, "select FtpHost,FtpPort,FtpUser,FtpPass,FtpRemotePath from ftpuser where usertype=@p0", c["usertype"]),
            ["n_goodsno_photo.of_Get_GoodsImg"] = c => Table(c, "select id,goo_code,filename as imgname,row_number() over (order by insdate,id) as seq,memo,insdate from goodsimg where goo_code=@p0", c["goocode"]),
            ["n_goodsno_photo.of_Get_GoodsImgType"] = c => Table(c, "select itemvalue from mysysset where itemtype='goodsimgtype'"),
            ["n_goodsno_photo.of_Save_GoodsImg"] = SaveGoodsImg,
            ["n_printTask.GetPrintShare"] = c => Table(c, "select printname,username from printer"),
            ["n_printTask.printTask"] = PrintTask,
            ["n_outone_pda.Of_GetOutOne"] = GetOutOne,
            ["n_outone_pda.Of_GetOutOneTotal"] = GetOutOneTotal,
            ["n_inputone_print.of_GetInputOne"] = GetInputOne,
            ["n_CheckProfileMain.GetResult"] = c => Table(c, "select c.period,c.stockcode,s.sto_name,c.begindate from checkprofile c left join store s on s.sto_code=c.stockcode where ifnull(c.isend,'N')<>'Y'"),
            ["n_barcode_inputone.inputone"] = c => InputOne(c, Bill(c, "n_barcode_inputone.inputone", "id,seq", 0)),
            ["n_barcode_movemain.movemain"] = MoveMain,
            ["n_barcode_profile.profilemain"] = c => Bill(c, "n_barcode_profile.profilemain", "goo_code,batchseq,location", 1),
            ["n_barcode_profile_comm.profilemain"] = c => Bill(c, "n_barcode_profile_comm.profilemain", "id,seq", 0),
            ["n_barcode_backmater.backmatermain"] = c => Bill(c, "n_barcode_backmater.backmatermain", "id,goo_code,batchseq", 1),
            ["n_barcode_movelocation.MoveLocation"] = MoveLocation,
            ["n_GetMaterPlan_2PDA.SavePlanDetailOneGood"] = SavePlanDetail,
            ["n_barcode_inputone.InputOneFinished"] = InputOneFinished,
            ["n_halfproduce_PDA_barcode.UpText"] = EmulsifyUpText,
            ["n_ds_haveout.HaveOut"] = HaveOut,
        };

        DataTable LoginYW(Req q)
        {
            DataRow u = User(q);
            string token = GYstring.GuidToInt64().ToString(), date = Now();
            Exec("insert into session(token,kind,comname,username,account,logindate) values(@p0,'yw',@p1,@p2,'',@p3)", token, u["comname"], u["username"], date);
            DataTable up = UpdateFiles(q.Str("module"), q.Str("clientver"));
            var servers = Query("select pcname,host||':'||ifnull(port,@p1) as ip from erpserver where comname=@p0 order by id", u["comname"], UdpPort);
            return One("token", token, "logindate", date, "param", up, "appparam", servers);
        }

        DataTable LoginERP(Req q)
        {
            DataRow u = User(q);
            if (Scalar("select count(*) from erpaccount where comname=@p0 and name=@p1", u["comname"], q.Str("account")) == "0")
                throw new Exception("套帐不存在:" + q.Str("account"));
            string token = GYstring.GuidToInt64().ToString(), date = Now();
            Exec("insert into session(token,kind,comname,username,account,logindate) values(@p0,'erp',@p1,@p2,@p3,@p4)", token, u["comname"], u["username"], q.Str("account"), date);
            return One("token", token, "logindate", date, "myuser", Query("select comname,uid,gid,username from myuser where comname=@p0 and username=@p1", u["comname"], u["username"]));
        }

        DataRow User(Req q)
        {
            if (Scalar("select count(*) from company where comname=@p0", q.Str("comname")) == "0") throw new Exception("公司不存在:" + q.Str("comname"));
            var t = Query("select * from myuser where comname=@p0 and username=@p1", q.Str("comname"), q.Str("username"));
            if (t.Rows.Count == 0) throw new Exception("用户不存在:" + q.Str("comname") + "/" + q.Str("username"));
            if (DES.of_Md5(t.Rows[0]["password"].ToString()) != q.Str("password")) throw new Exception("密码错误");
            return t.Rows[0];
        }

        DataTable Registered(Req q, string sql, string arg)
        {
            string driverno = q.Str("driverno"), comname = q.Str("comname");
            if (Scalar("select count(*) from device where driverno=@p0 and (@p1='' or comname=@p1)", driverno, comname) == "0")
                throw new Exception("设备未注册,请先注册:" + driverno);
            return Query(sql, arg);
        }

        DataTable UpdateFiles(string appid, string clientver)
        {
            var t = Query("select filename,filesize,ver,downfilename,memo,ismust from appver where appid=@p0 and ifnull(downfilename,'')<>'' and ver>@p1 order by ver desc limit 1", appid, GyConvert.of_ToInt32(clientver, 0));
            string memo = gydatatable.of_GetData(t, 0, "memo"), ismust = gydatatable.of_GetData(t, 0, "ismust", "N");
            t.Columns.Remove("memo");
            t.Columns.Remove("ismust");
            return One("memo", memo, "ismust", ismust, "updatefiles", t);
        }

        DataTable FindBy(Req q)
        {
            var w = new n_form_where();
            var top = System.Text.RegularExpressions.Regex.Match(q.Str("sql"), @"^\s*select\s+top\s+(\d+)\s", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            w.of_SetSQL(top.Success ? "select " + q.Str("sql").Substring(top.Length) : q.Str("sql"));
            foreach (DataRow r in (q.Tb("dt_col") ?? new DataTable()).Rows)
            {
                string v = r["value"].ToString(), type = r["valuetype"].ToString().ToLower().of_LeftStr(1);
                string val = v.StartsWith("(") || (type == "n" && decimal.TryParse(v, out _)) ? v : "'" + GYstring.SQLEncode(v) + "'";
                w.of_add_ons(r["objectname"].ToString(), r["dbfield"] + " " + r["oper"] + " " + val);
            }
            string sql = ToSqlite(w.of_GetSQLselect_bypart("", top.Success ? int.Parse(top.Groups[1].Value) : 0));
            int size = GyConvert.of_ToInt32(q.Str("pagesize"), -1);
            var t = Query(size > 0 ? $"select * from ({sql}) limit {size} offset {GyConvert.of_ToInt32(q.Str("startrow"), 0)}" : sql);
            t.ExtendedProperties["rowcount"] = Scalar($"select count(*) from ({sql})");
            return t;
        }

        string Run(string name, Call c)
        {
            if (!Funcs.TryGetValue(name, out var f)) throw new Exception("服务器函数不存在:" + name);
            return f(c);
        }

        DataTable RunSrc(Req q)
        {
            var c = new Call { S = q.S };
            foreach (DataColumn col in q.In.Columns)
                if (col.DataType == typeof(byte[])) c.T[col.ColumnName] = gydatatable.of_GetDataTable(q.In, 0, col.Ordinal) ?? new DataTable();
                else c.P[col.ColumnName] = gydatatable.of_GetData(q.In, 0, col.Ordinal);
            DataTable t = One("rcstr", Run(q.Str("classname") + "." + q.Str("funcname"), c));
            foreach (var kv in c.Out) t = gydatatable.of_AddColumn_byte(t, kv.Key, kv.Value);
            return t;
        }

        DataTable YwRunSrc(Req q)
        {
            var c = new Call { S = q.S };
            foreach (string kv in q.Str("{YW_PARAM_paramStr}").TrimEnd(';').Split('#', StringSplitOptions.RemoveEmptyEntries))
                c.P[kv.Split('=')[0]] = kv.Substring(kv.IndexOf('=') + 1);
            string rc = Run(q.Str("{YW_PARAM_classname}") + "." + q.Str("{YW_PARAM_funcname}"), c);
            if (rc != "OK") throw new Exception(rc);
            return c.Out.TryGetValue("table", out var t) ? t : new DataTable();
        }

        string Table(Call c, string sql, params object[] args)
        {
            c.Out["table"] = Query(sql, args);
            return "OK";
        }

        DataTable Upload(string func, DataTable rows, string keycols, string main, DataRow s)
        {
            var ret = rows.Copy();
            ret.Columns.Add("state");
            foreach (DataRow r in ret.Rows)
            {
                string key = string.Join("|", keycols.Split(',').Select(k => ret.Columns.Contains(k) ? r[k].ToString() : ""));
                var data = ret.Columns.Cast<DataColumn>().Where(col => col.ColumnName != "state").ToDictionary(col => col.ColumnName, col => r[col].ToString());
                r["state"] = Exec("insert or ignore into pdaupload(func,rowkey,rowdata,maindata,username,insdate) values(@p0,@p1,@p2,@p3,@p4,@p5)",
                    func, key, JsonConvert.SerializeObject(data), main, s["username"], Now()) == 1 ? "Y" : "C";
            }
            return ret;
        }

        void Stock(string store, string location, string goo, string batch, string valid, decimal num, string billtype, string billno)
        {
            if (valid != "") valid = GyConvert.of_ToDatetime(valid).ToString("yyyy-MM-dd HH:mm:ss");
            if (Exec("update stock set stocknum=stocknum+@p5 where stockcode=@p0 and ifnull(location,'')=@p1 and goo_code=@p2 and ifnull(batchseq,'')=@p3 and ifnull(validdate,'')=@p4",
                store, location, goo, batch, valid, num) == 0)
                Exec("insert into stock(stockcode,location,goo_code,batchseq,validdate,stocknum) values(@p0,@p1,@p2,@p3,@p4,@p5)", store, location, goo, batch, valid, num);
            Exec("insert into stockchange(stockcode,location,goo_code,batchseq,validdate,billtype,billno,innum,outnum,chdate) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)",
                store, location, goo, batch, valid, billtype, billno, Math.Max(num, 0), Math.Max(-num, 0), Now());
        }

        DataTable Barcode(Req q, string func, string keycols)
        {
            DataTable rows = Upload(func, q.Tb("barcodetable") ?? new DataTable(), keycols, q.Str("datamd5"), q.S);
            foreach (DataRow r in rows.Rows)
            {
                if (r["state"].ToString() != "Y") continue;
                if (func == "C-barcodeoutone") Exec("update outone set haveoutstock='Y',expressno=@p1 where out_no=@p0 or totalno=@p0", r["out_no"], q.Str("expressno"));
                if (func == "C-barcodeoutone") foreach (DataRow i in (q.Tb("images") ?? new DataTable()).Rows) Exec("insert or ignore into outoneimg values(@p0,@p1,@p2)", r["out_no"], i["filename"], i["insdate"]);
                if (func == "C-barcodegetmater") Exec("update getmatermain set haveout='y' where gm_no=@p0; update repairmain set haveout='y' where repairno=@p0", r["gm_no"]);
                if (func == "C-barcodeout")
                {
                    DataTable st = Query("select stockcode,ifnull(location,'') as location from stock where goo_code=@p0 and ifnull(batchseq,'')=@p1 order by stocknum desc limit 1", r["code"], r["batchseq"].ToString());
                    Stock(gydatatable.of_GetData(st, 0, "stockcode"), gydatatable.of_GetData(st, 0, "location"), r["code"].ToString(), r["batchseq"].ToString(), r["validdate"].ToString(), -GyConvert.of_ToDecimal(r["num"].ToString()), func, r["id"].ToString());
                }
            }
            int ok = rows.Select("state='Y'").Length;
            return One("rcstr", $"共{rows.Rows.Count}条,成功{ok}条,重复{rows.Rows.Count - ok}条", "rcdata", rows);
        }

        string Bill(Call c, string func, string keycols, int stockSign)
        {
            DataTable main = c.T.GetValueOrDefault("main") ?? new DataTable();
            DataTable rows = Upload(func, c.T.GetValueOrDefault("barcode") ?? new DataTable(), keycols, Json.DataTableToJson(main), c.S);
            foreach (DataRow r in rows.Select("state='Y'"))
            {
                string store = gydatatable.of_GetData(main, 0, "stockcode", gydatatable.of_GetData(r, "store"));
                string goo = rows.Columns.Contains("goo_code") ? r["goo_code"].ToString() : gydatatable.of_GetData(r, "code");
                if (stockSign != 0)
                    Stock(store, gydatatable.of_GetData(r, "location"), goo, gydatatable.of_GetData(r, "batchseq"), gydatatable.of_GetData(r, "validdate"),
                        stockSign * GyConvert.of_ToDecimal(gydatatable.of_GetData(r, "num")), func, gydatatable.of_GetData(r, "id"));
            }
            if (func.EndsWith(".profilemain") && new[] { "0", "1" }.Contains(gydatatable.of_GetData(main, 0, "profile_type"))) // 期初, 盘点的重复记录答 SK
                foreach (DataRow r in rows.Select("state='C'")) r["state"] = "SK";
            c.Out["barcode"] = rows;
            return "OK";
        }

        string BatchPrint(Call c, string kind)
        {
            var b = Query("select batchseq,validdate from stock where stockcode=@p0 and goo_code=@p1 and stocknum>0 order by validdate " + (c["asc"] == "Y" ? "asc" : "desc") + " limit 1", c["stockcode"], c["goo_code"]);
            string batch = gydatatable.of_GetData(b, 0, "batchseq"), valid = gydatatable.of_GetData(b, 0, "validdate");
            Exec("insert into printdetail(detailid,kind,stockcode,goo_code,shop,num,printnum,batchseq,validdate,username,insdate) values((select ifnull(max(detailid),0)+max(@p10,1) from printdetail),@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9)",
                kind, c["stockcode"], c["goo_code"], c["shop"], c["num"], c["printnum"], batch, valid, c.S["username"], Now(), GyConvert.of_ToInt32(c["printnum"], 1));
            c.Out["table"] = One("BatchSeq", batch, "ValidDate", valid, "detailid", Scalar("select last_insert_rowid()"));
            return "OK";
        }

        string CheckNoticeDetail(Call c) => Table(c, "select detailid as id,goo_code,cus_code,batchseq,validdate,isquality,noticenum,stockcode from checknotice where detailid=@p0", c["detailid"]);

        string BatchStockNum(Call c) => Table(c, @"select s.stockcode,st.sto_name as stoname,s.location,s.goo_code,g.goo_no,g.goo_name,g.goo_unit,g.specnum,g.spec,g.content,s.batchseq,s.validdate,s.stocknum,s.stocknum as num,s.stocknum as notconfirmnum,
            (select ifnull(sum(noticenum),0) from checknotice n where n.goo_code=s.goo_code and n.stockcode=s.stockcode and ifnull(n.finished,'N')<>'Y') as notinnum from stock s left join goodsno g on g.goo_code=s.goo_code left join store st on st.sto_code=s.stockcode where s.goo_code=@p0 and s.stocknum<>0 order by s.validdate", c["goocode"]);

        string StockChange(Call c) => Table(c, @"select s.*,st.sto_name,s.chdate as changedate,s.billtype as itemName,(select ifnull(sum(stocknum),0) from stock where goo_code=s.goo_code and stockcode=s.stockcode)
            -(select ifnull(sum(innum-outnum),0) from stockchange x where x.goo_code=s.goo_code and x.stockcode=s.stockcode and x.id>s.id) as nowstocknum from stockchange s left join store st on st.sto_code=s.stockcode
            where s.goo_code=@p0 and s.stockcode=@p1 and s.chdate>=@p2 and s.chdate<@p3 order by s.chdate", c["goo_code"], c["stockcode"], c["begindate"], c["enddate"]);

        string PlanDetail(Call c) => Table(c, @"select m.billno,m.detailid,m.mainplanno,m.goo_code,g.goo_name,m.plangetnum,m.factgetnum,m.batchseq,m.validdate,m.location,m.isbarcode,
            (select sum(stocknum) from stock where goo_code=m.goo_code) as stocknum from materplan m left join goodsno g on g.goo_code=m.goo_code
            where m.billno=@p0 and m.billtype='P' and m.factgetnum<m.plangetnum", c["billno"]);

        string MaterPlan(Call c)
        {
            string billno = gydatatable.of_GetData(c.T.GetValueOrDefault("main"), 0, "billno");
            c.Out["main"] = Query(@"select billno as BillNo,mainplanno as MainPlanNo,stockcode,count(*) as items,m.facilityno,s.sho_name as schedulingshopname,g.goo_name as HalfName
                from materplan m left join shop s on s.sho_code=m.shop left join goodsno g on g.goo_code=m.halfcode where billno=@p0 and billtype='M' group by billno", billno);
            if (c.Out["main"].Rows.Count == 0) throw new Exception("领料计划不存在:" + billno);
            c.Out["detail"] = Query(@"select m.billno as BillNo,m.detailid as DetailID,m.mainplanno as MainPlanNo,m.goo_code as MaterCode,g.goo_no as MaterNo,g.goo_name as MaterName,
                g.goo_unit as materunit,m.plangetnum as PlanGetNum,m.factgetnum as FactGetNum,m.batchseq as BatchSeq,m.validdate as ValidDate,m.location as Location,
                (select sum(stocknum) from stock where goo_code=m.goo_code) as StockNum,case when m.factgetnum>=m.plangetnum then 'Y' else 'N' end as HaveGeted from materplan m left join goodsno g on g.goo_code=m.goo_code where m.billno=@p0", billno);
            return "OK";
        }

        string SaveGoodsImg(Call c)
        {
            Exec("insert into goodsimg(id,goo_code,filename,memo,insdate) values(@p0,@p1,@p2,@p3,@p4)", c["id"], c["goocode"], c["filename"], c["memo"], Now());
            return Table(c, "select * from goodsimg where id=@p0", c["id"]);
        }

        string PrintTask(Call c)
        {
            if (Scalar("select count(*) from printer where printname=@p0", c["printname"]) == "0") throw new Exception("共享打印机不存在:" + c["printname"]);
            Exec("insert into printtask(printname,param,printtype,range,username,insdate) values(@p0,@p1,@p2,@p3,@p4,@p5)", c["printname"], c["param"], c["printtype"], c["range"], c.S["username"], Now());
            return "OK";
        }

        string GetOutOne(Call c)
        {
            string billno = gydatatable.of_GetData(c.T.GetValueOrDefault("main"), 0, "billno");
            c.Out["main"] = Query("select * from outone where out_no=@p0", billno);
            if (c.Out["main"].Rows.Count == 0) throw new Exception("出货单不存在:" + billno);
            if (c.Out["main"].Rows[0]["haveoutstock"].ToString() == "Y") throw new Exception("该单已出仓:" + billno);
            c.Out["detail"] = Query("select * from outmany where out_no=@p0 order by seq", billno);
            return "OK";
        }

        string GetOutOneTotal(Call c)
        {
            string billno = gydatatable.of_GetData(c.T.GetValueOrDefault("main"), 0, "billno");
            c.Out["traffic"] = Query("select totalno as out_no,out_date,cus_code,human,remark,haveout,salecusname,stockcode,modifydate from outone where totalno=@p0 and ifnull(haveoutstock,'N')<>'Y' group by totalno", billno);
            if (c.Out["traffic"].Rows.Count == 0) throw new Exception("汇总单不存在或已出仓:" + billno);
            c.Out["many"] = Query("select min(m.outmanyid) as outmanyid,m.goods_code,sum(m.num) as num,m.manymemo,m.remark,row_number() over (order by min(m.out_no),min(m.seq)) as seq,m.batchseq,m.validdate,m.location from outmany m join outone o on o.out_no=m.out_no where o.totalno=@p0 group by m.goods_code order by seq", billno);
            c.Out["total"] = Query("select m.goods_code,sum(m.num) as num from outmany m join outone o on o.out_no=m.out_no where o.totalno=@p0 group by m.goods_code", billno);
            return "OK";
        }

        string GetInputOne(Call c)
        {
            string detailid = gydatatable.of_GetData(c.T.GetValueOrDefault("main"), 0, "detailid");
            c.Out["inputone"] = Query("select i.*,cu.cus_name,st.sto_name,(select fullname from company where comname=@p1) as companyname from inputone i left join customer cu on cu.cus_code=i.cus_code left join store st on st.sto_code=i.stockcode where i.detailid=@p0", detailid, c.S["comname"]);
            c.Out["inputgoods"] = Query("select g.*,gn.goo_no,gn.goo_name,gn.goo_unit,gn.spec from inputgoods g left join goodsno gn on gn.goo_code=g.inm_goods where g.inp_no in (select inp_no from inputone where detailid=@p0)", detailid);
            if (c.Out["inputone"].Rows.Count == 0) throw new Exception("没有入库单:" + detailid);
            return "OK";
        }

        string InputOneFinished(Call c)
        {
            var n = Query("select * from checknotice where detailid=@p0", c["detailid"]);
            if (n.Rows.Count == 0) return "送检单不存在:" + c["detailid"];
            var rows = Query("select rowdata from pdaupload where func='n_barcode_inputone.inputone' and rowkey like @p0", c["detailid"] + "|%");
            decimal num = rows.Rows.Cast<DataRow>().Sum(r => GyConvert.of_ToDecimal(JsonConvert.DeserializeObject<Dictionary<string, string>>(r[0].ToString())["num"]));
            if (num == 0) return "没有已上传的待检入库记录";
            Exec("update checknotice set finished='Y' where detailid=@p0", c["detailid"]);
            return "OK";
        }

        string InputOne(Call c, string rc)
        {
            foreach (DataRow r in c.Out["barcode"].Select("state='Y'"))
            {
                string id = r["id"].ToString(), inp_no = Scalar("select inp_no from inputone where detailid=@p0", id);
                if (inp_no == "")
                {
                    inp_no = "IN" + id + "-" + DateTime.Now.ToString("yyMMddHHmmss");
                    Exec("insert into inputone(inp_no,inp_date,detailid,cus_code,inp_human,stockcode) values(@p0,@p1,@p2,(select cus_code from checknotice where detailid=@p2),@p3,@p4)", inp_no, Now(), id, c.S["username"], r["store"]);
                    Exec("insert into inputgoods(inp_no,inm_goods,inm_quanty,batchseq,validdate) values(@p0,@p1,0,@p2,@p3)", inp_no, r["code"], r["batchseq"], r["validdate"]);
                }
                decimal num = GyConvert.of_ToDecimal(r["num"].ToString());
                Exec("update inputgoods set inm_quanty=inm_quanty+@p1 where inp_no=@p0", inp_no, num);
                Stock(r["store"].ToString(), r["location"].ToString(), r["code"].ToString(), r["batchseq"].ToString(), r["validdate"].ToString(), num, "inputone", inp_no);
            }
            return rc;
        }

        string MoveMain(Call c)
        {
            DataTable rows = c.T["barcode"] = c.T.GetValueOrDefault("barcode") ?? new DataTable();
            rows.Columns.Add("leftover"); // 一张送检单的入库记一次, 尾数(seq 0)记一次
            foreach (DataRow r in rows.Rows) r["leftover"] = r["seq"].ToString() == "0" ? "Y" : "N";
            return Bill(c, "n_barcode_movemain.movemain", "id,leftover", 1);
        }

        string MoveLocation(Call c)
        {
            DataTable rows = c.T.GetValueOrDefault("barcode") ?? new DataTable();
            string from = rows.ExtendedProperties["fromstockcode"]?.ToString(), to = rows.ExtendedProperties["tostockcode"]?.ToString();
            rows.Columns.Add("moveno"); // 箱子的第几次调拨: 调入它已在的仓库库位是重复
            foreach (DataRow r in rows.Rows)
            {
                string box = r["id"] + "|" + r["seq"] + "|";
                int n = int.Parse(Scalar("select count(*) from pdaupload where func='n_barcode_movelocation.MoveLocation' and rowkey like @p0", box + "%"));
                r["moveno"] = n > 0 && Scalar("select json_extract(rowdata,'$.store')||'/'||json_extract(rowdata,'$.location') from pdaupload where func='n_barcode_movelocation.MoveLocation' and rowkey=@p0", box + (n - 1)) == r["store"] + "/" + r["location"] ? n - 1 : n;
            }
            c.Out["barcode"] = Upload("n_barcode_movelocation.MoveLocation", rows, "id,seq,moveno", from + ">" + to, c.S);
            foreach (DataRow r in c.Out["barcode"].Select("state='Y'"))
            {
                decimal num = GyConvert.of_ToDecimal(r["num"].ToString());
                string code = r["code"].ToString(), batch = r["batchseq"].ToString(), valid = r["validdate"].ToString();
                // 箱子上次调入的是调出仓库时从那个库位调出, 第一次调拨从该批次库存最多的库位
                Stock(from, Scalar("select coalesce((select json_extract(rowdata,'$.location') from pdaupload where func='n_barcode_movelocation.MoveLocation' and rowkey=@p3 and json_extract(rowdata,'$.store')=@p0), (select location from stock where stockcode=@p0 and goo_code=@p1 and ifnull(batchseq,'')=@p2 order by stocknum desc limit 1))",
                    from, code, batch, r["id"] + "|" + r["seq"] + "|" + (int.Parse(r["moveno"].ToString()) - 1)), code, batch, valid, -num, "movelocation", r["id"].ToString());
                Stock(to, r["location"].ToString(), code, batch, valid, num, "movelocation", r["id"].ToString());
            }
            return "OK";
        }

        string SavePlanDetail(Call c)
        {
            DataTable main = c.T.GetValueOrDefault("main");
            c.Out["detail"] = Upload("n_GetMaterPlan_2PDA.SavePlanDetailOneGood", c.T.GetValueOrDefault("detail") ?? new DataTable(), "detailid,id,seq", Json.DataTableToJson(main), c.S);
            foreach (DataRow r in c.Out["detail"].Select("state='Y'"))
                Exec("update materplan set factgetnum=ifnull(factgetnum,0)+@p1 where detailid=@p0", gydatatable.of_GetData(r, "detailid"), GyConvert.of_ToDecimal(gydatatable.of_GetData(r, "num")));
            return "OK";
        }

        string EmulsifyUpText(Call c)
        {
            string qrcode = Encoding.UTF8.GetString(Convert.FromBase64String(c["barcode"]));
            if (Scalar("select count(*) from facility where facilityno=@p0", c["facilityno"]) == "0") throw new Exception("设备不存在:" + c["facilityno"]);
            if (Exec("insert or ignore into emulsify(facilityno,qrcode,username,insdate) values(@p0,@p1,@p2,@p3)", c["facilityno"], qrcode, c.S["username"], Now()) == 0)
                throw new Exception("该物料已投料:" + qrcode);
            return "OK";
        }

        string HaveOut(Call c)
        {
            if (Exec("insert or ignore into haveout(billno,username,insdate) values(@p0,@p1,@p2)", c["billno"], c.S["username"], Now()) == 0)
                throw new Exception("该单已提交:" + c["billno"]);
            return "OK";
        }
    }
}
