/*
 * Shows every project in the project manager's ProjectList as a tree and acts on it through a
 * context menu. RebuildTree throws away all nodes and builds them again from the projects; the
 * node Name marks the kind ("prj", "dir" or "file"), and Tag holds the Project or a path string,
 * which the menu and the handlers dispatch on. Rebuild requests are posted to the UI thread and
 * merged through _rebuildPending, while _collapsed keeps the nodes the user collapsed across
 * rebuilds by their FullPath. Menu actions call into FormMain, the project manager and the
 * document manager, and some of them rebuild at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// Project tree window: one node per open project ("name [CHIP]", the current one in bold),
    /// its folders and files. It is rebuilt after each project manager event.
    /// </summary>
    public class FormProject : Form
    {
        private FormMain _main;
        private HightLightTree.HightLightTree treeProject = new HightLightTree.HightLightTree();
        private ContextMenuStrip menuContext = new ContextMenuStrip();
        /// <summary>
        /// FullPath of every node the user collapsed. FullPath joins the node texts, so a node
        /// whose text changes (for example a project node after a chip change) no longer matches
        /// its entry.
        /// </summary>
        private HashSet<string> _collapsed = new HashSet<string>();
        /// <summary>
        /// True while RebuildTree runs, so the expand and collapse done by ExpandAll and
        /// CollapseRemembered are not recorded as user actions in _collapsed.
        /// </summary>
        private bool _building;
        /// <summary>
        /// Set when a rebuild has been posted and cleared when it starts, so a burst of requests
        /// posts only one.
        /// </summary>
        private bool _rebuildPending;

        public FormProject(FormMain main)
        {
            _main = main;
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormProject";
            this.Text = "项目";
            treeProject.Dock = DockStyle.Fill;
            treeProject.ContextMenuStrip = menuContext;
            // The context menu opens on the button press, before NodeMouseClick, so the node is
            // picked on the press.
            treeProject.MouseDown += delegate (object s, MouseEventArgs e)
            {
                // Without this, a right-click would open the menu for whichever node was selected
                // before, not the node under the mouse.
                if (e.Button == MouseButtons.Right && treeProject.GetNodeAt(e.Location) != null)
                {
                    treeProject.SelectedNode = treeProject.GetNodeAt(e.Location);
                }
            };
            treeProject.NodeMouseDoubleClick += delegate (object s, TreeNodeMouseClickEventArgs e)
            {
                // Only file nodes open a document; their Tag is the file path.
                if (e.Node.Name == "file")
                {
                    FormMain.RunOrShowError(delegate { _main.DocFormManager.ShowDocument((string)e.Node.Tag); });
                }
            };
            treeProject.AfterCollapse += delegate (object s, TreeViewEventArgs e)
            {
                if (!_building)
                {
                    _collapsed.Add(e.Node.FullPath);
                }
            };
            treeProject.AfterExpand += delegate (object s, TreeViewEventArgs e)
            {
                if (!_building)
                {
                    _collapsed.Remove(e.Node.FullPath);
                }
            };
            // Only file nodes can be renamed in place.
            treeProject.BeforeLabelEdit += delegate (object s, NodeLabelEditEventArgs e) { e.CancelEdit = e.Node.Name != "file"; };
            // Label editing is switched on only by the rename menu item and is switched off again
            // in this handler.
            treeProject.AfterLabelEdit += TreeProject_AfterLabelEdit;
            menuContext.Opening += MenuContext_Opening;
            this.Controls.Add(treeProject);
            // Every project manager event leads to a rebuild through RequestRebuild.
            _main.PrjManager.OnProjectManagerEvent += PrjManager_OnProjectManagerEvent;
        }

        /// <summary>
        /// Updates only the project node's text in place, without a rebuild, so expansion state and
        /// selection stay as they are.
        /// </summary>
        public void OnChipNameChanged(Project prj)
        {
            foreach (TreeNode node in treeProject.Nodes)
            {
                // Top-level nodes are the project nodes; Tag is compared by reference with the
                // project.
                if (node.Tag == prj)
                {
                    node.Text = ProjectText(prj);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // First fill of the tree; events that come later go through RequestRebuild.
            RebuildTree();
        }

        /// <summary>
        /// ADD_PROJECT is raised before the project becomes current, so the rebuild runs after
        /// the event has returned; several events in a row give one rebuild.
        /// </summary>
        private void PrjManager_OnProjectManagerEvent(object sender, IDEFileActionEventArgs e)
        {
            RequestRebuild();
        }

        private void RequestRebuild()
        {
            // BeginInvoke needs a window handle, so before the handle exists the rebuild runs at
            // once instead.
            if (!IsHandleCreated)
            {
                RebuildTree();
            }
            else if (!_rebuildPending)
            {
                _rebuildPending = true;
                BeginInvoke(new MethodInvoker(RebuildTree));
            }
        }

        private static string ProjectText(Project prj)
        {
            // A project "Blink" with no chip shows as "Blink []".
            return string.Format("{0} [{1}]", prj.Name, prj.CurChip != null ? prj.CurChip.Name : "");
        }

        private static string Key(string path)
        {
            // Folder keys ignore separator style, a trailing separator and case: "C:\Proj\Src\"
            // and "c:/proj/src" give the same key.
            return path.Replace('\\', '/').TrimEnd('/').ToLower();
        }

        private void RebuildTree()
        {
            // Cleared first so that a request made while this rebuild runs posts another one.
            _rebuildPending = false;
            _building = true;
            treeProject.BeginUpdate();
            treeProject.Nodes.Clear();
            foreach (Project prj in _main.PrjManager.ProjectList)
            {
                TreeNode prjNode = treeProject.Nodes.Add("prj", ProjectText(prj));
                prjNode.Tag = prj;
                if (prj == _main.PrjManager.CurProject)
                {
                    prjNode.NodeFont = new Font(treeProject.Font, FontStyle.Bold);
                    // Text is set again after the bold font so that the label is measured again
                    // with that font.
                    prjNode.Text = prjNode.Text;
                }
                string root = Path.GetDirectoryName(prj.ProjectPath);
                Dictionary<string, TreeNode> folders = new Dictionary<string, TreeNode>();
                // Registering the project folder under the project node makes files and folders
                // directly in it hang from the project node, and it ends the upward recursion in
                // FolderNode.
                folders[Key(root)] = prjNode;
                // Folders are added before files so that folders with no files still show.
                foreach (string dir in prj.GetDirectories(null, null))
                {
                    FolderNode(folders, prjNode, root, dir);
                }
                foreach (IDEDocument doc in prj.GetFiles(null, null, null))
                {
                    TreeNode node = FolderNode(folders, prjNode, root, Path.GetDirectoryName(doc.Path)).Nodes.Add("file", Path.GetFileName(doc.Path));
                    node.Tag = doc.Path;
                }
            }
            // Everything is expanded first, then the remembered nodes are collapsed again, so
            // nodes that are new since the last rebuild start out expanded.
            treeProject.ExpandAll();
            CollapseRemembered(treeProject.Nodes);
            treeProject.EndUpdate();
            _building = false;
        }

        /// <summary>
        /// Folders under the project folder nest by their path; any other folder hangs directly
        /// under the project node.
        /// </summary>
        private TreeNode FolderNode(Dictionary<string, TreeNode> folders, TreeNode prjNode, string root, string dir)
        {
            TreeNode node;
            if (folders.TryGetValue(Key(dir), out node))
            {
                return node;
            }
            TreeNode parent = prjNode;
            // The "/" added to the root keeps a sibling folder such as "C:\p2" from counting as
            // inside "C:\p". For root "C:\p", the folder "C:\p\src\drv" gets a "src" node under
            // the project and "drv" under it, while "D:\lib" gets a "lib" node directly under the
            // project.
            if (Key(dir).StartsWith(Key(root) + "/"))
            {
                // The recursion climbs one folder at a time until it reaches a folder already in
                // the dictionary, at the latest the root registered by RebuildTree.
                parent = FolderNode(folders, prjNode, root, Path.GetDirectoryName(dir));
            }
            // Trailing separators are trimmed so that GetFileName returns the folder's own name
            // and not an empty string.
            node = parent.Nodes.Add("dir", Path.GetFileName(dir.TrimEnd('\\', '/')));
            node.Tag = dir;
            folders[Key(dir)] = node;
            return node;
        }

        /// <summary>
        /// Depth-first over the whole tree; each node collapses only when its FullPath is in
        /// _collapsed.
        /// </summary>
        private void CollapseRemembered(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                CollapseRemembered(node.Nodes);
                if (_collapsed.Contains(node.FullPath))
                {
                    node.Collapse();
                }
            }
        }

        /// <summary>
        /// Climbs to the top-level node, whose Tag is the Project; any node of a project's subtree
        /// resolves to that project.
        /// </summary>
        private static Project ProjectOf(TreeNode node)
        {
            while (node.Parent != null)
            {
                node = node.Parent;
            }
            return node.Tag as Project;
        }

        /// <summary>
        /// Each action runs inside FormMain.RunOrShowError, so an exception from a menu item is
        /// reported instead of escaping the click.
        /// </summary>
        private void AddItem(string text, Action action)
        {
            menuContext.Items.Add(text, null, delegate { FormMain.RunOrShowError(action); });
        }

        private bool Confirm(string text)
        {
            return MessageBox.Show(text, "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }

        /// <summary>
        /// Adding files goes through the current project, so the clicked project is made current
        /// first.
        /// </summary>
        private void AddFile(Project prj)
        {
            _main.PrjManager.SetCurProject(prj);
            // DoAddFile acts on the current project, which the line above has just set; the tree
            // is rebuilt at once instead of being posted.
            _main.DoAddFile();
            RebuildTree();
        }

        private void MenuContext_Opening(object sender, CancelEventArgs e)
        {
            // The menu is built afresh each time it opens, and opening is cancelled when no node
            // is selected, so an empty menu never shows.
            menuContext.Items.Clear();
            TreeNode node = treeProject.SelectedNode;
            if (node == null)
            {
                e.Cancel = true;
                return;
            }
            Project prj = ProjectOf(node);
            // Null for project nodes; for folder and file nodes it is the path stored in the Tag.
            string path = node.Tag as string;
            if (node.Name == "prj")
            {
                AddItem("设为当前项目", delegate { _main.PrjManager.SetCurProject(prj); RebuildTree(); });
                AddItem("添加文件...", delegate { AddFile(prj); });
                AddItem("新建文件...", delegate { _main.DoNewFile(); });
                AddItem("保存项目", delegate { _main.DoSaveProject(prj); });
                AddItem("编译", delegate { _main.DoCompile(prj); });
                menuContext.Items.Add("-");
                AddItem("打开芯片头文件", delegate { _main.DoOpenHeaderFile(prj); });
                AddItem("更换芯片...", delegate { _main.DoChangeChip(prj); });
                AddItem("配置选项...", delegate { _main.DoSetCodeOption(prj); });
                AddItem("项目属性", delegate { _main.DoProjectProperties(prj); });
                menuContext.Items.Add("-");
                AddItem("关闭所有文件", delegate { _main.DoCloseAllFiles(prj); });
                AddItem("移除所有文件", delegate
                {
                    // The project is marked changed only after the user confirms and the manager
                    // reports that files were removed.
                    if (Confirm("从项目中移除所有文件？") && _main.PrjManager.RemoveAllFile(prj))
                    {
                        prj.Changed(true);
                    }
                });
                AddItem("关闭项目", delegate { _main.DoCloseProject(prj); });
            }
            else if (node.Name == "dir")
            {
                AddItem("添加文件...", delegate { AddFile(prj); });
                AddItem("新建文件...", delegate { _main.DoNewFile(); });
                AddItem("移除文件夹", delegate
                {
                    if (Confirm(string.Format("从项目中移除文件夹 {0}？", path)))
                    {
                        // AddFolder returns the folder already in the project's tree.
                        _main.PrjManager.RemoveFolder(prj, new FileManager(prj.CurFileManager.AddFolder(path)));
                        prj.Changed(true);
                    }
                });
            }
            else
            {
                AddItem("打开", delegate { _main.DocFormManager.ShowDocument(path); });
                AddItem("保存", delegate
                {
                    FormDocument doc = _main.DocFormManager.FindDocumentForm(path);
                    if (doc != null)
                    {
                        doc.SaveDocument();
                    }
                });
                AddItem("关闭", delegate
                {
                    FormDocument doc = _main.DocFormManager.FindDocumentForm(path);
                    if (doc != null)
                    {
                        doc.Close();
                    }
                });
                // Switches label editing on just for this node; TreeProject_AfterLabelEdit
                // switches it off again.
                AddItem("重命名", delegate { treeProject.LabelEdit = true; node.BeginEdit(); });
                AddItem("从项目中移除", delegate
                {
                    if (_main.PrjManager.RemoveFile(prj, path, null))
                    {
                        prj.Changed(true);
                    }
                });
            }
        }

        /// <summary>
        /// Renames the file on disk and in the project. An open document is closed first (its
        /// save prompt may keep it open, which stops the rename) and opened again afterwards.
        /// </summary>
        private void TreeProject_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Editing starts only from the rename item, not from a click on the selected node.
            treeProject.LabelEdit = false;
            // The tree is rebuilt from the project afterwards, so a refused name does not stay.
            RequestRebuild();
            // A cancelled edit gives a null label, and a label of only spaces is refused; the
            // rebuild requested above brings the old text back in both cases.
            if (string.IsNullOrEmpty(e.Label) || e.Label.Trim().Length == 0)
            {
                return;
            }
            string oldPath = (string)e.Node.Tag;
            // The new name stays in the same folder as the old file.
            string newPath = Path.Combine(Path.GetDirectoryName(oldPath), e.Label.Trim());
            Project prj = ProjectOf(e.Node);
            // The comparison is exact, so a change that only alters letter case still counts as a
            // rename.
            if (newPath == oldPath)
            {
                return;
            }
            FormMain.RunOrShowError(delegate
            {
                if (File.Exists(newPath))
                {
                    // Thrown inside RunOrShowError, so it ends up as an error message and nothing
                    // is renamed.
                    throw new Exception(string.Format("文件 {0} 已经存在", newPath));
                }
                FormDocument doc = _main.DocFormManager.FindDocumentForm(oldPath);
                if (doc != null)
                {
                    doc.Close();
                    // If the document is still open after Close, the user kept it, so the rename
                    // is dropped.
                    if (_main.DocFormManager.FindDocumentForm(oldPath) != null)
                    {
                        return;
                    }
                }
                // The file is moved on disk before the project is updated; if Move throws, the
                // project entries are left unchanged.
                File.Move(oldPath, newPath);
                _main.PrjManager.RemoveFile(prj, oldPath, null);
                _main.PrjManager.AddFile(prj, newPath, null);
                prj.Changed(true);
                if (doc != null)
                {
                    // Only a document that was open before the rename is opened again, now under
                    // the new path.
                    _main.DocFormManager.ShowDocument(newPath);
                }
            });
        }
    }
}
