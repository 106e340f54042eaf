/*
 * Drives a live IDE window through IdeSession to check the EEPROM window, the settings dialog, log
 * switches, the writer button, the About and manual boxes, the developer window, the View menu and
 * Exit. Tests that need a target create a fresh DEMOA8 assembler project through the New Project
 * dialog and start a debug session on it with StartDebugOnDemoA8. Each dialog is answered by a
 * handler registered with Answer before the item that opens it is clicked with ClickLater, and the
 * outcome is then polled with WaitFor. Private controls and handlers are reached by reflection
 * through Field and Call. Tests that change app_settings.config copy its text first and write it
 * back in a finally block, so a failing assertion leaves no changed setting behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using IDE;
using IDE.Src;
using IDE.Src.GUIs;
using Xunit;
using static Tests.Reflect;

namespace Tests
{
    /// <summary>
    /// Each test opens its own IdeSession in a using block, so the main window is disposed when the
    /// test ends.
    /// </summary>
    public class SettingsHelpTests
    {
        /// <summary>A new DEMOA8 project (File, New Project) with one source, built and in a debug session.</summary>
        static Project StartDebugOnDemoA8(IdeSession ide)
        {
            // A new empty folder on each call, so the project named "ee" never meets a project
            // left by an earlier run.
            string dir = IdeSession.NewFolder();
            // Registered before the menu item is clicked; it fills in the name, folder and chip,
            // then calls the OK handler directly rather than clicking the button.
            ide.Answer<FormNewProject>(f =>
            {
                Field<TextBox>(f, "textName").Text = "ee";
                Field<TextBox>(f, "textDir").Text = dir;
                Field<FormChipSelect>(f, "_chipSelect").Chip = Chip.CreateChip("DEMOA8");
                Call(f, "ButtonOK_Click");
            });
            ide.ClickLater("menuFileNewProject");
            // The dialog is answered while the click is still pending, so the test has to wait
            // until a current project exists.
            Assert.True(ide.WaitFor(() => ide.Main.PrjManager.CurProject != null));
            Project prj = ide.Get(() => ide.Main.PrjManager.CurProject);
            string src = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "main.asm");
            // A two-instruction loop that never ends, giving the debugger something to step and
            // run.
            File.WriteAllText(src, "main:\r\n    nop\r\n    goto main\r\n");
            // Adding the file and compiling in one UI-thread call means the build already sees the
            // new source.
            ide.Run(() => { ide.Main.PrjManager.AddFile(prj, src); ide.Main.DoCompile(prj); });
            // Both conditions must hold; on a timeout, the messages joined with "|" become the
            // failure text.
            Assert.True(ide.WaitFor(() => ide.Item("menuDebugStartDebug").Enabled && ide.Main.CompilerManager.Success), string.Join("|", ide.Messages));
            ide.Click("menuDebugStartDebug");
            // Debuger is checked for null first, because the condition can be polled before a
            // session object exists.
            Assert.True(ide.WaitFor(() => ide.Main.Debuger != null && ide.Main.Debuger.Debugging), string.Join("|", ide.Messages));
            return prj;
        }

        /// <summary>Answers the next file dialog with the path, as typed in its name box and confirmed.</summary>
        static void AnswerFile(IdeSession ide, string path)
        {
            // A file dialog is matched only as a generic Form, and its folder is changed through
            // the owner's file view.
            ide.Answer<Form>(f =>
            {
                // from the path's folder: the folder the dialog remembers from an earlier run may be gone
                Call(Field<object>(Field<CommonDialog>(f, "owner"), "mwfFileView"), "ChangeDirectory", null, Path.GetDirectoryName(path));
                // The exact-type check skips ComboBox subclasses, so only the plain drop-down name
                // box gets the full path.
                f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                // One handler serves both open and save dialogs by pressing whichever of "Open" or
                // "Save" it finds first.
                f.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        /// <summary>J63, J64: the EEPROM window and Read, Load, Export and Erase EEPROM on DEMOA8 (64 bytes at Data 0x100).</summary>
        [Fact]
        public void EepromWindowReadLoadExportErase()
        {
            using (IdeSession ide = new IdeSession())
            {
                StartDebugOnDemoA8(ide);
                ListView grid = Field<ListView>(ide.Main.EepromForm, "grid");
                // The grid has 4 rows of 16 bytes, so this joins byte 0 (the first data cell) with
                // byte 63 (the last cell of the fourth row); an erased EEPROM reads "FFFF".
                Func<string> cell = () => ide.Get(() => grid.Items[0].SubItems[1].Text + grid.Items[3].SubItems[16].Text);
                Assert.True(ide.WaitFor(() => grid.Visible && grid.Items.Count == 4 && cell() == "FFFF"), cell());
                string dir = IdeSession.NewFolder(), load = Path.Combine(dir, "in.txt"), export = Path.Combine(dir, "out.txt");
                // Byte i holds i*3 in hex, so byte 0 is 00 and byte 63 is 63*3 = 189 = BD, which
                // gives "00BD"; byte 1 holds 3.
                File.WriteAllLines(load, Enumerable.Range(0, 64).Select(i => (i * 3).ToString("X2")));
                AnswerFile(ide, load);
                ide.ClickLater("loadEEPROMFileToolStripMenuItem");
                Assert.True(ide.WaitFor(() => cell() == "00BD"), cell());
                // Byte 1 sits at 0x101 because the EEPROM starts at 0x100. It is cleared here, so
                // the 3 expected after Read can only come from the loaded file's second byte.
                ide.Run(() => ide.Main.Debuger.Data[0x101] = 0);
                ide.Click("readEEPROMToolStripMenuItem");
                Assert.Equal(3u, ide.Get(() => ide.Main.Debuger.Data[0x101]));
                AnswerFile(ide, export);
                ide.ClickLater("exportEEPORMDataToolStripMenuItem");
                Assert.True(ide.WaitFor(() => File.Exists(export)));
                // The export has to reproduce the loaded file line for line, which also checks the
                // two-digit hex format.
                Assert.Equal(File.ReadAllLines(load), File.ReadAllLines(export));
                // Erasing asks for confirmation first. The single entry expected in Messages comes
                // from this box.
                ide.AnswerMessageBox(DialogResult.OK);
                ide.ClickLater("eepromEraseToolStripMenuItem");
                Assert.True(ide.WaitFor(() => cell() == "FFFF"), cell());
                Assert.Single(ide.Messages);
            }
        }

        /// <summary>J75, J34: the settings dialog shows app_settings.config and the project's values, OK saves the
        /// changes, the font reaches open and new editors and, while debugging, "eeprom-enable" off turns EEPROM off.</summary>
        [Fact]
        public void SettingsDialogShowsSavesAndApplies()
        {
            // The config text is kept so the finally block can write it back unchanged.
            string config = Path.Combine(IdeSession.Dir, "app_settings.config"), saved = File.ReadAllText(config);
            try
            {
                // Set before the session starts, so the dialog should show the 3.3 V choice and
                // this writer path.
                AppSettingsLoader.SetProperty("device-vdd", "3.3v");
                AppSettingsLoader.SetProperty("writer-path", "tools/writer.exe");
                using (IdeSession ide = new IdeSession())
                {
                    Project prj = StartDebugOnDemoA8(ide);
                    string src = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "main.asm");
                    ide.Run(() => ide.Main.DocFormManager.ShowDocument(src));
                    Font font = new Font(FontFamily.GenericMonospace, 15f);
                    string shown = null;
                    ide.Answer<FormAppSettings>(f =>
                    {
                        // All of the dialog's current state goes into one comma-joined string
                        // before anything changes. It is compared only after the dialog has
                        // closed.
                        Form general = Field<Form>(f, "_frmGeneralOptions"), debug = Field<Form>(f, "_frmDebug"), ac0 = Field<Form>(f, "_frmAc0Options");
                        Form picc = Field<Form>(f, "_frmPiccOptions"), snc = Field<Form>(f, "_frmSonixCOptions");
                        FormFontAndColorOptions fonts = Field<FormFontAndColorOptions>(f, "_frmFontAndColorOptions");
                        shown = string.Join(",", new[] { general, debug, ac0, picc, snc, fonts }.All(p => p.Enabled), Field<TextBox>(general, "textBoxWriterPath").Text, Field<RadioButton>(debug, "radioButton33V").Checked,
                            Field<CheckBox>(debug, "checkBoxEEPROMDebugEnable").Checked, Field<ComboBox>(picc, "comboBoxPiccOpt").Text,
                            string.Join("+", Field<ComboBox>(ac0, "comboEntryFile").Items.Cast<string>()), fonts.SelectedFont.Equals(ide.Main._disassemblyForm.Editor.Font));
                        // New values on every page, so the later checks can tell which ones went
                        // to the config file and which went to the project.
                        Field<CheckBox>(general, "checkBoxDeviceUpdate").Checked = true;
                        Field<RadioButton>(debug, "radioButton50V").Checked = true;
                        Field<CheckBox>(debug, "checkBoxEEPROMDebugEnable").Checked = false;
                        Field<ComboBox>(picc, "comboBoxPiccOpt").Text = "speed";
                        Field<CheckBox>(snc, "checkBoxCleanRam").Checked = true;
                        Field<ComboBox>(ac0, "comboEntryFile").SelectedIndex = 1;
                        fonts.SelectedFont = font;
                        Field<Button>(f, "buttonOK").PerformClick();
                    });
                    // The EEPROM window is open at this point, so its hiding later can only come
                    // from "eeprom-enable" being turned off.
                    Assert.True(ide.Get(() => ide.Main.EepromForm.Visible));
                    ide.ClickLater("menuOptionSettings");
                    // The Read EEPROM item turning disabled is taken as the sign that the dialog
                    // has closed and its settings are applied.
                    Assert.True(ide.WaitFor(() => !ide.Item("readEEPROMToolStripMenuItem").Enabled), string.Join("|", ide.Messages));
                    // Expected in order: all pages enabled, the writer path, 3.3 V checked, EEPROM
                    // debug on, optimisation "debug", the entry-file list holding the automatic
                    // choice and then the source, and the disassembly editor's font.
                    Assert.Equal("True,tools/writer.exe,True,True,debug,(自动选择)+" + src + ",True", shown);
                    // These settings are stored in the config as lower-case strings.
                    Assert.Equal(new[] { "true", "5.0v", "false" }, new[] { "device-update", "device-vdd", "eeprom-enable" }.Select(AppSettingsLoader.GetProperty));
                    // The compiler, RAM and entry-file choices land on the Project object, not in
                    // app_settings.config.
                    Assert.Equal(new object[] { "speed", true, src }, new object[] { prj.OptLevel, prj.Properties.IsCleanRam, prj.EntryFile });
                    // Besides hiding the window, the command list the session keeps reading must
                    // no longer hold any command with this ID.
                    Assert.False(ide.Get(() => ide.Main.EepromForm.Visible || ide.Main.Debuger.DebugerActuator.ReadDataCommandList.Any(c => c.CmdID == 0xC2)));
                    // A second window on the document checks that editors created after OK also
                    // get the new font.
                    ide.Click("menuWindowNewWindow");
                    Assert.True(ide.WaitFor(() => ide.Main.MdiChildren.OfType<FormDocument>().Count() == 2));
                    Assert.All(ide.Get(() => ide.Main.MdiChildren.OfType<FormDocument>().Select(d => d.Editor.Font).ToList()), f => Assert.Equal(font, f));
                }
            }
            finally
            {
                File.WriteAllText(config, saved);
            }
        }

        /// <summary>J81: the log switches of app_settings.config are read at start only.</summary>
        [Fact]
        public void LogSwitchesTakeEffectAtNextStart()
        {
            string config = Path.Combine(IdeSession.Dir, "app_settings.config"), saved = File.ReadAllText(config);
            try
            {
                // Written before the session starts, so the start-up read picks up true.
                AppSettingsLoader.SetProperty("warninglog", "true");
                using (IdeSession ide = new IdeSession())
                {
                    Assert.True(IDEGlobal.warningLogEnable);
                    // A change during the session leaves the flag as it is. Only the next session
                    // reads false.
                    AppSettingsLoader.SetProperty("warninglog", "false");
                    Assert.True(IDEGlobal.warningLogEnable);
                }
                using (IdeSession ide = new IdeSession())
                {
                    Assert.False(IDEGlobal.warningLogEnable);
                }
            }
            finally
            {
                File.WriteAllText(config, saved);
            }
        }

        /// <summary>J61: the Writer button starts the program "writer-path" names, or says that it is missing.</summary>
        [Fact]
        public void WriterButtonStartsTheWriterPath()
        {
            string config = Path.Combine(IdeSession.Dir, "app_settings.config"), saved = File.ReadAllText(config);
            // A shell script stands in for the writer. It records its working directory, and chmod
            // makes it executable, so this test needs a Unix-like host.
            string dir = IdeSession.NewFolder(), writer = Path.Combine(dir, "writer.sh");
            File.WriteAllText(writer, "#!/bin/sh\npwd > started.txt\n");
            System.Diagnostics.Process.Start("chmod", "+x " + writer).WaitForExit();
            try
            {
                using (IdeSession ide = new IdeSession())
                {
                    // A path that does not exist comes first; the IDE must report it in a message
                    // box that names the file.
                    AppSettingsLoader.SetProperty("writer-path", Path.Combine(dir, "none.exe"));
                    ide.AnswerMessageBox(DialogResult.OK);
                    ide.ClickLater("toolStripButtonOpenWriter");
                    Assert.True(ide.WaitFor(() => ide.Messages.Count == 1));
                    Assert.Contains("none.exe", ide.Messages[0]);
                    AppSettingsLoader.SetProperty("writer-path", writer);
                    // A plain Click is enough here because starting the script opens no dialog.
                    ide.Click("toolStripButtonOpenWriter");
                    Assert.True(ide.WaitFor(() => File.Exists(Path.Combine(dir, "started.txt"))));
                    // The script wrote started.txt into dir and printed dir, so the writer was
                    // started with its own folder as working directory.
                    Assert.Equal(dir, File.ReadAllText(Path.Combine(dir, "started.txt")).Trim());
                }
            }
            finally
            {
                File.WriteAllText(config, saved);
            }
        }

        /// <summary>J79: Help, About shows the program's name, version and readme.txt.</summary>
        [Fact]
        public void AboutBoxShowsNameVersionAndReadme()
        {
            using (IdeSession ide = new IdeSession())
            {
                string[] shown = null;
                ide.Answer<Form>(f =>
                {
                    // The three texts are read while the box is up, and then it is closed with OK.
                    shown = new[] { Field<GroupBox>(f, "groupBoxLogo").Text, Field<Label>(f, "labelVersion").Text, Field<RichTextBox>(f, "richTextBox1").Text };
                    Field<Button>(f, "buttonOK").PerformClick();
                });
                ide.ClickLater("menuHelpAbout");
                // Waiting for the main window to become focusable again shows that the modal box
                // has closed.
                Assert.True(ide.WaitFor(() => shown != null && ide.Main.CanFocus));
                Assert.Equal(IDEGlobal.GetAppNameString(), shown[0]);
                // Only the start is fixed: "Ver : ", the version and a space; whatever follows is
                // not checked.
                Assert.StartsWith("Ver : " + IDEGlobal.GetVersionString() + " ", shown[1]);
                // Carriage returns are dropped on both sides, so a difference in line endings
                // cannot fail the comparison.
                Assert.Equal(File.ReadAllText(Path.Combine(IdeSession.Dir, "readme.txt")).Replace("\r", ""), shown[2].Replace("\r", ""));
            }
        }

        /// <summary>J80: Help, Help lists the files of help/.</summary>
        [Fact]
        public void HelpManualsListTheHelpFolder()
        {
            using (IdeSession ide = new IdeSession())
            {
                string[] listed = null;
                ide.Answer<FormManuals>(f =>
                {
                    listed = Field<ListBox>(f, "listBox1").Items.Cast<string>().ToArray();
                    // Setting DialogResult is enough to close the modal form.
                    f.DialogResult = DialogResult.OK;
                });
                ide.ClickLater("helpToolStripMenuItem");
                Assert.True(ide.WaitFor(() => listed != null));
                // Both lists are sorted first, because the order the dialog lists files in is not
                // part of the check.
                Assert.Equal(Directory.GetFiles(Path.Combine(IdeSession.Dir, "help")).Select(Path.GetFileName).OrderBy(n => n), listed.OrderBy(n => n));
                Assert.NotEmpty(listed);
            }
        }

        /// <summary>J59: the developer window opens a built .ccs, saves it as text hex and downloads it to the device.</summary>
        [Fact]
        public void DeveloperWindowOpensSavesAndDownloadsCcs()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = StartDebugOnDemoA8(ide);
                ide.Click("menuDebugExitDebug");
                ide.Click("showDebugWindowToolStripMenuItem");
                FormDeveloperDebug dev = ide.Get(() => Application.OpenForms.OfType<FormDeveloperDebug>().Single());
                string hex = Path.Combine(IdeSession.NewFolder(), "code.hex");
                // The build leaves the .ccs file beside the project file, with the same base name.
                AnswerFile(ide, Path.ChangeExtension(prj.ProjectPath, ".ccs"));
                // The click is posted to the UI thread because the button opens a modal file
                // dialog, which the handler registered just before then answers.
                ide.Main.BeginInvoke(new MethodInvoker(() => Field<Button>(dev, "buttonOpenCcs").PerformClick()));
                Assert.True(ide.WaitFor(() => Field<TextBox>(dev, "textBox1").Text.EndsWith(".ccs")));
                AnswerFile(ide, hex);
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Main.BeginInvoke(new MethodInvoker(() => Field<Button>(dev, "buttonSaveHex").PerformClick()));
                Assert.True(ide.WaitFor(() => ide.Messages.Count == 1));
                string[] lines = File.ReadAllLines(hex);
                // Only the first, sixth and seventh lines of the saved hex file are compared.
                Assert.Equal(new[] { "//0001//Config0", "0000//0000", "1800//0001" }, new[] { lines[0], lines[5], lines[6] });
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Main.BeginInvoke(new MethodInvoker(() => Field<Button>(dev, "buttonDownCcs").PerformClick()));
                Assert.True(ide.WaitFor(() => ide.Messages.Count == 2));
                // Each success box adds its text to Messages, so their order shows that the save
                // came before the download.
                Assert.Equal(new[] { "保存成功", "下载成功" }, ide.Messages);
            }
        }

        /// <summary>J71, J65, J66: the View menu hides and shows the four toolbars and brings back the project and output windows.</summary>
        [Fact]
        public void ViewMenuTogglesToolbarsAndShowsWindows()
        {
            using (IdeSession ide = new IdeSession())
            {
                ide.Run(() =>
                {
                    // Each pair names a View menu item and the toolbar field it controls. A first
                    // click must hide the toolbar and a second must show it again.
                    foreach (string[] pair in new[] { new[] { "menuViewBuildToolbar", "toolStripBuild" }, new[] { "menuViewEditToolbar", "toolStripCodeEdit" },
                        new[] { "menuViewDebugToolbar", "toolStripDebug" }, new[] { "menuViewStardandToolbar", "toolStripStardand" } })
                    {
                        ToolStripMenuItem item = (ToolStripMenuItem)ide.Item(pair[0]);
                        item.PerformClick();
                        Assert.False(item.Checked || Field<ToolStrip>(ide.Main, pair[1]).Visible);
                        item.PerformClick();
                        Assert.True(item.Checked && Field<ToolStrip>(ide.Main, pair[1]).Visible);
                    }
                    ZDockManager.DockManager docks = Field<ZDockManager.DockManager>(ide.Main, "dockManager");
                    // The windows are hidden straight through the dock manager, so only the menu
                    // items can bring them back.
                    docks.HideWindow(Field<ZDockManager.DockableWindow>(ide.Main, "dockWndProject"));
                    docks.HideWindow(Field<ZDockManager.DockableWindow>(ide.Main, "dockWndOutput"));
                    Assert.False(ide.Main._projectFrom.Visible || ide.Main._messageInfoFrom.Visible);
                    ide.Item("menuViewProjectWindow").PerformClick();
                    ide.Item("menuViewOutputWindow").PerformClick();
                    Assert.True(ide.Main._projectFrom.Visible && ide.Main._messageInfoFrom.Visible);
                });
            }
        }

        /// <summary>File, Exit closes the main window.</summary>
        [Fact]
        public void ExitClosesTheMainWindow()
        {
            using (IdeSession ide = new IdeSession())
            {
                ide.ClickLater("menuFileExit");
                // The test polls IsDisposed itself, every 50 ms for up to 30 seconds, rather than
                // using WaitFor.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!ide.Main.IsDisposed && DateTime.Now < end)
                {
                    System.Threading.Thread.Sleep(50);
                }
                Assert.True(ide.Main.IsDisposed);
            }
        }
    }
}
