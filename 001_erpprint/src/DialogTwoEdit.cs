/*
 * Builds a modal dialog with two input fields. The constructor lays out two label and text-box
 * pairs once; callers then set Title and the labels. Show wraps the layout in an alert dialog and
 * raises Submit_Click when the confirm button is pressed.
 */
using System;
using Android.App;
using Android.Widget;

namespace erp.print
{
    public class DialogTwoEdit
    {
        private readonly Activity activity;
        private readonly TextView textView1;
        private readonly TextView textView2;
        private readonly LinearLayout layout;
        public EditText editText1;
        public EditText editText2;
        public string Title;
        public event EventHandler Submit_Click;

        public DialogTwoEdit(Activity activity)
        {
            this.activity = activity;
            layout = new LinearLayout(activity);
            layout.Orientation = Orientation.Vertical;
            textView1 = new TextView(activity);
            editText1 = new EditText(activity);
            textView2 = new TextView(activity);
            editText2 = new EditText(activity);
            layout.AddView(textView1);
            layout.AddView(editText1);
            layout.AddView(textView2);
            layout.AddView(editText2);
        }

        /// <summary>
        /// Write-only: a label can be set but not read back.
        /// </summary>
        public string Text1 { set { textView1.Text = value; } }

        public string Text2 { set { textView2.Text = value; } }

        public void Show()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(activity);
            builder.SetTitle(Title);
            builder.SetView(layout);
            // Confirm sits on the negative button. Its handler only forwards to Submit_Click,
            // which reads editText1 and editText2 itself.
            builder.SetNegativeButton("确定", (o, e) => Submit_Click?.Invoke(o, e));
            builder.SetNeutralButton("取消", delegate { });
            // Not cancelable, so the dialog closes only through one of its two buttons.
            builder.SetCancelable(false);
            BaseActivity.UIBuilderShow(activity, builder);
        }
    }
}
