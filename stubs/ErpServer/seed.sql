-- Seed schema of the server replacement (portal "YW" tables first, then the ERP account's tables) with a small demo company.
create table company(comname text primary key, fullname text);
create table mygroup(comname text, gid text, groupname text, primary key(comname, gid));
create table myuser(comname text, uid text, gid text, username text, password text, primary key(comname, username));
create table device(driverno text, comname text, regdate text, primary key(driverno, comname));
create table devicereq(id integer primary key, driverno text, comname text, myname text, mobile text, company text, reqdate text, state text);
create table appuser(mobile text primary key, username text, password text, comname text, driverno text, regdate text);
create table erpserver(id integer primary key, comname text, pcname text, host text, port integer);
create table erpaccount(comname text, name text, dbname text, primary key(comname, name));
create table appver(appid text, ver integer, vername text, filename text, filesize integer, downfilename text, downloadurl text, memo text, ismust text);
create table downserver(ip text, http text, ftp text, myusername text, mypassword text);
create table adfile(appname text, ver text, isall text, memo text, servername text, filename text, guid text, itemname text, httpurl text);
create table httpfile(path text primary key, content blob);
create table session(token text primary key, kind text, comname text, username text, account text, logindate text);

create table menu(appname text, disporder integer, parentId text, id text, MenuText text, winname text, pictureName text, visible text, netwinname text);
create table mysysset(itemtype text, itemname text, itemvalue text);
create table goodsno(goo_code text primary key, goo_no text, goo_name text, goo_unit text, specnum integer, spec text, content text, goodfunc text, barcode text,
  savestockcode text, modifydate text, visible text, isserver text, goo_type text);
create table goodfunc(no text, funname text);
create table goodtype(typeno text, typename text);
create table store(sto_code text primary key, sto_name text, disporder integer, needbatch text, needlocation text, storetype text, visible text);
create table location(stockcode text, location text, memo text);
create table shop(sho_code text primary key, sho_name text, subcom text, type text, packshoptype text, visible text);
create table customer(cus_code text primary key, cus_name text);
create view vw_customer as select cus_code, cus_name from customer;
create table stock(stockcode text, location text, goo_code text, batchseq text, validdate text, stocknum numeric);
create view vw_batchstocknum as select stockcode, location, goo_code, batchseq, validdate, stocknum from stock;
create view stocknum as select goo_code, sum(stocknum) as stocknum from stock group by goo_code;
create table stockchange(id integer primary key, stockcode text, location text, goo_code text, batchseq text, validdate text, billtype text, billno text,
  innum numeric, outnum numeric, chdate text);
create table checknotice(detailid integer primary key, goo_code text, cus_code text, batchseq text, validdate text, isquality text, noticenum numeric, stockcode text, finished text);
create table outone(out_no text primary key, out_date text, cus_code text, human text, remark text, haveout text, salecusname text, stockcode text, modifydate text,
  outtype text, haveoutstock text, totalno text, expressno text);
create table outoneimg(out_no text, filename text, insdate text, primary key(out_no, filename));
create table outmany(outmanyid integer primary key, out_no text, goods_code text, num numeric, manymemo text, seq integer, remark text, batchseq text, validdate text, location text);
create table batchnum(batchid integer primary key, batchseq text, stockcode text, goo_code text, billnum numeric, billno text, billtype text);
create table getmatermain(gm_no text primary key, gm_date text, selfno text, type text, store text, cus_code text, human text, memo text, haveout text, isextra text);
create table getmaterdetail(gm_detailid integer primary key, gm_no text, goo_code text, quanty numeric, otherno text, seq integer, batchseq text, validdate text, location text);
create table repairmain(repairno text primary key, repairdate text, selfno text, type text, stockcode text, shop text, repairhuman text, memo text, haveout text);
create table repairdetail(gm_detailid integer primary key, repairno text, goo_code text, num numeric, otherno text, batchseq text, validdate text, location text);
create table getproducemain(planno text primary key, human text, insdate text, memo text, plantype text, ischeck text, checkman text, checkdate text, packshop text,
  selfno text, subcom text);
create table getproduceplan(getproduceplanid integer primary key, planno text, plannum numeric, goo_code text, needbuypacknum numeric, memo text, finishdate text,
  plancusname text, undoplan text, pstocknum numeric, Selectednum numeric, packselfno text, MonthPlanID text, ReworkOption text, DeliveryDate text, DeptNo text,
  isbuy text, getdetailid text);
create table subcom(subNo text, comname text);
create table buymain(buyno text primary key, buydate text, supplyno text, haveout text, isextra text);
create table buydetail(buydetailid integer primary key, buyno text, goo_code text, supplyno text, cus_name text, quanty numeric, haveget numeric, comedate text, haveend text);
create table getmater_cause(getmatercause text, cause text, getmatertype text);
create table materplan(detailid integer primary key, billno text, billtype text, mainplanno text, goo_code text, plangetnum numeric, factgetnum numeric,
  batchseq text, validdate text, location text, isbarcode text, stockcode text, facilityno text, shop text, halfcode text);
create table checkprofile(period text primary key, stockcode text, begindate text, isend text);
create table goodsimg(id text primary key, goo_code text, filename text, memo text, insdate text);
create table ftpuser(usertype text, FtpHost text, FtpPort text, FtpUser text, FtpPass text, FtpRemotePath text);
create table printer(printname text primary key, username text);
create table printtask(id integer primary key, printname text, param text, printtype text, range text, username text, insdate text);
create table printdetail(detailid integer primary key, kind text, stockcode text, goo_code text, shop text, num numeric, printnum numeric, batchseq text,
  validdate text, username text, insdate text);
create table inputone(inp_no text primary key, inp_date text, detailid integer, cus_code text, inp_human text, stockcode text);
create table inputgoods(inp_no text, inm_goods text, inm_quanty numeric, batchseq text, validdate text);
create table facility(facilityno text primary key, facilityname text);
create table emulsify(facilityno text, qrcode text, username text, insdate text, primary key(facilityno, qrcode));
create table haveout(billno text primary key, username text, insdate text);
create table pdaupload(func text, rowkey text, rowdata text, maindata text, username text, insdate text, primary key(func, rowkey));

insert into company values('demo', '演示公司');
insert into mygroup values('demo', '1', '仓库组');
insert into myuser values('demo', '1', '1', 'admin', '123456');
insert into erpserver(comname, pcname, host, port) values('demo', '本机', '127.0.0.1', null);
insert into erpaccount values('demo', 'demo', 'erpdemo');
insert into mysysset values('company', 'companyname', '演示公司'), ('company', 'mobiletitle', '条码仓储'), ('goodsimgtype', '1', '正面'), ('goodsimgtype', '2', '背面');
insert into menu values
 ('pda', 1, '0', '1', '仓库发货', '仓库发货', 'storehouse_96px', 'Y', 'OutOneActivity'),
 ('pda', 2, '0', '2', '汇总发货', '汇总发货', 'storehouse_96px', 'Y', 'OutOneTotalActivity'),
 ('pda', 3, '0', '3', '待检入库', '待检入库', 'cart_96px', 'Y', 'InStorTmpActivity'),
 ('pda', 4, '0', '4', '正式入库', '正式入库', 'cart_96px', 'Y', 'InStorActivity'),
 ('pda', 5, '0', '5', '出库', '出库', 'purchase_96px', 'Y', 'OutStorActivity'),
 ('pda', 6, '0', '6', '期初盘点', '期初盘点', 'store_96px', 'Y', 'FirstcheckActivity'),
 ('pda', 7, '0', '7', '盘点', '盘点', 'store_96px', 'Y', 'CheckGoodsActivity'),
 ('pda', 8, '0', '8', '复盘', '复盘', 'store_96px', 'Y', 'CheckOneActivity'),
 ('pda', 9, '0', '9', '库位调拨', '库位调拨', 'cart_96px', 'Y', 'MoveLocationActivity'),
 ('pda', 10, '0', '10', '领料', '领料', 'purchase_96px', 'Y', 'GetMaterMainActivity'),
 ('pda', 11, '0', '11', '包材领料计划', '包材领料计划', 'purchase_96px', 'Y', 'GetPackPlanMainActivity'),
 ('pda', 12, '0', '12', '原料领料计划', '原料领料计划', 'purchase_96px', 'Y', 'GetMaterPlanDetailActivity'),
 ('pda', 13, '0', '13', '退料', '退料', 'purchase_96px', 'Y', 'BackMaterActivity'),
 ('pda', 14, '0', '14', '蓝牙设置', '蓝牙设置', 'bluetooth_96px', 'Y', 'BluetoothActivity'),
 ('pda', 15, '0', '15', '下载资料', '下载资料', 'download_96px', 'Y', 'BillDownActivity'),
 ('pda', 16, '0', '16', '产品图片信息', '产品图片信息', 'picture_96px', 'Y', 'GoodsNoActivity'),
 ('pda', 17, '0', '17', '库存查询', '库存查询', 'house_96px', 'Y', 'BatchStockNumActivity'),
 ('pda', 18, '0', '18', '乳化投料', '乳化投料', 'dew_96px', 'Y', 'EmulsifyCheckActivity'),
 ('pda', 19, '0', '19', '快递单扫描', '快递单扫描', 'barcode_folded_96px', 'Y', 'QRSendActivity'),
 ('pda', 20, '0', '20', '补打二维码', '补打二维码', 'barcode_folded_96px', 'Y', 'RePrintActivity');
insert into store values('01', '成品仓', 1, 'Y', 'N', 'C', 'Y'), ('02', '原料仓', 2, 'Y', 'Y', 'Y', 'Y');
insert into location values('02', 'A-01', ''), ('02', 'A-02', '');
insert into shop values('S1', '一车间', '', '', '', 'Y');
insert into customer values('C001', '演示客户');
insert into goodfunc values('1', '成品'), ('2', '原料');
insert into goodsno values('6001', 'P-001', '演示产品', '瓶', 12, '500ml', '500ml*12', '1', '6900000000011', '01', '2024-01-01 00:00:00', 'Y', 'N', ''),
 ('6002', 'R-001', '演示原料', 'kg', 1, '25kg', '25kg/袋', '2', '6900000000028', '02', '2024-01-01 00:00:00', 'Y', 'N', '');
insert into stock values('01', '', '6001', '20240101', '2027-01-01 00:00:00', 120), ('02', 'A-01', '6002', '20240105', '2026-06-01 00:00:00', 500);
insert into getmater_cause values('1', '生产退料', 'B'), ('2', '质量退料', 'B');
