/*
 * Wires a title bar and a slide-up pop-up menu onto views that already exist in an Activity's
 * layout. The constructor stores the activity, title and menu labels, then init looks each view up
 * by id, hides the menu overlay, sets the title text and attaches click handlers. The right button
 * opens the overlay with a fade and slide. Tapping the overlay, the cancel button or any menu
 * button closes it. Menu buttons raise Menu1_Click to Menu5_Click, and the left button raises
 * Back_Click. The same overlay also shows a text message through ShowMessage and HideMessage, and
 * the animation objects live in static fields shared by every TitleBar.
 */
using System;

using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace erp.print
{
    /// <summary>
    /// 标准标题栏控件初始化
    /// </summary>
    public class TitleBar
    {
        /// <summary>
        /// Signature shared by all public events below, the same shape as EventHandler.
        /// </summary>
        public delegate void _Click(object sender, EventArgs e);

        #region 变量
        //标题栏
        TextView titlebar_title_txt;
        TextView titlebar_left_txt;
        TextView titlebar_right_txt;
        Button titlebar_right_btn;   //标题栏右侧按钮 
        Button titlebar_left_btn;    //标题栏左侧按钮 (返回)

        //菜单
        private RelativeLayout btn_menu_rl;
        /// <summary>
        /// Panel that holds the menu buttons; it is the part that slides in and out inside the
        /// btn_menu_rl overlay.
        /// </summary>
        private LinearLayout btn_menu_btns;
        /// <summary>
        /// Message text shown in the same overlay in place of the buttons panel; while it is
        /// visible, taps on the overlay are ignored.
        /// </summary>
        private TextView btn_menu_msg;
        public Button btn_menu_cancel;
        public Button btn_menu_1;
        public Button btn_menu_2;
        public Button btn_menu_3;
        public Button btn_menu_4;
        public Button btn_menu_5;

        private string title;
        /// <summary>
        /// Labels for buttons 1 to 5 in order; stays null when the two-argument constructor is
        /// used, so no menu button is shown.
        /// </summary>
        private string[] menu;
        private Activity activity;

        #endregion

        #region 控件初始化调用程序
        /// <summary>
        /// No menu labels: all five menu buttons stay hidden, yet the right button still opens the
        /// overlay.
        /// </summary>
        public TitleBar(Activity activity, string title)
        {
            this.activity = activity;
            this.title = title;
            init();
        }

        /// <summary>
        /// More than five labels throws before any field is set; a null or empty array is accepted
        /// and shows no menu buttons.
        /// </summary>
        public TitleBar(Activity activity, string title, params string[] menu)
        {
            if (menu != null)
            {
                if (menu.Length > 5)
                {
                    throw new Exception("菜单数量不正确,至多5个");
                }
            }
            this.activity = activity;
            this.title = title;
            this.menu = menu;
            init();
        }
        #endregion

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return this.title; }
            // Unlike init, the setter shows the new title alone, without the company mobiletitle
            // suffix.
            set { this.title =value ; titlebar_title_txt.Text = title; }
        }

        #region 动态控件初始化
        /// <summary>
        /// 动态控件初始化
        /// </summary>
        private void init()
        {
            // Each id is looked up in the activity's current content view, so the activity must
            // have set a layout holding all these views before a TitleBar is built.
            titlebar_right_btn = activity.FindViewById<Button>(Resource.Id.titlebar_right_btn);
            titlebar_left_btn = activity.FindViewById<Button>(Resource.Id.titlebar_left_btn);
            titlebar_title_txt = activity.FindViewById<TextView>(Resource.Id.titlebar_title_txt);
            titlebar_left_txt = activity.FindViewById<TextView>(Resource.Id.titlebar_left_txt);
            titlebar_right_txt = activity.FindViewById<TextView>(Resource.Id.titlebar_right_txt);

            btn_menu_msg = activity.FindViewById<TextView>(Resource.Id.btn_menu_msg);
            btn_menu_cancel = activity.FindViewById<Button>(Resource.Id.btn_menu_cancel);
            btn_menu_1 = activity.FindViewById<Button>(Resource.Id.btn_menu_1);
            btn_menu_2 = activity.FindViewById<Button>(Resource.Id.btn_menu_2);
            btn_menu_3 = activity.FindViewById<Button>(Resource.Id.btn_menu_3);
            btn_menu_4 = activity.FindViewById<Button>(Resource.Id.btn_menu_4);
            btn_menu_5 = activity.FindViewById<Button>(Resource.Id.btn_menu_5);
            btn_menu_rl = activity.FindViewById<RelativeLayout>(Resource.Id.btn_menu_rl);
            btn_menu_btns = activity.FindViewById<LinearLayout>(Resource.Id.btn_menu_btns);
            // Everything starts hidden; only buttons that receive a label in the loop below are
            // made visible again.
            btn_menu_rl.Visibility = ViewStates.Gone;
            btn_menu_msg.Visibility = ViewStates.Gone;
            btn_menu_btns.Visibility = ViewStates.Gone;
            btn_menu_1.Visibility = ViewStates.Gone;
            btn_menu_2.Visibility = ViewStates.Gone;
            btn_menu_3.Visibility = ViewStates.Gone;
            btn_menu_4.Visibility = ViewStates.Gone;
            btn_menu_5.Visibility = ViewStates.Gone;

            // With title "Orders" and a setting value "A" the bar reads "Orders A"; a null or
            // empty setting shows the title alone.
            var midTitle = baseclass.MysysSet.of_GetMySysSet("company", "mobiletitle");
            if (string.IsNullOrEmpty(midTitle))
            {
                titlebar_title_txt.Text = title; 
            }
            else
            {
                titlebar_title_txt.Text = title + " " + midTitle; 
            }
            
            //点击遮罩关闭菜单
            btn_menu_rl.Click += delegate
            {
                // While a message is on screen, a tap on the overlay does nothing, so the message
                // can only be cleared by HideMessage.
                if (btn_menu_msg.Visibility == ViewStates.Visible) return;
                // The overlay is set Gone before the animations start; SetHideAnimation does not
                // change visibility, while SetHideTranslateAnimation makes the buttons panel
                // Visible inside the now hidden overlay.
                btn_menu_rl.Visibility = ViewStates.Gone;
                SetHideAnimation(btn_menu_rl, 200);
                SetHideTranslateAnimation(btn_menu_btns, 200);
            };
            btn_menu_cancel.Click += delegate
            {
                btn_menu_rl.Visibility = ViewStates.Gone;
                SetHideAnimation(btn_menu_rl, 200);
                SetHideTranslateAnimation(btn_menu_btns, 200);
            };
            //右侧菜单按钮处理
            titlebar_right_btn.Click += delegate
            {
                // BringToFront puts the overlay above its sibling views; the message is hidden so
                // the buttons panel shows on its own.
                btn_menu_rl.Visibility = ViewStates.Visible;
                btn_menu_rl.BringToFront();
                btn_menu_msg.Visibility = ViewStates.Gone;

                // Hides the soft keyboard when a view has focus, so it does not cover the menu.
                if (activity.CurrentFocus != null)
                {
                    Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }

                // Both animations last 200 ms: the overlay fades in while the buttons panel slides
                // up from 500 pixels below its place.
                SetShowAnimation(btn_menu_rl, 200);
                SetShowTranslateAnimation(btn_menu_btns, 200);
            };

            //全部菜单处理
            if (menu != null)
            {
                if (menu.Length > 0)
                {
                    // Slot i fills button i+1 from menu[i] and stops after the last label. With
                    // three labels, buttons 1 to 3 are shown and the loop breaks at i = 2, leaving
                    // 4 and 5 hidden. The constructor's limit of five keeps menu[i] in range.
                    for (int i = 0; i < 5; i++)
                    {
                        if (i == 0)
                        {
                            btn_menu_1.Text = menu[i];
                            btn_menu_1.Visibility = ViewStates.Visible;
                        }
                        if (i == 1)
                        {
                            btn_menu_2.Text = menu[i];
                            btn_menu_2.Visibility = ViewStates.Visible;
                        }
                        if (i == 2)
                        {
                            btn_menu_3.Text = menu[i];
                            btn_menu_3.Visibility = ViewStates.Visible;
                        }
                        if (i == 3)
                        {
                            btn_menu_4.Text = menu[i];
                            btn_menu_4.Visibility = ViewStates.Visible;
                        }
                        if (i == 4)
                        {
                            btn_menu_5.Text = menu[i];
                            btn_menu_5.Visibility = ViewStates.Visible;
                        }
                        if (i + 1 == menu.Length)
                            break;
                    }
                }
            }
            
            // Handlers are attached to all five buttons whether or not they carry a label.
            btn_menu_1.Click += menu1_Click;
            btn_menu_2.Click += menu2_Click;
            btn_menu_3.Click += menu3_Click;
            btn_menu_4.Click += menu4_Click;
            btn_menu_5.Click += menu5_Click;
            //返回按钮
            titlebar_left_btn.Click += back_Click;
            titlebar_left_btn.KeyPress += delegate (object o, View.KeyEventArgs e)
            {
            };

        }

        #region MyRegion
        /// <summary>
        /// Static, so all TitleBar instances share them; starting an animation cancels the previous
        /// one of the same kind, even one started by another instance.
        /// </summary>
        private static Android.Views.Animations.TranslateAnimation mShowTranslateAnimation;
        private static Android.Views.Animations.TranslateAnimation mHideTranslateAnimation;
        private static Android.Views.Animations.AlphaAnimation mShowAnimation;
        private static Android.Views.Animations.AlphaAnimation mHideAnimation;
        /// <summary>
        /// A null view or a negative duration is ignored. The view is made Visible, then slides
        /// from 500 pixels below its place up to it; FillAfter false leaves no transform once the
        /// animation ends.
        /// </summary>
        public static void SetShowTranslateAnimation(View view, int duration)
        {
            if (view == null || duration < 0)
                return;
            if (view.Visibility != ViewStates.Visible)
                view.Visibility = ViewStates.Visible;

            if (mShowTranslateAnimation != null)
                mShowTranslateAnimation.Cancel();

            mShowTranslateAnimation =
             new Android.Views.Animations.TranslateAnimation(0f, 0f, 500f, 0f);
            mShowTranslateAnimation.Duration = duration;
            mShowTranslateAnimation.FillAfter = false;
            mShowTranslateAnimation.Start();
            view.StartAnimation(mShowTranslateAnimation);
        }
        /// <summary>
        /// Slides the view from its place to 500 pixels below. Because FillAfter is false and
        /// visibility is not cleared here, the view is drawn back at its layout position when the
        /// animation ends.
        /// </summary>
        public static void SetHideTranslateAnimation(View view, int duration)
        {
            if (view == null || duration < 0)
                return;
            if (view.Visibility != ViewStates.Visible)
                view.Visibility = ViewStates.Visible;

            if (mHideTranslateAnimation != null)
                mHideTranslateAnimation.Cancel();

            mHideTranslateAnimation =
             new Android.Views.Animations.TranslateAnimation(0f, 0f, 0f, 500f);
            mHideTranslateAnimation.Duration = duration;
            mHideTranslateAnimation.FillAfter = false;
            mHideTranslateAnimation.Start();
            view.StartAnimation(mHideTranslateAnimation);
        }

        /// <summary>
        /// Fades from fully transparent to opaque, making the view Visible first.
        /// </summary>
        public static void SetShowAnimation(View view, int duration)
        {
            if (view == null || duration < 0)
                return;
            if (view.Visibility != ViewStates.Visible)
                view.Visibility = ViewStates.Visible;

            if (mShowAnimation != null)
                mShowAnimation.Cancel();

            mShowAnimation = new Android.Views.Animations.AlphaAnimation(0, 1f);
            mShowAnimation.Duration = duration;
            mShowAnimation.FillAfter = false;
            view.StartAnimation(mShowAnimation);
        }
        /// <summary>
        /// Fades from opaque to transparent but leaves visibility alone, so callers set the view
        /// Gone themselves.
        /// </summary>
        public static void SetHideAnimation(View view, int duration)
        {
            if (view == null || duration < 0)
                return;

            if (mHideAnimation != null)
                mHideAnimation.Cancel();
            mHideAnimation = new Android.Views.Animations.AlphaAnimation(1f, 0);
            mHideAnimation.Duration = duration;
            mHideAnimation.FillAfter = false;
            view.StartAnimation(mHideAnimation);
        }
        #endregion
        #endregion

        #region 按钮事件
        //返回按钮
        public event _Click Back_Click;
        /// <summary>
        /// Forwards the left button click; with no subscribers nothing happens.
        /// </summary>
        void back_Click(object sender, EventArgs e)
        {
            Back_Click?.Invoke(sender, e);
        }

        //1菜单
        public event _Click Menu1_Click;
        /// <summary>
        /// Subscribers run before the overlay closes. RunOnUiThread runs at once when already on
        /// the UI thread, so a ShowMessage call made inside a handler is followed by these lines
        /// setting the overlay Gone.
        /// </summary>
        void menu1_Click(object sender, EventArgs e)
        {
            Menu1_Click?.Invoke(sender, e);
            btn_menu_rl.Visibility = ViewStates.Gone;
            SetHideAnimation(btn_menu_rl, 200);
            SetHideTranslateAnimation(btn_menu_btns, 200);
        }

        //2菜单
        public event _Click Menu2_Click;
        /// <summary>
        /// Same sequence as menu1_Click, for button 2.
        /// </summary>
        void menu2_Click(object sender, EventArgs e)
        {
            Menu2_Click?.Invoke(sender, e);
            btn_menu_rl.Visibility = ViewStates.Gone;
            SetHideAnimation(btn_menu_rl, 200);
            SetHideTranslateAnimation(btn_menu_btns, 200);
        }

        //3菜单
        public event _Click Menu3_Click;
        /// <summary>
        /// Same sequence as menu1_Click, for button 3.
        /// </summary>
        void menu3_Click(object sender, EventArgs e)
        {
            Menu3_Click?.Invoke(sender, e);
            btn_menu_rl.Visibility = ViewStates.Gone;
            SetHideAnimation(btn_menu_rl, 200);
            SetHideTranslateAnimation(btn_menu_btns, 200);
        }

        //4菜单
        public event _Click Menu4_Click;
        /// <summary>
        /// Same sequence as menu1_Click, for button 4.
        /// </summary>
        void menu4_Click(object sender, EventArgs e)
        {
            Menu4_Click?.Invoke(sender, e);
            btn_menu_rl.Visibility = ViewStates.Gone;
            SetHideAnimation(btn_menu_rl, 200);
            SetHideTranslateAnimation(btn_menu_btns, 200);
        }

        //5菜单
        public event _Click Menu5_Click;
        /// <summary>
        /// Same sequence as menu1_Click, for button 5.
        /// </summary>
        void menu5_Click(object sender, EventArgs e)
        {
            Menu5_Click?.Invoke(sender, e);
            btn_menu_rl.Visibility = ViewStates.Gone;
            SetHideAnimation(btn_menu_rl, 200);
            SetHideTranslateAnimation(btn_menu_btns, 200);
        }
        #endregion

        #region 消息显示
        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMessage(string msg)
        {
            // Posted through RunOnUiThread so callers on worker threads can use it. It opens the
            // overlay without animation and shows the message in place of the buttons panel.
            activity.RunOnUiThread(() => {
                btn_menu_rl.Visibility = ViewStates.Visible;
                btn_menu_rl.BringToFront();
                btn_menu_btns.Visibility = ViewStates.Gone;
                btn_menu_msg.Visibility = ViewStates.Visible;
                btn_menu_msg.Text = msg;
                if (activity.CurrentFocus != null)
                {
                    Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }
            });
        }

        /// <summary>
        /// 隐藏消息
        /// </summary>
        public void HideMessage()
        {
            // Closes the overlay, buttons panel and message at once without animation, and also
            // hides the soft keyboard; it runs through RunOnUiThread like ShowMessage.
            activity.RunOnUiThread(() => {
                btn_menu_rl.Visibility = ViewStates.Gone;
                btn_menu_btns.Visibility = ViewStates.Gone;
                btn_menu_msg.Visibility = ViewStates.Gone;
                // Clearing the text leaves the message view empty for the next ShowMessage call.
                btn_menu_msg.Text = "";
                if (activity.CurrentFocus != null)
                {
                    Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                }
            });
        }

        #endregion
    }
}
