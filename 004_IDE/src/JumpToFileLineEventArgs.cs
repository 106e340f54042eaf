/*
 * Event data for jumping to a line of a file, with a jump kind and start and end offsets; the
 * two-argument constructor sets only path and line, leaving the other three at their defaults.
 */
using System;

namespace IDE
{
    public class JumpToFileLineEventArgs : EventArgs
    {
        public string FilePath
        {
            get;set;
        }
        public int Line
        {
            get; set;
        }
        public JumpType JumpType
        {
            get; set;
        }
        public int OffsetStart
        {
            get;set;
        }
        public int OffsetEnd
        {
            get; set;
        }
        public JumpToFileLineEventArgs()
        {
            
        }

        public JumpToFileLineEventArgs(string path, int line)
        {
            FilePath = path;
            Line = line;
        }
    }
}
