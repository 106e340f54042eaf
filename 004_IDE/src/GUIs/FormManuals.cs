/*
 * Lists the files in the "help" folder beside the executable and opens the one that is
 * double-clicked. Any exception while opening it is shown in an error box.
 */
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System;

namespace IDE.Src.GUIs
{
    /// <summary>
    /// 使用手册窗口
    /// </summary>
    public partial class FormManuals : Form
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FormManuals()
        {
            this.InitializeComponent();

            listBox1.Items.Clear();
            // If this folder is absent, GetFiles throws here, and the exception reaches whoever
            // creates the form.
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Application.ExecutablePath) + @"\help");
            FileInfo[] files = dir.GetFiles();

            int nCount = files.GetLength(0);
            for (int i = 0; i < nCount; i++)
            {
                // Only bare names are stored; the double-click handler rebuilds the full path from
                // the same folder expression, so the two must stay in step.
                this.listBox1.Items.Add(Path.GetFileName(files[i].FullName));
            }

            return;
        }

        /// <summary>
        /// 鼠标双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                string strFilePath = Path.GetDirectoryName(Application.ExecutablePath) + @"\help";

                // With nothing selected this is null, which becomes empty in the concatenation
                // below.
                string strFileName = listBox1.SelectedItem as string;
                Process.Start(strFilePath + @"\" + strFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("文件打开失败:{0}", ex.Message), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return;
        }
    }
}
