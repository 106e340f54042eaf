/*
 * Describes a connected USB debug device and reads its identity through request/reply commands
 * held in the shared Commands class. Each static reader sends one command with SendForAck and
 * rebuilds values from its ReadBuf. Any exception is swallowed, so the caller gets a sentinel
 * value instead. GetDeviceVersionInfo runs these readers in order and packs type, version, version
 * text and serial into one object. The instance members keep the simulators known for a device and
 * the active one, which FincDebugSimulator looks up by type and version.
 */
using IDE.Src;
using System;
using System.Collections.Generic;
using System.Text;

namespace IDE
{
    public class DebugDevice
    {
        public const uint PID = 0x5751;
        public const uint VID = 0x0484;

        public List<DebugSimulator> SimulatorList { get; private set; }

        public DebugSimulator ActiviteSimsulator { get; set; }

        public int Version { get; set; }

        public int Type { get; set; }

        public DeviceInfo DevInfo { get; set; }


        public AbstractDebuger Debuger { get; set; }


        public DebugDevice()
        {
            SimulatorList = new List<DebugSimulator>();
        }

        public static int GetConnectedDeviceType(int chipID)
        {
            int type = -1;
            try
            {
                // The chip ID goes into the shared command buffer low byte first, and only its low
                // 16 bits are sent: 0x1234 gives Dat[0]=0x34 and Dat[1]=0x12.
                Commands.CmdReadDeviceType.Dat[0] = (byte)(chipID & 0xff);
                Commands.CmdReadDeviceType.Dat[1] = (byte)((chipID >> 8) & 0xff);
                Commands.CmdReadDeviceType.Dat[4] = 1;
                Commands.CmdReadDeviceType.SendForAck();
                // Reply bytes 5 to 8 form a little-endian int: bytes 01 02 00 00 give 0x0201 =
                // 513. A reply of FF FF FF FF yields -1, the same value returned when sending
                // throws.
                type = Commands.CmdReadDeviceType.ReadBuf[8];
                type <<= 8;
                type |= Commands.CmdReadDeviceType.ReadBuf[7];
                type <<= 8;
                type |= Commands.CmdReadDeviceType.ReadBuf[6];
                type <<= 8;
                type |= Commands.CmdReadDeviceType.ReadBuf[5];
            }
            catch (Exception)
            {
            }
            return type;
        }

        public static int GetConnectedDeviceVer()
        {
            int version = -1;
            try
            {
                Commands.CmdReadDeviceVersion.SendForAck();
                // Uses the same little-endian layout at reply bytes 5 to 8 as the type read; -1
                // also means the send failed.
                version = Commands.CmdReadDeviceVersion.ReadBuf[8];
                version <<= 8;
                version |= Commands.CmdReadDeviceVersion.ReadBuf[7];
                version <<= 8;
                version |= Commands.CmdReadDeviceVersion.ReadBuf[6];
                version <<= 8;
                version |= Commands.CmdReadDeviceVersion.ReadBuf[5];
            }
            catch (Exception)
            {
            }
            return version;
        }

        public static byte[] GetConnectedDeviceSerialNumber()
        {
            int length = 0;
            // If sending throws, this one-byte zero array is returned. Otherwise the result is the
            // 12 bytes at reply offsets 9 to 20.
            byte[] serialNumber = new byte[1];
            try
            {
                Commands.CmdReadDeviceSerial.SendForAck();
                length = 12;
                serialNumber = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    serialNumber[i] = Commands.CmdReadDeviceSerial.ReadBuf[9 + i];
                }
            }
            catch (Exception)
            {
            }
            return serialNumber;
        }
        public DebugSimulator FincDebugSimulator(int simulatorType, int simulatorVer)
        {
            DebugSimulator sim = null;
            for (int i = 0; i < SimulatorList.Count; i++)
            {
                // Takes the first entry matching both type and version; returns null when none
                // does.
                if (SimulatorList[i].Type == simulatorType && SimulatorList[i].Version == simulatorVer)
                {
                    IDEGlobal.DebugOutput(string.Format("Find simulator:Type:{0}", SimulatorList[i].Type));
                    sim = SimulatorList[i];
                    break;
                }
            }
            return sim;
        }
        public static DeviceVersionInfo GetDeviceVersionInfo()
        {
            DeviceVersionInfo ret = new DeviceVersionInfo();
            // Queries the type for chip ID 0.
            ret.Type = GetConnectedDeviceType(0);
            ret.Version = GetConnectedDeviceVer();
            // Reads text from the version command's buffer at offset 9, so this must come after
            // GetConnectedDeviceVer, which refilled that buffer.
            ret.VersionString = Commands.GetCmdString(Commands.CmdReadDeviceVersion, 9);
            StringBuilder sb = new StringBuilder();
            byte[] serialNumber = GetConnectedDeviceSerialNumber();
            for (int i = 0; i < serialNumber.Length; i++)
            {
                // Writes two uppercase hex digits per byte, so a 12-byte serial becomes 24
                // characters and a failed read gives "00".
                sb.AppendFormat("{0:X2}", serialNumber[i]);
            }
            ret.SerialNumber = sb.ToString();
            return ret;
        }
    }
}
