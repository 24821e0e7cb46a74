/*
 * Shows a screen for picking a server and an account set from JSON lists passed in through the
 * launching intent. It preselects the entries that match the server address and database name
 * saved in the local settings, or the only entry when a list holds one. On login, a background
 * thread splits the chosen spinner texts back into account, database, IP and port, and stores them
 * on the shared app state. It then calls the ERP client login, with progress text routed to the
 * title bar through LoginResult. A successful login loads the menu, syncs goods, saves the choices
 * as new defaults and opens the main screen, forwarding the UpFiles extra.
 */
namespace erp.print
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;

    [Activity( Label = "选择登陆套帐" )]
    public class AccountsActivity : BaseActivity
    {
        private TitleBar menu;
        private Spinner sp_Server;
        private Spinner sp_Account;
        /// <summary>
        /// Read from the launching intent and handed on unchanged to MainActivity after a
        /// successful login.
        /// </summary>
        private string UpFiles;

        protected override void OnCreate( Bundle savedInstanceState )
        {
            base.OnCreate( savedInstanceState );
            RequestWindowFeature( WindowFeatures.NoTitle );
            this.SetContentView( Resource.Layout.AccountsDialog );

            this.sp_Server = this.FindViewById<Spinner>( Resource.Id.sp_Server );
            this.sp_Account = this.FindViewById<Spinner>( Resource.Id.sp_Account );
            TextView txt_Hint = this.FindViewById<TextView>( Resource.Id.txt_Hint );
            Button btn_login = this.FindViewById<Button>( Resource.Id.btn_login );
            TextView txt_Version = base.FindViewById<TextView>( Resource.Id.txt_Version );
            var ls_AppName = this.Resources.GetText( Resource.String.app_name );
            var ls_filedir = this.Resources.GetText( Resource.String.app_filedir );
            var ls_filemax = this.Resources.GetText( Resource.String.app_filemax );

            PackageInfo info = this.PackageManager.GetPackageInfo( this.PackageName, 0 );
            string version = info.VersionName;
            // Puts the app name, file directory text, file limit text, version name and device ID
            // on separate lines.
            txt_Version.Text = $"{ls_AppName}\n{ls_filedir}\n{ls_filemax}\nVersion{version} 设备ID:{Tools.DeviceID}";
            txt_Hint.Text = "请选择服务器、套帐";

            this.menu = new TitleBar( this, "选择套帐", new String[] { "返回登陆", "退出" } );
            this.menu.Menu1_Click += ( o, e ) =>
            {
                // Stores a login date 30 days in the past, in the same yyyy-MM-dd HH:mm:ss text
                // form used after a successful login, before returning to the login screen.
                baseclass.MysysSet.of_SetMySysSet( "default", "logindate", DateTime.Now.AddDays( -30.0 ).ToString( "yyyy-MM-dd HH:mm:ss" ) );
                this.StartActivity( new Intent( this, typeof( LoginActivity ) ) );
                this.Finish();
            };
            this.menu.Menu2_Click += ( o, e ) => { Tools.EXIT( this ); };
            this.menu.Back_Click += ( o, e ) => { Tools.EXIT( this ); };

            String ls_Server = Intent.GetStringExtra( "Server" );
            String ls_Account = Intent.GetStringExtra( "Account" );
            this.UpFiles = Intent.GetStringExtra( "UpFiles" );
            DataTable ldt_Server = baseclass.Json.JsonToDataTable( ls_Server, "json" );
            DataTable ldt_Account = baseclass.Json.JsonToDataTable( ls_Account, "json" );

            // Stays -1 when no row matches the saved database name. Otherwise it holds the row's
            // index in the table, not its spinner position.
            int ln_AccountDefaultId = -1;
            string ls_DbAccount = baseclass.MysysSet.of_GetMySysSet( "default", "DbAccount" );
            string ls_DbName = baseclass.MysysSet.of_GetMySysSet( "default", "DbName" );
            List<string> ls_Accounts = new List<string>();
            // The placeholder sits at spinner position 0, so table row i shows at position i+1.
            // Btn_login_Click rejects any selection whose text contains the placeholder's prompt.
            ls_Accounts.Add( "请选择套帐" );
            foreach ( DataRow row in ldt_Account.Rows )
            {
                // Entry text is "name dbname". The click handler splits it at the last space, so
                // "Main Co db01" yields account "Main Co" and database "db01".
                ls_Accounts.Add( $"{row[ "name" ].ToString().Trim()} {row[ "dbname" ].ToString().Trim()}" );
                if ( ls_DbName == row[ "dbname" ].ToString().Trim() )
                    ln_AccountDefaultId = ldt_Account.Rows.IndexOf( row );
            }

            int ln_DefaultId = -1;
            string ServerIP = baseclass.MysysSet.of_GetMySysSet( "default", "ServerIP" );
            string ServerPort = baseclass.MysysSet.of_GetMySysSet( "default", "ServerPort" );
            List<string> ls_Servers = new List<string>();
            ls_Servers.Add( "请选择服务器" );
            foreach ( DataRow row in ldt_Server.Rows )
            {
                ls_Servers.Add( $"{row[ "pcname" ].ToString().Trim()} {row[ "ip" ].ToString().Trim()}" );
                // The row's ip column must equal the saved IP and port joined by a colon, in the
                // "host:port" form that the click handler later splits.
                if ( ServerIP + ":" + ServerPort == row[ "ip" ].ToString().Trim() )
                    ln_DefaultId = ldt_Server.Rows.IndexOf( row );
            }

            this.sp_Account.Adapter = new SpinnerAdapter( this, ls_Accounts.ToArray() );
            // Adds 1 to skip the placeholder at position 0.
            if ( ln_AccountDefaultId != -1 )
                this.sp_Account.SetSelection( ln_AccountDefaultId + 1 );
            this.sp_Server.Adapter = new SpinnerAdapter( this, ls_Servers.ToArray() );
            if ( ln_DefaultId != -1 )
                sp_Server.SetSelection( ln_DefaultId + 1 );

            // A count of 2 means exactly one real entry besides the placeholder, so it is selected
            // even without a saved match.
            if ( ls_Accounts.Count == 2 )
                this.sp_Account.SetSelection( 1 );
            if ( ls_Servers.Count == 2 )
                this.sp_Server.SetSelection( 1 );
            btn_login.Click += this.Btn_login_Click;
        }

        private void Btn_login_Click( object sender, EventArgs e )
        {
            string ls_Account = this.sp_Account.SelectedItem?.ToString();
            string ls_Server = this.sp_Server.SelectedItem?.ToString();
            // Both lists start on the placeholder, so this catches a server never chosen. Accounts
            // are checked next.
            if ( ls_Server.IndexOf( "请选择" ) != -1 )
            {
                BaseActivity.ShowAlter( this, "请选择服务器" );
                return;
            }
            if ( ls_Account.IndexOf( "请选择" ) != -1 )
            {
                BaseActivity.ShowAlter( this, "请选择登陆的套帐" );
                return;
            }
            new Thread( new ThreadStart( () =>
            {

                this.menu.HideMessage();
                // Everything before the last space is the account name, and the text after it is
                // the database name.
                string ls_AccountToLogin = ls_Account.Substring( 0, ls_Account.LastIndexOf( ' ' ) );
                string sl_DbName = ls_Account.Substring( ls_Account.LastIndexOf( ' ' ) + 1 );
                // Takes the second space-separated token of "pcname ip", so a server name
                // containing a space would shift the token. The colon position t is then used to
                // cut out the port and IP values.
                string ls_ServerIp = ls_Server.Split( ' ' )[ 1 ];
                string ls_ServerPort;
                Int32 t = ls_ServerIp.IndexOf( ":" );
                ls_ServerPort = baseclass.GYstring.of_MidStr( ls_ServerIp, t + 1 );
                ls_ServerIp = baseclass.GYstring.of_LeftStr( ls_ServerIp, t );

                // Shared state is set before the login call, using the IP without its port.
                baseclass.gnv_app.ERPserverIpPort = ls_ServerIp;
                baseclass.gnv_app.DbAccount = ls_AccountToLogin;
                baseclass.gnv_app.DbName = sl_DbName;

                this.menu.ShowMessage( $"正在登陆套帐{ls_AccountToLogin},请稍后..." );
                // Subscribes LoginResult so progress hints raised by the client appear in the
                // title bar during login.
                baseclass.ERPcommClient.DispStepHandle += this.LoginResult;
                // On failure the thread shows the message and stops before any setting is saved.
                // On success MyUser is filled through the out parameter.
                if ( !baseclass.ERPcommClient.Login_ERP( ls_ServerIp, ls_ServerPort, ls_AccountToLogin, out String ls_msg, out baseclass.gnv_app.MyUser ) )
                {
                    this.menu.HideMessage();
                    BaseActivity.ShowAlter( this, $"登陆套帐失败:{ls_msg}" );
                    return;
                }
                AppMenu.GetMenu( Tools.IsApkInDebug( this ) );
                BillUpdate.SyncGoodsNo( 100 );
                ErpEntity.ErpName = sl_DbName;
                // Runs before the writes below, which save the login date and the chosen server
                // and account as defaults for the next OnCreate.
                baseclass.MysysSet.CreateSysParamTable( baseclass.SqliteHelper.dbConnection );
                String date = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" );
                baseclass.MysysSet.of_SetMySysSet( "default", "logindate", date );
                baseclass.MysysSet.of_SetMySysSet( "default", "ServerIP", ls_ServerIp );
                baseclass.MysysSet.of_SetMySysSet( "default", "ServerPort", ls_ServerPort );
                baseclass.MysysSet.of_SetMySysSet( "default", "DbAccount", ls_AccountToLogin );
                baseclass.MysysSet.of_SetMySysSet( "default", "DbName", sl_DbName );
                // The activity switch and finish are posted to the UI thread, since this code runs
                // on the worker thread.
                this.RunOnUiThread( new Action( () =>
                {
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString( "UpFiles", this.UpFiles );
                    intent.PutExtras( bundle );
                    intent.SetClass( this, typeof( MainActivity ) );
                    this.StartActivity( intent );
                    this.OverridePendingTransition( Resource.Animation.in_from_right, Resource.Animation.out_to_left );
                    this.menu.HideMessage();
                    this.Finish();
                } ) );
            } ) ).Start();
        }

        /// <summary>
        /// Client callback that shows each hint in the title bar and returns "OK" to the caller.
        /// </summary>
        public string LoginResult( string as_Hint )
        {
            this.menu.ShowMessage( $"{as_Hint}" );
            return "OK";
        }

        public override bool OnKeyDown( Keycode keyCode, KeyEvent e )
        {
            // Returns to the login screen, then still passes the key to the base handler.
            if ( keyCode == Keycode.Back )
            {
                this.StartActivity( new Intent( this, typeof( LoginActivity ) ) );
                this.Finish();
            }
            return base.OnKeyDown( keyCode, e );
        }

        public override bool DispatchKeyEvent( KeyEvent e )
        {
            // Handles Back on key down and returns true without calling the base method. Back
            // presses therefore take this path instead of reaching OnKeyDown through the base
            // dispatch.
            if ( e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down )
            {
                this.StartActivity( new Intent( this, typeof( LoginActivity ) ) );
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent( e );
        }
    }
}
