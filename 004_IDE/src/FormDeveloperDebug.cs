/*
 * Developer window for inspecting debugger memory and handling CCS code files. Opening a CCS file
 * reads five little-endian config words and the code area, decodes the code through CodeProtector,
 * and keeps the result in UintCodes, CodeSize and ConfigValues. The download and save buttons do
 * nothing until a file has been opened. Download sends the code, with trailing zero words trimmed,
 * over a freshly initialized USB HID link and then sends the config words. Save writes both as a
 * text listing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace IDE
{
    public partial class FormDeveloperDebug : Form
    {
        public FormMain MainWindow { get; set; }
        private uint[] UintCodes { get; set; }
        private long CodeSize { get; set; }
        private uint[] ConfigValues { get; set; }
        public FormDeveloperDebug()
        {
            InitializeComponent();
        }

        private void buttonPrintRamValues_Click(object sender, EventArgs e)
        {
            // Dumps 65,536 rows of 8 bytes, 524,288 bytes in all, so Debuger.Data must be at least
            // that long. Each row starts with its byte offset, so row 2 starts at 0010.
            int rowCount = 1024 * 64;
            Console.WriteLine("Data values:");
            if (MainWindow.Debuger == null)
            {
                Console.WriteLine("Debuger = null");
                return;
            }
            for (int i = 0; i < rowCount; i++)
            {
                Console.Write("{0:X4}:", i * 8);
                for (int j = 0; j < 8; j++)
                {
                    Console.Write("{0:X2} ", MainWindow.Debuger.Data[i * 8 + j]);
                }
                Console.WriteLine("");
            }
        }
        private void buttonOpenCcs_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "CCS File(*.ccs)|*.ccs";
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            textBox1.Text = ofd.FileName;
            var fs = new FileStream(ofd.FileName, FileMode.Open);
            var brd = new BinaryReader(fs);

            // The code area starts at byte 32804 and runs to the end of the file, two bytes per
            // word. For example, a file of 34852 bytes gives (34852 - 32804) / 2 = 1024 words; a
            // file shorter than that gives none.
            CodeSize = Math.Max(0, (fs.Length - 32804)/2);
            ConfigValues = new uint[5];
            byte[] configBytes = new byte[10];
            fs.Seek(100, SeekOrigin.Begin);
            brd.Read(configBytes, 0, 10);
            // Config words are little-endian pairs starting at offset 100: bytes 34 12 give
            // 0x1234.
            ConfigValues[0] = (uint)configBytes[1] << 8 | (uint)configBytes[0]; 
            ConfigValues[1] = (uint)configBytes[3] << 8 | (uint)configBytes[2];
            ConfigValues[2] = (uint)configBytes[5] << 8 | (uint)configBytes[4];
            ConfigValues[3] = (uint)configBytes[7] << 8 | (uint)configBytes[6];
            ConfigValues[4] = (uint)configBytes[9] << 8 | (uint)configBytes[8];
            Console.Write("CCS Code Length:{0}\n",CodeSize);
            Console.Write("CCS File Config:\n");
            for (int i = 0; i < 5; i++)
            {
                Console.Write("Config[{0}]:{1:X4}\n", i, ConfigValues[i]);
            }

            // The buffers are sized from CodeSize, so a file shorter than the code offset gives
            // empty arrays and no code.
            var bytes = new byte[CodeSize*2];
            UintCodes = new uint[CodeSize];
            fs.Seek(32804, SeekOrigin.Begin);
            brd.Read(bytes, 0, (int)CodeSize * 2);
            brd.Close();
            fs.Close();

            var cp = new CodeProtector();
            // The byte-level step runs on the raw bytes before they are paired into little-endian
            // words; the word-level step runs afterwards on the words.
            cp.ByteXOR(bytes);
            for (int i = 0; i < CodeSize; i++)
            {
                UintCodes[i] = bytes[i * 2] | (uint)bytes[i * 2 + 1] << 8;
            }
            cp.DecodeCodeWithout0(UintCodes);

            Console.WriteLine("CCS File Codes:{0} :", CodeSize);
            // Only whole rows of 16 words are printed: 1,030 words give 64 rows, leaving the last
            // 6 words unlisted.
            for (int i = 0; i < CodeSize / 16; i++)
            {
                Console.Write("{0:X4}:", i * 16, CodeSize);
                for (int j = 0; j < 16; j++)
                {
                    // Each entry shows the column index in hex, then the word.
                    Console.Write("{1:X1}:{0:X4} ", UintCodes[i * 16 + j], j);
                }
                Console.WriteLine();
            }
        }

        private void buttonDownCcs_Click(object sender, EventArgs e)
        {
            if (UintCodes == null || ConfigValues == null)
            {
                return;
            }
            DebugService.UsbHID.Dispose();
            // The HID link is torn down and reopened on every download, with one-second read and
            // write timeouts.
            DebugService.UsbHID.UsbInit(DebugDevice.PID, DebugDevice.VID);
            DebugService.UsbHID.SetReadTimeout(1000);
            DebugService.UsbHID.SetWriteTimeout(1000);
            var downloader = new DebugService.Downloader();
            // GetDownloadDataCmdList writes the byte count into Commands.CmdDownload, the same
            // object handed to the downloader here, so the header is filled before DownLoad runs.
            downloader.CmdDownload = Commands.CmdDownload;
            downloader.DataCmdList = GetDownloadDataCmdList();
            downloader.Caption = "正在下载CCS代码...";
            bool ret = downloader.DownLoad();
            // The config command is sent whatever the download result, and the message box reports
            // only the data download.
            var cmdDownConfig = GetDownloadConfigWordCommand(ConfigValues);
            cmdDownConfig.SendForAck();
            if (ret)
                MessageBox.Show("下载成功");
            else
                MessageBox.Show("下载失败");
        }
        protected virtual List<DebugService.UsbDataCommand> GetDownloadDataCmdList()
        {
            List<DebugService.UsbDataCommand> downloadList = new List<DebugService.UsbDataCommand>();
            int downLength = 0;
            // Finds the last non-zero word so trailing zeros are not sent: words 5, 0, 7, 0, 0
            // give downLength 3. If every word is zero, downLength stays 0 and no data packets are
            // built.
            for (int i = (int)CodeSize - 1; i >= 0; i--)
            {
                if (UintCodes[i] != 0)
                {
                    downLength = i;
                    downLength++;
                    break;
                }
            }
            byte[] dat = new byte[downLength * 2];
            for (int i = 0; i < downLength; i++)
            {
                dat[i * 2] = (byte)(UintCodes[i] & 0xff);
                dat[i * 2 + 1] = (byte)((UintCodes[i] >> 8) & 0xff);
            }
            // From here on, downLength counts bytes rather than words, and that byte count goes
            // little-endian into the download header.
            downLength = dat.Length;

            int mLen = downLength / Commands.USB_DATA_LEN;
            int rLen = downLength % Commands.USB_DATA_LEN;
            Commands.CmdDownload.Dat[0] = (byte)(downLength & 0xff);
            Commands.CmdDownload.Dat[1] = (byte)((downLength >> 8) & 0xff);
            Commands.CmdDownload.Dat[2] = (byte)((downLength >> 16) & 0xff);
            Commands.CmdDownload.Dat[3] = (byte)((downLength >> 24) & 0xff);
            // The byte stream is cut into full packets of USB_DATA_LEN bytes plus one shorter
            // remainder packet. If USB_DATA_LEN were 32, 100 bytes would give three full packets
            // and one packet of 4 bytes.
            for (int i = 0; i < mLen; i++)
            {
                DebugService.UsbDataCommand dataCmd = new DebugService.UsbDataCommand(1, "Code Data");
                dataCmd.DatLen = Commands.USB_DATA_LEN;
                DebugService.UsbHID.MemCopy(dataCmd.Dat, 0, dat, i * Commands.USB_DATA_LEN, Commands.USB_DATA_LEN);
                downloadList.Add(dataCmd);
            }
            if (rLen > 0)
            {
                DebugService.UsbDataCommand dataCmd = new DebugService.UsbDataCommand(1, "Code Data");
                dataCmd.DatLen = (byte)rLen;
                DebugService.UsbHID.MemCopy(dataCmd.Dat, 0, dat, mLen * Commands.USB_DATA_LEN, rLen);
                downloadList.Add(dataCmd);
            }
            return downloadList;
        }
        private DebugService.UsbCommand GetDownloadConfigWordCommand(uint[] configValues)
        {
            // Config words 2 and 3 trade places in the command; the other words keep their order.
            var tempConfig = new uint[5];
            tempConfig[0] = configValues[0];
            tempConfig[1] = configValues[1];
            tempConfig[2] = configValues[3];
            tempConfig[3] = configValues[2];
            tempConfig[4] = configValues[4];
            // Unlike the data download, this length is the full word count CodeSize, trailing
            // zeros included.
            int length = (int)CodeSize;

            DebugService.UsbCommand cmdConfig = Commands.CmdDownloadChipConfig;
            // Dat[0] holds 5, matching the five words that follow. Dat[1..4] carry the code length
            // little-endian, and Dat[5..14] carry the five config words, low byte first.
            cmdConfig.Dat[0] = 5;
            cmdConfig.Dat[1] = (byte)(length & 0xff);
            cmdConfig.Dat[2] = (byte)((length >> 8) & 0xff);
            cmdConfig.Dat[3] = (byte)((length >> 16) & 0xff);
            cmdConfig.Dat[4] = (byte)((length >> 24) & 0xff);
            for (int i = 0; i < 5; i++)
            {
                cmdConfig.Dat[i * 2 + 5] = (byte)(tempConfig[i] & 0xff);
                cmdConfig.Dat[i * 2 + 5 + 1] = (byte)((tempConfig[i] >> 8) & 0xff);
            }
            return cmdConfig;
        }
        private void buttonSaveHex_Click(object sender, EventArgs e)
        {
            if (UintCodes == null || ConfigValues == null)
            {
                return;
            }
            SaveFileDialog svfd = new SaveFileDialog();
            svfd.Filter = "HEX File(*.hex)|*.hex";
            if (svfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            var fs = new FileStream(svfd.FileName, FileMode.Create);
            var sw = new StreamWriter(fs);
            // Config lines come first, as "//1234//Config0". Each code line then shows the word
            // and its hex index, so 3FFF at index 10 becomes "3FFF//000A". All CodeSize words are
            // written, trailing zeros included.
            for (int i = 0; i < ConfigValues.Length; i++)
            {
                sw.WriteLine(string.Format("//{0:X4}//Config{1}", ConfigValues[i],i));
            }
            for (int i = 0; i < CodeSize; i++)
            {
                sw.WriteLine(string.Format("{0:X4}//{1:X4}", UintCodes[i], i));
            }
            sw.Close();
            fs.Close();
            MessageBox.Show("保存成功");
        }
    }
}
