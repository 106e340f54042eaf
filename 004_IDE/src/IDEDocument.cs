using System.IO;

namespace IDE
{
    /// <summary>
    /// A source file of a project, by path.
    /// </summary>
    public class IDEDocument
    {
        public string Path { get; private set; }

        public IDEDocument(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Creates the file's folder and an empty file; an existing file is left as it is.
        /// </summary>
        public void CreateFile()
        {
            string dir = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (!File.Exists(Path))
            {
                File.Create(Path).Close();
            }
        }
    }
}
