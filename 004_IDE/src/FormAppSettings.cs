/*
 * A settings dialog that hosts six option forms, one docked in each tab page. The caller sets
 * SelectedFont and calls Init with the current project, which may be null. Init copies the
 * project's optimisation level and clean-RAM flag into the Picc and Snc pages and hands the font
 * to the font page. It then calls Init on every page. On OK, each page commits its values, those
 * two values are written back to the project, which is then notified, and the chosen font is
 * exposed through SelectedFont.
 */
using System;
using System.Windows.Forms;
using IDE.Src.GUIs;

namespace IDE
{
    public partial class FormAppSettings : Form
    {
        private FormGeneralOptions _frmGeneralOptions;
        private FormFontAndColorOptions _frmFontAndColorOptions;
        private FormPiccCompilerOptions _frmPiccOptions;
        private FormSonixCCompilerOptions _frmSonixCOptions;
        private FormAc0Options _frmAc0Options;
        private FormDebugOptions _frmDebug;

        /// <summary>
        /// Serves as input before Init and output after OK, when the font page's choice is copied
        /// back here.
        /// </summary>
        public System.Drawing.Font SelectedFont
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by Init when a project is given. While it is null, OK skips every project
        /// update.
        /// </summary>
        private Project curProject
        {
            get;
            set;
        }

        /// <summary>
        /// Each options page is a form docked inside its tab page. It must be shown explicitly,
        /// since a form stays hidden until Show is called; they are shown when the dialog loads, as
        /// Mono disables every form already shown when ShowDialog starts.
        /// </summary>
        public FormAppSettings()
        {
            InitializeComponent();

            _frmGeneralOptions = new FormGeneralOptions();
            _frmGeneralOptions.Parent = tabPageGeneralOptions;
            _frmGeneralOptions.Dock = DockStyle.Fill;

            _frmFontAndColorOptions = new FormFontAndColorOptions();
            _frmFontAndColorOptions.Parent = tabPageFontAndColorOptions;
            _frmFontAndColorOptions.Dock = DockStyle.Fill;

            _frmPiccOptions = new FormPiccCompilerOptions();
            _frmPiccOptions.Parent = tabPagePiccOptions;
            _frmPiccOptions.Dock = DockStyle.Fill;

            _frmSonixCOptions = new FormSonixCCompilerOptions();
            _frmSonixCOptions.Parent = tabPageSncOptions;
            _frmSonixCOptions.Dock = DockStyle.Fill;

            _frmAc0Options = new FormAc0Options();
            _frmAc0Options.Parent = tabPageAc0Options;
            _frmAc0Options.Dock = DockStyle.Fill;

            _frmDebug = new FormDebugOptions();
            _frmDebug.Parent = tabPageDebugOptions;
            _frmDebug.Dock = DockStyle.Fill;

            this.Load += delegate
            {
                _frmGeneralOptions.Show();
                _frmFontAndColorOptions.Show();
                _frmPiccOptions.Show();
                _frmSonixCOptions.Show();
                _frmAc0Options.Show();
                _frmDebug.Show();
            };

        }

        public void Init(Project curPrj)
        {
            // Project values are loaded only when a project is given, yet every page's Init below
            // is still called, possibly with null.
            if (curPrj != null)
            {
                curProject = curPrj;
                _frmPiccOptions.OptimizationLevel = curPrj.OptLevel;
                _frmSonixCOptions.IsCleanRam = curPrj.Properties.IsCleanRam;
            }

            // The font is passed to the font page before its Init runs.
            _frmFontAndColorOptions.SelectedFont = this.SelectedFont;

            _frmGeneralOptions.Init(curPrj);
            _frmFontAndColorOptions.Init(curPrj);
            _frmPiccOptions.Init(curPrj);
            _frmSonixCOptions.Init(curPrj);
            _frmAc0Options.Init(curPrj);
            _frmDebug.Init(curPrj);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Every page applies its own settings before the project is updated from the Picc and
            // Snc pages.
            _frmGeneralOptions.OnOKButtonClicked();
            _frmFontAndColorOptions.OnOKButtonClicked();
            _frmSonixCOptions.OnOKButtonClicked();
            _frmPiccOptions.OnOKButtonClicked();
            _frmAc0Options.OnOKButtonClicked();
            _frmDebug.OnOKButtonClicked();

            if (curProject != null)
            {
                curProject.Properties.IsCleanRam = _frmSonixCOptions.IsCleanRam;
                curProject.OptLevel = _frmPiccOptions.OptimizationLevel;
                // OnSetting is called only after both values have been written to the project.
                curProject.OnSetting();
            }

            this.SelectedFont = _frmFontAndColorOptions.SelectedFont;

            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // No page's OnOKButtonClicked is called on this path, so nothing is written back to
            // the project or to SelectedFont.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
