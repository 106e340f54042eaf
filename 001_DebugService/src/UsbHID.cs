/*
 * Wraps the native UsbHid.dll as a static, process-wide channel to an emulator that exchanges
 * fixed 65-byte HID packages. UsbInit opens the device once and sets Connected. Dispose closes it.
 * Sending goes through SendData, which lets one thread at a time pass a ManualResetEventSlim gate,
 * sends the package, and turns a nonzero write state (or, for sync sends, a nonzero read state)
 * into an exception. Receiving takes two calls in order: StartRevData starts the native read and
 * checks its state, then GetRevData copies the result into ReadBuf or a caller's buffer. SendBuf
 * and ReadBuf are single shared arrays, so every caller sees the same contents.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DebugService
{
    #region UsbHID
    /// <summary>
    /// HID 通讯数据块(固定65个字节)
    /// </summary>
    public class UsbHID
    {
        /// <summary>
        /// 当前发送缓冲区
        /// </summary>
        private static byte[] _sendBuf = new byte[USB_BUF_SIZE];
        /// <summary>
        /// 当前读取缓冲区
        /// </summary>
        private static byte[] _readBuf = new byte[USB_BUF_SIZE];
        /// <summary>
        /// 是否初始化USB
        /// </summary>
        private static bool _usbInited = false;
        /// <summary>
        /// The gate starts signaled, so the first send passes at once. SendData resets it while a
        /// package is in flight and sets it again when done. UsbInit also sets it.
        /// </summary>
        private static ManualResetEventSlim _deviceFree = new ManualResetEventSlim(true);

        /// <summary>
        /// The native entry points below use the Cdecl convention. The state getters report 0 for
        /// success and anything else for failure, as the wrappers' own comments state.
        /// </summary>
        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HID_Init(uint pid, uint vid);
        //HID_Destroy
        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HID_Destroy();
        //HID_RevData
        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_RevData();
        /// <summary>
        /// SendData ignores this return value and judges the transfer only by HID_GetWriteState
        /// afterwards.
        /// </summary>
        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_SendPackage(byte[] dat, bool sync);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_GetRevData(byte[] dat);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_SetReadTimeout(uint tm);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_SetWriteTimeout(uint tm);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_GetReadState();

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_GetWriteState();

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_GetRevState();

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_GetErrCode();

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint HID_GetLastError();

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_SetReadNumber(uint num);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_SetWriteNumber(uint num);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void HID_ResetParameters();

        /// <summary>
        /// These memory helpers are public so other classes can fill and clear packages through the
        /// same native library.
        /// </summary>
        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void MemCopy(byte[] dst, int dstOffset, byte[] src, int srcOffset, int length);

        /// <summary>
        /// This binds the same native MemCopy export, but with uint arrays instead of byte arrays.
        /// </summary>
        [DllImport("UsbHid.dll", EntryPoint = "MemCopy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void MemCopy32(uint[] dst, int dstOffset, uint[] src, int srcOffset, int length);

        [DllImport("UsbHid.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void MemSet(byte[] dst, int dstOffset, int val, int length);

        /// <summary>
        /// 通讯块的最大长度65
        /// </summary>
        public const byte USB_BUF_SIZE = 65;

        /// <summary>
        /// 发送缓冲区0-65,下标从0开始
        /// </summary>
        public static byte[] SendBuf
        {
            get
            {
                // Returns the shared array itself, so callers fill it in place and then call Send.
                // A concurrent caller writing it at the same time would change the package being
                // built.
                return _sendBuf;
            }
        }

        /// <summary>
        /// 读取缓冲区0-65
        /// </summary>
        public static byte[] ReadBuf
        {
            get
            {
                // Returns the shared array, so its contents are replaced by every parameterless
                // GetRevData call.
                return _readBuf;
            }
        }

        /// <summary>
        /// USB仿真器是否已经连接
        /// </summary>
        public static bool Connected
        {
            // Set to true only after HID_Init succeeds, and back to false by Dispose.
            get;
            private set;
        }

        /// <summary>
        /// 读取数据超时时间（单位为ms）
        /// </summary>
        /// <param name="value"></param>
        public static void SetReadTimeout(uint value)
        {
            // The value goes straight to the native layer, with no range check here.
            HID_SetReadTimeout(value);
        }

        /// <summary>
        /// 写入数据超时时间（单位为ms）
        /// </summary>
        /// <param name="value"></param>
        public static void SetWriteTimeout(uint value)
        {
            HID_SetWriteTimeout(value);
        }

        /// <summary>
        /// 设置下一次会读取数据的次数，默认为65字节，最大为4662字节
        /// </summary>
        /// <param name="value">读取的次数（1至72）</param>
        public static void SetReadCount(uint value)
        {
            // The value is passed on unchanged; nothing here enforces the documented range.
            HID_SetReadNumber(value);
        }

        /// <summary>
        /// 设置下一次会写入数据的次数，默认为65字节，最大为4662字节
        /// </summary>
        /// <param name="value">写入的次数（1至72）</param>
        public static void SetWriteCount(uint value)
        {
            HID_SetWriteNumber(value);
        }

        /// <summary>
        /// 获取USB读取数据的状态
        /// </summary>
        /// <returns>状态码(0:成功,其他:失败)</returns>
        public static uint GetReadState()
        {
            return HID_GetReadState();
        }

        /// <summary>
        /// 获取USB写入数据的状态
        /// </summary>
        /// <returns>状态码(0:成功,其他:失败)</returns>
        public static uint GetWriteState()
        {
            return HID_GetWriteState();
        }

        /// <summary>
        /// USB端口数据接收的状态
        /// </summary>
        /// <returns>状态码(0:成功,其他:失败)</returns>
        public static uint GetRevState()
        {
            return HID_GetRevState();
        }

        /// <summary>
        /// 获取USB的硬件错误代码
        /// 返回值意义:
        /// 1:读取数据失败
        /// 2:写入数据失败
        /// 3:读取超时
        /// 4:写入超时
        /// 5:下位机没有应答信号
        /// 6:CRC检验失败
        /// </summary>
        /// <returns></returns>
        public static uint GetLastError()
        {
            return HID_GetLastError();
        }

        /// <summary>
        /// 初始化USB
        /// </summary>
        /// <param name="pid">USB 产品ID</param>
        /// <param name="vid">USB 厂商ID</param>
        public static void UsbInit(uint pid, uint vid)
        {
            // Repeated calls skip HID_Init. If HID_Init fails, Connected and _usbInited both stay
            // false, so a later call tries again.
            if (!_usbInited)
            {
                Connected = false;

                if (!HID_Init(pid, vid))
                {
                    DebugServiceGlobal.ErrorOutput("Usb初始化失败");
                    throw new Exception("Usb初始化失败");
                }

                DebugServiceGlobal.DebugOutput("Usb初始化成功");

                Connected = true;

                _usbInited = true;
            }
            // This runs on every call, including ones where the device was already initialized, so
            // calling UsbInit also reopens the send gate.
            _deviceFree.Set();
        }

        /// <summary>
        /// 释放USB
        /// </summary>
        public static void Dispose()
        {
            // Does nothing when the device is not initialized. If HID_Destroy fails, the flags
            // stay set and the exception propagates, so Dispose can be called again.
            if (_usbInited)
            {
                if (!HID_Destroy())
                {
                    DebugServiceGlobal.ErrorOutput("Usb释放失败");
                    throw new Exception("Usb释放失败");
                }

                DebugServiceGlobal.DebugOutput("Usb释放成功");
                Connected = false;
                _usbInited = false;
            }
        }

        /// <summary>
        /// 发送65字节的数据块(待发送数据是SendBuf)
        /// </summary>
        public static void Send(bool sync = true)
        {
            // Sends the shared SendBuf. With the default sync value of true, it also requires an
            // acknowledgement read state of 0.
            SendData(SendBuf, sync);
        }

        /// <summary>
        /// 发送数据[65个字节]
        /// </summary>
        /// <param name="dat"></param>
        public static void SendData(byte[] dat, bool sync)
        {
            UInt32 state = 0;
            try
            {
                // Wait and Reset are taken together under the lock, so only one thread at a time
                // passes the gate.
                lock (_deviceFree)
                {
                    _deviceFree.Wait();
                    _deviceFree.Reset();
                }
                // Validation runs after the gate is taken. Any throw here reaches the finally
                // block, which reopens the gate for the next sender.
                if (dat == null)
                {
                    DebugServiceGlobal.ErrorOutput("发送的数据为null");
                    throw new Exception("发送的数据为null");
                }

                // Only arrays longer than 65 bytes are rejected; shorter arrays are passed to the
                // native send as they are.
                if (dat.Length > USB_BUF_SIZE)
                {
                    DebugServiceGlobal.ErrorOutput("数据太长");
                    throw new Exception("数据太长");
                }

                // The write state is read after this package is sent, so a nonzero value reports
                // this transfer. The throw below fires after the package has been logged.
                HID_SendPackage(dat, sync);

                state = GetWriteState();

                DebugServiceGlobal.DebugOutput(DebugServiceGlobal.GetDatString("DebugService Send:", dat, dat.Length));

                // A failed write is logged twice, once as the normal send trace and once as an
                // error, before the exception carries the state and the native last-error code.
                if (state != 0)
                {
                    DebugServiceGlobal.ErrorOutput(DebugServiceGlobal.GetDatString("USB端口发送失败", dat, dat.Length));
                    throw new Exception(string.Format("USB端口发送失败:state:{0},Error:{1}", state, GetLastError()));
                }

                //读取是否有应答信息
                if (sync)
                {
                    state = GetReadState();
                    if (state != 0)
                    {
                        DebugServiceGlobal.ErrorOutput(DebugServiceGlobal.GetDatString("下位机没有应答", dat, dat.Length));
                        throw new Exception(string.Format("下位机没有应答:SendData():state:{0},Error:{1}", state, GetLastError()));
                    }
                }
            }
            finally
            {
                // Reopens the gate on success and on every exception above, so one failed transfer
                // does not block all later sends.
                _deviceFree.Set();
            }
        }

        /// <summary>
        /// 开始读取数据(获取信息前必须调用)
        /// </summary>
        public static void StartRevData()
        {
            // This method does not take the send gate. If receives can overlap sends from other
            // threads, callers have to order them themselves.
            UInt32 state = 0;

            // The return value of HID_RevData is not used; success is decided only by the read
            // state fetched next.
            HID_RevData();

            state = GetReadState();
            if (state != 0)
            {
                DebugServiceGlobal.ErrorOutput("USB端口接收失败");
                throw new System.Exception(string.Format("USB端口接收失败:StartRevData():state:{0},Error:{1}", state, GetLastError()));
            }
        }

        /// <summary>
        /// 获取接收到的数据（结果保存到ReadBuf）
        /// </summary>
        public static void GetRevData()
        {
            // Zeroing first means any bytes the native copy does not fill read as 0 rather than as
            // leftovers from the previous package.
            MemSet(_readBuf, 0, 0, _readBuf.Length);
            HID_GetRevData(_readBuf);
            DebugServiceGlobal.DebugOutput(DebugServiceGlobal.GetDatString("DebugService Rev:", ReadBuf, ReadBuf.Length));
        }

        /// <summary>
        /// 获取接收到的数据（结果保存到dat）
        /// </summary>
        /// <param name="dat"></param>
        public static void GetRevData(byte[] dat)
        {
            // A null buffer is silently ignored here, whereas SendData throws for null.
            if (dat == null) return;
            MemSet(dat, 0, 0, dat.Length);
            HID_GetRevData(dat);
            DebugServiceGlobal.DebugOutput(DebugServiceGlobal.GetDatString("DebugService Rev:", dat, dat.Length));
        }

        /// <summary>
        /// 重置USB的发送和接收配置参数
        /// </summary>
        public static void ResetParameters()
        {
            // Restores the native layer's send and receive configuration, such as the counts and
            // timeouts set above.
            HID_ResetParameters();
        }
    }
    #endregion
}
