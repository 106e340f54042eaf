/*
 * Wraps a command-line C compiler for the IDE. It turns compiler output lines into a file, level
 * and line triple, and it builds and runs one compile as a queue of external commands. Compile
 * expands the configured option string through an ExpandableParameter bound to the project and
 * adds an optimization flag taken from the current configuration. It then fills the shared
 * Manager.CommandExe list with the pre-build actions, the compiler itself and the post-build
 * actions, in that order, and runs them all together.
 */
using IDE.Src;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IDE
{
    public class CompilerPicc : AbstractCompiler
    {

        public CompilerPicc()
        {
            // Name is set here rather than passed in, so every instance reports the same name.
            Name = "cc1";
        }
        /// <summary>
        /// Get message and location from message string
        /// </summary>
        /// <param name="srcMsg"></param>
        /// <returns></returns>
        public override Tuple<string, string, int> GetMessageLocation(string srcMsg)
        {

            string level = "";
            int line = 0;
            // Group 1 is the level word, group 2 the file name, group 3 the line and group 4 the
            // column. The file-name group is greedy, so when a message holds several parenthesized
            // number pairs it runs up to the last pair the pattern can match. Example:
            // "error:main.c(12):(5)" yields ("main.c", "error", 12).
            string regStr = "^(warnning|error):([\\s\\S]+)\\((\\d+)\\):\\((\\d+)\\)";

            Match match = Regex.Match(srcMsg, regStr);
            // Stays null for any message that does not start with one of the two level words
            // followed by a colon.
            Tuple<string, string, int> ret = null;
            if (match.Success)
            {
                string fileName = match.Groups[2].Value;
                // If the line digits do not fit in an int, TryParse leaves line at 0 instead of
                // throwing.
                int.TryParse(match.Groups[3].Value, out line);
                level = match.Groups[1].Value.ToLower();

                ret = new Tuple<string, string, int>(fileName, level, line);
            }
            return ret;
        }
        public override bool Compile(Project project)
        {
            string parameter = "";
            ExpandableParameter expander = new ExpandableParameter(project);
            expander.CompilerPath = AppSettingsLoader.GetProperty("picc-path");
            parameter += expander.GetExpandedParameterString(CurCompilerItemInfo.Option) + " ";

            // Only "debug" and "release", in any case, add an --OPT flag: debug passes the literal
            // value debug and release passes the project's OptLevel. Any other configuration name
            // compiles with the expanded option string alone.
            if (Manager.CompileConfiguration.ToLower() == "debug")
            {
                parameter += string.Format("--OPT={0}  ", "debug");
            }
            else if (Manager.CompileConfiguration.ToLower() == "release")
            {
                parameter += string.Format("--OPT={0}  ", project.OptLevel);
            }

            IDEGlobal.DebugOutput(parameter + "\r\n");

            // The list is shared through Manager, so it is emptied first to drop commands left
            // from an earlier build.
            Manager.CommandExe.cmdList.Clear();
            RedirectDll.Command cmd = null;

            for (int i = 0; i < CurCompilerItemInfo.ActionBeforeList.Count; i++)
            {
                cmd = new RedirectDll.Command();
                cmd.Cmd = expander.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].CommandPath);
                cmd.IgnoreErr = CurCompilerItemInfo.ActionBeforeList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + cmd.Cmd);
                // Nothing runs until ExeCommands, so a missing command file throws here and aborts
                // the build before any pre-build action has executed.
                if (!File.Exists(cmd.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
                }
                cmd.Arguments = expander.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].Option);
                Manager.CommandExe.cmdList.Add(cmd);
            }
            cmd = new RedirectDll.Command();
            cmd.Cmd = expander.GetExpandedParameterString(CurCompilerItemInfo.CommandPath);
            IDEGlobal.InfoOutput("Compile EXE:" + cmd.Cmd);
            if (!File.Exists(cmd.Cmd))
            {
                throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
            }
            // The compiler's own command keeps the default IgnoreErr, unlike the surrounding
            // actions, whose flag comes from their settings.
            cmd.Arguments = parameter;
            Manager.CommandExe.cmdList.Add(cmd);

            for (int i = 0; i < CurCompilerItemInfo.ActionAfterList.Count; i++)
            {
                cmd = new RedirectDll.Command();
                cmd.Cmd = expander.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].CommandPath);
                cmd.IgnoreErr = CurCompilerItemInfo.ActionAfterList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + cmd.Cmd);
                if (!File.Exists(cmd.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止编译", cmd.Cmd));
                }
                cmd.Arguments = expander.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].Option);
                Manager.CommandExe.cmdList.Add(cmd);
            }

            Manager.CommandExe.ExeCommands();
            // Returns true whenever the commands were queued and ExeCommands returned; a failing
            // command does not change this value.
            return true;
        }
    }
}
