/*
 * Defines the byte codes of a USB command protocol used for debugging and programming a target:
 * command IDs, acknowledgement IDs and data-type codes. It also builds one shared UsbCommand or
 * UsbDataCommand object for many of these codes, pairing each code with a package type and a text
 * label. Other classes take these static objects directly instead of building their own;
 * DebugerSn8c, for example, hands CmdReset, CmdRun and others to its disassembly debugger.
 * GetCmdString is the one helper here. It turns a zero-terminated ASCII run inside a command's
 * read buffer into a string.
 */
using System.Text;
using DebugService;

namespace IDE
{
    public static class Commands
    {
        /// <summary>
        /// The ACK IDs are paired with PKG_TYPE_ACK in CmdAckOK and CmdAckNG below. Their values
        /// 0x01 and 0x02 are also used by DAT_TYPE_CODE and DAT_TYPE_RAM_DAT, so a bare byte does
        /// not say which group it belongs to; only the package type or the object type tells them
        /// apart.
        /// </summary>
        public const byte CMD_ID_ACK_OK = 0x01;
        public const byte CMD_ID_ACK_NG = 0x02;
        /// <summary>
        /// Command IDs start at 0xA0 but are not contiguous: 0xB4, 0xB5, 0xB7, 0xB9, 0xBC, 0xC0 and
        /// 0xC1 have no name in this list. Check any new ID against every value here to avoid
        /// reusing one.
        /// </summary>
        public const byte CMD_ID_PROGRAM_DOWNLOAD = 0xA0;
        public const byte CMD_ID_SET_BREAKPOINT = 0xA1;
        public const byte CMD_ID_STEP = 0xA2;
        public const byte CMD_ID_RUN = 0xA3;
        public const byte CMD_ID_RUN_TO_ADDR = 0xA4;
        public const byte CMD_ID_STEP_OUT = 0xA5;
        public const byte CMD_ID_READ_RAM = 0xA6;
        public const byte CMD_ID_QUERY_STOP = 0xA7;
        public const byte CMD_ID_FIRMWAER_UPDATE = 0xA8;
        public const byte CMD_ID_PAUSE = 0xA9;
        public const byte CMD_ID_RESET = 0xAA;
        public const byte CMD_ID_WRITE_RAM = 0xAB;
        public const byte CMD_ID_READ_DEVICE_VER = 0xAC;
        public const byte CMD_ID_READ_CHIP_VER = 0xAD;
        public const byte CMD_ID_QUERY_SIMULATOR_CONNECT_STATE = 0xAE;
        public const byte CMD_ID_QUERY_DEVICE_TYPE = 0xAF;
        public const byte CMD_ID_READ_DEVICE_SERIAL = 0xB0;
        public const byte CMD_ID_READCODE = 0xB1;
        public const byte CMD_ID_ERASE_FLASH = 0xB2;
        public const byte CMD_ID_DOWNLOAD_CHIPCONFIG = 0xB3;
        public const byte CMD_ID_WRITE_PC = 0xB6;
        public const byte CMD_ID_FPGA_CONFIG = 0xB8;//FPGA 配置
        public const byte CMD_ID_READ_PC = 0xBA;
        public const byte CMD_ID_WRITE_DATA = 0xBB;
        public const byte CMD_ID_QUERY_SIMULATOR_TYPE = 0xBD;
        public const byte CMD_ID_QUERY_SIMULATOR_VER = 0xBE;
        public const byte CMD_ID_RUN_TO_CUR_AND_STEP = 0xBF;
        public const byte CMD_ID_READ_EE = 0xC2;
        public const byte CMD_ID_WRITE_EE = 0xC3;
        public const byte CMD_ID_READ_SIMULATOR_SERIAL = 0xC4;//读取仿真器序列号
        public const byte CMD_ID_ERASE_EE = 0xC5;
        public const byte CMD_ID_DOWNLOAD_DEV_CFG = 0xC6;
        public const byte CMD_ID_READ_DEV_CFG = 0xC7;
        /// <summary>
        /// These four codes, 0xC8 to 0xCB, sit right after the config data codes 0xC6 and 0xC7.
        /// Each has a matching start or end object further down.
        /// </summary>
        public const byte CMD_ID_DOWNLOAD_DEV_CFG_START = 0xC8;//节点属性下载开始
        public const byte CMD_ID_DOWNLOAD_DEV_CFG_END = 0xC9;//节点属性下载结束
        public const byte CMD_ID_READ_DEV_CFG_START = 0xCA;//节点属性读取开始
        public const byte CMD_ID_READ_DEV_CFG_END = 0xCB;//节点属性读取结束


        /// <summary>
        /// Declared as byte, so any length above 255 would not compile here without changing the
        /// type.
        /// </summary>
        public const byte USB_DATA_LEN = 58;//传输数据长度
        /// <summary>
        /// The data-type codes are passed to UsbDataCommand without a package type. Only
        /// DAT_TYPE_CODE, DAT_TYPE_RAM_DAT, DAT_TYPE_READ_CODE_DAT and DAT_TYPE_EEPROM get prebuilt
        /// objects below.
        /// </summary>
        public const byte DAT_TYPE_CODE = 0x01;
        public const byte DAT_TYPE_RAM_DAT = 0x02;
        public const byte DAT_TYPE_FIREWARE_DAT = 0x03;
        public const byte DAT_TYPE_READ_CODE_DAT = 0x17;
        public const byte DAT_TYPE_IDATA = 0x18;
        public const byte DAT_TYPE_XDATA = 0x19;
        public const byte DAT_TYPE_SFR = 0x1A;
        public const byte DAT_TYPE_PC = 0x1B;
        public const byte DAT_TYPE_DATA = 0x1C;
        public const byte DAT_TYPE_EEPROM = 0x1D;
        public const byte DAT_TYPE_DEV_CFG = 0x1E;


        /// <summary>
        /// Counts bytes from offset up to the first zero byte or the end of ReadBuf, then decodes
        /// that many bytes as ASCII. For example, if ReadBuf holds 0xB0, 'A', 'B', 0 and offset is
        /// 1, the count is 2 and the result is "AB".
        /// </summary>
        public static string GetCmdString(UsbCommand cmd, int offset)
        {
            int i = 0;
            // The loop is bounded by the buffer length, so a run with no zero terminator simply
            // ends at the last byte.
            for (int j = offset; j < cmd.ReadBuf.Length; j++)
            {
                if (cmd.ReadBuf[j] == 0)
                {
                    break;
                }
                i++;
            }

            // If offset equals the buffer length, the count is 0 and the result is "". If offset
            // is past the end, GetString throws ArgumentOutOfRangeException. Encoding.ASCII turns
            // bytes above 0x7F into '?'.
            return Encoding.ASCII.GetString(
                 cmd.ReadBuf, offset, i);
        }

        /// <summary>
        /// These are static and not readonly, so every caller shares one object per command,
        /// including any buffer it holds. Assigning a new object to a field changes it for every
        /// later reader.
        /// </summary>
        public static UsbCommand CmdReset = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_RESET, "复位");
        public static UsbCommand CmdDownload = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_PROGRAM_DOWNLOAD, "下载");
        public static UsbCommand CmdSetBreakpoint = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_SET_BREAKPOINT, "断点");
        public static UsbCommand CmdStep = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_STEP, "单步");
        public static UsbCommand CmdRun = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_RUN, "运行");
        public static UsbCommand CmdReadCode = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READCODE, "读代码");
        public static UsbCommand CmdWriteData = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_WRITE_DATA, "写数据");
        public static UsbCommand CmdWritePC = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_WRITE_PC, "写PC");
        public static UsbCommand CmdReadPC = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_PC, "读PC");
        public static UsbCommand CmdFPGAConfig = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_FPGA_CONFIG, "FPGA配置");
        public static UsbCommand CmdRunToAddr = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_RUN_TO_ADDR, "运行到光标处");
        public static UsbCommand CmdQueryState = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_QUERY_STOP, "查询状态");
        public static UsbCommand CmdRunToCurAndStep = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_RUN_TO_CUR_AND_STEP, "运行到光标处并且单步");
        public static UsbCommand CmdPause = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_PAUSE, "暂停");
        public static UsbCommand CmdDownloadChipConfig = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_DOWNLOAD_CHIPCONFIG, "下载配置字");
        public static UsbCommand CmdReadEEPROM = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_EE, "读EEPROM");
        public static UsbCommand CmdWriteEEPROM = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_WRITE_EE, "写EEPROM");
        public static UsbCommand CmdEraseEEPROM = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_ERASE_EE, "EEPROM擦除");
        public static UsbCommand CmdReadData = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_RAM, "读RAM");
        public static UsbCommand CmdWriteRam = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_WRITE_RAM, "写RAM");

        public static UsbCommand CmdQuerySimulatorConnectionState = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_QUERY_SIMULATOR_CONNECT_STATE, "查询仿真器连接状态");
        public static UsbCommand CmdReadSimulatorSerial = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_SIMULATOR_SERIAL, "读取仿真器序列号");
        public static UsbCommand CmdQuerySimulatorType = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_QUERY_SIMULATOR_TYPE, "读取仿真器类型");
        public static UsbCommand CmdQuerySimulatorVer = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_QUERY_SIMULATOR_VER, "读取仿真器版本");
        public static UsbCommand CmdReadDeviceSerial = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_DEVICE_SERIAL, "读取设备序列号");
        public static UsbCommand CmdReadDeviceVersion = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_DEVICE_VER, "读取设备版本");
        public static UsbCommand CmdReadDeviceType = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_QUERY_DEVICE_TYPE, "读取设备类型");

        /// <summary>
        /// The download and read config groups each have a start object, a data object and an end
        /// object, built from 0xC6 to 0xCB.
        /// </summary>
        public static UsbCommand CmdDownloadDeviceConfigInfoStart = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_DOWNLOAD_DEV_CFG_START, "开始下载设备配置信息");
        public static UsbCommand CmdDownloadDeviceConfigInfo = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_DOWNLOAD_DEV_CFG, "下载设备配置信息");
        public static UsbCommand CmdDownloadDeviceConfigInfoEnd = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_DOWNLOAD_DEV_CFG_END, "下载设备配置信息结束");
        public static UsbCommand CmdReadDeviceConfigInfoStart = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_DEV_CFG_START, "开始读取设备配置信息");
        public static UsbCommand CmdReadDeviceConfigInfo = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_DEV_CFG, "读取设备配置信息");
        public static UsbCommand CmdReadDeviceConfigInfoEnd = new UsbCommand(UsbCommand.PKG_TYPE_CMD, CMD_ID_READ_DEV_CFG_END, "读取设备配置信息结束");

        /// <summary>
        /// These two use PKG_TYPE_ACK rather than PKG_TYPE_CMD, which keeps their 0x01 and 0x02 IDs
        /// apart from data types with the same values.
        /// </summary>
        public static UsbCommand CmdAckOK = new UsbCommand(UsbCommand.PKG_TYPE_ACK, CMD_ID_ACK_OK, "OK");
        public static UsbCommand CmdAckNG = new UsbCommand(UsbCommand.PKG_TYPE_ACK, CMD_ID_ACK_NG, "NG");

        /// <summary>
        /// UsbDataCommand takes only a data-type code and a label; there is no package-type
        /// argument.
        /// </summary>
        public static UsbDataCommand DatCmdCode = new UsbDataCommand(DAT_TYPE_CODE, "程序数据");
        public static UsbDataCommand DatCmdData = new UsbDataCommand(DAT_TYPE_RAM_DAT, "Data 数据");
        public static UsbDataCommand DatCmdCodeRead = new UsbDataCommand(DAT_TYPE_READ_CODE_DAT, "读取的程序数据");
        public static UsbDataCommand DatCmdEEPROMData = new UsbDataCommand(DAT_TYPE_EEPROM, "EEPROM数据");

    }
}
