/*
 * Shows each configuration item of the project's current chip as a row in a two-column list, with
 * the item's name and its chosen option. The user edits an option through a drop-down list laid
 * over the clicked cell, and the description of the selected item appears below the list. Init
 * fills the rows from the chip's items, loads the project's stored values into the chip, and then
 * writes each item's current value back into its row. Edits stay in the row text until
 * GetConfigValueItems maps each option name back onto its chip item. The combobox and
 * _selectedConfig are shared: a double-click sets them, and HideCombox commits the combobox text
 * into that cell.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IDE.Src;

namespace IDE
{
    public partial class FormSetCodeOption : Form
    {
        public Project CurProject{get;set;}
        private DoubleClickListView listViewConfig;
        private ImageList imgList;
        private TextBox txtBox;
        private ComboBox combox;
        /// <summary>
        /// X is the sub-item column being edited (set to 1, the option column) and Y is the row
        /// index; HideCombox reads both to know which cell receives the combobox text.
        /// </summary>
        private Point _selectedConfig;
        public FormSetCodeOption()
        {
            InitializeComponent();
            txtBox = new TextBox();
            txtBox.Multiline = false;
            txtBox.Visible = false;
            combox = new ComboBox();
            combox.Visible = false;
            combox.FlatStyle = FlatStyle.Flat;
            combox.DropDownStyle = ComboBoxStyle.DropDownList;
            listViewConfig = new DoubleClickListView();
            listViewConfig.Parent = panelConfigFrm;
            listViewConfig.Dock = DockStyle.Fill;
            listViewConfig.View = View.Details;
            listViewConfig.Columns.Add("名称");
            listViewConfig.Columns.Add("选项");
            listViewConfig.Columns[0].Width = 200;
            // Column 1 takes whatever client width column 0 leaves; FormSetCodeOption_SizeChanged
            // repeats this calculation when the form is resized.
            listViewConfig.Columns[1].Width = listViewConfig.ClientSize.Width - listViewConfig.Columns[0].Width;
            listViewConfig.HeaderStyle = ColumnHeaderStyle.Nonclickable;        
            listViewConfig.Height = 14;
            listViewConfig.FullRowSelect = true;
            listViewConfig.GridLines = true;
            imgList = new ImageList();
            // The small image list is set only so that its 20-pixel image height becomes the row
            // height, which leaves room for the overlaid combobox.
            imgList.ImageSize = new Size(1, 20);
            listViewConfig.SmallImageList = imgList;
            listViewConfig.MouseClick += new MouseEventHandler(ListViewConfig_MouseClick);
            listViewConfig.MouseDoubleClick += new MouseEventHandler(ListViewConfig_MouseDoubleClick);            
            listViewConfig.SelectedIndexChanged += new EventHandler(ListViewConfig_SelectedIndexChanged);
            listViewConfig.OnHideCombobox += new EventHandler(ListViewConfig_OnHideCombobox);
            listViewConfig.Sorting = SortOrder.None;
            // Parenting the combobox to the list view puts its Location in list-view client
            // coordinates, the same space as SubItem.Bounds used when it is positioned.
            combox.Parent = listViewConfig;
            combox.SelectionChangeCommitted += new EventHandler(Combox_SelectionChangeCommitted);
            richTextBoxContent.Font = new Font(this.Font.FontFamily.Name, 14, FontStyle.Bold);
            richTextBoxContent.ForeColor = Color.Blue;
            richTextBoxContent.Text = "";        

        }

        private void ListViewConfig_OnHideCombobox(object sender, EventArgs e)
        {
            HideCombox();            
        }

        /// <summary>
        /// Selection colours are painted by hand: every row is reset to the default colours first,
        /// then only the selected rows are highlighted.
        /// </summary>
        private void ListViewConfig_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in listViewConfig.Items)
            {
                lvi.BackColor = SystemColors.Window;
                lvi.ForeColor = Color.Black;
            }
            foreach (ListViewItem lvi in listViewConfig.SelectedItems)
            {
                lvi.BackColor = SystemColors.MenuHighlight;
                lvi.ForeColor = Color.White;
            }          
        }

        /// <summary>
        /// Linear search by exact Name over the chip's item list; returns the first match, or null
        /// when no item has that name.
        /// </summary>
        private ConfigWordItem FindConfigWordItem(string itemName)
        {
            ConfigWordItem result = null; 
            for (int i = 0; i < CurProject.CurChip.ConfigItemList.Count; i++)
            {
                result = null;
                if (itemName == CurProject.CurChip.ConfigItemList[i].Name)
                {
                    result = CurProject.CurChip.ConfigItemList[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// An open drop-down is committed before the selection changes, then the selected row's
        /// description is shown with its tabs removed; any exception is logged and reported in a
        /// message box.
        /// </summary>
        private void ListViewConfig_MouseClick(object sender, MouseEventArgs e)
        {
            HideCombox();
            string sValue = "";
            try
            {
                ListView.SelectedListViewItemCollection items = listViewConfig.SelectedItems;
                if (items.Count > 0)
                {
                    sValue = items[0].Text;
                    ConfigWordItem configItem = FindConfigWordItem(sValue);
                    if (configItem != null)
                    {
                        richTextBoxContent.Text = configItem.Description.Replace("\t", "");
                    }
                }
            }
            catch (Exception exp)
            {
                IDEGlobal.ErrorOutput(exp.Message + exp.StackTrace);
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void Combox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            HideCombox();
        }

        /// <summary>
        /// Acts only while the combobox is visible, and it hides the box before doing anything
        /// else, so later calls do nothing until the next double-click. After writing the text into
        /// the cell, it pushes every row into the chip items through GetConfigValues and logs the
        /// resulting words. If the chosen option carries a non-empty Notice, that notice is shown.
        /// </summary>
        private void HideCombox()
        {
            if (combox.Visible)
            {
                listViewConfig.Items[_selectedConfig.Y].SubItems[_selectedConfig.X].Text = combox.Text;
                combox.Visible = false;
                uint[] configs = GetConfigValues();
                string tmpstr = "Configs:";
                for(int i=0;i<configs.Length; i++)
                {
                    // Each word is printed as a four-digit hex number with its index; for example,
                    // index 0 with value 0x3F gives "[0]:003F ".
                    tmpstr += string.Format("[{0}]:{1:X4} ",i,configs[i]);
                }
                IDEGlobal.DebugOutput(tmpstr);
                ConfigWordItem configItem = FindConfigWordItem(listViewConfig.Items[_selectedConfig.Y].Text);
                if (configItem != null)
                {
                    for (int i = 0; i < configItem.ConfigValueList.Count; i++)
                    {
                        ConfigWordItemValue configValue = configItem.ConfigValueList[i];
                        if (configValue.Name == combox.Text && configValue.Notice != null && configValue.Notice.Length > 0)
                        {
                            MessageBox.Show(configValue.Notice, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the editor only when the double-click lands inside the option cell of the first
        /// selected row. SelectedItems[0] throws when nothing is selected, and the catch below
        /// handles that. Items whose Enable is false return before the combobox is shown.
        /// </summary>
        private void ListViewConfig_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            string sValue = "";
            try
            {
                ListViewItem item = listViewConfig.SelectedItems[0];
                if (item.SubItems.Count > 1)
                {
                    if (item.SubItems[1].Bounds.Contains(e.Location))
                    {
                        _selectedConfig.X = 1;
                        _selectedConfig.Y = item.Index;
                        sValue = item.SubItems[1].Text;
                        ConfigWordItem configItem = FindConfigWordItem(item.Text);
                        if (configItem != null)
                        {
                            if (configItem.Enable == false)
                                return;
                            // The combobox is sized and placed exactly over the option cell, then
                            // refilled with that item's option names in list order.
                            combox.Location = item.SubItems[1].Bounds.Location;
                            combox.Size = item.SubItems[1].Bounds.Size;
                            combox.Visible = true;
                            combox.Items.Clear();
                            for (int i = 0; i < configItem.ConfigValueList.Count; i++)
                            {
                                combox.Items.Add(configItem.ConfigValueList[i].Name);
                            }
                        }
                        // With the DropDownList style, setting Text selects the list entry of the
                        // same name, so the current option is preselected when the list opens.
                        combox.Text = sValue;
                        combox.DroppedDown = true;
                    }
                }
            }
            catch (Exception exp)
            {
                IDEGlobal.ErrorOutput(exp.Message + exp.StackTrace);
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// CurProject must be set beforehand. The order is required: rows are created with default
        /// option names first, the stored project values are then loaded into the chip, and only
        /// then do the rows show each item's current value.
        /// </summary>
        public void Init()
        {
            if (CurProject != null)
            {
                FillConfigItems(CurProject.CurChip.Name);
                CurProject.CurChip.SetConfigWordValues(CurProject.ConfigValues);
                SetConfigValueItems();
            }
        }

        /// <summary>
        /// Rows are synced into the chip items first, so the returned words include any edits that
        /// are still only in the list view.
        /// </summary>
        public uint[] GetConfigValues()
        {
            GetConfigValueItems();
            return CurProject.CurChip.GetConfigWordValues();
        }

        /// <summary>
        /// An open edit is committed and all rows are synced into the chip before DialogResult is
        /// set, which closes a modal dialog.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            HideCombox();
            GetConfigValueItems();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// HideCombox runs here as well, so an open drop-down edit is still written into its row
        /// and the chip items before the dialog closes.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            HideCombox();
            DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// chipName is used only for the null or empty check. Rows are appended without clearing
        /// the list, so each call adds a full set. A row gets an option cell only when some
        /// option's Value equals the item's defaultValue. Rows without that cell are skipped by the
        /// get/set methods and by the double-click editor.
        /// </summary>
        public void FillConfigItems(string chipName)
        {
            if (chipName == "" || chipName == null)
                return;
            ConfigWordItem conItem;

            for (int i = 0; i < CurProject.CurChip.ConfigItemList.Count; i++)
            {
                conItem = CurProject.CurChip.ConfigItemList[i];
                ListViewItem item = new ListViewItem();    
                item.Text = conItem.Name;

                for (int n = 0; n < conItem.ConfigValueList.Count; n++)
                {
                    if (conItem.ConfigValueList[n].Value == conItem.defaultValue)
                    {
                        item.SubItems.Add(conItem.ConfigValueList[n].Name);
                        break;
                    }
                }
                listViewConfig.Items.Add(item);

            }
        }

        /// <summary>
        /// For each row with an option cell, the first option whose Name matches the cell text
        /// becomes the item's CurrentValue and SelectedValueItem. A name with no match leaves the
        /// item unchanged.
        /// </summary>
        private void GetConfigValueItems()
        {
            try
            {
                string sValue = "";
                for (int i = 0; i < listViewConfig.Items.Count; i++)
                {
                    ListViewItem item = listViewConfig.Items[i];                                       
                    if (item.SubItems.Count > 1)
                    {
                        sValue = item.SubItems[1].Text;

                        ConfigWordItem configItem = FindConfigWordItem(item.Text);
                        if (configItem != null)
                        {
                            for (int n = 0; n < configItem.ConfigValueList.Count; n++)
                            {
                                if (sValue == configItem.ConfigValueList[n].Name)
                                {
                                    configItem.CurrentValue = configItem.ConfigValueList[n].Value;
                                    configItem.SelectedValueItem = configItem.ConfigValueList[n];
                                    break;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                IDEGlobal.ErrorOutput(exp.Message + exp.StackTrace);
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This is the reverse of GetConfigValueItems. For each row, the first option whose Value
        /// equals the item's CurrentValue supplies the cell text and SelectedValueItem. If no
        /// option matches, the cell keeps its default text.
        /// </summary>
        private void SetConfigValueItems()
        {
            try
            {
                for (int i = 0; i < listViewConfig.Items.Count; i++)
                {
                    ListViewItem item = listViewConfig.Items[i];
                    if (item.SubItems.Count > 1)
                    {

                        ConfigWordItem configItem = FindConfigWordItem(item.Text);
                        if (configItem != null)
                        {
                            for (int n = 0; n < configItem.ConfigValueList.Count; n++)
                            {
                                if (configItem.ConfigValueList[n].Value == configItem.CurrentValue)
                                {
                                    item.SubItems[1].Text = configItem.ConfigValueList[n].Name;
                                    configItem.SelectedValueItem = configItem.ConfigValueList[n];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IDEGlobal.ErrorOutput(exp.Message + exp.StackTrace);
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Column 0 stays at 200 pixels and column 1 fills the rest of the new client width.
        /// </summary>
        private void FormSetCodeOption_SizeChanged(object sender, EventArgs e)
        {
            listViewConfig.Columns[1].Width = listViewConfig.ClientSize.Width - listViewConfig.Columns[0].Width;
        }
    }
}
