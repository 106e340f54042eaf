/*
 * Imports the user32 calls that register and release system-wide hotkeys for a window handle, plus
 * a flags enum for modifier keys.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HotKey
{
    internal class HotKeyRegister
    {
        /// <summary>
        /// 注册系统热键
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);

        /// <summary>
        /// 注销系统热键
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// 组合键
        /// </summary>
        [Flags]
        public enum KeyModifiers : int
        {
            /// <summary>
            /// Each value is a single bit, so the values combine with |; Ctrl | Shift is 6.
            /// </summary>
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            WindowsKey = 8,
        }
    }
}
