/*
 * Keeps the list of open editor document forms and the navigation history across them. New and
 * opened documents get this manager as their owner, join the list and are announced through
 * OnDocumentFormOpened. Removing the last form raises OnAllDocumentFormClosed. Opening a path that
 * is already open reuses its form, matched case-insensitively. GoForward and GoBackward step
 * through RollBackList relative to the static EditRollback.CurRollbackPoint, reopening the target
 * file and jumping to its line and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDE
{
    public class DocumentFormManager
    {
        public List<EditRollback> RollBackList { get; private set; }
        public event EventHandler OnAllDocumentFormClosed;
        public event EventHandler OnDocumentFormOpened;
        public FormMain MainWindow;
        private List<FormDocument> documentFormList = new List<FormDocument>();
        /// <summary>
        /// Counter for untitled captions. It only grows, so the first new document is "Text - 0"
        /// and the next "Text - 1", even after earlier ones close.
        /// </summary>
        private int newIndex;


        public DocumentFormManager(FormMain frm)
        {
            MainWindow = frm;
            RollBackList = new List<EditRollback>();
        }

        public FormDocument NewDocument()
        {
            return NewDocument(true, true);
        }
        public  FormDocument NewDocument(bool showIconBar = true,bool showLineNum = true)
        {
            FormDocument document = new FormDocument();
            document.FormManager = this;
            document.Editor.IsIconBarVisible = showIconBar;
            document.Editor.ShowLineNumbers = showLineNum;
            documentFormList.Add(document);
            document.Text = string.Format("Text - {0}", newIndex++);
            document.OnNewDocument();
            if (OnDocumentFormOpened != null)
                OnDocumentFormOpened(this, new EventArgs());
            return document;
        }

        public FormDocument ShowDocument(string filePath)
        {
            return ShowDocument(filePath, true, true);
        }
        public FormDocument ShowDocument(string filePath, bool showIconBar = true,bool showLineNum = true)
        {
            FormDocument frm = FindDocumentForm(filePath);
            if (frm == null)
            {
                frm = new FormDocument();
                frm.FormManager = this;
                frm.Editor.IsIconBarVisible = showIconBar;
                frm.Editor.ShowLineNumbers = showLineNum;
                // The file is loaded before the form enters the list, so an exception while
                // loading leaves the list unchanged.
                frm.LoadAndShowFile(filePath);
                 documentFormList.Add(frm);
                if (OnDocumentFormOpened != null)
                    OnDocumentFormOpened(this, new EventArgs());

            }
            // Existing and newly created forms alike are brought to the front.
            frm.BringToFront();
            return frm;
        }

        public FormDocument FindDocumentForm(string filePath)
        {
            // A null path matches no form.
            if (filePath == null)
            {
                return null;
            }
            for (int i = 0; i < documentFormList.Count; i++)
            {
                if (documentFormList[i].FilePath.ToLower() == filePath.ToLower())
                {
                    return documentFormList[i];
                }
            }
            return null;
        }

        public void RemoveDocumentForm(string filePath)
        {
            FormDocument frm = FindDocumentForm(filePath);
            RemoveDocumentForm(frm);
        }
        public void RemoveDocumentForm(FormDocument docFrm)
        {
            if (docFrm != null)
            {
                documentFormList.Remove(docFrm);
                // The all-closed event fires whenever the list is empty after a removal with a
                // non-null form, even if that form was not in the list.
                if (documentFormList.Count == 0)
                {
                    if (OnAllDocumentFormClosed != null)
                        OnAllDocumentFormClosed(this, new EventArgs());
                }
            }
        }

        public void CheckReload()
        {
            for (int i = 0; i < documentFormList.Count; i++)
            {
                documentFormList[i].Reload();
            }
        }
        public void CloseAllForm()
        {
            // Iterating from the end keeps the indices valid if closing a form removes it from the
            // list.
            for (int i = documentFormList.Count - 1; i >= 0; i--)
            {
                documentFormList[i].Close();
            }
        }
        public void GoForward()
        {

            // There is nothing to step from without a current point. The point is matched by
            // reference, so nothing happens if it is not in RollBackList or is already the last
            // entry.
            if (EditRollback.CurRollbackPoint == null)
                return;
            for (int i = 0; i < RollBackList.Count; i++)
            {
                if (EditRollback.CurRollbackPoint == RollBackList[i])
                {
                    int index = i + 1;
                    if (index < RollBackList.Count)
                    {
                        EditRollback.CurRollbackPoint = RollBackList[index];
                        ShowDocument(RollBackList[index].FilePath).JumoTo(RollBackList[index].Line, RollBackList[index].Column);
                        break;
                    }
                }
            }
        }

        public void GoBackward()
        {
            if (EditRollback.CurRollbackPoint == null)
                return;
            for (int i = 0; i < RollBackList.Count; i++)
            {
                if (EditRollback.CurRollbackPoint == RollBackList[i])
                {
                    int index = i - 1;
                    if (index >=0)
                    {
                        // Moves to the previous entry; at the first entry the call does nothing.
                        EditRollback.CurRollbackPoint = RollBackList[index];
                        ShowDocument(RollBackList[index].FilePath).JumoTo(RollBackList[index].Line, RollBackList[index].Column);
                        break;
                    }
                }
            }

        }
    }
}
