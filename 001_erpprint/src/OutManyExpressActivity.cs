/*
 * Lets a user attach a courier tracking number and up to six photos to one outbound order,
 * identified by the out_no extra. On creation it reads any saved tracking number from pda_outone
 * and earlier photo paths from pda_expressno in the local SQLite store, and shows the photos in
 * six image slots. Camera and gallery picks return through OnActivityResult, which adds each path
 * to listFiles and fills the next free slot; GetPath and its helpers turn gallery Uris into file
 * paths. The upload button sends every listed file to an FTP server on a background thread and
 * records each sent file through WriteTable. Back key presses are swallowed, so the title bar menu
 * is the way out.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Net;
using System;
using System.Threading;
using Android.Graphics;
using Java.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Android.Graphics.Bitmap;
using Android.Util;
using baseclass;
using System.Data;
using System.IO;

namespace erp.print
{
    [Activity(Label = "出货单货运信息")]
    public class OutManyExpressActivity : BaseActivity
    {
        #region 声明变量
        /// <summary>
        /// Holds the tracking number; Btn_express_Click saves it and Txt_expressno_TextChanged
        /// toggles the clear icon from its text.
        /// </summary>
        private EditText txt_expressno;
        private ImageView iv_pwdClear;//清空文本框
        /// <summary>
        /// Six fixed photo slots; a photo's position in listFiles picks its slot, so index 0 goes
        /// to image1 and index 5 goes to image6.
        /// </summary>
        private ImageView image1, image2, image3, image4, image5, image6;
        private TitleBar menu;
        /// <summary>
        /// out_no is the order key used in every query and insert on pda_outone and pda_expressno.
        /// </summary>
        private string out_no, totalnum;
        /// <summary>
        /// Ordered local paths of every photo shown, both reloaded and newly picked; the upload
        /// loop walks this list and its Count picks the next slot.
        /// </summary>
        private List<string> listFiles = new List<string>();
        /// <summary>
        /// 拍照请求
        /// </summary>
        const int Camera_RequestCode = 162;
        /// <summary>
        /// 相册请求
        /// </summary>
        const int PhotoGallery_RequestCode = 163;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.outexpress);

            // Both values come from the starting Intent; out_no is null if the caller did not
            // supply it, and the queries below then match no row.
            out_no = Intent.GetStringExtra("out_no");
            totalnum = Intent.GetStringExtra("totalnum");

            // Create your application here

            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                this.UIToast("onCreate --->  " + name);
            }

            #region 控件
            // The title bar shows the order number and offers two exits: finish back to the
            // calling screen, or open MainActivity and finish this one.
            menu = new TitleBar(this, $"单号:{out_no}", new string[] { "返回出货单", "返回首页" });
            menu.Menu1_Click += delegate
            {
                Finish();
            };
            menu.Menu2_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += delegate
            {
                Finish();
            };

            txt_expressno = FindViewById<EditText>(Resource.Id.txt_expressno);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_express = FindViewById<Button>(Resource.Id.btn_express);
            Button btn_picture = FindViewById<Button>(Resource.Id.btn_picture);
            Button btn_camera = FindViewById<Button>(Resource.Id.btn_camera);
            Button btn_upload = FindViewById<Button>(Resource.Id.btn_upload);
            TextView lab_totalnum = FindViewById<TextView>(Resource.Id.lab_totalnum);
            image1 = FindViewById<ImageView>(Resource.Id.image1);
            image2 = FindViewById<ImageView>(Resource.Id.image2);
            image3 = FindViewById<ImageView>(Resource.Id.image3);
            image4 = FindViewById<ImageView>(Resource.Id.image4);
            image5 = FindViewById<ImageView>(Resource.Id.image5);
            image6 = FindViewById<ImageView>(Resource.Id.image6);

            iv_pwdClear.Click += delegate
            {
                txt_expressno.Text = "";
                Tools.HideKeyboard(this);
            };
            txt_expressno.TextChanged += Txt_expressno_TextChanged;
            btn_express.Click += Btn_express_Click;
            btn_picture.Click += Btn_picture_Click;
            btn_camera.Click += Btn_camera_Click;
            btn_upload.Click += Btn_upload_Click;
            #endregion

            #region 查询快递单号以及拍照的照片
            //查询快递单号
            string expressno = baseclass.SqliteHelper.ExecuteScalar("select expressno from pda_outone where out_no=@out_no", new string[] { "@out_no=" + out_no });
            // Only a non-empty stored number overwrites the text box, so a missing row leaves the
            // field blank.
            if (!string.IsNullOrEmpty(expressno))
            {
                txt_expressno.Text = expressno;
            }
            //展示以前拍取的照片
            DataTable dt = new DataTable();
            // Reloads every photo path saved for this order so that earlier pictures reappear and
            // are uploaded again with the rest of listFiles.
            dt = baseclass.SqliteHelper.ExecuteDataTable("select fullfilename from pda_expressno  where out_no=@out_no", new string[] { "@out_no=" + out_no });
            if (dt != null && dt.Rows.Count > 0)
            {
                // The row index picks the slot, so the third stored row (index 2) is drawn into
                // image3.
                foreach (DataRow dr in dt.Rows)
                {
                    string fullfilename = dr["fullfilename"]?.ToString();
                    ImageView imageView = null;
                    //拍完照，显示到对应的控件Image中
                    if (dt.Rows.IndexOf(dr) == 0)
                    {
                        imageView = image1;
                    }
                    else if (dt.Rows.IndexOf(dr) == 1)
                    {
                        imageView = image2;
                    }
                    else if (dt.Rows.IndexOf(dr) == 2)
                    {
                        imageView = image3;
                    }
                    else if (dt.Rows.IndexOf(dr) == 3)
                    {
                        imageView = image4;
                    }
                    else if (dt.Rows.IndexOf(dr) == 4)
                    {
                        imageView = image5;
                    }
                    else if (dt.Rows.IndexOf(dr) == 5)
                    {
                        imageView = image6;
                    }
                    // The path is added even if the bitmap later fails to load, which keeps
                    // listFiles in step with the row order.
                    listFiles.Add(fullfilename);
                    var deviceHigth = Resources.DisplayMetrics.HeightPixels;
                    var deviceWidth = 100;
                    // Passes a fixed 100 and the screen height as the size arguments; the result
                    // is placed in the shared static CameraHelper.bitmap.
                    CameraHelper.bitmap = CameraHelper.LoadAndResizeBitmap(fullfilename, deviceWidth, deviceHigth);
                    if (null != CameraHelper.bitmap)
                    {
                        imageView.SetImageBitmap(CameraHelper.bitmap);
                        // Clears the shared static field after the view takes the bitmap, so the
                        // helper does not keep holding the last image.
                        CameraHelper.bitmap = null;
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// With no photos listed it only shows a prompt; otherwise the whole upload runs on a new
        /// thread, so the UI thread is not blocked by network I/O.
        /// </summary>
        private void Btn_upload_Click(object sender, EventArgs e)
        {
            if (listFiles.Count == 0)
            {
                Tools.HideKeyboard(this);
                ShowAlter(this, "没有选择照片", "提示：");
                return;
            }
            // Counter i is the 1-based photo number shown in progress messages; it goes up both
            // for skipped and for uploaded files.
            System.Threading.Thread t = new System.Threading.Thread(delegate ()
            {
                int i = 1;
                foreach (string d in listFiles)
                {
                    menu.ShowMessage("正在连接文件服务器，请稍后...");
                    // Remote folder path of the form yyyy-MM-dd/company name, built from today's
                    // date and ErpEntity.ComName, so each day and company get their own folder.
                    string timedir = DateTime.Now.ToString("yyyy-MM-dd") + "/" + ErpEntity.ComName;

                    // A new connection is opened for each file; after a successful upload it is
                    // closed before the next file is handled.
                    FTPClient ftp = new FTPClient("files.example", "/", "<FTP_USER>", "<FTP_PASSWORD>", 21);
                    if (!ftp.Connected)
                    {
                        menu.HideMessage();
                        ShowAlter(this, "文件服务器连接失败", "提示：");
                        return;
                    }
                    // If the folder cannot be entered it is created; only a failed create aborts
                    // the loop, and the files that follow are not sent.
                    if (!ftp.ChDir(timedir))
                    {
                        if (!ftp.MkDir(timedir))
                        {
                            menu.HideMessage();
                            ShowAlter(this, "在文件服务器创建指定目录失败", "提示：");
                            return;
                        }
                    }
                    ftp.ChDir(timedir);
                    string filename = System.IO.Path.GetFileName(d);
                    menu.ShowMessage($"开始上传第{i}张照片，请稍后...");
                    // A file with the same name and a size above zero already on the server is not
                    // sent again; it is only recorded locally, which is how reloaded photos avoid
                    // a second upload.
                    if (ftp.GetFileSize(filename) > 0)
                    {
                        WriteTable(d);
                        i++;
                        continue;
                    }
                    // A failed upload stops the whole loop and shows which photo number failed;
                    // files already sent stay recorded.
                    if (!ftp.UpLoad(d, new FTPClient.dg_FTPprogress(FTPProgress)))
                    {
                        menu.HideMessage();
                        menu.ShowMessage($"第{i}张照片上传失败");
                        return;
                    }
                    else
                    {
                        // The local record is written only after the transfer succeeds, so
                        // pda_expressno lists files that reached the server or were already there.
                        ftp.DisConnect();
                        WriteTable(d);
                        i++;
                    }
                }
                // Reached only when every file was either skipped or uploaded.
                menu.HideMessage();
                ShowAlter(this, "选择的照片上传成功!", "提示：");
            });
            t.Start();
        }

        /// <summary>
        /// Stores one photo for this order in pda_expressno: full local path, bare file name and a
        /// millisecond timestamp, keyed by out_no and file name.
        /// </summary>
        private void WriteTable(string fullfilename)
        {
            Sqlite_create_sql def_sql = new Sqlite_create_sql("pda_expressno");
            def_sql.of_AddCol("out_no", out_no);
            def_sql.of_AddCol("fullfilename", fullfilename);
            def_sql.of_AddCol("filename", System.IO.Path.GetFileName(fullfilename));
            def_sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The where-clause matches on out_no plus file name, so the same file recorded twice
            // for one order targets the same key.
            def_sql.of_executeInsertOrUpdate("out_no=@out_no and filename=@filename", new string[] { "@out_no=" + out_no, "@filename=" + System.IO.Path.GetFileName(fullfilename) });
        }

        /// <summary>
        /// The percent is read in tenths of a percent: a value of 537 divided by 10 shows as
        /// 已上传53.7%.
        /// </summary>
        private void FTPProgress(int ai_Percent, FTPClient ftp)
        {
            menu.ShowMessage($"已上传{(ai_Percent / 10m).ToString("0.0")}%");
        }

        /// <summary>
        /// Opens a content picker for images; the chosen item comes back as data.Data under
        /// PhotoGallery_RequestCode.
        /// </summary>
        private void Btn_picture_Click(object sender, EventArgs e)
        {
            CameraHelper.CreateDirectoryForPictures();
            CameraHelper._file = new Java.IO.File(CameraHelper._dir, $"myPhoto_1.jpg");
            var imageIntent = new Intent(Intent.ActionGetContent, null);
            imageIntent.SetType("image/*");
            imageIntent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(CameraHelper._file));
            imageIntent.PutExtra("android.intent.extra.videoQuality", 1); // SET VIDEO QUALITY 0 LOWER QUALITY 1 HIGH QUALITY
            this.StartActivityForResult(imageIntent, PhotoGallery_RequestCode);
        }

        /// <summary>
        /// The camera writes its picture to CameraHelper._file, which OnActivityResult reads back
        /// after Camera_RequestCode returns.
        /// </summary>
        private void Btn_camera_Click(object sender, EventArgs e)
        {
            //相机调用代码
            //解决android os.fileuriexposedexception: file:///storage/emulated/0/tupian.png exposed beyond app through clipdata.extrastream
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            builder.DetectFileUriExposure();
            var intent = new Intent(MediaStore.ActionImageCapture);
            CameraHelper.CreateDirectoryForPictures();
            // A GUID in the name keeps each shot distinct, so new photos do not overwrite earlier
            // ones on disk or collide on the server.
            CameraHelper._file = new Java.IO.File(CameraHelper._dir, string.Format("myPhoto_{0}.jpg", Guid.NewGuid()));
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(CameraHelper._file));
            StartActivityForResult(intent, Camera_RequestCode);
        }

        #region 保存快递单号
        /// <summary>
        /// Rejects an empty box, then saves the tracking number for out_no in pda_outone.
        /// </summary>
        private void Btn_express_Click(object sender, EventArgs e)
        {

            if (txt_expressno.Text == "")
            {
                this.UIToast("快递单号不能为空");
                return;
            }
            Tools.HideKeyboard(this);
            // Tries an update first; zero affected rows means no row exists yet for this order, so
            // a new one is inserted instead.
            if (SqliteHelper.ExecuteNonQuery("update pda_outone set expressno=@expressno where out_no=@out_no", new string[] { "@expressno=" + txt_expressno.Text, "@out_no=" + out_no }) <= 0)
            {
                Sqlite_create_sql def_sql = new Sqlite_create_sql("pda_outone");
                def_sql.of_AddCol("out_no", out_no);
                // A row created here starts with totalnum 0, not the totalnum value passed in the
                // Intent.
                def_sql.of_AddCol("totalnum", 0);
                def_sql.of_AddCol("expressno", txt_expressno.Text);
                def_sql.of_execute();
            }
            this.UIToast("已保存");
        }
        #endregion

        #region 禁用返回键
        /// <summary>
        /// Returning false for Back stops the default action of finishing the activity; every other
        /// key goes to the base handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            //返回键的点击事件
            if (keyCode == Keycode.Back)
            {
                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }

        //点击返回键监听
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is dropped here before normal dispatch, so it does not reach OnKeyDown through
            // this path; only the title bar can close the screen.
            if (e.KeyCode == Keycode.Back)
            {
                return false;
            }
            return base.DispatchKeyEvent(e);
        }
        #region 快递单号框输入事件
        /// <summary>
        /// 快递单号输入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Txt_expressno_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // The clear icon is shown only while the box has text and is set to Gone, taking no
            // space, once it is empty.
            if (txt_expressno.Text != "")
            {
                //显示清空按钮
                this.UIVisibility(iv_pwdClear, Android.Views.ViewStates.Visible);
            }
            else
            {
                //隐藏清空按钮
                this.UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
            }
        }
        #endregion
        #endregion

        #region 获取调用摄像功能后返回过来的文件路径
        /// <summary>
        /// Handles results from the camera and the picker; any result other than Ok, such as a
        /// cancel, is ignored and nothing is added.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // 说明请求成功
            if (resultCode != Result.Ok)
            {
                return;
            }

            // For a camera shot, a media scan broadcast is sent so the new file shows up in the
            // device gallery.
            if (requestCode == Camera_RequestCode)
            {
                // 扫描指定的文件夹，使胶卷中可以看到最新的照片
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(CameraHelper._file);
                mediaScanIntent.SetData(contentUri);
                SendBroadcast(mediaScanIntent);

                ImageView imageView = null;
                // The next slot follows the current count: with two photos listed the new one goes
                // into image3, and with six listed it is refused.
                if (listFiles.Count == 0)
                {
                    imageView = image1;
                }
                else if (listFiles.Count == 1)
                {
                    imageView = image2;
                }
                else if (listFiles.Count == 2)
                {
                    imageView = image3;
                }
                else if (listFiles.Count == 3)
                {
                    imageView = image4;
                }
                else if (listFiles.Count == 4)
                {
                    imageView = image5;
                }
                else if (listFiles.Count == 5)
                {
                    imageView = image6;
                }
                else
                {
                    this.UIToast("最多只能选取6张", ToastLength.Long);
                    return;
                }
                // The path is added only after a free slot is found, so listFiles never holds more
                // than six entries from this handler.
                listFiles.Add(CameraHelper._file.Path);
                //拍完照，显示到对应的控件Image中
                var deviceHigth = this.Resources.DisplayMetrics.HeightPixels;
                // The slot's current pixel height is passed as the width argument and the screen
                // height as the height argument.
                var deviceWidth = imageView.Height;
                CameraHelper.bitmap = CameraHelper.LoadAndResizeBitmap(CameraHelper._file.Path, deviceWidth, deviceHigth);
                if (null != CameraHelper.bitmap)
                {
                    imageView.SetImageBitmap(CameraHelper.bitmap);
                    CameraHelper.bitmap = null;
                }
                // Requests a collection after decoding a full-size camera image.
                GC.Collect();
            }
            if (requestCode == PhotoGallery_RequestCode)
            {
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("file://" + GetPath(this.BaseContext, data.Data));
                    data.SetData(uri);
                }
                ImageView imageView = null;
                if (listFiles.Count == 0)
                {
                    imageView = image1;
                }
                else if (listFiles.Count == 1)
                {
                    imageView = image2;
                }
                else if (listFiles.Count == 2)
                {
                    imageView = image3;
                }
                else if (listFiles.Count == 3)
                {
                    imageView = image4;
                }
                else if (listFiles.Count == 4)
                {
                    imageView = image5;
                }
                else if (listFiles.Count == 5)
                {
                    imageView = image6;
                }
                else
                {
                    this.UIToast("最多只能选取6张", ToastLength.Long);
                    return;
                }
                // The resolved path is stored and also drawn straight into the slot through a file
                // Uri, without the resize step used for camera shots.
                listFiles.Add(GetPath(this.BaseContext, data.Data));
                //处理返回的file
                imageView.SetImageURI(Android.Net.Uri.FromFile(new Java.IO.File(GetPath(this.BaseContext, data.Data))));
            }
        }
        //获得文件路径
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            // Resolves a Uri to a local file path: document Uris by provider, then plain content
            // Uris through the _data column, then file Uris directly; anything else yields null.
            bool isKitKat = (int)Build.VERSION.SdkInt >= 19;
            if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // A docId such as primary:DCIM/a.jpg splits into the volume type primary and
                    // the relative path DCIM/a.jpg.
                    string[] split = docId.Split(':');
                    string type = split[0];
                    if ("primary".Equals(type.ToLower()))
                    {
                        // For primary storage the relative path is joined to the external storage
                        // root; any other volume falls through and returns null at the end.
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }
                else if (isDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    // An id like raw:/storage/emulated/0/Download/a.pdf already holds the path, so
                    // dropping the first four characters returns
                    // /storage/emulated/0/Download/a.pdf.
                    if (id.StartsWith("raw:"))
                    {
                        return id.Substring(4);
                    }
                    long numericId;
                    // An id that is not a number cannot be appended to the downloads content Uri,
                    // so the original Uri is queried instead.
                    if (!long.TryParse(id, out numericId))
                    {
                        return getDataColumn(context, uri, null, null);
                    }
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(
                            Android.Net.Uri.Parse("content://downloads/public_downloads"), numericId);
                    return getDataColumn(context, contentUri, null, null);
                }
                else if (isMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];
                    // A docId like image:37 picks the image store and selects _id 37; a type other
                    // than image, video or audio leaves contentUri null.
                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    string[] selectionArgs = new string[] {
                            split[1]
                       };
                    return getDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            else if ("content".Equals(uri.Scheme.ToLower()))
            {
                // Return the remote address
                if (isGooglePhotosUri(uri))
                {
                    // For a Google Photos content Uri the last path segment is returned instead of
                    // querying the provider.
                    return uri.LastPathSegment;
                }

                // Other content Uris are asked for their _data column directly.
                return getDataColumn(context, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme.ToLower()))
            {
                return uri.Path;
            }
            // Null is returned for any Uri no branch resolves, including non-primary external
            // storage documents.
            return null;
        }
        /**
        * Get the value of the data column for this Uri. This is useful for
        * MediaStore Uris, and other file-based ContentProviders.
        *
        * @param context       The context.
        * @param uri           The Uri to query.
        * @param selection     (Optional) Filter used in the query.
        * @param selectionArgs (Optional) Selection arguments used in the query.
        * @return The value of the _data column, which is typically a file path.
        */
        public static string getDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            // Reads the _data column of the first matching row; the cursor is closed in the
            // finally block even when the value is returned from inside the try.
            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                // A null cursor or an empty result skips the read and the method returns null.
                if (cursor != null && cursor.MoveToFirst())
                {
                    // Throws if the provider's result has no _data column, rather than returning a
                    // wrong index.
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                // Closing here also covers the early return above, so no cursor stays open after a
                // lookup.
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
            return null;
        }
        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is ExternalStorageProvider.
         */
        public static bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            // Each of these checks compares only the Uri authority with a fixed provider name, so
            // scheme and path play no part.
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
        #endregion
    }
}
