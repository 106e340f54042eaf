/*
 * A modal dialog with one tab page that hosts a FormProjectSettingGeneral page. Init hands the
 * project to the page, initialises it and shows it. OK closes the dialog only when the page's
 * OnButtonOKClick returns true, and Cancel closes it with a Cancel result.
 */
using System;
using System.Windows.Forms;
using IDE.Src.GUIs;

namespace IDE
{
    /// <summary>
    /// Project settings dialog hosting the general project page.
    /// </summary>
    public class FormProjectSettings : Form
    {
        private TabPage tabPageGeneral;
        private FormProjectSettingGeneral _general;

        public FormProjectSettings(FormMain main)
        {
            InitializeComponent();
            // InitializeComponent must run first so that tabPageGeneral exists when the page is
            // built on it.
            _general = new FormProjectSettingGeneral(tabPageGeneral);
            // Mono's ShowDialog disables every open form, this nested page too; it is enabled
            // again once the dialog shows.
            this.Shown += delegate { _general.Enabled = true; };
        }

        public void Init(Project prj)
        {
            // The project is set before Init, which works on it.
            _general.CurProject = prj;
            _general.Init();
            _general.Show();
        }

        private void InitializeComponent()
        {
            TabControl tabControl = new TabControl { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 260) };
            tabPageGeneral = new TabPage("常规");
            tabControl.TabPages.Add(tabPageGeneral);
            Button buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(316, 282), Width = 75 };
            buttonOK.Click += delegate
            {
                if (_general.OnButtonOKClick())
                {
                    this.DialogResult = DialogResult.OK;
                }
            };
            Button buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(397, 282), Width = 75, DialogResult = DialogResult.Cancel };
            this.SetUpDialog("FormProjectSettings", "项目设置", 484, 317, buttonOK, buttonCancel, tabControl, buttonOK, buttonCancel);
        }
    }
}
