/*
 * Implements the main window's edit, search, file, project and settings commands as Do* methods
 * that menu and toolbar handlers can call. Edit commands go to the active document form, or to the
 * disassembly editor when Program.IsDisassemblyDebuger is set. Project commands work through
 * PrjManager, DocFormManager and the Debuger, and several of them end the debug session, or ask
 * the user to, before the build or configuration changes. Most methods catch any exception, log
 * message and stack trace through IDEGlobal.ErrorOutput and show the message in a box, so a failed
 * command leaves the window running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZDockManager;
using System.IO;
using IDE.Src;
using System.Diagnostics;
using IDE.Src.GUIs;
using DebugService;

namespace IDE
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Undo acts only on the active document form; with no active document the command does
        /// nothing, and the other simple edit commands below follow the same rule.
        /// </summary>
        public void DoUndo()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoUndo();
            }
        }

        public void DoRedo()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoRedo();
            }
        }

       /// <summary>
       /// Cut has no disassembly branch and always targets the active document form, even while
       /// disassembly debugging.
       /// </summary>
       public void DoCut()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoCut();
            }
        }

        public void DoCopy()
        {
            // While disassembly debugging, copy reads from the disassembly editor and ignores any
            // open document; copy, find and replace are the only commands here with this branch.
            if (Program.IsDisassemblyDebuger)
            {
                {
                    _disassemblyForm.Editor.DoCopy();
                }
                return;
            }

            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoCopy();
            }
        }

        public void DoPaste()
        {
            // When the toolbar find box has focus, paste replaces its whole text with the
            // clipboard text rather than inserting at the caret, and non-text clipboard data is
            // ignored.
            if (toolStripTextBoxFind.Focused ==  true)
            {
                IDataObject iData = Clipboard.GetDataObject();

                // Determines whether the data is in a format you can use.
                if (iData.GetDataPresent(DataFormats.Text))
                {
                    // Yes it is, so display it in a text box.
                    string sText = (string)iData.GetData(DataFormats.Text);
                    toolStripTextBoxFind.Text = sText;
                }
            }
            else
            {
                // With any other focus, paste goes to the active document form.
                if (ActivateDocumentForm != null)
                {
                    ActivateDocumentForm.DoPaste();
                }
            }
        }

        public void DoDelete()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoDelete();
            }
        }

        public void DoSelectAll()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.DoSelectAll();
            }
        }

        public void DoFind()
        {
            try
            {
                // Owning the find window by the main form keeps it in front of the main window;
                // the dialog is switched to find mode before the search string is filled, and Show
                // comes last so it appears already seeded.
                FindWindow.Owner = this;
                FindWindow.BringToFront();
                FindWindow.ShowFindDialog();
                // The search string is seeded from the current selection, taken from the
                // disassembly editor while disassembly debugging and otherwise from the active
                // document; with neither, this method leaves the dialog's string as it was.
                if (Program.IsDisassemblyDebuger)
                {
                    {
                        FindWindow.SetFindDlgFindString(_disassemblyForm.Editor.ActiveTextAreaControl.TextArea.SelectionManager.SelectedText);
                    }
                }
                else if (ActivateDocumentForm != null)
                {
                    FindWindow.SetFindDlgFindString(ActivateDocumentForm.Editor.ActiveTextAreaControl.TextArea.SelectionManager.SelectedText);
                }
                FindWindow.Show();
            }
            catch (Exception ex)
            {
                // The stack trace goes only to the error log while the user sees just the message;
                // the methods below use the same pattern.
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void DoReplace()
        {
            try
            {
                FindWindow.Owner = this;
                FindWindow.BringToFront();
                FindWindow.ShowReplaceDialog();
                // Unlike DoFind, the replace dialog is seeded from the selection only when a
                // project is current, so with no current project it opens without the selected
                // text.
                if (PrjManager.CurProject != null)
                {
                    if (Program.IsDisassemblyDebuger)
                    {
                        {
                            FindWindow.SetReplaceDlgFindString(_disassemblyForm.Editor.ActiveTextAreaControl.TextArea.SelectionManager.SelectedText);
                        }
                    }
                    else if (ActivateDocumentForm != null)
                    {
                        FindWindow.SetReplaceDlgFindString(ActivateDocumentForm.Editor.ActiveTextAreaControl.TextArea.SelectionManager.
                           SelectedText);
                    }
                }
                FindWindow.Show();
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void DoNewFile()
        {
            try
            {
                // The new-file dialog starts in the process's current directory, or in the folder
                // of the current project's file when one exists; DoOpenProject moves that current
                // directory to the opened project's folder.
                FormNewFile dlg = new FormNewFile();
                dlg.Dir = System.Environment.CurrentDirectory;

                if (PrjManager.CurProject != null)
                {
                    dlg.Dir = System.IO.Path.GetDirectoryName(PrjManager.CurProject.ProjectPath);
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The file is created on disk through IDEDocument before DocFormManager opens
                    // it by path; it is not added to any project here.
                    IDEDocument doc = new IDEDocument(dlg.Path);
                    doc.CreateFile();
                    DocFormManager.ShowDocument(dlg.Path);
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the project the files went to and every path picked in the dialog; the list is
        /// empty when the dialog is cancelled, and the whole result is null when an exception was
        /// caught.
        /// </summary>
        public Tuple<Project, List<string>> DoAddFile()
        {
            try
            {
                OpenFileDialog ofileDlg = new OpenFileDialog();
                // Header, include and C or assembly source extensions are offered first with an
                // all-files fallback, and multiselect lets one call add several files.
                ofileDlg.Filter = "DrateLor Files(*.h;*.inc;*.ash;*.c;*.asm)|*.h;*.inc;*.ash;*.c;*.asm|All Files(*.*)|*.*";
                ofileDlg.Multiselect = true;

                Project curPrj;
                {
                    curPrj = PrjManager.CurProject;
                }
                List<string> files = new List<string>();
                if (ofileDlg.ShowDialog() == DialogResult.OK)
                {
                    int fileCount = ofileDlg.FileNames.Count();
                    for (int i = 0; i < fileCount; i++)
                    {
                        string src = ofileDlg.FileNames[i];
                        files.Add(src);
                        // With no current project, one is created from the first selected file,
                        // its project file placed beside it with the extension changed, e.g.
                        // C:\w\main.c gives C:\w\main plus Project.PRJ_EXT; later files of the
                        // same selection join that project because curPrj is no longer null.
                        if (curPrj == null)
                        {
                            curPrj = new Project();
                            curPrj.OwnerManager = PrjManager;
                            curPrj.ProjectPath = Path.ChangeExtension(src, Project.PRJ_EXT);
                            curPrj.CurFileManager.DiskDirectory = System.IO.Path.GetDirectoryName(curPrj.ProjectPath);
                            PrjManager.AddProject(curPrj);
                        }

                        // The project is marked changed only when AddFile reports success, so a
                        // file it refuses leaves the changed state untouched.
                        if(PrjManager.AddFile(curPrj, src, null) == true)
                        {
                            curPrj.Changed(true);
                        }
                    }
                }
                return new Tuple<Project, List<string>>(curPrj, files);
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Saves only the active document, not its project.
        /// </summary>
        public void DoSaveDocument()
        {
            try
            {
                if (ActivateDocumentForm != null)
                {
                    ActivateDocumentForm.SaveDocument();
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Compiles one project: it rejects a project with no .c or .asm file, saves it, and only
        /// if Save returns true stops the debugger, clears output and error and warning marks, and
        /// hands the project to CompilerManager with the configuration named in the toolbar combo
        /// box.
        /// </summary>
        public void DoCompile(Project prj)
        {
            try
            {
                if (prj != null)
                {
					{
                        // GetFiles is given both source extensions joined by a semicolon; zero
                        // matches throws, and the catch below shows that message.
                        if(prj.GetFiles(".c;.asm", null, null).Count <= 0)
                        {
                            throw new Exception("没有找到可编译的文件");
                        }
					}

                    if (prj.Save())
                    {
                        // Any existing debugger is told to exit before building, without the
                        // Debugging check the other commands make.
                        if (Debuger != null)
                        {
                            Debuger.ExitDebug();
                        }
                        ShowOutputView();
                        _messageInfoFrom.FrmOutput.ClearMessage();
                        prj.ClearAllErrorMarks(null);
                        prj.ClearAllWarningMarks(null);
                        CompilerManager.CompileConfiguration = toolStripComboBoxProjectCompileVersion.Text;
                        CompilerManager.MainForm = this;
                        // The UI update handler gets false before the build starts, and the catch
                        // calls it with true when starting fails.
                        this.commandExe_OnFinishedAll_updateUI(false);
                        CompilerManager.StartCompile(prj);

                        // The flag is reset only after StartCompile returns without throwing; an
                        // exception leaves it set.
                        compileConfigurationChanged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.commandExe_OnFinishedAll_updateUI(true);
            }
        }

        /// <summary>
        /// Returns the new project after adding it to PrjManager and saving it, or null when the
        /// user declines to stop debugging, cancels the dialog, or picks a path already open, the
        /// last reported as an error.
        /// </summary>
        public Project DoNewProject()
        {
            try
            {
                // A running debug session must end first; choosing Cancel leaves it running and
                // returns null.
                if (Debuger != null && Debuger.Debugging == true)
                {

                    if (MessageBox.Show("项目正在仿真中,需要退出吗?", "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    {
                        return null;
                    }

                    Debuger.ExitDebug();
                }

                FormNewProject dlg = new FormNewProject(this);

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Project newPrj = dlg.GetNewProject();
                    newPrj.OwnerManager = PrjManager;

                    // The duplicate check runs before AddProject so a project file already open is
                    // never registered twice.
                    if (PrjManager.FindProject(newPrj.ProjectPath) != null)
                    {
                        throw new Exception(string.Format("项目:[{0}] 已经被打开", newPrj.ProjectPath));
                    }

                    PrjManager.AddProject(newPrj);
                    newPrj.Save();
                    // DocFormManager.RollBackList is cleared here, as in DoOpenProject and
                    // DoCloseProjects, whenever the set of open projects changes.
                    DocFormManager.RollBackList.Clear();

                    return newPrj;
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Opens a project file chosen by the user and returns it, or null on cancel or error; the
        /// dialog is created outside the try so its file name can appear in the failure message.
        /// </summary>
        public Project DoOpenProject()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Project.PRJ_OPEN_FILTER;
            try
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string fileName = dlg.FileName;

                    // A file with the old project extension is converted first: it is read with
                    // OpenHsprjFile, retargeted to the same folder and name with the current
                    // extension, and saved, so D:\p\a plus PRJ_EXT_OLD becomes D:\p\a plus PRJ_EXT
                    // and that new path is opened from here on; a message box then tells the user
                    // about the config options.
                    if(System.IO.Path.GetExtension(fileName) == Project.PRJ_EXT_OLD)
                    {
                        string oldFileName = fileName;
                        fileName = System.IO.Path.ChangeExtension(fileName, Project.PRJ_EXT);
                        ProjectFile file = new ProjectFile();
                        file.OpenHsprjFile(oldFileName);
                        file.HsprjFileFolder.FolderPath = System.IO.Path.GetDirectoryName(fileName);
                        file.ProjectPath = fileName;
                        file.SaveFile();

                        MessageBox.Show("选择该项目类型之后必须重新配置config选项");
                    }

                    string dir = System.IO.Path.GetDirectoryName(fileName);

                    // The current directory is set before the duplicate check, so it changes even
                    // when opening then fails.
                    Environment.CurrentDirectory = dir;

                    if (PrjManager.FindProject(fileName) != null)
                    {
                        throw new Exception(string.Format("项目:[{0}] 已经被打开", fileName));
                    }

                    Project prj = PrjManager.OpenProject(fileName);

                    dockManager.ShowWindow(dockWndProject);
                    
                    DocFormManager.RollBackList.Clear();

                    // An empty configuration is replaced by Project.DEFAULT_CONFIG before it is
                    // shown in the toolbar combo box; this step acts on PrjManager.CurProject, not
                    // on the returned prj.
                    if(PrjManager.CurProject.Configuration == "")
                    {
                        PrjManager.CurProject.Configuration = Project.DEFAULT_CONFIG;
                    }
                    toolStripComboBoxProjectCompileVersion.Text = PrjManager.CurProject.Configuration;

                    return prj;
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(string.Format("项目{0}打开失败:{1}", dlg.FileName, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }


        public void DoSaveProject(Project prj)
        {
            try
            {
                if (prj != null)
                {
                    prj.Save();
                    // After saving, the window title becomes the app name, a dash and the project
                    // path, e.g. AppName - C:\w\demo.
                    this.Text = string.Format("{0} - {1}", AppName, prj.ProjectPath);
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The save dialog is shown even when prj is null, in which case the chosen name is
        /// dropped; unlike DoSaveProject the window title is not updated.
        /// </summary>
        public void DoSaveAsProject(Project prj)
        {
            try
            {
                SaveFileDialog saveDlg = new SaveFileDialog();
                saveDlg.Filter = Project.PRJ_SAVEAS_FILTER;

                if (saveDlg.ShowDialog() == DialogResult.OK)
                {
                    if (prj != null)
                    {
                        prj.SaveAs(saveDlg.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Wraps one project in a list so it goes through the same unsaved-changes prompt as
        /// DoCloseProjects; that method's result is not passed back.
        /// </summary>
        public bool DoCloseProject(Project prj)
        {
            try
            {
                if (prj != null)
                {
                    List<Project> prjList = new List<Project>();
                    prjList.Add(prj);
                    DoCloseProjects(prjList);
                }
                
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        public void DoProjectSettings(Project prj)
        {
            try
            {
                if (prj == null)
                {
                    throw new Exception("当前项目为空");
                }

                // The chip name is captured before the dialog so that, whether or not OK was
                // pressed, a changed chip resets the configuration to twenty zero words and opens
                // the code option dialog.
                string oldChipName = prj.CurChip.Name;
				FormProjectSettings dlg = new FormProjectSettings(this);
                dlg.Init(prj);
                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    prj.Changed(true);
                }

                if(oldChipName != prj.CurChip.Name)
                {
                    prj.ConfigValues = new uint[20];
                    DoSetCodeOption(prj);
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the text of prj.ToString() in a modal properties dialog.
        /// </summary>
        public void DoProjectProperties(Project prj)
        {
            FormProjectProperties dlg = new FormProjectProperties();
            dlg.SetProjectInformation(prj.ToString());
            dlg.ShowDialog();
        }

        public void DoChangeChip(Project prj)
        {
            try
            {
                if (prj == null)
                {
                    throw new Exception("当前项目为空");
                }

                bool change = false;
                FormChooseChip dlg = new FormChooseChip();

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Choosing the same chip again, or no chip, changes nothing. A project made by
                    // adding files has no chip yet.
                    if (dlg.Chip != null && (prj.CurChip == null || prj.CurChip.Name != dlg.Chip.Name))
                    {
                        // While debugging, a chip switch is refused and the method returns before
                        // any change, so the configuration words stay as they were.
                        if (Debuger != null && Debuger.Debugging == true)
                        {
                            MessageBox.Show("当前项目正在仿真中，芯片无法修改", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        prj.CurChip = dlg.Chip;
                        // The chosen chip is linked back to the project before the project view is
                        // told the chip name changed.
                        prj.CurChip.CurProject = prj;
                        prj.Changed(true);
                        change = true;
                        _projectFrom.OnChipNameChanged(prj);
                    }
                }

                if (change == true)
                {
                    // After a chip change the configuration starts from the new chip's default
                    // words and DoSetCodeOption lets the user edit them, whereas DoProjectSettings
                    // starts from zeros.
                    prj.ConfigValues = prj.CurChip.DefautlConfigWord;

                    DoSetCodeOption(prj);
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Edits the project's configuration words; if the dialog is cancelled, ConfigValues keep
        /// whatever the caller set, such as the chip defaults from DoChangeChip.
        /// </summary>
        internal void DoSetCodeOption(Project prj)
        {
            try
            {
                if (prj == null)
                {
                    throw new Exception("当前项目为空");
                }

                FormSetCodeOption scForm = new FormSetCodeOption();
                scForm.CurProject = prj;
                scForm.Init();
                if (scForm.ShowDialog() == DialogResult.OK)
                {
                    // Pressing OK while debugging needs the user's consent to exit debugging;
                    // answering No applies nothing.
                    if (Debuger != null && Debuger.Debugging == true)
                    {
                        if (MessageBox.Show("当前项目正在仿真中，配置无法改变，需要退出仿真并保存修改吗？", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            return;
                        }

                        Debuger.ExitDebug();
                    }

                    // The new values are stored before OnSetting runs and the project is marked
                    // changed, then a confirmation box is shown.
                    prj.ConfigValues = scForm.GetConfigValues();
                    prj.OnSetting();
                    prj.Changed(true);
                    MessageBox.Show("配置已保存", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the chip's include file for the language the project deduces, CLangInc for c and
        /// AsmInc for asm, compared case-insensitively and expanded through an ExpandableParameter
        /// built for this project; for any other language fileName is still null when it reaches
        /// ShowDocument.
        /// </summary>
        internal void DoOpenHeaderFile(Project prj)
        {
            try
            {
                if (prj == null)
                {
                    throw new Exception("当前项目为空");
                }

                ExpandableParameter ep = new ExpandableParameter(prj);
                string fileName = null;
                {
                    string lang = prj.GetDeduceLanguageType();
                    if (lang.ToLower() == "c")
                    {
                        fileName = ep.GetExpandedParameterString(prj.CurChip.CLangInc);
                    }
                    else if (lang.ToLower() == "asm")
                    {
                        fileName = ep.GetExpandedParameterString(prj.CurChip.AsmInc);
                    }
                }
                DocFormManager.ShowDocument(fileName);
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// After OK the editor font is applied first, then the EEPROM menu items and dock window
        /// are enabled only when eeprom-enable reads true, a debugger is debugging and the current
        /// chip has an EEPROM.
        /// </summary>
        public void DoAppSettings()
        {
            try
            {
                FormAppSettings fm = new FormAppSettings();
                fm.SelectedFont = EditorFont;
                fm.Init(PrjManager.CurProject);
                if (fm.ShowDialog() == DialogResult.OK)
                {
                    Font font = fm.SelectedFont;
                    ApplyEditorFont(font);
                    // Any value other than true, in any letter case, counts as off.
                    int eepromSetting = AppSettingsLoader.GetProperty("eeprom-enable").ToLower() == "true" ? 1 : 0;

                    bool enableEepromWnd = false;
                    {
                        if (eepromSetting != 0 && Debuger != null && Debuger.Debugging && PrjManager.CurProject.CurChip.EEPROM  != null)
                        {
                            enableEepromWnd = true;
                        }
                    }

                    if (enableEepromWnd == true)
                    {
                        menuViewEEPROMWindow.Enabled = true;
                        loadEEPROMFileToolStripMenuItem.Enabled = true;
                        readEEPROMToolStripMenuItem.Enabled = true;
                        exportEEPORMDataToolStripMenuItem.Enabled = true;
                        eepromEraseToolStripMenuItem.Enabled = true;
                        dockManager.ShowWindow(dockWndEeprom);

                        // The chip's EEPROM commands are added to or removed from the debugger's
                        // read command list to match the same condition.
                        if (Debuger != null && Debuger.DebugerActuator.ReadDataCommandList != null)
                        {
                            PrjManager.CurProject.CurChip.AddEepromCommand(Debuger.DebugerActuator.ReadDataCommandList);
                        }
                    }
                    else
                    {
                        menuViewEEPROMWindow.Enabled = false;
                        loadEEPROMFileToolStripMenuItem.Enabled = false;
                        readEEPROMToolStripMenuItem.Enabled = false;
                        exportEEPORMDataToolStripMenuItem.Enabled = false;
                        eepromEraseToolStripMenuItem.Enabled = false;
                        dockManager.HideWindow(dockWndEeprom);

                        if(Debuger != null && Debuger.DebugerActuator.ReadDataCommandList != null)
                        {
                            PrjManager.CurProject.CurChip.DelEepromCommand(Debuger.DebugerActuator.ReadDataCommandList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes each open editor form for the project's files; files with no open form are
        /// skipped.
        /// </summary>
        public void DoCloseAllFiles(Project prj)
        {
            List<IDEDocument> files = prj.GetFiles(null, null, null);

            for (int i = 0; i < files.Count; i++)
            {
                FormDocument doc = DocFormManager.FindDocumentForm(files[i].Path);
                if (doc != null)
                {
                    doc.Close();
                }
            }
        }

        /// <summary>
        /// Several projects get one shared prompt listing each project that is unsaved or has
        /// unsaved files, with those files indented beneath; Yes saves every listed project, No
        /// clears NeedSave on the open forms of the listed files, and Cancel returns false with
        /// nothing closed.
        /// </summary>
        public bool DoCloseProjects(List<Project> prjList)
        {
            try
            {
                List<IDEDocument> saveFileList = new List<IDEDocument>();

                string msg = "";
                for (int i = 0; i < prjList.Count; i++)
                {
                    List<IDEDocument> files = prjList[i].GetNotSavedFiles(null, null);

                    string prjDir = Path.GetDirectoryName(prjList[i].ProjectPath);
                    string dispPath = "";
                    if (files.Count > 0 || prjList[i].Saved == false)
                    {
                        // Paths are shown relative to the project folder: with prjDir C:\w the
                        // project C:\w\demo appears as demo, the +1 dropping the separator, while
                        // file lines keep it and get four spaces, so C:\w\src\m.c becomes four
                        // spaces then \src\m.c.
                        dispPath = prjList[i].ProjectPath.Substring(prjDir.Length + 1);
                        msg += (dispPath + "\r\n");

                        string file = "";
                        for (int k = 0; k < files.Count; k++)
                        {
                            file = files[k].Path;
                            file = file.Substring(prjDir.Length);
                            file = "    " + file;
                            file += "\r\n";
                            msg+= file;
                            saveFileList.Add(files[k]);
                        }
                        msg += "\r\n";
                    }
                }


                // An empty message means nothing is unsaved, so the prompt is skipped and projects
                // close directly.
                if (msg != null && msg.Length > 0)
                {
                    FormFileSavePrompt fmPrompt = new FormFileSavePrompt();
                    fmPrompt.Message = msg;
                    DialogResult res = fmPrompt.ShowDialog();
                    if (res == DialogResult.Yes)
                    {
                        for (int i = 0; i < prjList.Count; i++)
                        {
                            prjList[i].Save();
                        }
                    }
                    else if (res == DialogResult.No)
                    {
                        for (int i = 0; i < saveFileList.Count; i++)
                        {
                            FormDocument doc = DocFormManager.FindDocumentForm(saveFileList[i].Path);
                            if (doc != null)
                            {
                                doc.NeedSave = false;
                            }
                        }
                    }
                    else if (res == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                DocFormManager.RollBackList.Clear();
                // Projects close from last to first; each project's header file form is looked up
                // before CloseProject and closed only when CloseProject returns true.
                for (int i = prjList.Count - 1; i >= 0; i--)
                {
                    string headerFile = prjList[i].GetHeaderFile();
                    FormDocument doc = DocFormManager.FindDocumentForm(headerFile);

                    if (PrjManager.CloseProject(prjList[i]) && doc != null)
                    {
                        doc.Close();
                    }
                }
                if (prjList.Count == 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Opens the manuals form modally; the call blocks until it is closed.
        /// </summary>
        public void DoHelp()
        {
            FormManuals dlg = new FormManuals();
            dlg.ShowDialog();
        }

        /// <summary>
        /// Commenting and uncommenting act on the active document form only, never on the
        /// disassembly view.
        /// </summary>
        public void DoComments()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.Comments();
            }
        }

        public void DoUnComments()
        {
            if (ActivateDocumentForm != null)
            {
                ActivateDocumentForm.UnComments();
            }
        }

        /// <summary>
        /// Forward and backward navigation simply delegate to DocFormManager with no checks.
        /// </summary>
        public void DoForward()
        {
            DocFormManager.GoForward();
        }

        public void DoBackward()
        {
            DocFormManager.GoBackward();
        }

        /// <summary>
        /// Private delegate types for a method taking one string and for
        /// commandExe_OnFinishedAll_updateUI, which takes one bool.
        /// </summary>
        private delegate void _ShowString(String text);
        private delegate void _commandExe_OnFinishedAll_updateUI(bool en);
    }
}
