/*
 * Creates the program's local tables on demand, with one public static method per table. Each
 * method asks a helper whether the table name exists. Only when it does not does the method run a
 * fixed CREATE TABLE statement through the same helper and return that call's result. When the
 * table already exists it returns 0 without running anything. The first two methods go through
 * BaseSql and all the others through SqliteHelper. No state is shared between methods and no table
 * declares a foreign key, so the methods can be called in any order and any number of times.
 */
using baseclass;
using System;

namespace erp.print
{
    /// <summary>
    /// Holds no fields; every member is a static create-if-missing method, so callers need no
    /// instance. Existence is checked only by table name, so editing a column list here affects
    /// only databases where the table is still missing. A table that already exists keeps its old
    /// columns, and its method returns 0 without altering it.
    /// </summary>
    class SqlTables
    {
        /// <summary>
        /// Group table per company, keyed by (comname, gid). The same gid may repeat across
        /// companies but not inside one company. The existence check and the create both go through
        /// BaseSql, unlike the methods from CreateBatchnum onward.
        /// </summary>
        public static Int32 CreateMyGroup()
        {
            // Comparing with false runs the DDL only when the helper reports the table missing;
            // with the table present the method skips straight to returning 0.
            if (BaseSql.of_ExistTable("mygroup") == false)
            {
                string sqlstr = @"CREATE TABLE mygroup ( 
                                    comname  VARCHAR(30) NOT NULL,
                                    gid  VARCHAR(5) NOT NULL,
                                    groupname VARCHAR(50) NOT NULL,
                                    primary key (comname,gid) 
                                    );  ";
                // The helper's result is passed back unchanged, so the caller sees whatever
                // BaseSql.ExecuteNonQuery returns for this statement.
                return BaseSql.ExecuteNonQuery(sqlstr);
            }
            // Reached when the table exists; a 0 from this line means no statement was run.
            return 0;
        }

        /// <summary>
        /// User rows keyed by (comname, gid, uid), so a uid need only be unique inside one group of
        /// one company. For example, the same uid under two gids gives two distinct users. gid is
        /// not declared as referencing mygroup, so a user row can name a group that has no row
        /// there.
        /// </summary>
        public static Int32 CreateMyUser()
        {
            if (BaseSql.of_ExistTable("myuser") == false)
            {
                string sqlstr = @"CREATE TABLE myuser ( 
                                    comname  VARCHAR(30) NOT NULL,
                                    gid  VARCHAR(5) NOT NULL,
                                    uid VARCHAR(5) NOT NULL,
                                    username VARCHAR(50) NOT NULL,
                                    primary key (comname,gid,uid) 
                                    );  ";
                // Runs only when myuser was reported missing, so existing user rows are never
                // touched by this method.
                return BaseSql.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Batch rows keyed by batchid alone. Every other column is nullable, so an insert needs
        /// only batchid. From here on every method both checks and creates through SqliteHelper
        /// rather than BaseSql.
        /// </summary>
        public static Int32 CreateBatchnum()
        {
            if (SqliteHelper.of_ExistTable("batchnum") == false)
            {
                string sqlstr = @"CREATE TABLE batchnum ( 
                                    batchid VARCHAR(30) NOT NULL,
                                    batchseq  VARCHAR(30) NULL,
                                    stockcode  VARCHAR(30) NULL,
                                    goo_code VARCHAR(30) NULL,
                                    billnum VARCHAR(10) NULL,
                                    billno VARCHAR(30) NULL,
                                    billtype VARCHAR(30) NULL,
                                    primary key (batchid) 
                                    );  ";
                // Only reached when batchnum was missing, so the CREATE never runs against an
                // existing table.
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Goods master keyed by goo_code, so at most one row per code. specnum, spec and content
        /// are declared as text, so arithmetic on them needs a conversion by the reader. modifydate
        /// is text too; a fixed layout such as yyyy-MM-dd HH:mm:ss is 19 characters, fits
        /// VARCHAR(20), and then sorts in time order as a plain string.
        /// </summary>
        public static Int32 CreateGoodsNo()
        {
            if (SqliteHelper.of_ExistTable("goodsno") == false)
            {
                string sqlstr = @"CREATE TABLE goodsno ( 
                                    goo_code  VARCHAR(30) NOT NULL,
                                    goo_no  VARCHAR(30) NULL,
                                    goo_name VARCHAR(100) NULL,
                                    goo_unit VARCHAR(30) NULL,
                                    specnum VARCHAR(10) NULL,
                                    spec VARCHAR(5) NULL,
                                    content VARCHAR(10) NULL,
                                    goodfunc CHAR(1) NULL,
                                    barcode VARCHAR(20) NULL,
                                    savestockcode VARCHAR(20) NULL,
                                    modifydate VARCHAR(20) NULL,
                                    primary key (goo_code) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Image rows keyed by (goo_code, filename, localname). One goods code may have many
        /// images, and the same filename can appear twice for one code only with a different
        /// localname. seq is not part of the key, so two rows of one code may share a seq value.
        /// </summary>
        public static Int32 CreateGoodsImg()
        {
            if (SqliteHelper.of_ExistTable("goodsimg") == false)
            {
                string sqlstr = @"CREATE TABLE goodsimg ( 
                                    goo_code  VARCHAR(30) NOT NULL,
                                    seq INT NULL,
                                    filename VARCHAR(150) NULL,
                                    localname VARCHAR(150) NULL,
                                    dir VARCHAR(30) NULL,
                                    memo VARCHAR(10) NULL,
                                    insdate VARCHAR(20) NULL,
                                    primary key (goo_code,filename,localname) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }


        /// <summary>
        /// Lookup table mapping no to funname, keyed by no. goodsno.goodfunc is declared CHAR(1)
        /// while no here is VARCHAR(30), and no constraint ties the two columns together.
        /// </summary>
        public static Int32 CreateGoodfunc()
        {
            if (SqliteHelper.of_ExistTable("goodfunc") == false)
            {
                string sqlstr = @"CREATE TABLE goodfunc ( 
                                    no  VARCHAR(30) NOT NULL,
                                    funname  VARCHAR(30) NULL,
                                    primary key (no) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Stores keyed by sto_code, with a required sto_name. needbatch and needlocation are
        /// one-character flags. disporder is a nullable INT, so any ordering by it has to account
        /// for rows that carry no value.
        /// </summary>
        public static Int32 CreateStore()
        {
            if (SqliteHelper.of_ExistTable("store") == false)
            {
                string sqlstr = @"CREATE TABLE store ( 
                                    sto_code  VARCHAR(30) NOT NULL,
                                    sto_name  VARCHAR(50) NOT NULL,
                                    disporder INT NULL,
                                    needbatch  CHAR(1) NULL,
                                    needlocation  CHAR(1) NULL,
                                    storetype  VARCHAR(20) NULL,
                                    primary key (sto_code) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Shops keyed by sho_code with a required sho_name. type is a single-character flag and
        /// packshoptype is free text of up to 50 characters.
        /// </summary>
        public static Int32 CreateShop()
        {
            if (SqliteHelper.of_ExistTable("shop") == false)
            {
                string sqlstr = @"CREATE TABLE shop ( 
                                    sho_code  VARCHAR(30) NOT NULL,
                                    sho_name  VARCHAR(50) NOT NULL,
                                    subcom VARCHAR(10) NULL,
                                    type  CHAR(1) NULL,
                                    packshoptype  VARCHAR(50) NULL,            
                                    primary key (sho_code) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Outbound order headers keyed by out_no, one row per order. outmany, pda_outone and
        /// pda_expressno all carry an out_no column, but no foreign key is declared. Deleting a
        /// header here therefore leaves their rows in place.
        /// </summary>
        public static Int32 CreateOutOne()
        {
            if (SqliteHelper.of_ExistTable("outone") == false)
            {
                string sqlstr = @"CREATE TABLE outone ( 
                                    out_no  VARCHAR(30) NOT NULL,
                                    out_date  VARCHAR(30) NULL,
                                    cus_code VARCHAR(30) NULL,
                                    salecusname VARCHAR(50) NULL,
                                    haveout CHAR(1) NULL,
                                    human VARCHAR(30) NULL,
                                    stockcode VARCHAR(30) NULL,
                                    remark VARCHAR(200) NULL,
                                    modifydate VARCHAR(30) NULL,
                                    isend CHAR(1) NULL,
                                    primary key (out_no) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Order lines keyed by outmanyid alone, not by (out_no, outmanyid), so an outmanyid must
        /// be unique across all orders. num is DECIMAL(20,10): 20 digits with 10 after the point,
        /// leaving 10 before it. For example, 1234567890.5 is the widest integer part the
        /// declaration allows.
        /// </summary>
        public static Int32 CreateOutMany()
        {
            if (SqliteHelper.of_ExistTable("outmany") == false)
            {
                string sqlstr = @"CREATE TABLE outmany ( 
                                    outmanyid  VARCHAR(20) NOT NULL,
                                    out_no  VARCHAR(30) NOT NULL,
                                    goods_code  VARCHAR(30) NULL,
                                    manymemo  VARCHAR(10) NULL,
                                    remark VARCHAR(200) NULL,
                                    num DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq VARCHAR(30) NULL,
                                    validdate VARCHAR(30) NULL,
                                    location VARCHAR(30) NULL,
                                    primary key (outmanyid) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Handheld-side state of an order header, keyed by out_no like outone, so each order has
        /// at most one row here. pda_upload and isend are one-character flags. totalnum uses the
        /// same DECIMAL(20,10) declaration as the line quantities.
        /// </summary>
        public static Int32 GreatePDAOutOne()
        {
            if (SqliteHelper.of_ExistTable("pda_outone") == false)
            {
                string sqlstr = @"CREATE TABLE pda_outone ( 
                                    out_no  VARCHAR(30) NOT NULL,
                                    totalnum DECIMAL(20,10) NULL,
                                    pda_upload CHAR(1) NULL,
                                    isend CHAR(1) NULL,
                                    pda_memo VARCHAR(100) NULL,
                                    expressno  VARCHAR(50) NULL,
                                    primary key (out_no) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Scanned lines keyed by (outmanyid, barcode, type), so one order line can hold several
        /// rows, one per distinct barcode and type pair. For example, outmanyid A with barcode X
        /// under type 1 and type 2 gives two rows, while a second A, X, 1 row breaks the key.
        /// barcode and goo_code are NOT NULL, so every scan row must supply both.
        /// </summary>
        public static Int32 GreatePDAOutMany()
        {
            if (SqliteHelper.of_ExistTable("pda_outmany") == false)
            {
                string sqlstr = @"CREATE TABLE pda_outmany ( 
                                    outmanyid  VARCHAR(20) NOT NULL,
                                    out_no  VARCHAR(30) NOT NULL,
                                    goo_code  VARCHAR(30) NOT NULL,
                                    barcode  VARCHAR(30) NOT NULL,
                                    num DECIMAL(20,10) NULL,
                                    pda_upload CHAR(1) NULL,
                                    pda_memo VARCHAR(100) NULL,
                                    type CHAR(1) NULL,
                                    keyid  VARCHAR(32) NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    primary key (outmanyid,barcode,type) 
                                    );  ";
                // Executed only for a missing pda_outmany; an existing table keeps its current key
                // even if the key in the statement above is changed.
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Same columns as instor plus totalno, with totalno leading the key (totalno, id, seq).
        /// The same id and seq may therefore appear once under each totalno. A column change made
        /// to instor is not carried here, nor the reverse.
        /// </summary>
        public static Int32 GreatePDAOutManyTotal()
        {
            if (SqliteHelper.of_ExistTable("pda_outmanytotal") == false)
            {
                string sqlstr = @"CREATE TABLE pda_outmanytotal ( 
                                    totalno VARCHAR(30) NOT NULL,
                                    id VARCHAR(30) NOT NULL,
                                    store VARCHAR(30) NULL,
                                    location VARCHAR(50) NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    memo  VARCHAR(100) NULL,
                                    noticenum INT NULL,
                                    primary key (totalno,id,seq)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }
        
        /// <summary>
        /// Files per order keyed by (out_no, filename): one order may have several files, but each
        /// filename only once. fullfilename allows 100 characters against 50 for filename.
        /// </summary>
        public static Int32 GreateExpressNo()
        {
            if (SqliteHelper.of_ExistTable("pda_expressno") == false)
            {
                string sqlstr = @"CREATE TABLE pda_expressno ( 
                                    out_no  VARCHAR(30) NOT NULL,
                                    fullfilename  VARCHAR(100) NULL,
                                    filename  VARCHAR(50) NULL,
                                    insdate  VARCHAR(20) NULL,
                                    primary key (out_no,filename)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }
        
        /// <summary>
        /// Purchase lines keyed by buydetailid alone, so buyno only groups rows and does not make
        /// ids unique per order. quanty, haveget and stocknum are DECIMAL(20,10), while haveout and
        /// haveend are declared as VARCHAR(30) text.
        /// </summary>
        public static Int32 GreateBuydetail()
        {
            if (SqliteHelper.of_ExistTable("buydetail") == false)
            {
                string sqlstr = @"CREATE TABLE buydetail ( 
                                    buyno  VARCHAR(30) NOT NULL,
                                    buydetailid  VARCHAR(30) NOT NULL,
                                    goo_name  VARCHAR(80) NULL,
                                    goo_unit  VARCHAR(30) NULL,
                                    spec  VARCHAR(30) NULL,
                                    barcode  VARCHAR(30) NULL,
                                    content  VARCHAR(30) NULL,
                                    goo_no  VARCHAR(30) NULL,
                                    supplyno  VARCHAR(30) NULL,
                                    cus_name  VARCHAR(30) NULL,
                                    quanty  DECIMAL(20,10) NULL,
                                    haveget  DECIMAL(20,10) NULL,
                                    comedate  VARCHAR(30) NULL,
                                    haveout  VARCHAR(30) NULL,
                                    haveend  VARCHAR(30) NULL,
                                    stocknum  DECIMAL(20,10) NULL,
                                    buydate  VARCHAR(30) NULL,
                                    comname  VARCHAR(30) NULL,
                                    primary key (buydetailid)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Keyed by (buydetailid, comname), so each purchase line can carry one num per company.
        /// comname is required here, whereas it is nullable in buydetail.
        /// </summary>
        public static Int32 GreateInsBuydetail()
        {
            if (SqliteHelper.of_ExistTable("ins_buydetail") == false)
            {
                string sqlstr = @"CREATE TABLE ins_buydetail ( 
                                    buyno  VARCHAR(30) NOT NULL,
                                    buydetailid  VARCHAR(30) NOT NULL,
                                    comname  VARCHAR(30) NOT NULL,
                                    num  DECIMAL(20,10) NULL,
                                    primary key (buydetailid,comname)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Plan headers keyed by planno. plannum and specnum are DECIMAL(20,10) here, whereas
        /// goodsno declares specnum as text, so comparing the two columns needs a conversion.
        /// </summary>
        public static Int32 CreateGetproducemain()
        {
            if (SqliteHelper.of_ExistTable("getproducemain") == false)
            {
                string sqlstr = @"CREATE TABLE getproducemain ( 
                                    planno  VARCHAR(30) NOT NULL,
                                    human  VARCHAR(30) NULL,
                                    insdate  VARCHAR(30) NULL,
                                    memo  VARCHAR(100) NULL,
                                    plantype  CHAR(1) NULL,
                                    ischeck  CHAR(1) NULL,
                                    checkman  VARCHAR(30) NULL,
                                    checkdate  VARCHAR(30) NULL,
                                    packshop  VARCHAR(30) NULL,
                                    selfno  VARCHAR(30) NULL,
                                    plannum  DECIMAL(20,10) NULL,
                                    specnum  DECIMAL(20,10) NULL,
                                    subcom  VARCHAR(30) NULL,
                                    primary key (planno)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Plan lines keyed by getproduceplanid, not by planno or goo_code even though those two
        /// are the NOT NULL columns. Several lines with the same plan and goods code are therefore
        /// allowed as long as their getproduceplanid values differ.
        /// </summary>
        public static Int32 CreateGetproduceplan()
        {
            if (SqliteHelper.of_ExistTable("getproduceplan") == false)
            {
                string sqlstr = @"CREATE TABLE getproduceplan ( 
                                    planno  VARCHAR(30) NOT NULL,
                                    goo_code  VARCHAR(30) NOT NULL,
                                    needbuypacknum  DECIMAL(20,10) NULL,
                                    memo  VARCHAR(100) NULL,
                                    finishdate  VARCHAR(30) NULL,
                                    piecenum  DECIMAL(20,10) NULL,
                                    plancusname  VARCHAR(30) NULL,
                                    undoplan  VARCHAR(30) NULL,
                                    getproduceplanid  VARCHAR(30) NULL,
                                    pstocknum  DECIMAL(20,10) NULL,
                                    Selectednum  DECIMAL(20,10) NULL,
                                    packselfno  VARCHAR(30) NULL,
                                    MonthPlanID  VARCHAR(30) NULL,
                                    ReworkOption  VARCHAR(30) NULL,
                                    DeliveryDate  VARCHAR(30) NULL,
                                    DeptNo  VARCHAR(30) NULL,
                                    isbuy  CHAR(1) NULL,
                                    getdetailid  VARCHAR(30) NULL,
                                    primary key (getproduceplanid)
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Notices keyed by the integer detailid. noticenum is DECIMAL(20,10) here, while instor
        /// and the tables shaped like it declare noticenum as INT, so the columns share a name but
        /// not a type.
        /// </summary>
        public static Int32 CreateCheckNotice()
        {
            if (SqliteHelper.of_ExistTable("checknotice") == false)
            {
                string sqlstr = @"CREATE TABLE checknotice ( 
                                    detailid INT NOT NULL,
                                    billdate VARCHAR(20) NULL,
                                    qualitydate VARCHAR(20) NULL,
                                    lotno VARCHAR(30) NULL,
                                    noticenum DECIMAL(20,10) NULL,
                                    goo_code VARCHAR(30) NULL,
                                    isquality CHAR(1) NULL,
                                    primary key (detailid) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Inbound scan rows keyed by (id, seq), so one id holds many rows told apart by seq, e.g.
        /// id R1 with seq 1 and seq 2. instortmp and movelocation declare exactly these columns and
        /// this key, so all three share one row shape. A change made here is not made in the
        /// others.
        /// </summary>
        public static Int32 CreateInstor()
        {
            if (SqliteHelper.of_ExistTable("instor") == false)
            {
                string sqlstr = @"CREATE TABLE instor ( 
                                    id VARCHAR(30) NOT NULL,
                                    store VARCHAR(30) NULL,
                                    location VARCHAR(50) NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    memo  VARCHAR(100) NULL,
                                    noticenum INT NULL,
                                    primary key (id,seq) 
                                    );  ";
                // Runs only when instor is missing; rows already in an existing instor are left as
                // they are.
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Same columns and key as instor under another name. Being a separate table, its rows
        /// never collide with instor's on (id, seq).
        /// </summary>
        public static Int32 CreateInstorTmp()
        {
            if (SqliteHelper.of_ExistTable("instortmp") == false)
            {
                string sqlstr = @"CREATE TABLE instortmp ( 
                                    id VARCHAR(30) NOT NULL,
                                    store VARCHAR(30) NULL,
                                    location VARCHAR(50) NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    memo  VARCHAR(100) NULL,
                                    noticenum INT NULL,
                                    primary key (id,seq) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Outbound scan rows keyed by (id, seq) like instor, but without the store, location, memo
        /// and noticenum columns.
        /// </summary>
        public static Int32 CreateOutstor()
        {
            if (SqliteHelper.of_ExistTable("outstor") == false)
            {
                string sqlstr = @"CREATE TABLE outstor ( 
                                    id VARCHAR(30) NOT NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    primary key (id,seq) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Count rows keyed by (id, seq) that carry store and location. Besides the isup flag, the
        /// table has a one-character column named no.
        /// </summary>
        public static Int32 CreateCheckgoods()
        {
            if (SqliteHelper.of_ExistTable("checkgoods") == false)
            {
                string sqlstr = @"CREATE TABLE checkgoods ( 
                                    id VARCHAR(30) NOT NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    store VARCHAR(20) NULL,
                                    location VARCHAR(50) NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    no  CHAR(1) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    primary key (id,seq) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Same key and most columns of checkgoods, with isadd in place of isup and without the no
        /// column.
        /// </summary>
        public static Int32 CreateCheckOne()
        {
            if (SqliteHelper.of_ExistTable("checkone") == false)
            {
                string sqlstr = @"CREATE TABLE checkone ( 
                                    id VARCHAR(30) NOT NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    store VARCHAR(20) NULL,
                                    location VARCHAR(50) NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isadd  CHAR(1) NULL,
                                    primary key (id,seq) 
                                    );";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            // Reached whenever checkone already exists; the statement above is then not run.
            return 0;
        }

        /// <summary>
        /// Keyed by goo_code alone, so it holds one row per goods code regardless of store,
        /// batchseq or location. A second row for the same code in another store breaks the key.
        /// num and specnum are INT here, so only whole quantities fit the declared type, while
        /// piece stays DECIMAL(20,10).
        /// </summary>
        public static Int32 CreateFirstCheck()
        {
            if (SqliteHelper.of_ExistTable("firstcheck") == false)
            {
                string sqlstr = @"CREATE TABLE firstcheck ( 
                                    goo_code VARCHAR(30) NOT NULL,
                                    id INT NULL,
                                    num INT NULL,
                                    piece DECIMAL(20,10) NULL,
                                    specnum INT NULL,
                                    store VARCHAR(20) NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    location VARCHAR(50) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    primary key (goo_code) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Material-issue headers keyed by gm_no. totalnum is DECIMAL(20,10), and isend and
        /// downtype are one-character flags.
        /// </summary>
        public static Int32 Create_getmatermain()
        {
            if (SqliteHelper.of_ExistTable("getmatermain") == false)
            {
                string sqlstr = @"CREATE TABLE getmatermain (
                                    gm_no VARCHAR(30) NOT NULL,
                                    gm_date VARCHAR(20) NULL,
                                    selfno VARCHAR(30) NULL,
                                    type VARCHAR(10) NULL,
                                    store VARCHAR(20) NULL,
                                    cus_code VARCHAR(20) NULL,
                                    cus_name VARCHAR(50) NULL,
                                    human VARCHAR(30) NULL,
                                    memo VARCHAR(100) NULL,
                                    totalnum DECIMAL(20,10) NULL,
                                    isend CHAR(1) NULL,
                                    downtype CHAR(1) NULL,
                                    primary key (gm_no) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Lines keyed by (gm_no, gm_detailid), so detail ids need only be unique within one
        /// header. The same two columns lead the key of pdagetmaterdetail, where they are both NOT
        /// NULL.
        /// </summary>
        public static Int32 Create_getmaterdetail()
        {
            if (SqliteHelper.of_ExistTable("getmaterdetail") == false)
            {
                string sqlstr = @"CREATE TABLE getmaterdetail (
                                    gm_no VARCHAR(30) NOT NULL,
                                    gm_detailid INT NULL,
                                    goo_code VARCHAR(20) NULL,
                                    quanty DECIMAL(20,10) NULL,
                                    otherno VARCHAR(20) NULL,
                                    seq INT NULL,
                                    batchseq VARCHAR(20) NULL,
                                    validdate VARCHAR(20) NULL,
                                    location VARCHAR(20) NULL,
                                    stocknum DECIMAL(20,10) NULL,
                                    primary key (gm_no,gm_detailid) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }
        
        /// <summary>
        /// Handheld-side header state with one row per gm_no. Its columns match pda_outone's apart
        /// from expressno.
        /// </summary>
        public static Int32 Greate_pdagetmatermain()
        {
            if (SqliteHelper.of_ExistTable("pdagetmatermain") == false)
            {
                string sqlstr = @"CREATE TABLE pdagetmatermain ( 
                                    gm_no  VARCHAR(30) NOT NULL,
                                    totalnum DECIMAL(20,10) NULL,
                                    pda_upload CHAR(1) NULL,
                                    isend CHAR(1) NULL,
                                    pda_memo VARCHAR(100) NULL,
                                    primary key (gm_no) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Keyed by (gm_no, gm_detailid, id, seq), so each detail line can gather many scan rows,
        /// each id carrying its own seq numbers. num is NOT NULL here, so every scan row must state
        /// a quantity, unlike the nullable num columns of most tables above.
        /// </summary>
        public static Int32 Create_pdagetmaterdetail()
        {
            if (SqliteHelper.of_ExistTable("pdagetmaterdetail") == false)
            {
                string sqlstr = @"CREATE TABLE pdagetmaterdetail (
                                    gm_no VARCHAR(30) NOT NULL,
                                    gm_detailid INT NOT NULL,
                                    id VARCHAR(30) NOT NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NOT NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    primary key (gm_no,gm_detailid,id,seq) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Pack-plan headers keyed by billno. gettype and shopno are tied to no other table by any
        /// constraint.
        /// </summary>
        public static Int32 Create_getpackplanmain()
        {
            if (SqliteHelper.of_ExistTable("getpackplanmain") == false)
            {
                string sqlstr = @"CREATE TABLE getpackplanmain (
                                    billno VARCHAR(30) NOT NULL,
                                    insdate VARCHAR(20) NULL,
                                    inputman VARCHAR(30) NULL,
                                    subcom VARCHAR(10) NULL,
                                    gettype CHAR(1) NULL,
                                    goo_no VARCHAR(20) NULL,
                                    shopno VARCHAR(10) NULL,
                                    num DECIMAL(20,10) NULL,
                                    lotno VARCHAR(30) NULL,
                                    primary key (billno) 
                                    ); ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Keyed by detailid alone, not (billno, detailid), so a detailid must be unique across all
        /// bills. stocknum is VARCHAR(20) text here, unlike the DECIMAL stocknum columns of
        /// getmaterdetail and buydetail.
        /// </summary>
        public static Int32 Create_getpackplandetail()
        {
            if (SqliteHelper.of_ExistTable("getpackplandetail") == false)
            {
                string sqlstr = @"CREATE TABLE getpackplandetail (
                                    billno VARCHAR(30) NOT NULL,
                                    detailid INT NOT NULL,
                                    goo_code VARCHAR(20) NULL,
                                    plangetnum DECIMAL(20,10) NULL,
                                    factgetnum DECIMAL(20,10) NULL,
                                    mainplanno VARCHAR(30) NULL,
                                    batchseq VARCHAR(30) NULL,
                                    validdate VARCHAR(30) NULL,
                                    location VARCHAR(30) NULL,
                                    stocknum VARCHAR(20) NULL,
                                    isbarcode CHAR(1) NULL,
                                    primary key (detailid) 
                                    ); ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Keyed by (billno, type), so one bill can have one row per distinct type value, each with
        /// its own totals and flags.
        /// </summary>
        public static Int32 Create_pdagetpackplanmain()
        {
            if (SqliteHelper.of_ExistTable("pdagetpackplanmain") == false)
            {
                string sqlstr = @"CREATE TABLE pdagetpackplanmain ( 
                                    billno  VARCHAR(30) NOT NULL,
                                    totalnum DECIMAL(20,10) NULL,
                                    pda_upload CHAR(1) NULL,
                                    type CHAR(1) NULL,
                                    isend CHAR(1) NULL,
                                    pda_memo VARCHAR(100) NULL,
                                    primary key (billno,type) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Five-column key (billno, detailid, id, seq, type): a scan row is a duplicate only when
        /// all five match. The same id and seq can therefore be recorded once per type. num is NOT
        /// NULL, as in pdagetmaterdetail.
        /// </summary>
        public static Int32 Create_pdagetpackplandetail()
        {
            if (SqliteHelper.of_ExistTable("pdagetpackplandetail") == false)
            {
                string sqlstr = @"CREATE TABLE pdagetpackplandetail (
                                    billno VARCHAR(30) NOT NULL,
                                    detailid INT NOT NULL,
                                    type CHAR(1) NULL,
                                    id VARCHAR(30) NOT NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NOT NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    store VARCHAR(10) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    memo  VARCHAR(100) NULL,
                                    noticenum INT NULL,
                                    primary key (billno,detailid,id,seq,type) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            return 0;
        }

        /// <summary>
        /// Location-move rows with the same columns and (id, seq) key as instor; a column change in
        /// either table leaves the other as it was.
        /// </summary>
        public static Int32 CreateMoveLocation()
        {
            if (SqliteHelper.of_ExistTable("movelocation") == false)
            {
                string sqlstr = @"CREATE TABLE movelocation ( 
                                    id VARCHAR(30) NOT NULL,
                                    store VARCHAR(30) NULL,
                                    location VARCHAR(50) NULL,
                                    code VARCHAR(30) NULL,
                                    num DECIMAL(20,10) NULL,
                                    piece DECIMAL(20,10) NULL,
                                    seq INT NULL,
                                    batchseq  VARCHAR(20) NULL,
                                    validdate  VARCHAR(20) NULL,
                                    insdate VARCHAR(20) NULL,
                                    isup  CHAR(1) NULL,
                                    memo  VARCHAR(100) NULL,
                                    noticenum INT NULL,
                                    primary key (id,seq) 
                                    );  ";
                return SqliteHelper.ExecuteNonQuery(sqlstr);
            }
            // Reached whenever movelocation already exists; nothing is executed in that case.
            return 0;
        }
    }
}
