/*
 * Settings page with no border, for update checks and the writer program, hosted inside another
 * window. Init copies six keys from AppSettingsLoader into the check boxes and the path box.
 * OnOKButtonClicked writes the same six keys back as "true"/"false" strings, so Init should run
 * first or the defaults overwrite the stored values. The browse button only fills the path box.
 * The editor-property group's controls are not loaded or saved here.
 */
using System;
using System.Windows.Forms;

namespace IDE.Src.GUIs
{
    public partial class FormGeneralOptions : Form
    {
        private Project CurProject { get; set; }

        public FormGeneralOptions()
        {
            this.InitializeComponent();
            // TopLevel false lets the form be placed inside another control.
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
        }

        public void Init(Project prj)
        {
            CurProject = prj;

            // The lowercase comparison means "True" or "TRUE" also checks the box; any other text,
            // including an empty string, leaves it unchecked.
            checkBoxDeviceUpdate.Checked = AppSettingsLoader.GetProperty("device-update").ToLower() == "true" ? true : false;
            checkBoxSimulatorUpdate.Checked = AppSettingsLoader.GetProperty("simulator-update").ToLower() == "true" ? true : false;

            textBoxWriterPath.Text = AppSettingsLoader.GetProperty("writer-path");
            checkBoxWriterEnable.Checked = AppSettingsLoader.GetProperty("writer-command-enable").ToLower() == "true" ? true : false;
            checkBoxWriterDownload.Checked = AppSettingsLoader.GetProperty("writer-download").ToLower() == "true" ? true : false;
            checkBoxAutoReload.Checked = AppSettingsLoader.GetProperty("writer-auto-reload").ToLower() == "true" ? true : false;

            return;
        }

        public void OnOKButtonClicked()
        {
            // Lowercase values are written, so the next Init reads them back to the same check
            // states.
            AppSettingsLoader.SetProperty("device-update", checkBoxDeviceUpdate.Checked ? "true" : "false");
            AppSettingsLoader.SetProperty("simulator-update", checkBoxSimulatorUpdate.Checked ? "true" : "false");

            // The path is saved exactly as typed or picked, even when it is empty.
            AppSettingsLoader.SetProperty("writer-path", textBoxWriterPath.Text);
            AppSettingsLoader.SetProperty("writer-command-enable", checkBoxWriterEnable.Checked ? "true" : "false");
            AppSettingsLoader.SetProperty("writer-download", checkBoxWriterDownload.Checked ? "true" : "false");
            AppSettingsLoader.SetProperty("writer-auto-reload", checkBoxAutoReload.Checked ? "true" : "false");

            return;
        }

        private void buttonWriteSetup_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofg = new OpenFileDialog();
            // No Filter is set, so any file can be picked; DefaultExt only adds ".exe" to a typed
            // name that has no extension.
            ofg.DefaultExt = ".exe";
            if (ofg.ShowDialog() == DialogResult.OK)
            {
                // On Cancel the path box keeps its text.
                textBoxWriterPath.Text = ofg.FileName;
            }
            return;
        }
    }
}
