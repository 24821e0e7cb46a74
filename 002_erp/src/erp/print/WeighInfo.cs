/*
 * Holds the default Bluetooth scale settings and reads weights from that scale. WeighInfo exposes
 * name, address, unit, digit reversal and separator as static properties, cached in fields and
 * persisted through baseclass.MysysSet under the "bluetoothweigh" section. MergeWeigh opens an
 * RFCOMM socket to the bonded device with the given address and copies the reversal, unit and
 * separator settings from WeighInfo at connect time. It then parses the text the scale sends into
 * LastWeigh, either on demand via ReadLine and GetWeigh or continuously on a thread started by
 * ContinueRead. Disconnect or a failed read stops that thread.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;

namespace erp.print
{
    //蓝牙秤信息
    public class WeighInfo
    {
        /// <summary>蓝牙管理器</summary>
        public static BluetoothAdapter localAdapter;
        /// <summary>默认电子秤名称</summary>
        static string defaultBluetoothName;
        /// <summary>默认电子秤地址</summary>
        static string defaulBluetoothAddress;
        /// <summary>是否千克</summary>
        static string defaulWeighIsKG;
        /// <summary>是否逆向</summary>
        static string defaulWeighReverse;
        /// <summary>分割符</summary>
        static string defaulWeighSplit;
        /// <summary>默认绑定状态</summary>
        public static string Status
        {
            get
            {
                if (localAdapter == null)
                {
                    // Fetches the default adapter lazily and caches it in the shared localAdapter.
                    // It returns a text message rather than throwing, with the stored device name
                    // appended when Bluetooth is on.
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
                return $"设备{defaultBluetoothName}";
            }
        }
        /// <summary>默认电子秤名称</summary>
        public static string DefaultBluetoothName
        {
            set
            {
                // Setters update the cache and persist at once. Getters read the stored setting
                // only while the cached value is null or empty, so an empty saved value is read
                // again on every get.
                defaultBluetoothName = value;
                baseclass.MysysSet.of_SetMySysSet("bluetoothweigh", "name", value, ""); ;
            }
            get
            {
                if (string.IsNullOrEmpty(defaultBluetoothName))
                {
                    defaultBluetoothName = baseclass.MysysSet.of_GetMySysSet("bluetoothweigh", "name", "");
                }
                return defaultBluetoothName;
            }
        }
        /// <summary>默认电子秤地址</summary>
        public static string DefaulBluetoothAddress
        {
            set
            {
                defaulBluetoothAddress = value;
                baseclass.MysysSet.of_SetMySysSet("bluetoothweigh", "address", value, "");
            }
            get
            {
                if (string.IsNullOrEmpty(defaulBluetoothAddress))
                {
                    defaulBluetoothAddress = baseclass.MysysSet.of_GetMySysSet("bluetoothweigh", "address", "");
                }
                return defaulBluetoothAddress;
            }

        }
        /// <summary>是否千克 千克返回Y</summary>
        public static string DefaulWeighIsKG
        {
            set
            {
                defaulWeighIsKG = value;
                baseclass.MysysSet.of_SetMySysSet("bluetoothweigh", "iskg", value, "");
            }
            get
            {
                if (string.IsNullOrEmpty(defaulWeighIsKG))
                {
                    defaulWeighIsKG = baseclass.MysysSet.of_GetMySysSet("bluetoothweigh", "iskg", "");
                }
                return defaulWeighIsKG;
            }

        }
        /// <summary>是否逆向 返回Y</summary>
        public static string DefaulWeighReverse
        {
            set
            {
                defaulWeighReverse = value;
                baseclass.MysysSet.of_SetMySysSet("bluetoothweigh", "reverse", value, "");
            }
            get
            {
                if (string.IsNullOrEmpty(defaulWeighReverse))
                {
                    defaulWeighReverse = baseclass.MysysSet.of_GetMySysSet("bluetoothweigh", "reverse", "");
                }
                return defaulWeighReverse;
            }

        }
        /// <summary>分割符</summary>
        public static string DefaulWeighSplit
        {
            set
            {
                defaulWeighSplit = value;
                baseclass.MysysSet.of_SetMySysSet("bluetoothweigh", "split", value, ""); ;
            }
            get
            {
                if (string.IsNullOrEmpty(defaulWeighSplit))
                {
                    defaulWeighSplit = baseclass.MysysSet.of_GetMySysSet("bluetoothweigh", "split", "");
                }
                return defaulWeighSplit;
            }

        }
    }
}


namespace erp.print
{
    public class MergeWeigh : IDisposable
    {
        /// <summary>错误信息</summary>
        public string ErrMsg { get; private set; }
        /// <summary>是否已连接</summary>
        public bool Connected { get; private set; }
        /// <summary>
        /// Target address given to the constructor; Connect refuses to run when it is null or
        /// empty.
        /// </summary>
        string BluetoothAddress;
        BluetoothAdapter localAdapter;
        BluetoothDevice bluetoothDevice;
        BluetoothSocket sock;
        System.IO.Stream sReader;
        System.IO.Stream sWriter;
        /// <summary>秤根据什么符号分割 字符串</summary>
        string as_Split = "=";
        /// <summary>秤是否逆向</summary>
        bool ab_Reverse = true;
        /// <summary>按千克返回</summary>
        bool ab_IsKG = true;
        /// <summary>最近读取重量，未读取则为负数</summary>
        public decimal LastWeigh { get; private set; } = -1;
        /// <summary>初始化</summary>
        /// <param name="Address">蓝牙地址</param>
        public MergeWeigh(string Address)
        {
            // Resolves the adapter and the bonded device up front. Any early return leaves those
            // fields null, and Connect then either repeats the device lookup or reports why it
            // cannot proceed.
            BluetoothAddress = Address;
            if (string.IsNullOrEmpty(Address))
            {
                return;
            }
            // 挂载蓝牙套接字
            localAdapter = BluetoothAdapter.DefaultAdapter;
            if (localAdapter == null)
            {
                return;
            }
            if (!localAdapter.IsEnabled)
            {
                // Enable only requests that Bluetooth be turned on, so the next check can still
                // find it off and stop.
                localAdapter.Enable();
            }
            if (!localAdapter.IsEnabled)
            {
                return;
            }

            var list = new System.Collections.Generic.List<BluetoothDevice>(localAdapter.BondedDevices);
            int listCount = list.Count;
            if (listCount > 0)
            {
                foreach (var item in list)
                {
                    if (item.Address != BluetoothAddress)
                    {
                        continue;
                    }
                    bluetoothDevice = item;
                    break;
                }
            }

        }
        /// <summary>连接</summary>
        /// <returns>成功返回true失败返回false</returns>
        public bool Connect()
        {
            Connected = false;
            ErrMsg = "";
            if (string.IsNullOrEmpty(BluetoothAddress))
            {
                ErrMsg = "未找到默认的蓝牙电子秤,请先设置默认电子秤";
                return false;
            }
            // 挂载蓝牙套接字
            if (localAdapter == null)
            {
                ErrMsg = "无法识别蓝牙信息,请检查设备是否支持蓝牙";
                return false;
            }
            if (!localAdapter.IsEnabled)
            {
                localAdapter.Enable();
            }
            if (!localAdapter.IsEnabled)
            {
                ErrMsg = $"用户未按指示开启蓝牙:{BluetoothAddress}";
                return false;
            }
            if (bluetoothDevice == null)
            {
                foreach (var device in localAdapter.BondedDevices)
                {
                    if (device.Address == BluetoothAddress) { bluetoothDevice = device; break; }
                }
            }
            if (bluetoothDevice == null)
            {
                ErrMsg = $"未找到该设备:{BluetoothAddress}";
                return false;
            }
            try
            {
                // One retry: a failed first attempt closes the half-open socket, waits 100 ms and
                // creates a fresh one. A second failure is reported in ErrMsg.
                sock = bluetoothDevice.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));
                sock.Connect();
            }
            catch (Exception)
            {
                if (sock != null)
                {
                    sock.Close();
                    sock.Dispose();
                    sock = null;
                }
                Thread.Sleep(100);
                try
                {
                    sock = bluetoothDevice.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));
                    sock.Connect();
                }
                catch (Exception ex)
                {
                    ErrMsg = $"连接失败:{ex.Message}";
                    return false;
                }
            }
            // LastWeigh moves from -1 to 0 here, so callers can tell a connected scale with no
            // reading yet from a disconnected one.
            Connected = true;
            LastWeigh = 0;
            Thread.Sleep(100);

            sReader = sock.InputStream;
            sWriter = sock.OutputStream;

            // Reversal, unit and separator are copied from WeighInfo only at connect time, so
            // settings changed later take effect on the next Connect. Only the exact value "Y"
            // turns reversal or kilogram conversion on.
            if (WeighInfo.DefaulWeighReverse == "Y")
            {
                ab_Reverse = true;
            }
            else
            {
                ab_Reverse = false;
            }
            if (WeighInfo.DefaulWeighIsKG == "Y")
            {
                ab_IsKG = true;
            }
            else
            {
                ab_IsKG = false;
            }
            as_Split = WeighInfo.DefaulWeighSplit;

            return true;
        }
        /// <summary>是否已连接</summary>
        public bool IsConnect()
        {
            if (sock == null)
            {
                return false;
            }
            // Reports the socket's own state, which can differ from Connected: ReadLine clears
            // Connected on a read error without closing the socket.
            return sock.IsConnected;
        }
        #region 操作蓝牙
        private void Write(string str)
        {
            //编码为gbk其实就是54936
            byte[] b = Encoding.GetEncoding(54936).GetBytes(str);
            Write(b);
        }
        /// <summary>
        /// Drops data without notice when not connected, so writes before Connect or after a read
        /// failure have no effect.
        /// </summary>
        private void Write(byte[] str)
        {
            if (!Connected)
            {
                return;
            }
            sWriter.Write(str, 0, str.Length);
        }
        /// <summary>读取一行字符</summary>
        /// <returns>成功,返回字符串，不成功，返回NULL</returns>
        public string ReadLine()
        {
            if (!Connected)
            {
                return null;
            }

            try
            {
                // One Read call returns whatever bytes are available, up to 1024, not a full line.
                // A reading split across two calls is decoded as two fragments, and a read
                // returning 0 bytes yields an empty string.
                byte[] buffer = new byte[1024];
                int bytesRead = sReader.Read(buffer, 0, buffer.Length);
                string receivedData = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                return receivedData;
            }
            catch (Exception ex)
            {
                ErrMsg = $"读取失败:{ex.Message}";
                // Clearing Connected ends the ContinueRead loop.
                Connected = false;
                return null;
            }

        }
        /// <summary>断开</summary>
        public void Disconnect()
        {
            // Each resource is released in its own try, so one failure does not stop the rest.
            LastWeigh = -1;
            Connected = false;
            try
            {
                if (sReader != null)
                {
                    sReader.Close();
                }
                sReader.Dispose();
            }
            catch { }
            try
            {
                if (sWriter != null)
                {
                    sWriter.Close();
                }
                sWriter.Dispose();
            }
            catch { }
            try
            {
                if (sock != null)
                { sock.Close(); }
                sock.Dispose();
            }
            catch { }
            // The adapter and device are disposed and nulled, so Connect on this same instance
            // afterwards fails with the adapter message. Create a new MergeWeigh to reconnect.
            if (localAdapter != null)
            {
                localAdapter.Dispose();
                localAdapter = null;
            }
            if (bluetoothDevice != null)
            {
                bluetoothDevice.Dispose();
                bluetoothDevice = null;
            }

            sReader = null;
            sWriter = null;
            sock = null;

            // Callers of Disconnect and Dispose block for this extra second.
            Thread.Sleep(1000);
        }
        /// <summary>释放蓝牙信息</summary>
        public void Dispose()
        {
            Disconnect();
        }
        public bool ContinueRead()
        {
            if (!Connected)
            {
                ErrMsg = "蓝牙未连接";
                return false;
            }
            // Polls every 100 ms on a new thread. Each successful parse updates LastWeigh, and
            // failed parses leave it unchanged. When Connected turns false the loop exits and
            // LastWeigh is reset to -1. Each call starts another thread.
            System.Threading.Thread thread = new Thread(new ThreadStart(() =>
            {
                while (Connected)
                {
                    Thread.Sleep(100);
                    string str = ReadLine();
                    GetWeigh(str, out decimal getWeigh);
                }
                LastWeigh = -1;
            }));
            thread.Start();
            return true;
        }
        /// <summary>解析重量</summary>
        /// <param name="str">蓝牙收到的字符串</param>
        /// <param name="weight">如果解析正确则为重量不正确为0</param>
        /// <returns>如果解析正确则为true,不正确则false</returns>
        public bool GetWeigh(string str, out decimal weight)
        {
            weight = 0;
            // Frames shorter than 5 characters are rejected before splitting.
            if (string.IsNullOrEmpty(str) || str.Length < 5)
            {
                return false;
            }
            var d1 = str.Split(new string[] { as_Split }, StringSplitOptions.RemoveEmptyEntries);
            if (d1.Length < 2)
            {
                return false;
            }

            // Picks the middle field when there are more than three, otherwise the second, then
            // takes the longest of it and its neighbours, with ties keeping the middle one. With
            // separator "=" and input "=005.0=005.0=005.0" there are three fields, so the index is
            // 1 and every field is "005.0". Reversed this is "0.500", which parses as 0.500 and
            // becomes 500 with kilograms on.
            int ii = 1;
            if (d1.Length > 3)
            {
                ii = d1.Length / 2;
            }
            if (d1.Length - 1 < ii)
            {
                ii = d1.Length - 1;
            }
            var w1 = d1[ii];

            string w0 = d1[ii - 1];
            string w2 = "";
            if (d1.Length > ii + 1)
            {
                w2 = d1[ii + 1];
            }

            //1是可能的重量字符串 2是上一秒可能的重量字符串 3是下一秒可能的重量字符串
            if (w0.Length > w1.Length)
            {
                w1 = w0;
            }
            if (w2.Length > w1.Length)
            {
                w1 = w2;
            }

            string str2 = w1;
            if (ab_Reverse)
            {
                str2 = Reverse(str2);
            }
            str2 = str2.Replace(" ", "");
            // Strings starting with '.' are rejected, even though they would parse.
            if (str2.StartsWith("."))
            {
                return false;
            }
            // Parsing uses the current culture's number format, so whether '.' is read as the
            // decimal point depends on the device locale.
            if (!decimal.TryParse(str2, out decimal weigh))
            {
                return false;
            }
            // The scale value is treated as kilograms and multiplied by 1000 when IsKG is on;
            // otherwise it is kept as sent.
            if (ab_IsKG)
            {
                weigh = weigh * 1000;
            }
            weight = weigh;
            LastWeigh = weigh;
            return true;
        }
        /// <summary>
        /// Reverses character by character, so "005.0" becomes "0.500".
        /// </summary>
        private static string Reverse(string source)
        {
            char[] charArray = source.ToCharArray();
            string result = string.Empty;
            for (int i = charArray.Length - 1; i > -1; i--)
            {
                result += charArray[i];
            }
            return result;
        }
        #endregion

    }
}
