using System;
using Android.Content;
using Huawei.Agconnect.Config;
using Java.IO;

namespace erp.print
{
    internal class HmsLazyInputStream : LazyInputStream
    {
        public HmsLazyInputStream(Context context) : base(context)
        {
        }

        /// <summary>
        /// Supplies agconnect-services.json from the app assets. Any failure to open it yields null
        /// instead of an exception.
        /// </summary>
        public override System.IO.Stream Get(Context context)
        {
            try
            {
                var tt= context.Assets.Open("agconnect-services.json");
                return tt;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
