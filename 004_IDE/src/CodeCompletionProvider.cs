/*
 * Feeds the editor's completion window with every identifier-like word in the current document,
 * using the owning form's image list. Letters, digits and underscore keep the window filtering,
 * and any other key inserts the selected entry.
 */
using ZGuiDoc;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZGuiDoc.Document;
using ZGuiDoc.Gui.CompletionWindow;

namespace IDE
{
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
            // The caret is moved to the insertion offset first, so the entry's own insert action
            // writes at that point.
            textArea.Caret.Position = textArea.Document.OffsetToPosition(insertionOffset);
            return data.InsertAction(textArea, key);
        }

        /// <summary>
        /// The identifiers of the document, each once, in sorted order.
        /// </summary>
        public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
        {
            SortedSet<string> words = new SortedSet<string>(StringComparer.Ordinal);
            // Words must start at a word boundary with a letter or underscore, so "9abc" yields
            // nothing. The ordinal set drops repeats and sorts uppercase before lowercase, putting
            // "Zeta" before "alpha".
            foreach (Match m in Regex.Matches(textArea.Document.TextContent, @"\b[A-Za-z_][A-Za-z0-9_]*"))
            {
                words.Add(m.Value);
            }
            List<ICompletionData> resultList = new List<ICompletionData>();
            foreach (string word in words)
            {
                // Every entry uses image index 1 and carries no description.
                resultList.Add(new CodeCompletionData(word, null, 1));
            }
            return resultList.ToArray();
        }
    }
}
