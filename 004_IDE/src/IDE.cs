namespace IDE
{
    using System;

    /// <summary>
    /// Parameters type in FindWindow.
    /// </summary>
    public enum FindWindowActionType
    {
        /// <summary>
        /// Find next.
        /// </summary>
        FIND_NEXT,

        /// <summary>
        /// Find all.
        /// </summary>
        FIND_ALL,

        /// <summary>
        /// Replace.
        /// </summary>
        REPLACE,

        /// <summary>
        /// Replace all.
        /// </summary>
        REPLACE_ALL
    }

    /// <summary>
    /// Debugger type of simulator.
    /// </summary>
    public enum SimulatorType
    {
        /// <summary>
        /// Simulate on MCU.
        /// </summary>
        CHIP,

        /// <summary>
        /// Simulate through fpga.
        /// </summary>
        FPGA
    }

    /// <summary>
    /// Idle or busy status of IDE.
    /// </summary>
    public enum IDEActionCycle
    {
        /// <summary>
        /// Before operation.
        /// </summary>
        BEFORE, //0

        /// <summary>
        /// After operation.
        /// </summary>
        AFTER,  //1
    }

    /// <summary>
    /// Maybe open or new a NewFileForm.
    /// </summary>
    public enum IDEFileSystemAction
    {
        /// <summary>
        /// Add an existed file to project.
        /// </summary>
        ADD, //0

        /// <summary>
        /// Open an existed file.
        /// </summary>
        OPEN,//1

        /// <summary>
        /// Create a new file to open.
        /// </summary>
        NEW, //2

        /// <summary>
        /// Save the opened file.
        /// </summary>
        SAVE,

        /// <summary>
        /// Save as the openend file.
        /// </summary>
        SAVE_AS,

        /// <summary>
        /// Remove file from project.
        /// </summary>
        REMOVE,

        /// <summary>
        /// Remove all files and dirs in file view.
        /// </summary>
        REMOVE_ALL,

        /// <summary>
        /// Rename file or dir.
        /// </summary>
        RENAME,

        /// <summary>
        /// File content changed.
        /// </summary>
        CHANGED,

        /// <summary>
        /// Close a opened file.
        /// </summary>
        CLOSE,

        /// <summary>
        /// Active project changed.
        /// </summary>
        CUR_PRJ_CHANGED,
    }

    /// <summary>
    /// Project output type.
    /// </summary>
    public enum ProjectOutputType
    {
        /// <summary>
        /// .lib format.
        /// </summary>
        LIB, //0

        /// <summary>
        /// CCS project output.
        /// </summary>
        CCS  //1
    }

    /// <summary>
    /// Predefined jump type.
    /// </summary>
    public enum JumpType
    {
        /// <summary>
        /// Run before jump.
        /// </summary>
        RUN,

        /// <summary>
        /// Error jump.
        /// </summary>
        ERROR,

        /// <summary>
        /// Warning jump.
        /// </summary>
        WARNING,

        /// <summary>
        /// Find all.
        /// </summary>
        FIND,
    }

    /// <summary>
    /// Determines whether a breakpoint is allowed at the current position.
    /// </summary>
    /// <returns>True if all conditions are met.</returns>
    public delegate bool CanAddBreakpointDelegate();

    /// <summary>
    /// Type of exhibited data item in code completion.
    /// </summary>
    public enum CodeCompletionDataType
    {
        /// <summary>
        /// Function.
        /// </summary>
        Function,

        /// <summary>
        /// Global variable.
        /// </summary>
        Global,

        /// <summary>
        /// Local variable.
        /// </summary>
        Local,

        /// <summary>
        /// Char type.
        /// </summary>
        Char,

        /// <summary>
        /// Int type.
        /// </summary>
        Int,

        /// <summary>
        /// Float type.
        /// </summary>
        Float,

        /// <summary>
        /// Double type.
        /// </summary>
        Double
    }
}
