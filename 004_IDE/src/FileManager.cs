using System;
using System.Collections.Generic;
using System.IO;

namespace IDE
{
    /// <summary>
    /// The folders and files of a project below one ProjectFolder (the root or a subfolder) and
    /// their disk directory. Every file and folder lies inside its parent's directory.
    /// </summary>
    public class FileManager
    {
        public ProjectFolder Folder { get; private set; }

        public string DiskDirectory
        {
            get { return Folder.FolderPath; }
            set { Folder.FolderPath = value; }
        }

        public FileManager(ProjectFolder folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// Puts the file into the folder of its directory, adding missing folders. False when it
        /// is already there; throws when it is outside DiskDirectory.
        /// </summary>
        public bool AddFile(string path)
        {
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                if (f.FileList.Exists(x => SamePath(x, path)))
                {
                    return false;
                }
            }
            ProjectFolder folder = AddFolder(Path.GetDirectoryName(path));
            if (folder == null)
            {
                throw new Exception(string.Format("文件[{0}]不在项目目录[{1}]中", path, DiskDirectory));
            }
            folder.FileList.Add(path);
            return true;
        }

        public bool RemoveFile(string path)
        {
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                int index = f.FileList.FindIndex(x => SamePath(x, path));
                if (index >= 0)
                {
                    f.FileList.RemoveAt(index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every file below this folder and returns their paths; the folders stay.
        /// </summary>
        public List<string> RemoveAllFiles()
        {
            List<string> removed = new List<string>();
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                removed.AddRange(f.FileList);
                f.FileList.Clear();
            }
            return removed;
        }

        /// <summary>
        /// Returns the folder of dir, adding it and its missing parents; null when dir is outside
        /// DiskDirectory.
        /// </summary>
        public ProjectFolder AddFolder(string dir)
        {
            if (dir == null || DiskDirectory == null)
            {
                return null;
            }
            dir = dir.TrimEnd('/', '\\');
            if (SamePath(dir, DiskDirectory))
            {
                return Folder;
            }
            if (!IsUnder(dir, DiskDirectory))
            {
                return null;
            }
            ProjectFolder parent = AddFolder(Path.GetDirectoryName(dir));
            if (parent == null)
            {
                return null;
            }
            ProjectFolder sub = parent.SubFolderList.Find(f => SamePath(f.FolderPath, dir));
            if (sub == null)
            {
                sub = new ProjectFolder();
                sub.FolderPath = parent.FolderPath + Path.DirectorySeparatorChar + Path.GetFileName(dir);
                parent.SubFolderList.Add(sub);
            }
            return sub;
        }

        /// <summary>
        /// Takes folder (with its files) out of the tree.
        /// </summary>
        public bool RemoveFolder(ProjectFolder folder)
        {
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                if (f.SubFolderList.Remove(folder))
                {
                    return true;
                }
            }
            return false;
        }

        public List<string> GetFilePaths()
        {
            List<string> files = new List<string>();
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                files.AddRange(f.FileList);
            }
            return files;
        }

        /// <summary>
        /// This folder's path first, then every subfolder's.
        /// </summary>
        public List<string> GetDirectories()
        {
            List<string> dirs = new List<string>();
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                dirs.Add(f.FolderPath);
            }
            return dirs;
        }

        /// <summary>
        /// Copies every file to the same place below newDir and makes the tree point there.
        /// </summary>
        public void CopyTo(string newDir)
        {
            string oldDir = DiskDirectory;
            foreach (ProjectFolder f in AllFolders(Folder))
            {
                string newPath = newDir + f.FolderPath.Substring(oldDir.Length);
                Directory.CreateDirectory(newPath);
                for (int i = 0; i < f.FileList.Count; i++)
                {
                    string newFile = newPath + f.FileList[i].Substring(f.FolderPath.Length);
                    if (File.Exists(f.FileList[i]))
                    {
                        File.Copy(f.FileList[i], newFile, true);
                    }
                    f.FileList[i] = newFile;
                }
                f.FolderPath = newPath;
            }
        }

        /// <summary>
        /// Paths compare with either separator and without regard to case, like ProjectManager.
        /// </summary>
        public static bool SamePath(string a, string b)
        {
            return a != null && b != null && string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUnder(string path, string dir)
        {
            return path != null && dir != null && Normalize(path).StartsWith(Normalize(dir) + "/", StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string p)
        {
            return p.Replace('\\', '/').TrimEnd('/');
        }

        private static IEnumerable<ProjectFolder> AllFolders(ProjectFolder folder)
        {
            yield return folder;
            foreach (ProjectFolder sub in folder.SubFolderList)
            {
                foreach (ProjectFolder f in AllFolders(sub))
                {
                    yield return f;
                }
            }
        }
    }
}
