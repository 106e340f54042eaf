/*
 * Runs the ac0 tool chain for a project and parses its messages. Compile picks the entry .asm file
 * and fills the shared Manager.CommandExe.cmdList with the configured before-commands, the
 * compiler itself and the after-commands, all with project parameters expanded. It then starts
 * them. GetMessageLocation turns one output line into a file, a severity and a line number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using RedirectDll;

namespace IDE
{
    public class CompilerAc0 : AbstractCompiler
    {

        public CompilerAc0()
        {
            Name = "ac0";
        }
        
        public override Tuple<string, string, int> GetMessageLocation(string srcMsg)
        {
            String file = "";
            int line = 0;
            // Example: "error:main.asm(12): bad operand" gives ("main.asm", "error", 12). The
            // greedy file group stretches to the last "(digits):", so "a(1).asm(7):" gives the
            // file "a(1).asm". The severity match is case-sensitive, and a line that does not
            // match returns null.
            String msgPatternString_Error = "^(warning|error):([\\s\\S]+)\\((\\d+)\\):";
            Tuple<string, string, int> tp = null;
            Match m = Regex.Match(srcMsg, msgPatternString_Error);
            if (m.Success)
            {
                file = m.Groups[2].Value;
                // A number too large for Int32 leaves line at 0.
                Int32.TryParse(m.Groups[3].Value, out line);
                String warLevel = m.Groups[1].Value.ToLower();
                tp = new Tuple<string, string, int>(file, warLevel, line);
            }
            return tp;
        }

        public override bool Compile(Project project)
        {
            #region 寻找目标文件
            List<IDEDocument> doc = project.GetFiles(".asm");
            // A single .asm file always becomes the entry, replacing any earlier choice. With
            // several files the user is asked only if no entry is set, and a cancelled dialog
            // leaves the entry empty.
            if (doc.Count == 1)
            {
                project.EntryFile = doc[0].Path;
            }
            else
            {
                if (project.EntryFile == null || project.EntryFile.Length == 0)
                {
                    FormChooseMainEntryFile form = new FormChooseMainEntryFile();
                    form.CurProject = project;
                    form.Init();
                    if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        project.EntryFile = form.EntryFile.Path;
                    }
                }
            }
            #endregion


            String args = "";

            IDE.Src.ExpandableParameter exp = new Src.ExpandableParameter(project);

            // The expanded option string, followed by one space, is the only argument passed to
            // the compiler.
            args += exp.GetExpandedParameterString(this.CurCompilerItemInfo.Option) + " ";

            IDEGlobal.DebugOutput(args + "\r\n");
            // Clearing first discards any commands an earlier build left on the shared list.
            Manager.CommandExe.cmdList.Clear();
            #region before commands
            Command command_pre = null;
            for (int i = 0; i < CurCompilerItemInfo.ActionBeforeList.Count; i++)
            {
                command_pre = new Command();
                command_pre.Cmd = exp.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].CommandPath);
                command_pre.IgnoreErr = CurCompilerItemInfo.ActionBeforeList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + command_pre.Cmd);
                // Every path is checked while the list is built, so a missing executable throws
                // before ExeCommands and nothing is run.
                if (!File.Exists(command_pre.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止编译", command_pre.Cmd));
                }
                command_pre.Arguments = exp.GetExpandedParameterString(CurCompilerItemInfo.ActionBeforeList[i].Option);
                Manager.CommandExe.cmdList.Add(command_pre);
            }
            #endregion
            
            #region main commands
            ///添加编译链接命令到执行列表
            Command command = new Command();
            command.Cmd = exp.GetExpandedParameterString(CurCompilerItemInfo.CommandPath);
            IDEGlobal.InfoOutput("Compile EXE:" + command.Cmd);
            
            if (!File.Exists(command.Cmd))
            {
                throw new Exception(string.Format("文件{0}没有找到,停止编译", command.Cmd));
            }
            command.Arguments = args;
            Manager.CommandExe.cmdList.Add(command);
            #endregion

            #region after commands
            ///添加编译后命令到执行列表
            for (int i = 0; i < CurCompilerItemInfo.ActionAfterList.Count; i++)
            {
                command = new Command();
                command.Cmd = exp.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].CommandPath);
                command.IgnoreErr = CurCompilerItemInfo.ActionAfterList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + command.Cmd);
                if (!File.Exists(command.Cmd))
                {
                    throw new Exception(String.Format("文件{0}没有找到,停止编译", command.Cmd));
                }
                command.Arguments = exp.GetExpandedParameterString(CurCompilerItemInfo.ActionAfterList[i].Option);
                Manager.CommandExe.cmdList.Add(command);
            }
            #endregion
            //执行这几个命令，由于都使用了回调，不必等待执行完
            Manager.CommandExe.ExeCommands();

            // True means only that the commands were queued and started, not that the build
            // succeeded.
            return true;
        }
    }
}
