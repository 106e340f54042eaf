using System;
using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// What ProjectManager did to a project or its files.
    /// </summary>
    public class IDEFileActionEventArgs : EventArgs
    {
        public IDEFileActionType ActionType { get; set; }
        public IDEActionCycle ActionCycle { get; set; }
        public bool Success { get; set; }
        public Project Project { get; set; }
        public string ProjectPath { get; set; }
        public List<string> Files { get; set; }
        public object Param { get; set; }
    }
}
