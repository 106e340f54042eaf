/*
 * Hosts the main form's EEPROM form as the single page of a flat tab view that fills this window.
 * The constructor turns `p.EepromForm` into a borderless, non-top-level child and gives the tab
 * view its navigation-button images. It then adds that form as a page. A user32 `GetFocus` import
 * lets the form map the focused window handle back to a .NET control.
 */
namespace IDE.Src.GUIs.DockForms
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ZGuiLib;

    public class FormEepromView : Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Win32 `GetFocus` returns the handle of the window that has keyboard focus in the calling
        /// thread's queue, or zero when no such window exists.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetFocus();
        public FormMain mainForm { get; set; }
        ZFlatTabView tabView = new ZFlatTabView();
        /// <summary>
        /// The caller must already have created `p.EepromForm`, because the constructor takes that
        /// instance over and re-parents it into this window.
        /// </summary>
        public FormEepromView(FormMain p)
        {
            this.InitializeComponent();
            mainForm = p;

            this.Owner = p;

            tabView.Visible = true;
            tabView.Dock = DockStyle.Fill;

            // `TopLevel` is cleared before `Parent` is assigned. WinForms refuses to add a
            // top-level form as a child control, so swapping these two lines would throw.
            p.EepromForm.TopLevel = false;
            p.EepromForm.Parent = this;
            p.EepromForm.Visible = true;
            p.EepromForm.Name = "EEPROM";
            p.EepromForm.FormBorderStyle = FormBorderStyle.None;
            p.EepromForm.Dock = DockStyle.Fill;

            this.tabView.Parent = this;
            this.tabView.Dock = DockStyle.Fill;
            this.tabView.Visible = true;

            // Each of the four button image lists gets two images in a fixed order: the `_en`
            // resource at index 0 and the `_dis` resource at index 1. Keep that order when
            // editing.
            tabView.ButtonFirstImages = new ImageList();
            tabView.ButtonFirstImages.Images.Add(IDE.Properties.Resources.first_en);
            tabView.ButtonFirstImages.Images.Add(IDE.Properties.Resources.first_dis);
            tabView.ButtonPrevImages = new ImageList();
            tabView.ButtonPrevImages.Images.Add(IDE.Properties.Resources.prev_en);
            tabView.ButtonPrevImages.Images.Add(IDE.Properties.Resources.prev_dis);
            tabView.ButtonNextImages = new ImageList();
            tabView.ButtonNextImages.Images.Add(IDE.Properties.Resources.next_en);
            tabView.ButtonNextImages.Images.Add(IDE.Properties.Resources.next_dis);
            tabView.ButtonLastImages = new ImageList();
            tabView.ButtonLastImages.Images.Add(IDE.Properties.Resources.last_en);
            tabView.ButtonLastImages.Images.Add(IDE.Properties.Resources.last_dis);
    
            // The page is added last, after the tab view is parented, docked and has its image
            // lists.
            tabView.AddPage(p.EepromForm);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }


        /// <summary>
        /// Returns null in two cases: when no window in this thread has focus, because `GetFocus`
        /// then yields zero and the lookup is skipped, and when the handle is not a .NET control.
        /// </summary>
        private Control GetFocusedControl()
        {
            Control focusedControl = null;
            // To get hold of the focused control:
            IntPtr focusedHandle = GetFocus();
            if (focusedHandle != IntPtr.Zero)
                // Note that if the focused Control is not a .Net control, then this will return null.
                focusedControl = Control.FromHandle(focusedHandle);

            return focusedControl;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormEepromView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 389);
            this.Name = "FormEepromView";
            this.Text = "FormEepromView";
            this.ResumeLayout(false);
        }
    }

}
