using System.Collections.Generic;

namespace DebugService
{
    public class Downloader
    {
        public UsbCommand CmdDownload { get; set; }
        public List<UsbDataCommand> DataCmdList { get; set; }
        public string Caption { get; set; }

        public int AckedCrc16Value { get; private set; }
        public Downloader()
        {
            
        }
        public bool DownLoad()
        {
            FromDownLoadCode form = new FromDownLoadCode();
            form.Text = Caption;
            form.CmdDownload = CmdDownload;
            form.DataCmdList = DataCmdList;
            form.ShowDialog();
            form.Dispose();
            // The CRC comes from bytes 5 (low) and 6 (high) of the last data command's reply. It
            // is read only when the download succeeded with at least one data command.
            if (form.DownSuccess && DataCmdList.Count > 0)
                AckedCrc16Value = DataCmdList[DataCmdList.Count - 1].ReadBuf[6] << 8 | DataCmdList[DataCmdList.Count - 1].ReadBuf[5];
            return form.DownSuccess;
        }
    }
}
