using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DebugService;
using IDE;
using Xunit;
using static Tests.Reflect;
using ZGuiDoc;
using ZGuiLib;

namespace Tests
{
    /// <summary>
    /// Run control, breakpoints and the debug views in a debug session on the device stand-in, a project of each
    /// family. Its program: word 0 jumps to main, sub at 1-2 (its return at 2), main from 3 with a call of sub at 4.
    /// The stand-in steps one word at a time and keeps no call stack: a return goes on to the next word.
    /// </summary>
    [Collection("UsbDevice")]
    public class RunControlTests : IDisposable
    {
        const string Asm = "count ds 1\nflag bit count,0\n    goto main\nsub:\n    nop\n    return\nmain:\n    movia 5\n    call sub\n    nop\n    goto main\n";
        const string C = "char count;\nint total;\nvoid sub()\n{\n    count = count + 1;\n}\nvoid main()\n{\n    count = 5;\n    sub();\n    total = 0;\n    while (1)\n    {\n        sub();\n    }\n}\n";
        // main at 1-4 (its call of sub at 3), sub at 5-6 (one line: the call of add and the return), add at 7-8
        const string Nested = "char count;\nvoid main()\n{\n    count = 5;\n    while (1)\n    {\n        sub();\n    }\n}\nvoid sub()\n{\n    add(); }\nvoid add()\n{\n    count = count + 1;\n}\n";
        IdeSession ide;
        FormDocument doc;
        string chip;
        bool disassembly; // run control on the disassembly view: always for cc2

        // 0-based line of each address in the editor run control works on
        int Line(int addr)
        {
            return disassembly ? addr : chip == "DEMOA8" ? new[] { 2, 4, 5, 7, 8, 9, 10 }[addr] : new[] { -1, 4, 5, 8, 9, 10, 11, 13, 15 }[addr];
        }

        TextEditor Ed
        {
            get { return disassembly ? ide.Main._disassemblyForm.Editor : doc.Editor; }
        }

        /// <summary>Builds the project as its chip file's compiler item does, opens it and starts debugging.</summary>
        void Start(string chipName, bool debug = true, string source = C)
        {
            chip = chipName;
            disassembly = chip == "DEMOS8";
            string dir = IdeSession.NewFolder(), src = Path.Combine(dir, chip == "DEMOA8" ? "main.asm" : "main.c"), prj = Path.Combine(dir, "demo.hsprj2");
            File.WriteAllText(src, chip == "DEMOA8" ? Asm : source);
            File.WriteAllText(prj, "<project><chip>" + chip + "</chip><ver>2</ver><config-values count=\"2\">0001 0000</config-values><type>ccs</type>"
                + "<output-dir>/bin</output-dir><folder><file>/" + Path.GetFileName(src) + "</file></folder></project>");
            string args = chip == "DEMOA8" ? "ac0 -rom 1024 -ram 20 -ramend 80 -id 0A08" : chip == "DEMOP8" ? "cc1 -rom 2048 -ram 20 -ramend 100 -id 0B08" : "cc2 -rom 2048 -ram 0 -ramend 80 -id 0C08";
            using (Process p = Process.Start(new ProcessStartInfo(Path.Combine(IdeSession.Dir, "tools", args.Substring(0, 3) + ".exe"),
                args.Substring(4) + " -reset 0 -o \"" + prj + "\" \"" + src + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
            UsbHID.Dispose(); // the IDE's UsbInit then powers the stand-in up afresh
            ide = new IdeSession();
            doc = ide.Get(() => { ide.Main.PrjManager.OpenProject(prj); return ide.Main.DocFormManager.ShowDocument(src); });
            if (debug)
            {
                ide.Click("menuDebugStartDebug");
                Assert.True(ide.Get(() => ide.Main.Debuger.Debugging), string.Join("\n", ide.Messages));
            }
        }

        /// <summary>Ends the session first, so its RAM reader has stopped before the window goes.</summary>
        public void Dispose()
        {
            if (ide != null)
            {
                ide.Click("menuDebugExitDebug");
                ide.Dispose();
            }
        }

        /// <summary>Clicks an item whose wait dialog goes on (the target runs) until its Stop button is pressed.</summary>
        void ClickAndStop(string item)
        {
            ide.ClickLater(item);
            Form dlg = null;
            Assert.True(ide.WaitFor(() => (dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "FormQueryMachineState" && f.Visible)) != null));
            ide.Run(() => ((Button)dlg.Controls["buttonStop"]).PerformClick());
            Assert.True(ide.WaitFor(() => !dlg.Visible));
        }

        void Caret(TextEditor ed, int line)
        {
            ide.Run(() => ed.GotoLine(line, 0));
        }

        void IconBarClick(TextEditor ed, int line)
        {
            ide.Run(() =>
            {
                TextArea area = ed.ActiveTextAreaControl.TextArea;
                int y = area.TextView.DrawingPosition.Top + (line - area.TextView.FirstVisibleLine) * area.TextView.FontHeight + 2;
                Call(area, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, area.IconBarMargin.DrawingPosition.X + 2, y, 0));
            });
        }

        static int Arrow(TextEditor ed)
        {
            return ed.Document.BookmarkManager.Marks.OfType<ArrowBookmark>().Select(m => m.LineNumber).DefaultIfEmpty(-1).Single();
        }

        static byte[] Ask(byte cmd)
        {
            UsbCommand c = new UsbCommand(1, cmd, "test");
            do
            {
                c.SendForData(); // the IDE's RAM reader may take the reply first: ask again
            }
            while (c.ReadBuf[4] != (cmd == 0xa7 ? 0x11 : cmd));
            return c.ReadBuf;
        }

        void AssertArrowAt(int addr)
        {
            byte[] pc = Ask(0xba);
            Assert.Equal(addr, pc[5] | pc[6] << 8);
            Assert.Equal(Line(addr), ide.Get(() => Arrow(Ed)));
        }

        [Theory]
        [InlineData("DEMOA8")]
        [InlineData("DEMOP8")]
        [InlineData("DEMOS8")]
        public void EachRunControlActionEndsWithTheArrowOnThePCLine(string chipName)
        {
            Start(chipName);
            int entry = chip == "DEMOP8" ? 3 : 0; // cc1's reset runs on to main
            AssertArrowAt(entry);
            ide.Click("toolStripButtonStepIn");
            AssertArrowAt(entry + 1);
            ide.Click("menuDebugReset");
            AssertArrowAt(entry);
            Caret(Ed, Line(4));
            ide.Click("menuDebugRunToCursor");
            AssertArrowAt(4);
            ide.Click("menuDebugStepOver"); // the call at 4 is run over
            AssertArrowAt(5);
            Caret(Ed, Line(1));
            ide.Click("toolStripButtonRunToCursor");
            AssertArrowAt(1);
            ide.Click("menuDebugStepOut"); // through sub's return
            AssertArrowAt(3);
            ide.Click("menuDebugStepIn");
            AssertArrowAt(4);
            Assert.Equal(new Form[] { doc }, ide.Get(() => ide.Main.MdiChildren)); // no other file was opened for the arrow
            Assert.Empty(ide.Messages);
        }

        [Theory]
        [InlineData("DEMOA8")]
        [InlineData("DEMOP8")]
        [InlineData("DEMOS8")]
        public void RunStopsAtABreakpointAndTheStopButtonPausesAFreeRun(string chipName)
        {
            Start(chipName);
            Caret(Ed, Line(5));
            ide.Click("menuDebugToggleBreakpoint");
            Assert.Equal(new[] { Line(5) }, ide.Get(() => Ed.GetAllBreakpoints()));
            ide.Click("toolStripButtonRun");
            AssertArrowAt(5);
            ide.Click("menuDebugKillAllBreakpoint");
            Assert.Empty(ide.Get(() => Ed.GetAllBreakpoints()));
            ide.Click("menuDebugReset");
            ClickAndStop("menuDebugRun");
            byte[] pc = Ask(0xba);
            Assert.Equal(Line(pc[5]), ide.Get(() => Arrow(Ed)));
            Assert.Empty(ide.Messages);
        }

        [Fact]
        public void BreakpointsOfEveryEditorGoToTheStandInWithinTheChipsMax()
        {
            Start("DEMOP8");
            TextEditor dis = ide.Main._disassemblyForm.Editor;
            Caret(doc.Editor, Line(4));
            ide.Click("toolStripButtonToggleBreakpoint");
            IconBarClick(doc.Editor, Line(7));
            ide.Run(() => dis.AddBreakpointAtLine(1));
            Caret(doc.Editor, 1); // a line without code
            ide.Click("menuDebugToggleBreakpoint");
            IconBarClick(doc.Editor, Line(6)); // a fifth, over the chip's max-breakpoint of 4
            Assert.Equal(3, ide.Get(() => doc.Editor.GetAllBreakpoints().Count));
            Assert.Equal(new byte[] { 3, 4, 0, 7, 0, 1, 0, 0 }, Commands.CmdSetBreakpoint.Dat.Take(8));
            Caret(doc.Editor, Line(4));
            ide.Click("menuDebugToggleBreakpoint");
            IconBarClick(doc.Editor, Line(7));
            Assert.Equal(new byte[] { 1, 1, 0, 0 }, Commands.CmdSetBreakpoint.Dat.Take(4));
            ide.Click("menuDebugRun"); // from main's first line the run wraps round to the breakpoint at 1
            AssertArrowAt(1);
        }

        [Fact]
        public void TheDisassemblyWindowShowsTheArrowAndStepsWhileDisassemblyDebugging()
        {
            Start("DEMOP8");
            ide.Click("menuViewDisassemblyWindow");
            disassembly = true;
            Assert.True(ide.Get(() => Ed.Visible));
            ide.Click("menuDebugStepIn");
            AssertArrowAt(4);
            Assert.StartsWith("0004    1001    call 0001h", ide.Get(() => Ed.Document.GetText(Ed.Document.GetLineSegment(4))));
            Assert.Equal(-1, ide.Get(() => Arrow(doc.Editor)));
            ide.Click("menuDebugStepOver");
            AssertArrowAt(5);
            Caret(Ed, 7);
            ide.Click("menuDebugRunToCursor");
            AssertArrowAt(7);
        }

        [Fact]
        public void StepOverFromTheReturnAfterACallOnTheSameLineStepsTheReturn()
        {
            Start("DEMOP8", true, Nested);
            ide.Run(() => ide.Main._disassemblyForm.Editor.AddBreakpointAtLine(6)); // sub's return, after its call of add
            ide.Click("menuDebugRun");
            Assert.Equal(6, Ask(0xba)[5]);
            byte[] runTo = Commands.CmdRunToAddr.Dat.Take(2).ToArray(); // reset's run to main
            ide.Click("menuDebugStepOver");
            Assert.Equal(7, Ask(0xba)[5]);
            Assert.Equal(14, ide.Get(() => Arrow(doc.Editor)));
            Assert.Equal(runTo, Commands.CmdRunToAddr.Dat.Take(2)); // the return was stepped, not run over as a call
        }

        [Fact]
        public void StepOutRunsOverACallAndSetsItsLabelOnTheUiThread()
        {
            Start("DEMOS8", true, Nested);
            Caret(Ed, 5); // sub's call of add
            ide.Click("menuDebugRunToCursor");
            // the step-out window passes itself to the handlers it is given: its label is watched from the first report
            bool watched = false, offThread = false;
            ide.Main.Debuger.DisassemblyDebuger.OnProcessorState += (s, e) =>
            {
                if (!watched)
                {
                    watched = true;
                    Field<Label>(s, "label1").TextChanged += (l, a) => offThread |= ((Control)l).InvokeRequired;
                }
            };
            ide.ClickLater("menuDebugStepOut");
            Assert.True(ide.WaitFor(() => Arrow(Ed) == 7, 10)); // over the call, then through sub's return
            Assert.True(watched);
            Assert.False(offThread);
            Assert.Empty(ide.Messages);
        }

        [Fact]
        public void ThePauseItemStopsATargetRunningAfterADownload()
        {
            Start("DEMOA8", false);
            ide.Click("toolStripButtonDownload");
            Assert.Equal(0, Ask(0xa7)[5]);
            ide.Click("menuDebugPause");
            Assert.Equal(1, Ask(0xa7)[5]);
        }

        [Fact]
        public void TheToolTipNamesTheVariableUnderTheMouseOnlyDuringASession()
        {
            Start("DEMOP8", false);
            string text = null;
            ide.Run(() => doc.Editor.ActiveTextAreaControl.TextArea.ToolTipRequest += (s, e) =>
                text = e.ToolTipShown ? (string)typeof(ToolTipRequestEventArgs).GetProperty("ToolTipText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e) : null);
            // the mouse rests over "total" in line 1
            Action rest = () => ide.Run(() =>
            {
                TextArea area = doc.Editor.ActiveTextAreaControl.TextArea;
                Call(area, "RequestToolTip", new Point((int)(float)Call(area.TextView, "X", 6), area.TextView.DrawingPosition.Y + area.TextView.FontHeight * 3 / 2));
            });
            rest();
            Assert.Null(text);
            ide.Click("menuDebugStartDebug");
            rest();
            Assert.Equal("int total  21H", text);
        }

        [Theory]
        [InlineData("DEMOA8")]
        [InlineData("DEMOP8")]
        [InlineData("DEMOS8")]
        public void AWatchEditIsWrittenToTheStandInAndReadBackAfterAStopLikeTheSfrAndRamViews(string chipName)
        {
            Start(chipName);
            ide.Run(() => doc.Editor.GotoLine(0, chip == "DEMOA8" ? 1 : 6)); // in "count"
            ide.Run(() => doc.Editor.ActiveTextAreaControl.TextArea.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "添加到监视").PerformClick());
            TreeListView watch = Field<ZListTreeViewEx>(ide.Main._watchForm, "treeListView1").TreeListView;
            Func<string, ToolStripItem> watchItem = text => watch.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
            ListViewItem row = ide.Get(() => watch.Items.Cast<ListViewItem>().Single());
            Assert.Equal(new[] { "count", "00H" }, ide.Get(() => new[] { row.Text, row.SubItems[2].Text }));
            ide.Run(() => watchItem("十进制显示").PerformClick());
            int addr = Convert.ToInt32(ide.Get(() => row.SubItems[1].Text).TrimEnd('H'), 16);
            ide.Run(() => Field<EventHandler<EventArgsValueChanged>>(watch, "OnValueChanged")(watch, new EventArgsValueChanged(addr, 90, 1)));
            // the chip's register (PORTA, P0 for cc2) changes too
            int sfr = chip == "DEMOS8" ? 0xd0 : 5;
            ide.Run(() => new UsbCommand(1, 0xab, "test") { Dat = { [0] = (byte)sfr, [2] = 1, [4] = 3 } }.SendForAck());
            ide.Click("menuDebugStepIn");
            Assert.True(ide.WaitFor(() => row.SubItems[2].Text == "90"));
            ListView ram = (ListView)ide.Main._ramForm.Controls[0], sfrs = (ListView)ide.Main._sfrForm.Controls[0];
            Assert.True(ide.WaitFor(() => ram.Items.Cast<ListViewItem>().Single(r => r.Text == (addr & ~0xf).ToString("X4")).SubItems[1 + (addr & 0xf)].Text == "5A"));
            ListViewItem reg = ide.Get(() => sfrs.Items.Cast<ListViewItem>().Single(r => r.SubItems[1].Text == sfr.ToString("X4")));
            Assert.True(ide.WaitFor(() => reg.SubItems[2].Text == "03" && reg.SubItems[3].Text.StartsWith(chip == "DEMOS8" ? "P00=1 P01=1" : "?A0=1 ?A1=1 ?A2=0".Replace('?', chip == "DEMOA8" ? 'P' : 'R'))));
            ide.Run(() => watchItem("十六进制显示").PerformClick());
            Assert.Equal("5AH", ide.Get(() => row.SubItems[2].Text));
            ide.Run(() => { row.Selected = true; watchItem("删除").PerformClick(); });
            Assert.Empty(ide.Get(() => watch.Items.Cast<ListViewItem>().ToList()));
            Assert.Empty(ide.Messages);
        }
    }
}
