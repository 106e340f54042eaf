/*
 * Exercises the editor's jobs (undo and redo, clipboard, comment toggling, navigation history,
 * find and replace, colouring, folding, completion, font settings and the window menu) by calling
 * FormMain's Do* methods and private handlers through reflection inside an IdeSession. Helpers
 * write text to a fresh folder, open it through DocFormManager, read lines back and reach private
 * controls with Reflect.Field. Most checks run inside ide.Run so that they touch controls on the
 * UI thread. Actions that raise a modal box are posted with BeginInvoke after AnswerMessageBox, so
 * the test thread can wait with WaitFor. Editor lines and columns count from 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IDE;
using Xunit;
using static Tests.Reflect;
using ZGuiDoc;
using ZGuiDoc.Gui.CompletionWindow;

namespace Tests
{
    /// <summary>
    /// The editing and search jobs of the document windows, run through FormMain's Do* methods and
    /// handlers on C and asm files.
    /// </summary>
    public class EditingJobsTests
    {
        const string CText = "#include <stdio.h>\nint counter;\nvoid tick(void)\n{\n    counter++;\n    if (counter > 10)\n    {\n        counter = 0;\n    }\n}\n";
        const string AsmText = "; sample\n    org 0\nstart:\n    mov a, #1\n    jmp start\n";

        static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The file name's extension picks the editor's language, and a.c makes it C.
        /// </summary>
        static FormDocument Open(IdeSession ide, string text, string name = "a.c")
        {
            string path = Write(IdeSession.NewFolder(), name, text);
            return ide.Get(() => ide.Main.DocFormManager.ShowDocument(path));
        }

        static void Click(FormFind find, string button)
        {
            Field<Button>(find, button).PerformClick();
        }

        static string Line(FormDocument doc, int line)
        {
            return doc.Editor.Document.GetText(doc.Editor.Document.GetLineSegment(line));
        }

        static TextArea Area(FormDocument doc)
        {
            return doc.Editor.ActiveTextAreaControl.TextArea;
        }

        static List<string> Output(IdeSession ide)
        {
            // The output window's listBoxOutput is private; its items are read as strings.
            return Field<ListBox>(ide.Main._messageInfoFrom.FrmOutput, "listBoxOutput").Items.Cast<string>().ToList();
        }

        /// <summary>Each character goes its way through the message loop: pre-processing (menu mnemonics), then the control.</summary>
        static void Type(Control c, string text)
        {
            foreach (char ch in text)
            {
                // 0x0102 is WM_CHAR, one message per character, with the character as wParam.
                Message m = Message.Create(c.Handle, 0x0102, (IntPtr)ch, IntPtr.Zero);
                // PreProcessMessage returning true means the form consumed the key, for example as
                // a menu mnemonic; only otherwise is it delivered to the control's WndProc.
                if (!c.PreProcessMessage(ref m))
                {
                    Call(c, "WndProc", m);
                }
            }
        }

        [Fact]
        public void UndoAndRedoRevertAndRepeatAnEdit()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    doc.Editor.GotoLine(1, 0);
                    // typed keys: none may open a menu by its mnemonic letter
                    Type(Area(doc), "static ");
                    Assert.Equal("static int counter;", Line(doc, 1));
                    Assert.True(doc.NeedSave);
                    // the word and the blank after it are two steps
                    Call(ide.Main, "undoToolStripMenuItem_Click");
                    Call(ide.Main, "undoToolStripMenuItem_Click");
                    // The editor stores CRLF line ends, so they are turned back into "\n" before
                    // comparing with CText.
                    Assert.Equal(CText, doc.Editor.Text.Replace("\r\n", "\n"));
                    Call(ide.Main, "redoToolStripMenuItem_Click");
                    // Redo repeats only the first undone step, the word, so the blank stays gone.
                    Assert.Equal("staticint counter;", Line(doc, 1));
                });
            }
        }

        [Fact]
        public void CutCopyPasteDeleteAndSelectAllWorkOnTheActiveDocument()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    doc.Editor.SetSelection(1, 4, 1, 11);
                    ide.Main.DoCut();
                    Assert.Equal("int ;", Line(doc, 1));
                    Assert.Equal("counter", Clipboard.GetText());
                    // Column 5 of "void tick(void)" is just after "void ", so the paste gives
                    // "void countertick(void)".
                    doc.Editor.GotoLine(2, 5);
                    ide.Main.DoPaste();
                    Assert.Equal("void countertick(void)", Line(doc, 2));
                    doc.Editor.SetSelection(0, 0, 0, 8);
                    ide.Main.DoCopy();
                    Assert.Equal("#include", Clipboard.GetText());
                    // The copied "#include" is still selected, so DoDelete removes it and leaves "
                    // <stdio.h>".
                    ide.Main.DoDelete();
                    Assert.Equal(" <stdio.h>", Line(doc, 0));
                    ide.Main.DoSelectAll();
                    Assert.Equal(doc.Editor.Text, doc.Editor.GetSelectionText());
                });
            }
        }

        [Fact]
        public void CopyTakesTheDisassemblyViewWhileDisassemblyDebugging()
        {
            // IsDisassemblyDebuger is a public static field on IDE.Program, read through
            // reflection.
            FieldInfo disasm = typeof(FormMain).Assembly.GetType("IDE.Program").GetField("IsDisassemblyDebuger");
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                try
                {
                    ide.Run(() =>
                    {
                        TextEditor view = ide.Main._disassemblyForm.Editor;
                        view.Text = "0000  MOV A,#01\n0001  JMP 0000\n";
                        view.SetSelection(1, 6, 1, 14);
                        doc.Editor.SetSelection(1, 0, 1, 3);
                        // Set after both selections exist, so DoCopy has to choose the disassembly
                        // view over the document's own selection.
                        disasm.SetValue(null, true);
                        ide.Main.DoCopy();
                        Assert.Equal("JMP 0000", Clipboard.GetText());
                    });
                }
                finally
                {
                    // The field is static and outlives the session, so it is reset in finally.
                    disasm.SetValue(null, false);
                }
            }
        }

        [Fact]
        public void PasteGoesIntoTheToolbarFindBoxWhenItHasTheFocus()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    ToolStripTextBox box = Field<ToolStripTextBox>(ide.Main, "toolStripTextBoxFind");
                    // A box laid out too narrow would make the focus and paste steps below
                    // meaningless.
                    Assert.True(box.Width >= 100, "the find box is laid out " + box.Width + " wide");
                    Clipboard.SetText("tick");
                    box.Focus();
                    // With the box focused, DoPaste fills the box and the document is left as it
                    // was.
                    ide.Main.DoPaste();
                    Assert.Equal("tick", box.Text);
                    Assert.Equal(CText, doc.Editor.Text.Replace("\r\n", "\n"));
                });
            }
        }

        [Fact]
        public void CommentButtonsUseEachLanguagesCommentMark()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument c = Open(ide, CText);
                ide.Run(() =>
                {
                    c.Editor.SetSelection(4, 0, 6, 0);
                    Call(ide.Main, "toolStripButtonComments_Click_1");
                    Assert.Equal("//    counter++;", Line(c, 4));
                    Assert.Equal("//    if (counter > 10)", Line(c, 5));
                    Assert.Equal("    {", Line(c, 6));
                    c.Editor.SetSelection(4, 0, 5, 3);
                    Call(ide.Main, "toolStripButtonUncomments_Click_1");
                    Assert.Equal(CText, c.Editor.Text.Replace("\r\n", "\n"));
                });
                FormDocument asm = Open(ide, AsmText, "b.asm");
                ide.Run(() =>
                {
                    // With no selection, only the caret's line is commented, using asm's ";".
                    asm.Editor.GotoLine(3, 2);
                    Call(ide.Main, "toolStripButtonComments_Click_1");
                    Assert.Equal(";    mov a, #1", Line(asm, 3));
                    Call(ide.Main, "toolStripButtonUncomments_Click_1");
                    Assert.Equal("    mov a, #1", Line(asm, 3));
                });
            }
        }

        [Fact]
        public void BackwardAndForwardReturnToTheVisitedPositions()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    doc.JumoTo(4, 0);
                    doc.JumoTo(7, 0);
                    Call(ide.Main, "toolStripButtonNvgBackward_Click");
                    Assert.Equal(4, doc.Editor.GetCurLineNum());
                    Call(ide.Main, "toolStripButtonNvgForward_Click");
                    Assert.Equal(7, doc.Editor.GetCurLineNum());
                });
            }
        }

        [Fact]
        public void FindDialogFindsTheNextHitOfTheSelectedText()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    // The selected "counter" seeds the dialog's find box.
                    doc.Editor.SetSelection(1, 4, 1, 11);
                    ide.Main.DoFind();
                    Assert.True(ide.Main.FindWindow.Visible);
                    Assert.Equal("counter", Field<TextBox>(ide.Main.FindWindow, "textFind").Text);
                    Click(ide.Main.FindWindow, "buttonFindNext");
                    Assert.Equal(4, doc.Editor.GetCurLineNum());
                    Assert.Equal("counter", doc.Editor.GetSelectionText());
                });
            }
        }

        [Fact]
        public void ToolbarBoxFindsNextAndPreviousAndOpensTheDialog()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText + "while (n--) ;\n");
                ide.Run(() =>
                {
                    Field<ToolStripTextBox>(ide.Main, "toolStripTextBoxFind").Text = "counter";
                    Call(ide.Main, "toolStripButtonNext_Click");
                    Call(ide.Main, "toolStripButtonNext_Click");
                    Assert.Equal(4, doc.Editor.GetCurLineNum());
                    Call(ide.Main, "toolStripButtonFoundPrev_Click");
                    Assert.Equal(1, doc.Editor.GetCurLineNum());
                    Assert.Equal("counter", doc.Editor.GetSelectionText());
                    Call(ide.Main, "toolStripButtonFind_Click");
                    Assert.True(ide.Main.FindWindow.Visible);
                    Assert.Equal("counter", Field<TextBox>(ide.Main.FindWindow, "textFind").Text);
                    // the text is found literally, not as a pattern
                    Field<ToolStripTextBox>(ide.Main, "toolStripTextBoxFind").Text = "(n--)";
                    Call(ide.Main, "toolStripButtonNext_Click");
                    Assert.Equal(10, doc.Editor.GetCurLineNum());
                    Assert.Equal("(n--)", doc.Editor.GetSelectionText());
                });
            }
        }

        [Fact]
        public void FindAllListsTheHitsInTheOutputWindowAndADoubleClickJumps()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    doc.Editor.SetSelection(1, 4, 1, 11);
                    ide.Main.DoFind();
                    Click(ide.Main.FindWindow, "buttonFindAll");
                    List<string> lines = Output(ide);
                    Assert.Equal(6, lines.Count);
                    Assert.Equal(doc.FilePath + "(8): counter = 0;", lines[4]);
                    ListBox list = Field<ListBox>(ide.Main._messageInfoFrom.FrmOutput, "listBoxOutput");
                    list.SelectedIndex = 4;
                    Call(ide.Main._messageInfoFrom.FrmOutput, "ListBoxOutput_DoubleClick");
                    Assert.Equal(7, doc.Editor.GetCurLineNum());
                });
            }
        }

        [Fact]
        public void ReplaceAndReplaceAllChangeTheCurrentDocument()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                FormFind find = ide.Main.FindWindow;
                ide.Run(() =>
                {
                    doc.Editor.SetSelection(1, 4, 1, 11);
                    ide.Main.DoReplace();
                    Field<TextBox>(find, "textFind").Text = "counter";
                    Field<TextBox>(find, "textReplace").Text = "cnt";
                    Click(find, "buttonReplace");
                    Assert.Equal("int cnt;", Line(doc, 1));
                    Assert.Equal(4, doc.Editor.GetCurLineNum());
                });
                // The answer is set before the click is posted, so the count message box is closed
                // as soon as it appears.
                ide.AnswerMessageBox(DialogResult.OK);
                // Posted with BeginInvoke so the modal box runs on the UI thread while this thread
                // waits.
                ide.Main.BeginInvoke(new MethodInvoker(() => Click(find, "buttonReplaceAll")));
                Assert.True(ide.WaitFor(() => !doc.Editor.Text.Contains("counter")));
                Assert.True(ide.WaitFor(() => ide.Messages.Count > 0));
                Assert.Contains("3", ide.Messages[0]);
                Assert.Equal("        cnt = 0;", ide.Get(() => Line(doc, 7)));
            }
        }

        [Fact]
        public void FindAndReplaceAllCoverEveryProjectFile()
        {
            using (IdeSession ide = new IdeSession())
            {
                string dir = IdeSession.NewFolder();
                string a = Write(dir, "a.c", CText), c = Write(dir, "c.c", "extern int counter;\n"), s = Write(dir, "b.asm", AsmText);
                FormFind find = ide.Main.FindWindow;
                ide.Run(() =>
                {
                    // The project is built in memory, with its path beside a.c and its disk
                    // directory set to the folder, and then the three files are added.
                    Project prj = new Project();
                    prj.OwnerManager = ide.Main.PrjManager;
                    prj.ProjectPath = Path.ChangeExtension(a, Project.PRJ_EXT);
                    prj.CurFileManager.DiskDirectory = dir;
                    ide.Main.PrjManager.AddProject(prj);
                    foreach (string f in new[] { a, c, s })
                    {
                        ide.Main.PrjManager.AddFile(prj, f);
                    }
                    ide.Main.DocFormManager.ShowDocument(a).Editor.GotoLine(7, 0);
                    ide.Main.DoFind();
                    Field<TextBox>(find, "textFind").Text = "counter";
                    // Look-in entry 1 widens the search to the project's files.
                    Field<ComboBox>(find, "comboLookIn").SelectedIndex = 1;
                    Click(find, "buttonFindNext");
                    Click(find, "buttonFindNext");
                    Assert.Equal(c, ide.Main.ActivateDocumentForm.FilePath);
                    Assert.Equal(0, ide.Main.ActivateDocumentForm.Editor.GetCurLineNum());
                    Click(find, "buttonFindAll");
                    // a.c's four hits fill indexes 1 to 4, so c.c's hit comes at index 5.
                    Assert.Equal(c + "(1): extern int counter;", Output(ide)[5]);
                    ide.Main.DoReplace();
                    Field<TextBox>(find, "textReplace").Text = "cnt";
                });
                ide.AnswerMessageBox(DialogResult.OK);
                ide.Main.BeginInvoke(new MethodInvoker(() => Click(find, "buttonReplaceAll")));
                Assert.True(ide.WaitFor(() => ide.Messages.Count > 0));
                // Five replacements: four in a.c and one in c.c, while b.asm has none.
                Assert.Contains("5", ide.Messages[0]);
                ide.Run(() =>
                {
                    Assert.Equal("extern int cnt;", Line(ide.Main.DocFormManager.FindDocumentForm(c), 0));
                    Assert.DoesNotContain("counter", ide.Main.DocFormManager.FindDocumentForm(a).Editor.Text);
                });
            }
        }

        [Fact]
        public void AnEmptySearchTextFindsNothing()
        {
            // The Searcher is called directly, without any window: an empty search text returns
            // false and counts no matches.
            Searcher searcher = new Searcher { ContentString = CText };
            SearchParam p = new SearchParam { FindWhatString = "" };
            Assert.False(searcher.SearchNextInFile("a.c", p, 0, 0, null));
            searcher.SearchAllInFile("a.c", p, null);
            Assert.Equal(0, searcher.MatchedCount);
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    ide.Main.DoReplace();
                    Field<TextBox>(ide.Main.FindWindow, "textFind").Text = "";
                    // None of the buttons, and not the toolbar Next either, may output, select,
                    // change text or raise a message box for an empty search.
                    foreach (string b in new[] { "buttonFindNext", "buttonFindAll", "buttonReplace", "buttonReplaceAll" })
                    {
                        Click(ide.Main.FindWindow, b);
                    }
                    Call(ide.Main, "toolStripButtonNext_Click");
                    Assert.Empty(Output(ide));
                    Assert.False(Area(doc).SelectionManager.HasSomethingSelected);
                    Assert.Equal(CText, doc.Editor.Text.Replace("\r\n", "\n"));
                });
                Assert.Empty(ide.Messages);
            }
        }

        /// <summary>Counts the pixels of the text area that are of the colour's hue (text is drawn smoothed).</summary>
        static int Pixels(TextArea area, Color color)
        {
            using (Bitmap b = new Bitmap(area.Width, area.Height))
            {
                area.DrawToBitmap(b, new Rectangle(0, 0, area.Width, area.Height));
                int n = 0;
                for (int x = 0; x < b.Width; x++)
                {
                    for (int y = 0; y < b.Height; y++)
                    {
                        Color p = b.GetPixel(x, y);
                        // Only pixels with saturation above 0.25 count, since grey, black and
                        // white have no meaningful hue; the hue must be within 10 degrees, for
                        // example 240 for blue.
                        n += p.GetSaturation() > 0.25 && Math.Abs(p.GetHue() - color.GetHue()) < 10 ? 1 : 0;
                    }
                }
                return n;
            }
        }

        [Fact]
        public void CAndAsmAreColouredWithLineNumbersAndIconBar()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument c = Open(ide, CText + "/* note */\n");
                FormDocument asm = Open(ide, AsmText, "b.asm");
                FormDocument txt = Open(ide, CText, "a.txt");
                ide.Run(() =>
                {
                    foreach (FormDocument d in new[] { c, asm })
                    {
                        Assert.True(Pixels(Area(d), Color.Blue) > 20, "keywords are blue in " + d.FilePath);
                        Assert.True(Pixels(Area(d), Color.Green) > 20, "comments are green in " + d.FilePath);
                    }
                    // A .txt file is not coloured, so no blue keyword pixels appear.
                    Assert.Equal(0, Pixels(Area(txt), Color.Blue));
                    Assert.True(Pixels(Area(c), Color.Teal) > 10, "line numbers are drawn");
                    Assert.True(Area(c).IconBarMargin.Size.Width > 0);
                    // The text starts to the right of the icon bar.
                    Assert.True(Area(c).TextView.DrawingPosition.X > Area(c).IconBarMargin.Size.Width);
                });
            }
        }

        [Fact]
        public void AClickInTheFoldMarginFoldsACBlock()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    TextArea area = Area(doc);
                    Assert.IsType<ClangFoldingStrategy>(doc.Editor.Document.FoldingManager.FoldingStrategy);
                    int h = area.TextView.FontHeight;
                    Assert.Equal(4, area.TextView.GetLogicalPosition(0, 4 * h + 1).Line);
                    Call(area, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, area.TextView.DrawingPosition.X - 4, 3 * h + h / 2, 0));
                    Assert.Equal(10, area.TextView.GetLogicalPosition(0, 4 * h + 1).Line);
                });
            }
        }

        [Fact]
        public void CompletionListsTheIdentifiersOfTheDocumentAndInsertsTheChosenOne()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    TextArea area = Area(doc);
                    doc.Editor.GotoLine(10, 0);
                    doc.Editor.DoInsert("long total;\n");
                    Call(area, "OnKeyPress", new KeyPressEventArgs('.'));
                    CodeCompletionWindow list = area.Controls.OfType<CodeCompletionWindow>().Single();
                    // The document's words in sorted order, each once, including "h" and "stdio"
                    // from the include line and "long" and "total" from the added line.
                    Assert.Equal(new[] { "counter", "h", "if", "include", "int", "long", "stdio", "tick", "total", "void" },
                        list.Items.Cast<ICompletionData>().Select(d => d.Text));
                    Call(area, "OnKeyDown", new KeyEventArgs(Keys.Down));
                    Call(area, "OnKeyDown", new KeyEventArgs(Keys.Down));
                    Call(area, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    // The expected ".h" shows that two Down keys end on the list's second entry;
                    // Enter inserts it after the dot and closes the window.
                    Assert.Equal(".h", Line(doc, 11));
                    Assert.Empty(area.Controls.OfType<CodeCompletionWindow>());
                });
            }
        }

        [Fact]
        public void TheFontChosenInTheSettingsReachesOpenAndNewEditors()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                Font font = new Font(FontFamily.GenericMonospace, 15f);
                // The settings dialog is answered with a 15-point font.
                ide.Answer<FormAppSettings>(f => { f.SelectedFont = font; f.DialogResult = DialogResult.OK; });
                // DoAppSettings shows a modal dialog, so it is posted to the UI thread rather than
                // run with ide.Run.
                ide.Main.BeginInvoke(new MethodInvoker(ide.Main.DoAppSettings));
                Assert.True(ide.WaitFor(() => doc.Editor.Font.Size == 15f));
                ide.Run(() =>
                {
                    Call(ide.Main, "menuWindowNewWindow_Click");
                    // A window opened after the change uses the new font too.
                    Assert.Equal(15f, ide.Main.ActivateDocumentForm.Editor.Font.Size);
                });
            }
        }

        [Fact]
        public void WindowMenuOpensANewWindowAndClosesThemAll()
        {
            using (IdeSession ide = new IdeSession())
            {
                FormDocument doc = Open(ide, CText);
                ide.Run(() =>
                {
                    Call(ide.Main, "menuWindowNewWindow_Click");
                    // The new window is a second view of the same document, with a title starting
                    // "Text - ".
                    Assert.StartsWith("Text - ", ide.Main.ActivateDocumentForm.Text);
                    Assert.Equal(2, ide.Main.MdiChildren.Length);
                    // The insert gives the document unsaved changes, so closing all windows raises
                    // a prompt.
                    doc.Editor.DoInsert("x");
                });
                ide.AnswerMessageBox(DialogResult.No);
                ide.Main.BeginInvoke(new MethodInvoker(() => Call(ide.Main, "menuWindowCloseAllWindow_Click")));
                Assert.True(ide.WaitFor(() => ide.Main.MdiChildren.Length == 0));
                Assert.Null(ide.Get(() => ide.Main.ActivateDocumentForm));
                // Only one prompt is raised, though two windows of the document close.
                Assert.Single(ide.Messages);
            }
        }
    }
}
