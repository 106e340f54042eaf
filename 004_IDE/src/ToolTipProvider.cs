using DebugSymbols;
using ZGuiDoc;
namespace IDE
{
	internal class ToolTipProvider
	{
		private FormDocument docForm;
		private TextEditor editor;
		private ToolTipProvider(FormDocument docForm, TextEditor editor)
		{
			this.docForm = docForm;
			this.editor = editor;
		}
		public static void Attach(FormDocument docForm, TextEditor editor)
		{
			ToolTipProvider toolTipProvider = new ToolTipProvider(docForm, editor);
			editor.ActiveTextAreaControl.TextArea.ToolTipRequest += new ToolTipRequestEventHandler(toolTipProvider.OnToolTipRequest);
		}
		/// <summary>
		/// While a debug session runs, the variable under the mouse is looked up as "add to watch"
		/// does, and the tip shows its type, name and address; otherwise there is no tip.
		/// </summary>
		private void OnToolTipRequest(object sender, ToolTipRequestEventArgs e)
		{
			FormMain main = docForm.FormManager.MainWindow;
			if (e.InDocument && !e.ToolTipShown && main.Debuger != null && main.Debuger.Debugging)
			{
				string word = docForm.GetWordAt(e.LogicalPosition);
				Symbol variable = word.Length == 0 ? null
					: main.Debuger.Symbols.GetVariableByName(docForm.FilePath, e.LogicalPosition.Line + 1, "_" + word);
				if (variable != null)
				{
					int addr = 0;
					int.TryParse(variable.Addrress, out addr);
					e.ShowToolTip(string.Format("{0} {1}  {2:X2}H", main._watchForm.GetTypeString(variable.SymType), word, addr));
				}
			}
		}
	}
}
