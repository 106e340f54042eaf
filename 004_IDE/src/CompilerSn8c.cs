/*
 * Runs the cc2 C compiler for a project and turns its output lines back into source locations.
 * Compile expands the configured option strings against the project and copies the current chip's
 * header into the compiler's include folder. It then fills the shared command queue with the
 * before-actions, the compiler itself and the after-actions, in that order, and starts the queue.
 * Each command path is checked on disk as it is queued, so a missing tool throws before
 * ExeCommands is reached.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HightLightTree;
using RedirectDll;

namespace IDE
{
    class CompilerSn8c : AbstractCompiler
    {
        public CompilerSn8c()
        {
            Name = "cc2";
        }
        public override Tuple<string, string, int> GetMessageLocation(string srcMsg)
        {
            string level = "";
            int line = 0;
            // Matches lines such as "main.c:42: error ...", which yield ("main.c", "error", 42). A
            // path like "C:\src\main.c:42: warning" keeps its drive letter in the file name,
            // because only a colon followed by digits and another colon ends the first group.
            string regexStr = @"^(.+):(\d+):\s+(error|warning)";
            // Returns null for any line that is not an error or warning diagnostic.
            Tuple<string, string, int> result = null;
            Match m = Regex.Match(srcMsg, regexStr);
            if (m.Success)
            {
                string file = m.Groups[1].Value;
                // A failed parse leaves line at 0.
                int.TryParse(m.Groups[2].Value, out line);
                level = m.Groups[3].Value.ToLower();
                result = new Tuple<string, string, int>(file, level, line);
            }
            return result;
        }
        public override bool Compile(Project project)
        {
            // Ensures a bin folder exists beside the project file; CreateDirectory does nothing if
            // the folder is already there.
            string dir = Path.GetDirectoryName(project.ProjectPath) + "\\bin";
            Directory.CreateDirectory(dir);
            string strCommand = "";

            Src.ExpandableParameter parameter = new Src.ExpandableParameter(project);
            // The expanded compiler options become the main command's arguments further down.
            strCommand += parameter.GetExpandedParameterString(CurCompilerItemInfo.Option) + " ";
            string chipHeader = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\C\include\" + project.CurChip.Name + ".h"; 
            // Copies the selected chip's header from the application's include folder into
            // C\include under the application folder, overwriting any earlier copy. If the source
            // header is missing, File.Copy throws and the build stops here.
            File.Copy(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\include\" + project.CurChip.Name + ".h", chipHeader,true);
            IDEGlobal.DebugOutput(strCommand + "\r\n");
            
            // The queue is shared, so it is cleared first to keep commands from an earlier build
            // from running again.
            Manager.CommandExe.cmdList.Clear();
            Command cmd = null;

            for (int i = 0; i < CurCompilerItemInfo.ActionBeforeList.Count; i++)
            {
                cmd = new Command();
                cmd.Cmd = parameter.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].CommandPath);
                // Before- and after-actions take IgnoreErr from their settings; the main compiler
                // command keeps the Command default.
                cmd.IgnoreErr = CurCompilerItemInfo.ActionBeforeList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + cmd.Cmd);
                if (!File.Exists(cmd.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
                }
                cmd.Arguments = parameter.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].Option);
                Manager.CommandExe.cmdList.Add(cmd);
            }
            cmd = new Command();
            // The compiler path itself may contain expandable parameters, just like the actions'
            // paths.
            cmd.Cmd = parameter.GetExpandedParameterString(CurCompilerItemInfo.CommandPath);
            IDEGlobal.InfoOutput("Compile EXE:" + cmd.Cmd);
            if (!File.Exists(cmd.Cmd))
            {
                throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
            }
            cmd.Arguments = strCommand;
            Manager.CommandExe.cmdList.Add(cmd);

            for (int i = 0; i < CurCompilerItemInfo.ActionAfterList.Count; i++)
            {
                cmd = new Command();
                cmd.Cmd = parameter.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].CommandPath);
                cmd.IgnoreErr = CurCompilerItemInfo.ActionAfterList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + cmd.Cmd);
                if (!File.Exists(cmd.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
                }
                cmd.Arguments = parameter.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].Option);
                Manager.CommandExe.cmdList.Add(cmd);
            }
            // Returns true whenever no exception was thrown; the outcome of the queued commands is
            // not inspected here.
            Manager.CommandExe.ExeCommands();
            return true;
        }
    }
}
