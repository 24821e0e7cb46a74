/*
 * Binds the activity's image table to grid cells, each with a thumbnail, a memo and a checkbox.
 * Tapping the image opens the file in a system viewer. Tapping the container toggles the checkbox,
 * and tapping the memo of a type "L" row calls GoodsPhotoActivity.ChangeMemo. Checkbox changes add
 * or remove the path in the static ChkImgList. Handlers are attached only when a cell is first
 * inflated and find their row through view.Tag, which is reset on every bind, so a reused cell
 * acts on its current row. A shared clickDate ignores taps within 200 ms of the previous handled
 * one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.Net;

using baseclass;


namespace erp.print
{
    public class GoodsPhotoAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// The same DataTable the activity edits; the activity creates a new adapter after each
        /// change.
        /// </summary>
        DataTable Items;
        Context context;
        Activity activity;

        /// <summary>
        /// Time of the last handled tap, shared by every handler in every cell.
        /// </summary>
        DateTime clickDate;
        public GoodsPhotoAdapter(Activity activity, DataTable as_table)
        {
            context = activity;
            this.activity = activity;
            Items = as_table;
        }

        public override int Count
        {
            get { return Items.Rows.Count; }
        }

        public override DataTable this[int position]
        {
            // Every position returns the whole table, the owner of the row.
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // No Java item objects are provided; GetView reads rows from Items directly.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;

            // A new cell is inflated only when no recycled view is offered.
            if (convertView == null)
            {
                LayoutInflater inflater = LayoutInflater.From(context);
                view = inflater.Inflate(Resource.Layout.goodsphoto_child, null);
            }
            else
            {
                view = convertView;
            }

            var img_image = view.FindViewById<ImageView>(Resource.Id.img_image);
            var lly = view.FindViewById<LinearLayout>(Resource.Id.lly_container);
            var chk_checked = view.FindViewById<CheckBox>(Resource.Id.chk_check);
            var tv_memo = view.FindViewById<TextView>(Resource.Id.tv_memo);

            var ls_filename = Items.Rows[position]["filename"].ToString();
            var memo = Items.Rows[position]["memo"].ToString();
            var goocode = Items.Rows[position]["goo_code"].ToString();
            var ls_type = Items.Rows[position]["type"].ToString();

            tv_memo.Text= memo;
            // A thumbnail is set only when the file exists locally. Tag stores the file's path on
            // the image view.
            if (System.IO.File.Exists(ls_filename))
            {
                var th = new System.Threading.Thread(new ThreadStart(() =>
                {
                    activity.RunOnUiThread(new Java.Lang.Runnable(() => {
                        img_image.SetImageBitmap(getImageThumbnail(ls_filename, 110, 110));
                        img_image.Tag = new Java.Lang.String(ls_filename);
                    }));
                }));
                th.Start();
            }
            if (!string.IsNullOrEmpty(ls_type))
            {
                tv_memo.SetTextColor(Android.Graphics.Color.Red);
            }
            // Refreshed on every bind, so handlers attached at inflation read the row currently
            // shown.
            view.Tag = position;
            if (convertView == null)
            {
            view.Click += (a, b) =>
            {
                // Taps within 200 ms of the last handled one are dropped.
                if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                {
                    return;
                }
                clickDate = System.DateTime.Now;
                var filename = Items.Rows[(int)view.Tag]["filename"].ToString();
                if (!System.IO.File.Exists(filename))
                {
                    Android.Widget.Toast.MakeText(context, "图片不存在,可能已被删除,请点击右上角菜单选择重新下载", Android.Widget.ToastLength.Short).Show();
                    return;
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    //调用系统方法打开图片
                    try
                    {
                        Java.IO.File img_file = new Java.IO.File(filename);
                        Android.Net.Uri img_uri = Android.Support.V4.Content.FileProvider.GetUriForFile(context, "com.erp.lansatia", img_file);
                        Intent intent = new Intent(Intent.ActionView);
                        //添加这一句表示对目标应用临时授权该Uri所代表的文件  
                        intent.SetFlags(ActivityFlags.NewTask);
                        intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                        intent.SetDataAndType(img_uri, "image/*");
                        context.StartActivity(intent);
                    }
                    catch (System.Exception e)
                    {
                        Android.Widget.Toast.MakeText(context, string.Format("无法打开图片:{0}", e.Message), Android.Widget.ToastLength.Short).Show();
                        return;
                    }

                }
                else
                {
                    Java.IO.File file = new Java.IO.File(filename);
                    Intent intent = new Intent();
                    intent.SetAction(Intent.ActionView);
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                    intent.SetDataAndType(Android.Net.Uri.FromFile(file), "image/*");
                    context.StartActivity(intent);
                }
            };
            lly.Click += (a, b) =>
            {
                if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                {
                    return;
                }
                // PerformClick raises CheckedChange at once, while clickDate still holds its old
                // value, so that handler is not blocked by this tap. clickDate is updated only
                // afterwards.
                chk_checked.PerformClick();
                clickDate = System.DateTime.Now;
            };

            tv_memo.Click += (a, b) =>
            {
                if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                {
                    return;
                }
                clickDate = System.DateTime.Now;
                // Only photos added in this session can have their memo changed.
                if (Items.Rows[(int)view.Tag]["type"].ToString() == "L")
                {
                    ((GoodsPhotoActivity)context).ChangeMemo((int)view.Tag);
                }
            };

            ///选中
            chk_checked.CheckedChange += (a, b) =>
            {
                // Uses the same 200 ms window, so a change inside it does not update ChkImgList.
                if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                {
                    return;
                }
                clickDate = System.DateTime.Now;
                if (GoodsPhotoActivity.ChkImgList == null)
                {
                    GoodsPhotoActivity.ChkImgList = new List<string>();
                }
                if (chk_checked.Checked)
                {
                    GoodsPhotoActivity.ChkImgList.Add(Items.Rows[(int)view.Tag]["filename"].ToString());
                }
                else
                {
                    // List.Remove drops only the first matching path.
                    GoodsPhotoActivity.ChkImgList.Remove(Items.Rows[(int)view.Tag]["filename"].ToString());
                }

            };
            }
            view.SetPadding(2, 4, 2, 8);

            return view;
        }


        /// <summary>
        /// Decodes a file into an exactly width-by-height thumbnail. Bounds are read first without
        /// pixels, and the sample size is the smaller of the width and height ratios. For example,
        /// 4000x3000 at 110x110 gives 36 and 27, so 27 is used and both sides stay at least 110
        /// before cropping; the decoder may round it down to a power of two.
        /// </summary>
        private Bitmap getImageThumbnail(String imagePath, int width, int height)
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

            // An image smaller than the target gives a ratio of 0, so it is decoded at full size.
            if (be <= 0)
            {
                be = 1;
            }
            options.InSampleSize = be;

            // 重新读入图片，读取缩放后的bitmap，注意这次要把 options.InJustDecodeBounds 设为 false
            bitmap = BitmapFactory.DecodeFile(imagePath, options);
            // 利用ThumbnailUtils来创建缩略图，这里要指定要缩放的bitmap
            bitmap = ThumbnailUtils.ExtractThumbnail(bitmap, width, height, ThumnailExtractOptions.RecycleInput);

            // ExtractThumbnail center-crops to the target size and recycles the intermediate
            // bitmap.
            return bitmap;
        }
    }
}
