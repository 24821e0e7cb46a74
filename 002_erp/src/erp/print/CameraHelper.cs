/*
 * Holds static camera-related state and helpers: a pictures folder under the public DCIM
 * directory, and a loader that decodes an image file at reduced size. The static _file, _dir and
 * bitmap fields are shared across the whole process, so any callers that set them see each other's
 * values.
 */
using System;
using Android.App;
using Android.OS;
using Android.Graphics;
using Android.Content;
using Android.Media;
using Java.IO;

namespace erp.print
{
    class CameraHelper
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;

        /// <summary>
        /// Sets _dir, which must happen before any code that reads it. Mkdirs also creates missing
        /// parent folders when the folder is absent.
        /// </summary>
        public static void CreateDirectoryForPictures()
        {
            _dir = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim), "gardalin");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }
        public static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk

            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
            Android.Graphics.BitmapFactory.DecodeFile(fileName, options);

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            // Scales only when a side exceeds the target. For example, a 4000x3000 file with a
            // target of 800x600 takes the width-greater branch and gets an inSampleSize of 3000 /
            // 600 = 5.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }
    }
}
