/*
 * Font-settings page with no border, meant to be hosted inside another window rather than shown on
 * its own. Init stores the project and shows a sample string in SelectedFont, along with that
 * font's name and size. The font button opens a FontDialog seeded with the same font. When the
 * dialog returns OK, the new choice goes into SelectedFont and both labels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HightLightTree;

namespace IDE.Src.GUIs
{
    /// <summary>
    /// 字体和颜色选项窗体
    /// </summary>
    public partial class FormFontAndColorOptions : Form
    {
        /// <summary>
        /// 获取和设置当前已选择的字体
        /// </summary>
        public System.Drawing.Font SelectedFont { get; set; }
        /// <summary>
        /// 当前工程
        /// </summary>
        private Project CurProject { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormFontAndColorOptions()
        {
            InitializeComponent();
            // A form must have TopLevel set to false before it can be added to another control's
            // Controls collection.
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// 窗口选项初始化
        /// </summary>
        public void Init(Project prj)
        {
            CurProject = prj;

            // A font set by the caller before Init is kept; the system default is used only when
            // the property is still null.
            if (SelectedFont == null)
            { //设置默认显示的字体
                this.SelectedFont = SystemFonts.DefaultFont;
            }
            labelSample.Font = this.SelectedFont;
            labelFontInfo.TextAlign = ContentAlignment.MiddleCenter;
            labelSample.TextAlign = ContentAlignment.MiddleCenter;
            labelSample.Text = "AaBbYyZz";
            // Shows the name, a space, then the point size, for example "Name 10.5" for a 10.5 pt
            // font.
            labelFontInfo.Text = String.Format("{0} {1}", SelectedFont.Name, SelectedFont.Size);

            return;
        }



        /// <summary>
        /// 确定按钮被单击
        /// </summary>
        public void OnOKButtonClicked()
        {
        }

        /// <summary>
        /// 字体设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonFont_Click(object sender, EventArgs e)
        {
            FontDialog dlg = new FontDialog();
            // Applies the same fallback as Init, so the dialog still gets a font if Init was never
            // called.
            if (SelectedFont == null)
            { //设置默认显示的字体
                this.SelectedFont = SystemFonts.DefaultFont;
            }

            dlg.Font = SelectedFont;
            // On Cancel, SelectedFont and both labels keep their current values.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.SelectedFont = dlg.Font;
                labelFontInfo.Text = String.Format("{0} {1}", SelectedFont.Name, SelectedFont.Size);
                labelSample.Font = SelectedFont;
                // Refresh repaints the sample straight away in the new font.
                labelSample.Refresh();
            }
            dlg.Dispose();
            return;
        }
    }
}
