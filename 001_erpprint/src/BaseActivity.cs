/*
 * Base class for the app's screens that bundles prompt sounds, optional text-to-speech, UI-thread
 * helpers and a server reconnect routine. OnCreate loads the three prompt sounds first and, when
 * the local database path qualifies, points the user database at a company/user name read from
 * local settings. Every UI helper performs its change through RunOnUiThread, so worker threads can
 * call it; most come both as an instance method and as a static one taking the Activity. IsLogin
 * and LoginResult share the _menu title bar: IsLogin stores it and registers LoginResult as the
 * connection-progress callback before calling ReLogin.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using Java.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace erp.print
{
    //广播接收默认不允许声明XML清单文件中，一定要代码方式注册
    public class BaseActivity : Activity, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// Subclasses create and register this receiver; OnPause unregisters it whenever it is set.
        /// </summary>
        public DeCodeReceiver dereceiver;//条码广播接收

        /// <summary>
        /// Language applied to speech once the engine reports a successful start.
        /// </summary>
        public Locale lang;

        /// <summary>
        /// Created only by InitSpeech; Speak does nothing while it is null.
        /// </summary>
        public TextToSpeech textToSpeech;

        #region 声音提示定义
        private SoundPool soundPool;

        private int soundPoolSuccessId;

        private int soundPoolErrorId;

        private int soundPoolWarningId;
        #endregion

        /// <summary>
        /// Title bar used for connection progress; set by IsLogin and read later by LoginResult,
        /// which may run after the user has moved to another screen.
        /// </summary>
        private TitleBar _menu;
        /// <summary>
        /// Called by the speech engine when its start finishes: on error it falls back to the
        /// system default locale, on success it applies lang. Any other status changes nothing.
        /// </summary>
        public void OnInit([Android.Runtime.GeneratedEnum] OperationResult status)
        {
            if (status == OperationResult.Error)
            {
                textToSpeech.SetLanguage(Java.Util.Locale.Default);
            }
            if (status == OperationResult.Success)
            {
                textToSpeech.SetLanguage(lang);
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The sound pool is set up first, so MP3Sound and MP3Warning have a pool once the
            // subclass's OnCreate goes on.
            InitPromptSound(); //声音初始化
            //检查本地是否配置过用户名
            string dbpath = baseclass.SqliteHelper.GetDataBasePath("");
            // The user database is switched only when a path comes back and its file name is
            // exactly ".db"; otherwise SqliteHelper.UserDB keeps its previous value.
            if (!string.IsNullOrEmpty(dbpath) && System.IO.Path.GetFileName(dbpath) == ".db")
            {
                baseclass.MysysSet.dbConn = baseclass.BaseSql.baseDBConnect;
                string localcomname = baseclass.MysysSet.of_GetMySysSet("default", "comname");
                string localusername = baseclass.MysysSet.of_GetMySysSet("default", "username");
                // The user database becomes "company/user"; for example comname "A" and username
                // "u1" give "A/u1".
                baseclass.SqliteHelper.UserDB = String.Format("{0}/{1}", localcomname, localusername);
            }
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
        }


        protected override void OnPause()
        {//当界面销毁时，取消广播注册
            // Unregistering throws if the receiver is not registered; the exception is swallowed
            // so OnPause always reaches base.OnPause.
            if (dereceiver != null)
            {
                try
                {
                    UnregisterReceiver(dereceiver);
                }
                catch { }
            }
            base.OnPause();
        }


        /// <summary>
        /// Loads a font from assets and overwrites the static SANS_SERIF field of Typeface by
        /// reflection, so views drawn with the default sans-serif face use it instead.
        /// Missing-field and access errors only print a stack trace.
        /// </summary>
        private void SetTypeface()
        {
            //字体必须放在assets/fonts的目录下  
            Typeface typeface = Typeface.CreateFromAsset(Assets, "fonts/FZLTXH.TTF");
            //通过java反射来修改字体  
            try
            {
                Java.Lang.Reflect.Field field = typeface.Class.GetDeclaredField("SANS_SERIF");
                field.Accessible = true;
                field.Set(null, typeface);
            }
            catch (Java.Lang.NoSuchFieldException e)
            {
                e.PrintStackTrace();
            }
            catch (Java.Lang.IllegalAccessException e)
            {
                e.PrintStackTrace();
            }
        }



        private void InitSpeech()
        {
            // This activity is passed as the init listener, so OnInit runs when the engine is
            // ready.
            textToSpeech = new TextToSpeech(this, this, "com.iflytek.speechcloud");
            //离线可用谷歌语音包"com.google.android.tts"，在线用科大讯飞的语音包“com.iflytek.speechcloud”
            var list = new List<string> { "Default" };
            //设置中文 Locale.English / Locale.Default
            List<Locale> locales = Locale.GetAvailableLocales().ToList();
            // Collects the display names of all locales the engine can speak, at language, country
            // or variant level.
            foreach (var local in locales)
            {
                // 检测是否支持朗读 
                LanguageAvailableResult result = textToSpeech.IsLanguageAvailable(local);
                switch (result)
                {
                    case LanguageAvailableResult.Available:
                        list.Add(local.DisplayLanguage);
                        break;
                    case LanguageAvailableResult.CountryAvailable:
                        list.Add(local.DisplayLanguage);
                        break;
                    case LanguageAvailableResult.CountryVarAvailable:
                        list.Add(local.DisplayLanguage);
                        break;
                }
            }
            // The collected names are sorted and de-duplicated, but the language actually set is
            // Locale.Default.
            list = list.OrderBy(t => t).Distinct().ToList();
            lang = Locale.Default;
            textToSpeech.SetLanguage(lang);
            // Pitch and rate of 0.5 are half the normal 1.0, giving lower and slower speech.
            textToSpeech.SetPitch(0.5f);
            textToSpeech.SetSpeechRate(0.5f);
        }

        /// <summary>
        /// 播放提示语音
        /// </summary>
        /// <param name="text"></param>
        public void Speak(string text)
        {
            if (textToSpeech == null)
            {
                return;
            }
            // QueueMode.Flush drops anything still playing or queued, so only the latest prompt is
            // heard.
            textToSpeech.Speak(text, QueueMode.Flush, Bundle.Empty, null);
        }

        /// <summary>
        /// 加载播放成功失败提示音
        /// </summary>
        private void InitPromptSound()
        {
            // Allows up to 10 sounds playing at once on the music stream; the last argument is the
            // source quality.
            soundPool = new SoundPool(10, Android.Media.Stream.Music, 0);
            // SoundPool loads asynchronously, so a Play issued before loading completes may be
            // silent.
            soundPoolSuccessId = soundPool.Load(this, Resource.Raw.music_beep, 1);
            soundPoolErrorId = soundPool.Load(this, Resource.Raw.music_error, 1);
            soundPoolWarningId = soundPool.Load(this, Resource.Raw.music_warn, 1);
        }
        /// <summary>
        /// 播放成功或失败提示的音频
        /// </summary>
        /// <param name="isSuccess">成功，或者失败</param>
        public void MP3Sound(bool isSuccess)
        {
            if (soundPool == null)
            {
                return;
            }
            if (isSuccess)
            {
                // Full left and right volume, priority 0, no loop, normal playback rate 1.
                soundPool.Play(soundPoolSuccessId, 1, 1, 0, 0, 1);
            }
            else
            {
                soundPool.Play(soundPoolErrorId, 1, 1, 0, 0, 1);
            }
        }

        /// <summary>
        /// 播放重复提示的音频
        /// </summary>
        public void MP3Warning()
        {
            if (soundPool == null)
            {
                return;
            }
            soundPool.Play(soundPoolWarningId, 1, 1, 0, 0, 1);
        }


        /// <summary>
        /// 弹窗提示
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="msg"></param>
        /// <param name="title">提示框标题</param>
        public static void ShowAlter(Activity activity, string msg, string title = "提示：")
        {
            // The builder is prepared on the caller's thread and only shown on the UI thread; the
            // dialog cannot be dismissed by back or outside taps, only by its single button. Any
            // exception while building is swallowed, so a failed alert is silent.
            try
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                builder.SetTitle(title);
                builder.SetMessage(msg);
                builder.SetNegativeButton("确定", (a, b) => { });
                builder.SetCancelable(false);
                activity.RunOnUiThread(() => builder.Show());
            }
            catch { }
        }



        /// <summary>
        /// 修改TextView
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="value"></param>
        public void UIText(TextView textView, string value)
        {
            // The assignment is posted to the UI thread, so it may be called from worker threads;
            // the text changes when the UI thread runs it, not before this method returns.
            this.RunOnUiThread(() => textView.Text = value);
        }

        /// <summary>
        /// 修改TextView
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="value"></param>
        public static void UIText(Activity activity, TextView textView, string value)
        {
            activity.RunOnUiThread(() => textView.Text = value);
        }

        /// <summary>
        /// 修改EditText
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="value"></param>
        public void UIText(EditText textView, string value)
        {
            this.RunOnUiThread(() => textView.Text = value);
        }

        /// <summary>
        /// 修改EditText
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="value"></param>
        public static void UIText(Activity activity, EditText textView, string value)
        {
            activity.RunOnUiThread(() => textView.Text = value);
        }

        /// <summary>
        /// 设置控件可用
        /// </summary>
        public void UIEnabled(View view, bool enable)
        {
            this.RunOnUiThread(() => view.Enabled = enable);
        }

        /// <summary>
        /// 设置控件可用
        /// </summary>
        public static void UIEnabled(Activity activity, View view, bool enable)
        {
            activity.RunOnUiThread(() => view.Enabled = enable);
        }

        /// <summary>
        /// 设置控件的是否显示状态
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewStates"></param>
        public void UIVisibility(View view, ViewStates viewStates)
        {
            this.RunOnUiThread(() => view.Visibility = viewStates);
        }
        /// <summary>
        /// 设置控件的是否显示状态
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewStates"></param>
        public static void UIVisibility(Activity activity, View view, ViewStates viewStates)
        {
            activity.RunOnUiThread(() => view.Visibility = viewStates);
        }

        /// <summary>
        /// 显示提示框
        /// </summary>
        /// <param name="_builder"></param>
        public static void UIBuilderShow(Activity activity, AlertDialog.Builder _builder)
        {
            // Show is posted to the UI thread, so a builder prepared on a worker thread can still
            // be displayed.
            activity.RunOnUiThread(() => _builder.Show());
        }

        public void UIBuilderShow(AlertDialog.Builder _builder) => UIBuilderShow(this, _builder);

        /// <summary>
        /// Instance shortcut that shows the alert on this activity.
        /// </summary>
        public void ShowAlter(string msg, string title = "提示：") => ShowAlter(this, msg, title);

        /// <summary>
        /// Toast提示
        /// </summary>
        /// <param name="text"></param>
        public void UIToast(string text, ToastLength toastLength)
        {
            this.RunOnUiThread(() => Android.Widget.Toast.MakeText(this, text, toastLength).Show());
        }

        public void UIToast(string text)
        {
            // Defaults to a short toast.
            UIToast(text, ToastLength.Short);
        }

        /// <summary>
        /// Toast提示
        /// </summary>
        /// <param name="text"></param>
        public static void UIToast(Activity activity, string text, ToastLength toastLength)
        {
            activity.RunOnUiThread(() => Android.Widget.Toast.MakeText(activity, text, toastLength).Show());
        }

        /// <summary>
        /// Shows a connecting message and calls ReLogin; only the exact reply "OK" counts as
        /// success and returns true. Any other reply or an exception hides the message, shows an
        /// alert with the reason and returns false.
        /// </summary>
        public bool IsLogin(TitleBar menu)
        {
            try
            {
                _menu = menu;
                _menu.ShowMessage("正在连接服务器...");
                // Replaces any callback set by another screen, so progress hints now go to this
                // activity's title bar.
                baseclass.ERPcommClient.ConnectInfo = LoginResult;
                var ls_return = baseclass.ERPcommClient.ReLogin();
                if (ls_return == "OK")
                {
                    _menu.HideMessage();
                    return true;
                }
                _menu.HideMessage();
                BaseActivity.ShowAlter(this, "重连失败:" + ls_return, "提示：");
                return false;
            }
            catch (Exception e)
            {
                _menu.HideMessage();
                BaseActivity.ShowAlter(this, "重连失败:" + e.Message, "提示：");
                return false;
            }
        }

        /// <summary>
        /// Progress callback from the ERP client: shows each hint in the stored title bar and hides
        /// it when the hint is "OK"; any exception is swallowed.
        /// </summary>
        private void LoginResult(string as_Hint)
        {
            try
            {
                if (_menu != null)
                {//此方法会被多个界面调用。界面切换会导致 _menu会丢失。
                    _menu.ShowMessage(as_Hint);
                }
                if (as_Hint == "OK")
                {
                    _menu.HideMessage();
                }
            }
            catch
            {
            }
        }
    }
}
