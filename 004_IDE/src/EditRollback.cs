/*
 * One navigation point made of a file path, line and column; the static CurRollbackPoint marks the
 * shared current position in the history.
 */
namespace IDE
{
    public class EditRollback
    {
        public int Line { get; set; }
        public int Column { get; set; }
        public string FilePath { get; set; }


        public static EditRollback CurRollbackPoint { get; set; }

        public EditRollback()
        {
        }
        public EditRollback(int line,int col,string path)
        {
            this.Line = line;
            this.Column = col;
            this.FilePath = path;
        }
    }
}
