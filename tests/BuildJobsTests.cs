/*
 * Each test runs the IDE the way a user does: it writes a project file and its sources to a new
 * folder, opens the project, then clicks Build in the Build menu. It then checks the output
 * window's lines, the files the build writes beside the project, and the state of the project and
 * the CompilerManager. Open and Build are the shared helpers. Build polls until the build has
 * ended, so assertions after it see the finished output. Each test owns one IdeSession inside a
 * using block, and all UI access goes through ide.Run or ide.Get.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IDE;
using Xunit;
using static Tests.Reflect;

namespace Tests
{
    /// <summary>
    /// Build jobs as a user runs them: Build from the menu (FormMain.DoCompile -> CompilerManager -> the chip's
    /// compiler class -> the stand-in compilers in tools/), the output window and the end of the build.
    /// </summary>
    public class BuildJobsTests
    {
        /// <summary>
        /// A small C program in which main calls foo and foo sets a global; the C chips build it
        /// cleanly.
        /// </summary>
        const string C = "unsigned char g;\nvoid foo(void)\n{\n    g = 1;\n}\nvoid main(void)\n{\n    foo();\n}\n";
        /// <summary>
        /// This calls sub1 but does not define it, so the users must supply sub1: the first theory
        /// row appends it, and the several-files test gets it from sub.asm.
        /// </summary>
        const string Asm = "counter ds 1\nstart:\n    call sub1\n    goto start\n";

        /// <summary>
        /// Each row gives the chip, the source kind, the name of the compiler class expected after
        /// the build and the prefix of the tool's summary line.
        /// </summary>
        [Theory]
        [InlineData("DEMOA8", "main.asm", Asm + "sub1:\n    ret\n", "CompilerAc0", "ac0: ")]
        [InlineData("DEMOP8", "main.c", C, "CompilerPicc", "cc1: ")]
        [InlineData("DEMOS8", "main.c", C, "CompilerSn8c", "cc2: ")]
        public void BuildFromTheMenuRunsTheChipCompilerAndEndsWithTheChecksum(string chip, string file, string text, string compiler, string toolLine)
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, chip, file, text);
                List<string> output = Build(ide);
                Assert.Equal(compiler, ide.Get(() => ide.Main.CompilerManager.CurrentCompiler.GetType().Name));
                // The tool's own summary line must report no errors; a line ending in " 0 errors"
                // is required.
                Assert.Contains(output, l => l.StartsWith(toolLine) && l.EndsWith(" 0 errors"));
                Assert.Contains(output, l => l.StartsWith("CheckSum:"));
                Assert.Equal("Build succeeded.", output.Last());
                // Build already waited for the item to be enabled, so this confirms the IDE left
                // the menu usable after a successful build.
                Assert.True(ide.Get(() => BuildItem(ide).Enabled));
                // the project's CCS record (address 40, value 90) is written into the built .ccs
                Assert.Equal(90, File.ReadAllBytes(Path.ChangeExtension(prj.ProjectPath, ".ccs"))[40]);
            }
        }

        [Theory]
        [InlineData("DEMOA8", "main.asm", "    nop\n    nop\n    nop error_here\n")]
        [InlineData("DEMOP8", "main.c", "void main(void)\n{\n    g = 1; error_here\n}\n")]
        [InlineData("DEMOS8", "main.c", "void main(void)\n{\n    g = 1; error_here\n}\n")]
        public void DoubleClickOnABuildErrorOpensTheFileAtItsLineWithTheErrorMark(string chip, string file, string text)
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, chip, file, text);
                List<string> output = Build(ide);
                Assert.Equal("Build failed.", output.Last());
                Assert.DoesNotContain(output, l => l.StartsWith("CheckSum:"));
                // Single requires exactly one output line to name the token, so a repeated or
                // missing report fails here.
                string error = output.Single(l => l.Contains("'error_here'"));
                ide.Run(() =>
                {
                    ListBox list = OutputList(ide);
                    list.SelectedItem = error;
                    // OnDoubleClick is protected, so it is invoked by reflection to raise the
                    // list's DoubleClick after the error line has been selected, as a user's
                    // double-click would.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { System.EventArgs.Empty });
                    TextEditor editor = ide.Main.ActivateDocumentForm.Editor;
                    // The document opened is the source file in the project's folder, not some
                    // other file with the same name.
                    Assert.Equal(Path.Combine(Path.GetDirectoryName(prj.ProjectPath), file), ide.Main.ActivateDocumentForm.FilePath);
                    Assert.Equal(2, editor.ActiveTextAreaControl.TextArea.Caret.Line);
                    Assert.Equal(2, editor.Document.BookmarkManager.Marks.OfType<ErrorBookmark>().Single().LineNumber);
                });
            }
        }

        [Fact]
        public void ConfigurationComboIsKeptInTheProjectAndReachesTheCompiler()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, "DEMOP8", "main.c", C);
                ide.Run(() =>
                {
                    // Single makes the test fail unless the toolbars hold exactly one combo box.
                    ToolStripComboBox combo = ide.Main.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripComboBox>()).Single();
                    Assert.Equal(new[] { "debug", "release" }, combo.Items.Cast<string>());
                    combo.SelectedItem = "release";
                });
                // The build runs after the release choice, so the assertions below show the choice
                // reaching the project, its saved file and the compiler command.
                Assert.Equal("Build succeeded.", Build(ide).Last());
                Assert.Equal("release", prj.Configuration);
                Assert.Contains("<compile-config>release</compile-config>", File.ReadAllText(prj.ProjectPath));
                // release gives cc1 the project's optimisation level (OPT 9 in the project file)
                Assert.Contains("--OPT=9", ide.Get(() => ide.Main.CompilerManager.CommandExe.cmdList.Single().Arguments));
            }
        }

        [Fact]
        public void BuildRefusesAProjectWithoutACOrAsmFile()
        {
            using (IdeSession ide = new IdeSession())
            {
                Open(ide, "DEMOP8", "main.h", "#define X 1\n");
                // The answer is registered before the click because Build shows the message as a
                // result of that click.
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Run(() => BuildItem(ide).PerformClick());
                Assert.Equal(new[] { "没有找到可编译的文件" }, ide.Messages);
                // No compiler is chosen when no C or asm file is found, and the menu item stays
                // enabled.
                Assert.Null(ide.Get(() => ide.Main.CompilerManager.CurrentCompiler));
                Assert.True(ide.Get(() => BuildItem(ide).Enabled));
            }
        }

        [Fact]
        public void Sn8cStackLevelOverflowFailsTheBuild()
        {
            using (IdeSession ide = new IdeSession())
            {
                // main -> f1 -> ... -> f4: stack level 5, the chip allows 4
                string src = "void f4(void)\n{\n}\n";
                // With i = 3, 2, 1 and 0 this appends f3 calling f4, f2 calling f3, f1 calling f2,
                // and main calling f1. Each function is defined before its caller, so the chain
                // main, f1, f2, f3, f4 is five levels deep.
                for (int i = 3; i >= 0; i--)
                {
                    src += string.Format("void {0}(void)\n{{\n    f{1}();\n}}\n", i == 0 ? "main" : "f" + i, i + 1);
                }
                Open(ide, "DEMOS8", "main.c", src);
                List<string> output = Build(ide);
                Assert.Contains("Error:Stack Level Overflow,Max Stack Level:4, Current Stack Level:5", output);
                Assert.Equal("Build failed.", output.Last());
                // The failure shows in CompilerManager.Success as well as in the output's last
                // line.
                Assert.False(ide.Get(() => ide.Main.CompilerManager.Success));
            }
        }

        [Fact]
        public void AsmProjectWithSeveralFilesAsksForTheEntryFileOnceAndKeepsIt()
        {
            using (IdeSession ide = new IdeSession())
            {
                // The two asm files make the IDE ask for an entry file; sub.asm is written and
                // listed first.
                Project prj = Open(ide, "DEMOA8", "sub.asm", "sub1:\n    ret\n", "main.asm", Asm);
                int asked = 0;
                // The handler counts how often the dialog appears. SelectedIndex 1 must pick
                // main.asm, which the EntryFile check below confirms.
                ide.Answer<FormChooseMainEntryFile>(f =>
                {
                    asked++;
                    f.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                    f.DialogResult = DialogResult.OK;
                });
                Assert.Equal("Build succeeded.", Build(ide).Last());
                // The second build must reuse the kept entry file, so asked stays at 1.
                Assert.Equal("Build succeeded.", Build(ide).Last());
                Assert.Equal(1, asked);
                string main = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "main.asm");
                Assert.Equal(main, prj.EntryFile);
                // the entry file is assembled first: the reset address holds its first instruction
                Assert.EndsWith(";contain:" + main + ":3", File.ReadAllLines(Path.ChangeExtension(prj.ProjectPath, ".lst"))[1]);
            }
        }

        /// <summary>
        /// Writes a project of the chip (OPT 9, one CCS record) with the sources (name, text, ...) and opens it as
        /// FormMain_Load opens a project file given at start.
        /// </summary>
        static Project Open(IdeSession ide, string chip, params string[] sources)
        {
            // Every call gets its own folder, so projects of different tests never share files.
            string dir = IdeSession.NewFolder(), files = "", path = Path.Combine(dir, "p.hsprj2");
            // The sources come as name and text pairs: the name is at the even index and the text
            // follows it.
            for (int i = 0; i < sources.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, sources[i]), sources[i + 1]);
                files += "<file>/" + sources[i] + "</file>";
            }
            // The chip comes from the caller. OPT 9 is what the release test expects in the
            // compiler arguments, and the record at address 40 with value 90 is what the first
            // test reads back from the .ccs file.
            File.WriteAllText(path, "<project><chip>" + chip + "</chip><ver>2</ver><config-values count=\"1\">0001</config-values>"
                + "<type>ccs</type><OPT>9</OPT><output-dir>/bin</output-dir><folder>" + files + "</folder>"
                + "<record><record-item name=\"R\" addr=\"40\" dest=\"ccs\">90</record-item></record></project>");
            return ide.Get(() =>
            {
                Project prj = ide.Main.PrjManager.OpenProject(path);
                // ShowProject is not public, so Call invokes it by name after OpenProject, and the
                // project then shows in the IDE.
                Call(ide.Main, "ShowProject", prj);
                return prj;
            });
        }

        /// <summary>Clicks Build in the Build menu and waits for the build's end; returns the output window's lines.</summary>
        static List<string> Build(IdeSession ide)
        {
            // PerformClick starts the build the same way the menu item's click does.
            ide.Run(() => BuildItem(ide).PerformClick());
            // Both conditions are needed: the item being enabled marks the end only together with
            // a line such as "Build succeeded." or "Build failed.", both of which start with
            // "Build ".
            Assert.True(ide.WaitFor(() => BuildItem(ide).Enabled && Lines(ide).Any(l => l.StartsWith("Build "))), "the build did not end");
            return ide.Get(() => Lines(ide));
        }

        static ToolStripMenuItem BuildItem(IdeSession ide)
        {
            MenuStrip menu = ide.Main.Controls.OfType<MenuStrip>().Single();
            // The Build menu is found by its item name, and its Build entry by name among the
            // menu's drop-down items.
            return (ToolStripMenuItem)((ToolStripMenuItem)menu.Items["menuBuild"]).DropDownItems["menuBuildBuild"];
        }

        static ListBox OutputList(IdeSession ide)
        {
            // The output window is expected to contain exactly one ListBox, whose items are the
            // output lines.
            return ide.Main._messageInfoFrom.FrmOutput.Controls.OfType<ListBox>().Single();
        }

        static List<string> Lines(IdeSession ide)
        {
            return OutputList(ide).Items.Cast<string>().ToList();
        }
    }
}
