/*
 * Drives FormMain's debug start and exit, download, device-info and read-code handlers by
 * reflection, against a debugger reached through UsbHID, and checks both the IDE's state and what
 * the device reports. Most tests write a one-file project with Open and build it first, because
 * debugging and download work from the built .ccs file. Reply sends raw UsbCommand packets to the
 * device directly, outside the IDE, to seed target memory before a session or to read results back
 * after one. The xUnit collection "UsbDevice" keeps these tests from running in parallel with
 * other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DebugService;
using IDE;
using IDE.Src.GUIs;
using Xunit;
using ZGuiLib;
using static Tests.Reflect;

namespace Tests
{
    /// <summary>
    /// Debug start and exit, download, device info and read code, through FormMain's handlers on
    /// the USB debugger stand-in (libUsbHid.so beside DebugService.dll).
    /// </summary>
    [Collection("UsbDevice")]
    public class DebugStartTests
    {
        const string Asm = "count ds 1\nmain:\n    nop\n    movia 5\nloop:\n    call sub\n    goto loop\nsub:\n    nop\n    ret\nend\n";
        /// <summary>
        /// A C program whose int count is the variable the theory watches; an int spans two bytes,
        /// which is why its watch value is 5A5AH and not the asm program's 5AH.
        /// </summary>
        const string C = "int count;\nvoid main()\n{\n    count = 1;\n    while (1)\n    {\n        count++;\n    }\n}\n";

        // a project of the chip with one source file; built, as the Build menu does, when asked
        static Project Open(IdeSession ide, string chip, string file, string source, bool build)
        {
            Directory.CreateDirectory(Path.Combine(IdeSession.Dir, "C", "include")); // made by the IDE's build, not copied with the files
            // A fresh folder per project keeps each test's files and build output apart.
            string dir = IdeSession.NewFolder(), path = Path.Combine(dir, "demo.hsprj2");
            File.WriteAllText(Path.Combine(dir, file), source);
            // The project names the chip, has no config values, builds into /bin, and lists the
            // one source file as a path that starts at the project folder.
            File.WriteAllText(path, "<project><chip>" + chip + "</chip><ver>2</ver><config-values count=\"0\"></config-values><type>ccs</type>"
                + "<output-dir>/bin</output-dir><folder><file>/" + file + "</file></folder></project>");
            // Opened on the UI thread so the project manager and its windows see the project.
            Project prj = ide.Get(() => ide.Main.PrjManager.OpenProject(path));
            if (build)
            {
                // The build finishes asynchronously, so the handler returning says nothing yet
                // about its output.
                ide.Run(() => Call(ide.Main, "compileToolStripMenuItem_Click"));
                // Done means the .ccs exists beside the project and Build is enabled again;
                // WaitFor gives false on timeout, which fails the test.
                Assert.True(ide.WaitFor(() => File.Exists(Path.ChangeExtension(path, ".ccs")) && ide.Item("menuBuildBuild").Enabled));
            }
            return prj;
        }

        // the text the handler shows in its message form
        static string Shown(IdeSession ide, string handler)
        {
            string text = null;
            // The answer is registered before the handler runs, so the modal FormMsg is read and
            // closed with OK instead of blocking Run.
            ide.Answer<FormMsg>(f => { text = f.MessageString; f.DialogResult = DialogResult.OK; });
            ide.Run(() => Call(ide.Main, handler));
            // The text must come through FormMsg; any message box would land in ide.Messages.
            Assert.Empty(ide.Messages);
            return text;
        }

        // run arrows as "file:line" of the open documents and "dis:line" of the disassembly view (lines from 0)
        static string Arrows(IdeSession ide)
        {
            return ide.Get(() => string.Join(" ", ide.Main.MdiChildren.OfType<FormDocument>()
                .Select(d => new { n = Path.GetFileName(d.FilePath), d.Editor })
                .Concat(new[] { new { n = "dis", ide.Main._disassemblyForm.Editor } })
                .SelectMany(d => d.Editor.Document.BookmarkManager.Marks.OfType<ArrowBookmark>().Select(m => d.n + ":" + m.LineNumber))));
        }

        // a column of the first row of the window's list
        static string FirstValue(Control window, int column)
        {
            // Looks at the window's controls and one level of their children, and takes the first
            // ListView; First throws if there is none.
            ListView list = window.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<ListView>().First();
            // An empty list gives "", so a WaitFor poll just keeps waiting until rows appear.
            return list.Items.Count > 0 ? list.Items[0].SubItems[column].Text : "";
        }

        /// <summary>
        /// Sends command id with dat copied into the packet from index 0, and returns the buffer
        /// the reply is read into.
        /// </summary>
        static byte[] Reply(int id, params byte[] dat)
        {
            UsbCommand cmd = new UsbCommand(1, (byte)id, "");
            dat.CopyTo(cmd.Dat, 0);
            // For 0xb1 the reply comes as a data stream, collected with StartRevData and
            // GetRevData into UsbHID.ReadBuf.
            if (id == 0xb1)
            {
                cmd.Send(false);
                UsbHID.StartRevData();
                UsbHID.GetRevData();
                return UsbHID.ReadBuf;
            }
            // Every other id reads its reply into cmd.ReadBuf, then sends a second command of type
            // 2, id 1 with "OK".
            cmd.SendForData();
            new UsbCommand(2, 1, "OK").Send(false);
            return cmd.ReadBuf;
        }

        /// <summary>
        /// Each row gives chip, file, source, the expected arrows after start, and the expected
        /// watch value of count; DEMOS8 shows its arrow only in the disassembly view.
        /// </summary>
        [Theory]
        [InlineData("DEMOA8", "main.asm", Asm, "main.asm:2", "5AH")]
        [InlineData("DEMOP8", "main.c", C, "main.c:3 dis:1", "5A5AH")]
        [InlineData("DEMOS8", "main.c", C, "dis:0", "5A5AH")]
        public void StartDebugShowsTheResetLineAndValuesAndExitEndsIt(string chip, string file, string source, string arrows, string watch)
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, chip, file, source, true);
                // The device has to be opened before Reply can send anything.
                UsbHID.UsbInit(DebugDevice.PID, DebugDevice.VID);
                Reply(0xab, 0, 0, 0, 1, 0x5A); // the target's RAM 0000-00FF holds 5A

                ide.Run(() => Call(ide.Main, "startDebugToolStripMenuItem_Click"));
                Assert.Empty(ide.Messages);
                Assert.True(ide.Get(() => ide.Main.Debuger.Debugging && ide.Item("menuDebugExitDebug").Enabled));
                // The actuator's CmdAckNG record is expected to carry the CMD_ID_ACK_NG id after a
                // clean start.
                Assert.Equal(Commands.CMD_ID_ACK_NG, ide.Get(() => ide.Main.Debuger.DebugerActuator.CmdAckNG.CmdID));
                Assert.Equal(arrows, Arrows(ide));
                ide.Run(() => ide.Main._watchForm.AddToWatch(Path.Combine(Path.GetDirectoryName(prj.ProjectPath), file), 4, "count"));
                // Polls for up to 5 until the SFR list's column 2, the RAM list's column 1 and the
                // watch list's column 2 show the seeded 5A bytes.
                Assert.True(ide.WaitFor(() => FirstValue(ide.Main._sfrForm, 2) == "5A" && FirstValue(ide.Main._ramForm, 1) == "5A"
                    && FirstValue(ide.Main._watchForm, 2) == watch, 5));

                ide.Run(() => Call(ide.Main, "exitDebugToolStripMenuItem_Click"));
                Assert.False(ide.Get(() => ide.Main.Debuger.Debugging || ide.Item("menuDebugExitDebug").Enabled));
                // Exit removes every arrow, in the documents and in the disassembly view.
                Assert.Equal("", Arrows(ide));
            }
        }

        [Fact]
        public void StartDebugOnADeviceTheChipDoesNotListGivesAMessageAndNoSession()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, "DEMOA8", "main.asm", Asm, false);
                // The chip's first debugger now lists a device of type 2, so the connected device
                // no longer matches it.
                prj.CurChip.DebugerInfoList[0].DebugDeviceList[0].Type = 2;
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Run(() => Call(ide.Main, "startDebugToolStripMenuItem_Click"));
                Assert.Contains("DEMOA8", ide.Messages.Single());
                // Debuger may be null here because no session was ever created.
                Assert.True(ide.Get(() => (ide.Main.Debuger == null || !ide.Main.Debuger.Debugging) && ide.Item("menuDebugStartDebug").Enabled));
                Assert.Null(ide.Get(() => prj.CurChip.GetDebuger("asm", 1, 1))); // the stand-in's type and version
            }
        }

        [Fact]
        public void AnArrayDeletedFromTheWatchWhileExpandedCanBeWatchedAgain()
        {
            using (IdeSession ide = new IdeSession())
            {
                // buf is declared before the C program so it can be watched as an expandable
                // array.
                Project prj = Open(ide, "DEMOP8", "main.c", "char buf[4];\n" + C, true);
                string file = Path.Combine(Path.GetDirectoryName(prj.ProjectPath), "main.c");
                ide.Run(() => Call(ide.Main, "startDebugToolStripMenuItem_Click"));
                // treeListView1 is private, so it is reached through Reflect.Field.
                TreeListView watch = Field<ZListTreeViewEx>(ide.Main._watchForm, "treeListView1").TreeListView;
                Func<string> rows = () => ide.Get(() => string.Join(" ", watch.Items.Cast<ListViewItem>().Select(r => r.Text)));
                ide.Run(() => ide.Main._watchForm.AddToWatch(file, 5, "buf"));
                // Toggle expands the root row into one row per element of buf[4].
                ide.Run(() => Call(watch.Items[0], "Toggle"));
                Assert.Equal("buf buf[0] buf[1] buf[2] buf[3]", rows());
                // Deleting the selected root has to remove its expanded element rows too, or
                // rows() would not be empty.
                ide.Run(() => { watch.Items[0].Selected = true; watch.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "删除").PerformClick(); });
                Assert.Equal("", rows());
                ide.Run(() => ide.Main._watchForm.AddToWatch(file, 5, "buf"));
                // Adding buf again shows only the collapsed root, with no element rows left over
                // from the deleted entry.
                Assert.Equal("buf", rows());
                Assert.Empty(ide.Messages);
                ide.Run(() => Call(ide.Main, "exitDebugToolStripMenuItem_Click"));
            }
        }

        [Fact]
        public void FirmwareEntriesAreFoundByTheIdThatGetIdReads()
        {
            // The firmware manager reads its entries from this file under IdeSession.Dir.
            string config = Path.Combine(IdeSession.Dir, "firmware", "update_config.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, "<configs><file chip-name=\"DEMOA8\" type=\"fpga\" id=\"1a\" version=\"2.1\" addr=\"8000\"/></configs>");
            try
            {
                IDE.Src.FirmewareManager firmware = new IDE.Src.FirmewareManager();
                int id = (int)firmware.GetID("DEMOA8", "fpga");
                // The id from GetID leads back to the same entry: addr "8000" is read as hex,
                // giving 0x8000u (32768) as a uint.
                Assert.Equal(new object[] { "DEMOA8", "2.1", 0x8000u }, new object[] { firmware.GetNameByID(id, "fpga"), firmware.GetVersionString(id, "fpga", ""), firmware.GetAddr(id, "fpga") });
            }
            finally
            {
                // Removed in finally so later tests do not see this entry.
                File.Delete(config);
            }
        }

        [Fact]
        public void DownloadWritesTheBuiltCodeAndRunsTheTarget()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, "DEMOA8", "main.asm", Asm, true);
                // The old value is kept so the finally block can restore it even if the download
                // handler throws.
                string check = AppSettingsLoader.GetProperty("download-checkdata");
                AppSettingsLoader.SetProperty("download-checkdata", "true"); // the device's CRCs of code and config are checked too
                try
                {
                    ide.Run(() => Call(ide.Main, "toolStripButtonDownload_Click"));
                }
                finally
                {
                    AppSettingsLoader.SetProperty("download-checkdata", check);
                }
                Assert.Empty(ide.Messages);
                // Item2 of GetCode holds the built code words that the device is expected to hold
                // after download.
                uint[] code = CcsFile.GetCode(Path.ChangeExtension(prj.ProjectPath, ".ccs"), 1024).Item2;
                // Reads 4 words back from address 0.
                byte[] read = Reply(0xb1, 0, 0, 0, 0, 4);
                // Word i is little-endian at bytes 5+2i and 6+2i, so word 1 is read[7] | read[8]
                // << 8.
                Assert.Equal(code.Take(4), Enumerable.Range(0, 4).Select(i => (uint)(read[5 + 2 * i] | read[6 + 2 * i] << 8)));
                Assert.Equal(0, Reply(0xa7)[5]); // running
            }
        }

        [Fact]
        public void ReadDeviceInfoShowsTheDeviceAndSimulatorVersions()
        {
            using (IdeSession ide = new IdeSession())
            {
                // Device info needs no project or build.
                string text = Shown(ide, "readDeviceInfoToolStripMenuItem_Click");
                Assert.Contains("UsbHid stand-in 1.0", text);
                Assert.Contains("5354414E44494E3030303031", text); // serial "STANDIN00001" as hex
                Assert.Contains("Simulator stand-in 1.0", text);
                Assert.Contains("SIM-STANDIN-000000000000000001", text);
            }
        }

        [Fact]
        public void ReadCodeShowsTheCodeOnTheDevice()
        {
            using (IdeSession ide = new IdeSession())
            {
                Project prj = Open(ide, "DEMOA8", "main.asm", Asm, true);
                ide.Run(() => Call(ide.Main, "toolStripButtonDownload_Click"));
                uint[] code = CcsFile.GetCode(Path.ChangeExtension(prj.ProjectPath, ".ccs"), 1024).Item2;
                string text = Shown(ide, "readCodeMenuItem_Click");
                // The first dump line is "0000:" followed by 16 entries " [j]xxxx": j is one hex
                // digit, so entry 10 is " [A]", and the word is 4 lowercase hex digits.
                Assert.Contains("0000:" + string.Concat(Enumerable.Range(0, 16).Select(j => string.Format(" [{0:X1}]{1:x4}", j, code[j]))), text);
            }
        }
    }
}
