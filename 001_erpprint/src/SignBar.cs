/*
 * Drives a signature overlay on an activity. Load sizes the drawing view from a field description.
 * Its buttons turn the drawing into a base64 JPEG data URI and push it into the page in the
 * activity's WebView through JavaScript. The constructor looks up all views once, so the
 * activity's layout must already contain them.
 */
using System;
using System.Collections;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Util;
using Java.Lang;
using Bitmap = Android.Graphics.Bitmap;
using Paint = Android.Graphics.Paint;
using Rect = Android.Graphics.Rect;
using Object = Java.Lang.Object;
using Animation = Android.Views.Animations.Animation;

namespace erp.print
{
	class SignBar
	{
		private LinearLayout sign_mask;
		private DrawView drawView;
		private Button btn_save;
		private Button btn_clear;
		private Button sign_del;
		private Button sign_cancel;


		private int width;
		private int height;
		private string id;
		private string base64 = "";
		private Activity activity;
		public SignBar(Activity activity)
		{
			this.activity = activity;
			init();
		}

		public string GetBase64
		{
			get
			{
				return base64;
			}
		}

		private void init()
		{
			sign_mask = (LinearLayout)activity.FindViewById(Resource.Id.sign_mask);
			drawView = (DrawView)activity.FindViewById(Resource.Id.drawView);
			btn_save = (Button)activity.FindViewById(Resource.Id.btn_save);
			btn_clear = (Button)activity.FindViewById(Resource.Id.btn_clear);
			sign_del = (Button)activity.FindViewById(Resource.Id.sign_del);
			sign_cancel = (Button)activity.FindViewById(Resource.Id.sign_cancel);
		}

		public void Load(Hashtable hashtable)
		{
			// Each of id, width, height, text, align and zoom must be present, because a missing
			// key makes ToString throw; width, height and zoom must parse as integers.
			id = hashtable["id"].ToString();
			width = int.Parse(hashtable["width"].ToString());
			height = int.Parse(hashtable["height"].ToString());
			string text1 = hashtable["text"].ToString();
			string align = hashtable["align"].ToString();
			int zoom = int.Parse(hashtable["zoom"].ToString());
			sign_mask.Visibility = ViewStates.Visible;
			drawView.Clear();
			ViewGroup.LayoutParams LL = drawView.LayoutParameters;
			DisplayMetrics mDisplayMetrics = new DisplayMetrics();
			//获取屏幕密度
			//DisplayMetrics 是显示效果的一个类，这个类中定义了我们翻看一个界面需要的全部信息，其中有这么几个字段（public前缀就不写了如下）：
			//density：屏幕密度（像素比例：0.75 / 1.0 / 1.5）
			//densityDpi：屏幕密度（像素比例：120 / 160 / 240）
			//height：屏幕高度（像素）
			//heightPixels ：屏幕高度（像素））
			//scaledDensity ：屏幕密度（像素比例：0.75/ 1 / 1.5），这个参数是系统实际字体大小的密度，详见p28（字体的scale），一般缺省为density,可以由用户通过AccessibilitySettings自行设置。
			//width：屏幕宽度（像素）
			//widthPixels ：屏幕宽度（像素）
			//xdpi ：屏幕的物理宽度上每一英寸上像素的数量
			//ydpi ：屏幕的物理高度上每一英寸上像素的数量

			activity.WindowManager.DefaultDisplay.GetMetrics(mDisplayMetrics);

			int mWidthPixels = mDisplayMetrics.WidthPixels;
			int mHeightPixels = mDisplayMetrics.HeightPixels;
			float density = mDisplayMetrics.Density;
			DisplayMetricsDensity dpi = mDisplayMetrics.DensityDpi;
			// Signature-only fields are doubled when the doubled size fits, then zoom multiplies,
			// screen size minus 40 px caps, and 540 x 180 floors. The floor comes last, so it wins
			// on small screens. Example: 200 x 60 on a 1080-px-wide screen becomes 400 x 120, then
			// 540 x 180.
			int w = Tools.dp2px(activity, width);
			int h = Tools.dp2px(activity, height);

			//按默认的dp显示出来太小，认为点的是手机像素，而不是电脑像素
			if (text1 == "" && w * 2 < mWidthPixels && h * 2 < mHeightPixels)
			{
				w = w * 2;
				h = h * 2;
			}

			if (zoom != 1)
			{
				w = w * zoom;
				h = h * zoom;
			}
			if (w + 40 > mWidthPixels)
			{
				w = mWidthPixels - 40;
			}
			if (h + 40 > mHeightPixels)
			{
				h = mHeightPixels - 40;
			}

			if (w < 540)
			{
				w = 540;
			}

			if (h < 180)
			{
				h = 180;
			}

			if (text1 != "")
			{
				// With a caption, the view grows to fit the text measured at 50 px times zoom,
				// plus 50 px of width and 20 px of height as padding.
				Rect rect = new Rect();
				Paint mDrawPaint = new Paint();
				mDrawPaint.TextSize = 50 * zoom;//设置字体大小
				mDrawPaint.Color = Color.Black;
				//设置“画笔的风格”（空心or实心）
				mDrawPaint.SetStyle(Paint.Style.Fill);
				mDrawPaint.GetTextBounds(text1.ToString(), 0, text1.ToString().Length, rect);////当前文本的长宽
				int textWidth = rect.Width();//文本的宽
				int textHeight = rect.Height();//文本的高

				if (w < textWidth + 50)
				{
					w = textWidth + 50;
				}

				if (h < textHeight + 20)
				{
					h = textHeight + 20;
				}

			}

			LL.Width = w;
			LL.Height = h;
			drawView.LayoutParameters = LL;
			drawView.DrawText(text1, hashtable);

			btn_save.Click += (object o, EventArgs e) =>
			{
				Bitmap bitmap1 = drawView.SaveBitmap();

				// Scales to twice the field's original width and height, not to the on-screen
				// size, then compresses as JPEG at quality 20 of 100.
				Bitmap PhotoBitmap = Bitmap.CreateScaledBitmap(bitmap1, width * 2, height * 2, true);

				MemoryStream aStream = new MemoryStream();
				PhotoBitmap.Compress(Bitmap.CompressFormat.Jpeg, 20, aStream);
				byte[] datatest = aStream.ToArray();
				string baseStr = Android.Util.Base64.EncodeToString(datatest, Base64Flags.Default);

				baseStr = "data:image/png;base64," + baseStr;
				base64 = baseStr;
				Save();
			};
			btn_clear.Click += (object o, EventArgs e) =>
			{
				drawView.Clear();
			};
			// Delete pushes an empty image to the page, clearing the field's background; Clear
			// only wipes the canvas and keeps the last saved image.
			sign_del.Click += (object o, EventArgs e) =>
			{
				base64 = "";
				drawView.Clear();
				Save();
			};
			sign_cancel.Click += (object o, EventArgs e) =>
			{
				sign_mask.Visibility = ViewStates.Gone;

			};
			// Even an empty listener makes the mask clickable, so taps on it do not reach the
			// views beneath.
			sign_mask.Click += (object o, EventArgs e) =>
			{
			};

		}

		private void Save()
		{
			WebView webView = activity.FindViewById<WebView>(Resource.Id.webView);
			// Sets the image as the CSS background of the element with this id, calls the page's
			// setSign with the id and empties the element's text, so the loaded page needs jQuery
			// and setSign.
			webView.LoadUrl("javascript:$(\"#" + id + "\").css(\"background-image\",\"url('" + base64 + "')\");setSign('" + id + "');$(\"#" + id + "\").text('')");
			sign_mask.Visibility = ViewStates.Gone;
		}

		/*
		将Bitmap原图根据缩放比例缩放生成新的对象
		origin:原图Bitmap
		ratio:缩放比例
		*/
		private Bitmap scaleBitmap(Bitmap origin, float ratio)
		{
			if (origin == null)
			{
				return null;
			}
			int width = origin.Width;
			int height = origin.Height;
			Matrix matrix = new Matrix();
			matrix.PreScale(ratio, ratio);
			Bitmap newBM = Bitmap.CreateBitmap(origin, 0, 0, width, height, matrix, false);
			// CreateBitmap can return the source itself when nothing changes, and only a distinct
			// result lets the source be recycled. Example: ratio 0.5 on 400 x 200 gives 200 x 100.
			if (newBM.Equals(origin))
			{
				return newBM;
			}
			origin.Recycle();

			return newBM;
		}
		/*
		重载方法，缩放原图Bitmap到执行宽度和高度
		origin:原图Bitmap
		newWidth:新图宽度
		newHeight:新图高度
		*/
		private Bitmap scaleBitmap(Bitmap origin, int newWidth, int newHeight)
		{
			if (origin == null)
			{
				return null;
			}
			int height = origin.Height;
			int width = origin.Width;
			// Computes a separate factor for each axis, so 400 x 200 scaled to 200 x 50 gives 0.5
			// and 0.25. The source is recycled afterwards, so callers must not use it again.
			float scaleWidth = ((float)newWidth) / width;
			float scaleHeight = ((float)newHeight) / height;
			Matrix matrix = new Matrix();
			matrix.PostScale(scaleWidth, scaleHeight);
			Bitmap newBM = Bitmap.CreateBitmap(origin, 0, 0, width, height, matrix, true);
			if (!origin.IsRecycled)
			{
				origin.Recycle();
			}
			return newBM;
		}

	}
}
