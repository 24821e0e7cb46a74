/*
 * Builds and caches the list of main-screen menu entries, either from a fixed local list or from a
 * menu table requested from the ERP server. The PdaMenuAdapter getter loads lazily: whenever the
 * cached list is null or empty it calls GetMenu(false), so a server reply that yields no visible
 * rows causes a new request on the next access. GetMenu replaces the shared static list in both
 * branches. The server branch hands the reply's menu table to InitMenu, which keeps only rows
 * flagged visible.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace erp.print
{
    public static class AppMenu
    {
        /// <summary>
        /// Plain holder for one menu entry; the constructor copies its four arguments in order into
        /// the public fields with no checks, so null values pass through unchanged.
        /// </summary>
        public class MainInfo
        {
            public string MenuName;//菜单名称
            public string DisplayName;//显示名称
            public string IconName;//图标名称
            public string ClassName;//类名
            public MainInfo(string MenuName, string DisplayName, string IconName, string ClassName)
            {
                this.MenuName = MenuName;
                this.DisplayName = DisplayName;
                this.IconName = IconName;
                this.ClassName = ClassName;
            }
        }

        /// <summary>
        /// Shared cache for every caller of PdaMenuAdapter; it is written only by GetMenu and
        /// InitMenu.
        /// </summary>
        private static List<MainInfo> _pdaMenuAdapter;

        public static List<MainInfo> PdaMenuAdapter
        {
            get
            {
                // An empty list counts as not loaded, so callers never get an empty list without a
                // fresh server attempt first.
                if (_pdaMenuAdapter == null || _pdaMenuAdapter.Count == 0)
                {
                    GetMenu(false);
                }
                return _pdaMenuAdapter;
            }
        }
        /// <summary>
        /// Returns true when a menu list was built and false when the server call fails or its
        /// reply lacks the menu table; in both false cases the cache is still reset to an empty
        /// list.
        /// </summary>
        public static bool GetMenu(bool isdebug) 
        {
            if (isdebug)
            {
                // The debug branch never contacts the server and fixes the menu to the entries
                // below, in this order.
                var mlist = new List<MainInfo>();

                #region 主页菜单
                mlist.Add(new MainInfo("仓库发货", "仓库发货", "storehouse_96px", "OutOneActivity"));
                mlist.Add(new MainInfo("汇总发货", "汇总发货", "storehouse_96px", "OutOneTotalActivity"));
                mlist.Add(new MainInfo("待检入库", "待检入库", "cart_96px", "InStorTmpActivity"));
                mlist.Add(new MainInfo("正式入库", "正式入库", "cart_96px", "InStorActivity"));
                mlist.Add(new MainInfo("出库", "出库", "purchase_96px", "OutStorActivity"));
                mlist.Add(new MainInfo("期初盘点", "期初盘点", "store_96px", "FirstcheckActivity"));
                mlist.Add(new MainInfo("盘点", "盘点", "store_96px", "CheckGoodsActivity"));
                mlist.Add(new MainInfo("复盘", "复盘", "store_96px", "CheckOneActivity"));
                mlist.Add(new MainInfo("库位调拨", "库位调拨", "cart_96px", "MoveLocationActivity"));
                mlist.Add(new MainInfo("领料", "领料", "purchase_96px", "GetMaterMainActivity"));
                mlist.Add(new MainInfo("包材领料计划", "包材领料计划", "purchase_96px", "GetPackPlanMainActivity"));
                mlist.Add(new MainInfo("原料领料计划", "原料领料计划", "purchase_96px", "GetMaterPlanDetailActivity"));
                mlist.Add(new MainInfo("退料", "退料", "purchase_96px", "BackMaterActivity"));
                mlist.Add(new MainInfo("蓝牙设置", "蓝牙设置", "bluetooth_96px", "BluetoothActivity"));
                mlist.Add(new MainInfo("下载资料", "下载资料", "download_96px", "BillDownActivity"));
                mlist.Add(new MainInfo("产品图片信息", "产品图片信息", "picture_96px", "GoodsNoActivity"));
                mlist.Add(new MainInfo("库存查询", "库存查询", "house_96px", "BatchStockNumActivity"));
                mlist.Add(new MainInfo("乳化投料", "乳化投料", "dew_96px", "EmulsifyCheckActivity"));
                mlist.Add(new MainInfo("快递单扫描", "快递单扫描", "barcode_folded_96px", "QRSendActivity"));
                mlist.Add(new MainInfo("补打二维码", "补打二维码", "barcode_folded_96px", "RePrintActivity"));
                mlist.Add(new MainInfo("ERP", "ERP", "umeng_socialize_wxcircle", "WebActivity"));
                #endregion

                _pdaMenuAdapter = mlist;
                return true;
            }
            else
            {
                // Request parameters go in a table built column by column: "appname" is sent as
                // "pda" and "md516" is sent empty.
                DataTable ldt_sendparm = new DataTable();
                ldt_sendparm = baseclass.gydatatable.of_AddColumn(ldt_sendparm, "appname", "pda");
                ldt_sendparm = baseclass.gydatatable.of_AddColumn(ldt_sendparm, "md516", "");//返回
                DataTable ldt_getdata;
                string message;
                // On any failure of the round trip the returned message is discarded and an empty
                // menu is installed, so callers see an empty list rather than an older one.
                if (!baseclass.ERPcommClient.Client_ERP.SendTextAndWaitTable("E-getmenu", ldt_sendparm, out ldt_getdata, out message))
                {//无界面权限
                    InitMenu(new DataTable());
                    return false;
                }
                // Reads the "menu2" table from the first row of the reply; null means the reply
                // has no such table.
                var ldt_menu = baseclass.gydatatable.of_GetDataTable(ldt_getdata, 0, "menu2");
                if (ldt_menu == null)
                {//无界面权限
                    InitMenu(new DataTable());
                    return false;
                }

                InitMenu(ldt_menu);

                return true;
            }

        }

        /// <summary>
        /// Rebuilds the cache from scratch on every call; a null or empty table leaves it empty.
        /// </summary>
        private static void InitMenu(DataTable adt_menu) 
        {
            _pdaMenuAdapter = new List<MainInfo>();
            if (adt_menu != null && adt_menu.Rows.Count > 0)
            {
                foreach (DataRow row in adt_menu.Rows)
                {
                    string parentId = baseclass.gydatatable.of_GetData(row, "parentId", "");//菜单父级
                    string id = baseclass.gydatatable.of_GetData(row, "id", "");//菜单id
                    string MenuText = baseclass.gydatatable.of_GetData(row, "MenuText", "");//菜单名称
                    string winname = baseclass.gydatatable.of_GetData(row, "winname", "");//显示名称
                    string pictureName = baseclass.gydatatable.of_GetData(row, "pictureName", "");//图标名称
                    string visible = baseclass.gydatatable.of_GetData(row, "visible", "");//是否显示
                    string netwinname = baseclass.gydatatable.of_GetData(row, "netwinname", "");//类名
                    // The flag is compared after upper-casing and trimming, so "y" and " Y " are
                    // shown while anything else, including an empty value, is skipped.
                    if (visible.ToUpper().Trim() == "Y")
                    {//显示
                        // Argument order follows the MainInfo constructor: winname fills MenuName
                        // and MenuText fills DisplayName. Rows are added in table order and
                        // duplicates are kept.
                        _pdaMenuAdapter.Add(new MainInfo(winname, MenuText, pictureName, netwinname));
                    }
                }
            }
        }
    }
}
