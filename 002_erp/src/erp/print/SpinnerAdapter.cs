/*
 * Feeds a spinner from a fixed string array and shows both the closed selection and each drop-down
 * row as a built-in one-line text item in black 17 dip text. The base adapter gets the same array
 * and reports the item count, while both view methods read the text from the stored array by
 * position.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace erp.print
{
    public class SpinnerAdapter : ArrayAdapter<string>
    {
        /// <summary>
        /// Only used to get a layout inflater when no recycled row is offered.
        /// </summary>
        private Context mContext;
        private string[] mStringArray;

        public SpinnerAdapter(Context context, string[] stringArray) : base(context, Android.Resource.Layout.SimpleSpinnerItem, stringArray)
        {
            mContext = context;
            mStringArray = stringArray;
        }

        //下拉框样式
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // A null convertView means nothing can be reused, so a row is inflated; otherwise the
            // old row is restyled in place.
            if (convertView == null)
            {
                LayoutInflater mInflater = LayoutInflater.From(mContext);
                convertView = mInflater.Inflate(Android.Resource.Layout.SimpleSpinnerDropDownItem, parent, false);
            }
            // Text1 is the text view's id in both built-in layouts.
            TextView tv = (TextView)convertView.FindViewById(Android.Resource.Id.Text1);
            tv.SetText(mStringArray[position], TextView.BufferType.Normal);
            tv.SetTextSize(ComplexUnitType.Dip, 17);
            tv.SetTextColor(Color.ParseColor("#000000"));
            return convertView;
        }

        //正常样式
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Same reuse rule as the drop-down rows, but with the item layout used for the closed
            // spinner.
            if (convertView == null)
            {
                LayoutInflater mInflater = LayoutInflater.From(mContext);
                convertView = mInflater.Inflate(Android.Resource.Layout.SimpleSpinnerItem, parent, false);
            }
            TextView tv = (TextView)convertView.FindViewById(Android.Resource.Id.Text1);
            tv.SetText(mStringArray[position], TextView.BufferType.Normal);
            tv.SetTextSize(ComplexUnitType.Dip, 17);
            tv.SetTextColor(Color.ParseColor("#000000"));
            return convertView;
        }
    }
}
