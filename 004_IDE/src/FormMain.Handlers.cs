/*
 * Runs the IDE's main window. The constructor builds the project, document and compiler managers
 * and the tool windows. FormMain_Load docks them, and UpdateUIState resets command states after
 * each change. A build flips _building through commandExe_OnFinishedAll_updateUI and is completed
 * in CommandExe_OnFinishedAll on the UI thread. Starting debug picks the connected debugger and
 * simulator for the chip, gives the debugger to each debug view and sends the breakpoints of all
 * editors; PC updates move the run arrow. EEPROM commands move data in packets of
 * Commands.USB_DATA_LEN bytes, and closing asks to save projects, ends the session and releases
 * USB.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DebugService;
using IDE.Src;
using IDE.Src.GUIs;
using IDE.Src.GUIs.DockForms;
using ZDockManager;

namespace IDE
{
    /// <summary>
    /// The main window's designer controls, managers and tool windows, its menu and tool button
    /// handlers, the end of a build and the set-up of a debug session.
    /// </summary>
    public partial class FormMain
    {
        /// <summary>
        /// Disposed together with the form in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private StatusStrip statusStripMain;
        private ToolStripStatusLabel statusLabelNotice, statusLabelVersion;
        private MenuStrip menuStripMain;
        private ToolStripMenuItem menuFile, menuFileNew, menuFileNewFile, menuFileNewProject, menuFileOpenFile,
            menuFileCloseFile, menuFileOpenProject, menuFileCloseProject, menuFileSave, menuFileSaveAll,
            menuFileSaveAs, menuFileProjectSettings, menuFileExit, menuEdit, menuEditUndo, menuEditRedo, menuEditCut,
            menuEditCopy, menuEditPaste, menuEditDelete, menuEditSelectAll, menuEditFind, menuEditReplace,
            selectionForwardToolStripMenuItem, selectionBackwardToolStripMenuItem, menuView, menuViewProjectWindow,
            menuViewOutputWindow, menuViewToolbar, menuViewBuildToolbar, menuViewEditToolbar, menuViewDebugToolbar,
            menuViewStardandToolbar, menuViewDebugWindow, menuViewSfrWindow, menuViewRamWindow, menuViewWatchWindow,
            menuViewEEPROMWindow, menuViewDisassemblyWindow, menuProject, menuProjectNewProject,
            menuProjectOpenProject, menuProjectCloseProject, menuProjectSaveProject, menuProjectSaveAsProject,
            menuProjectAddFile, menuProjectAddFolder, menuProjectSetCodeOption, menuProjectSettings,
            menuProjectChangeChip, menuBuild, menuBuildBuild, menuBuildRebuild, menuBuildStop, menuBuildClean,
            menuDebug, menuDebugStartDebug, menuDebugExitDebug, menuDebugReset, menuDebugRun, menuDebugStepIn,
            menuDebugStepOut, menuDebugStepOver, menuDebugPause, menuDebugRunToCursor, menuDebugToggleBreakpoint,
            menuDebugKillAllBreakpoint, readEEPROMToolStripMenuItem, loadEEPROMFileToolStripMenuItem,
            exportEEPORMDataToolStripMenuItem, eepromEraseToolStripMenuItem, menuOption, menuOptionSettings,
            menuTool, readDeviceInfoToolStripMenuItem, menuWindow, menuWindowNewWindow, menuWindowCloseAllWindow,
            menuHelp, menuHelpAbout, readCodeMenuItem, showDebugWindowToolStripMenuItem, testToolStripMenuItem,
            helpToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2, toolStripMenuItem3, toolStripSeparator10, toolStripSeparator7,
            toolStripSeparator8, toolStripSeparator9, toolStripSeparator6, toolStripSeparator16, toolStripSeparator2,
            toolStripSeparator1, toolStripSeparator3, toolStripSeparator4, toolStripSeparator5, toolStripSeparator18,
            toolStripSeparator11, toolStripSeparator12, toolStripSeparator15, toolStripSeparator14,
            toolStripSeparator13, toolStripSeparator17;
        private ToolStrip toolStripStardand, toolStripDebug, toolStripBuild, toolStripOption, toolStripCodeEdit;
        private ToolStripButton toolStripButtonNew, toolStripButtonAddFile, toolStripButtonOpen,
            toolStripButtonSaveFile, toolStripButtonSaveAll, toolStripButtonUndo, toolStripButtonRedo,
            toolStripButtonCut, toolStripButtonCopy, toolStripButtonPaste, toolStripButtonDelete,
            toolStripButtonFoundPrev, toolStripButtonNext, toolStripButtonFind, toolStripButtonHelp,
            toolStripButtonStartDebug, toolStripButtonStopDebug, toolStripButtonReset, toolStripButtonRun,
            toolStripButtonStepIn, toolStripButtonStepOut, toolStripButtonStepOver, toolStripButtonPause,
            toolStripButtonRunToCursor, toolStripButtonToggleBreakpoint, toolStripButtonKillAllBreakpoint,
            toolStripButtonDownload, toolStripButtonBuild, toolStripButtonRebuild, toolStripButtonCodeOption,
            toolStripButtonSettings, toolStripButtonChangeChip, toolStripButtonOpenWriter, toolStripButtonComments,
            toolStripButtonUncomments, toolStripButtonNvgForward, toolStripButtonNvgBackward;
        private ToolStripLabel toolStripLabel1, toolStripLabel2;
        private ToolStripTextBox toolStripTextBoxFind;
        private ToolStripComboBox toolStripComboBoxProjectCompileVersion;

        /// <summary>
        /// The open projects and the current one; project commands act on CurProject.
        /// </summary>
        public ProjectManager PrjManager { get; private set; }
        public DocumentFormManager DocFormManager { get; private set; }
        public CompilerManager CompilerManager { get; private set; }
        /// <summary>
        /// Set when a session starts and kept after it ends, so code tests Debugging as well as
        /// null.
        /// </summary>
        public AbstractDebuger Debuger { get; set; }
        /// <summary>
        /// The document window that is active among the MDI children, or null.
        /// </summary>
        public FormDocument ActivateDocumentForm { get; set; }

        /// <summary>
        /// One find window for the whole program; FormFind hides itself instead of closing.
        /// </summary>
        public FormFind FindWindow;
        /// <summary>
        /// Holds the output window, FrmOutput, which receives build output, compiler messages and
        /// find results.
        /// </summary>
        public FormMessageInfo _messageInfoFrom;
        public FormProject _projectFrom;
        /// <summary>
        /// The disassembly view. It exists from the constructor on, so its editor is used without a
        /// null test.
        /// </summary>
        public FormDisassembly _disassemblyForm;
        public FormWatch _watchForm;
        public FormSfr _sfrForm;
        public FormRam _ramForm;
        public FormEeprom EepromForm;

        /// <summary>
        /// Null until FormMain_Load, so ShowDock does nothing before then.
        /// </summary>
        private DockManager dockManager;
        private DockableWindow dockWndProject, dockWndOutput, dockWndWatch, dockWndSfr, dockWndRam,
            dockWndDisassembly, dockWndEeprom;

        public readonly string AppName = IDEGlobal.GetAppNameString();
        /// <summary>
        /// Set when the configuration combo changes the project's configuration; a build clears it.
        /// </summary>
        private bool compileConfigurationChanged;
        /// <summary>
        /// True from the start of a build until its end; it turns the project and build commands
        /// off.
        /// </summary>
        private bool _building;
        /// <summary>
        /// Null until ApplyEditorFont sets a font; newly activated documents get this font.
        /// </summary>
        private Font _editorFont;

        public FormMain()
        {
            InitializeComponent();
            // ProjectManager asks Program.mainForm whether a debug session runs, so it must name
            // this window before any project is added.
            Program.mainForm = this;
            // The restore size (the window opens maximized); no resource sets one.
            Size = new Size(1200, 850);
            MainMenuStrip = menuStripMain;
            menuStripMain.MdiWindowListItem = menuWindow;

            PrjManager = new ProjectManager();
            DocFormManager = new DocumentFormManager(this);
            CompilerManager = new CompilerManager();
            CompilerManager.MainForm = this;
            // Each output line of the compiler goes to the output window, and the end of all
            // commands goes to CommandExe_OnFinishedAll.
            CompilerManager.CommandExe.OnStdOutputData += CommandExe_OnStdOutputData;
            CompilerManager.CommandExe.OnFinishedAll += CommandExe_OnFinishedAll;
            // The lambda reads _messageInfoFrom when it runs, and that form is created a few lines
            // below.
            CompilerManager.OnCompileManagerMessage += (s, e) => _messageInfoFrom.FrmOutput.AppendMessage(e.Msg);

            FindWindow = new FormFind(this);
            _messageInfoFrom = new FormMessageInfo(this);
            _projectFrom = new FormProject(this);
            _watchForm = new FormWatch(this, "Watch");
            _sfrForm = new FormSfr(this);
            _ramForm = new FormRam(this);
            _disassemblyForm = new FormDisassembly(this);
            EepromForm = new FormEeprom(this);

            // Any project manager event, such as an open, close or change of the current project,
            // refreshes the commands.
            PrjManager.OnProjectManagerEvent += (s, e) => UpdateUIState();
            // When the last document closes, the active-document reference is dropped, so the edit
            // commands turn off.
            DocFormManager.OnAllDocumentFormClosed += (s, e) => { ActivateDocumentForm = null; UpdateUIState(); };
            MdiChildActivate += FormMain_MdiChildActivate;
            // Changes to disassembly breakpoints are sent to the device like those of documents;
            // documents get this handler when they are activated.
            _disassemblyForm.Editor.OnBreakpointAdded += Editor_BreakpointChanged;
            _disassemblyForm.Editor.OnBreakpointRemoved += Editor_BreakpointChanged;
            // Installed as TextEditor's static hook, so the count check in CanAddBreakpoint covers
            // every editor.
            TextEditor.CanAddBreakpoint = CanAddBreakpoint;
            // Closes only the active document; with none active, nothing happens.
            menuFileCloseFile.Click += (s, e) => { if (ActivateDocumentForm != null) ActivateDocumentForm.Close(); };

            // The Test item has no job; Stop Build and Clean have none either.
            testToolStripMenuItem.Visible = false;
            menuBuildStop.Enabled = menuBuildClean.Enabled = false;
            // Mono lays a tool strip text box out at its text box's preferred width, which is 0.
            toolStripTextBoxFind.Control.MinimumSize = new Size(150, 0);
            toolStripTextBoxFind.Width = 150;
            // ToggleToolbar derives each strip's visibility from the flipped check, so the checks
            // start true to match the visible strips.
            menuViewBuildToolbar.Checked = menuViewEditToolbar.Checked = true;
            menuViewDebugToolbar.Checked = menuViewStardandToolbar.Checked = true;
            // The tool images are blank placeholders, so the buttons show their captions.
            foreach (ToolStrip strip in new[] { toolStripStardand, toolStripDebug, toolStripBuild, toolStripOption, toolStripCodeEdit })
            {
                // Only buttons switch to text; labels, the find box and the configuration combo
                // keep their style.
                foreach (ToolStripItem item in strip.Items.OfType<ToolStripButton>())
                {
                    item.DisplayStyle = ToolStripItemDisplayStyle.Text;
                }
            }
            // Sets the start state: no project, no build and no session.
            UpdateUIState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region state of the window

        /// <summary>
        /// Enables the menu items and tool buttons for the current state: no project, a project,
        /// a build running, a debug session running.
        /// </summary>
        private void UpdateUIState()
        {
            // Three flags drive all the states below. For example, while building, project is
            // false, so build, start debug and download are all off even with a project open.
            Project prj = PrjManager.CurProject;
            bool debugging = Debuger != null && Debuger.Debugging;
            bool project = prj != null && !_building;
            bool edit = ActivateDocumentForm != null || Program.IsDisassemblyDebuger;
            SetEnabled(project, menuFileCloseProject, menuFileSaveAs, menuFileProjectSettings, menuProjectCloseProject,
                menuProjectSaveProject, menuProjectSaveAsProject, menuProjectAddFolder, menuProjectSetCodeOption,
                menuProjectSettings, menuProjectChangeChip, toolStripButtonCodeOption, toolStripButtonSettings,
                toolStripButtonChangeChip, menuBuildBuild, menuBuildRebuild, toolStripButtonBuild, toolStripButtonRebuild,
                toolStripComboBoxProjectCompileVersion, readCodeMenuItem);
            SetEnabled(project && !debugging, menuDebugStartDebug, toolStripButtonStartDebug, toolStripButtonDownload);
            SetEnabled(debugging, menuDebugExitDebug, toolStripButtonStopDebug, menuDebugReset, toolStripButtonReset,
                menuDebugRun, toolStripButtonRun, menuDebugStepIn, toolStripButtonStepIn, menuDebugStepOut,
                toolStripButtonStepOut, menuDebugStepOver, toolStripButtonStepOver, menuDebugRunToCursor,
                toolStripButtonRunToCursor, menuViewDebugWindow);
            // Pause also works outside a session whenever the USB link is connected, such as after
            // a download that left the target running.
            SetEnabled(debugging || UsbHID.Connected, menuDebugPause, toolStripButtonPause);
            // Editing needs an active document, or the disassembly view while disassembly
            // debugging.
            SetEnabled(edit, menuEditUndo, menuEditRedo, menuEditCut, menuEditCopy, menuEditPaste, menuEditDelete,
                menuEditSelectAll, menuFileSave, toolStripButtonSaveFile, toolStripButtonUndo, toolStripButtonRedo,
                toolStripButtonCut, toolStripButtonCopy, toolStripButtonPaste, toolStripButtonDelete,
                toolStripButtonComments, toolStripButtonUncomments, toolStripButtonFoundPrev, toolStripButtonNext,
                menuDebugToggleBreakpoint, toolStripButtonToggleBreakpoint);
            SetEnabled(EepromEnabled(), menuViewEEPROMWindow, readEEPROMToolStripMenuItem, loadEEPROMFileToolStripMenuItem,
                exportEEPORMDataToolStripMenuItem, eepromEraseToolStripMenuItem);
            // Without a project or chip, the limit is 0, so CanAddBreakpoint refuses every
            // breakpoint (0 < 0 is false).
            TextEditor.MaxBreakpointCount = prj != null && prj.CurChip != null ? prj.CurChip.MaxBreakPoint : 0;
            // For example, "AppName - D:\work\demo" plus the project file's name; with no project,
            // only the name shows.
            Text = prj == null ? AppName : string.Format("{0} - {1}", AppName, prj.ProjectPath);
        }

        private static void SetEnabled(bool enabled, params ToolStripItem[] items)
        {
            foreach (ToolStripItem item in items)
            {
                item.Enabled = enabled;
            }
        }

        /// <summary>
        /// The EEPROM window and commands work only as DoAppSettings allows them: setting
        /// "eeprom-enable" on, a debug session running and a chip with an EEPROM.
        /// </summary>
        private bool EepromEnabled()
        {
            // The null and session tests come first, so the chip is read only from a running
            // session. The setting is compared in lower case, so "True" and "TRUE" also pass.
            return Debuger != null && Debuger.Debugging && Debuger.DebugProject.CurChip.EEPROM != null
                && AppSettingsLoader.GetProperty("eeprom-enable").ToLower() == "true";
        }

        private void ShowDock(DockableWindow wnd, bool show)
        {
            if (dockManager == null)
            {
                return;
            }
            // Both calls go to the dock manager; a window already in the wanted state is passed as
            // well.
            if (show)
            {
                dockManager.ShowWindow(wnd);
            }
            else
            {
                dockManager.HideWindow(wnd);
            }
        }

        /// <summary>
        /// The debug windows are shown only while a session runs; the disassembly view comes up
        /// by itself, with disassembly debugging on, for the Sn8c family, whose run control always works on it.
        /// </summary>
        private void ShowDebugWindows(bool show)
        {
            ShowDock(dockWndWatch, show);
            ShowDock(dockWndSfr, show);
            ShowDock(dockWndRam, show);
            // The EEPROM view opens only if EepromEnabled also holds at that moment.
            ShowDock(dockWndEeprom, show && EepromEnabled());
            // For a debugger other than Sn8c, starting leaves the disassembly view and disassembly
            // mode as the user left them; stopping always hides the view and turns the mode off.
            if (!show || Debuger is DebugerSn8c)
            {
                ShowDock(dockWndDisassembly, show);
                Program.IsDisassemblyDebuger = show;
            }
        }

        public void ShowOutputView()
        {
            // Used before a debug start and by find all, so their output is visible.
            ShowDock(dockWndOutput, true);
        }

        internal static void ShowError(Exception ex)
        {
            // The log gets the message with its stack trace, and the dialog shows only the
            // message.
            IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>Runs the action; an error it throws is logged and shown.</summary>
        internal static void RunOrShowError(Action action)
        {
            try
            {
                // An exception from the action is caught here, so a failing button handler does
                // not reach the message loop.
                action();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Shows a text in FormMsg. That form has no control box, so it gets a button that closes
        /// it, and it scrolls when the text is long.
        /// </summary>
        private void ShowMessageForm(string title, string text)
        {
            FormMsg frm = new FormMsg();
            frm.Text = title;
            frm.MessageString = text;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            frm.Controls.Add(ok);
            frm.AcceptButton = ok;
            frm.AutoScroll = true;
            Size size = TextRenderer.MeasureText(text, frm.Font);
            // Width is clamped to 358..900 and height to 112..600, with 110 pixels added for the
            // button and borders. For example, measured text of 500 by 40 gives 610 by 150, and
            // text of 1000 by 700 gives 900 by 600 and scrolls.
            frm.ClientSize = new Size(Math.Min(Math.Max(358, size.Width + 110), 900), Math.Min(Math.Max(112, size.Height + 110), 600));
            // Modal and owned by this window, so the caller waits until it is closed.
            frm.ShowDialog(this);
        }

        private void ShowProject(Project prj)
        {
            if (prj == null)
            {
                return;
            }
            // A project without a configuration gets the default, so the combo never shows an
            // empty value.
            if (string.IsNullOrEmpty(prj.Configuration))
            {
                prj.Configuration = Project.DEFAULT_CONFIG;
            }
            // If this raises SelectedIndexChanged, the handler finds the same configuration and
            // marks nothing as changed.
            toolStripComboBoxProjectCompileVersion.Text = prj.Configuration;
            ShowDock(dockWndProject, true);
            UpdateUIState();
        }

        private Font EditorFont
        {
            // Until a font is chosen, the disassembly editor's font stands for all editors.
            get { return _editorFont ?? _disassemblyForm.Editor.Font; }
        }

        private void ApplyEditorFont(Font font)
        {
            // A null font changes nothing.
            if (font == null)
            {
                return;
            }
            _editorFont = font;
            _disassemblyForm.Editor.Font = font;
            // Applies to open documents now; documents activated later get it in
            // FormMain_MdiChildActivate.
            foreach (FormDocument doc in MdiChildren.OfType<FormDocument>())
            {
                doc.Editor.Font = font;
            }
        }

        private void FormMain_MdiChildActivate(object sender, EventArgs e)
        {
            // A child that is not a document gives null, which turns the edit commands off.
            ActivateDocumentForm = ActiveMdiChild as FormDocument;
            if (ActivateDocumentForm != null)
            {
                TextEditor editor = ActivateDocumentForm.Editor;
                // Removing before adding keeps exactly one subscription, however often the same
                // document is activated.
                editor.OnBreakpointAdded -= Editor_BreakpointChanged;
                editor.OnBreakpointAdded += Editor_BreakpointChanged;
                editor.OnBreakpointRemoved -= Editor_BreakpointChanged;
                editor.OnBreakpointRemoved += Editor_BreakpointChanged;
                if (_editorFont != null)
                {
                    editor.Font = _editorFont;
                }
            }
            UpdateUIState();
        }

        #endregion

        #region build

        /// <summary>
        /// Turns the UI off for a build (false) and on again at its end (true); callable from any thread.
        /// </summary>
        public void commandExe_OnFinishedAll_updateUI(bool en)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the UI thread has run the call, so the caller continues only
                // after the state has been set.
                Invoke(new _commandExe_OnFinishedAll_updateUI(commandExe_OnFinishedAll_updateUI), en);
                return;
            }
            // false marks the start of a build (_building true), and true marks its end.
            _building = !en;
            statusLabelNotice.Text = en ? "Ready" : "Building...";
            UpdateUIState();
        }

        /// <summary>
        /// One output line of a build or of a debug tool; goes to the output window.
        /// </summary>
        public void CommandExe_OnStdOutputData(object sender, string data)
        {
            // Forwarded unchanged, one line per call.
            _messageInfoFrom.FrmOutput.AppendMessage(data);
        }

        /// <summary>
        /// The build's commands have ended (on the runner's thread): the compile is finished on
        /// the UI thread with the project's .ccs beside the project file.
        /// </summary>
        private void CommandExe_OnFinishedAll(object sender, bool success)
        {
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the runner's thread continues while the UI thread
                // finishes the build.
                BeginInvoke(new RedirectDll.FinishedAllHandler(CommandExe_OnFinishedAll), sender, success);
                return;
            }
            try
            {
                CompileEventArgs e = new CompileEventArgs();
                e.CompileResult = success;
                e.CompileProject = CompilerManager.CurrentProject;
                e.Compiler = CompilerManager.CurrentCompiler;
                e.CompileConfiguration = CompilerManager.CompileConfiguration;
                // Only the extension changes; for example, a project file D:\work\demo with any
                // extension gives D:\work\demo.ccs.
                e.CcsPath = Path.ChangeExtension(e.CompileProject.ProjectPath, ".ccs");
                // Success is stored before the compile-finished handlers run, so they can read it.
                CompilerManager.Success = success;
                CompilerManager.OnCompileFinished(e);
                CompilerManager.ShowMessage(success ? "Build succeeded." : "Build failed.");
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            // Outside the try, so the UI comes back on even when finishing the build failed.
            commandExe_OnFinishedAll_updateUI(true);
        }

        private void compileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoCompile(PrjManager.CurProject);
            // With no compiler for the project nothing was started, so no end will turn the UI on.
            if (_building && CompilerManager.CurrentCompiler == null)
            {
                commandExe_OnFinishedAll_updateUI(true);
            }
        }

        private void toolStripComboBoxProjectCompileVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            Project prj = PrjManager.CurProject;
            string config = toolStripComboBoxProjectCompileVersion.Text;
            // The comparison ignores case, so "Debug" and "debug" count as the same configuration.
            if (prj != null && !string.Equals(prj.Configuration, config, StringComparison.OrdinalIgnoreCase))
            {
                prj.Configuration = config;
                // The project is marked changed, so the new configuration is saved with it.
                prj.Changed(true);
                compileConfigurationChanged = true;
            }
        }

        /// <summary>
        /// After a configuration change the last build no longer matches; the user may build first.
        /// Returns false when a build was started instead.
        /// </summary>
        private bool ConfirmBuiltConfiguration()
        {
            if (compileConfigurationChanged && MessageBox.Show("编译配置已改变，需要先重新编译项目吗？", "Warning",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The build starts instead of the action asked for; the caller returns and the
                // user starts it again after the build.
                compileToolStripMenuItem_Click(this, EventArgs.Empty);
                return false;
            }
            return true;
        }

        #endregion

        #region debug session

        /// <summary>
        /// Opens the USB debugger, reads the types and versions of the device and its simulator,
        /// picks both from the chip's list and gets the chip's debugger for the project's language.
        /// </summary>
        private AbstractDebuger CreateDebuger(Project prj)
        {
            // Without a project or chip, no USB traffic happens.
            if (prj == null || prj.CurChip == null)
            {
                throw new Exception("当前项目为空");
            }
            OpenDevice();
            Chip chip = prj.CurChip;
            // A DebugChipID of 0 means none is set, so the chip's own ID is sent.
            int devType = DebugDevice.GetConnectedDeviceType(chip.DebugChipID != 0 ? chip.DebugChipID : chip.ChipID);
            int devVer = DebugDevice.GetConnectedDeviceVer();
            // The chip's device list is matched on the reported type and version; no match stops
            // here with both numbers in the message.
            DebugDevice dev = chip.GetDebugDevice(devType, devVer);
            if (dev == null)
            {
                throw new Exception(string.Format("芯片{0}不支持当前调试器(类型:{1} 版本:{2})", chip.Name, devType, devVer));
            }
            int simType = DebugSimulator.GetConnectedSimulatorType();
            int simVer = DebugSimulator.GetConnectedSimulatorVer();
            // The simulator is then chosen from that device's own list, so it must suit both the
            // device and the chip.
            dev.ActiviteSimsulator = dev.FincDebugSimulator(simType, simVer);
            if (dev.ActiviteSimsulator == null)
            {
                throw new Exception(string.Format("芯片{0}不支持当前仿真器(类型:{1} 版本:{2})", chip.Name, simType, simVer));
            }
            // The project's deduced language chooses the debugger class for the chip.
            AbstractDebuger debuger = chip.GetDebuger(prj.GetDeduceLanguageType(), dev);
            // Debugger and device point to each other, and the debugger gets the project, this
            // window and the build configuration.
            debuger.CurDevice = dev;
            dev.Debuger = debuger;
            debuger.SetDebugProject(prj);
            debuger.MainForm = this;
            debuger.CompileConfiguration = prj.Configuration;
            // Chip.InitDebuger hands the actuators every command but this one.
            debuger.DebugerActuator.CmdSetBreakpoint = Commands.CmdSetBreakpoint;
            // The disassembly debugger can be null; when present, it gets the same command, so
            // both use the buffer DoDownloadBreakpoints fills.
            if (debuger.DisassemblyDebuger != null)
            {
                debuger.DisassemblyDebuger.CmdSetBreakpoint = Commands.CmdSetBreakpoint;
            }
            return debuger;
        }

        private static void OpenDevice()
        {
            try
            {
                // Opens the USB HID link with the debugger's product and vendor IDs.
                UsbHID.UsbInit(DebugDevice.PID, DebugDevice.VID);
            }
            catch (Exception ex)
            {
                // The USB error's own message is kept after the prefix.
                throw new Exception("没有找到调试器: " + ex.Message);
            }
        }

        private void startDebugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing while a session runs, or when the user chooses to rebuild first.
            if ((Debuger != null && Debuger.Debugging) || !ConfirmBuiltConfiguration())
            {
                return;
            }
            try
            {
                AbstractDebuger debuger = CreateDebuger(PrjManager.CurProject);
                // Set before StartDebug, so the catch below can end a session that started
                // partway.
                Debuger = debuger;
                // The handlers and views are attached before StartDebug, so a start event raised
                // during it reaches them.
                debuger.OnDebugStart += Debuger_OnDebugStart;
                debuger.OnDebugExit += Debuger_OnDebugExit;
                debuger.OnUpdatePcValue += Debuger_OnUpdatePcValue;
                _watchForm.OnNewDebuger(debuger);
                _sfrForm.OnNewDebuger(debuger);
                _ramForm.OnNewDebuger(debuger);
                _disassemblyForm.OnNewDebuger(debuger);
                EepromForm.OnNewDebuger(debuger);
                // The debug tool's output is shown while starting.
                ShowOutputView();
                debuger.StartDebug();
            }
            catch (Exception ex)
            {
                if (Debuger != null)
                {
                    Debuger.ExitDebug();
                }
                ShowError(ex);
            }
            // Runs on success and on failure, so the debug commands match the session state.
            UpdateUIState();
        }

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            statusLabelNotice.Text = "Debugging";
            // Shows the debug windows and, for Sn8c, turns disassembly mode on before the
            // breakpoints are collected, so the disassembly editor's breakpoints are included.
            ShowDebugWindows(true);
            // Sent before the reset that ends the start-up: sending pauses the value reader, which
            // only the reset's update starts again.
            DoDownloadBreakpoints();
            UpdateUIState();
        }

        private void Debuger_OnDebugExit(object sender, DebugEventArgs e)
        {
            // Clears the run arrows first, so no stale arrow stays in a document after the
            // session.
            ClearRunMarks();
            Program.IsDisassemblyDebuger = false;
            ShowDebugWindows(false);
            statusLabelNotice.Text = "Ready";
            UpdateUIState();
        }

        /// <summary>
        /// Puts the run arrow on the PC's source line (the debuggers count lines from 1, the
        /// editor from 0). A PC without a source file is shown by the disassembly view, and so is
        /// every PC of the Sn8c family, whose engines give listing positions, not source lines.
        /// </summary>
        private void Debuger_OnUpdatePcValue(object sender, DebugUpdateValueEventArgs e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the debugger's thread does not block on the UI.
                BeginInvoke(new EventHandler<DebugUpdateValueEventArgs>(Debuger_OnUpdatePcValue), sender, e);
                return;
            }
            // For example, a PC of 0x1A3 shows as "PC: 01A3".
            statusLabelNotice.Text = string.Format("PC: {0:X4}", e.PCValue);
            ClearRunMarks();
            // The arrows are cleared first, so a PC that has no source line leaves no stale arrow.
            if (e.FilePath == null || Debuger == null || Debuger is DebugerSn8c)
            {
                return;
            }
            try
            {
                string path = e.FilePath;
                if (!Path.IsPathRooted(path))
                {
                    // A relative path is taken from the project folder; for example, "src\main.c"
                    // with the project in D:\work gives D:\work\src\main.c.
                    path = Path.Combine(Path.GetDirectoryName(Debuger.DebugProject.ProjectPath), path);
                }
                // Opens the file if it is not open and marks the 0-based line.
                DocFormManager.ShowDocument(path).Editor.RunTo(e.Line - 1);
            }
            catch (Exception ex)
            {
                // Errors here are only logged, so a missing source file shows no dialog on each PC
                // update.
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
            }
        }

        private void ClearRunMarks()
        {
            foreach (FormDocument doc in MdiChildren.OfType<FormDocument>())
            {
                doc.Editor.ClearRunMark();
            }
        }

        /// <summary>
        /// The editor that run to cursor and the breakpoint commands work on.
        /// </summary>
        private TextEditor ActiveEditor()
        {
            if (Program.IsDisassemblyDebuger)
            {
                // Run to cursor and the breakpoint commands follow the disassembly view while
                // disassembly debugging.
                return _disassemblyForm.Editor;
            }
            return ActivateDocumentForm != null ? ActivateDocumentForm.Editor : null;
        }

        /// <summary>
        /// All breakpoints of the open editors and of the disassembly view share the chip's
        /// max-breakpoint.
        /// </summary>
        private bool CanAddBreakpoint()
        {
            // Breakpoints in closed documents are not counted, only those of open editors and the
            // disassembly view.
            int count = _disassemblyForm.Editor.GetAllBreakpoints().Count
                + MdiChildren.OfType<FormDocument>().Sum(doc => doc.Editor.GetAllBreakpoints().Count);
            // For example, with a limit of 4: 3 existing breakpoints allow one more, and 4 refuse
            // it with a status bar message.
            if (count < TextEditor.MaxBreakpointCount)
            {
                return true;
            }
            statusLabelNotice.Text = string.Format("No more than {0} breakpoints", TextEditor.MaxBreakpointCount);
            return false;
        }

        private void Editor_BreakpointChanged(object sender, EventArgs e)
        {
            try
            {
                // Outside a session this returns at once, so breakpoint edits then only change the
                // editors.
                DoDownloadBreakpoints();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Sends the breakpoints of every open editor and of the disassembly view to the device:
        /// CmdSetBreakpoint.Dat[0] is the count, then one 16-bit little-endian address each, at
        /// most the chip's max-breakpoint and what the packet holds.
        /// </summary>
        public void DoDownloadBreakpoints()
        {
            if (Debuger == null || !Debuger.Debugging)
            {
                // Does nothing without a running session.
                return;
            }
            List<Breakpoint> srcList = new List<Breakpoint>();
            foreach (FormDocument doc in MdiChildren.OfType<FormDocument>())
            {
                foreach (int line in doc.Editor.GetAllBreakpoints())
                {
                    srcList.Add(new Breakpoint { FilePath = doc.FilePath, LineNum = line + 1 });
                }
            }
            // Disassembly breakpoints carry the project path as their file, the same convention
            // run to cursor uses.
            List<Breakpoint> disList = _disassemblyForm.Editor.GetAllBreakpoints()
                .Select(line => new Breakpoint { FilePath = Debuger.DebugProject.ProjectPath, LineNum = line + 1 }).ToList();

            byte[] dat = Commands.CmdSetBreakpoint.Dat;
            // The packet holds one count byte and then 2 bytes per address. For example, with 9
            // data bytes, (9 - 1) / 2 = 4 addresses fit, so a chip allowing 8 still gets at most
            // 4.
            int max = Math.Min(Debuger.DebugProject.CurChip.MaxBreakPoint, (dat.Length - 1) / 2);
            // Lines that map to the same address are sent once; addresses beyond the limit are
            // dropped in list order.
            List<uint> addrs = Debuger.GetBreakpointAddrs(srcList, disList).Distinct().Take(max).ToList();
            // Zeroes the buffer, so addresses from an earlier, longer list do not remain.
            Array.Clear(dat, 0, dat.Length);
            dat[0] = (byte)addrs.Count;
            for (int i = 0; i < addrs.Count; i++)
            {
                // Little-endian: address 0x1234 gives 0x34 and then 0x12.
                dat[1 + 2 * i] = (byte)(addrs[i] & 0xff);
                dat[2 + 2 * i] = (byte)((addrs[i] >> 8) & 0xff);
            }
            // The actuator sends the filled CmdSetBreakpoint to the device.
            Debuger.DebugerActuator.OnSetBreakpoint();
        }

        /// <summary>
        /// Runs one action of the debug session; device errors come back as a message.
        /// </summary>
        private void DebugAction(Action<AbstractDebuger> action)
        {
            if (Debuger == null || !Debuger.Debugging)
            {
                // Without a running session, the command does nothing.
                return;
            }
            try
            {
                action(Debuger);
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            // Runs after success or failure, since an action such as ExitDebug changes the command
            // states.
            UpdateUIState();
        }

        private void exitDebugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.ExitDebug());
        }

        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.Reset());
        }

        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.Run());
        }

        private void stepInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.StepIn());
        }

        private void stepOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.StepOut());
        }

        private void stepOverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugAction(d => d.StepOver());
        }

        private void runToCursorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TextEditor editor = ActiveEditor();
            if (editor != null)
            {
                // Outside disassembly mode, a non-null editor comes from ActivateDocumentForm, so
                // that form is not null here. The line is sent 1-based, and the disassembly view
                // uses the project path as its file.
                string file = Program.IsDisassemblyDebuger ? Debuger.DebugProject.ProjectPath : ActivateDocumentForm.FilePath;
                DebugAction(d => d.RunToLine(file, editor.GetCurLineNum() + 1));
            }
        }

        /// <summary>
        /// Stops a target that runs freely, e.g. after a download; inside a debug session the
        /// target already stands whenever the window takes commands.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Sent directly over USB and waits for the device's acknowledgement; no debugger
                // object is needed.
                Commands.CmdPause.SendForAck();
                statusLabelNotice.Text = "Paused";
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void toggleBreakpointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TextEditor editor = ActiveEditor();
            if (editor != null)
            {
                // Toggles at the caret's 0-based line. Adding and removing go through the editor's
                // own calls, so the editors' handlers and limits apply.
                int line = editor.GetCurLineNum();
                if (editor.HasBreakpoint(line))
                {
                    editor.RemoveBreakpointAtLine(line);
                }
                else
                {
                    editor.AddBreakpointAtLine(line);
                }
            }
        }

        private void clearAllBreakpointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The disassembly view and every open document are cleared, and then the empty list is
            // sent once.
            _disassemblyForm.Editor.ClearAllBreakpoints();
            foreach (FormDocument doc in MdiChildren.OfType<FormDocument>())
            {
                doc.Editor.ClearAllBreakpoints();
            }
            Editor_BreakpointChanged(sender, e);
        }

        private void toolStripButtonDownload_Click(object sender, EventArgs e)
        {
            if (!ConfirmBuiltConfiguration())
            {
                return;
            }
            try
            {
                // Uses a new debugger without storing it in Debuger, so no session starts and the
                // debug views stay as they are; the target keeps running after the download.
                CreateDebuger(PrjManager.CurProject).StartDownLoad();
                statusLabelNotice.Text = "Downloaded, target running";
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            UpdateUIState();
        }

        private void readDeviceInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Needs only the USB link, with no project or session.
                OpenDevice();
                DeviceVersionInfo dev = DebugDevice.GetDeviceVersionInfo();
                DeviceVersionInfo sim = DebugSimulator.GetSimulatorVersionInfo();
                ShowMessageForm("Device Info", string.Format(
                    "调试器  类型:{0}  版本:{1}  {2}\r\n序列号:{3}\r\n\r\n仿真器  类型:{4}  版本:{5}  {6}\r\n序列号:{7}",
                    dev.Type, dev.Version, dev.VersionString, dev.SerialNumber,
                    sim.Type, sim.Version, sim.VersionString, sim.SerialNumber));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            UpdateUIState();
        }

        private void readCodeMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the running session's debugger; otherwise it opens one for the current
                // project without starting a session.
                AbstractDebuger debuger = Debuger != null && Debuger.Debugging ? Debuger : CreateDebuger(PrjManager.CurProject);
                ShowMessageForm("Read Code", debuger.ReadCode().ToString().Trim());
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            UpdateUIState();
        }

        #endregion

        #region EEPROM

        /// <summary>
        /// Reads the whole EEPROM (Commands.CmdReadEEPROM, 58 bytes a packet, laid out like the
        /// chip's periodic reads), puts it into the debugger's data at the EEPROM's value address
        /// and lets the views refresh.
        /// </summary>
        private byte[] ReadEeprom()
        {
            EEPROMInfo ee = Debuger.DebugProject.CurChip.EEPROM;
            UsbCommand cmd = Commands.CmdReadEEPROM;
            byte[] data = new byte[ee.Size];
            // Reads in packets; for example, a Size of 100 with 58 bytes a packet gives reads at
            // offsets 0 (58 bytes) and 58 (42 bytes).
            for (int off = 0; off < ee.Size; off += Commands.USB_DATA_LEN)
            {
                int len = Math.Min(Commands.USB_DATA_LEN, ee.Size - off);
                int src = ee.StartAddr + off;
                int dest = ee.ValueAddr + off;
                // Dat holds three little-endian 16-bit values: the EEPROM source address, the byte
                // count and the destination index in the debugger's data.
                cmd.Dat[0] = (byte)src;
                cmd.Dat[1] = (byte)(src >> 8);
                cmd.Dat[2] = (byte)len;
                cmd.Dat[3] = (byte)(len >> 8);
                cmd.Dat[4] = (byte)dest;
                cmd.Dat[5] = (byte)(dest >> 8);
                cmd.SendForData();
                // Each data reply is acknowledged before the next packet is asked for.
                Commands.CmdAckOK.Send(false);
                for (int i = 0; i < len; i++)
                {
                    // The reply's bytes start after its first 6 bytes.
                    data[off + i] = cmd.ReadBuf[6 + i];
                    // Copied to the EEPROM's value address in Debuger.Data, where the hex views
                    // read it.
                    Debuger.Data[dest + i] = data[off + i];
                }
            }
            if (Debuger.OnUpdateValue != null)
            {
                // Raised once after all packets, so views redraw a single time.
                Debuger.OnUpdateValue(this, EventArgs.Empty);
            }
            return data;
        }

        /// <summary>
        /// Writes bytes from the EEPROM's start as a download is sent: Commands.CmdWriteEEPROM with
        /// Dat[0..1] address and Dat[2..3] count, then the bytes in EEPROM data packets of 58.
        /// </summary>
        private void WriteEeprom(byte[] data)
        {
            EEPROMInfo ee = Debuger.DebugProject.CurChip.EEPROM;
            UsbCommand cmd = Commands.CmdWriteEEPROM;
            // The header is zeroed first, so bytes beyond the four set below are 0.
            Array.Clear(cmd.Dat, 0, cmd.Dat.Length);
            cmd.Dat[0] = (byte)ee.StartAddr;
            cmd.Dat[1] = (byte)(ee.StartAddr >> 8);
            cmd.Dat[2] = (byte)data.Length;
            cmd.Dat[3] = (byte)(data.Length >> 8);
            // The header must be acknowledged before any data packet is sent.
            cmd.SendForAck();
            UsbDataCommand dat = Commands.DatCmdEEPROMData;
            for (int off = 0; off < data.Length; off += Commands.USB_DATA_LEN)
            {
                // The last packet carries the remainder; for example, 100 bytes go as 58 and then
                // 42.
                dat.DatLen = (byte)Math.Min(Commands.USB_DATA_LEN, data.Length - off);
                // Zeroing means the tail of a short packet is 0 instead of bytes from the previous
                // packet.
                Array.Clear(dat.Dat, 0, dat.Dat.Length);
                Array.Copy(data, off, dat.Dat, 0, dat.DatLen);
                dat.SendForAck();
            }
        }

        private void readEEPROMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (EepromEnabled())
                {
                    ReadEeprom();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// EEPROM files are plain text with one hex byte per line, the format the export writes.
        /// </summary>
        private void loadEEPROMFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "EEPROM Data(*.txt)|*.txt|All Files(*.*)|*.*";
            try
            {
                // The dialog appears only while EepromEnabled holds.
                if (EepromEnabled() && dlg.ShowDialog() == DialogResult.OK)
                {
                    // Blank lines are skipped, and each line is read as hex: "ff" gives 255. A
                    // line that is not hex throws, and the error is shown before anything is
                    // written.
                    byte[] data = File.ReadAllLines(dlg.FileName).Select(l => l.Trim()).Where(l => l.Length > 0)
                        .Select(l => byte.Parse(l, NumberStyles.HexNumber)).ToArray();
                    // The size is checked before any write, so a file that is too long leaves the
                    // EEPROM unchanged.
                    if (data.Length > Debuger.DebugProject.CurChip.EEPROM.Size)
                    {
                        throw new Exception(string.Format("文件{0}的数据超过EEPROM大小", dlg.FileName));
                    }
                    WriteEeprom(data);
                    // Reads the EEPROM back, so the views show what the device now holds.
                    ReadEeprom();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void exportEEPORMDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "EEPROM Data(*.txt)|*.txt|All Files(*.*)|*.*";
            try
            {
                if (EepromEnabled() && dlg.ShowDialog() == DialogResult.OK)
                {
                    // Writes two uppercase hex digits per line, such as "0A", which is the form
                    // loading parses.
                    File.WriteAllLines(dlg.FileName, ReadEeprom().Select(b => b.ToString("X2")));
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void eepromEraseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (EepromEnabled() && MessageBox.Show("确定要擦除EEPROM吗？", "Warning", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // Reads back after erasing, so the views show the erased contents.
                    Commands.CmdEraseEEPROM.SendForAck();
                    ReadEeprom();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        #endregion

        #region main window

        private void FormMain_Load(object sender, EventArgs e)
        {
            // The dock manager is created here, not in the constructor, so ShowDock calls made
            // before Load have no effect.
            dockManager = new DockManager(this);
            dockManager.CanDock = true;
            dockManager.CanFloat = true;
            DockSite left = AddDockSite(dockManager.DockContainerLeft, DockDirectionType.Vertical, new Size(220, 400));
            DockSite bottom = AddDockSite(dockManager.DockContainerBottom, DockDirectionType.Horizontal, new Size(800, 180));
            DockSite right = AddDockSite(dockManager.DockContainerRight, DockDirectionType.Vertical, new Size(300, 400));
            dockWndProject = AddDockWindow(left, _projectFrom);
            dockWndOutput = AddDockWindow(bottom, _messageInfoFrom);
            dockWndWatch = AddDockWindow(bottom, _watchForm);
            dockWndSfr = AddDockWindow(right, _sfrForm);
            dockWndRam = AddDockWindow(right, _ramForm);
            dockWndDisassembly = AddDockWindow(right, _disassemblyForm);
            // The EEPROM view exists only inside its dock window; no field keeps it.
            dockWndEeprom = AddDockWindow(right, new FormEepromView(this));
            // Closing the disassembly view turns disassembly mode off, so the edit and breakpoint
            // commands go back to the documents.
            dockWndDisassembly.OnCloseButtonClicked += (s, ev) => { Program.IsDisassemblyDebuger = false; UpdateUIState(); };
            // The debug windows stay hidden until a session starts.
            ShowDebugWindows(false);
            // Docking order, first outermost: status bar, menu, tool bars, then the dock edges
            // (top and bottom span the width between the bars); the document area fills the rest.
            foreach (Control control in new Control[] { dockManager.DockContainerRight, dockManager.DockContainerLeft,
                dockManager.DockContainerBottom, dockManager.DockContainerTop, toolStripCodeEdit, toolStripOption,
                toolStripBuild, toolStripDebug, toolStripStardand, menuStripMain, statusStripMain })
            {
                control.SendToBack();
            }

            toolStripComboBoxProjectCompileVersion.Items.AddRange(new object[] { "debug", "release" });
            // Selecting an item may raise SelectedIndexChanged; with no project open, the handler
            // changes nothing.
            toolStripComboBoxProjectCompileVersion.SelectedIndex = 0;
            statusLabelVersion.Text = IDEGlobal.GetVersionString();
            UpdateUIState();

            // A project file given on the command line (the shell's open command) is opened.
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program itself. The extension is compared in lower case with the
            // project extension, and the file must exist.
            if (args.Length > 1 && Path.GetExtension(args[1]).ToLower() == Project.PRJ_EXT && File.Exists(args[1]))
            {
                try
                {
                    string fileName = Path.GetFullPath(args[1]);
                    // Relative paths are then resolved against the project's folder.
                    Environment.CurrentDirectory = Path.GetDirectoryName(fileName);
                    ShowProject(PrjManager.OpenProject(fileName));
                    DocFormManager.RollBackList.Clear();
                }
                catch (Exception ex)
                {
                    ShowError(ex);
                }
            }
        }

        private DockSite AddDockSite(DockSiteContainer container, DockDirectionType direction, Size size)
        {
            DockSite site = new DockSite();
            site.DockDirection = direction;
            site.Size = size;
            container.AddDockSite(site);
            return site;
        }

        private DockableWindow AddDockWindow(DockSite site, Form content)
        {
            // No owner and not top-level, so the form can be hosted as a child inside the dock
            // window.
            content.Owner = null;
            content.TopLevel = false;
            DockableWindow wnd = new DockableWindow();
            wnd.Text = content.Text;
            wnd.Content = content;
            DropWindowManagers(content);
            // again each time it moves between the dock site and a float window
            content.HandleCreated += delegate { DropWindowManagers(content); };
            site.AddDockWindow(wnd);
            return wnd;
        }

        /// <summary>
        /// Mono gives a form placed inside a control a window manager that, when the form is
        /// first shown, sets its bounds again and again without end; setting the border style
        /// after the form got its parent drops that manager. Nested forms are treated too.
        /// </summary>
        private static void DropWindowManagers(Control control)
        {
            Form form = control as Form;
            if (form != null)
            {
                form.FormBorderStyle = FormBorderStyle.None;
            }
            foreach (Control child in control.Controls)
            {
                // Recurses into every child control, so forms nested inside other controls are
                // also reached.
                DropWindowManagers(child);
            }
        }

        private void FormMain_Activated(object sender, EventArgs e)
        {
            try
            {
                // Runs each time the main window is activated; an error is shown instead of being
                // thrown.
                DocFormManager.CheckReload();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void FormMain_Leave(object sender, EventArgs e)
        {
            UpdateUIState();
        }

        /// <summary>
        /// Closing asks once to save the open projects; Cancel keeps the window. The debug session
        /// ends and the USB link is released.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Another handler has already cancelled, so there is nothing to do.
            if (e.Cancel)
            {
                return;
            }
            // DoCloseProjects gives false also after closing them all; a Cancel leaves them open.
            DoCloseProjects(new List<Project>(PrjManager.ProjectList));
            // Any project still open means the user cancelled a save prompt, so the window stays.
            if (PrjManager.ProjectList.Count > 0)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                if (Debuger != null)
                {
                    Debuger.ExitDebug();
                }
                // The session is ended before the USB link is released; errors are only logged, so
                // the window still closes.
                UsbHID.Dispose();
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// A maximized document merges its system menu into the menu bar as an item without a
        /// caption; the main window shows no icons, so that item is hidden.
        /// </summary>
        private void menuStripMain_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            // Only a left-aligned item without a caption but with an image is hidden; regular
            // menus have captions.
            if (e.Item.Alignment == ToolStripItemAlignment.Left && string.IsNullOrEmpty(e.Item.Text) && e.Item.Image != null)
            {
                e.Item.Visible = false;
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region file and project

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoNewFile();
        }

        private void menuFileOpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Source Files(*.h;*.inc;*.ash;*.c;*.asm)|*.h;*.inc;*.ash;*.c;*.asm|All Files(*.*)|*.*";
            dlg.Multiselect = true;
            try
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Each selected file opens in its own document window.
                    foreach (string file in dlg.FileNames)
                    {
                        DocFormManager.ShowDocument(file);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoSaveDocument();
        }

        /// <summary>
        /// Saves every open project (a project saves its open documents too), or the active
        /// document when no project is open.
        /// </summary>
        private void saveProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With no project open, the active document is saved, and the loop below finds no
            // project.
            if (PrjManager.ProjectList.Count == 0)
            {
                DoSaveDocument();
            }
            // Iterates over a copy, so the loop is unaffected if saving changes ProjectList.
            foreach (Project prj in PrjManager.ProjectList.ToList())
            {
                DoSaveProject(prj);
            }
            // DoSaveProject titles the window with the project it saved; the title names the current one.
            UpdateUIState();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoSaveAsProject(PrjManager.CurProject);
            UpdateUIState();
        }

        private void newProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProject(DoNewProject());
        }

        private void openProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoOpenProject();
            UpdateUIState();
        }

        /// <summary>
        /// Closes the current project; when others stay open the last of them becomes current.
        /// </summary>
        private void menuFileCloseProject_Click(object sender, EventArgs e)
        {
            DoCloseProject(PrjManager.CurProject);
            // For example, with projects A, B and C open and B closed, C becomes current. This
            // also covers a CurProject that is null after closing.
            if (PrjManager.ProjectList.Count > 0 && !PrjManager.ProjectList.Contains(PrjManager.CurProject))
            {
                PrjManager.SetCurProject(PrjManager.ProjectList[PrjManager.ProjectList.Count - 1]);
            }
            UpdateUIState();
        }

        private void projectSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoProjectSettings(PrjManager.CurProject);
            UpdateUIState();
        }

        private void menuProjectNewProject_Click(object sender, EventArgs e)
        {
            newProjectToolStripMenuItem_Click(sender, e);
        }

        private void menuProjectOpenProject_Click(object sender, EventArgs e)
        {
            openProjectToolStripMenuItem_Click(sender, e);
        }

        private void menuProjectCloseProject_Click(object sender, EventArgs e)
        {
            menuFileCloseProject_Click(sender, e);
        }

        private void menuProjectSaveProject_Click(object sender, EventArgs e)
        {
            DoSaveProject(PrjManager.CurProject);
        }

        private void menuProjectSaveAsProject_Click(object sender, EventArgs e)
        {
            saveAsToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Adds files to the current project, or to a new one beside the first file.
        /// </summary>
        private void menuProjectAddFile_Click(object sender, EventArgs e)
        {
            Tuple<Project, List<string>> added = DoAddFile();
            // Null means nothing was added, so no project is shown.
            if (added != null)
            {
                ShowProject(added.Item1);
            }
        }

        private void addToProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuProjectAddFile_Click(sender, e);
        }

        private void menuProjectAddFolder_Click(object sender, EventArgs e)
        {
            Project prj = PrjManager.CurProject;
            if (prj == null)
            {
                return;
            }
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The folder dialog starts in the project's folder.
            dlg.SelectedPath = Path.GetDirectoryName(prj.ProjectPath);
            try
            {
                // The project is marked changed only when AddFolder reports that something was
                // added.
                if (dlg.ShowDialog() == DialogResult.OK && prj.AddFolder(dlg.SelectedPath))
                {
                    prj.Changed(true);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void menuProjectSetCodeOption_Click(object sender, EventArgs e)
        {
            DoSetCodeOption(PrjManager.CurProject);
        }

        private void menuProjectSettings_Click(object sender, EventArgs e)
        {
            projectSettingsToolStripMenuItem_Click(sender, e);
        }

        private void menuProjectChangeChip_Click(object sender, EventArgs e)
        {
            DoChangeChip(PrjManager.CurProject);
            UpdateUIState();
        }

        private void toolStripButtonCodeOption_Click(object sender, EventArgs e)
        {
            menuProjectSetCodeOption_Click(sender, e);
        }

        private void toolStripButtonSettings_Click(object sender, EventArgs e)
        {
            projectSettingsToolStripMenuItem_Click(sender, e);
        }

        private void toolStripButtonChangeChip_Click(object sender, EventArgs e)
        {
            menuProjectChangeChip_Click(sender, e);
        }

        #endregion

        #region edit and find

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoUndo();
        }

        private void redoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoRedo();
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoCut();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoCopy();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoPaste();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoDelete();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoSelectAll();
        }

        private void findToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoFind();
        }

        private void replaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoReplace();
        }

        private void selectionForwardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoForward();
        }

        private void selectionBackwardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoBackward();
        }

        private void toolStripButtonNvgForward_Click(object sender, EventArgs e)
        {
            DoForward();
        }

        private void toolStripButtonNvgBackward_Click(object sender, EventArgs e)
        {
            DoBackward();
        }

        private void toolStripButtonComments_Click_1(object sender, EventArgs e)
        {
            DoComments();
        }

        private void toolStripButtonUncomments_Click_1(object sender, EventArgs e)
        {
            DoUnComments();
        }

        /// <summary>
        /// The find button opens the find dialog with the text of the toolbar box.
        /// </summary>
        private void toolStripButtonFind_Click(object sender, EventArgs e)
        {
            // The dialog opens first, and then its find text is replaced by the toolbar box's
            // text; an empty box keeps the dialog's text.
            DoFind();
            if (toolStripTextBoxFind.Text.Length > 0)
            {
                FindWindow.SetFindDlgFindString(toolStripTextBoxFind.Text);
            }
        }

        private void toolStripButtonFoundPrev_Click(object sender, EventArgs e)
        {
            QuickFind(true);
        }

        private void toolStripButtonNext_Click(object sender, EventArgs e)
        {
            QuickFind(false);
        }

        /// <summary>
        /// Selects the next (or previous) hit of the toolbar box's text in the active editor,
        /// from the selection or the caret, wrapping around the document's end.
        /// </summary>
        private void QuickFind(bool up)
        {
            TextEditor editor = ActiveEditor();
            if (editor == null || toolStripTextBoxFind.Text.Length == 0)
            {
                return;
            }
            ZGuiDoc.TextArea area = editor.ActiveTextAreaControl.TextArea;
            // As in the find window: searching up starts before the selection and searching down
            // after it, so the selected hit is not found again.
            ZGuiDoc.Document.TextLocation from = area.SelectionManager.HasSomethingSelected
                ? (up ? area.SelectionManager.SelectionStart : area.SelectionManager.SelectionEnd)
                : area.Caret.Position;
            Searcher searcher = new Searcher();
            searcher.ContentString = editor.Document.TextContent;
            SearchParam param = new SearchParam();
            // Searcher takes a regular expression; the text is escaped so it is found literally.
            param.FindWhatString = System.Text.RegularExpressions.Regex.Escape(toolStripTextBoxFind.Text);
            param.SearchUp = up;
            SearcherEventArgs hit = null;
            EventHandler<SearcherEventArgs> found = (s, ev) => hit = ev;
            if (!searcher.SearchNextInFile("editor", param, from.Line, from.Column, found))
            {
                int last = editor.Document.TotalNumberOfLines - 1;
                searcher.SearchNextInFile("editor", param, up ? last : 0,
                    up ? editor.Document.GetLineSegment(last).Length : 0, found);
            }
            if (hit == null)
            {
                // A miss is reported only in the status bar, without a dialog.
                statusLabelNotice.Text = string.Format("\"{0}\" not found", toolStripTextBoxFind.Text);
                return;
            }
            // Searcher lines count from 1 and editor lines from 0, hence the minus one.
            editor.GotoLine(hit.LineNum - 1, hit.EndPos);
            editor.SetSelection(hit.LineNum - 1, hit.StartPos, hit.LineNum - 1, hit.EndPos);
        }

        #endregion

        #region views, options, tools and help

        private void projectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndProject, true);
        }

        private void outputWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowOutputView();
        }

        private void sFRWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndSfr, true);
        }

        private void menuViewRamWindow_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndRam, true);
        }

        private void menuViewWatchWindow_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndWatch, true);
        }

        private void menuViewEEPROMWindow_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndEeprom, true);
        }

        /// <summary>
        /// Showing the disassembly view switches run control to the disassembly debugger; closing
        /// the view switches it back.
        /// </summary>
        private void menuViewDisassemblyWindow_Click(object sender, EventArgs e)
        {
            ShowDock(dockWndDisassembly, true);
            // Disassembly mode turns on even without a session, so editing and breakpoints then
            // act on the disassembly view.
            Program.IsDisassemblyDebuger = true;
            UpdateUIState();
        }

        private void ToggleToolbar(ToolStrip strip, ToolStripMenuItem item)
        {
            item.Checked = !item.Checked;
            // Visibility follows the new check state, so menu and strip stay in step.
            strip.Visible = item.Checked;
        }

        private void menuViewBuildToolbar_Click(object sender, EventArgs e)
        {
            ToggleToolbar(toolStripBuild, menuViewBuildToolbar);
        }

        private void menuViewEditToolbar_Click(object sender, EventArgs e)
        {
            ToggleToolbar(toolStripCodeEdit, menuViewEditToolbar);
        }

        private void menuViewDebugToolbar_Click(object sender, EventArgs e)
        {
            ToggleToolbar(toolStripDebug, menuViewDebugToolbar);
        }

        private void menuViewStardandToolbar_Click(object sender, EventArgs e)
        {
            ToggleToolbar(toolStripStardand, menuViewStardandToolbar);
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAppSettings();
            UpdateUIState();
        }

        /// <summary>
        /// Starts the writer program the setting "writer-path" names (relative to the IDE's folder
        /// unless rooted).
        /// </summary>
        private void toolStripButtonOpenWriter_Click(object sender, EventArgs e)
        {
            try
            {
                string path = AppSettingsLoader.GetProperty("writer-path");
                // An empty or blank setting stops with a message naming the setting.
                if (path.Trim().Length == 0)
                {
                    throw new Exception("没有设置烧写器程序路径(writer-path)");
                }
                if (!Path.IsPathRooted(path))
                {
                    // A relative path is taken from the program's folder; for example,
                    // "tools\writer.exe" becomes <program folder>\tools\writer.exe.
                    path = Path.Combine(Application.StartupPath, path);
                }
                if (!File.Exists(path))
                {
                    throw new Exception(string.Format("烧写器程序{0}不存在", path));
                }
                ProcessStartInfo info = new ProcessStartInfo(path);
                // Without the shell, the path must name an executable; the program runs in its own
                // folder.
                info.UseShellExecute = false;
                info.WorkingDirectory = Path.GetDirectoryName(path);
                Process.Start(info);
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void menuWindowNewWindow_Click(object sender, EventArgs e)
        {
            DocFormManager.NewDocument();
        }

        private void menuWindowCloseAllWindow_Click(object sender, EventArgs e)
        {
            DocFormManager.CloseAllForm();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new AboutBox().ShowDialog(this);
        }

        private void helpToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            DoHelp();
        }

        private void showDebugWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Non-modal and owned by this window; it gets a reference to the main window.
            FormDeveloperDebug frm = new FormDeveloperDebug();
            frm.MainWindow = this;
            frm.Show(this);
        }

        /// <summary>
        /// The Test item is hidden (see the constructor): the code gives it no job.
        /// </summary>
        private void testToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
