/*
 * An embedded chip picker. InitView reads every .chip XML file under the startup folder's
 * configuration\chips directory, groups chip names under their upper-cased class, and fills a
 * two-level tree. Clicking a chip node creates a Chip from the node text, stores it in Chip and
 * raises OnChipChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using IDE.Src;

namespace IDE
{
    public partial class FormChipSelect : Form
    {

        public Chip Chip { get; set; }

        /// <summary>
        /// 选取的芯片变更
        /// </summary>
        public event EventHandler OnChipChanged;

        public FormChipSelect()
        {
            InitializeComponent();

            // With TopLevel false, the form can be added to another control as a child instead of
            // opening as its own window.
            this.TopLevel = false;
        }

        public void InitView()
        {
            TreeNode selNode = null;
            treeViewChip.Nodes.Clear();

            Dictionary<string, List<string>> dicTypePns = new Dictionary<string, List<string>>();
            // GetFiles is not recursive, and it throws DirectoryNotFoundException if the chips
            // folder is missing.
            string[] chipFileList = Directory.GetFiles(Application.StartupPath + "\\configuration\\chips");
            XmlDocument xmlDocument = new XmlDocument();
            for(int i=0;i< chipFileList.Length;i++)
            {
                string file = chipFileList[i];
                // The extension is lowered before comparing, so ".CHIP" files are also read.
                if (Path.GetExtension(file).ToLower() == ".chip")
                {
                    xmlDocument.Load(file);
                    // Both values are upper-cased, so class names that differ only in case merge
                    // into one group. A name repeated across files appears twice.
                    string type = xmlDocument.SelectSingleNode("/chip/chip-classes").InnerText.ToUpper();
                    string pn = xmlDocument.SelectSingleNode("/chip/chip-name").InnerText.ToUpper();
                    if (dicTypePns.ContainsKey(type))
                    {
                        dicTypePns[type].Add(pn);
                    }
                    else
                    {
                        dicTypePns[type] = new List<string>();
                        dicTypePns[type].Add(pn);
                    }
                }
            }

            foreach(var kv in dicTypePns)
            {
                TreeNode node = new TreeNode();
                node.Text = kv.Key;
                List<string> pns = kv.Value;
                TreeNode chipNode = null;
                for (int i=0;i< pns.Count;i++)
                {
                    chipNode = new TreeNode();
                    chipNode.Text = pns[i];
                    node.Nodes.Add(chipNode);
                }

                treeViewChip.Nodes.Add(node);
            }

            treeViewChip.HideSelection = false;
            treeViewChip.ExpandAll();
            treeViewChip.NodeMouseClick += TreeViewChip_NodeMouseClick;
            treeViewChip.SelectedNode = selNode;
            // Sort orders the nodes alphabetically by text at both levels, after the tree has been
            // built.
            treeViewChip.Sort();
        }

        private void TreeViewChip_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                // Level 1 is a chip node; clicks on level-0 class nodes are ignored.
                if (e.Node.Level == 1)
                {
                    // Chip is set before the event is raised, so handlers read the new chip. If
                    // CreateChip throws, the error is logged and shown, the event is not raised,
                    // and Chip keeps its earlier value.
                    Chip = Chip.CreateChip(e.Node.Text);
                    OnChipChanged?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ert)
            {
                IDEGlobal.ErrorOutput(ert.Message + ert.StackTrace);
                MessageBox.Show(ert.Message, "Error",  
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
