/*
 * The tests open the USB link, send UsbCommand objects and compare bytes of the replies. The
 * constructor silences every DebugServiceGlobal output and reopens the link, so no test depends on
 * the link state another test left behind. One test computes a CRC-16 of a code image with Crc16,
 * drives a Downloader with that image split into packets, and then reads part of the code back.
 * The Collection attribute puts the class in the "UsbDevice" collection, so xUnit does not run it
 * at the same time as other classes in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using DebugService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's USB link and commands against the device stand-in (stubs/UsbHid, libUsbHid.so beside
    /// DebugService.dll). Each test reopens the link, which powers the stand-in up afresh.
    /// </summary>
    [Collection("UsbDevice")]
    public class DebugServiceTests
    {
        public DebugServiceTests()
        {
            // One no-op delegate is assigned to all six outputs, so nothing is logged while the
            // tests run.
            LogDelegate quiet = s => { };
            DebugServiceGlobal.Log = DebugServiceGlobal.InfoOutput = DebugServiceGlobal.ErrorOutput = quiet;
            DebugServiceGlobal.WarningOutput = DebugServiceGlobal.DebugOutput = DebugServiceGlobal.MiscMessageOutput = quiet;
            // Dispose comes before UsbInit so that a link left open by the previous test is closed
            // before a new one opens.
            UsbHID.Dispose();
            UsbHID.UsbInit(0x5751, 0x0484);
        }

        // CRC-16/MODBUS, the CRC the stand-in acks for code and config downloads
        static ushort Crc16(byte[] dat)
        {
            // The register starts at 0xFFFF. Each byte is XORed into the low bits, then the
            // register is shifted right eight times, and 0xA001 is XORed in whenever the bit
            // shifted out was 1. No final XOR is applied.
            int crc = 0xFFFF;
            foreach (byte b in dat)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return (ushort)crc;
        }

        [Fact]
        public void UsbInitOpensTheStandInOnlyForTheDebuggerIds()
        {
            Assert.True(UsbHID.Connected);
            UsbHID.Dispose();
            // Ids other than the ones the constructor passes make UsbInit throw, and the link
            // stays closed.
            Assert.Throws<System.Exception>(() => UsbHID.UsbInit(1, 2));
            Assert.False(UsbHID.Connected);
        }

        [Fact]
        public void SendForAckReadsTheAckAndItsReplyFields()
        {
            UsbCommand cmd = new UsbCommand(1, 0xbe, "simulator version");
            cmd.SendForAck();
            Assert.Equal(new byte[] { 0, 0x25, 0xDA, 2, 1, 1, 0, 0, 0 }, cmd.ReadBuf.Take(9));
            Assert.Equal((byte)'S', cmd.ReadBuf[9]);
        }

        [Fact]
        public void SendForDataReadsTheStateReply()
        {
            UsbCommand query = new UsbCommand(1, 0xa7, "query");
            query.SendForData();
            new UsbCommand(2, 1, "OK").Send(false);
            // Skip(1) drops the first byte of the buffer, so bytes 1 to 5 of the reply are
            // compared.
            Assert.Equal(new byte[] { 0x25, 0xDA, 0, 0x11, 1 }, query.ReadBuf.Skip(1).Take(5));
        }

        [Fact]
        public void DownloadAcksTheCodeCrcAndStoresTheCode()
        {
            byte[] image = new byte[100];
            for (int i = 0; i < image.Length; i++)
            {
                // The cast keeps the low byte: i = 40 gives 280, which is stored as 24.
                image[i] = (byte)(i * 7);
            }
            ushort crc = Crc16(image);
            UsbCommand download = new UsbCommand(1, 0xa0, "download");
            // The length goes in a single byte, which is enough for 100. The CRC follows in
            // little-endian order, with the low byte in Dat[5] and the high byte in Dat[6].
            download.Dat[0] = (byte)image.Length;
            download.Dat[5] = (byte)crc;
            download.Dat[6] = (byte)(crc >> 8);
            List<UsbDataCommand> packets = new List<UsbDataCommand>();
            // The image is cut into packets of at most 58 bytes: 100 bytes give one packet of 58
            // bytes at offset 0 and one of 42 bytes at offset 58.
            for (int off = 0; off < image.Length; off += 58)
            {
                UsbDataCommand p = new UsbDataCommand(1, "code");
                p.DatLen = (byte)System.Math.Min(58, image.Length - off);
                UsbHID.MemCopy(p.Dat, 0, image, off, p.DatLen);
                packets.Add(p);
            }
            Downloader downloader = new Downloader { CmdDownload = download, DataCmdList = packets, Caption = "download" };

            Assert.True(downloader.DownLoad());
            // The CRC acknowledged by the device must equal the one computed locally from the same
            // 100 bytes.
            Assert.Equal(crc, downloader.AckedCrc16Value);

            UsbCommand readCode = new UsbCommand(1, 0xb1, "read code");
            readCode.Dat[0] = 10;
            readCode.Dat[4] = 2;
            readCode.Send(false);
            UsbHID.StartRevData();
            UsbHID.GetRevData();
            // From offset 5 the reply must hold image bytes 20 to 23, which are 140, 147, 154 and
            // 161, followed by a zero byte.
            Assert.Equal(new byte[] { image[20], image[21], image[22], image[23], 0 }, UsbHID.ReadBuf.Skip(5).Take(5));
        }
    }
}
