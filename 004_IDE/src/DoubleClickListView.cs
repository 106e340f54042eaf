/*
 * A ListView with double-buffered painting and a 12-point bold font. It sends mouse-down to its
 * own event and raises OnHideCombobox whenever it scrolls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZGuiLib;
using System.Runtime.InteropServices;

namespace IDE
{
    public class DoubleClickListView : ListView
    {
        [DllImport("user32.dll")]
        public static extern int ShowScrollBar(IntPtr hWnd, int iBar, int bShow);

        public event EventHandler<MouseEventArgs> OnMouseLeftDown;
        public event EventHandler OnHideCombobox;

        public DoubleClickListView()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
            this.Font = new Font(this.Font.FontFamily.Name,12f, FontStyle.Bold);
        }

        /// <summary>
        /// base.OnMouseDown is not called, so ordinary MouseDown subscribers never fire. Every
        /// button, not only the left one, raises OnMouseLeftDown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (OnMouseLeftDown != null)
            {
                OnMouseLeftDown(this, e);
            }
        }

        /// <summary>
        /// Scroll-bar and wheel messages raise OnHideCombobox before the list scrolls. Every
        /// message, including these, still reaches base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x114: // WM_HSCROLL
                case 0x115: // WM_VSCROLL
                case 0x20A: // WM_MOUSEWHEEL
                    if(OnHideCombobox != null) 
                    {
                        OnHideCombobox(this, new EventArgs());
                    }
                break;
            }
            base.WndProc(ref m);
        }
    }
} 
