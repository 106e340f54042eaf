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
		/// The tooltip text is fixed test text followed by the mouse position.
		/// </summary>
		private void OnToolTipRequest(object sender, ToolTipRequestEventArgs e)
		{
			if (e.InDocument && !e.ToolTipShown)
			{
				TextArea textArea = this.editor.ActiveTextAreaControl.TextArea;
				e.ShowToolTip("this is test tooltip text" + e.MousePosition);
			}
		}
	}
}
