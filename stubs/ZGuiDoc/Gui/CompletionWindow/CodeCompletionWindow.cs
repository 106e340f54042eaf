// Replaces the outside editor library ZGuiDoc: the code completion popup and its data and provider interfaces.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZGuiDoc.Gui.CompletionWindow
{
    public enum CompletionDataProviderKeyResult
    {
        /// <summary>The character is typed and the list stays open, filtered by what was typed.</summary>
        NormalKey,
        /// <summary>The selected entry is inserted, then the character.</summary>
        InsertionKey
    }

    public interface ICompletionData
    {
        int ImageIndex { get; }
        string Text { get; }
        string Description { get; }

        /// <summary>
        /// Inserts the entry at the caret; returns true when the key that caused it must not be typed.
        /// </summary>
        bool InsertAction(TextArea textArea, char ch);
    }

    public class DefaultCompletionData : ICompletionData
    {
        public DefaultCompletionData(string text, string description, int imageIndex)
        {
            Text = text;
            Description = description;
            ImageIndex = imageIndex;
        }

        public virtual int ImageIndex { get; }
        public virtual string Text { get; }
        public virtual string Description { get; }

        public virtual bool InsertAction(TextArea textArea, char ch)
        {
            textArea.InsertString(Text);
            return false;
        }
    }

    public interface ICompletionDataProvider
    {
        ImageList ImageList { get; }
        string PreSelection { get; }
        int DefaultIndex { get; }
        CompletionDataProviderKeyResult ProcessKey(char key);
        bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key);
        ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped);
    }

    /// <summary>
    /// A list shown under the caret inside the text area; the text area keeps the focus and hands it its keys.
    /// </summary>
    public class CodeCompletionWindow : ListBox
    {
        const int MaxRows = 8;
        readonly TextArea area;
        readonly ICompletionDataProvider provider;
        readonly ICompletionData[] all;
        readonly ToolTip tip = new ToolTip();
        int startOffset;
        string typed;
        bool fresh;

        CodeCompletionWindow(TextArea area, ICompletionDataProvider provider, ICompletionData[] data)
        {
            this.area = area;
            this.provider = provider;
            all = data;
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = Math.Max(16, area.TextView.FontHeight);
            IntegralHeight = false;
            TabStop = false;
            startOffset = Math.Max(0, area.Caret.Offset - (provider.PreSelection?.Length ?? 0));
            // opened from a KeyPress handler: the start moves past the character about to be typed
            fresh = area.InKeyPress;
        }

        /// <summary>
        /// Shows the provider's entries at the caret; null when it gives none.
        /// </summary>
        public static CodeCompletionWindow ShowCompletionWindow(Form parent, TextEditorControl control, string fileName,
            ICompletionDataProvider provider, char firstChar)
        {
            TextArea area = control.ActiveTextAreaControl.TextArea;
            ICompletionData[] data = provider.GenerateCompletionData(fileName, area, firstChar);
            if (data == null || data.Length == 0)
            {
                return null;
            }
            area.Completion?.Close();
            CodeCompletionWindow w = new CodeCompletionWindow(area, provider, data);
            area.Completion = w;
            area.Controls.Add(w);
            w.Filter();
            return area.Completion == w ? w : null;
        }

        void Filter()
        {
            int caret = area.Caret.Offset;
            string prefix = area.Document.GetText(startOffset, Math.Max(0, caret - startOffset));
            if (prefix == typed)
            {
                return;
            }
            typed = prefix;
            BeginUpdate();
            Items.Clear();
            foreach (ICompletionData d in all)
            {
                if ((d.Text ?? "").StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    Items.Add(d);
                }
            }
            EndUpdate();
            if (Items.Count == 0)
            {
                Close();
                return;
            }
            int index = 0;
            if (prefix.Length == 0)
            {
                int i = provider.DefaultIndex;
                index = i >= 0 && i < all.Length ? Items.IndexOf(all[i]) : -1;
            }
            else
            {
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    index = ((ICompletionData)Items[i]).Text.StartsWith(prefix, StringComparison.Ordinal) ? i : index;
                }
            }
            SelectedIndex = index;
            Point p = area.TextView.PointOf(area.Document.OffsetToPosition(startOffset));
            int h = Math.Min(Items.Count, MaxRows) * ItemHeight + 4, w = 220, fh = area.TextView.FontHeight;
            int y = p.Y + h > area.Height && p.Y - fh - h >= 0 ? p.Y - fh - h : p.Y;
            SetBounds(Math.Max(0, Math.Min(p.X, area.Width - w)), y, w, h);
            BringToFront();
        }

        internal bool ProcessKeyDown(Keys k)
        {
            int page = Math.Max(1, Height / ItemHeight);
            switch (k)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                    int n = k == Keys.Up ? -1 : k == Keys.Down ? 1 : k == Keys.PageUp ? -page : page;
                    SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, SelectedIndex + n));
                    return true;
                case Keys.Enter:
                    Insert('\n');
                    return true;
                case Keys.Tab:
                    Insert('\t');
                    return true;
                case Keys.Escape:
                    Close();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Before a typed character is inserted: returns true when it must not be typed.
        /// </summary>
        internal bool ProcessChar(char c)
        {
            return provider.ProcessKey(c) == CompletionDataProviderKeyResult.InsertionKey && Insert(c);
        }

        /// <summary>
        /// After a key was handled: closes when the caret left the typed word, else filters by it.
        /// </summary>
        internal void Sync(bool charInserted)
        {
            if (fresh && charInserted)
            {
                startOffset = area.Caret.Offset;
            }
            fresh = false;
            if (area.Caret.Offset < startOffset || area.Document.GetLineNumberForOffset(startOffset) != area.Caret.Line)
            {
                Close();
            }
            else
            {
                Filter();
            }
        }

        /// <summary>
        /// Replaces the typed word by the selected entry; nothing is inserted when no entry is selected.
        /// </summary>
        bool Insert(char key)
        {
            ICompletionData d = SelectedItem as ICompletionData;
            int caret = area.Caret.Offset;
            Close();
            if (d == null)
            {
                return false;
            }
            if (caret > startOffset)
            {
                area.Document.Remove(startOffset, caret - startOffset);
            }
            return provider.InsertAction(d, area, startOffset, key);
        }

        internal void Close()
        {
            if (area.Completion == this)
            {
                area.Completion = null;
            }
            if (IsHandleCreated)
            {
                tip.Hide(this);
            }
            tip.Dispose();
            area.Controls.Remove(this);
            Dispose();
            area.Focus();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= Items.Count)
            {
                return;
            }
            ICompletionData d = (ICompletionData)Items[e.Index];
            ImageList images = provider.ImageList;
            int x = e.Bounds.X + 2;
            if (images != null)
            {
                if (d.ImageIndex >= 0 && d.ImageIndex < images.Images.Count)
                {
                    images.Draw(e.Graphics, x, e.Bounds.Y + (e.Bounds.Height - images.ImageSize.Height) / 2, d.ImageIndex);
                }
                x += images.ImageSize.Width + 2;
            }
            bool selected = (e.State & DrawItemState.Selected) != 0;
            e.Graphics.DrawString(d.Text, Font, selected ? SystemBrushes.HighlightText : SystemBrushes.WindowText, x, e.Bounds.Y + 1);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            string text = (SelectedItem as ICompletionData)?.Description;
            if (IsHandleCreated && !string.IsNullOrEmpty(text))
            {
                tip.Show(text, this, Width + 2, Math.Max(0, SelectedIndex - TopIndex) * ItemHeight);
            }
            else if (IsHandleCreated)
            {
                tip.Hide(this);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            area.Focus();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Insert('\0');
        }
    }
}
