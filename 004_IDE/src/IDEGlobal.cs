using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// IDE-wide log sinks (console, each behind its own switch) and small data helpers.
    /// </summary>
    public static class IDEGlobal
    {
        /// <summary>Runs the action on the control's thread: at once when called there, else posted to it.</summary>
        public static void RunOnUi(this Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Makes the form a fixed dialog of the given client size, centred on its parent and not in the
        /// taskbar, holding the controls, with the accept and cancel buttons.
        /// </summary>
        public static void SetUpDialog(this Form form, string name, string text, int width, int height,
            IButtonControl accept, IButtonControl cancel, params Control[] controls)
        {
            form.Controls.AddRange(controls);
            form.AcceptButton = accept;
            form.CancelButton = cancel;
            form.AutoScaleMode = AutoScaleMode.None;
            form.ClientSize = new System.Drawing.Size(width, height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.Name = name;
            form.Text = text;
        }

        public static bool logEnable;
        public static bool debugLogEnable;
        public static bool errorLogEnable;
        public static bool warningLogEnable;
        public static bool infoLogEnable;
        public static bool miscLogEnable;

        public static void Log(string msg)
        {
            Write(logEnable, "LOG", msg);
        }

        public static void DebugOutput(string msg)
        {
            Write(debugLogEnable, "DEBUG", msg);
        }

        public static void ErrorOutput(string msg)
        {
            Write(errorLogEnable, "ERROR", msg);
        }

        public static void WarningOutput(string msg)
        {
            Write(warningLogEnable, "WARNING", msg);
        }

        public static void InfoOutput(string msg)
        {
            Write(infoLogEnable, "INFO", msg);
        }

        public static void MiscMessageOutput(string msg)
        {
            Write(miscLogEnable, "MISC", msg);
        }

        private static void Write(bool enabled, string tag, string msg)
        {
            if (enabled)
            {
                Console.WriteLine("[{0}] {1}", tag, msg);
            }
        }

        /// <summary>
        /// CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF, no final xor) over
        /// data[offset..end]. The debugger device computes the same CRC over what it received.
        /// </summary>
        public static ushort CalulateCRC16(byte[] data, int offset)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < data.Length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Plain byte sum.
        /// </summary>
        public static uint CalulateChksum(byte[] data)
        {
            uint sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }
            return sum;
        }

        public static string GetAppNameString()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attrs.Length > 0 && ((AssemblyProductAttribute)attrs[0]).Product != "")
            {
                return ((AssemblyProductAttribute)attrs[0]).Product;
            }
            return asm.GetName().Name;
        }

        public static string GetVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Text up to the first NUL byte; bytes outside printable ASCII show as '.'.
        /// </summary>
        public static string GetAsciiString(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length && data[i] != 0; i++)
            {
                sb.Append(data[i] >= 0x20 && data[i] < 0x7F ? (char)data[i] : '.');
            }
            return sb.ToString();
        }
    }
}
