using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Huawei.Agconnect.Config;

namespace erp.print
{
    /// <summary>
    /// A content provider is created during application start-up, before activities, which lets
    /// OnCreate load the AGConnect configuration early. InitOrder sets its order among other
    /// providers.
    /// </summary>
    [ContentProvider(new[] { "com.erp.webapp.XamarinCustomProvider" }, InitOrder = 99)]
    internal class HmsProvider : ContentProvider
    {
        //數據刪除
        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            throw new NotSupportedException();
        }

        public override string GetType(Android.Net.Uri uri)
        {
            throw new NotSupportedException();
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            throw new NotSupportedException();
        }

        // The provider exists only for this start-up hook; every data method throws
        // NotSupportedException.
        public override bool OnCreate()
        {
            AGConnectServicesConfig config = AGConnectServicesConfig.FromContext(this.Context);
            config.OverlayWith(new HmsLazyInputStream(this.Context));
            return false;
        }

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            throw new NotSupportedException();
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            throw new NotSupportedException();
        }
    }
}
