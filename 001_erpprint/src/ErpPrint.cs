/*
 * Reports Bluetooth readiness and keeps the default printer's name, address and type. Each value
 * is cached in a static field and backed by the MysysSet store under the "bluetooth" section.
 * Getters go to the store only while the cache is null or empty, and setters update the cache and
 * the store together.
 */
using Android.Bluetooth;
using baseclass;

namespace erp.print
{
    class ErpPrint
    {



        public static BluetoothAdapter localAdapter;

        /// <summary>
        /// Fetches the default adapter lazily, then checks in order: no adapter, adapter switched
        /// off, and finally the device text.
        /// </summary>
        public static string Status
        {
            get
            {
                if (localAdapter == null)
                {
                    localAdapter = BluetoothAdapter.DefaultAdapter;
                }
                if (localAdapter == null)
                {
                    return "无法识别蓝牙";
                }
                if (!localAdapter.IsEnabled)
                {
                    return "蓝牙未打开";
                }

                // Reads the cached field rather than DefaultBluetoothName, so the name appears
                // only after that property's getter or setter has filled it; until then the text
                // is only the fixed prefix.
                return $"设备{defaultBluetoothName}";
            }
        }

        static string defaultBluetoothName = null;

        static string defaulBluetoothAddress = null;

        static string defaulBluetoothType = null;

        public static string DefaultBluetoothName
        {
            get
            {
                // An empty stored value leaves the cache empty, so every later read goes back to
                // the store.
                if (string.IsNullOrEmpty(defaultBluetoothName))
                {
                    defaultBluetoothName = MysysSet.of_GetMySysSet("bluetooth", "name");
                }
                return defaultBluetoothName;
            }
            set
            {
                defaultBluetoothName = value;
                MysysSet.of_SetMySysSet("bluetooth", "name", value, "");
            }
        }
        public static string DefaulBluetoothAddress
        {
            get
            {
                if (string.IsNullOrEmpty(defaulBluetoothAddress))
                {
                    defaulBluetoothAddress = MysysSet.of_GetMySysSet("bluetooth", "address");
                }
                return defaulBluetoothAddress;
            }
            set
            {
                defaulBluetoothAddress = value;
                MysysSet.of_SetMySysSet("bluetooth", "address", value, "");
            }
        }

        public static string DefaulBluetoothType
        {
            get
            {
                if (string.IsNullOrEmpty(defaulBluetoothType))
                {
                    defaulBluetoothType = MysysSet.of_GetMySysSet("bluetooth", "type");
                }
                return defaulBluetoothType;
            }
            set
            {
                defaulBluetoothType = value;
                MysysSet.of_SetMySysSet("bluetooth", "type", value, "");
            }
        }
    }
}
