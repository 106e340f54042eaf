using System.Collections.Generic;
using System.IO;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// The persisted part of a project, read and written by ProjectFileLoader.
    /// </summary>
    public class ProjectFile
    {
        private string _outputDir;

        public string ProjectPath { get; set; }
        public string ChipName { get; set; }
        public string FileVersion { get; set; }
        public string IDEVersion { get; set; }
        public uint[] ConfigValues { get; set; }
        public ProjectOutputType PrjOutputType { get; set; }
        public ProjectProperties Properties { get; private set; }
        public string OptLevel { get; set; }
        public string Configuration { get; set; }
        /// <summary>
        /// Root folder; its FolderPath is the project directory.
        /// </summary>
        public ProjectFolder HsprjFileFolder { get; private set; }
        public Dictionary<string, ProjectRecordItem> ProjectRecordMap { get; private set; }

        /// <summary>
        /// Full path; it must lie inside the project directory. Unset, it is the bin folder there.
        /// </summary>
        public string OutputDir
        {
            get
            {
                if (_outputDir == null && ProjectPath != null)
                {
                    return Path.Combine(Path.GetDirectoryName(ProjectPath), "bin");
                }
                return _outputDir;
            }
            set { _outputDir = value; }
        }

        public ProjectFile()
        {
            FileVersion = "2";
            IDEVersion = IDEGlobal.GetVersionString();
            ConfigValues = new uint[20];
            PrjOutputType = ProjectOutputType.CCS;
            Properties = new ProjectProperties();
            OptLevel = "debug";
            Configuration = Project.DEFAULT_CONFIG;
            HsprjFileFolder = new ProjectFolder();
            ProjectRecordMap = new Dictionary<string, ProjectRecordItem>();
        }

        /// <summary>
        /// Reads an old-format (.hsprj, INI) project.
        /// </summary>
        public void OpenHsprjFile(string path)
        {
            new ProjectFileLoader(this).LoadHsprjFile(path);
        }

        /// <summary>
        /// Writes the new format (.hsprj2) to ProjectPath.
        /// </summary>
        public void SaveFile()
        {
            new ProjectFileLoader(this).UnLoad(ProjectPath);
        }
    }
}
