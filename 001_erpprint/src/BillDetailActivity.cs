/*
 * Shows the scanned lines of one local bill table that are still marked isup='N', summed per goods
 * item and batch, in a list. OnCreate reads the title, the table name and the return target from
 * the Intent. It runs one grouped SQLite query joined to goodsno and hands the resulting DataTable
 * to the nested BillDetailAdapter, which formats each row into three text views. The title bar
 * button, the title bar back arrow and the hardware Back key all start the activity named by the
 * lastActivity extra.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using baseclass;
using System.Data;
using Java.Lang;

namespace erp.print
{
    [Activity(Label = "单据明细")]
    public class BillDetailActivity : BaseActivity
    {
        TitleBar menu;
        ListView list_main;
        /// <summary>
        /// Name of the screen to return to. It is read once in OnCreate and resolved through
        /// Tools.Typen by every back path below.
        /// </summary>
        string lastActivity;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.BillViewDetail);

            list_main = FindViewById<ListView>(Resource.Id.list_main);

            string title = Intent.GetStringExtra("title");
            string cTable = Intent.GetStringExtra("tablename");
            lastActivity = Intent.GetStringExtra("lastActivity");

            // The single menu button and the back arrow behave alike: each starts the lastActivity
            // screen without finishing this one.
            menu = new TitleBar(this, title, new string[] { "返回" });
            menu.Menu1_Click += delegate (object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, Tools.Typen(lastActivity)));
            };
            menu.Back_Click += delegate (object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, Tools.Typen(lastActivity)));
            };

            DataTable dt = new DataTable();
            // The table name is spliced into the SQL text, so it is used only when it is made
            // solely of word characters. Otherwise dt stays an empty DataTable and the list shows
            // no rows.
            if (!string.IsNullOrEmpty(cTable) && Regex.IsMatch(cTable, @"^\w+$"))
            {
                // Keeps rows with isup='N' and joins them to goodsno on code, so rows whose code
                // has no goodsno entry drop out. Each group sums num and piece, and counts seq as
                // the number of scans.
                dt = SqliteHelper.ExecuteDataTable(
                        @"select id,code,sum(num)as num,sum(piece)as piece,count(seq)as number,store,batchseq,validdate,insdate,goodsno.goo_name,goodsno.goo_no
                                            from " + cTable + @",goodsno 
                                            where " + cTable + @".code=goodsno.goo_code
                                            and isup='N'                                            
                                            group by id,code,store,batchseq,validdate,insdate,goodsno.goo_name,goodsno.goo_no");
            }
            list_main.Adapter = new BillDetailAdapter(this, dt);
        }
        /// <summary>
        /// Binds each DataTable row to one list item. Count is the row count, and the position
        /// doubles as the item id.
        /// </summary>
        public class BillDetailAdapter : BaseAdapter<DataTable>
        {
            DataTable Items;
            Activity context;
            public BillDetailAdapter(Activity context, DataTable items) : base()
            {
                this.Items = items;
                this.context = context;
            }
            public override int Count
            {
                get { return Items.Rows.Count; }
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override DataTable this[int position]
            {
                get { return Items.Rows[position].Table; }
            }
            /// <summary>
            /// Stored in the item view's Tag so that a recycled view reuses its three TextViews
            /// without new FindViewById calls. pos holds the position at inflation time and is not
            /// refreshed when the view is reused.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public TextView name;
                public TextView detail;
                public TextView memo;
                public int pos;
            }
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }
            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                View view = convertView;
                ViewHolder holder = null;
                // convertView is null only when the list has no view to recycle. In that case a
                // new item is inflated and its holder attached; otherwise the holder is read back
                // from Tag.
                if (convertView == null)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.BillRemoteViewDetailListItem, null);
                    int cc = (int)view.Tag;
                    holder = new ViewHolder()
                    {
                        name = view.FindViewById<TextView>(Resource.Id.BillViewDetailListItemCode),
                        detail = view.FindViewById<TextView>(Resource.Id.BillViewDetailListItemDetail),
                        memo = view.FindViewById<TextView>(Resource.Id.BillViewDetailListItemMemo),
                        pos = position
                    };
                    view.Tag = holder;
                }
                else
                    holder = (ViewHolder)view.Tag;

                // DBNull.ToString() gives an empty string, which the checks below turn into "0".
                string code = Items.Rows[position]["code"]?.ToString();
                string goo_no = Items.Rows[position]["goo_no"]?.ToString();
                string goo_name = Items.Rows[position]["goo_name"]?.ToString();
                string num = Items.Rows[position]["num"]?.ToString();
                string piece = Items.Rows[position]["piece"]?.ToString();
                string number = Items.Rows[position]["number"]?.ToString();

                if (string.IsNullOrEmpty(num))
                {
                    num = "0";
                }
                // TryParse leaves decNum at 0 when the text is not a number, so a bad value prints
                // as 0 instead of throwing.
                decimal decNum;
                decimal.TryParse(num, out decNum);
                if (string.IsNullOrEmpty(piece))
                {
                    piece = "0";
                }
                decimal decPiece;
                decimal.TryParse(piece, out decPiece);
                holder.name.Text = goo_name;
                // "0.##" drops trailing zeros and keeps at most two decimals, and PadRight(5)
                // widens short values so the columns line up. For example, num 12.50 prints as
                // "12.5 ", 3 prints as "3    " and 2.456 prints as "2.46 ".
                holder.detail.Text = string.Format("数量:{0},件数:{1},扫描次数:{2}", decNum.ToString("0.##").PadRight(5),
                    decPiece.ToString("0.##").PadRight(5), number);
                holder.memo.Text = string.Format("产品编码:{0}", goo_no);
                return view;
            }
        }

        /// <summary>
        /// Back starts the lastActivity screen and consumes the key; all other keys go to the base
        /// handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, Tools.Typen(lastActivity)));
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// Catches the Back key-down at dispatch time, before OnKeyDown sees it, and returns true.
        /// The Back key-up and all other keys pass to the base dispatcher.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, Tools.Typen(lastActivity)));
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
