using System;
using System.Collections.Generic;
using System.Text;
using Android.Bluetooth;
using Java.Util;
using System.IO;
using Android.Content;

namespace erp.print
{
    using erp;
    /// <summary>
    /// Bluetooth label printer driver. Each draw call writes its command at once in the dialect
    /// chosen by printType, so calls must follow the printer's order: drawInit, then draw commands,
    /// then drawPrint.
    /// </summary>
    public class MergePrint : IDisposable
    {
        /// <summary>
        /// 获取错误消息
        /// </summary>
        public string ErrMsg { get; private set; }
        /// <summary>
        /// 返回是否成功连接到设备
        /// </summary>
        public Boolean Connected { get; private set; }

        string BluetoothAddress;
        BluetoothAdapter localAdapter;
        BluetoothDevice bluetoothDevice;
        BluetoothSocket sock;
        Stream sReader;
        Stream sWriter;

        public PrintType printType;
        public PaperType paperType;

        /// <summary>
        /// Only finds the paired device; no connection is made until Connect. Early returns leave
        /// fields null, and Connect reports the reason.
        /// </summary>
        public MergePrint(string Address, PaperType paperType = PaperType.LabelPaper)
        {
            this.paperType = paperType;
            BluetoothAddress = Address;
            if (string.IsNullOrEmpty(Address)) { return; }
            localAdapter = BluetoothAdapter.DefaultAdapter;
            if (localAdapter == null) { return; }
            if (!localAdapter.IsEnabled)
            {
                // Enable only starts switching the adapter on, so the check below can still see it
                // off.
                localAdapter.Enable();
            }
            if (!localAdapter.IsEnabled) { return; }
            // Only bonded devices are searched, matched by exact address string.
            List<BluetoothDevice> LocalDevices = new List<BluetoothDevice>(localAdapter.BondedDevices);
            var s = LocalDevices.Count;
            if (s > 0)
            {
                foreach (var device in LocalDevices)
                {
                    if (device.Address == BluetoothAddress)
                    {
                        bluetoothDevice = device;
                        return;
                    }
                }
            }
        }

        public bool Connect()
        {
            Connected = false;
            ErrMsg = "";
            if (string.IsNullOrEmpty(BluetoothAddress))
            {
                ErrMsg = "未找到默认的蓝牙打印机,请先设置默认打印机"; return false;
            }
            if (localAdapter == null)
            {
                ErrMsg = "无法识别蓝牙信息,请检查设备是否支持蓝牙"; return false;
            }
            if (!localAdapter.IsEnabled)
            {
                localAdapter.Enable();
            }
            if (!localAdapter.IsEnabled)
            {
                ErrMsg = string.Format("用户未按指示开启蓝牙:{0}", BluetoothAddress); return false;
            }
            // Looked up again in case Bluetooth was off when the constructor ran.
            if (bluetoothDevice == null)
            {
                foreach (var device in localAdapter.BondedDevices)
                {
                    if (device.Address == BluetoothAddress) { bluetoothDevice = device; break; }
                }
            }
            if (bluetoothDevice == null)
            {
                ErrMsg = string.Format("未找到该设备:{0}", BluetoothAddress); return false;
            }

            //连接蓝牙
            try
            {
                var uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                sock = bluetoothDevice.CreateRfcommSocketToServiceRecord(uuid);
                sock.Connect();
                // Short pause after connecting, before the streams are used.
                System.Threading.Thread.Sleep(200);
            }
            catch
            {
                // There is one retry: the failed socket is closed first, and 200 ms pass before a
                // new one is opened.
                if (sock != null)
                {
                    sock.Close();
                    sock.Dispose();
                    sock = null;
                }
                System.Threading.Thread.Sleep(200);
                try
                {
                    var uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                    sock = bluetoothDevice.CreateRfcommSocketToServiceRecord(uuid);
                    sock.Connect();
                    System.Threading.Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    ErrMsg = string.Format("连接失败:{0}", ex.Message);
                    return false;
                }
            }

            Connected = true;
            // The streams are taken only after a successful connect. Write and ReadLine do nothing
            // while Connected is false.
            sReader = sock.InputStream;
            sWriter = sock.OutputStream;
            return true;
        }

        public bool IsConnect()
        {
            if (sock == null) {
                return false;
                
            }
            // Reports the socket state, which can differ from Connected.
            return sock.IsConnected;
        }



        void Write(string str)
        {
            // All command text is encoded with code page 54936, not UTF-8.
            var buffer = Encoding.GetEncoding(54936).GetBytes(str);
            Write(buffer);
        }

        void Write(byte[] str)
        {
            // Writes made while disconnected are dropped without an error.
            if (!Connected) { return; }
            sWriter.Write(str, 0, str.Length);
        }

        /// <summary>
        /// 断开设备的连接
        /// </summary>
        public void Disconnect()
        {
            // Each close sits in its own try, so one failure does not skip the rest.
            try
            {
                if (sReader != null) { sReader.Close(); }
                sReader.Dispose();
            }
            catch
            {
            }
            try
            {
                if (sWriter != null) { sWriter.Close(); }
                sWriter.Dispose();
            }
            catch
            {
            }
            try
            {
                if (sock != null) { sock.Close(); }
                sock.Dispose();
            }
            catch
            {

            }

            if (localAdapter != null)
            {
                // The adapter and device are released as well, so a later Connect on this instance
                // fails on the null adapter. A new MergePrint is needed to print again.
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
            Connected = false;
        }

        /// <summary>
        /// 从Reader中读取一次数据
        /// </summary>
        /// <returns></returns>
        public string ReadLine()
        {
            if (!Connected) { return null; }
            var buffer = new byte[1024];
            // A single Read returns whatever has arrived, up to 1024 bytes, not a whole line. It
            // blocks until data arrives or the stream ends.
            int cnt = sReader.Read(buffer, 0, buffer.Length);
            string strResult = Encoding.UTF8.GetString(buffer, 0, cnt);
            return strResult;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Defaults are a 30×30 mm label, a 2 mm gap and density 10. Gap, density and the reference
        /// point are sent only by drawInit, so their setters must run before it.
        /// </summary>
        int width = 30, height = 30, gap = 2, density = 10;
        /// <summary>
        /// 设置间隙 mm
        /// </summary>
        /// <param name="gap"></param>
        public void SetGAP(int gap)
        {
            this.gap = gap;
        }
        /// <summary>
        /// 设置浓度（1~15）
        /// </summary>
        /// <param name="density"></param>
        public void SetDensity(int density)
        {
            this.density = density;
        }
        /// <summary>
        /// 设置scroll画图的起点
        /// </summary>
        /// <param name="refeenceX">X起点 mm</param>
        /// <param name="refeenceY">Y起点 mm</param>
        public void SetRefeence(int refeenceX, int refeenceY)
        {
            this.refeenceX = refeenceX;
            this.refeenceY = refeenceY;
        }

        /// <summary>
        /// 创建图片 初始化基础数据
        /// </summary>
        /// <param name="width">纸张宽度 mm</param>
        /// <param name="height">纸张高度 mm</param>
        public void drawInit(int width, int height, PrintType printType)
        {
            this.width = width;
            this.height = height;
            this.printType = printType;
            // An unrecognised printType sends nothing, here and in every draw method.
            switch (printType)
            {
                case PrintType.jiabo://佳博打印机
                    Write(string.Format("SIZE {0} mm,{1} mm\r\n", width, height));
                    if (paperType == PaperType.LabelPaper) { Write(string.Format("GAP {0} mm,{0} mm\r\n", gap)); }
                    Write(string.Format("DENSITY {0}\r\n", density));
                    Write(string.Format("REFERENCE {0},{1}\r\n", refeenceX, refeenceY));
                    Write("CLS\r\n");
                    break;
                case PrintType.zicox://zicox打印机
                    // Label height is sent as height*8, so 30 gives 240.
                    Write(string.Format("! 0 200 200 {0} 1\r\n", height * 8));
                    // Density is scaled down by integer division: 10 gives 2 and 4 gives 0.
                    Write(string.Format("CONTRAST {0}\r\n", density / 5));
                    if (paperType == PaperType.LabelPaper) { Write("GAP-SENSE\r\n"); }
                    if (paperType == PaperType.RollPaper) { Write("PREFEED 20\r\n"); }
                    break;
                case PrintType.tsc://tsc打印机
                    Write(string.Format("SIZE {0} mm,{1} mm\r\n", width, height));
                    if (paperType == PaperType.LabelPaper) { Write(string.Format("GAP {0} mm,{0} mm\r\n", gap)); }
                    Write(string.Format("DIRECTION {0}\r\n", 1));
                    Write(string.Format("DENSITY {0}\r\n", density));
                    Write(string.Format("REFERENCE {0},{1}\r\n", refeenceX, refeenceY));
                    Write("CLS\r\n");
                    break;
            }
        }
        /// <summary>
        /// 创建图片 初始化基础数据
        /// </summary>
        /// <param name="width">纸张宽度 mm</param>
        /// <param name="height">纸张高度 mm</param>
        /// <param name="printType">打印机类型</param>
        public void drawInit(int width, int height, string printType)
        {
            // An unknown name leaves printType as it was before this call.
            switch (printType)
            {
                case "jb": this.printType = PrintType.jiabo; break;
                case "zp": this.printType = PrintType.zicox; break;
                case "tsc": this.printType = PrintType.tsc; break;
            };
            drawInit(width, height, this.printType);
        }
        /// <summary>
        /// 创建图片 初始化基础数据
        /// </summary>
        /// <param name="width">纸张宽度 mm</param>
        /// <param name="height">纸张高度 mm</param>
        public void drawInit(int width, int height)
        {
            switch (ErpPrint.DefaulBluetoothType)
            {
                case "jb": this.printType = PrintType.jiabo; break;
                case "zp": this.printType = PrintType.zicox; break;
                case "tsc": this.printType = PrintType.tsc; break;
            };
            drawInit(width, height, printType);
        }
        /// <summary>
        /// 创建文字
        /// </summary>
        /// <param name="text">文字内容</param>
        /// <param name="x">起点 x mm</param>
        /// <param name="y">起点 y mm</param>
        /// <param name="larger">字体尺寸倍数（1，2）</param>
        /// <param name="typeface">字体名称（打印机内部字体 zp存在问题）</param>
        public void drawText(string text, int x, int y, int larger = 1, string typeface = "FONT001")
        {
            string cmd = text;
            // Any size other than 1 or 2 becomes 1.
            if (larger != 1 && larger != 2) { larger = 1; }
            switch (printType)
            {
                case PrintType.jiabo:
                    // typeface is used only for tsc; jiabo always uses the font named here.
                    cmd = string.Format("TEXT {0},{1},\"TSS24.BF2\",0,{2},{2},\"{3}\"\r\n", x, y, larger, text);
                    Write(cmd);
                    break;
                case PrintType.zicox:
                    cmd = string.Format("TEXT 16 0 {0} {1} {2}\r\n", x, y, text);
                    if (larger == 2)
                    {
                        // Magnification is printer state, so it is reset after the line to keep
                        // later text from being enlarged.
                        Write("SETMAG 2 2\r\n");
                        Write(cmd);
                        Write("SETMAG 0 0\r\n");
                    }
                    else
                    {
                        Write(cmd);
                    }
                    break;
                case PrintType.tsc:
                    cmd = string.Format("TEXT {0},{1},\"{2}\",0,{3},{3},\"{4}\"\r\n", x, y, typeface, larger, text);
                    Write(cmd);
                    break;
            }
        }
        /// <summary>
        /// 创建条形码
        /// </summary>
        /// <param name="text">文字内容</param>
        /// <param name="x">起点 x mm</param>
        /// <param name="y">起点 y mm</param>
        /// <param name="barheight">条码高度</param>
        public void drawBarcode(string text, int x, int y, int barheight)
        {
            string cmd = text;
            switch (printType)
            {
                case PrintType.jiabo:
                case PrintType.tsc:
                    // jiabo and tsc share one command, while zicox takes the height before the
                    // position.
                    cmd = string.Format("BARCODE {0},{1},\"128\",{2},0,0,2,2,\"{3}\"\r\n", x, y, barheight, text);
                    Write(cmd);
                    break;
                case PrintType.zicox:
                    cmd = string.Format("BARCODE 128 1 1 {2} {0} {1} {3}\r\n", x, y, barheight, text);
                    Write(cmd);
                    break;
            }
        }

        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="text">文字内容</param>
        /// <param name="x">起点 x mm</param>
        /// <param name="y">起点 y mm</param>
        /// <param name="linewidth">条码/线的宽度</param>
        public void drawQRcode(string text, int x, int y, int linewidth = 7)
        {
            string cmd = text;
            switch (printType)
            {
                case PrintType.jiabo:
                case PrintType.tsc:
                    cmd = string.Format("QRCODE {0},{1},L,{2},A,0,\"{3}\"\r\n", x, y, linewidth, text);
                    Write(cmd);
                    break;
                case PrintType.zicox:
                    // For zicox, the QR data goes out as a separate line between BARCODE QR and
                    // ENDQR.
                    Write(string.Format("BARCODE QR {0} {1} M 2 U {2}\r\n", x, y, linewidth));
                    Write(string.Format("LNoneMA, {0}\r\n", text));
                    Write("ENDQR\r\n");
                    break;
            }
        }

        /// <summary>
        /// 创建划线
        /// </summary>
        /// <param name="x0">x坐标起点</param>
        /// <param name="y0">y坐标起点</param>
        /// <param name="x1">x坐标终点</param>
        /// <param name="y1">y坐标终点</param>
        /// <param name="linewidth">线的宽度</param>
        public void drawLine(int x0, int y0, int x1, int y1, int linewidth = 1)
        {
            switch (printType)
            {
                case PrintType.jiabo:
                case PrintType.tsc:
                    int xs = 0, ys = 0;//x让y长度，y让x长度
                    // BAR takes a width and a height, so only vertical or horizontal lines are
                    // drawn. For example, (10,5)-(10,40) with width 2 gives BAR 10,5,2,35. Any
                    // other line sends a 0×0 bar.
                    if (x0 == x1) { xs = linewidth; ys = y1 - y0; }
                    if (y0 == y1) { xs = x1 - x0; ys = linewidth; }
                    Write(string.Format("BAR {0},{1},{2},{3}\r\n", x0, y0, xs, ys));
                    break;
                case PrintType.zicox:
                    Write(string.Format("LINE {0} {1} {2} {3} {4}\r\n", x0, y0, x1, y1, linewidth));
                    break;
            }
        }

        /// <summary>
        /// 创建图片
        /// </summary>
        public void drawBitMap(int x,int y,int w,int h, byte[] b)
        {
            //BITMAP x,y,width,height,mode,data（strings）
            switch (printType)
            {
                case PrintType.jiabo:
                case PrintType.tsc:
                    // The header, the raw bitmap bytes and the line end go out as separate writes,
                    // and b is sent unencoded.
                    Write(string.Format("BITMAP {0},{1},{2},{3},0,", x, y, w,h));
                    Write(b);
                    Write("\r\n");
                    break;
                case PrintType.zicox:
                    Write("CG ");
                    Write(b);
                    Write("\r\n");
                    break;
            }
        }

        int refeenceX = 0, refeenceY = 0;//坐标起点
        public const bool Sense = true;

        /// <summary>
        /// 打印纸张
        /// </summary>
        /// <param name="number">打印份数</param>
        public void drawPrint(int number = 1)
        {

            switch (printType)
            {
                case PrintType.jiabo:
                case PrintType.tsc:
                    Write(string.Format("PRINT {0}\r\n", number));
                    break;
                case PrintType.zicox:
                    // zicox gets FORM before PRINT only on label paper.
                    if (paperType == PaperType.LabelPaper) { Write("FORM\r\n"); }
                    Write("PRINT\r\n"); break;
            }
            // Pauses 200 ms after each print command before returning.
            System.Threading.Thread.Sleep(200);
        }
    }
}
