using System;

namespace ZDockManager
{
    /// <summary>
    /// Kept for DockManager's constructor only; drag outlines are drawn by DockDrawHelper with
    /// managed calls, so nothing of the window or raster mode is needed here.
    /// </summary>
    internal class Win32XORPenDrawer
    {
        public Win32XORPenDrawer(IntPtr hwnd, int rop2)
        {
        }
    }
}
