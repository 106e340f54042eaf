using System.Text;
using System.Windows.Forms;
using DebugService;

namespace IDE
{
    /// <summary>
    /// Read-only disassembly of the debugged program, with the run arrow at the PC. Breakpoints
    /// are set in its icon bar like in any editor.
    /// </summary>
    public class FormDisassembly : Form
    {
        private AbstractDebuger _debuger;

        public TextEditor Editor { get; private set; }

        public FormDisassembly(FormMain main)
        {
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormDisassembly";
            this.Text = "反汇编";
            Editor = new TextEditor();
            Editor.Dock = DockStyle.Fill;
            Editor.ReadOnly = true;
            this.Controls.Add(Editor);
        }

        public void OnNewDebuger(AbstractDebuger d)
        {
            _debuger = d;
            d.OnDebugStart += Debuger_OnDebugStart;
            d.OnUpdatePcValue += Debuger_OnUpdatePcValue;
            d.OnDebugExit += delegate { this.RunOnUi(Editor.ClearRunMark); };
        }

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            // Chips without a disassembler (asm) give null: the view stays empty.
            StringBuilder code = _debuger.DebugProject.CurChip.GetDisassemblyCode();
            this.RunOnUi(delegate { Editor.Text = code != null ? code.ToString() : ""; });
        }

        /// <summary>
        /// The disassembly engine reports its own 1-based listing line without a file; a stop
        /// reported by the source-level engine is mapped through the disassembly engine's PC table.
        /// </summary>
        private void Debuger_OnUpdatePcValue(object sender, DebugUpdateValueEventArgs e)
        {
            int line = -1;
            if (e.FilePath == null)
            {
                line = e.Line;
            }
            else if (_debuger.DisassemblyDebuger != null)
            {
                line = _debuger.DisassemblyDebuger.GetPCLineNum(e.PCValue);
            }
            this.RunOnUi(delegate
            {
                if (line > 0 && line <= Editor.Document.TotalNumberOfLines)
                {
                    Editor.RunTo(line - 1);
                }
            });
        }
    }
}
