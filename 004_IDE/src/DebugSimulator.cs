/*
 * Queries a connected simulator for its connection state, type, version and serial number, and
 * bundles them into a DeviceVersionInfo. Each static query fills in one command object from
 * Commands, calls SendForAck on it, then reads fixed byte offsets of that command's ReadBuf.
 * Exceptions are swallowed, and a fallback value is returned. The instance properties are not read
 * by any of these methods.
 */
using System;
using System.Text;
using IDE.Src;
namespace IDE
{
	public class DebugSimulator
	{
		public int Version
		{
			get;
			set;
		}
		public int Type
		{
			get;
			set;
		}
		public bool Config
		{
			get;
			set;
		}
		public int ConfigID
		{
			get;
			set;
		}
		public bool CodeFirst
		{
			get;
			set;
		}
		public static bool GetConnectedSimulatorState()
		{
			// A reply byte greater than zero means connected. If the query throws, state stays -1,
			// so the result is false.
			int state = -1;
			try
			{
				Commands.CmdQuerySimulatorConnectionState.SendForAck();
				state = Commands.CmdQuerySimulatorConnectionState.ReadBuf[5];
			}
			catch (Exception)
			{
			}
			return state > 0;
		}
		public static int GetConnectedSimulatorType()
		{
			int type = -1;
			try
			{
				Commands.CmdQuerySimulatorType.SendForAck();
				// Bytes 5 to 8 are assembled little-endian, with byte 8 as the highest. For
				// example, bytes 01 02 00 00 give 0x00000201, which is 513. If SendForAck throws,
				// the result stays -1.
				type = Commands.CmdQuerySimulatorType.ReadBuf[8];
				type <<= 8;
				type |= Commands.CmdQuerySimulatorType.ReadBuf[7];
				type <<= 8;
				type |= Commands.CmdQuerySimulatorType.ReadBuf[6];
				type <<= 8;
				type |= Commands.CmdQuerySimulatorType.ReadBuf[5];
			}
			catch (Exception)
			{
			}
			return type;
		}
		public static int GetConnectedSimulatorVer()
		{
			int version = -1;
			try
			{
				Commands.CmdQuerySimulatorVer.SendForAck();
				version = Commands.CmdQuerySimulatorVer.ReadBuf[8];
				version <<= 8;
				version |= Commands.CmdQuerySimulatorVer.ReadBuf[7];
				version <<= 8;
				version |= Commands.CmdQuerySimulatorVer.ReadBuf[6];
				version <<= 8;
				version |= Commands.CmdQuerySimulatorVer.ReadBuf[5];
			}
			catch (Exception)
			{
			}
			return version;
		}
		public static byte[] GetConnectedSimulatorSerialNumber(int id = 65535)
		{
			int length = 0;
			byte[] serialNumber = new byte[1];
			try
			{
				// The id is split into a low and a high byte. The default 65535 gives FF FF.
				Commands.CmdReadSimulatorSerial.Dat[0] = (byte)(id & 255);
				Commands.CmdReadSimulatorSerial.Dat[1] = (byte)(id >> 8 & 255);
				Commands.CmdReadSimulatorSerial.SendForAck();
				length = 30;
				// The serial is the 30 bytes from ReadBuf[9] through ReadBuf[38]. If SendForAck
				// throws, the 1-byte array from above is returned instead.
				serialNumber = new byte[length];
				for (int i = 0; i < length; i++)
				{
					serialNumber[i] = Commands.CmdReadSimulatorSerial.ReadBuf[9 + i];
				}
			}
			catch (Exception)
			{
			}
			return serialNumber;
		}
		public static DeviceVersionInfo GetSimulatorVersionInfo()
		{
			// Initializer assignments run in the order written, so the version query has been sent
			// before GetCmdString is handed the same command object.
			DeviceVersionInfo deviceVersionInfo = new DeviceVersionInfo
			{
				Type = DebugSimulator.GetConnectedSimulatorType(),
				Version = DebugSimulator.GetConnectedSimulatorVer(),
				VersionString = Commands.GetCmdString(Commands.CmdQuerySimulatorVer, 9)
			};
			StringBuilder stringBuilder = new StringBuilder();
			byte[] connectedSimulatorSerialNumber = DebugSimulator.GetConnectedSimulatorSerialNumber();
			stringBuilder.AppendFormat("{0}", IDEGlobal.GetAsciiString(connectedSimulatorSerialNumber));
			deviceVersionInfo.SerialNumber = stringBuilder.ToString();
			return deviceVersionInfo;
		}
	}
}
