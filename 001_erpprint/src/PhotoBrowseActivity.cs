/*
 * Shows product photos from a local folder in a grid, with a full-screen preview, and offers a
 * button that fetches a file over FTP. OnCreate reads the product extras, collects image paths
 * with GetFolderAllFileName, pairs up to five of them with fixed captions in AdapterList and binds
 * that list through PhotoBrowseAdapter. Tapping a cell calls of_showImg, which decodes a
 * screen-sized thumbnail into an overlay; tapping the overlay hides it again. The download runs on
 * a worker thread and reports through of_showLayer, which switches to the UI thread itself, so it
 * can be called from any thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace erp.print
{
    [Activity(Label = "查看产品图片")]
    public class PhotoBrowseActivity : BaseActivity
    {
        /// <summary>
        /// Read from the launching intent, with a missing extra becoming "". goo_name is shown as
        /// the header text.
        /// </summary>
        private string goo_code, goo_name;

        /// <summary>
        /// The adapter and Gv_img_ItemClick share this list, so a grid position indexes the same
        /// PhotoData in both.
        /// </summary>
        List<PhotoData> AdapterList;
        /// <summary>
        /// Appended to by every GetFolderAllFileName call and never cleared, so a second call also
        /// returns the earlier paths.
        /// </summary>
        public ArrayList list_img;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PhotoBrowse);

            goo_code = this.Intent.GetStringExtra("goo_code") ?? "";
            goo_name = this.Intent.GetStringExtra("goo_name") ?? "";

            GridView gv_img = FindViewById<GridView>(Resource.Id.gv_img);
            Button btn_getphotos = FindViewById<Button>(Resource.Id.btn_getphotos);
            TextView txt_msg = FindViewById<TextView>(Resource.Id.txt_msg);
            txt_msg.Text = goo_name;

            // Connect, change directory, check the size and download, in that order. Each failed
            // step hides the loading layer, shows an alert and stops the thread.
            btn_getphotos.Click += (object a, EventArgs b) =>
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    of_showLayer(true,"正在连接文件服务器，请稍后...");
                    string ls_path = "/2019-07-03/testuser/";
                    FTPClient _ftp = new FTPClient("files.example", "/", "FTP_USER", "FTP_PASSWORD", 21);

                    if (!_ftp.Connect())
                    {
                        of_showLayer(false);
                        BaseActivity.ShowAlter(this, "文件服务器连接失败", "提示：");
                        return;
                    }

                    if (!_ftp.ChDir(ls_path))
                    {
                        of_showLayer(false);
                        BaseActivity.ShowAlter(this, "下载失败,指定目录不存在", "提示：");
                        return;
                    }

                 
                    _ftp.ChDir(ls_path);
                    int i=1;
                    string ls_remote = "20180502.png";
                    of_showLayer(true,string.Format("开始下载第{0}张照片，请稍后...",i));
                    // A size of zero or less is treated as "file does not exist", which also
                    // covers an empty file.
                    if (_ftp.GetFileSize(ls_remote) <= 0)
                    {
                        of_showLayer(false);
                        BaseActivity.ShowAlter(this, "下载失败,指定文件不存在", "提示：");
                        return;
                    }
                    // Progress is reported through FTPProgress. On failure the layer is shown
                    // again with a failure message and stays visible.
                    if (!_ftp.DownLoad("/sdcard/erp/stor/", ls_remote, ls_remote, FTPProgress))
                    {
                        of_showLayer(false);
                        of_showLayer(true, string.Format("第{0}张照片下载失败", i));
                        return;
                    }
                    i++;

                    _ftp.DisConnect();
                    of_showLayer(false);
                    BaseActivity.ShowAlter(this, "照片下载成功!", "提示：");
                    return;

                })).Start();
            };

            //获取文件夹里的图片
            string ls_img = "/sdcard/erp/stor/goodsimg/";
           
              string[]  files_dir = new string[] { };

            // The last argument is the list of accepted extensions, matched by substring in
            // GetFolderAllFileName.
            files_dir = GetFolderAllFileName(ls_img + "/001/", ".jpg.jpeg.png.bmp.gif");


            AdapterList = new List<PhotoData>();

            // Captions are assigned by position in the returned array. At most five files get
            // entries, and any further files are not shown.
            if (files_dir.Length > 0)
            {
                AdapterList.Add(new PhotoData() { filename = files_dir[0], memo = "产品正面,整体外观图片" });
            }
            if (files_dir.Length > 1)
            {
                AdapterList.Add(new PhotoData() { filename = files_dir[1], memo = "产品背面" });
            }
            if (files_dir.Length > 2)
            {
                AdapterList.Add(new PhotoData() { filename = files_dir[2], memo = "产品整体图" });
            }
            if (files_dir.Length > 3)
            {
                AdapterList.Add(new PhotoData() { filename = files_dir[3], memo = "产品底部" });
            }
            if (files_dir.Length > 4)
            {
                AdapterList.Add(new PhotoData() { filename = files_dir[4], memo = "详情图片" });
            }


            PhotoBrowseAdapter PhotoBrowseAdapter = new PhotoBrowseAdapter(this, AdapterList);
            gv_img.Adapter = PhotoBrowseAdapter;
            gv_img.ItemClick += Gv_img_ItemClick;
        }

        private void Gv_img_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes AdapterList directly, matching the order the adapter displays.
            of_showImg(true, AdapterList[e.Position].filename, AdapterList[e.Position].memo);
        }

        private void FTPProgress(int ai_Percent, FTPClient ftp)
        {
            // The value is divided by 10 and shown with one decimal, e.g. 456 is shown as "45.6%".
            of_showLayer(true, string.Format("已下载{0}%", (ai_Percent/new decimal(10)).ToString("0.0")));
        }

        /// <summary>
        /// Shows and hides the loading layer, then opens a dialog that cannot be dismissed by
        /// tapping outside, reporting index as the number of downloaded photos.
        /// </summary>
        private void of_DownloadImg()
        {
            of_showLayer(true,"准备下载,请稍后...");

             int index = 0;

            of_showLayer(false);

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("提示：");
            builder.SetMessage(index.ToString()+"张照片已下载成功");
            builder.SetPositiveButton("确定", (a, b) =>
            {
                return;
            });
            builder.SetCancelable(false);
            UIBuilderShow(this, builder);


        }

        /// <summary>
        /// 获取指定文件夹及其下一级子文件夹中所有图片文件的路径
        /// </summary>
        /// <param name="dir">文件夹路径</param>
        public string[] GetFolderAllFileName(string dir,string bingType= ".jpg.jpeg.png.bmp.gif")
        {
            // Created lazily on the first call; later calls keep adding to the same list.
            if (list_img == null)
            {
                list_img = new ArrayList();
            }
            //文件夹不存在或读取出错时不执行取值操作
            try
            {
                // Lists the files and subfolders directly inside dir. Files are tested directly,
                // and each subfolder is scanned one level down only. Any exception, such as a
                // missing folder, ends the scan and returns the paths gathered so far.
                foreach (string item in Directory.GetFileSystemEntries(dir))
                {
                    var strName = " ";
                    if (System.IO.File.Exists(item))//如果item是文件
                    {
                        // Clears the read-only attribute on disk for every file it visits, whether
                        // or not the file is an image.
                        FileInfo fileInfo = new FileInfo(item);
                        //判断文件是否是只读的 
                        if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        {
                            //设置文件的属性
                            fileInfo.Attributes = FileAttributes.Normal;
                        }
                        // Takes the extension from the last dot, lowercased, and accepts it when
                        // it occurs anywhere in bingType, e.g. ".PNG" becomes ".png", which is
                        // found in the default list.
                        strName = item.Substring(item.LastIndexOf('.')).ToLower();
                        if (bingType.IndexOf(strName) != -1)
                        {
                            list_img.Add(item);
                        }
                    }
                    else//如果是文件夹,读取它里面的文件
                    {

                        DirectoryInfo theFolder = new DirectoryInfo(item);                       
                        if (theFolder.GetFiles().Length > 0)
                        {
                            strName = " ";

                            foreach (FileInfo NextFile in theFolder.GetFiles())
                            {
                                strName = NextFile.Name.Substring(NextFile.Name.LastIndexOf('.')).ToLower();
                                if (bingType.IndexOf(strName) != -1)
                                {
                                    // Builds the full path from the file's folder and name.
                                    list_img.Add(NextFile.DirectoryName + "/" + NextFile.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch  //处理异常
            {
            }
            // Converts the untyped list into a string array.
            return (string[])list_img.ToArray(typeof(string));
        }


        /// <summary>
        /// Decodes in two passes. The first reads only the dimensions, then a sample size is picked
        /// from the smaller of the integer width and height ratios, and ExtractThumbnail scales and
        /// crops to exactly width by height, recycling the intermediate bitmap.
        /// </summary>
        private Android.Graphics.Bitmap getImageThumbnail(string imagePath, int width, int height)
        {
            Bitmap bitmap = null;
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;

            // 获取这个图片的宽和高，注意此处的bitmap为null
            bitmap = BitmapFactory.DecodeFile(imagePath, options);
            options.InJustDecodeBounds = false; // 设为 false
                                                // 计算缩放比

            int h = options.OutHeight;
            int w = options.OutWidth;
            // Integer division, e.g. a 2000x4000 image for a 500x500 target gives ratios 4 and 8,
            // so the sample size is 4.
            int beWidth = w / width;
            int beHeight = h / height;

            int be = 1;
            if (beWidth < beHeight)
            {
                be = beWidth;
            }
            else
            {
                be = beHeight;
            }
            // A ratio of 0 means the image is smaller than the target in that dimension; sampling
            // is clamped to 1, meaning no reduction.
            if (be <= 0)
            {
                be = 1;
            }
            options.InSampleSize = be;

            // 重新读入图片，注意这次要把 options.inJustDecodeBounds 设为 false 哦
            bitmap = BitmapFactory.DecodeFile(imagePath, options);
            // 利用 ThumbnailUtils 来创建缩略图，这里要指定要缩放哪个 Bitmap 对象
            bitmap = Android.Media.ThumbnailUtils.ExtractThumbnail(bitmap, width, height, Android.Media.ThumnailExtractOptions.RecycleInput);

            return bitmap;
        }


        //显示或隐层加载框
        private void of_showLayer(bool ab_show)
        {
            of_showLayer(ab_show, "");
        }
        //显示或隐层加载框
        private void of_showLayer(bool ab_show, string as_msg)
        {
            // The views are looked up on every call.
            LinearLayout lly_layer = FindViewById<LinearLayout>(Resource.Id.llayout_load);
            TextView txt_layer = FindViewById<TextView>(Resource.Id.txt_load_message);


            // With a click handler attached, the overlay takes taps itself so the views beneath it
            // don't react while it is visible.
            lly_layer.Click += (object a, EventArgs b) =>
            {
                return;
            };


            // Both branches post to the UI thread, so the download thread can call this directly.
            if (ab_show)
            {
                RunOnUiThread(() =>
                {
                    txt_layer.Text = as_msg;
                    this.UIVisibility(lly_layer, ViewStates.Visible);

                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    txt_layer.Text = as_msg;
                    this.UIVisibility(lly_layer, ViewStates.Gone);
                });
            }
        }

        private void Lly_img_Click(object a, EventArgs b)
        {
            this.of_showImg(false, "", "");
        }

        private void of_showImg(bool ab_show, string as_msg = "", string memo = "")
        {
            LinearLayout lly_layer = FindViewById<LinearLayout>(Resource.Id.llayout_img);
            ImageView img_layer = FindViewById<ImageView>(Resource.Id.img_img);
            TextView txt_layer = FindViewById<TextView>(Resource.Id.txt_img_memo);


            // Removing before adding keeps exactly one handler attached however often this method
            // runs.
            lly_layer.Click -= Lly_img_Click;
            lly_layer.Click += Lly_img_Click;


            if (ab_show)
            {
                RunOnUiThread(() =>
                {
                    DisplayMetrics dm = new DisplayMetrics();
                    WindowManager.DefaultDisplay.GetMetrics(dm);

                    // The target is the full screen size minus 10 pixels in each direction.
                    int wdpi = dm.WidthPixels - 10;
                    int hdpi = dm.HeightPixels - 10;


                    // Decoding happens inside the UI-thread callback.
                    img_layer.SetImageBitmap(getImageThumbnail(as_msg, wdpi, hdpi));

                    txt_layer.Text = memo;
                    this.UIVisibility(lly_layer, ViewStates.Visible);
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    this.UIVisibility(lly_layer, ViewStates.Gone);
                });
            }
        }




        /// <summary>
        /// Binds the PhotoData list to grid cells. GetItem returns null, so callers read items from
        /// the list itself, as Gv_img_ItemClick does through AdapterList.
        /// </summary>
        public class PhotoBrowseAdapter : BaseAdapter
        {
            readonly List<PhotoData> list;
            readonly Context context;
            readonly Activity activity;

            public PhotoBrowseAdapter(Activity activity, List<PhotoData> as_list)
            {
                this.context = activity;
                this.activity = activity;
                this.list = as_list;
            }

            public override int Count
            {
                get
                {
                    return list.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {

                LayoutInflater inflater = LayoutInflater.From(context);
                View view = null;

                // Reuses a recycled cell when one is given and only inflates a new layout
                // otherwise.
                view = convertView ?? inflater.Inflate(Resource.Layout.PhotoBrowse_item, null);
                ImageView img = view.FindViewById<ImageView>(Resource.Id.img);
                TextView txt = view.FindViewById<TextView>(Resource.Id.txt);


                var _strTitle = list[position].memo;
                // Captions longer than 7 characters are cut to 7 plus "...", e.g. "产品正面,整体外观图片"
                // becomes "产品正面,整体...".
                if (_strTitle.Length > 7)
                {
                    _strTitle = _strTitle.Substring(0, 7) + "...";
                }



                // 设置Bitmap数据，这里第二参数是要显示的大小，可以自己设定实现适应
                img.SetImageBitmap(CameraHelper.LoadAndResizeBitmap(list[position].filename, 110, 110));
                txt.Text = _strTitle;
                view.SetPadding(2, 4, 2, 8);

                return view;
            }


            /// <summary>
            /// Decodes the whole file through a stream at full resolution, without any sampling.
            /// </summary>
            public static Android.Graphics.Bitmap getLoacalBitmap(string filename)
            {
                try
                {
                    FileStream fis = new FileStream(filename, FileMode.Open);
                    return Android.Graphics.BitmapFactory.DecodeStream(fis);//把流转化为Bitmap图片        

                }
                catch (Java.IO.FileNotFoundException e)
                {
                    e.PrintStackTrace();
                    return null;
                }
            }
            #region 获取缩略图
            /// <summary>
            /// Same two-pass sampling and cropping as the activity's getImageThumbnail; the cells
            /// themselves load images through CameraHelper.LoadAndResizeBitmap.
            /// </summary>
            private Android.Graphics.Bitmap getImageThumbnail(string imagePath, int width, int height)
            {
                Bitmap bitmap = null;
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;

                // 获取这个图片的宽和高，注意此处的bitmap为null
                bitmap = BitmapFactory.DecodeFile(imagePath, options);
                options.InJustDecodeBounds = false; // 设为 false
                                                    // 计算缩放比

                int h = options.OutHeight;
                int w = options.OutWidth;
                int beWidth = w / width;
                int beHeight = h / height;

                int be = 1;
                if (beWidth < beHeight)
                {
                    be = beWidth;
                }
                else
                {
                    be = beHeight;
                }
                if (be <= 0)
                {
                    be = 1;
                }
                options.InSampleSize = be;

                // 重新读入图片，注意这次要把 options.inJustDecodeBounds 设为 false 哦
                bitmap = BitmapFactory.DecodeFile(imagePath, options);
                // 利用 ThumbnailUtils 来创建缩略图，这里要指定要缩放哪个 Bitmap 对象
                bitmap = Android.Media.ThumbnailUtils.ExtractThumbnail(bitmap, width, height, Android.Media.ThumnailExtractOptions.RecycleInput);

                return bitmap;
            }

            #endregion

        }
        /// <summary>
        /// Pairs an image path with its caption; being a struct, the list stores copies of each
        /// value.
        /// </summary>
        public struct PhotoData
        {
            public string filename;
            public string memo;
        }
    }

}
