using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// An open project: the persisted ProjectFile plus its chip, file tree and save state. Open
    /// documents are reached through the main window's DocumentFormManager.
    /// </summary>
    public class Project : ProjectFile
    {
        public const string PRJ_EXT = ".hsprj2";
        public const string PRJ_EXT_OLD = ".hsprj";
        public const string PRJ_OPEN_FILTER = "Project Files(*.hsprj2;*.hsprj)|*.hsprj2;*.hsprj|All Files(*.*)|*.*";
        public const string PRJ_SAVEAS_FILTER = "Project Files(*.hsprj2)|*.hsprj2";
        public const string DEFAULT_CONFIG = "debug";
        public const string REGISTRY_KEY_NAME = "IDE.Project";
        public const string REGISTRY_KEY_VALUE = "IDE Project";

        private Chip _curChip;

        /// <summary>
        /// Setting it also makes the chip point back here and takes over its name.
        /// </summary>
        public Chip CurChip
        {
            get { return _curChip; }
            set
            {
                _curChip = value;
                if (value != null)
                {
                    value.CurProject = this;
                    ChipName = value.Name;
                }
            }
        }
        public string EntryFile { get; set; }
        public ProjectManager OwnerManager { get; set; }
        public FileManager CurFileManager { get; private set; }
        public bool Saved { get; private set; }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(ProjectPath); }
        }

        public Project()
        {
            CurFileManager = new FileManager(HsprjFileFolder);
        }

        /// <summary>
        /// Loads a .hsprj2 file and the chip it names.
        /// </summary>
        public void Open(string path)
        {
            ProjectPath = path;
            Chip chip = Chip.LoadChipFormHsprj2File(path);
            if (chip == null)
            {
                throw new Exception(string.Format("项目文件[{0}]中没有芯片", path));
            }
            CurChip = chip;
            chip.OnProjectWillOpen(this);
            new ProjectFileLoader(this).LoadHsprj2File(path);
            chip.OnProjectOpened(this);
            Saved = true;
        }

        /// <summary>
        /// Saves the project's unsaved open documents, then the project file. On failure the error
        /// is shown and false returned.
        /// </summary>
        public bool Save()
        {
            try
            {
                foreach (IDEDocument doc in GetNotSavedFiles(null, null))
                {
                    FindOpenDocument(doc.Path).SaveDocument();
                }
                EnsureRoot();
                if (CurChip != null)
                {
                    CurChip.OnProjectWillSave(this);
                }
                IDEVersion = IDEGlobal.GetVersionString();
                SaveFile();
                if (CurChip != null)
                {
                    CurChip.OnProjectSaved(this);
                }
                Changed(false);
                return true;
            }
            catch (Exception ex)
            {
                IDEGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                MessageBox.Show(string.Format("项目{0}保存失败:{1}", ProjectPath, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Saves under a new path. In another folder the project's files are copied there too,
        /// since the project file stores paths relative to its folder.
        /// </summary>
        public bool SaveAs(string path)
        {
            EnsureRoot();
            string oldDir = Path.GetDirectoryName(ProjectPath);
            string newDir = Path.GetDirectoryName(path);
            if (oldDir != null && !FileManager.SamePath(oldDir, newDir))
            {
                string outputDir = OutputDir;
                CurFileManager.CopyTo(newDir);
                OutputDir = FileManager.IsUnder(outputDir, oldDir) ? newDir + outputDir.Substring(oldDir.Length) : null;
            }
            ProjectPath = path;
            return Save();
        }

        /// <summary>
        /// Closes the open documents of the project's files; false when one of them stays open.
        /// </summary>
        public bool Close()
        {
            foreach (IDEDocument doc in GetFiles(null, null, null))
            {
                FormDocument frm = FindOpenDocument(doc.Path);
                if (frm != null)
                {
                    frm.Close();
                    if (!frm.IsDisposed)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Changed(bool change)
        {
            Saved = !change;
            if (OwnerManager != null)
            {
                OwnerManager.ProjectChanged(this, change);
            }
        }

        public void OnSetting()
        {
            if (CurChip != null)
            {
                CurChip.OnProjectSetting(this);
            }
        }

        /// <summary>
        /// Adds a file inside the project directory (into fm's folder tree, or the root's).
        /// </summary>
        public bool AddFile(string filePath, FileManager fm)
        {
            EnsureRoot();
            bool added = (fm ?? CurFileManager).AddFile(filePath);
            if (added)
            {
                Changed(true);
            }
            return added;
        }

        public bool RemoveFile(string filePath, FileManager fm)
        {
            bool removed = (fm ?? CurFileManager).RemoveFile(filePath);
            if (removed)
            {
                Changed(true);
            }
            return removed;
        }

        /// <summary>
        /// Removes all files (fm null), or fm's folder with its files. The removed files are
        /// appended to removed (or a new list), which is returned.
        /// </summary>
        public List<IDEDocument> RemoveAllFile(FileManager fm, List<IDEDocument> removed)
        {
            List<IDEDocument> list = removed ?? new List<IDEDocument>();
            foreach (string path in (fm ?? CurFileManager).RemoveAllFiles())
            {
                list.Add(new IDEDocument(path));
            }
            bool change = list.Count > 0;
            if (fm != null && CurFileManager.RemoveFolder(fm.Folder))
            {
                change = true;
            }
            if (change)
            {
                Changed(true);
            }
            return list;
        }

        /// <summary>
        /// Creates the folder on disk if missing and adds it (and missing parents) to the
        /// project. False when it is already in the project or outside the project directory.
        /// </summary>
        public bool AddFolder(string folderPath)
        {
            EnsureRoot();
            foreach (string dir in CurFileManager.GetDirectories())
            {
                if (FileManager.SamePath(dir, folderPath))
                {
                    return false;
                }
            }
            if (!FileManager.IsUnder(folderPath, CurFileManager.DiskDirectory))
            {
                return false;
            }
            Directory.CreateDirectory(folderPath);
            CurFileManager.AddFolder(folderPath);
            Changed(true);
            return true;
        }

        /// <summary>
        /// filter: null for all files, extensions such as ".c;.asm", or a folder path (the files
        /// below it). fm limits the search to that folder tree. Matches are appended to result
        /// (or a new list), which is returned.
        /// </summary>
        public List<IDEDocument> GetFiles(string filter, FileManager fm = null, List<IDEDocument> result = null)
        {
            List<IDEDocument> list = result ?? new List<IDEDocument>();
            string[] exts = string.IsNullOrEmpty(filter) ? null : filter.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            bool byExt = exts != null && Array.TrueForAll(exts, e => e.StartsWith("."));
            foreach (string path in (fm ?? CurFileManager).GetFilePaths())
            {
                if (exts == null
                    || (byExt && Array.Exists(exts, e => string.Equals(Path.GetExtension(path), e, StringComparison.OrdinalIgnoreCase)))
                    || (!byExt && FileManager.IsUnder(path, filter)))
                {
                    list.Add(new IDEDocument(path));
                }
            }
            return list;
        }

        /// <summary>
        /// The files (of fm's tree, or all) whose open document has unsaved changes.
        /// </summary>
        public List<IDEDocument> GetNotSavedFiles(FileManager fm, List<IDEDocument> result)
        {
            List<IDEDocument> list = result ?? new List<IDEDocument>();
            foreach (IDEDocument doc in GetFiles(null, fm, null))
            {
                FormDocument frm = FindOpenDocument(doc.Path);
                if (frm != null && frm.NeedSave)
                {
                    list.Add(doc);
                }
            }
            return list;
        }

        public List<string> GetDirectories(FileManager fm, List<string> result)
        {
            List<string> list = result ?? new List<string>();
            list.AddRange((fm ?? CurFileManager).GetDirectories());
            return list;
        }

        /// <summary>
        /// The chip's include file for the project's language, macros expanded.
        /// </summary>
        public string GetHeaderFile()
        {
            if (CurChip == null)
            {
                return null;
            }
            ExpandableParameter ep = new ExpandableParameter(this);
            return ep.GetExpandedParameterString(GetDeduceLanguageType() == "c" ? CurChip.CLangInc : CurChip.AsmInc);
        }

        /// <summary>
        /// "c" when the project has a .c file, else "asm".
        /// </summary>
        public string GetDeduceLanguageType()
        {
            return GetFiles(".c").Count > 0 ? "c" : "asm";
        }

        public void ClearAllErrorMarks(FileManager fm)
        {
            foreach (IDEDocument doc in GetFiles(null, fm, null))
            {
                FormDocument frm = FindOpenDocument(doc.Path);
                if (frm != null)
                {
                    frm.Editor.ClearErrorMark();
                }
            }
        }

        public void ClearAllWarningMarks(FileManager fm)
        {
            foreach (IDEDocument doc in GetFiles(null, fm, null))
            {
                FormDocument frm = FindOpenDocument(doc.Path);
                if (frm != null)
                {
                    frm.Editor.ClearWarningMark();
                }
            }
        }

        public void OnCompileStart(CompileEventArgs e)
        {
            CurChip.OnCompileStart(e);
        }

        public void OnCompileFinished(CompileEventArgs e)
        {
            CurChip.OnCompileFinished(e);
        }

        public void OnDebugStart(AbstractDebuger debuger)
        {
            CurChip.OnDebugStart(debuger);
        }

        public void OnDebugFinished(AbstractDebuger debuger)
        {
            CurChip.OnDebugFinished(debuger);
        }

        /// <summary>
        /// Text of the project properties dialog.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("项目: {0}\r\n", ProjectPath);
            sb.AppendFormat("芯片: {0}\r\n", ChipName);
            sb.AppendFormat("输出类型: {0}\r\n", PrjOutputType);
            sb.AppendFormat("编译配置: {0}\r\n", Configuration);
            sb.AppendFormat("输出目录: {0}\r\n", OutputDir);
            sb.Append("文件:\r\n");
            foreach (IDEDocument doc in GetFiles(null))
            {
                sb.AppendFormat("    {0}\r\n", doc.Path);
            }
            return sb.ToString();
        }

        private void EnsureRoot()
        {
            if (CurFileManager.DiskDirectory == null && ProjectPath != null)
            {
                CurFileManager.DiskDirectory = Path.GetDirectoryName(ProjectPath);
            }
        }

        private static FormDocument FindOpenDocument(string path)
        {
            if (Program.mainForm == null || Program.mainForm.DocFormManager == null)
            {
                return null;
            }
            return Program.mainForm.DocFormManager.FindDocumentForm(path);
        }
    }
}
