/*
 * Shows the images stored for one goods code in a grid and keeps them in step with an FTP server
 * and the ERP. OnCreate reads the goods code, builds adt_main and calls LoadPhoto, which fills
 * adt_main from the local goodsimg table and calls DownPhoto when nothing is stored. DownPhoto
 * runs on a background thread: it fetches the image list from ERP, downloads the files, rewrites
 * goodsimg and reloads through LoadPhoto. Photos taken or picked come back through
 * OnActivityResult into AddNewPhoto as type "L" rows, and the upload handler sends only checked
 * "L" rows, recording each through WriteTable. The static ChkImgList holds the checked paths and
 * is filled by GoodsPhotoAdapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Graphics;
using Android.Content.PM;
using Android.Support.V4.Content;
using Android.Net;

using System.Threading;

using baseclass;

namespace erp.print
{
    [Activity(Label = "产品图片详情")]
    public class GoodsPhotoActivity : BaseActivity
    {
        /// <summary>
        /// Goods code from the "goocode" extra, or empty when the extra is missing. It keys every
        /// goodsimg query, the remote FTP folder and the local image folder.
        /// </summary>
        string as_goocode;
        /// <summary>
        /// Full paths of the checked images. The field is static so GoodsPhotoAdapter can add and
        /// remove paths. LoadPhoto replaces it with a new empty list, so every reload drops the
        /// current selection.
        /// </summary>
        public static List<string> ChkImgList = new List<string>();
        /// <summary>
        /// Memo choices for the ChangeMemo dialog, fetched from ERP on first use and then reused.
        /// </summary>
        List<string> as_type = new List<string>();

        TitleBar menu;
        GridView gv_img;
        /// <summary>
        /// Backing table for the grid. It is shared with each GoodsPhotoAdapter instance created
        /// here, so edits show once the adapter is reset. Type "L" marks photos added in this
        /// activity; rows loaded from goodsimg leave type empty.
        /// </summary>
        DataTable adt_main;

        /// <summary>
        /// These codes tell OnActivityResult whether a result came from the camera or from the
        /// gallery picker.
        /// </summary>
        const int Camera_RequestCode = 162;
        const int PhotoGallery_RequestCode = 163;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.goodsphoto);

            // GetStringExtra returns null for a missing extra, so it is replaced with "" before
            // use in SQL parameters and paths.
            as_goocode = (Intent.GetStringExtra("goocode") == null ? "" : Intent.GetStringExtra("goocode"));
            var gooname="";
            var ls_gooname = (Intent.GetStringExtra("gooname") == null ? "" : Intent.GetStringExtra("gooname"));
            if (string.IsNullOrEmpty(ls_gooname))
            {
                // When the caller passes no name, the name is read from the local goodsno table by
                // goods code.
                gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@goo_code", new String[] { "@goo_code=" + as_goocode });
            }
            else
            {
                gooname = ls_gooname;
            }

            var goono = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@goo_code", new String[] { "@goo_code=" + as_goocode });
           
            gv_img = FindViewById<GridView>(Resource.Id.gv_img);

            LinearLayout lly_up = FindViewById<LinearLayout>(Resource.Id.lly_up);
            LinearLayout lly_photo = FindViewById<LinearLayout>(Resource.Id.lly_photo);
            LinearLayout lly_del = FindViewById<LinearLayout>(Resource.Id.lly_del);

            // The title bar's first two buttons close the page and start a new download. The third
            // shows the name and goods number on two lines and gets smaller black text.
            menu = new TitleBar(this, gooname ,new String[] { "返回上一页" , "重新下载图片" ,gooname+"\r\n"+goono});
            ((TextView)menu.btn_menu_3).TextSize=14;
            ((TextView)menu.btn_menu_3).SetTextColor(Android.Graphics.Color.Black);
            menu.Menu1_Click += (o, e) =>
            {
                this.Finish();
            };

            menu.Menu2_Click += (o, e) =>
            {
                this.DownPhoto();
            };

            menu.Back_Click += (o, e) =>
            {
                // Finish is called before OnBackPressed, so the title bar's back action closes the
                // page even though the hardware Back key is blocked at the end of this class.
                this.Finish();
                this.OnBackPressed();
            };

            lly_photo.Click += delegate
            {
                this.CheckPhoto("拍照");
            };
            lly_del.Click += Lly_del_Click;
            lly_up.Click += Lly_up_Click;

            // Columns read by GoodsPhotoAdapter. filename is the primary key, so two rows with the
            // same full path cannot be added.
            adt_main = new DataTable();
            adt_main.Columns.Add("filename");
            adt_main.Columns.Add("memo");
            adt_main.Columns.Add("goo_code");
            adt_main.Columns.Add("type");
            adt_main.PrimaryKey=new DataColumn[] {adt_main.Columns["filename"]};

            // Loads the grid before the item click handler is attached. When goodsimg has no rows
            // this call also starts a download.
            this.LoadPhoto();
            gv_img.ItemClick += Gridview_ItemClick;
        }

        /// <summary>
        /// Rebuilds adt_main from goodsimg in seq order and rebinds the grid. The path joins dir,
        /// filename and localname because DownPhoto fills filename with an empty localname and
        /// WriteTable does the reverse. For example, dir "/d/A1", filename "" and localname "p.jpg"
        /// give "/d/A1/p.jpg".
        /// </summary>
        private void LoadPhoto()
        {
            DataTable ldt_img = new DataTable();
            String sql = "select filename,localname,dir,memo from goodsimg where goo_code=@goo_code order by seq";
            ldt_img = SqliteHelper.ExecuteDataTable(sql, new String[] { "@goo_code=" + as_goocode });
            // Clears old rows and the selection, so rows and checked paths cannot drift apart
            // after a reload.
            adt_main.Rows.Clear();
            ChkImgList = new List<string>();
            if (ldt_img != null && ldt_img.Rows.Count > 0)
            {
                foreach (DataRow dr in ldt_img.Rows)
                {
                    var filename = dr["filename"]?.ToString();
                    var localname = dr["localname"]?.ToString();
                    var dir = dr["dir"]?.ToString();
                    var memo = dr["memo"]?.ToString();
                    string path_filename = dir + "/" + filename + localname;

                    DataRow adr_row = adt_main.NewRow();
                    adr_row["filename"] = path_filename;
                    adr_row["goo_code"] = as_goocode;
                    adr_row["memo"] = memo;

                    adt_main.Rows.Add(adr_row);
                }
            }
            // The adapter is set on the UI thread because this method is also called from
            // DownPhoto's background thread.
            this.RunOnUiThread(() =>
            {
                gv_img.Adapter = new GoodsPhotoAdapter(this, adt_main);
            });
            // An empty table starts a download. DownPhoto calls LoadPhoto again only after it has
            // written rows, so this cannot loop when the server has no images.
            if (adt_main.Rows.Count == 0)
            {
                this.DownPhoto();
            }
        }


        /// <summary>
        /// Uploads checked photos added in this session. The whole upload is refused while any
        /// checked new photo still carries the placeholder memo set by AddNewPhoto.
        /// </summary>
        private void Lly_up_Click(object sender, EventArgs e)
        {
            if (ChkImgList == null || ChkImgList.Count == 0)
            {
                BaseActivity.ShowAlter(this, "没有选择任何图片,无法上传", "提示：");
                return;
            }

            Dictionary<string, string> uplist = new Dictionary<string, string>();
            foreach (String ls_img in ChkImgList)
            {
                foreach (DataRow adr_row in adt_main.Rows)
                {
                    string filename = adr_row["filename"].ToString();
                    var ls_type = adr_row["type"].ToString();
                    var memo = adr_row["memo"].ToString();
                    // Rows loaded from goodsimg have no type, so checked server images are
                    // skipped. If only such images are checked, uplist stays empty.
                    if (filename == ls_img && ls_type == "L")
                    {
                        if (memo == "新增")
                        {
                            BaseActivity.ShowAlter(this, "请先修改图片备注", "提示：");
                            return;
                        }
                        uplist.Add(filename, memo);
                    }
                }
            }
            if (uplist.Count == 0)
            {
                BaseActivity.ShowAlter(this, "选择的图片都已经在服务器上，无需上传","提示：");
                return;
            }
            // FTP and ERP calls run on a worker thread. Progress text and alerts go through the
            // title bar and ShowAlter from that thread.
            var th = new System.Threading.Thread(new ThreadStart(() =>
            {
                menu.ShowMessage("正在验证文件服务器...");
                var ret = ERPGet.GetFtpUser("goodsno", out DataTable ldt_ftp);
                if (ret != "OK")
                {
                    menu.HideMessage();
                    BaseActivity.ShowAlter(this, string.Format("验证文件服务器失败:{0}", ret), "提示：");
                    return;
                }

                // Connection settings are taken from the first row of ldt_ftp, with "" for any
                // missing column.
                var host = baseclass.gydatatable.of_GetData(ldt_ftp, 0, "FtpHost", "");
                var user = baseclass.gydatatable.of_GetData(ldt_ftp, 0, "FtpUser", "");
                var pass = baseclass.gydatatable.of_GetData(ldt_ftp, 0, "FtpPass", "");
                var remote_path = baseclass.gydatatable.of_GetData(ldt_ftp, 0, "FtpRemotePath", "");
                var ftp_port = baseclass.gydatatable.of_GetData(ldt_ftp, 0, "FtpPort", "");

                menu.ShowMessage("正在连接文件服务器，请稍后...");

                // Relative remote folder per company, ERP and goods code. DownPhoto reads from the
                // same layout.
                var remote_path_1 = string.Format("base/{0}/{1}/goodsno/{2}", ErpEntity.ComName, ErpEntity.ErpName, as_goocode);

                // 21 is passed to of_ToInt32 as the fallback port.
                FTPClient ftp = new FTPClient(host, remote_path, user, pass, baseclass.GyConvert.of_ToInt32(ftp_port, 21));
                if (!ftp.Connected)
                {
                    menu.HideMessage();
                    BaseActivity.ShowAlter(this, "文件服务器连接失败", "提示：");
                    return;
                }
                if (!ftp.ChDir(remote_path_1))
                {
                    if (!ftp.MkDir(remote_path_1))
                    {
                        menu.HideMessage();
                        BaseActivity.ShowAlter(this, "在文件服务器创建指定目录失败", "提示：");
                        return;
                    }
                }
                // Enters the folder, which is needed after MkDir created it. When the first ChDir
                // succeeded, this call repeats it.
                ftp.ChDir(remote_path_1);
                int index = 1;
                foreach (string ls_filename in uplist.Keys)
                {
                    var name = System.IO.Path.GetFileName(ls_filename);

                    menu.ShowMessage(string.Format("开始上传第{0}张照片，请稍后...", index));

                    // A file of the same name already on the server, with size over 0, is not sent
                    // again. It is only recorded through WriteTable. Any failure ends the loop,
                    // and files handled before it stay uploaded and recorded.
                    if (ftp.GetFileSize(name) > 0)
                    {
                        if (!this.WriteTable(ls_filename, uplist[ls_filename]))
                        {
                            return;
                        }

                        index++;
                    }
                    else
                    {
                        // UpLoad reports its progress through FTPProgress.
                        if (!ftp.UpLoad(ls_filename, FTPProgress))
                        {
                            menu.HideMessage();
                            menu.ShowMessage(string.Format("第{0}张照片上传失败", index));
                            return;
                        }
                        if (!this.WriteTable(ls_filename, uplist[ls_filename]))
                        {
                            return;
                        }

                        index++;
                    }
                }
                ftp.DisConnect();
                menu.HideMessage();
                BaseActivity.ShowAlter(this, "选择的照片上传成功!", "提示：");
            }));

            th.Start();
        }

        /// <summary>
        /// ai_Percent is read as tenths of a percent, so 457 is shown as 45.7%.
        /// </summary>
        void FTPProgress(Int32 ai_Percent, FTPClient ftp)
        {
            menu.ShowMessage(string.Format("正在传输{0}%", ((decimal)ai_Percent / 10m).ToString("0.0")));
        }

        /// <summary>
        /// Records an uploaded file first in ERP with SendGoodsImg and then in local goodsimg. On
        /// either failure it shows an alert and returns false, and the upload loop stops.
        /// </summary>
        bool WriteTable(string fullfilename, string memo)
        {
            // Only the bare file name is sent to ERP and used as the local key. The folder is kept
            // so LoadPhoto can rebuild the full path.
            var name = System.IO.Path.GetFileName(fullfilename);
            var dir = System.IO.Path.GetDirectoryName(fullfilename);
            menu.ShowMessage("正在同步图片信息到ERP");
            var ret = ErpSend.SendGoodsImg(as_goocode, memo, name);
            if (ret != "OK")
            {
                menu.HideMessage();
                BaseActivity.ShowAlter(this, "同步到ERP失败:" + ret, "提示：");
                return false;
            }
            menu.ShowMessage("正在同步图片信息到本地");
            // The next seq is one past the largest seq for this goods code and name, or 1 when
            // there is none.
            var sql = SqliteHelper.ExecuteScalar("select ifnull(max(seq),0)+1 from goodsimg where goo_code=@goo_code and filename=@filename", new String[] { "@goo_code=" + as_goocode, "@filename=" + name });
            Sqlite_create_sql sql_add = new Sqlite_create_sql("goodsimg");
            sql_add.of_AddCol("goo_code", as_goocode);
            sql_add.of_AddCol("seq", sql);
            // The name goes into localname and filename stays empty, matching the path rule in
            // LoadPhoto.
            sql_add.of_AddCol("filename", "");
            sql_add.of_AddCol("localname", name);
            sql_add.of_AddCol("dir", dir);
            sql_add.of_AddCol("memo", memo);
            sql_add.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Updates a row matching goo_code and filename, or inserts one. A negative result
            // means failure, with the reason in SqlErr.
            var ii_ret = sql_add.of_executeInsertOrUpdate("goo_code=@goo_code and filename=@filename", new String[] { "@goo_code=" + as_goocode, "@filename=" + name });

            if (ii_ret < 0)
            {
                menu.HideMessage();
                BaseActivity.ShowAlter(this, "保存到本地表失败:" + sql_add.SqlErr, "提示：");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires at least one checked image and then only reports how many are selected.
        /// </summary>
        private void Lly_del_Click(object sender, EventArgs e)
        {
            if (ChkImgList == null || ChkImgList.Count == 0)
            {
                BaseActivity.ShowAlter(this, "没有选择任何图片,无法删除", "提示：");
                return;
            }
            this.UIToast(string.Format("选择了{0}张图片,暂未实现删除", ChkImgList.Count));
        }

        /// <summary>
        /// Downloads every image ERP lists for this goods code into a per-goods local folder. It
        /// then replaces all goodsimg rows for the code with that list and reloads the grid.
        /// </summary>
        private void DownPhoto()
        {
            var th = new System.Threading.Thread(new ThreadStart(() =>
            {
                menu.ShowMessage("正在获取图片信息");
                var ret = ERPGet.GetGoodsImg(as_goocode,out DataTable ldt_img);
                if (ret != "OK")
                {
                    menu.HideMessage();
                    BaseActivity.ShowAlter(this, "获取图片信息失败:" + ret, "提示：");
                    return;
                }

                var local_dir = "/sdcard/erp/stor/img/goodsno/" + as_goocode;
                if (!System.IO.Directory.Exists(local_dir))
                {
                    System.IO.Directory.CreateDirectory(local_dir);
                }
                // When the server lists no images, local rows are removed and the method returns
                // without calling LoadPhoto.
                if (ldt_img == null || ldt_img.Rows.Count == 0)
                {
                    SqliteHelper.ExecuteNonQuery("delete from goodsimg where goo_code=@goo_code", new String[] { "@goo_code=" + as_goocode });
                    menu.HideMessage();
                    this.UIToast("该产品未上传图片");
                    return;
                }

                menu.ShowMessage("正在验证文件服务器...");
                ret = ERPGet.GetFtpUser("goodsno", out DataTable ldt_ftp);
                if (ret != "OK")
                {
                    menu.HideMessage();
                    BaseActivity.ShowAlter(this, string.Format("验证文件服务器失败:{0}", ret), "提示：");
                    return;
                }

                var host = gydatatable.of_GetData(ldt_ftp, 0, "FtpHost", "");
                var user = gydatatable.of_GetData(ldt_ftp, 0, "FtpUser", "");
                var pass = gydatatable.of_GetData(ldt_ftp, 0, "FtpPass", "");
                var remote_path = gydatatable.of_GetData(ldt_ftp, 0, "FtpRemotePath", "");
                var ftp_port = gydatatable.of_GetData(ldt_ftp, 0, "FtpPort", "");
                var remote_path_1 = string.Format("base/{0}/{1}/goodsno/{2}", ErpEntity.ComName, ErpEntity.ErpName, as_goocode);

                int index = 1;
                // Each image opens its own FTP connection, and every branch below closes it or
                // returns.
                foreach (DataRow adr_row in ldt_img.Rows)
                {
                    menu.ShowMessage("正在连接文件服务器，请稍后...");
                    FTPClient ftp = new FTPClient(host, remote_path, user, pass, GyConvert.of_ToInt32(ftp_port, 21));
                    if (!ftp.Connected)
                    {
                        menu.HideMessage();
                        BaseActivity.ShowAlter(this, "文件服务器连接失败", "提示：");
                        return;
                    }
                    // Unlike upload, a missing remote folder is not created here; the whole
                    // download stops.
                    if (!ftp.ChDir(remote_path_1))
                    {
                        ftp.DisConnect();
                        menu.HideMessage();
                        BaseActivity.ShowAlter(this, "文件服务器不存在对应目录,无法下载图片", "提示：");
                        return;
                    }
                    ftp.ChDir(remote_path_1);
                    // The remote name is the last path segment of imgname, and the local file
                    // keeps the same name.
                    var local_file = local_dir + "/" + adr_row["imgname"]?.ToString();
                    var remote_name = System.IO.Path.GetFileName(local_file);
                    menu.ShowMessage(string.Format("开始下载第{0}张照片，请稍后...", index));
                    
                    var file_len = ftp.GetFileSize(remote_name);
                    // Images missing on the server, and local files whose size already matches the
                    // remote size, are skipped. index only grows after a real download, so message
                    // numbers count downloads.
                    if (file_len <= 0)
                    {
                        ftp.DisConnect();
                        menu.HideMessage();
                        menu.ShowMessage(string.Format("第{0}张照片下载失败,图片不存在", index));
                    }
                    else if (System.IO.File.Exists(local_file) && file_len == new System.IO.FileInfo(local_file).Length)
                    {
                        ftp.DisConnect();
                        menu.HideMessage();
                        menu.ShowMessage(string.Format("第{0}张照片已存在,跳过", index));
                    }
                    else
                    {
                        // A failed download ends the thread before the table rewrite, so goodsimg
                        // keeps its previous rows.
                        if (!ftp.DownLoad(local_dir, remote_name, remote_name, FTPProgress))
                        {
                            menu.HideMessage();
                            menu.ShowMessage(string.Format("第{0}张照片下载失败", index));
                            return;
                        }
                        ftp.DisConnect();

                        index++;
                    }

                }
               
                // All rows are rewritten from the server list, including images skipped above.
                // filename holds imgname and localname stays empty.
                SqliteHelper.ExecuteNonQuery("delete from goodsimg where goo_code=@goo_code", new String[] { "@goo_code=" + as_goocode });
                foreach (DataRow adr_row in ldt_img.Rows)
                {
                    Sqlite_create_sql sql_add = new Sqlite_create_sql("goodsimg");
                    sql_add.of_AddCol("goo_code", as_goocode);
                    sql_add.of_AddCol("seq", adr_row["seq"]);
                    sql_add.of_AddCol("filename", adr_row["imgname"]);
                    sql_add.of_AddCol("localname", "");
                    sql_add.of_AddCol("dir", local_dir);
                    sql_add.of_AddCol("memo", adr_row["memo"]);
                    sql_add.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    var ii_ret = sql_add.of_execute();
                }
                menu.HideMessage();
                // LoadPhoto rebinds the grid on the UI thread with the rewritten rows.
                this.LoadPhoto();
                BaseActivity.ShowAlter(this, "图片已全部下载!", "提示：");
            }));

            th.Start();
        }

        /// <summary>
        /// Adds a photo path as a type "L" row with the placeholder memo, then opens the memo
        /// chooser for it. A path already in the table is rejected. So is a different path with the
        /// same file name, because upload, download and goodsimg all key files by name alone.
        /// </summary>
        private void AddNewPhoto(string filename)
        {
            foreach (DataRow adr_row in adt_main.Rows)
            {
                var ls_file = adr_row["filename"].ToString();
                if (ls_file == filename)
                {
                    BaseActivity.ShowAlter(this, "已选择该图片,不能重复选择", "提示：");
                    return;
                }

                var selected_file = System.IO.Path.GetFileName(filename);
                var exist_file = System.IO.Path.GetFileName(ls_file);
                if (selected_file == exist_file)
                {
                    BaseActivity.ShowAlter(this, "当前已包含该图片,不能重复选择", "提示：");
                    return;
                }
            }
            var adr_row_1 = adt_main.NewRow();
            adr_row_1["filename"] = filename;
            adr_row_1["goo_code"] = as_goocode;
            adr_row_1["memo"] = "新增";
            adr_row_1["type"] = "L";
            adt_main.Rows.Add(adr_row_1);
            this.ChangeMemo(adt_main.Rows.Count - 1);

            // Called from OnActivityResult on the UI thread, so the adapter is replaced directly.
            gv_img.Adapter = new GoodsPhotoAdapter(this, adt_main);
        }

        /// <summary>
        /// Shows the memo choices in a dialog that cannot be cancelled. The chosen text is written
        /// into row index of adt_main and the grid is rebound. GoodsPhotoAdapter calls this for
        /// type "L" rows when their memo is tapped.
        /// </summary>
        public void ChangeMemo(int index)
        {
            if (as_type == null || as_type.Count == 0)
            {
                // The list is fetched only while empty, so later calls reuse it.
                ERPGet.GetGoodsImgType(out as_type);
            }
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);

            String[] players = as_type.ToArray();
            alertDialog =
                 builder
                .SetIcon(Resource.Mipmap.Icon)
                .SetTitle("请选择图片备注")
                .SetItems(players, (_o, _e) =>
                {
                    adt_main.Rows[index]["memo"] = players[_e.Which];
                    gv_img.Adapter = new GoodsPhotoAdapter(this, adt_main);
                })
                .SetCancelable(false)
                .Create();
            alertDialog.Show();

            this.RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }

        private void Gridview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var adr_row = adt_main.Rows[e.Position];
        }


        void CheckPhoto(string type)
        {
            switch (type)
            {
                case "拍照":
                    StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                    StrictMode.SetVmPolicy(builder.Build());
                    builder.DetectFileUriExposure();
                    Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");
                    CameraHelper.CreateDirectoryForPictures();
                    // The capture target is named goodscode_guid.jpg. It is kept in the static
                    // CameraHelper._file because the camera result carries no path and
                    // OnActivityResult reads it from there.
                    CameraHelper._file = new Java.IO.File(CameraHelper._dir, string.Format("{0}_{1}.jpg", as_goocode, GYstring.of_GetNewGuid()));
                    intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(CameraHelper._file));
                    StartActivityForResult(intent, Camera_RequestCode);
                    break;
                case "从相册选取":
                    CameraHelper.CreateDirectoryForPictures();
                    // The picked image's path comes from the returned Uri through GetPath, not
                    // from this file.
                    CameraHelper._file = new Java.IO.File(CameraHelper._dir, "myPhoto_1.jpg");
                    Intent imageGalleryIntent = new Intent(Intent.ActionGetContent, null);
                    //设置类型为所有图片  
                    imageGalleryIntent.SetType("image/*");
                    //设置输出路径  
                    imageGalleryIntent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(CameraHelper._file));

                    //是否指定视频质量选项  
                    imageGalleryIntent.PutExtra("android.intent.extra.videoQuality", 1);
                    //启动activity  
                    StartActivityForResult(imageGalleryIntent, PhotoGallery_RequestCode);
                    break;

            }
        }

        /// <summary>
        /// Results that are not Ok, such as a cancelled capture, are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode != Android.App.Result.Ok)
            {
                return;
            }

            if (requestCode == Camera_RequestCode)
            {
                // A media scan broadcast makes the new capture visible to gallery apps before it
                // is added to the grid.
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(CameraHelper._file);
                mediaScanIntent.SetData(contentUri);
                this.SendBroadcast(mediaScanIntent);
                this.AddNewPhoto(CameraHelper._file.Path);
            }
            if (requestCode == PhotoGallery_RequestCode)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("file://" + GetPath(BaseContext, data.Data));
                    data.SetData(uri);
                }
                this.AddNewPhoto(GetPath(BaseContext, data.Data));
            }
        }

        /// <summary>
        /// Turns a Uri into a filesystem path. Document Uris are handled by authority, plain
        /// content Uris through the _data column, and file Uris return their path; anything else
        /// gives null. For example, external storage id "primary:DCIM/a.jpg" gives
        /// ExternalStorageDirectory + "/DCIM/a.jpg", and media id "image:42" queries the image
        /// table with _id 42.
        /// </summary>
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            //19
            bool isKitKat = Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
            // DocumentProvider  
            if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
            {
                // ExternalStorageProvider  
                if (isExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];
                    // The volume name is compared case-insensitively. Ids on other volumes fall
                    // through and the method returns null.
                    if ("primary".Equals(type.ToLower()))
                    {
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }

                }
                // DownloadsProvider  
                else if (isDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(
                    Android.Net.Uri.Parse("content://downloads/public_downloads"), long.Parse(id));
                    return getDataColumn(context, contentUri, null, null);
                }
                // MediaProvider  
                else if (isMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];
                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    string[] selectionArgs = new string[] { split[1] };
                    return getDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            // MediaStore (and general)  
            else if ("content".Equals(uri.Scheme.ToLower()))
            {
                // Return the remote address  
                if (isGooglePhotosUri(uri))
                {
                    // For Google Photos Uris the last path segment is returned instead of a
                    // queried path.
                    return uri.LastPathSegment;
                }
                return getDataColumn(context, uri, null, null);
            }
            // File  
            else if ("file".Equals((uri.Scheme.ToLower())))
            {
                return uri.Path;
            }
            return null;
        }
        /// <summary>
        /// Reads the _data column of the first row the query returns. It returns null when there is
        /// no cursor or no row. The finally block closes the cursor on every path, including the
        /// early return.
        /// </summary>
        public static string getDataColumn(Context context, Android.Net.Uri uri, String selection, String[] selectionArgs)
        {

            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    // This throws if the provider has no _data column.
                    int column_index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(column_index);
                }
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
            return null;
        }

        public static bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        /**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is DownloadsProvider.
     */
        public static bool isDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }


        /**
* @param uri The Uri to check.
* @return Whether the Uri authority is MediaProvider.
*/
        public static bool isMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }


        /**
* @param uri The Uri to check.
* @return Whether the Uri authority is Google Photos.
*/
        public static bool isGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

        /// <summary>
        /// Back presses are not handled here.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// A Back event is returned without calling base, so it never reaches the activity. The
        /// page is left through the title bar buttons.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                return false;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
