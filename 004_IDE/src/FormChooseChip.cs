using System.Windows.Forms;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// Chip chooser dialog hosting the chip tree; OK is enabled once a chip is picked.
    /// </summary>
    public class FormChooseChip : Form
    {
        private FormChipSelect _chipSelect;

        public Chip Chip
        {
            get { return _chipSelect.Chip; }
        }

        public FormChooseChip()
        {
            Panel panelChip = new Panel { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(300, 300), BorderStyle = BorderStyle.FixedSingle };
            Label labelChip = new Label { Text = "芯片: (未选择)", Location = new System.Drawing.Point(12, 10), AutoSize = true };
            Button buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(156, 342), Width = 75, DialogResult = DialogResult.OK, Enabled = false };
            Button buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(237, 342), Width = 75, DialogResult = DialogResult.Cancel };
            this.SetUpDialog("FormChooseChip", "选择芯片", 324, 377, buttonOK, buttonCancel, labelChip, panelChip, buttonOK, buttonCancel);

            _chipSelect = new FormChipSelect();
            _chipSelect.Parent = panelChip;
            _chipSelect.Dock = DockStyle.Fill;
            _chipSelect.OnChipChanged += delegate
            {
                labelChip.Text = "芯片: " + _chipSelect.Chip.Name;
                buttonOK.Enabled = true;
            };
            _chipSelect.Show();
            _chipSelect.InitView();
            // Mono's ShowDialog disables every open form, this nested one too; it is enabled again
            // once the dialog shows, so the chip can be clicked.
            this.Shown += delegate { _chipSelect.Enabled = true; };
        }
    }
}
