/*
 * Event data pairing a file-system action with its target path and action cycle. The copy
 * constructor takes all three values from another instance, and the parameterless one leaves each
 * at its default, the path being null.
 */
using System;

namespace IDE
{
    public class IDEActionEventArgs : EventArgs
    {
        public IDEFileSystemAction OP
        {
            get; set;
        }

        public string Path
        {
            get; set;
        }
        public IDEActionCycle ActionCycle
        {
            get; set;
        }

        public IDEActionEventArgs()
        {

        }

        public IDEActionEventArgs(IDEActionEventArgs e)
        {
            OP = e.OP;
            Path = e.Path;
            ActionCycle = e.ActionCycle;
        }

        public IDEActionEventArgs(IDEFileSystemAction op, string path, IDEActionCycle cycle)
        {
            OP = op;
            Path = path;
            ActionCycle = cycle;
        }
    }
}
