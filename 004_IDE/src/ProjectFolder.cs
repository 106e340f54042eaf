/*
 * One node of a project folder tree: its path, its file names and its child folders, with both
 * lists starting empty.
 */
using System.Collections.Generic;

namespace IDE
{
    public class ProjectFolder
    {
        public string FolderPath { get; set; }
        public List<string> FileList { get; set; }
        public List<ProjectFolder> SubFolderList { get; set; }
        public ProjectFolder()
        {
            FileList = new List<string>();
            SubFolderList = new List<ProjectFolder>();
        }
    }
}
