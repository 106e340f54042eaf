/*
 * Completion entry that passes a display text and an image index to the library's default
 * completion data.
 */
using ZGuiDoc;
using ZGuiDoc.Gui.CompletionWindow;

namespace IDE
{
    public class CodeCompletionData : DefaultCompletionData, ICompletionData
    {
        public CodeCompletionData(string text, string description, int imageIndex)
            : base(text, null, imageIndex)
        {
        }
    }
}
