/*
 * Declares the native functions HS_EmulatorGetstate, HS_EmulatorUpdateMcuBin and
 * HS_EmulatorUpdateFpgaRbf from HsEmulatorLibrary.dll, with the numeric status codes listed beside
 * them. Each update call takes the whole file as a byte array, which the marshaller passes as a
 * pointer to its first element. All three calls return a 32-bit unsigned code.
 */
using System;
using System.Runtime.InteropServices;

namespace IDE.Src
{
    /// <summary>
    /// 固件更新动态链接库接口
    /// </summary>
    public class DeviceUpdateDll
    {
        public const int BIN_FILE_UPDATE_SUCCESS = 0x1000;  //固件升级成功
        public const int RBF_FILE_UPDATE_SUCCESS = 0x2000;  //RBF升级成功

        public const int BIN_FILE_SECTOR_WRITE_START = 0xEE; //升级固件扇区写开始（固定标志）
        public const int BIN_FILE_SECTOR_ERASE_START = 0xFF; //升级固件扇区擦除开始（固定标志）
        public const int BIN_FILE_PARAMETER_DEAL_OK = 0Xf0; //发送升级固件参数和数据包后mcu处理成功的标志
        public const int BIN_FILE_LENGTH_CHECK_FAIL = 0x10; //发送升级固件长度检查失败

        public const int COMMAND_RESPONSE_PARAMETER_FAILURE = 0x1FFF;       //在线仿真器固件指令响应参数错误代码

        public const int EMULATOR_DEVICE_OPEN_FAILURE = 0x2FFF;             //在线仿真器打开失败代码
        public const int EMULATOR_FILE_LENGTH_CHECK_FAILURE = 0x3FFF;       //在线仿真器固件下载时长度检查失败
        public const int EMULATOR_DEVICE_FILE_DEAL_FAILURE = 0x4FFF;        //在线仿真器固件下载失败

        /// <summary>
        /// HS_EmulatorGetstate
        /// </summary>
        [DllImport("HsEmulatorLibrary.dll", CharSet = CharSet.Ansi, EntryPoint = "HS_EmulatorGetstate")]
        public static extern UInt32 HS_EmulatorGetstate();  //取状态指令


        /// <summary>
        /// Here the address is a 32-bit value, but in the RBF call below it is a single byte, so
        /// the two calls take address arguments of different sizes.
        /// </summary>
        [DllImport("HsEmulatorLibrary.dll", CharSet = CharSet.Ansi, EntryPoint = "HS_EmulatorUpdateMcuBin")]
        public static extern UInt32 HS_EmulatorUpdateMcuBin(UInt32 fileAddr, UInt32 fileLength, byte[] fileBuffer);

        [DllImport("HsEmulatorLibrary.dll", CharSet = CharSet.Ansi, EntryPoint = "HS_EmulatorUpdateFpgaRbf")]
        public static extern UInt32 HS_EmulatorUpdateFpgaRbf(byte fileAddr, UInt32 fileLength, byte[] fileBuffer);
    }
}
