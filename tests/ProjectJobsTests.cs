/*
 * Drives the IDE's project and file jobs end to end. Each test starts an IdeSession, queues
 * answers for the modal dialogs a click will open, clicks a menu item or tool button by its field
 * name, and then checks the project manager, the files on disk, the project tree and the
 * message-box texts noted in Messages. The helpers build on one another: AnswerPath and NewProject
 * fill dialogs, ProjectWithFile combines them with Add File and Save All, and TreeAction reaches
 * the project tree's context menu through private handlers by way of Reflect. Order matters: an
 * answer must be queued before the click that opens its dialog, because the session's timer gives
 * each modal form to the first queued answer that matches it and then drops that answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IDE;
using Xunit;
using ZGuiLib;
using static Tests.Reflect;

namespace Tests
{
    /// <summary>
    /// The project and file jobs as the main window's menus and tool buttons run them, with the
    /// dialogs they open answered as a user would.
    /// </summary>
    public class ProjectJobsTests
    {
        /// <summary>
        /// Walks depth first and yields each child before that child's own descendants, so controls
        /// are found whichever panel or group box holds them.
        /// </summary>
        static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in All(child)) yield return d;
            }
        }

        /// <summary>
        /// First throws when no button anywhere in the form has exactly this text.
        /// </summary>
        static void Press(Form f, string text)
        {
            All(f).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>Answers the next file or folder dialog with the given paths.</summary>
        static void AnswerPath(IdeSession ide, params string[] paths)
        {
            // Answer<Form> matches any modal form, so this takes whichever modal opens next; queue
            // it just before the click that opens the file or folder dialog. The dialog form's
            // private "owner" field holds the CommonDialog that opened it.
            ide.Answer<Form>(f =>
            {
                CommonDialog dlg = Field<CommonDialog>(f, "owner");
                // A folder dialog uses only the first path and is closed with OK straight away.
                if (dlg is FolderBrowserDialog)
                {
                    ((FolderBrowserDialog)dlg).SelectedPath = paths[0];
                    f.DialogResult = DialogResult.OK;
                    return;
                }
                // from the paths' folder: the folder the dialog remembers from an earlier run may be gone
                Call(Field<object>(dlg, "mwfFileView"), "ChangeDirectory", null, Path.GetDirectoryName(paths[0]));
                // Several files go into the name box as quoted names joined by spaces. For
                // example, /t/a.c and /t/b.c become "/t/a.c" "/t/b.c".
                Field<ComboBox>(dlg, "fileNameComboBox").Text = string.Join(" ", paths.Select(p => "\"" + p + "\""));
                // Runs the dialog's own open/save handler, so the dialog reads the name box and
                // closes itself as it would on a button press.
                Call(dlg, "OnClickOpenSaveButton", null, EventArgs.Empty);
            });
        }

        /// <summary>Clicks the chip in the dialog's chip tree; false when the tree takes no clicks.</summary>
        static bool PickChip(Control dlg, string chip)
        {
            // Exactly one chip selector must be in the dialog. Only the direct children of the
            // tree's top nodes are searched, so the chip must be a second-level node and must
            // appear there once.
            FormChipSelect sel = All(dlg).OfType<FormChipSelect>().Single();
            TreeNode node = Field<TreeView>(sel, "treeViewChip").Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Text == chip);
            // Calls the private click handler with a left click on the node rather than sending a
            // real mouse event. The selector's Enabled state after the click is the result.
            Call(sel, "TreeViewChip_NodeMouseClick", null, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
            return sel.Enabled;
        }

        /// <summary>New Project (File menu, or the given item): name, folder and chip; OK.</summary>
        static Project NewProject(IdeSession ide, string dir, string name, string chip, string item = "menuFileNewProject")
        {
            // The answer runs on the UI thread inside the dialog's modal loop while ide.Click
            // blocks in Invoke. Click returns only after the menu handler ends, so by the assert
            // below, usable has been set, or it is still false because the dialog never opened.
            bool usable = false;
            ide.Answer<FormNewProject>(f =>
            {
                // The first two text boxes in control-tree order are taken as the project name and
                // the folder.
                TextBox[] boxes = All(f).OfType<TextBox>().ToArray();
                boxes[0].Text = name;
                boxes[1].Text = dir;
                usable = PickChip(f, chip);
                Press(f, "确定");
            });
            ide.Click(item);
            Assert.True(usable, "the chip tree takes no clicks");
            // The newly created project is read back as the manager's current project.
            return ide.Get(() => ide.Main.PrjManager.CurProject);
        }

        /// <summary>
        /// Collects the texts of the top nodes of the project window's only tree view, each
        /// followed by its direct children. For example, project p with main.c gives { "p
        /// [DEMOP8]", "main.c" }. Deeper levels are left out. Get reads the tree on the UI thread.
        /// </summary>
        static string[] TreeTexts(IdeSession ide)
        {
            return ide.Get(() => All(ide.Main._projectFrom).OfType<TreeView>().Single().Nodes.Cast<TreeNode>()
                .SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).Select(n => n.Text).ToArray());
        }

        /// <summary>Right-presses the node with that text in the project tree and runs an item of its context menu.</summary>
        static void TreeAction(IdeSession ide, string node, string action)
        {
            ide.Run(() =>
            {
                FormProject form = ide.Main._projectFrom;
                TreeView tree = Field<TreeView>(form, "treeProject");
                // The tree is rebuilt first, so a node exists for a file that was just added or
                // renamed.
                Call(form, "RebuildTree");
                TreeNode target = tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).First(n => n.Text == node);
                // A right mouse-down just inside the node's bounds, 2 pixels from its corner, lets
                // the tree see a press on that node before the menu's handlers run.
                Call(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, target.Bounds.X + 2, target.Bounds.Y + 2, 0));
                ContextMenuStrip menu = Field<ContextMenuStrip>(form, "menuContext");
                // The menu is never shown, so its Opening handler is called directly to set up the
                // items for the pressed node. Single then throws if no item, or more than one, has
                // the given text.
                Call(form, "MenuContext_Opening", menu, new System.ComponentModel.CancelEventArgs());
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == action).PerformClick();
            });
        }

        /// <summary>Opens a project's file from the tree and puts text at its start.</summary>
        static FormDocument Edit(IdeSession ide, string file, string text)
        {
            // "打开" is the context-menu item that opens the file. The opened file is then read back
            // as the active document form.
            TreeAction(ide, file, "打开");
            return ide.Get(() =>
            {
                FormDocument doc = ide.Main.ActivateDocumentForm;
                // The text goes in at offset 0, so later checks can find it with StartsWith on the
                // saved file.
                doc.Editor.Document.Insert(0, text);
                return doc;
            });
        }

        /// <summary>
        /// Creates the folder when missing and writes the file, replacing any file already at that
        /// path. The default content is "int x;\n".
        /// </summary>
        static string NewSource(string dir, string name, string text = "int x;\n")
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A new project with one source file in it, saved.</summary>
        static Project ProjectWithFile(IdeSession ide, string chip, string file)
        {
            string dir = IdeSession.NewFolder();
            // The project is always named "p", and its file ends up in a subfolder named after the
            // project (see the first test). The source is written beside the project file, added
            // through the file dialog answer, and then saved with Save All.
            Project prj = NewProject(ide, dir, "p", chip);
            string src = NewSource(Path.GetDirectoryName(prj.ProjectPath), file);
            AnswerPath(ide, src);
            ide.Click("menuProjectAddFile");
            ide.Click("menuFileSaveAll");
            return prj;
        }

        /// <summary>
        /// Opens a project file through the open dialog, from the File menu unless another item is
        /// given.
        /// </summary>
        static void Open(IdeSession ide, string path, string item = "menuFileOpenProject")
        {
            AnswerPath(ide, path);
            ide.Click(item);
        }

        [Fact]
        public void NewProjectIsWrittenAndShownInTheProjectWindow()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                // The project file is created as folder/name/name.hsprj2, so here it is
                // dir/demo/demo.hsprj2. The chip is stored as a <chip> element, and the tree shows
                // "demo [DEMOA8]".
                Project prj = NewProject(ide, dir, "demo", "DEMOA8");
                string path = Path.Combine(dir, "demo", "demo.hsprj2");
                Assert.Equal(path, prj.ProjectPath);
                Assert.Contains("<chip>DEMOA8</chip>", File.ReadAllText(path));
                // WaitFor polls because the tree may show the new project only after the click
                // returns.
                Assert.True(ide.WaitFor(() => TreeTexts(ide).Contains("demo [DEMOA8]")));
                Assert.Equal(new string[0], ide.Messages);
            }
        }

        [Fact]
        public void NewProjectRefusesAPathAlreadyOpen()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                // With no project open, adding a file makes a project beside it named after the
                // file, here dir/main/main.hsprj2. A new project named main in dir targets that
                // same path.
                AnswerPath(ide, NewSource(Path.Combine(dir, "main"), "main.c"));
                ide.Click("menuProjectAddFile");
                // The refusal is the only message box expected, and it is answered OK. One project
                // stays open, and the noted text must contain "已经被打开".
                ide.AnswerMessageBox(DialogResult.OK);
                NewProject(ide, dir, "main", "DEMOP8");
                Assert.Equal(1, ide.Get(() => ide.Main.PrjManager.ProjectList.Count));
                Assert.Contains("已经被打开", ide.Messages.Single());
            }
        }

        [Fact]
        public void OpenProjectSetsTheConfigurationComboFromTheProject()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = ProjectWithFile(ide, "DEMOP8", "main.c");
                ToolStripComboBox combo = Field<ToolStripComboBox>(ide.Main, "toolStripComboBoxProjectCompileVersion");
                // Index 1 is later expected to read "release". Setting index 0 before reopening
                // makes the final check prove that the value came from the saved project.
                ide.Run(() => combo.SelectedIndex = 1);
                ide.Click("menuFileSaveAll");
                ide.Click("menuFileCloseProject");
                ide.Run(() => combo.SelectedIndex = 0);
                Open(ide, prj.ProjectPath);
                Project opened = ide.Get(() => ide.Main.PrjManager.CurProject);
                Assert.Equal("release", ide.Get(() => combo.Text));
                Assert.Equal("DEMOP8", opened.CurChip.Name);
                Assert.Equal("main.c", Path.GetFileName(opened.GetFiles(null).Single().Path));
                Assert.Empty(ide.Messages);
                // the manager refuses the open project's path before it opens it or says so
                int opens = 0;
                // Counts OPEN events raised by the manager from here on; the handler runs on the
                // UI thread.
                ide.Run(() => ide.Main.PrjManager.OnProjectManagerEvent += (s, e) => opens += e.ActionType == IDE.Src.IDEFileActionType.OPEN ? 1 : 0);
                // Run wraps any UI-thread error in a plain Exception, which matches
                // Assert.Throws<Exception> exactly. An open count of 0 shows the refusal came
                // before any open event.
                Assert.Throws<Exception>(() => ide.Run(() => ide.Main.PrjManager.OpenProject(prj.ProjectPath)));
                Assert.Equal(0, opens);
            }
        }

        [Fact]
        public void OpenOldProjectConvertsItToANewFileBesideIt()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                NewSource(Path.Combine(dir, "src"), "main.c");
                string old = Path.Combine(dir, "old.hsprj");
                // Writes a project in the older INI-like format with its name, its chip and one
                // source entry, main.c. The check below only needs the converted project's single
                // .c entry to name a file that exists.
                File.WriteAllText(old, "[Name]\r\nPrjName=old\r\nChipType=DEMOS8\r\nKuFileType=False\r\n[Src]\r\nKey0=main.c\r\n");
                // One message box is expected during conversion, and its text must contain
                // "config".
                ide.AnswerMessageBox(DialogResult.OK);
                Open(ide, old, "toolStripButtonOpen");
                Project prj = ide.Get(() => ide.Main.PrjManager.CurProject);
                // The converted project goes beside the old one, with the extension changed:
                // dir/old.hsprj becomes dir/old.hsprj2.
                Assert.Equal(Path.Combine(dir, "old.hsprj2"), prj.ProjectPath);
                Assert.Equal("DEMOS8", prj.CurChip.Name);
                Assert.True(File.Exists(prj.GetFiles(".c").Single().Path));
                Assert.Contains("config", ide.Messages.Single());
            }
        }

        [Fact]
        public void OpenProjectRefusesAFileThatIsNoProject()
        {
            using (IdeSession ide = new IdeSession())
            {
                // A file with the project extension but the text "no project". Opening it must
                // leave no current project and note one message that starts with "项目", then the
                // path, then "打开失败".
                string bad = NewSource(IdeSession.NewFolder(), "bad.hsprj2", "no project");
                ide.AnswerMessageBox(DialogResult.OK);
                Open(ide, bad);
                Assert.Null(ide.Get(() => ide.Main.PrjManager.CurProject));
                Assert.StartsWith("项目" + bad + "打开失败", ide.Messages.Single());
            }
        }

        [Fact]
        public void SaveAllSavesTheDocumentsAndTheProject()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = ProjectWithFile(ide, "DEMOA8", "main.asm");
                FormDocument doc = Edit(ide, "main.asm", "; edited\n");
                // Marks the project itself as changed, so Save All must write the project as well
                // as the edited document.
                ide.Run(() => prj.Changed(true));
                ide.Click("toolStripButtonSaveAll");
                Assert.StartsWith("; edited", File.ReadAllText(doc.FilePath));
                Assert.True(prj.Saved);
                Assert.False(doc.NeedSave);
            }
        }

        [Fact]
        public void SaveProjectAsWritesTheProjectAndItsFilesUnderTheNewPath()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = ProjectWithFile(ide, "DEMOS8", "main.c");
                // Saves to a new folder. The project's path, its file on disk, a copy of main.c
                // beside it and the window title must all follow the new path.
                string path = Path.Combine(IdeSession.NewFolder(), "copy.hsprj2");
                AnswerPath(ide, path);
                ide.Click("menuFileSaveAs");
                Assert.Equal(path, prj.ProjectPath);
                Assert.True(File.Exists(path));
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(path), "main.c")));
                Assert.EndsWith(path, ide.Get(() => ide.Main.Text));
            }
        }

        [Fact]
        public void CloseProjectAsksOnceForAllUnsavedFiles()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = ProjectWithFile(ide, "DEMOP8", "main.c");
                FormDocument doc = Edit(ide, "main.c", "// edited\n");
                string prompt = null;
                // The first close is answered Cancel. The prompt text must name main.c, and the
                // project and its document must stay open. Only one prompt answer is queued for
                // each close.
                ide.Answer<FormFileSavePrompt>(f => { prompt = f.Message; f.DialogResult = DialogResult.Cancel; });
                ide.Click("menuFileCloseProject");
                Assert.Contains("main.c", prompt);
                Assert.Same(prj, ide.Get(() => ide.Main.PrjManager.CurProject));
                Assert.False(doc.IsDisposed);
                // The second close uses the Project menu item and answers Yes. This saves the
                // edit, closes the project and disposes the document.
                ide.Answer<FormFileSavePrompt>(f => f.DialogResult = DialogResult.Yes);
                ide.Click("menuProjectCloseProject");
                Assert.Null(ide.Get(() => ide.Main.PrjManager.CurProject));
                Assert.True(doc.IsDisposed);
                Assert.StartsWith("// edited", File.ReadAllText(doc.FilePath));
                Assert.Empty(ide.Messages);
            }
        }

        [Fact]
        public void ExitAsksOnceForAllUnsavedFiles()
        {
            using (IdeSession ide = new IdeSession())
            {
                ProjectWithFile(ide, "DEMOA8", "main.asm");
                FormDocument doc = Edit(ide, "main.asm", "; edited\n");
                // Exit answered Cancel must keep the main window and the document.
                ide.Answer<FormFileSavePrompt>(f => f.DialogResult = DialogResult.Cancel);
                ide.Click("menuFileExit");
                Assert.True(ide.Get(() => ide.Main.Visible && !doc.IsDisposed));
                Assert.Empty(ide.Messages);
                ide.Answer<FormFileSavePrompt>(f => f.DialogResult = DialogResult.No);
                ide.Click("menuFileExit");
                // IsDisposed is read directly rather than through Get, because Invoke needs the
                // main window, which is gone after Exit answered No. The file keeps its unedited
                // text.
                Assert.True(ide.Main.IsDisposed);
                Assert.DoesNotContain("edited", File.ReadAllText(doc.FilePath));
                Assert.Empty(ide.Messages);
            }
        }

        [Fact]
        public void NewFileIsCreatedInTheProjectFolderAndShown()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOP8");
                // The first text box gets "extra"; the check expects the created file to be
                // extra.c in the project's folder and to be the active document.
                ide.Answer<FormNewFile>(f => { All(f).OfType<TextBox>().First().Text = "extra"; Press(f, "确定"); });
                ide.Click("menuFileNewFile");
                string path = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "extra.c");
                Assert.True(File.Exists(path));
                Assert.Equal(path, ide.Get(() => ide.Main.ActivateDocumentForm.FilePath));
            }
        }

        [Fact]
        public void OpenFileSaveAndSaveAnUntitledFileAs()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                string src = NewSource(dir, "a.c");
                AnswerPath(ide, src);
                ide.Click("menuFileOpenFile");
                // The opened file is now the active document; Save writes it back to the same
                // path.
                ide.Run(() => ide.Main.ActivateDocumentForm.Editor.Document.Insert(0, "// more\n"));
                ide.Click("menuFileSave");
                Assert.StartsWith("// more", File.ReadAllText(src));
                // New Window makes an untitled document. Saving it opens a save dialog, which is
                // answered with b.c, and the document then takes that path.
                ide.Click("menuWindowNewWindow");
                ide.Run(() => ide.Main.ActivateDocumentForm.Editor.Document.Insert(0, "int y;"));
                string other = Path.Combine(dir, "b.c");
                AnswerPath(ide, other);
                ide.Click("toolStripButtonSaveFile");
                Assert.Equal("int y;", File.ReadAllText(other));
                Assert.Equal(other, ide.Get(() => ide.Main.ActivateDocumentForm.FilePath));
            }
        }

        [Fact]
        public void AddFilesWithoutAProjectMakesOneBesideTheFirstFile()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                // One dialog answer gives two files. The project is made beside the first and
                // named after it, so main.c gives dir/main.hsprj2, and both files are in it.
                AnswerPath(ide, NewSource(dir, "main.c"), NewSource(dir, "util.c"));
                ide.Click("toolStripButtonAddFile");
                Project prj = ide.Get(() => ide.Main.PrjManager.CurProject);
                Assert.Equal(Path.Combine(dir, "main.hsprj2"), prj.ProjectPath);
                Assert.Equal(2, prj.GetFiles(".c").Count);
                Assert.True(ide.WaitFor(() => TreeTexts(ide).Contains("util.c")));
                // the new project has no chip yet: the user chooses one
                ide.Answer<FormChooseChip>(f => { PickChip(f, "DEMOP8"); Press(f, "确定"); });
                ide.Answer<FormSetCodeOption>(f => Press(f, "确定"));
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Click("toolStripButtonChangeChip");
                Assert.Equal("DEMOP8", prj.ChipName);
                Assert.Equal(new[] { "配置已保存" }, ide.Messages);
            }
        }

        [Fact]
        public void AddFolderPutsItIntoTheProject()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOS8");
                string lib = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "lib");
                // The folder does not exist yet; Add Folder must create it, list it among the
                // project's directories and show it in the tree.
                AnswerPath(ide, lib);
                ide.Click("menuProjectAddFolder");
                Assert.True(Directory.Exists(lib));
                Assert.Contains(lib, prj.GetDirectories(null, null));
                Assert.True(ide.WaitFor(() => TreeTexts(ide).Contains("lib")));
            }
        }

        [Fact]
        public void ProjectTreeRenamesRemovesAndClosesFiles()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = ProjectWithFile(ide, "DEMOP8", "main.c");
                string dir = Path.GetDirectoryName(prj.ProjectPath);
                NewSource(dir, "b.c");
                // b.c is added through the manager directly, without the file dialog.
                ide.Run(() => ide.Main.PrjManager.AddFile(prj, Path.Combine(dir, "b.c")));
                TreeAction(ide, "main.c", "打开");
                FormDocument doc = ide.Get(() => ide.Main.ActivateDocumentForm);
                // "关闭" closes the document that "打开" opened, so it must be disposed.
                TreeAction(ide, "main.c", "关闭");
                Assert.True(doc.IsDisposed);
                TreeView tree = Field<TreeView>(ide.Main._projectFrom, "treeProject");
                // a click on the selected node starts no edit; only the rename item does, once
                Assert.False(ide.Get(() => tree.LabelEdit));
                TreeAction(ide, "main.c", "重命名");
                ide.Run(() =>
                {
                    Assert.True(tree.SelectedNode.IsEditing);
                    // The tree's after-edit handler is called with "first.c", as if the user had
                    // typed that name. Label editing must be switched off again afterwards, and
                    // the file must be renamed on disk.
                    Call(ide.Main._projectFrom, "TreeProject_AfterLabelEdit", tree, new NodeLabelEditEventArgs(tree.SelectedNode, "first.c"));
                    Assert.False(tree.LabelEdit);
                });
                Assert.True(File.Exists(Path.Combine(dir, "first.c")));
                // "从项目中移除" takes b.c out of the project, leaving only first.c.
                TreeAction(ide, "b.c", "从项目中移除");
                Assert.Equal(new[] { "first.c" }, prj.GetFiles(null).Select(d => Path.GetFileName(d.Path)));
                // Removing all files asks once through a message box, answered OK. Afterwards the
                // tree shows only the project node.
                ide.AnswerMessageBox(DialogResult.OK);
                TreeAction(ide, "p [DEMOP8]", "移除所有文件");
                Assert.Empty(prj.GetFiles(null));
                Assert.True(ide.WaitFor(() => TreeTexts(ide).SequenceEqual(new[] { "p [DEMOP8]" })));
            }
        }

        [Fact]
        public void SetAsCurrentProjectFromTheTreeUpdatesTheWindow()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                Project first = NewProject(ide, dir, "a", "DEMOA8");
                // The second project is made through the Project menu and becomes current. The
                // tree item "设为当前项目" must make the first one current again, and the window title
                // must still end with its path after Save All.
                NewProject(ide, dir, "b", "DEMOP8", "menuProjectNewProject");
                TreeAction(ide, "a [DEMOA8]", "设为当前项目");
                Assert.Same(first, ide.Get(() => ide.Main.PrjManager.CurProject));
                Assert.EndsWith(first.ProjectPath, ide.Get(() => ide.Main.Text));
                ide.Click("menuFileSaveAll");
                Assert.EndsWith(first.ProjectPath, ide.Get(() => ide.Main.Text));
            }
        }

        [Fact]
        public void ClosingTheCurrentProjectFromTheTreeEmptiesTheWatchWindow()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                Project other = NewProject(ide, dir, "a", "DEMOA8");
                NewProject(ide, dir, "p", "DEMOS8", "menuProjectNewProject");
                TreeListView watch = Field<ZListTreeViewEx>(ide.Main._watchForm, "treeListView1").TreeListView;
                ide.Run(() =>
                {
                    // Puts one variable x into the watch window's level-0 list, its full list and
                    // its tree list, on the UI thread.
                    ide.Main._watchForm._varListLevel0.Add(new IDE.Src.VarItem { Name = "x" });
                    ide.Main._watchForm._allVarList.Add(new IDE.Src.VarItem { Name = "x" });
                    watch.AddItem(new ZListTreeViewItem { Text = "x" });
                });
                // Closing the current project p through "关闭项目" must empty the watch window and
                // leave the other project current, shown alone in the tree.
                TreeAction(ide, "p [DEMOS8]", "关闭项目");
                Assert.Empty(ide.Main._watchForm._varListLevel0);
                Assert.Empty(ide.Get(() => watch.Items.Cast<ListViewItem>().ToList()));
                Assert.Same(other, ide.Get(() => ide.Main.PrjManager.CurProject));
                Assert.True(ide.WaitFor(() => TreeTexts(ide).SequenceEqual(new[] { "a [DEMOA8]" })));
            }
        }

        [Fact]
        public void ProjectSettingsSetTheOutputType()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOP8");
                bool usable = false;
                ide.Answer<FormProjectSettings>(f =>
                {
                    // The settings dialog must hold exactly one check box, which must be enabled.
                    // Checking it and pressing "确定" sets the output type to LIB and marks the
                    // project unsaved.
                    CheckBox lib = All(f).OfType<CheckBox>().Single();
                    usable = lib.Enabled;
                    lib.Checked = true;
                    Press(f, "确定");
                });
                ide.Click("menuFileProjectSettings");
                Assert.True(usable);
                Assert.Equal(ProjectOutputType.LIB, prj.PrjOutputType);
                Assert.False(prj.Saved);
            }
        }

        [Fact]
        public void ProjectPropertiesShowTheProject()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOA8");
                string text = null;
                // The properties dialog's only text box must mention both the project path and the
                // chip.
                ide.Answer<FormProjectProperties>(f => { text = All(f).OfType<TextBox>().Single().Text; f.DialogResult = DialogResult.OK; });
                TreeAction(ide, "p [DEMOA8]", "项目属性");
                Assert.Contains(prj.ProjectPath, text);
                Assert.Contains("DEMOA8", text);
            }
        }

        [Fact]
        public void ChangeChipResetsTheConfigWordsAndIsRefusedWhileDebugging()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOP8");
                bool usable = false;
                // Changing the chip opens the chip chooser, the code-option dialog and then one
                // message box. Afterwards the config words must equal the new chip's defaults.
                ide.Answer<FormChooseChip>(f => { usable = PickChip(f, "DEMOS8"); Press(f, "确定"); });
                bool asked = false;
                ide.Answer<FormSetCodeOption>(f => { asked = true; Press(f, "确定"); });
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Click("toolStripButtonChangeChip");
                Assert.Equal("DEMOS8", prj.ChipName);
                Assert.True(usable && asked);
                Assert.Equal(prj.CurChip.DefautlConfigWord, prj.ConfigValues);
                Assert.True(ide.WaitFor(() => TreeTexts(ide).Contains("p [DEMOS8]")));

                // A debugger is marked as debugging this project through reflection and set on the
                // main window. The chip change must then be refused with a message containing
                // "芯片无法修改", and the chip must stay DEMOS8.
                AbstractDebuger debuger = new DebugerAc0();
                typeof(AbstractDebuger).GetProperty("Debugging").SetValue(debuger, true);
                typeof(AbstractDebuger).GetProperty("DebugProject").SetValue(debuger, prj);
                ide.Main.Debuger = debuger;
                ide.Answer<FormChooseChip>(f => { PickChip(f, "DEMOA8"); Press(f, "确定"); });
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Click("menuProjectChangeChip");
                // Debugging is switched off again once the refused click has returned.
                typeof(AbstractDebuger).GetProperty("Debugging").SetValue(debuger, false);
                Assert.Equal("DEMOS8", prj.ChipName);
                Assert.Contains("芯片无法修改", ide.Messages.Last());
            }
        }

        [Fact]
        public void ConfigWordsAreSavedIntoTheProjectAndBackAfterReopening()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = NewProject(ide, IdeSession.NewFolder(), "p", "DEMOP8");
                ide.Answer<FormSetCodeOption>(f =>
                {
                    ListView list = All(f).OfType<ListView>().Single();
                    // Sets the WDT row's value column to "Disable". The check then expects bit 0
                    // of the first config word to be clear, for example a value ending in binary 1
                    // becomes one ending in 0.
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == "WDT").SubItems[1].Text = "Disable";
                    Press(f, "确定");
                });
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Click("menuProjectSetCodeOption");
                Assert.Equal(0u, prj.ConfigValues[0] & 1);
                ide.Click("menuFileSaveAll");
                ide.Click("menuFileCloseProject");
                // The project is reopened through the Project menu. The code-option dialog must
                // still show Disable for WDT and is left with "取消".
                Open(ide, prj.ProjectPath, "menuProjectOpenProject");
                string wdt = null;
                ide.Answer<FormSetCodeOption>(f =>
                {
                    wdt = All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "WDT").SubItems[1].Text;
                    Press(f, "取消");
                });
                ide.Click("toolStripButtonCodeOption");
                Assert.Equal("Disable", wdt);
            }
        }

        [Fact]
        public void OpenHeaderFileOpensTheChipIncludeOfTheProjectLanguage()
        {
            using (IdeSession ide = new IdeSession())
            {
                ProjectWithFile(ide, "DEMOS8", "main.c");
                // "打开芯片头文件" opens the chip's include file, chosen by the project's language: the C
                // project opens DEMOS8.h and the assembly project opens DEMOA8.inc.
                TreeAction(ide, "p [DEMOS8]", "打开芯片头文件");
                Assert.EndsWith("DEMOS8.h", ide.Get(() => ide.Main.ActivateDocumentForm.FilePath));
                ide.Click("menuFileCloseProject");
                ProjectWithFile(ide, "DEMOA8", "main.asm");
                TreeAction(ide, "p [DEMOA8]", "打开芯片头文件");
                Assert.EndsWith("DEMOA8.inc", ide.Get(() => ide.Main.ActivateDocumentForm.FilePath));
            }
        }

        [Fact]
        public void FilesChangedOnDiskAreOfferedForReloadWhenTheWindowIsActivated()
        {
            using (IdeSession ide = new IdeSession())
            {
                string src = NewSource(IdeSession.NewFolder(), "a.c");
                AnswerPath(ide, src);
                ide.Click("menuFileOpenFile");
                File.WriteAllText(src, "int changed;");
                // The write time is moved a minute ahead, so it differs from the time noted when
                // the file was opened.
                File.SetLastWriteTime(src, DateTime.Now.AddMinutes(1));
                ide.AnswerMessageBox(DialogResult.Yes);
                // OnActivated is called directly, as on window activation. The reload question is
                // answered Yes, so the editor shows the new text, and the question's text names
                // a.c.
                ide.Run(() => Call(ide.Main, "OnActivated", EventArgs.Empty));
                Assert.Equal("int changed;", ide.Get(() => ide.Main.ActivateDocumentForm.Editor.Text));
                Assert.Contains("a.c", ide.Messages.Single());
            }
        }
    }
}
