using Android.Graphics;

using Java.IO;

namespace erp.print
{
    /// <summary>
    /// Static state shared by the camera screens: the picture folder, the current picture file and
    /// the last bitmap taken.
    /// </summary>
    class CameraHelper
    {
        public static File _file;
        //文件的跟目录
        public static File _dir;
        //拍照后返回的图片
        public static Bitmap bitmap;


        //创建文件目录
        public static void CreateDirectoryForPictures()
        {
            // Pictures go in a GYERP folder under the public DCIM directory. Mkdirs also creates
            // any missing parent folders.
            _dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryDcim), "GYERP");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        //压缩图片
        public static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            // Sampling only ever shrinks the image. A file within both limits decodes at full
            // size. With integer division, a 4000x3000 file and 800x600 requested gives 3000/600 =
            // 5.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            // Must be reset, or the second decode again reads only the bounds and returns no
            // bitmap.
            options.InJustDecodeBounds = false;

            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }
    }



}
