using ZGuiDoc;

using System.Windows.Forms;
using ZGuiDoc.Document;
using ZGuiDoc.Gui.CompletionWindow;

namespace IDE
{
    /// <summary>
    /// Supplies the editor's completion entries, their images from the document form, and the key
    /// handling for the completion window.
    /// </summary>
    class CodeCompletionProvider : ICompletionDataProvider
    {
        FormDocument docForm;
        public CodeCompletionProvider(FormDocument docForm)
        {
            this.docForm = docForm;
        }
        public ImageList ImageList
        {
            get { return docForm.CodeCompletionWindowImageList; }
        }

        public string PreSelection
        {
            get
            {
                return null;
            }
        }

        public int DefaultIndex
        {
            get
            {
                return -1;
            }
        }

        public CompletionDataProviderKeyResult ProcessKey(char key)
        {
            // Letters, digits and underscore keep the list open for further typing. Any other key,
            // including space and punctuation, inserts the selected item.
            if (char.IsLetterOrDigit(key) || key == '_')
            {
                return CompletionDataProviderKeyResult.NormalKey;
            }
            else
            {
                // key triggers insertion of selected items
                return CompletionDataProviderKeyResult.InsertionKey;
            }
        }

        /// <remarks>
        /// Called when entry should be inserted. Forward to the insertion action of the completion data.
        /// </remarks>
        public bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key)
        {
            // The caret is moved to the insertion offset first, because the entry's own insert
            // action works at the caret.
            textArea.Caret.Position = textArea.Document.OffsetToPosition(insertionOffset);
            return data.InsertAction(textArea, key);
        }

        public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
        {
            ICompletionData[] resultList = new ICompletionData[]{
                new DefaultCompletionData("Text0", "Description0", 1), 
                new DefaultCompletionData("Text1", "Description1", 1), 
                new DefaultCompletionData("Text2", "Description2", 1), 
                new DefaultCompletionData("Text3", "Description3", 1), 
                new DefaultCompletionData("Text4", "Description4", 1), 
                new DefaultCompletionData("Text5", "Description5", 1), 
                new DefaultCompletionData("Text6", "Description6", 1), 
                new DefaultCompletionData("Text7", "Description7", 1), 
                new DefaultCompletionData("Text8", "Description8", 1), 
                new DefaultCompletionData("Text9", "Description9", 1), 
                new DefaultCompletionData("Text0", "Description10", 1), 
                new DefaultCompletionData("Text1", "Description11", 1), 
                new DefaultCompletionData("Text2", "Description12", 1), 
                new DefaultCompletionData("Text3", "Description13", 1), 
                new DefaultCompletionData("Text4", "Description14", 1), 
                new DefaultCompletionData("Text5", "Description15", 1), 
                new DefaultCompletionData("Text6", "Description16", 1), 
                new DefaultCompletionData("Text7", "Description17", 1), 
                new DefaultCompletionData("Text8", "Description18", 1), 
                new DefaultCompletionData("Text9", "Description19", 1)                
            };
            return resultList;
        }
    }
}
